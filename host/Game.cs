// The host's side of the game: boots the engine stand-in with the config prefab and the scenes, and feeds it the player's input.
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public static class Game
	{
		public const float FrameTime = 1f / 30f;
		public const int ScreenWidth = 1280;
		public const int ScreenHeight = 720;

		public static string DataDir { get; private set; }

		// Starts the game from nothing: config prefab, scenes, then the main menu.
		public static void Boot(string dataDir)
		{
			EngineLoop.Reset();
			EngineLoop.Exceptions.Clear();
			Directory.CreateDirectory(dataDir);
			DataDir = dataDir;
			Application.persistentDataPath = dataDir;
			UnityEngine.Screen.width = ScreenWidth;
			UnityEngine.Screen.height = ScreenHeight;
			Input.mousePresent = true;
			Commands.QuitRequested = false;

			GameLists.Build();
			GameObject config = MainConfigPrefab.Register();
			MainMenuScene.Register();
			BattleScenes.Register();
			StoryMapScenes.Register();

			EngineLoop.LoadScene(config.GetComponent<CYEMainConfig>().MainMenuSceneName);
			Frames(5);
		}

		public static void Frames(int n)
		{
			EngineLoop.RunFrames(n, FrameTime);
		}

		public static string SceneName()
		{
			return SceneManager.GetActiveScene().name;
		}

		// Clicks the active, interactable button on the object of that name, then runs a frame.
		public static bool Click(string objectName)
		{
			Button button = FindButton(objectName);
			if (button == null || !button.IsInteractable())
				return false;
			PointerEventData data = new PointerEventData(EventSystem.current);
			data.position = Camera.main ? (Vector2)Camera.main.WorldToScreenPoint(button.transform.position) : Vector2.zero;
			ExecuteEvents.Execute(button.gameObject, data, ExecuteEvents.pointerClickHandler);
			Frames(1);
			return true;
		}

		public static void MouseDown(Vector3 world)
		{
			Input.SetMousePosition(ToScreen(world));
			Input.SetMouseButton(0, true);
			Frames(1);
		}

		public static void MouseMove(Vector3 world)
		{
			Input.SetMousePosition(ToScreen(world));
			Frames(1);
		}

		public static void MouseUp(Vector3 world)
		{
			Input.SetMousePosition(ToScreen(world));
			Input.SetMouseButton(0, false);
			Frames(1);
		}

		// Presses the key for one frame, then releases it for one frame.
		public static void Key(KeyCode k)
		{
			Input.SetKey(k, true);
			Frames(1);
			Input.SetKey(k, false);
			Frames(1);
		}

		public static Vector3 ToScreen(Vector3 world)
		{
			Camera cam = Camera.main;
			if (cam == null)
				return world;
			Vector3 screen = cam.WorldToScreenPoint(world);
			screen.z = 0f;
			return screen;
		}

		// The active object of that name in the loaded scenes (null when none).
		public static GameObject Find(string name)
		{
			foreach (Transform t in Object.FindObjectsOfType<Transform>())
			{
				if (t.name == name && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}

		public static T Find<T>(string name) where T : Component
		{
			GameObject go = Find(name);
			return go ? go.GetComponent<T>() : null;
		}

		static Button FindButton(string name)
		{
			foreach (Button b in Object.FindObjectsOfType<Button>())
			{
				if (b.name == name && b.gameObject.activeInHierarchy && b.enabled)
					return b;
			}
			return null;
		}

		// What the screen shows, as text.
		public static string Screen()
		{
			return ScreenText.Describe();
		}
	}
}
