// The story map's world: the object with CYEWorldController + CYEStoryMapController (and the water, the tiles manager, the
// squad upgrades, the human army), its children Tiles (areas with their StoryTiles), Squads (the player's squad), Buildings,
// StoryPath (the path nodes, the battle ones in order) and StoryBattles (the story battle icons in the same order), the
// village and the bonus battle, and the camera. Map: 7 x 3 tiles, x 0..6, y 0..2 (tile centres on whole numbers).
//   area 0 (unlocked): x 0..3 — the squad starts at (0,1), the village (unguarded, pays beer) at (2,2), the bonus battle at (2,0)
//   area 1 (locked):   x 4..6 — the story battle Battle_AI_1 at (4,1); winning it unlocks the area
//   path: (0,1) .. (6,1) along y = 1
using UnityEngine;

namespace Host
{
	public static class StoryMapWorld
	{
		public const int Width = 7;
		public const int Height = 3;
		public const int FirstLockedX = 4;
		public static readonly Vector3 SquadStart = new Vector3(0f, 1f, 0f);
		public static readonly Vector3 VillagePos = new Vector3(2f, 2f, 0f);
		public static readonly Vector3 BonusBattlePos = new Vector3(2f, 0f, 0f);
		public static readonly Vector3 StoryBattlePos = new Vector3(4f, 1f, 0f);

		public static GameObject Build()
		{
			Camera cam = UiKit.Camera(4.5f, 1f);
			cam.gameObject.AddComponent<CYECameraController>();

			GameObject world = new GameObject("World");
			world.AddComponent<CYETilesManager>();
			CYEWorldController wc = world.AddComponent<CYEWorldController>();
			wc.ShopPrefab = BattlePrefabs.Shop;
			CYEStoryMapController smc = world.AddComponent<CYEStoryMapController>();
			smc.ExclamationMarkPrefab = StoryMapPrefabs.ExclamationMark;
			world.AddComponent<CYEWaterRender>();
			world.AddComponent<CYEHumanArmyController>().Player = CYE_PLAYER.PLAYER1;
			AddUpgrades(world);

			GameObject tiles = BattleKit.Child(world, "Tiles");
			GameObject unlocked = Area(tiles, "Area0", true);
			GameObject locked = Area(tiles, "Area1", false);
			for (int x = 0; x < Width; x++)
			{
				for (int y = 0; y < Height; y++)
				{
					Tile(x < FirstLockedX ? unlocked : locked, x, y, x < FirstLockedX ? CYE_PLAYER.PLAYER1 : CYE_PLAYER.PLAYER2);
				}
			}

			GameObject squads = BattleKit.Child(world, "Squads");
			BattleKit.Child(world, "Buildings");

			GameObject path = BattleKit.Child(world, "StoryPath");
			for (int x = 0; x < Width; x++)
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

			GameObject places = BattleKit.Child(world, "Places");
			Village(places);
			CYEStoryMapBattleController bonus = BattleIcon(places, StoryMapPrefabs.BonusBattleName, BonusBattlePos, StoryMapPrefabs.BonusBattle);
			bonus.gameObject.AddComponent<CYEStoryMapBonusBattleController>();

			GameObject squadGo = (GameObject)Object.Instantiate(BattlePrefabs.Peasants, SquadStart, Quaternion.identity);
			squadGo.name = "PlayerSquad";
			squadGo.transform.SetParent(squads.transform, true);
			CYESquadController squad = squadGo.GetComponent<CYESquadController>();
			squad.Player = CYE_PLAYER.PLAYER1;
			squad.InitialPersonCount = 5;
			squadGo.AddComponent<CYEAlmanachHint>().NameID = "peasants";
			return world;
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

		// A tile: the controller with its sprites per owner and the tile sprite child it takes as its look.
		static CYETileController Tile(GameObject parent, int x, int y, CYE_PLAYER player)
		{
			Transform storyTiles = parent.transform.Find("StoryTiles");
			GameObject go = BattleKit.Child(storyTiles ? storyTiles.gameObject : parent, "Tile_" + x + "_" + y);
			go.transform.position = new Vector3(x, y, 0f);
			CYETileController tile = go.AddComponent<CYETileController>();
			tile.Player = player;
			tile.Player1Sprite = BattleKit.Blank("TileP1");
			tile.Player2Sprite = BattleKit.Blank("TileP2");
			tile.NeutralSprite = BattleKit.Blank("TileNeutral");
			tile.NoneSprite = BattleKit.Blank("TileNone");
			BattleKit.SpriteChild(go, "TileSprite");
			return tile;
		}

		// A battle icon on the map: its look (post, won heads, lock) and the battle's name.
		static CYEStoryMapBattleController BattleIcon(GameObject parent, string name, Vector3 pos, CYEBattleDescription data)
		{
			GameObject go = BattleKit.Child(parent, name);
			go.transform.position = pos;
			CYEStoryMapBattleController battle = go.AddComponent<CYEStoryMapBattleController>();
			battle.BattleDataPrefab = data ? data.gameObject : null;
			battle.AchievementToUnlockAfterWin = string.Empty;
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
			battle.AchievementToUnlockAfterWin = string.Empty;
			CYEStoryMapVillage village = go.AddComponent<CYEStoryMapVillage>();
			village.IsGuarded = false;
			village.BeerTributeQuantity = 3;
			battle.NewShopAssortmentAfterWin.Add(Assortment("landmine", 2));
			battle.NewShopAssortmentAfterWin.Add(Assortment("smokescreen", 1));
			GameObject visual = BattleKit.Child(go, "VisualParts");
			BattleKit.SpriteChild(visual, "Houses");
			GameObject tribute = BattleKit.Child(go, "BeerTribute");
			GameObject beerImage = BattleKit.Child(tribute, "BeerImage");
			BattleKit.TextMeshChild(beerImage, "Text", "0");
			BattleKit.TextMeshChild(beerImage, "Text1", "0");
			BattleKit.SpriteChild(go, "GuardPost");
			village.TakeOverFlagObject = BattleKit.SpriteChild(go, "TakeOverFlag").gameObject;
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
