// Small helpers that build UI objects in code, as the Unity scenes and prefabs hold them: canvases, panels,
// texts, images, buttons with their click calls, input fields, the camera, the event system and the loading screen.
// Missing art is a blank sprite.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
	public static class UiKit
	{
		// UI objects are laid out one row each, top to bottom in the order they are made (rows restart at each canvas),
		// so that gamepad navigation (nearest selectable in the stick's direction) has positions to go by.
		public const float RowHeight = 40f;
		static int s_Row;

		public static Sprite Blank()
		{
			return new Sprite();
		}

		public static GameObject Node(Transform parent, string name, bool active = true)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			if (parent)
			{
				go.transform.SetParent(parent, false);
				go.transform.position = new Vector3(0f, -RowHeight * s_Row++, 0f);
			}
			if (!active)
				go.SetActive(false);
			return go;
		}

		public static GameObject Canvas(string name)
		{
			s_Row = 0;
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.AddComponent<Canvas>();
			go.AddComponent<CanvasScaler>();
			go.AddComponent<GraphicRaycaster>();
			return go;
		}

		public static GameObject Panel(Transform parent, string name, bool active = true)
		{
			GameObject go = Node(parent, name, active);
			go.AddComponent<Image>().sprite = Blank();
			return go;
		}

		public static Text Text(Transform parent, string name, string text, bool active = true)
		{
			GameObject go = Node(parent, name, active);
			Text t = go.AddComponent<Text>();
			t.text = text;
			return t;
		}

		public static Image Image(Transform parent, string name, bool active = true)
		{
			GameObject go = Node(parent, name, active);
			Image img = go.AddComponent<Image>();
			img.sprite = Blank();
			return img;
		}

		// A button with an image, a label text child (when label is not null) and a click call to target.method().
		public static Button Button(Transform parent, string name, string label, Object target, string method, bool active = true)
		{
			GameObject go = Node(parent, name, active);
			go.AddComponent<Image>().sprite = Blank();
			Button b = go.AddComponent<Button>();
			if (label != null)
				Text(go.transform, "Text", label);
			if (target)
				OnClick(b, target, method);
			return b;
		}

		public static ClickCall OnClick(Button button, Object target, string method)
		{
			ClickCall call = button.gameObject.AddComponent<ClickCall>();
			call.Target = target;
			call.Method = method;
			return call;
		}

		public static ClickCall OnClick(Button button, Object target, string method, string arg)
		{
			ClickCall call = OnClick(button, target, method);
			call.Kind = ClickCall.ArgKind.String;
			call.StringArg = arg;
			return call;
		}

		public static ClickCall OnClick(Button button, Object target, string method, int arg)
		{
			ClickCall call = OnClick(button, target, method);
			call.Kind = ClickCall.ArgKind.Int;
			call.IntArg = arg;
			return call;
		}

		public static ClickCall OnClick(Button button, Object target, string method, bool arg)
		{
			ClickCall call = OnClick(button, target, method);
			call.Kind = ClickCall.ArgKind.Bool;
			call.BoolArg = arg;
			return call;
		}

		// An on/off toggle button as the settings panel has it: a Text child and the ImageYes / ImageNo images; its sound
		// player plays the checkbox sound on click (from the config's lists).
		public static Button Toggle(Transform parent, string name, Object target, string method)
		{
			Button b = Button(parent, name, "ON", target, method);
			OnClick(b, b.gameObject.AddComponent<CYESoundPlayer>(), "PlaySoundFromList", "checkbox_positive");
			Image(b.transform, "ImageYes");
			Image(b.transform, "ImageNo", false);
			return b;
		}

		// Gives the first Text in the object an I2 Localize component with the term (its text follows the language).
		public static T Term<T>(T component, string term) where T : Component
		{
			Text t = component.GetComponentInChildren<Text>(true);
			if (t)
				t.gameObject.AddComponent<I2.Loc.Localize>().mTerm = term;
			return component;
		}

		public static InputField InputField(Transform parent, string name)
		{
			GameObject go = Node(parent, name);
			go.AddComponent<Image>().sprite = Blank();
			InputField field = go.AddComponent<InputField>();
			field.text = string.Empty;
			return field;
		}

		// The orthographic main camera at (x, y, -10).
		public static Camera Camera(float x = 0f, float y = 0f)
		{
			GameObject go = new GameObject("Main Camera");
			go.tag = "MainCamera";
			go.transform.position = new Vector3(x, y, -10f);
			Camera cam = go.AddComponent<Camera>();
			cam.orthographic = true;
			cam.orthographicSize = 5f;
			return cam;
		}

		public static EventSystem EventSystem()
		{
			GameObject go = new GameObject("EventSystem");
			return go.AddComponent<EventSystem>();
		}

		// The loading screen under a canvas: a background image and a loading text, both hidden until a scene change fades in.
		public static CYELoadingScreenUI LoadingScreen(Transform canvas)
		{
			GameObject go = Node(canvas, "LoadingScreenUI");
			CYELoadingScreenUI ui = go.AddComponent<CYELoadingScreenUI>();
			ui.BackgroundImage = Image(go.transform, "Background", false);
			ui.BackgroundImage.color = new Color(0f, 0f, 0f, 0f);
			ui.LoadingTextParent = Node(go.transform, "Loading", false);
			Text(ui.LoadingTextParent.transform, "LoadingText", "Loading...");
			return ui;
		}
	}
}
