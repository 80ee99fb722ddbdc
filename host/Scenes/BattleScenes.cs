// Registers the battle scenes (against the AI, two players on this machine, online), the prefabs they instantiate,
// the battle-only parts of the config prefab still empty, the battles' entries in the campaigns list and the main menu's
// list of battles against the AI.
using UnityEngine;

namespace Host
{
	public static class BattleScenes
	{
		public const string AIBattle = "Battle_AI_1";
		public const string LocalBattle = "Battle_Local_1";
		public const string OnlineBattle = "Battle_Online_1";
		public const string DragonBattle = "Battle_Dragon_1";
		public const string PremiumOnlineBattle = "Battle_Online_2";

		public static void Register()
		{
			BattlePrefabs.Build();
			FillConfig();
			RegisterResources();

			EngineLoop.RegisterScene(AIBattle, () => BattleScene.Build(AIBattle, BattleKind.AI));
			EngineLoop.RegisterScene(LocalBattle, () => BattleScene.Build(LocalBattle, BattleKind.Local));
			EngineLoop.RegisterScene(OnlineBattle, () => { BattleScene.Build(OnlineBattle, BattleKind.Online); Opponent.BattleLoaded(); });
			EngineLoop.RegisterScene(DragonBattle, () => BattleScene.Build(DragonBattle, BattleKind.AI, true));
			EngineLoop.RegisterScene(PremiumOnlineBattle, () => { BattleScene.Build(PremiumOnlineBattle, BattleKind.Online); Opponent.BattleLoaded(); });

			if (GameLists.CampaignsList)
			{
				GameLists.CampaignsList.LocalMultiBattles.Add(Description(LocalBattle));
				GameLists.CampaignsList.OnlineMultiBattles.Add(Description(OnlineBattle));
				GameLists.CampaignsList.OnlineMultiBattles.Add(Description(PremiumOnlineBattle, false));
			}
			GameLists.BattlesList = EngineLoop.BuildPrefab(() => new GameObject("BattlesList")).AddComponent<CYEBattlesList>();
			GameLists.BattlesList.Battles.Add(Description(AIBattle));
			GameLists.BattlesList.Battles.Add(Description(DragonBattle));
		}

		static CYEBattleDescription Description(string name, bool free = true)
		{
			GameObject go = EngineLoop.BuildPrefab(() => new GameObject(name));
			CYEBattleDescription description = go.AddComponent<CYEBattleDescription>();
			description.BattleName = name;
			description.AvailableOnFreeAccountStatus = free;
			return description;
		}

		// The battle prefabs the code reaches through CYEMainConfig, where the config prefab has none yet.
		static void FillConfig()
		{
			GameObject prefab = Resources.Load("CYEMAINCONFIG") as GameObject;
			CYEMainConfig config = prefab ? prefab.GetComponent<CYEMainConfig>() : null;
			if (!config)
			{
				return;
			}
			if (config.GameplaySettings == null)
			{
				config.GameplaySettings = new CYEGameplaySettings();
			}
			if (config.InputSettings == null)
			{
				config.InputSettings = new CYEInputSettings();
			}
			if (config.GraphicsSettings == null)
			{
				config.GraphicsSettings = new CYEGraphicsSettings();
			}
			if (config.CombatSettings == null)
			{
				config.CombatSettings = new CYECombatSettings();
			}
			if (config.AudioSettings == null)
			{
				config.AudioSettings = new CYEAudioSettings();
			}
			if (config.DebugSettings == null)
			{
				config.DebugSettings = new CYEDebugSettings();
			}

			CYEGameplaySettings gameplay = config.GameplaySettings;
			if (!gameplay.DefaultSquad)
			{
				gameplay.DefaultSquad = BattlePrefabs.Peasants.GetComponent<CYESquadController>();
			}
			if (!gameplay.SquadFlagPrefab)
			{
				gameplay.SquadFlagPrefab = BattlePrefabs.Flag;
			}
			if (!gameplay.BuildingBannerPrefab)
			{
				gameplay.BuildingBannerPrefab = BattlePrefabs.Banner;
			}

			CYEInputSettings input = config.InputSettings;
			if (!input.LineDrawerPrefab)
			{
				input.LineDrawerPrefab = BattlePrefabs.LineDrawerP1;
			}
			if (!input.GeneriaLineDrawerPrefab)
			{
				input.GeneriaLineDrawerPrefab = BattlePrefabs.LineDrawerP2;
			}
			if (!input.SquadCountButtonPrefab)
			{
				input.SquadCountButtonPrefab = BattlePrefabs.CountButton;
			}
			if (!input.SquadSmoothCountButtonPrefab)
			{
				input.SquadSmoothCountButtonPrefab = BattlePrefabs.CountButton;
			}
			if (!input.SquadSmoothCountPanelPlayer1Prefab)
			{
				input.SquadSmoothCountPanelPlayer1Prefab = BattlePrefabs.CountPanelP1.GetComponent<CYESquadSmoothCountController>();
			}
			if (!input.SquadSmoothCountPanelPlayer2Prefab)
			{
				input.SquadSmoothCountPanelPlayer2Prefab = BattlePrefabs.CountPanelP2.GetComponent<CYESquadSmoothCountController>();
			}

			CYEGraphicsSettings graphics = config.GraphicsSettings;
			if (!graphics.BuildingSkullPrefab)
			{
				graphics.BuildingSkullPrefab = BattlePrefabs.Skull;
			}
			if (!graphics.SquadTalkCloud)
			{
				graphics.SquadTalkCloud = BattlePrefabs.TalkCloud.GetComponent<CYESquadTalkCloud>();
			}
			// as loaded by Unity: the settings' arrays and lists empty rather than null (e.g. AudioSettings.TileTakingOverSounds)
			UnityDefaults.Apply(prefab);
		}

		// Resources the battle code loads by name, unless another part of the host registered them.
		static void RegisterResources()
		{
			if (!Resources.Load("NetController"))
			{
				// PhotonNetwork.Instantiate("NetController"): the view the two sides of an online battle talk through
				GameObject netController = EngineLoop.BuildPrefab(() =>
				{
					GameObject go = new GameObject("NetController");
					go.AddComponent<PhotonView>();
					go.AddComponent<CYENetViewController>();
					return go;
				});
				Resources.Register("NetController", netController);
			}
			if (!Resources.Load("CYEPOOLMANAGER"))
			{
				Resources.Register("CYEPOOLMANAGER", BattlePrefabs.PoolManager);
			}
		}
	}
}
