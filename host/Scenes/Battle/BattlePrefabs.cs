// The prefabs the battle code instantiates (squads and their people, flags, path lines, banners, buildings, items,
// the shop, UI item buttons and setup slots), built as assets; missing art is a blank placeholder.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class BattlePrefabs
	{
		public static GameObject Person;
		public static GameObject Peasants;
		public static GameObject Archers;
		public static GameObject Dragon;
		public static GameObject Booster;
		public static GameObject BoostTargetEffect;
		public static GameObject Flag;
		public static GameObject LineDrawerP1;
		public static GameObject LineDrawerP2;
		public static GameObject Banner;
		public static GameObject Skull;
		public static GameObject TalkCloud;
		public static GameObject SpawnHut;
		public static GameObject SpawnHutRuin;
		public static GameObject Watchtower;
		public static GameObject WatchtowerRuin;
		public static GameObject Arrow;
		public static GameObject ArcheryRange;
		public static GameObject ArcheryRangeRuin;
		public static GameObject Fort;
		public static GameObject FortRuin;
		public static GameObject Food;
		public static GameObject PoolManager;
		public static GameObject Shop;
		public static GameObject InventoryItem;
		public static GameObject SetupSlotButton;
		public static GameObject ChoiceBoxItem;
		public static GameObject RespectObject;
		public static GameObject Notify;
		public static GameObject CountButton;
		public static GameObject CountPanelP1;
		public static GameObject CountPanelP2;
		public static readonly List<GameObject> Items = new List<GameObject>();

		public static void Build()
		{
			Items.Clear();
			Person = Prefab(BuildPerson);
			Flag = Prefab(BuildFlag);
			Arrow = Prefab(BuildArrow);
			Peasants = Prefab(() => BuildSquad("Peasants", "Peasant", false));
			Archers = Prefab(() => BuildSquad("Archers", "Archer", true));
			Dragon = Prefab(BuildDragon);
			BoostTargetEffect = Prefab(BuildBoostTargetEffect);
			Booster = Prefab(BuildBooster);
			LineDrawerP1 = Prefab(() => BuildLineDrawer("LineDrawer", CYE_PLAYER.PLAYER1));
			LineDrawerP2 = Prefab(() => BuildLineDrawer("GeneriaLineDrawer", CYE_PLAYER.PLAYER2));
			Banner = Prefab(BuildBanner);
			Skull = Prefab(() => new GameObject("BuildingSkull"));
			TalkCloud = Prefab(BuildTalkCloud);
			// the recruiting hut is the game's "CottageBuilding": a tent item finds its building by that name
			SpawnHutRuin = Prefab(() => BuildRuin("CottageRuin"));
			SpawnHut = Prefab(() => BuildBuilding("CottageBuilding", false, SpawnHutRuin));
			SpawnHutRuin.GetComponent<CYEBuildingMorphBuilding>().DestBuildingPrefab = SpawnHut;
			WatchtowerRuin = Prefab(() => BuildRuin("WatchtowerRuin"));
			Watchtower = Prefab(() => BuildBuilding("Watchtower", true, WatchtowerRuin));
			WatchtowerRuin.GetComponent<CYEBuildingMorphBuilding>().DestBuildingPrefab = Watchtower;
			ArcheryRangeRuin = Prefab(() => BuildRuin("ArcheryRangeRuin"));
			ArcheryRange = Prefab(() => BuildBuilding("ArcheryRange", false, ArcheryRangeRuin));
			ArcheryRangeRuin.GetComponent<CYEBuildingMorphBuilding>().DestBuildingPrefab = ArcheryRange;
			FortRuin = Prefab(() => BuildRuin("FortRuin"));
			Fort = Prefab(() => BuildBuilding("Fort", false, FortRuin));
			FortRuin.GetComponent<CYEBuildingMorphBuilding>().DestBuildingPrefab = Fort;
			// the fort's ruin is built again for one food
			CYEResourcesInfoData fortCost = new CYEResourcesInfoData();
			fortCost.Type = "Food";
			fortCost.Quantity = 1f;
			FortRuin.GetComponent<CYEBuildingMorphBuilding>().ResourcesCost = new[] { fortCost };
			Food = Prefab(BuildFood);
			PoolManager = Prefab(() =>
			{
				GameObject go = new GameObject("CYEPOOLMANAGER");
				go.AddComponent<CYEPoolManager>();
				return go;
			});
			InventoryItem = Prefab(BuildInventoryItem);
			SetupSlotButton = Prefab(BuildSetupSlotButton);
			ChoiceBoxItem = Prefab(BuildChoiceBoxItem);
			RespectObject = Prefab(() =>
			{
				GameObject go = new GameObject("RespectObject");
				BattleKit.Rect(go).sizeDelta = new Vector2(30f, 30f);
				go.AddComponent<Image>();
				return go;
			});
			Notify = Prefab(() =>
			{
				GameObject go = new GameObject("Notify");
				BattleKit.Rect(go);
				BattleKit.TextChild(go, "Text", "");
				return go;
			});
			CountButton = Prefab(BuildCountButton);
			CountPanelP1 = Prefab(() => BuildCountPanel("SquadSmoothCountPanelPlayer1"));
			CountPanelP2 = Prefab(() => BuildCountPanel("SquadSmoothCountPanelPlayer2"));
			BattleItems.Build(Items);
			Shop = Prefab(BuildShop);
		}

		// Builds a prefab and gives its serialized fields Unity's defaults.
		public static GameObject Prefab(System.Func<GameObject> build)
		{
			GameObject go = EngineLoop.BuildPrefab(build);
			UnityDefaults.Apply(go);
			return go;
		}

		// A person of a squad: the controller, the animated sprite and its shadow.
		static GameObject BuildPerson()
		{
			GameObject go = new GameObject("Person");
			CYESquadPersonController person = go.AddComponent<CYESquadPersonController>();
			GameObject visual = BattleKit.Child(go, "Visual");
			SpriteRenderer anim = BattleKit.SpriteChild(visual, "Anim");
			person.VisualPersonObject = visual;
			person.AnimPersonObject = anim.gameObject;
			person.ShadowUnderPersonRenderer = BattleKit.SpriteChild(go, "Shadow");
			return go;
		}

		static GameObject BuildSquad(string name, string type, bool archers, System.Action<GameObject> addFirst = null)
		{
			GameObject go = new GameObject(name);
			go.tag = "Squad";
			if (archers)
			{
				// before the squad controller: its OnEnable sends EnterTile, which needs the distant attacks awake
				AddDistantAttacks(go, 2);
			}
			if (addFirst != null)
			{
				addFirst(go);
			}
			CYESquadController squad = go.AddComponent<CYESquadController>();
			squad.PersonPrefab = Person;
			squad.InitialPersonCount = 1;
			squad.SquadType = type;
			squad.SquadSymbol = BattleKit.Blank(name + "Symbol");
			squad.SquadBigSymbol = BattleKit.Blank(name + "BigSymbol");
			go.AddComponent<CYEAISquadHelper>();
			// The spawner names the prefab the squad instantiates when it splits to send people away.
			GameObject spawner = new GameObject(name + "Spawner");
			spawner.AddComponent<CYESquadSpawner>().SquadPrefab = go;
			squad.SquadSpawnerPrefab = spawner;
			return go;
		}

		// The dragon boss: one big person who shoots from afar until exhausted; a squad that reaches it then takes it over.
		static GameObject BuildDragon()
		{
			GameObject go = new GameObject("Dragon");
			go.tag = "Squad";
			CYESquadDistantAttacks distant = AddDistantAttacks(go, 1);
			distant.TickCountForDistantAttackCooldown = 20;
			distant.TickCountForDistantAttackSeries = 10;
			CYESquadController squad = go.AddComponent<CYESquadController>();
			squad.PersonPrefab = Person;
			squad.InitialPersonCount = 5;
			squad.SquadType = "Dragon";
			squad.CanBeReqruited = false;
			squad.CanBeRetyped = false;
			squad.SquadSymbol = BattleKit.Blank("DragonSymbol");
			go.AddComponent<CYEAISquadHelper>().IsDragonTamer = false;
			CYESquadDragonBoss boss = go.AddComponent<CYESquadDragonBoss>();
			boss.TakeOverBySquadDuringRegeneration = true;
			boss.CanTakeOverBySquadOnNoMyTile = true;
			GameObject spawner = new GameObject("DragonSpawner");
			spawner.AddComponent<CYESquadSpawner>().SquadPrefab = go;
			squad.SquadSpawnerPrefab = spawner;
			return go;
		}

		// A booster: a squad that, while out of combat, raises the attack of its player's squads fighting on the eight
		// tiles around it (CYESquadBooster), showing a boosting effect towards each.
		static GameObject BuildBooster()
		{
			// the booster before the squad controller, as the distant attacks: the squad's OnEnable sends EnterTile to it
			return BuildSquad("Booster", "Booster", false, AddBooster);
		}

		static void AddBooster(GameObject go)
		{
			CYESquadBooster booster = go.AddComponent<CYESquadBooster>();
			booster.BoostTargetEffect = BoostTargetEffect;
			List<CYESquadBoostEntry> entries = new List<CYESquadBoostEntry>();
			for (int x = -1; x <= 1; x++)
			{
				for (int y = -1; y <= 1; y++)
				{
					if (x != 0 || y != 0)
					{
						CYESquadBoostEntry entry = new CYESquadBoostEntry();
						entry.Offset = new Vector2(x, y);
						entries.Add(entry);
					}
				}
			}
			booster.BoostNeighborsEntries = entries.ToArray();
		}

		// The booster's effect towards one of the eight directions: its energy line and light ball.
		static GameObject BuildBoostTargetEffect()
		{
			GameObject go = new GameObject("BoostTargetEffect");
			go.AddComponent<CYEBoostingEffect>();
			BattleKit.SpriteChild(go, "EnergyLine");
			BattleKit.SpriteChild(go, "SmallLightBall");
			return go;
		}

		// The squad flag: visual parts (symbol, the flag with and without progress bar, the number) and a shadow.
		static GameObject BuildFlag()
		{
			GameObject go = new GameObject("SquadFlag");
			CYEFlagController flag = go.AddComponent<CYEFlagController>();
			GameObject visual = BattleKit.Child(go, "VisualParts");
			flag.VisualPartsObject = visual;
			flag.SymbolObject = BattleKit.SpriteChild(visual, "Symbol").gameObject;
			flag.FlagNormal = BattleKit.SpriteChild(visual, "FlagNormal").gameObject;
			flag.FlagWithProgressbar = BattleKit.SpriteChild(visual, "FlagWithProgressbar").gameObject;
			flag.ProgressBarSpriteRenderer = BattleKit.SpriteChild(visual, "ProgressBar");
			flag.WatchtowerSymbolObject = BattleKit.SpriteChild(visual, "WatchtowerSymbol").gameObject;
			BattleKit.TextMeshChild(visual, "Count", "0");
			flag.ShadowObject = BattleKit.SpriteChild(go, "Shadow").gameObject;
			go.AddComponent<CYESimpleMover>();
			return go;
		}

		// A path line: one segment prefab per pair of directions (named by CYELineDrawer's scheme) and the diagonal connectors.
		static GameObject BuildLineDrawer(string name, CYE_PLAYER player)
		{
			GameObject go = new GameObject(name);
			CYELineDrawer drawer = go.AddComponent<CYELineDrawer>();
			drawer.Player = player;
			string dirs = "-01235678";
			List<GameObject> segments = new List<GameObject>();
			List<Sprite> sprites = new List<Sprite>();
			foreach (char a in dirs)
			{
				foreach (char b in dirs)
				{
					if (a > b && a != '-' && b != '-')
					{
						continue; // the reversed name matches too
					}
					string segName = a + "4" + b;
					GameObject seg = new GameObject(segName);
					SpriteRenderer sr = seg.AddComponent<SpriteRenderer>();
					sr.sprite = BattleKit.Blank(segName);
					sprites.Add(sr.sprite);
					sprites.Add(BattleKit.Blank("wrong" + segName));
					segments.Add(seg);
				}
			}
			drawer.SegmentPrefabs = segments.ToArray();
			drawer.SegmentSprites = sprites.ToArray();
			drawer.LeftRightSegmentConnectorPrefabs = Connectors("LR");
			drawer.RightLeftSegmentConnectorPrefabs = Connectors("RL");
			return go;
		}

		static GameObject[] Connectors(string prefix)
		{
			GameObject[] list = new GameObject[4];
			for (int i = 0; i < 4; i++)
			{
				list[i] = new GameObject(prefix + i);
				list[i].AddComponent<SpriteRenderer>().sprite = BattleKit.Blank(prefix + i);
			}
			return list;
		}

		static GameObject BuildBanner()
		{
			GameObject go = new GameObject("BuildingBanner");
			CYEBannerController banner = go.AddComponent<CYEBannerController>();
			GameObject visual = BattleKit.Child(go, "VisualParts");
			banner.VisualPartsObject = visual;
			BattleKit.SpriteChild(visual, "Flag");
			banner.SymbolObject = BattleKit.SpriteChild(visual, "Symbol").gameObject;
			return go;
		}

		static GameObject BuildTalkCloud()
		{
			GameObject go = new GameObject("SquadTalkCloud");
			go.AddComponent<SpriteRenderer>();
			CYESquadTalkCloud cloud = go.AddComponent<CYESquadTalkCloud>();
			cloud.SquadsConversationSprite = BattleKit.Blank("Conversation");
			cloud.SquadsQuarrelSprite = BattleKit.Blank("Quarrel");
			return go;
		}

		// Shooting from afar: the targets are the tiles at the given range in the eight directions; arrows fly on a parabola.
		static CYESquadDistantAttacks AddDistantAttacks(GameObject go, int range)
		{
			CYESquadDistantAttacks distant = go.AddComponent<CYESquadDistantAttacks>();
			List<CYESquadDistantAttackEntry> entries = new List<CYESquadDistantAttackEntry>();
			for (int x = -range; x <= range; x++)
			{
				for (int y = -range; y <= range; y++)
				{
					if (Mathf.Max(Mathf.Abs(x), Mathf.Abs(y)) == range)
					{
						CYESquadDistantAttackEntry entry = new CYESquadDistantAttackEntry();
						entry.Offset = new Vector2(x, y);
						entries.Add(entry);
					}
				}
			}
			distant.DistantAttacks = entries.ToArray();
			distant.DistantAttackMultiplier = 0.05f;
			distant.BulletPlayer1Prefab = Arrow;
			distant.BulletPlayer2Prefab = Arrow;
			return distant;
		}

		static GameObject BuildArrow()
		{
			GameObject go = new GameObject("Arrow");
			go.AddComponent<SpriteRenderer>().sprite = BattleKit.Blank("Arrow");
			CYEParabolicMove move = go.AddComponent<CYEParabolicMove>();
			move.MinTimeOfLife = move.MaxTimeOfLife = 0.6f;
			return go;
		}

		// The ruin a building leaves when its tile is taken: the owner's squad builds it again (CYEBuildingMorphBuilding).
		static GameObject BuildRuin(string name)
		{
			GameObject go = new GameObject(name);
			CYEBuildingController building = go.AddComponent<CYEBuildingController>();
			building.Incomplete = true;
			building.Symbol = BattleKit.Blank(name + "Symbol");
			go.AddComponent<CYEAIBuildingHelper>().BasicInfluence = 0.2f;
			GameObject visual = BattleKit.Child(go, "VisualParts");
			BattleKit.SpriteChild(visual, "Ruin");
			BattleKit.TextMeshChild(visual, "Cost", "");
			go.AddComponent<CYEBuildingMorphBuilding>();
			return go;
		}

		// A building: its look (VisualParts) and, by kind, the spawn or the watchtower part.
		static GameObject BuildBuilding(string name, bool watchtower, GameObject ruin)
		{
			GameObject go = new GameObject(name);
			CYEBuildingController building = go.AddComponent<CYEBuildingController>();
			building.IncompleteBuildingPrefab = ruin;
			building.Symbol = BattleKit.Blank(name + "Symbol");
			// what the building weighs in the AI's influence map on its owner's side: as much as the AI's own pull of a ruin
			// (CYEAIArmyController.AdditionalInfluenceForIncompleteBuilding)
			go.AddComponent<CYEAIBuildingHelper>().BasicInfluence = 0.2f;
			GameObject visual = BattleKit.Child(go, "VisualParts");
			BattleKit.SpriteChild(visual, "Building");
			if (watchtower)
			{
				// the tower's own shooting is a template copied onto the squad that holds it
				AddDistantAttacks(go, 2).enabled = false;
				CYEWatchtowerBuilding tower = go.AddComponent<CYEWatchtowerBuilding>();
				tower.MyBallistaSpriteRenderer = BattleKit.SpriteChild(visual, "Ballista");
			}
			else if (name == "ArcheryRange")
			{
				go.AddComponent<CYESquadMorphBuilding>().DestSquadPrefab = Archers;
			}
			else if (name == "Fort")
			{
				CYEBoostBuilding boost = go.AddComponent<CYEBoostBuilding>();
				boost.AttackMultBoost = 1.5f;
				boost.MorphingSpeedPerPerson = 1.5f;
			}
			else
			{
				go.AddComponent<CYESpawnBuilding>();
			}
			return go;
		}

		// A field of food: the player who holds its tile gathers it (the resource bar shows it); recruiting costs food.
		static GameObject BuildFood()
		{
			GameObject go = new GameObject("Food");
			CYEResourceController food = go.AddComponent<CYEResourceController>();
			food.Type = "Food";
			food.Quantity = 20f;
			food.SpriteUI = BattleKit.Blank("FoodIcon");
			food.ExtractingArea = new Rect(-0.3f, -0.3f, 0.6f, 0.6f);
			food.MyVisualObject = BattleKit.SpriteChild(go, "Field").gameObject;
			GameObject phases = BattleKit.Child(go, "Phases");
			BattleKit.SpriteChild(phases, "phase1");
			BattleKit.SpriteChild(phases, "phase2");
			BattleKit.TextMeshChild(go, "Quantity", "");
			return go;
		}

		// One button of an inventory bar; it is also the setup slot of that item during the setup phase.
		static GameObject BuildInventoryItem()
		{
			GameObject go = new GameObject("InventoryItem");
			BattleKit.Rect(go).sizeDelta = new Vector2(60f, 60f);
			go.AddComponent<Image>().sprite = BattleKit.Blank("InventoryItem");
			go.AddComponent<Button>();
			CYEInventoryItemController item = go.AddComponent<CYEInventoryItemController>();
			item.ItemImageElement = BattleKit.ImageChild(go, "ItemImage");
			BattleKit.TextChild(go, "ItemCount", "0");
			BattleKit.TextChild(go, "ItemAllCount", "0");
			BattleKit.TextChild(go, "ItemName", "");
			GameObject padContainer = BattleKit.Panel(go, "PadButtonImageContainer");
			item.PadButtonImageContainer = padContainer;
			item.PadButtonImage = BattleKit.ImageChild(padContainer, "PadButtonImage");
			padContainer.SetActive(false);
			go.AddComponent<CYESetupPhaseButtonsController>();
			UiKit.OnClick(go.GetComponent<Button>(), item, "OnClick");
			HostNameByText naming = go.AddComponent<HostNameByText>();
			naming.Prefix = "Item_";
			naming.TextName = "ItemName";
			AddSetupCategory(go, "Items", "items_category");
			return go;
		}

		// The button of a setup slot on the map: it offers the categories the slot can take.
		static GameObject BuildSetupSlotButton()
		{
			GameObject go = new GameObject("SetupSlotButton");
			BattleKit.Rect(go).sizeDelta = new Vector2(60f, 60f);
			go.AddComponent<Image>().sprite = BattleKit.Blank("SetupSlotButton");
			go.AddComponent<Button>();
			CYESetupPhaseButtonsController slot = go.AddComponent<CYESetupPhaseButtonsController>();
			UiKit.OnClick(go.GetComponent<Button>(), slot, "OnUISlotClick");
			AddSetupCategory(go, "Squads", "squads_category");
			AddSetupCategory(go, "Buildings", "buildings_category");
			return go;
		}

		static void AddSetupCategory(GameObject slotButton, string name, string category)
		{
			Button b = BattleKit.ButtonChild(slotButton, name, name, new Vector2(0f, 50f));
			CYESetupPhaseUISlot uiSlot = b.gameObject.AddComponent<CYESetupPhaseUISlot>();
			uiSlot.ItemsCategoryToShow = category;
			UiKit.OnClick(b, uiSlot, "OnClick");
		}

		// One entry of the setup phase's choice box (named after the shop item when made).
		static GameObject BuildChoiceBoxItem()
		{
			GameObject go = new GameObject("ChoiceBoxItem");
			BattleKit.Rect(go).sizeDelta = new Vector2(80f, 80f);
			go.AddComponent<Image>().sprite = BattleKit.Blank("ChoiceBoxItem");
			go.AddComponent<Button>();
			CYEMySetupController box = go.AddComponent<CYEMySetupController>();
			BattleKit.ImageChild(go, "Image");
			BattleKit.TextChild(go, "Amount", "0");
			UiKit.OnClick(go.GetComponent<Button>(), box, "OnClick");
			return go;
		}

		// A button of the people-to-send menu: a click sends its number of people (named SendCount_<number> on screen).
		static GameObject BuildCountButton()
		{
			GameObject go = new GameObject("SquadCountButton");
			ConfigureCountButton(go);
			return go;
		}

		static void ConfigureCountButton(GameObject go)
		{
			BattleKit.Rect(go).sizeDelta = new Vector2(40f, 40f);
			go.AddComponent<Image>().sprite = BattleKit.Blank("SquadCountButton");
			go.AddComponent<Button>();
			CYESquadCountButtonController count = go.AddComponent<CYESquadCountButtonController>();
			BattleKit.TextChild(go, "Text", "0");
			go.AddComponent<BoxCollider2D>().size = new Vector2(40f, 40f);
			UiKit.OnClick(go.GetComponent<Button>(), count, "OnClick");
			go.AddComponent<HostNameByText>().Prefix = "SendCount_";
		}

		// The people-to-send menu shown at the end of a path: the needle and its four buttons (all the people, then
		// the choices made from the squad's size); the gamepad's A, Y and X press the first, third and fourth.
		static GameObject BuildCountPanel(string name)
		{
			GameObject go = new GameObject(name);
			BattleKit.Rect(go).sizeDelta = new Vector2(200f, 200f);
			CYESquadSmoothCountController panel = go.AddComponent<CYESquadSmoothCountController>();
			Image flag = BattleKit.ImageChild(go, "FlagImage");
			flag.gameObject.AddComponent<PolygonCollider2D>();
			panel.FlagImageObject = flag.gameObject;
			panel.Needle = BattleKit.ImageChild(go, "Needle").gameObject;
			panel.SliderObject = BattleKit.ImageChild(go, "Slider").gameObject;
			panel.SmoothCountDisplay = BattleKit.Panel(go, "SmoothCountDisplay");
			BattleKit.TextChild(panel.SmoothCountDisplay, "Text", "");
			panel.SmoothCountDisplay.AddComponent<CircleCollider2D>().radius = 20f;
			Vector2[] places = { new Vector2(0f, 60f), new Vector2(-60f, 40f), new Vector2(0f, 100f), new Vector2(60f, 40f) };
			for (int i = 0; i < places.Length; i++)
			{
				GameObject button = BattleKit.Panel(go, "SquadCountButton" + i);
				ConfigureCountButton(button);
				BattleKit.Rect(button).anchoredPosition = places[i];
				panel.PredefinedListOfButtons.Add(button.GetComponent<CYESquadCountButtonController>());
			}
			panel.ArcRadius = 80f;
			panel.ArcSpreadAngle = 30f;
			return go;
		}

		// The shop of the battles: squads, buildings and items by category (the setup phase and the inventory bars read it).
		static GameObject BuildShop()
		{
			GameObject go = new GameObject("BattleShop");
			go.AddComponent<CYEShopController>();
			GameObject squads = ShopCategory(go, "squads_category");
			ShopItem(squads, "peasants", Peasants);
			ShopItem(squads, "archers", Archers);
			ShopItem(squads, "booster", Booster);
			GameObject buildings = ShopCategory(go, "buildings_category");
			ShopItem(buildings, "spawn_hut", SpawnHut);
			GameObject items = ShopCategory(go, "items_category");
			foreach (GameObject item in Items)
			{
				ShopItem(items, item.GetComponent<CYEItem>().NameID, item);
			}
			return go;
		}

		static GameObject ShopCategory(GameObject shop, string nameID)
		{
			GameObject go = BattleKit.Child(shop, nameID);
			CYEShopCategory category = go.AddComponent<CYEShopCategory>();
			category.NameID = nameID;
			category.Name = nameID;
			return go;
		}

		static void ShopItem(GameObject category, string nameID, GameObject prefab)
		{
			GameObject go = BattleKit.Child(category, nameID);
			CYEShopItem item = go.AddComponent<CYEShopItem>();
			item.NameID = nameID;
			item.Name = nameID;
			item.ObjectPrefab = prefab;
			item.Price = 1;
			item.IconSmall = BattleKit.Blank(nameID + "Small");
			item.IconBig = BattleKit.Blank(nameID + "Big");
		}
	}
}
