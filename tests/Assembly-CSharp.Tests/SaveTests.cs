using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class SaveTests : GameTest
	{
		// Settings changed in the menu, then the game quit (by its exit button, then by the host's quit), come back on the next start.
		[Fact]
		public void SettingsChangedInPlayAreLoadedOnTheNextStart()
		{
			Game.Click("SettingsButton");
			Game.Click("SoundEffectsButton");
			Game.Click("MusicButton");
			Game.Click("HintsButton");
			Game.Click("BackButton");
			// Lets the settings panel finish closing before the exit button is clicked.
			Game.Frames(20);
			Game.Click("ExitButton");
			Game.Frames(2);
			Assert.True(Game.Click("YesButton"));
			Assert.True(EngineLoop.QuitRequested);

			Restart();
			CYEGameState state = CYEGameStateController.Get().GameState;
			Assert.Equal(0f, state.SFXVolume);
			Assert.Equal(0f, state.MusicVolume);
			Assert.False(state.ShowHints);
			Game.Click("SettingsButton");
			CYEMainMenuUI ui = CYEMainMenuUI.Get();
			foreach (Button toggle in new[] { ui.SoundEffectsButton, ui.MusicButton, ui.HintsButton })
				Assert.Equal("OFF", toggle.GetComponentInChildren<Text>().text);
			NoScriptExceptions();

			// The host's quit closes the game as its window closing does, so the hints turned on again are saved then.
			Game.Click("HintsButton");
			// The host command answers "bye" once it has closed the game.
			Assert.Equal("bye", Commands.Execute("quit"));
			EngineLoop.Reset(); // nothing left to close: the next start reads what the quit saved
			Restart();
			Assert.True(CYEGameStateController.Get().GameState.ShowHints);
		}

		// The nested progress (campaign, battle, goals, items, shop, statistics) survives a save and a start;
		// a damaged save starts a fresh game instead of failing.
		[Fact]
		public void NestedProgressRoundTripsAndADamagedSaveStartsFresh()
		{
			CYEGameState state = CYEGameStateController.Get().GameState;
			CYECampaignState campaign = state.VisitedCampaigns.Find(c => c.NameID == "StoryMap_1");
			campaign.RespectPoints = 2;
			campaign.BeerCount = 5;
			campaign.MyItems.Add(new CYEMyItemState { NameID = "booze_item", Quantity = 2 });
			campaign.ShopItems.Add(new CYEShopItemState { NameID = "tent_item", AvailableQuantity = 1 });
			CYEBattleState battle = new CYEBattleState { NameID = "Battle_AI_1", WasWon = true, ObtainedRespectPoints = 2 };
			battle.AchievedGoals.Add(new CYEMissionGoalState { NameID = "crush" });
			battle.Statistics.Wins = 1;
			campaign.VisitedBattles.Add(battle);
			state.GlobalStatistics.Wins = 1;
			// Saved explicitly: these fields were set directly, not through the game's own
			// actions.
			CYEGameStateController.Get().SaveState();

			Restart();
			campaign = CYEGameStateController.Get().GameState.VisitedCampaigns.Find(c => c.NameID == "StoryMap_1");
			Assert.Equal(5, campaign.BeerCount);
			Assert.Equal(2, campaign.MyItems.Find(i => i.NameID == "booze_item").Quantity);
			Assert.Equal(1, campaign.ShopItems.Find(i => i.NameID == "tent_item").AvailableQuantity);
			battle = campaign.VisitedBattles.Find(b => b.NameID == "Battle_AI_1");
			Assert.True(battle.WasWon);
			Assert.Equal("crush", battle.AchievedGoals[0].NameID);
			Assert.Equal(1, battle.Statistics.Wins);
			Assert.Equal(1, CYEGameStateController.Get().GameState.GlobalStatistics.Wins);
			Game.Click("ConquerButton");
			// The campaign's respect of 2 shows on its button.
			Assert.Equal("2 / 6", CYEMainMenuUI.Get().CampaignButton.transform.Find("Respect").GetComponent<Text>().text);

			EngineLoop.CloseWindow(); // the save is damaged while the game is closed
			// A save cut off after its opening tags cannot be read as a game state.
			PlayerPrefs.SetString(CYEGameStateController.SaveKey, "<CYEGameState><VisitedCampaigns>");
			PlayerPrefs.Save();
			Restart();
			// Zero wins means a fresh state replaced the damaged one, and the menu still comes up.
			Assert.Equal(0, CYEGameStateController.Get().GameState.GlobalStatistics.Wins);
			Assert.True(CYEMainMenuUI.Get().LowerPanel.activeSelf);
			NoScriptExceptions();
		}
	}
}
