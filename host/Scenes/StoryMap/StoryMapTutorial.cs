// The tutorial of the map's bonus battle: a canvas with CYETutorialUI and its panel (header, content, image, OK and next
// buttons), the dialogue canvas (the world shows tutorials only where a CYEDialogueUI is), the tutorial set (CYETutorialSet,
// two pages) that the battle's world shows before the battle (CYEWorldController.StuffToShowBeforeMainWin), and the pages
// that show by their conditions (CYEStuffToShow): in the setup phase while the slot is empty (UI conditions); once the
// battle runs, "pick your squad" with the drag locked (standard conditions); once a squad is picked, the finger drawing
// its path (CYEFingerDrawPath) with the counts locked but the whole squad, the tile (1,3) off its path locked
// (CYETileLocker), and a page that stops any other order (interrupt action conditions); once the finger's tile is
// taken, the last page, which takes the finger and the locks away.
// CYETutorialUI runs in battles only (it hides and shows the in-game UI's game panel), so it is built into the battle scene,
// before the battle's own objects. On the story map, a hint (a dialogue set) shows when a locked tile is tapped
// (campaign map conditions).
using UnityEngine;

namespace Host
{
	public static class StoryMapTutorial
	{
		public const string SetName = "Tutorial_Bonus_Battle";

		// Builds the bonus battle scene: the tutorial first (its Start collects the tutorial sets before the world's Start shows one).
		public static void BuildBattle(string sceneName)
		{
			CYETutorialSet tutorial = Build();
			BattleScene.Build(sceneName, BattleKind.AI);
			CYEWorldController world = Object.FindObjectOfType<CYEWorldController>();
			CYEIngameUI ingame = Object.FindObjectOfType<CYEIngameUI>();
			UnityDefaults.Apply(StoryMapCanvas.BuildDialogue(ingame ? ingame.GamePanel : null).gameObject);
			if (world)
			{
				world.StuffToShowBeforeMainWin = tutorial;
				BuildPages(world.transform.FindChild("Tiles"));
			}
		}

		static CYETutorialSet Build()
		{
			GameObject canvas = UiKit.Canvas("TutorialUI");
			CYETutorialUI ui = canvas.AddComponent<CYETutorialUI>();
			GameObject panel = UiKit.Node(canvas.transform, "TutorialPanel", false);
			Transform simple = UiKit.Node(panel.transform, "SimplePanel").transform;
			UiKit.Text(simple, "HeaderText", string.Empty);
			UiKit.Text(simple, "ContentText", string.Empty);
			UiKit.Image(simple, "TutorialImage");
			UiKit.Button(simple, "OKButton", "OK", ui, "OnNextClick");
			UiKit.Button(simple, "NextButton", "NEXT", ui, "OnNextClick");

			GameObject setObject = new GameObject(SetName);
			setObject.transform.SetParent(canvas.transform, false);
			CYETutorialSet set = setObject.AddComponent<CYETutorialSet>();
			set.Content.Add(Page("Bonus battle", "Drag from your squad to a tile to send it there."));
			set.Content.Add(Page("Bonus battle", "Take the enemy's squads out to win, then go back to the map."));
			UnityDefaults.Apply(canvas);
			return set;
		}

		// The pages shown by their conditions, the finger and the lockers, all in the scene from its start (the hidden ones
		// until a page shows them).
		static void BuildPages(Transform tiles)
		{
			GameObject root = new GameObject("TutorialPages");
			root.SetActive(false);

			GameObject dragLocker = Hidden(root, "DragLocker");
			dragLocker.AddComponent<CYEDragLocker>();
			GameObject countLocker = Hidden(root, "CountLocker");
			CYECountLocker counts = countLocker.AddComponent<CYECountLocker>();
			counts.LockMaximum = true;
			counts.LockMedium = true;
			counts.LockMinimum = true;

			// the finger draws from the nearest peasants to the tiles (1,2) and (2,2), the way its cost evaluator finds
			GameObject fingerObject = Hidden(root, "Finger");
			CYEFingerDrawPath finger = fingerObject.AddComponent<CYEFingerDrawPath>();
			finger.FingerSpriteRender = BattleKit.SpriteChild(fingerObject, "FingerSprite");
			finger.LineDrawerPrefab = BattlePrefabs.LineDrawerP1.GetComponent<CYELineDrawer>();
			finger.StartFromClosestSquad = true;
			finger.ClosestSquadType = "Peasant";
			finger.TilesList.Add(tiles.FindChild("Tile_1_2").GetComponent<CYETileController>());
			finger.TilesList.Add(tiles.FindChild("Tile_2_2").GetComponent<CYETileController>());

			// a tile off the finger's path, locked while the finger shows (CYEWorldController updates the locker each frame)
			GameObject tileLocker = BattleKit.SpriteChild(root, "TileLocker").gameObject;
			tileLocker.SetActive(false);
			tileLocker.transform.position = BattleScene.TilePos(1, 3);
			tileLocker.AddComponent<CYETileLocker>();

			GameObject follow = PageSet(root, "Tutorial_Bonus_Follow", "Not that way: draw the path the finger shows.");
			follow.SetActive(false);
			follow.GetComponent<CYETutorialSet>().ShowAlways = true;
			follow.AddComponent<CYEInterruptActionConditionSet>().MustDrawFingerPath = finger;

			// the setup phase stops the clock: this page looks at its conditions while the game is stopped
			GameObject setupPage = PageSet(root, "Tutorial_Bonus_Setup", "Pick what goes into your setup slot, then press Ready.");
			setupPage.GetComponent<CYETutorialSet>().OnlyDuringGame = false;
			CYEUIConditionSet setup = setupPage.AddComponent<CYEUIConditionSet>();
			setup.IgnoreSetupPhase = true;
			setup.CheckIsSomeSlotToSetup = true;

			GameObject pick = PageSet(root, "Tutorial_Bonus_Pick", "Tap your squad to pick it: dragging waits for that.");
			pick.AddComponent<CYEStandardConditionSet>();
			Shows(pick, dragLocker);

			GameObject draw = PageSet(root, "Tutorial_Bonus_Draw", "Now drag it along the path the finger shows, and send them all.");
			draw.AddComponent<CYEStandardConditionSet>().CheckIsAnySelectedSquad = true;
			Shows(draw, fingerObject, follow, countLocker, tileLocker);
			Hides(draw, dragLocker);

			GameObject taken = PageSet(root, "Tutorial_Bonus_Taken", "Well done. Your squads are free: crush the enemy.");
			CYEStandardConditionSet owned = taken.AddComponent<CYEStandardConditionSet>();
			owned.Cell = new Vector2(1f, 2f);
			owned.TileOwner = CYE_PLAYER.PLAYER1;
			Hides(taken, fingerObject, follow, countLocker, tileLocker);

			UnityDefaults.Apply(root);
			root.SetActive(true);
		}

		// An object that waits hidden until a page shows it.
		static GameObject Hidden(GameObject parent, string name)
		{
			GameObject go = BattleKit.Child(parent, name);
			go.SetActive(false);
			return go;
		}

		// A one-page tutorial set; its conditions are added next to it before the scene wakes it.
		static GameObject PageSet(GameObject parent, string name, string description)
		{
			GameObject go = BattleKit.Child(parent, name);
			go.AddComponent<CYETutorialSet>().Content.Add(Page("Bonus battle", description));
			return go;
		}

		static void Shows(GameObject set, params GameObject[] objects)
		{
			set.GetComponent<CYETutorialSet>().Content[0].ObjectsToShow.AddRange(objects);
		}

		static void Hides(GameObject set, params GameObject[] objects)
		{
			set.GetComponent<CYETutorialSet>().Content[0].ObjectsToHide.AddRange(objects);
		}

		static CYETutorialChunk Page(string header, string description)
		{
			CYETutorialChunk chunk = new CYETutorialChunk();
			chunk.Header = header;
			chunk.Description = description;
			return chunk;
		}

		// The map's hint: an instruction the campaign map conditions show once the player taps a tile the squad cannot reach.
		public static void BuildMapHint()
		{
			GameObject go = new GameObject("Hint_Road_Closed");
			go.SetActive(false);
			go.AddComponent<CYECampaignMapConditionSet>().TryingGoOnUnachievableTile = true;
			CYEDialogueSet hint = go.AddComponent<CYEDialogueSet>();
			hint.ShowOnlyOnce = true;
			CYEDialogueActorSet actor = new CYEDialogueActorSet();
			actor.ActorID = "chief";
			actor.VoiceOver = string.Empty;
			hint.ActorSets.Add(actor);
			CYEDialogueChunk chunk = new CYEDialogueChunk();
			chunk.ActorID = "chief";
			chunk.Side = CYEDialogueActorSet.E_SIDE.INSTR_LEFT;
			chunk.Statement = "The road east stays closed until the river chieftain is crushed.";
			hint.Content.Add(chunk);
			UnityDefaults.Apply(go);
			go.SetActive(true);
		}
	}
}
