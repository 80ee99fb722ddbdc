// Stand-in for UnityEngine.Input: state set from outside by the host before each frame; Down/Up come from the change between frames.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_PrevKeys = new HashSet<KeyCode>();
		static readonly HashSet<string> s_Buttons = new HashSet<string>();
		static readonly HashSet<string> s_PrevButtons = new HashSet<string>();
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static Vector3 s_MousePosition;
		static Vector2 s_MouseScrollDelta;
		static Touch[] s_Touches = new Touch[0];
		static string[] s_JoystickNames = new string[0];

		internal static void Reset()
		{
			s_Keys.Clear();
			s_PrevKeys.Clear();
			s_Buttons.Clear();
			s_PrevButtons.Clear();
			s_Axes.Clear();
			s_MousePosition = Vector3.zero;
			s_MouseScrollDelta = Vector2.zero;
			s_Touches = new Touch[0];
			s_JoystickNames = new string[0];
			touchSupported = false;
			mousePresent = true;
		}

		static Input()
		{
			Reset();
		}

		internal static void EndFrame()
		{
			s_PrevKeys.Clear();
			s_PrevKeys.UnionWith(s_Keys);
			s_PrevButtons.Clear();
			s_PrevButtons.UnionWith(s_Buttons);
		}

		// ---- host setters ----

		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				s_Keys.Add(key);
			}
			else
			{
				s_Keys.Remove(key);
			}
		}

		public static void SetMouseButton(int button, bool down)
		{
			SetKey(KeyCode.Mouse0 + button, down);
		}

		public static void SetMousePosition(Vector3 position)
		{
			s_MousePosition = position;
		}

		public static void SetMouseScrollDelta(Vector2 delta)
		{
			s_MouseScrollDelta = delta;
		}

		public static void SetAxis(string axisName, float value)
		{
			s_Axes[axisName] = value;
		}

		public static void SetButton(string buttonName, bool down)
		{
			if (down)
			{
				s_Buttons.Add(buttonName);
			}
			else
			{
				s_Buttons.Remove(buttonName);
			}
		}

		public static void SetTouches(params Touch[] touches)
		{
			s_Touches = touches ?? new Touch[0];
		}

		public static void SetJoystickNames(params string[] names)
		{
			s_JoystickNames = names ?? new string[0];
		}

		// ---- what the game reads ----

		public static bool GetKey(KeyCode key)
		{
			return s_Keys.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_Keys.Contains(key) && !s_PrevKeys.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return !s_Keys.Contains(key) && s_PrevKeys.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return GetKeyUp(KeyCode.Mouse0 + button);
		}

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}

		public static Vector2 mouseScrollDelta
		{
			// Keeps whatever the host last set, across frames. Unity's value covers the scroll of
			// the current frame only.
			get { return s_MouseScrollDelta; }
		}

		public static bool mousePresent { get; set; }

		public static float GetAxis(string axisName)
		{
			float v;
			// A name that was never set returns 0 here. Unity throws an ArgumentException for an
			// axis that is not set up in its input manager.
			return s_Axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static bool GetButton(string buttonName)
		{
			// An unknown button name is simply false here. Unity throws for a button that is not
			// set up in its input manager.
			return s_Buttons.Contains(buttonName);
		}

		public static bool GetButtonDown(string buttonName)
		{
			return s_Buttons.Contains(buttonName) && !s_PrevButtons.Contains(buttonName);
		}

		public static bool GetButtonUp(string buttonName)
		{
			return !s_Buttons.Contains(buttonName) && s_PrevButtons.Contains(buttonName);
		}

		public static string[] GetJoystickNames()
		{
			return (string[])s_JoystickNames.Clone();
		}

		public static bool touchSupported { get; set; }

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_Touches.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			return s_Touches[index];
		}
	}
}
