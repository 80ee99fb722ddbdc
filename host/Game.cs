// The host's side of the game: boots the engine stand-in with the config prefab and the scenes, and feeds it the player's input.
using System.IO;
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

		// Starts the game from nothing: config prefab, singleton prefabs, scenes, then the main menu.
		// A game still running is closed first as its window closing does; what its scripts throw then stays in EngineLoop.Exceptions.
		// language: the system's language (the platform controller picks the game's language from it);
		// gamepad: a pad is connected and no mouse, so the menus' human army controller takes a CYEPadController;
		// touch: a touch screen and no mouse, so the human armies take a CYETouchInputController.
		public static void Boot(string dataDir, SystemLanguage language = SystemLanguage.English, bool gamepad = false, bool touch = false)
		{
			EngineLoop.CloseWindow();
			System.Exception[] closing = EngineLoop.Exceptions.ToArray();
			EngineLoop.Reset();
			EngineLoop.Exceptions.AddRange(closing);
			ProcessStatics.Reset();
			Directory.CreateDirectory(dataDir);
			DataDir = dataDir;
			Application.persistentDataPath = dataDir;
			Application.systemLanguage = language;
			UnityEngine.Screen.width = ScreenWidth;
			UnityEngine.Screen.height = ScreenHeight;
			Input.mousePresent = !gamepad && !touch;
			Input.touchSupported = touch;
			if (gamepad)
				Input.SetJoystickNames("Gamepad 1");
			Commands.QuitRequested = false;
			MenuTerms.Load();

			CYECampaignsList campaigns = GameLists.Build();
			GameObject config = MainConfigPrefab.Register();
			SingletonPrefabs.Register(campaigns);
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
			if (button == null || !Clickable(button))
				return false;
			PointerEventData data = new PointerEventData(EventSystem.current);
			data.position = Camera.main ? (Vector2)Camera.main.WorldToScreenPoint(button.transform.position) : Vector2.zero;
			ExecuteEvents.Execute(button.gameObject, data, ExecuteEvents.pointerClickHandler);
			Frames(1);
			return true;
		}

		// On a touch screen (Boot with touch) press / drag / release are a finger instead of the mouse.
		public static void MouseDown(Vector3 world)
		{
			if (Input.touchSupported)
			{
				Finger(TouchPhase.Began, world);
				return;
			}
			Input.SetMousePosition(ToScreen(world));
			Input.SetMouseButton(0, true);
			Frames(1);
		}

		public static void MouseMove(Vector3 world)
		{
			if (Input.touchSupported)
			{
				Finger(TouchPhase.Moved, world);
				return;
			}
			Input.SetMousePosition(ToScreen(world));
			Frames(1);
		}

		public static void MouseUp(Vector3 world)
		{
			if (Input.touchSupported)
			{
				Finger(TouchPhase.Ended, world);
				return;
			}
			Input.SetMousePosition(ToScreen(world));
			Input.SetMouseButton(0, false);
			Frames(1);
		}

		// One finger (id 0) in that phase at the world position for one frame; then it rests there, or is gone after Ended.
		static void Finger(TouchPhase phase, Vector3 world)
		{
			Touch touch = new Touch();
			touch.phase = phase;
			touch.position = ToScreen(world);
			Input.SetTouches(touch);
			Frames(1);
			touch.phase = TouchPhase.Stationary;
			if (phase == TouchPhase.Ended)
				Input.SetTouches();
			else
				Input.SetTouches(touch);
		}

		// The game's window loses or gets back the focus, then a frame runs. Without Run In Background the desktop player
		// also pauses while its window is out of focus: OnApplicationPause(true) at the end of the frame the focus is lost
		// in (then one more frame), OnApplicationPause(false) before OnApplicationFocus(true) when it comes back.
		public static void Focus(bool focused)
		{
			bool pauses = !Application.runInBackground;
			if (focused && pauses)
				EngineLoop.SendApplicationPause(false);
			EngineLoop.SendApplicationFocus(focused);
			Frames(1);
			if (!focused && pauses)
			{
				EngineLoop.SendApplicationPause(true);
				Frames(1);
			}
		}

		// Presses the key for one frame, then releases it for one frame.
		public static void Key(KeyCode k)
		{
			Input.SetKey(k, true);
			Frames(1);
			Input.SetKey(k, false);
			Frames(1);
		}

		// Presses a button of the first gamepad ("A", "B", "X", "Y", "LB", "RB") for one frame, then releases it for one frame.
		public static void PadButton(string button)
		{
			Input.SetButton("Pad1 " + button, true);
			Frames(1);
			Input.SetButton("Pad1 " + button, false);
			Frames(1);
		}

		// Holds the first gamepad's left stick (x right, y up, -1..1) for the number of frames, then lets it go for one frame.
		public static void Stick(float x, float y, int frames = 1)
		{
			Input.SetAxis("Pad1 LS_X_AXIS", x);
			Input.SetAxis("Pad1 LS_Y_AXIS", -y);
			Frames(frames);
			Input.SetAxis("Pad1 LS_X_AXIS", 0f);
			Input.SetAxis("Pad1 LS_Y_AXIS", 0f);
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

		// The active object of that name (or path) in the loaded scenes (null when none), as GameObject.Find.
		public static GameObject Find(string name)
		{
			return GameObject.Find(name);
		}

		public static T Find<T>(string name) where T : Component
		{
			GameObject go = Find(name);
			return go ? go.GetComponent<T>() : null;
		}

		// The active button on the object of that name, or else the active button whose label text is that;
		// an interactable one before one that is not.
		static Button FindButton(string name)
		{
			Button found = null;
			for (int pass = 0; pass < 2 && found == null; pass++)
			{
				foreach (Button b in Object.FindObjectsOfType<Button>())
				{
					if (!b.gameObject.activeInHierarchy || !b.enabled)
						continue;
					Text label = pass == 1 ? b.GetComponentInChildren<Text>() : null;
					bool match = pass == 0 ? b.name == name : label != null && label.text == name;
					if (match && (found == null || (!Clickable(found) && Clickable(b))))
						found = b;
				}
			}
			return found;
		}

		// Interactable, and no raycast filter on it (as CYEGraphicIgnoreRaycast) turns the pointer away: a player can click it.
		public static bool Clickable(Button b)
		{
			foreach (ICanvasRaycastFilter filter in b.GetComponents<ICanvasRaycastFilter>())
			{
				if (!filter.IsRaycastLocationValid(Vector2.zero, null))
					return false;
			}
			return b.IsInteractable();
		}

		// What the screen shows, as text.
		public static string Screen()
		{
			return ScreenText.Describe();
		}
	}
}
