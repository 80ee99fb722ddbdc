// Builds one battle scene in code: EventSystem, camera, tiles manager, the world object (CYEWorldController with water,
// mission, resources and the armies; children Tiles, Squads, Buildings), the battle's description with its goals, and
// the in-game UI. The map is 6x4 tiles of one unit, tile (i, j) centred at (i + 0.5, j + 0.5): PLAYER1 owns column 0,
// PLAYER2 column 5, the rest is nobody's.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
	public enum BattleKind
	{
		AI,
		Local,
		Online
	}

	public static class BattleScene
	{
		public const int SizeX = 6;
		public const int SizeY = 4;

		// The centre of tile (i, j) in world units.
		public static Vector3 TilePos(int i, int j)
		{
			return new Vector3(i + 0.5f, j + 0.5f, 0f);
		}

		public static void Build(string sceneName, BattleKind kind)
		{
			Build(sceneName, kind, false);
		}

		// withDragon: a dragon boss nobody owns waits on tile (3,3), with a neutral squad and villagers nearby.
		public static void Build(string sceneName, BattleKind kind, bool withDragon)
		{
			GameObject eventSystem = new GameObject("EventSystem");
			eventSystem.AddComponent<EventSystem>();

			GameObject cameraObject = new GameObject("Main Camera");
			cameraObject.tag = "MainCamera";
			Camera camera = cameraObject.AddComponent<Camera>();
			camera.orthographic = true;
			cameraObject.transform.position = new Vector3(SizeX * 0.5f, SizeY * 0.5f, -10f);
			cameraObject.AddComponent<CYECameraController>();
			cameraObject.AddComponent<CYECameraShake>().Intensity = 0.1f;

			GameObject managers = new GameObject("Managers");
			managers.AddComponent<CYETilesManager>();

			// The UI first: the world's parts look it up in their Awake.
			CYEIngameUI ui = BattleUI.Build(kind);

			// Resources before the world: their Start (which puts them on their tile) must come before the AI's,
			// which looks for them on the tiles once.
			GameObject resourcesRoot = new GameObject("Resources");
			Place(BattlePrefabs.Food, resourcesRoot, 3, 1);

			GameObject world = new GameObject("World");
			resourcesRoot.transform.SetParent(world.transform, true);
			CYEWorldController worldController = world.AddComponent<CYEWorldController>();
			worldController.ShopPrefab = BattlePrefabs.Shop;
			CYEWaterRender water = world.AddComponent<CYEWaterRender>();
			water.enabled = false;
			CYEMainResourcesController resources = world.AddComponent<CYEMainResourcesController>();
			resources.ResourcesQuantityForPlayer1.Add(Resource("Food", 3f));
			resources.ResourcesQuantityForPlayer2.Add(Resource("Food", 3f));
			// the time of day shows its set of the map's look; the dragon's battle is fought at night
			CYEDayNightController dayNight = world.AddComponent<CYEDayNightController>();
			dayNight.NightSet = BattleKit.SpriteChild(world, "NightSet").gameObject;
			dayNight.MorningSet = BattleKit.SpriteChild(world, "MorningSet").gameObject;
			dayNight.EveningSet = BattleKit.SpriteChild(world, "EveningSet").gameObject;
			if (withDragon)
			{
				dayNight.CurrentState = CYEDayNightController.DayNightState.NIGHT;
			}
			world.AddComponent<CYEMissionController>();
			AddArmies(world, kind);

			GameObject tiles = BattleKit.Child(world, "Tiles");
			// a player's tiles cut off from all his buildings (and squads) fall to the enemy next to them
			tiles.AddComponent<CYECutOffMorphController>();
			BattleKit.Child(world, "Squads");
			BattleKit.Child(world, "Buildings");
			for (int i = 0; i < SizeX; i++)
			{
				for (int j = 0; j < SizeY; j++)
				{
					CYE_PLAYER owner = i == 0 ? CYE_PLAYER.PLAYER1 : (i == SizeX - 1 ? CYE_PLAYER.PLAYER2 : CYE_PLAYER.NONE);
					// a rock on tile (5,3), in PLAYER2's corner off every way across the map: a tile no squad enters (the
					// walking graph leaves it out)
					Tile(tiles.transform, i + 0.5f, j + 0.5f, owner).Enterable = i != 5 || j != 3;
				}
			}

			GameObject buildings = world.transform.FindChild("Buildings").gameObject;
			GameObject hut = Place(BattlePrefabs.SpawnHut, buildings, 0, 1);
			Place(BattlePrefabs.SpawnHut, buildings, 5, 2);
			Place(BattlePrefabs.Watchtower, buildings, 2, 3);
			GameObject range = Place(BattlePrefabs.ArcheryRange, buildings, 1, 0);
			Place(BattlePrefabs.Fort, buildings, 4, 0);


			GameObject slots = BattleKit.Child(world, "SetupSlots");
			SetupSlot(slots, 0, 0);
			SetupSlot(slots, 5, 0);

			GameObject squads = world.transform.FindChild("Squads").gameObject;
			Squad(squads.transform, 0.5f, 1.5f, CYE_PLAYER.PLAYER1, 10);
			Squad(squads.transform, 0.5f, 2.5f, CYE_PLAYER.PLAYER1, 10);
			Squad(squads.transform, 5.5f, 2.5f, CYE_PLAYER.PLAYER2, 10);
			Squad(squads.transform, 5.5f, 1.5f, CYE_PLAYER.PLAYER2, 6);
			Squad(BattlePrefabs.Archers, squads.transform, 0.5f, 3.5f, CYE_PLAYER.PLAYER1, 6);
			if (withDragon)
			{
				Squad(BattlePrefabs.Dragon, squads.transform, 3.5f, 3.5f, CYE_PLAYER.NONE, 5);
				// a neutral squad on (3,0) fights whoever comes to its tile; the villagers nobody leads on (1,1) talk with
				// the squad that comes to them and are won over (CYETileController.UpdateTile)
				Squad(squads.transform, 3.5f, 0.5f, CYE_PLAYER.NEUTRAL, 4);
				Squad(squads.transform, 1.5f, 1.5f, CYE_PLAYER.NONE, 4);
			}

			// the battle's description (its name is the battle's NameID) carries the mission goals
			GameObject description = BattleDescriptions.Build(sceneName, hut.GetComponent<CYEBuildingController>(), range.GetComponent<CYEBuildingController>());
			GameObject giver1 = GiveFreeItems(CYE_PLAYER.PLAYER1);
			GameObject giver2 = kind != BattleKind.AI ? GiveFreeItems(CYE_PLAYER.PLAYER2) : null;

			BattleDecor.Add(world);

			foreach (GameObject root in new[] { eventSystem, cameraObject, managers, ui.gameObject, world, description, giver1, giver2 })
			{
				if (root)
				{
					UnityDefaults.Apply(root);
				}
			}
		}

		// Items given for free at the start (more kinds than the bar holds, so the setup phase offers a choice).
		static GameObject GiveFreeItems(CYE_PLAYER player)
		{
			GameObject go = new GameObject("FreeItemsGiver" + (player == CYE_PLAYER.PLAYER1 ? "P1" : "P2"));
			CYEFreeItemsGiver giver = go.AddComponent<CYEFreeItemsGiver>();
			giver.ForPlayer = player;
			foreach (GameObject item in BattlePrefabs.Items)
			{
				CYEFreeItemInfoData data = new CYEFreeItemInfoData();
				data.ItemPrefab = item;
				data.QuantityToAdd = 2;
				giver.FreeItemsToGive.Add(data);
			}
			return go;
		}

		static CYEResourcesInfoData Resource(string type, float quantity)
		{
			CYEResourcesInfoData data = new CYEResourcesInfoData();
			data.Type = type;
			data.Quantity = quantity;
			return data;
		}

		// A human player's army on the world object; in its Awake it adds its own input controller (mouse and keyboard,
		// or the gamepad of its number when a pad is connected and no mouse is present).
		public static CYEHumanArmyController AddHumanArmy(GameObject world, CYE_PLAYER player)
		{
			CYEHumanArmyController human = world.AddComponent<CYEHumanArmyController>();
			human.Player = player;
			return human;
		}

		static void AddArmies(GameObject world, BattleKind kind)
		{
			AddHumanArmy(world, CYE_PLAYER.PLAYER1);
			if (kind == BattleKind.AI)
			{
				CYEAIArmyController ai = world.AddComponent<CYEAIArmyController>();
				ai.Player = CYE_PLAYER.PLAYER2;
				ai.HisPlayer = CYE_PLAYER.PLAYER1;
				ai.OperationalColliders = new BoxCollider[0];
			}
			else if (kind == BattleKind.Local)
			{
				AddHumanArmy(world, CYE_PLAYER.PLAYER2);
			}
			else
			{
				CYENetArmyController net = world.AddComponent<CYENetArmyController>();
				net.Player = CYE_PLAYER.PLAYER2;
			}
		}

		// A tile (CYETileController with its sprite child) centred at (x, y); x, y are whole numbers plus one half.
		public static CYETileController Tile(Transform parent, float x, float y, CYE_PLAYER owner)
		{
			GameObject go = new GameObject("Tile_" + Mathf.FloorToInt(x) + "_" + Mathf.FloorToInt(y));
			go.transform.SetParent(parent, false);
			go.transform.position = new Vector3(x, y, 0f);
			CYETileController tile = go.AddComponent<CYETileController>();
			tile.Player = owner;
			tile.Player1Sprite = BattleKit.Blank("TileP1");
			tile.Player2Sprite = BattleKit.Blank("TileP2");
			tile.Player1BuildingSprite = BattleKit.Blank("TileP1Building");
			tile.Player2BuildingSprite = BattleKit.Blank("TileP2Building");
			tile.NeutralSprite = BattleKit.Blank("TileNeutral");
			tile.NoneSprite = BattleKit.Blank("TileNone");
			BattleKit.SpriteChild(go, "Sprite");
			return tile;
		}

		// A setup slot on the map: squads or buildings bought for the battle are put there in the setup phase.
		static void SetupSlot(GameObject parent, int i, int j)
		{
			GameObject go = BattleKit.Child(parent, "SetupSlot_" + i + "_" + j);
			go.transform.position = TilePos(i, j);
			go.AddComponent<SpriteRenderer>().sprite = BattleKit.Blank("SetupSlot");
			go.AddComponent<CYESetupSlotController>();
			BattleKit.TextMeshChild(go, "Name", "Name");
			BattleKit.TextMeshChild(go, "Count", "Count");
		}

		static GameObject Place(GameObject prefab, GameObject parent, int i, int j)
		{
			GameObject go = (GameObject)Object.Instantiate(prefab, TilePos(i, j), Quaternion.identity);
			go.name = prefab.name;
			go.transform.SetParent(parent.transform, true);
			return go;
		}

		// A squad of peasants (the BattlePrefabs.Peasants prefab) at (x, y), before its Awake: player and people set.
		public static CYESquadController Squad(Transform parent, float x, float y, CYE_PLAYER player, int people)
		{
			return Squad(BattlePrefabs.Peasants, parent, x, y, player, people);
		}

		public static CYESquadController Squad(GameObject prefab, Transform parent, float x, float y, CYE_PLAYER player, int people)
		{
			GameObject go = (GameObject)Object.Instantiate(prefab, new Vector3(x, y, 0f), Quaternion.identity);
			go.transform.SetParent(parent, true);
			go.name = prefab.name + "_" + (player == CYE_PLAYER.PLAYER1 ? "P1" : player == CYE_PLAYER.PLAYER2 ? "P2" : "N") + "_" + Mathf.FloorToInt(x) + "_" + Mathf.FloorToInt(y);
			CYESquadController squad = go.GetComponent<CYESquadController>();
			squad.Player = player;
			squad.InitialPersonCount = people;
			return squad;
		}
	}
}
