// Stand-in for UnityEngine.Screen: the window size and resolutions, set by the host (and by SetResolution).
namespace UnityEngine
{
	public static class Screen
	{
		static Resolution[] s_Resolutions;

		internal static void Reset()
		{
			width = 1280;
			height = 720;
			fullScreen = false;
			sleepTimeout = SleepTimeout.SystemSetting;
			s_Resolutions = null;
		}

		static Screen()
		{
			Reset();
		}

		public static int width { get; set; }

		public static int height { get; set; }

		public static bool fullScreen { get; set; }

		public static int sleepTimeout { get; set; }

		// Settable by the host; by default the one current size.
		public static Resolution[] resolutions
		{
			get
			{
				if (s_Resolutions != null)
				{
					return (Resolution[])s_Resolutions.Clone();
				}
				Resolution r = new Resolution();
				r.width = width;
				r.height = height;
				r.refreshRate = 60;
				return new Resolution[] { r };
			}
			set { s_Resolutions = value; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}
}
