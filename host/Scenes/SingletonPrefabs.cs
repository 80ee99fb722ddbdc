// The prefabs the game's singletons are made from, registered in Resources under the names their Get() loads
// (game state, sound manager, achievements, network controller, sorter and sprite animator managers;
// the pool manager and the photon NetController are the battle scenes'),
// and the platform controller prefab the config's CYESingletonObjectInstantiator creates.
using UnityEngine;

namespace Host
{
	public static class SingletonPrefabs
	{
		public static void Register(CYECampaignsList campaignsList)
		{
			Resources.Register("CYEGAMESTATECONTROLLER", EngineLoop.BuildPrefab(() =>
			{
				GameObject go = new GameObject("CYEGAMESTATECONTROLLER");
				go.AddComponent<CYEGameStateController>().CampaignsListPrefab = campaignsList;
				return go;
			}));
			Resources.Register("CYESOUNDMANAGER", EngineLoop.BuildPrefab(() =>
			{
				GameObject go = new GameObject("CYESOUNDMANAGER");
				go.AddComponent<AudioSource>();
				// the sounds the game plays by name through the manager (CYESoundManager.PlaySoundType)
				go.AddComponent<CYESoundPlayer>().SoundsLists.AddRange(new[] { MainConfigPrefab.Sounds("window_toggle"), MainConfigPrefab.Sounds("checkbox_positive") });
				go.AddComponent<CYESoundManager>();
				return go;
			}));
			Resources.Register("ACHIEVETHAT", EngineLoop.BuildPrefab(() =>
			{
				GameObject go = new GameObject("ACHIEVETHAT");
				AchieveThat at = go.AddComponent<AchieveThat>();
				at.FakeMode = false;
				at.DebugMode = false;
				at.FakeSarverPrefab = new GameObject("ATFakeSarver");
				at.FakeSarverPrefab.AddComponent<ATFakeSarver>();
				return go;
			}));
			Resources.Register("CYEMAINNET", EngineLoop.BuildPrefab(() =>
			{
				GameObject go = new GameObject("CYEMAINNET");
				go.AddComponent<CYENetController>();
				return go;
			}));
			Resources.Register("CYESORTERMANAGER", EngineLoop.BuildPrefab(() => Manager<CYESorterManager>("CYESORTERMANAGER")));
			Resources.Register("CYESPRITEANIMATORMANAGER", EngineLoop.BuildPrefab(() => Manager<CYESpriteAnimatorManager>("CYESPRITEANIMATORMANAGER")));
		}

		static GameObject Manager<T>(string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.AddComponent<T>();
			return go;
		}

		// Call inside EngineLoop.BuildPrefab: the platform controller with Steam (stand-in, not running) and the Soomla store (answers unpaid).
		public static GameObject PlatformController()
		{
			GameObject go = new GameObject("CYEPLATFORMCONTROLLER");
			go.AddComponent<SteamManager>();
			CYEPlatformController pc = go.AddComponent<CYEPlatformController>();
			pc.SoomlaEnabled = true;
			pc.UILockerPrefab = UILockerPrefab();
			return go;
		}

		static GameObject UILockerPrefab()
		{
			GameObject go = UiKit.Node(null, "UILocker");
			go.AddComponent<UnityEngine.UI.Image>().sprite = UiKit.Blank();
			UnityEngine.UI.Button b = go.AddComponent<UnityEngine.UI.Button>();
			CYEGenericUILocker locker = go.AddComponent<CYEGenericUILocker>();
			UiKit.OnClick(b, locker, "OnClick");
			return go;
		}
	}
}
