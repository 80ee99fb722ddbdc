// Stand-in for UnityEngine.Application: platform facts the host may set, level loading (deferred to frame end), Quit.
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string s_PersistentDataPath;

		internal static void Reset()
		{
			s_PersistentDataPath = null;
			platform = RuntimePlatform.LinuxPlayer;
			systemLanguage = SystemLanguage.English;
			targetFrameRate = -1;
			runInBackground = false;
		}

		static Application()
		{
			Reset();
		}

		// Settable by the host; defaults to a folder under the temp dir. Created on first use.
		public static string persistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null)
				{
					s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
				}
				Directory.CreateDirectory(s_PersistentDataPath);
				return s_PersistentDataPath;
			}
			set { s_PersistentDataPath = value; }
		}

		public static string dataPath
		{
			get { return Path.Combine(Path.GetTempPath(), "UnityStandIn", "Data"); }
		}

		public static RuntimePlatform platform { get; set; }

		public static SystemLanguage systemLanguage { get; set; }

		public static bool isEditor
		{
			get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; }
		}

		public static bool isMobilePlatform
		{
			get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; }
		}

		public static bool isConsolePlatform
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			// This is fixed at true even when an editor platform is set, so code that Unity runs
			// only outside play mode never runs here.
			get { return true; }
		}

		public static string version
		{
			// This is fixed at 1.0, unlike Unity's value, which comes from the project's player
			// settings.
			get { return "1.0"; }
		}

		public static int targetFrameRate { get; set; }

		public static bool runInBackground { get; set; }

		public static void Quit()
		{
			EngineLoop.QuitRequested = true;
		}

		public static void OpenURL(string url)
		{
			EngineLoop.OpenedURLs.Add(url);
		}

		// ---- levels ----

		public static void LoadLevel(string name)
		{
			EngineLoop.RequestLoad(name, SceneManagement.LoadSceneMode.Single);
		}

		public static void LoadLevel(int index)
		{
			EngineLoop.RequestLoad(index, SceneManagement.LoadSceneMode.Single);
		}

		public static string loadedLevelName
		{
			get { return EngineLoop.ActiveSceneName; }
		}

		public static int loadedLevel
		{
			get { return EngineLoop.SceneIndex(EngineLoop.ActiveSceneName); }
		}

		public static int levelCount
		{
			get { return EngineLoop.SceneCount; }
		}

		public static bool isLoadingLevel
		{
			get { return EngineLoop.IsLoading; }
		}
	}
}
