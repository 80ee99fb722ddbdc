using System.Collections.Generic;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// Reaching and reading a battle as a player does (host scenes: map 6x4, tile (i,j) centred at (i+0.5, j+0.5), P1 column 0
	// with peasants 10 at (0,1) and (0,2), archers 6 at (0,3); P2 column 5 with peasants 10 at (5,2) and 6 at (5,1)); shared
	// by the battle tests.
	static class Battle
	{
		// Main menu -> barbaric duel -> the local battle's button: two human players, each with a setup turn.
		public static void OpenLocal()
		{
			// Each click waits for its scene or panel, so a failed click stops the test here and
			// not later on a missing object.
			Assert.True(Game.Click("BarbaricDuelButton"));
			Assert.True(Game.Click("LocalMultiBattleButton(Clone)"));
			// Sixty frames give the battle scene time to load before its name is read.
			Game.Frames(60);
			Assert.Equal("Battle_Local_1", Game.SceneName());
		}

		// Main menu -> campaign -> the story map's battle and its "Let's fight": against the AI, in the campaign's save.
		// onMap: done on the story map before the battle is picked.
		public static void OpenStory(System.Action onMap = null)
		{
			Assert.True(Game.Click("ConquerButton"));
			Assert.True(Game.Click("StoryMap_1Button"));
			Game.Frames(60);
			// Runs before the battle on the map is tapped, so anything added to the campaign here
			// is in place when the battle's setup opens.
			if (onMap != null)
				onMap();
			Tap(4, 1);
			Game.Frames(120);
			// Two dialogue lines stand between the tapped battle and its panel; each skip needs a
			// few frames before the next button is there.
			for (int i = 0; i < 2; i++)
			{
				Assert.True(Game.Click("SkipDialogueButton"));
				Game.Frames(20);
			}
			Assert.True(Game.Click("LetsFightButton"));
			Game.Frames(30);
			Assert.Equal("Battle_AI_1", Game.SceneName());
		}

		// Main menu -> the button of a battle against the AI in the menu's list (labelled with the battle's name).
		public static void OpenByMenu(string scene)
		{
			Assert.True(Game.Click(scene));
			Game.Frames(60);
			Assert.Equal(scene, Game.SceneName());
		}

		// Every human player says ready; the clock starts.
		public static void Start()
		{
			// The click is the whole step. Each one readies one human player, so the loop ends
			// once no ReadyButton can be clicked: twice in the local battle, once against the AI.
			while (Game.Click("ReadyButton"))
			{
			}
			// The start is read two frames later, not on the frame of the last click.
			Game.Frames(2);
			Assert.True(CYEMainSetupPhaseController.Get().IsGameStarted);
		}

		public static void Tap(float x, float y)
		{
			Game.MouseDown(new Vector3(x, y, 0f));
			Game.MouseUp(new Vector3(x, y, 0f));
		}

		// A mouse drag through the centres of the tiles given as (i, j) pairs.
		public static void Drag(params int[] tiles)
		{
			// Tiles come in (i, j) pairs, so the array needs an even length of at least two.
			// Drag(0, 2, 1, 2) presses at (0.5, 2.5) and releases at (1.5, 2.5); a single pair
			// presses and releases on the same tile.
			Game.MouseDown(Host.BattleScene.TilePos(tiles[0], tiles[1]));
			for (int k = 2; k < tiles.Length; k += 2)
				Game.MouseMove(Host.BattleScene.TilePos(tiles[k], tiles[k + 1]));
			Game.MouseUp(Host.BattleScene.TilePos(tiles[tiles.Length - 2], tiles[tiles.Length - 1]));
			Game.Frames(1);
		}

		// Drags and picks how many people go (0: all of them, the largest number offered).
		public static void Send(int count, params int[] tiles)
		{
			Drag(tiles);
			if (count == 0)
			{
				foreach (Button b in Object.FindObjectsOfType<Button>())
				{
					int n;
					// "SendCount_" is ten characters long, so "SendCount_10" parses to 10. Hidden
					// buttons are skipped; if none is found, count stays 0 and the assert below
					// fails with the screen.
					if (b.gameObject.activeInHierarchy && b.name.StartsWith("SendCount_") && int.TryParse(b.name.Substring(10), out n))
						count = Mathf.Max(count, n);
				}
			}
			Assert.True(Game.Click("SendCount_" + count), "no SendCount_" + count + "\n" + Game.Screen());
		}

		// Clicks the button of that name inside the named object (the two players' bars hold buttons of the same names).
		public static bool ClickIn(string parent, string name)
		{
			Button found = null;
			// Buttons that are not interactable are passed over, and the last match wins. A false
			// return lets callers check that a button is absent or disabled.
			foreach (Button b in Game.Find(parent).GetComponentsInChildren<Button>())
				if (b.name == name && b.IsInteractable())
					found = b;
			if (found == null)
				return false;
			// The click goes straight to the found object, because a click by name could hit the
			// other player's button of the same name.
			ExecuteEvents.Execute(found.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
			Game.Frames(1);
			return true;
		}

		// Takes an item from the player's bar and puts it on tile (i, j).
		public static void UseItem(CYE_PLAYER player, string item, int i, int j)
		{
			Assert.True(ClickIn(player == CYE_PLAYER.PLAYER1 ? "ItemsBarPlayer1" : "ItemsBarPlayer2", "Item_" + item));
			PutHeldItem(i, j);
		}

		/// <summary>
		/// Puts the item already held from the bar on tile (i, j): move, press and release all on
		/// the tile's centre.
		/// </summary>
		public static void PutHeldItem(int i, int j)
		{
			Vector3 p = Host.BattleScene.TilePos(i, j);
			Game.MouseMove(p);
			Game.MouseDown(p);
			Game.MouseUp(p);
			Game.Frames(1);
		}

		// The count the player's bar shows for an item (-1 when the bar holds none).
		public static int BarCount(CYE_PLAYER player, string item)
		{
			Transform t = Game.Find(player == CYE_PLAYER.PLAYER1 ? "ItemsBarPlayer1" : "ItemsBarPlayer2").transform.Find("Item_" + item);
			// int.Parse throws unless the bar's text is a plain integer.
			return t ? int.Parse(t.GetComponentInChildren<Text>().text) : -1;
		}

		public static int ItemsInWorld<T>() where T : Component
		{
			// "it &&" skips entries whose objects are destroyed but still listed.
			return CYEWorldController.Get().AllItems.FindAll(it => it && it.GetComponent<T>()).Count;
		}

		public static CYE_PLAYER Owner(int i, int j)
		{
			return CYEWorldController.Get().GetTileAt(Host.BattleScene.TilePos(i, j)).Player;
		}

		// The squads of the player standing on tile (i, j).
		public static List<CYESquadController> Squads(CYE_PLAYER player, int i, int j)
		{
			List<CYESquadController> found = new List<CYESquadController>();
			foreach (CYESquadController s in CYEWorldController.Get().AllSquads)
			{
				Vector3 p = s.transform.position;
				// A squad counts as on the tile its position floors to: (2.7, 1.3) is on (2, 1).
				if (s && s.Player == player && Mathf.FloorToInt(p.x) == i && Mathf.FloorToInt(p.y) == j)
					found.Add(s);
			}
			return found;
		}

		// The people of the player's squads on tile (i, j).
		public static int People(CYE_PLAYER player, int i, int j)
		{
			int n = 0;
			foreach (CYESquadController s in Squads(player, i, j))
				n += s.People.Count;
			return n;
		}

		public static int SquadCount(CYE_PLAYER player)
		{
			int n = 0;
			foreach (CYESquadController s in CYEWorldController.Get().AllSquads)
				if (s && s.Player == player)
					n++;
			return n;
		}
	}

	public class BattleSetupTests : GameTest
	{
		const CYE_PLAYER P1 = CYE_PLAYER.PLAYER1;

		// Squads bought for the campaign, kept in its save.
		static void Stock(string nameID, int quantity)
		{
			// Each call adds a new entry; it must run before the battle opens so the setup slot's
			// choice box lists it.
			CYEGameStateController.Get().CurrentCampaign.MyItems.Add(new CYEMyItemState { NameID = nameID, Quantity = quantity });
		}

		// A slot's choice box fills on the next frames.
		static void OpenSlot(string name)
		{
			Assert.True(Game.Click(name));
			Game.Frames(2);
		}

		static string ChoiceCount(string nameID)
		{
			return Game.Find("ChoiceBoxPanel").transform.Find("Content/" + nameID + "/Amount").GetComponent<Text>().text;
		}

		// The battle waits in its setup phase; the player swaps an item of the bar for another of the free ones, puts the
		// campaign's peasants into the setup slot, says ready, and the battle starts with both.
		[Fact]
		public void SetupSwapsABarItemAndFillsTheSlotThenTheBattleStarts()
		{
			Battle.OpenStory(() => Stock("peasants", 8));
			Game.Frames(20);
			// Before ready, the setup phase holds the clock: timeScale and gameplay time both stay
			// at 0.
			Assert.False(CYEMainSetupPhaseController.Get().IsGameStarted);
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal(0f, CYEWorldController.Get().TimeOfGameplay);

			OpenSlot("Item_Smokescreen");
			// The 2 booze offered here become the bar's count of 2 once the battle starts.
			Assert.Equal("2", ChoiceCount("booze"));
			Assert.True(Game.Click("booze"));
			Assert.NotNull(Game.Find("Item_Booze"));
			Assert.Null(Game.Find("Item_Smokescreen"));
			OpenSlot("SetupSlotButton(Clone)");
			// 8 is the stock added when the map opened.
			Assert.Equal("8", ChoiceCount("peasants"));
			Assert.True(Game.Click("peasants"));
			Assert.True(Game.Click("ReadyButton"));
			Game.Frames(30);

			Assert.True(CYEMainSetupPhaseController.Get().IsGameStarted);
			Assert.Null(Game.Find("ReadyButton"));
			// The slot's squad appears on tile (0, 0).
			Assert.Equal(8, Battle.People(P1, 0, 0));
			Assert.Equal(2, Battle.BarCount(P1, "Booze"));
			Assert.Equal(-1, Battle.BarCount(P1, "Smokescreen"));
			Assert.Equal(1f, Time.timeScale);
			Assert.True(CYEWorldController.Get().TimeOfGameplay > 0.5f);
			NoScriptExceptions();
		}

		// A slot holds one kind: choosing another gives the first back to the stock, and only the last choice comes into
		// the battle.
		[Fact]
		public void ChangingTheSlotsChoiceGivesTheFirstBack()
		{
			Battle.OpenStory(() =>
			{
				Stock("peasants", 8);
				Stock("archers", 3);
			});
			OpenSlot("SetupSlotButton(Clone)");
			Assert.True(Game.Click("peasants"));
			// Taking the 8 peasants leaves 0 in the box; choosing archers after that puts the 8
			// back.
			Assert.Equal("0", ChoiceCount("peasants"));
			Assert.True(Game.Click("archers"));
			Assert.Equal("8", ChoiceCount("peasants"));
			Assert.Equal("0", ChoiceCount("archers"));
			Assert.True(Game.Click("ReadyButton"));
			Game.Frames(5);

			// Only one squad stands on the slot's tile: the last choice.
			CYESquadController squad = Assert.Single(Battle.Squads(P1, 0, 0));
			Assert.Equal("Archer", squad.SquadType);
			Assert.Equal(3, squad.People.Count);
			NoScriptExceptions();
		}

		// Escape in the setup phase first closes the open choice, then leaves the battle for the campaign's map.
		[Fact]
		public void EscapeClosesTheChoiceThenLeavesForTheMap()
		{
			Battle.OpenStory();
			OpenSlot("Item_Smokescreen");
			Assert.NotNull(Game.Find("ChoiceBoxPanel"));
			Game.Key(KeyCode.Escape);
			// The first Escape only closes the box, and the scene stays the same.
			Assert.Null(Game.Find("ChoiceBoxPanel"));
			Assert.Equal("Battle_AI_1", Game.SceneName());
			Game.Key(KeyCode.Escape);
			// Leaving for the map takes a scene load, hence the 90 frames.
			Game.Frames(90);
			Assert.Equal("StoryMap_1", Game.SceneName());
			NoScriptExceptions();
		}
	}
}
