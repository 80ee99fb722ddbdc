// Builds the CYEMAINCONFIG prefab that CYEMainConfig.Get() loads from Resources, with its settings objects.
using UnityEngine;

namespace Host
{
	public static class MainConfigPrefab
	{
		public static GameObject Register()
		{
			GameObject prefab = EngineLoop.BuildPrefab(Build);
			Resources.Register("CYEMAINCONFIG", prefab);
			return prefab;
		}

		static GameObject Build()
		{
			GameObject go = new GameObject("CYEMAINCONFIG");
			go.AddComponent<CYEMainConfig>();
			return go;
		}
	}
}
