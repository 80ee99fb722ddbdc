using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ShopAlmanachTests : GameTest
	{
		// The taken village's goods are bought with its beer; nothing is sold without the beer to pay; the bought
		// item and what is left in the shop are kept for the next start and the item is brought into the battle.
		[Fact]
		public void ShopSellsTheVillagesGoodsForBeerOnly()
		{
			Map.Open();
			// The shop is offered only once the village is taken.
			Assert.False(Map.Shown("ShopButton"));
			Map.Tap(2, 2, 90);
			Assert.True(Game.Click("ShopButton"));
			Assert.True(Game.Click("items_category"));
			Assert.True(Game.Click("smokescreen"));
			Assert.Equal("smokescreen", Map.Text("ItemName"));
			// No beer has been collected yet, so Buy does nothing.
			Assert.False(Game.Click("BuyButton"));
			Assert.True(Game.Click("CloseShopButton"));

			// The second tap on the taken village collects its beer.
			Map.Tap(2, 2, 30);
			Assert.True(Game.Click("ShopButton"));
			Assert.True(Game.Click("items_category"));
			Assert.True(Game.Click("smokescreen"));
			Assert.True(Game.Click("BuyButton"));
			// The only smokescreen was bought, so it leaves the shop; the landmine remains.
			Assert.False(Map.Shown("ShopItems/smokescreen"));
			Assert.True(Map.Shown("ShopItems/landmine"));
			Assert.True(Game.Click("CloseShopButton"));
			// Three beer minus the smokescreen's price leaves 2.
			Assert.Equal("2", Map.Text("BeerCount"));

			Restart();
			Map.Open();
			Assert.Equal("2", Map.Text("BeerCount"));
			Assert.Equal(1, Map.Campaign.MyItems.Find(i => i.NameID == "smokescreen").Quantity);
			Assert.True(Game.Click("ShopButton"));
			Assert.True(Game.Click("items_category"));
			Assert.False(Map.Shown("ShopItems/smokescreen"));
			Assert.True(Map.Shown("ShopItems/landmine"));
			Assert.True(Game.Click("CloseShopButton"));
			Map.EnterStoryBattle();
			// The bought smokescreen is carried into the story battle.
			Assert.Equal("1", Map.Text("Item_Smokescreen/ItemAllCount"));
			NoScriptExceptions();
		}

		// Squad upgrades: the player's peasants are at upgrade level 1 (x1.5 speed), so the map squad's people
		// march 1.5 times as fast as at level 0 (a squad reads its level when it is formed: the march after the change
		// is its last at level 1).
		[Fact]
		public void UpgradedSquadMarchesFasterOnTheMap()
		{
			Map.Open();
			// Brings the squad to column 3 first, so both timed marches cover the same 3 to 1
			// distance.
			FramesToMarch(3);
			int upgraded = FramesToMarch(1);
			CYEUpgradeLevelController levels = Object.FindObjectOfType<CYEUpgradeLevelController>();
			levels.CurrentLevelsForPlayer[(int)CYE_PLAYER.PLAYER1].CurrentLevels[0].CurrentLevel = 0;
			// This squad formed before the change and still marches at level 1; it only sets the
			// start again.
			FramesToMarch(3);
			int plain = FramesToMarch(1);
			// Three frames of slack either way: 40 upgraded frames give 60, matching a plain march
			// of 57 to 63.
			Assert.InRange(upgraded * 1.5f, plain - 3, plain + 3);
			NoScriptExceptions();
		}

		// Frames until the squad's people have walked along the path (y = 1) to column x.
		static int FramesToMarch(int x)
		{
			Map.Tap(x, 1, 0);
			// Starts at 2 for the tap's own press and release frames.
			int frames = 2;
			// Gives up at 300 frames and returns 300, so a stuck squad fails the comparison.
			for (; frames < 300; frames++)
			{
				Game.Frames(1);
				CYESquadController squad = CYEWorldController.Get().StoryMapController.CurrentSquad;
				// There may be no squad between marches; within 0.05 of the column counts as
				// arrived.
				if (squad && Mathf.Abs(squad.AvargePeoplePosition.x - x) < 0.05f)
					break;
			}
			return frames;
		}

		// Entries met on the map are new in the almanach (marked); reading one shows its page and hint and takes its
		// mark away; with every entry read, the button's mark is gone once the almanach is closed; the entries are kept as
		// seen in the state saved when the game is left, so no mark after a new start.
		[Fact]
		public void AlmanachEntryReadWithItsHintIsSavedAsSeen()
		{
			Map.Open();
			Assert.True(Map.Shown("AlmanachButton/ExclamationMark"));
			Assert.True(Game.Click("AlmanachButton"));
			Assert.Equal("Peasants", Map.Text("PageTitle(Clone)"));
			Assert.True(Map.Shown("AlmanachCategories/places/ExclamationMark"));
			Assert.True(Game.Click("places"));
			Assert.False(Map.Shown("AlmanachCategories/places/ExclamationMark"));
			Assert.Equal("Villages", Map.Text("PageTitle(Clone)"));
			Assert.Equal("Villages", Map.Text("StandardHint(Clone)/Header"));
			Assert.Contains("Hint: tap the beer", Map.Text("StandardHint(Clone)/Text"));
			Assert.True(Game.Click("CloseAlmanachButton"));
			// Every entry is read, so closing the almanach clears the button's mark.
			Assert.False(Map.Shown("AlmanachButton/ExclamationMark"));
			Assert.True(Game.Click("MenuButton"));
			Assert.True(Game.Click("MainMenuButton"));
			Game.Frames(30);
			Assert.True(Game.Click("ExitButton"));
			Game.Frames(2);
			// Leaving by Yes saves the state, entries marked as seen included.
			Assert.True(Game.Click("YesButton"));

			Restart();
			CYEAlmanachState state = CYEGameStateController.Get().GameState.AlmanachState;
			Assert.False(state.DiscoveredHints.Find(h => h.NameID == "village").IsFresh);
			Map.Open();
			Assert.False(Map.Shown("AlmanachButton/ExclamationMark"));
			NoScriptExceptions();
		}
	}
}
