// Small builders the battle scenes share: blank placeholder sprites, sprite objects, UI panels, texts and buttons.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class BattleKit
	{
		// A blank placeholder sprite with a name (missing art).
		public static Sprite Blank(string name)
		{
			Sprite s = new Sprite();
			s.name = name;
			return s;
		}

		public static GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			if (parent)
			{
				go.transform.SetParent(parent.transform, false);
			}
			return go;
		}

		public static SpriteRenderer SpriteChild(GameObject parent, string name)
		{
			GameObject go = Child(parent, name);
			SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
			sr.sprite = Blank(name);
			return sr;
		}

		public static TextMesh TextMeshChild(GameObject parent, string name, string text)
		{
			GameObject go = Child(parent, name);
			TextMesh tm = go.AddComponent<TextMesh>();
			tm.text = text;
			return tm;
		}

		// ---- UI ----

		public static RectTransform Rect(GameObject go)
		{
			RectTransform rt = go.GetComponent<RectTransform>();
			return rt ? rt : go.AddComponent<RectTransform>();
		}

		public static GameObject Panel(GameObject parent, string name)
		{
			GameObject go = Child(parent, name);
			Rect(go);
			return go;
		}

		// A panel with an image filling its parent (stretched anchors).
		public static GameObject FullPanel(GameObject parent, string name)
		{
			GameObject go = Panel(parent, name);
			RectTransform rt = Rect(go);
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.sizeDelta = Vector2.zero;
			Image img = go.AddComponent<Image>();
			img.raycastTarget = false;
			return go;
		}

		public static Text TextChild(GameObject parent, string name, string text)
		{
			GameObject go = Panel(parent, name);
			Text t = go.AddComponent<Text>();
			t.text = text;
			t.raycastTarget = false;
			return t;
		}

		public static Image ImageChild(GameObject parent, string name)
		{
			GameObject go = Panel(parent, name);
			Image img = go.AddComponent<Image>();
			img.sprite = Blank(name);
			img.raycastTarget = false;
			return img;
		}

		// A button with an image and a text child "Text"; placed at a position on its parent.
		public static Button ButtonChild(GameObject parent, string name, string label, Vector2 position)
		{
			GameObject go = Panel(parent, name);
			go.AddComponent<Image>().sprite = Blank(name);
			Button b = go.AddComponent<Button>();
			RectTransform rt = Rect(go);
			rt.anchoredPosition = position;
			rt.sizeDelta = new Vector2(120f, 40f);
			if (label != null)
			{
				TextChild(go, "Text", label);
			}
			return b;
		}

		public static Button ButtonChild(GameObject parent, string name, string label)
		{
			return ButtonChild(parent, name, label, Vector2.zero);
		}
	}
}
