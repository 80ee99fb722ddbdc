// The story map's world: the object with CYEWorldController + CYEStoryMapController (and the water, the tiles manager, the
// squad upgrades, the human army), its children Tiles (areas with their StoryTiles), Squads (the player's squad), Buildings,
// StoryPath (the path nodes, the battle ones in order) and StoryBattles (the story battle icons in the same order), the
// village and the bonus battle, and the camera. Map: 8 x 3 tiles, x 0..7, y 0..2 (tile centres on whole numbers).
//   area 0 (unlocked): x 0..3 — the squad starts at (0,1), the village (unguarded, pays beer) at (2,2), the bonus battle at (2,0)
//                      (it asks for 1 respect: the story battle's)
//   area 1 (locked):   x 4..6 — the story battle Battle_AI_1 at (4,1); winning it unlocks the area and brings archers to the shop
//   area 2 (locked):   x 7 — no battle; under the fog (FadeTilePrefab, 0.8 beside area 1) until area 1 is unlocked, then it fades out
//   path: (0,1) .. (6,1) along y = 1
// Its look (BattleDecor): margins and clouds around the map, a windmill, the camera's position fixer and ambient sound.
using UnityEngine;

namespace Host
{
	public static class StoryMapWorld
	{
		public const int Width = 8;
		public const int Height = 3;
		public const int FirstLockedX = 4;
		public const int FarAreaX = 7;
		public static readonly Vector3 SquadStart = new Vector3(0f, 1f, 0f);
		public static readonly Vector3 VillagePos = new Vector3(2f, 2f, 0f);
		public static readonly Vector3 BonusBattlePos = new Vector3(2f, 0f, 0f);
		public static readonly Vector3 StoryBattlePos = new Vector3(4f, 1f, 0f);

		public static GameObject Build()
		{
			BattleDecor.Assets();
			Camera cam = UiKit.Camera(3f, 1f);
			cam.gameObject.AddComponent<CYECameraController>();
			cam.gameObject.AddComponent<CYECameraShake>();
			BattleDecor.CameraParts(cam.gameObject);
			UnityDefaults.Apply(cam.gameObject);

			GameObject world = new GameObject("World");
			world.AddComponent<CYETilesManager>();
			CYEWorldController wc = world.AddComponent<CYEWorldController>();
			wc.ShopPrefab = BattlePrefabs.Shop;
			CYEStoryMapController smc = world.AddComponent<CYEStoryMapController>();
			smc.ExclamationMarkPrefab = StoryMapPrefabs.ExclamationMark;
			smc.FadeTilePrefab = FadeTilePrefab();
			world.AddComponent<CYEWaterRender>();
			world.AddComponent<CYEHumanArmyController>().Player = CYE_PLAYER.PLAYER1;
			AddUpgrades(world);

			GameObject tiles = BattleKit.Child(world, "Tiles");
			GameObject unlocked = Area(tiles, "Area0", true);
			GameObject locked = Area(tiles, "Area1", false);
			GameObject far = Area(tiles, "Area2", false);
			for (int x = 0; x < Width; x++)
			{
				for (int y = 0; y < Height; y++)
				{
					GameObject area = x < FirstLockedX ? unlocked : x < FarAreaX ? locked : far;
					BattleScene.Tile(area.transform.Find("StoryTiles"), x, y, x < FirstLockedX ? CYE_PLAYER.PLAYER1 : CYE_PLAYER.PLAYER2);
				}
			}

			GameObject squads = BattleKit.Child(world, "Squads");
			BattleKit.Child(world, "Buildings");

			GameObject path = BattleKit.Child(world, "StoryPath");
			for (int x = 0; x < FarAreaX; x++)
			{
				GameObject node = BattleKit.Child(path, "P" + x);
				node.transform.position = new Vector3(x, 1f, 0f);
				CYEStoryMapPathController pc = node.AddComponent<CYEStoryMapPathController>();
				pc.IsBattle = x == (int)StoryBattlePos.x;
			}

			GameObject battles = BattleKit.Child(world, "StoryBattles");
			smc.StoryBattlesContainer = battles;
			CYEStoryMapBattleController story = BattleIcon(battles, StoryMapPrefabs.StoryBattleName, StoryBattlePos, StoryMapPrefabs.StoryBattle);
			story.StuffToShowBefore = StoryMapPrefabs.DialogueBefore;
			story.StuffToShowAfter = StoryMapPrefabs.DialogueAfter;
			story.NewShopAssortmentAfterWin.Add(Assortment("archers", 1));

			GameObject places = BattleKit.Child(world, "Places");
			Village(places);
			CYEStoryMapBattleController bonus = BattleIcon(places, StoryMapPrefabs.BonusBattleName, BonusBattlePos, StoryMapPrefabs.BonusBattle);
			bonus.gameObject.AddComponent<CYEStoryMapBonusBattleController>();
			bonus.RequairedRespectPoints = 1;

			BattleDecor.Margins(world);
			BattleDecor.Clouds(world);
			BattleDecor.Windmill(world, new Vector3(-1f, 2f, 0f));

			CYESquadController squad = BattleScene.Squad(squads.transform, SquadStart.x, SquadStart.y, CYE_PLAYER.PLAYER1, 5);
			squad.gameObject.AddComponent<CYEAlmanachHint>().NameID = "peasants";
			UnityDefaults.Apply(world);
			return world;
		}

		// The fog over a locked area's tiles (and the margins beside them), made by CYEStoryMapController for each area beyond
		// the next locked one: its sprite's alpha is the fog's opacity; it fades out when the area before it is unlocked.
		static GameObject FadeTilePrefab()
		{
			return BattlePrefabs.Prefab(() =>
			{
				GameObject go = new GameObject("FadeTile");
				go.AddComponent<CYEFadeOutTile>();
				BattleKit.SpriteChild(go, "Fog");
				return go;
			});
		}

		// Peasants of the player march faster on the map (level 1 of their upgrades).
		static void AddUpgrades(GameObject world)
		{
			CYEUpgradeSquadsController upgrades = world.AddComponent<CYEUpgradeSquadsController>();
			CYEUpgradeSquad peasants = new CYEUpgradeSquad();
			peasants.SquadType = "Peasant";
			CYEUpgradeData faster = new CYEUpgradeData();
			faster.MovementSpeedMultiplier = 1.5f;
			faster.AttackForceMultiplier = 1.25f;
			peasants.Levels = new[] { new CYEUpgradeData(), faster };
			upgrades.Squads = new[] { peasants };

			CYEUpgradeLevelController levels = world.AddComponent<CYEUpgradeLevelController>();
			CYEUpgradeLevel level = new CYEUpgradeLevel();
			level.SquadType = "Peasant";
			level.CurrentLevel = 1;
			levels.CurrentLevelsForPlayer[0].CurrentLevels = new[] { level };
		}

		static GameObject Area(GameObject tiles, string name, bool unlocked)
		{
			GameObject area = BattleKit.Child(tiles, name);
			area.AddComponent<CYEStoryMapAreaController>().IsUnlocked = unlocked;
			BattleKit.Child(area, "StoryTiles");
			return area;
		}

		// A battle icon on the map: its look (post, won heads, lock) and the battle's name.
		static CYEStoryMapBattleController BattleIcon(GameObject parent, string name, Vector3 pos, CYEBattleDescription data)
		{
			GameObject go = BattleKit.Child(parent, name);
			go.transform.position = pos;
			CYEStoryMapBattleController battle = go.AddComponent<CYEStoryMapBattleController>();
			battle.BattleDataPrefab = data ? data.gameObject : null;
			GameObject visual = BattleKit.Child(go, "VisualParts");
			BattleKit.SpriteChild(visual, "BattlePost");
			GameObject won = BattleKit.Child(visual, "BattleWon");
			for (int i = 0; i < 3; i++)
			{
				BattleKit.SpriteChild(won, "RespectHead" + i);
			}
			BattleKit.Child(visual, "BattleLocked").SetActive(false);
			BattleKit.TextMeshChild(go, "BattleName", name);
			return battle;
		}

		// An unguarded village: walking in takes it; then it pays beer tribute and the shop gets new goods.
		static void Village(GameObject parent)
		{
			GameObject go = BattleKit.Child(parent, "Village_1");
			go.transform.position = VillagePos;
			CYEStoryMapBattleController battle = go.AddComponent<CYEStoryMapBattleController>();
			CYEStoryMapVillage village = go.AddComponent<CYEStoryMapVillage>();
			village.IsGuarded = false;
			village.BeerTributeQuantity = 3;
			battle.NewShopAssortmentAfterWin.Add(Assortment("landmine", 2));
			battle.NewShopAssortmentAfterWin.Add(Assortment("smokescreen", 1));
			battle.NewShopAssortmentAfterWin.Add(Assortment("booster", 3));
			GameObject visual = BattleKit.Child(go, "VisualParts");
			BattleKit.SpriteChild(visual, "Houses");
			GameObject tribute = BattleKit.Child(go, "BeerTribute");
			GameObject beerImage = BattleKit.Child(tribute, "BeerImage");
			BattleKit.TextMeshChild(beerImage, "Text", "0");
			BattleKit.TextMeshChild(beerImage, "Text1", "0");
			BattleKit.SpriteChild(go, "GuardPost");
			village.TakeOverFlagObject = BattleKit.SpriteChild(go, "TakeOverFlag").gameObject;
			village.TakeOverFlagObject.AddComponent<Animator>();
			CYEAnimatorForSpecificPlayer flagLook = village.TakeOverFlagObject.AddComponent<CYEAnimatorForSpecificPlayer>();
			flagLook.Player1Animator = new AnimatorOverrideController(new RuntimeAnimatorController(new AnimationClip("FlagPlayer1", 1f)));
			flagLook.Player2Animator = new AnimatorOverrideController(new RuntimeAnimatorController(new AnimationClip("FlagPlayer2", 1f)));
			flagLook.NeutralAnimator = new AnimatorOverrideController(new RuntimeAnimatorController(new AnimationClip("FlagNeutral", 1f)));
			village.TakeOverFlagObject.SetActive(false);
			go.AddComponent<CYEAlmanachHint>().NameID = "village";
		}

		static CYEStoryMapBattleController.NewShopAssortmentSet Assortment(string item, int quantity)
		{
			CYEStoryMapBattleController.NewShopAssortmentSet set = new CYEStoryMapBattleController.NewShopAssortmentSet();
			set.ItemNameID = item;
			set.QuantityToAdd = quantity;
			return set;
		}
	}
}
