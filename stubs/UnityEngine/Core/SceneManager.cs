// Stand-in for UnityEngine.SceneManagement.SceneManager: loads scenes from the host's registry at the end of the frame.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			EngineLoop.RequestLoad(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			EngineLoop.RequestLoad(sceneName, mode);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			EngineLoop.RequestLoad(sceneBuildIndex, LoadSceneMode.Single);
		}

		public static Scene GetActiveScene()
		{
			return new Scene(EngineLoop.ActiveSceneName, EngineLoop.SceneIndex(EngineLoop.ActiveSceneName));
		}
	}
}
