// Stand-in for UnityEngine.GUI, GUISkin and GUIStyle (immediate-mode debug GUI): styles keep their settings, nothing is drawn.
namespace UnityEngine
{
	public static class GUI
	{
		static GUISkin s_Skin = new GUISkin();

		public static GUISkin skin
		{
			get { return s_Skin; }
			set { s_Skin = value ?? new GUISkin(); }
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle label = new GUIStyle();
	}

	public sealed class GUIStyle
	{
		public int fontSize;
		public bool wordWrap;
		public TextAnchor alignment;

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			fontSize = other.fontSize;
			wordWrap = other.wordWrap;
			alignment = other.alignment;
		}
	}
}
