using Host;
using Soomla.Store;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class PlatformTests : GameTest
	{
		/// <summary>
		/// The store item whose balance of 1 or more makes the account premium.
		/// </summary>
		const string PremiumItem = "premium_status_ID";

		// A plain start is free: the full-version button shows the premium summary; buying from the store (which
		// answers unpaid) leaves the account free; a friend battle shows the premium summary instead;
		// a premium online battle shows it too and opens no room;
		// only a premium balance in the store, found by the next check, makes the account premium.
		[Fact]
		public void FreeAccountGetsThePremiumSummaryUntilTheStoreHoldsPremium()
		{
			CYEGameStateController state = CYEGameStateController.Get();
			CYEMainMenuUI ui = CYEMainMenuUI.Get();
			Assert.True(state.IsFreeAccount());
			Assert.True(Game.Click("PremiumButton"));
			GameObject message = CYEPremiumSummaryMessage.Get().gameObject;
			Assert.True(message.activeSelf);
			// The store answers unpaid, so the account is still free a few frames later.
			Assert.True(Game.Click("BuyButton"));
			Game.Frames(5);
			Assert.True(state.IsFreeAccount());
			Assert.True(Game.Click("NoButton"));
			Assert.False(message.activeSelf);

			Game.Click("BarbaricDuelButton");
			Assert.True(Game.Click("CrushAFriendButton"));
			Assert.True(message.activeSelf);
			Assert.False(ui.MultiFriendsModePanel.activeSelf);
			Game.Click("NoButton");

			Game.Click("BarbaricDuelButton");
			Assert.True(Game.Click("CrushAnyoneButton"));
			Assert.True(Game.Click("NextBattleButton"));
			Assert.True(ui.MCBP_BattleButton_GuiPremiumIcon.activeSelf);
			Assert.True(Game.Click("BattleButton"));
			Assert.True(message.activeSelf);
			// The premium summary replaces the battle: no room is joined.
			Assert.Null(PhotonNetwork.room);
			Game.Click("NoButton");
			Game.Click("BackButton");

			// The balance is set back in the finally block, so a failed assertion leaves no
			// premium balance behind.
			try
			{
				StoreInventory.TestSetBalance(PremiumItem, 1);
				// Wait one full check interval plus a frame: with an interval of 2 s at 1/60 s per
				// frame, CeilToInt(120) + 1 = 121 frames.
				Game.Frames(Mathf.CeilToInt(state.PremiumCheckInterval / Game.FrameTime) + 1);
				Assert.True(state.IsPremiumAccount());
				// A premium account no longer gets the full-version button.
				Assert.Null(Game.Find("PremiumButton"));
				Assert.True(Game.Click("CrushAFriendButton"));
				Assert.True(ui.MultiFriendsModePanel.activeSelf);
				Assert.False(message.activeSelf);
			}
			finally
			{
				StoreInventory.TestSetBalance(PremiumItem, 0);
			}
			NoScriptExceptions();
		}

		// Back in the main menu from the story map, the beer and respect of all campaigns become the steps of their
		// achievements: reported to the platform (Steam methods, Steam not running), kept in the save, loaded on the next start.
		[Fact]
		public void AchievementStepsFromCampaignsAreReportedSavedAndLoaded()
		{
			CYECampaignState campaign = CYEGameStateController.Get().GameState.VisitedCampaigns.Find(c => c.NameID == "StoryMap_1");
			// 100 beer is enough to unlock the total beer achievement; the won battle gives 2
			// respect steps.
			campaign.BeerCount = 100;
			campaign.VisitedBattles.Add(new CYEBattleState { NameID = "Battle_AI_1", WasWon = true, ObtainedRespectPoints = 2 });
			Game.Click("ConquerButton");
			Game.Click("StoryMap_1Button");
			Game.Frames(60);
			Game.Click("IGetItButton");
			Game.Click("MenuButton");
			Game.Frames(5);
			// The steps are counted and reported on the return to the main menu.
			Assert.True(Game.Click("MainMenuButton"));
			Game.Frames(60);
			Assert.Equal("NewMainMenu", Game.SceneName());

			ATSteamMethods platform = Assert.IsType<ATSteamMethods>(AchieveThat.Get().Methods);
			Assert.True(CYEPlatformController.Get().SteamEnabled); // reported to Steam too, whose stand-in is not running
			Assert.Equal(ATAchievements.Achievement.STATE.UNLOCKED, platform.GetAchievement(CYEGameStateController.TotalBeerAchievementID).State);
			Assert.Equal(2, platform.GetAchievement(CYEGameStateController.TotalRespectAchievementID).CurrentSteps);
			Game.Frames(100);

			Restart();
			ATAchievements achievements = AchieveThat.Get().Achievements;
			Assert.Equal(ATAchievements.Achievement.STATE.UNLOCKED, achievements.GetAchievementSavedState(CYEGameStateController.TotalBeerAchievementID).State);
			ATAchievements.Achievement respect = achievements.GetAchievementSavedState(CYEGameStateController.TotalRespectAchievementID);
			Assert.Equal(2, respect.CurrentSteps);
			// Two steps do not complete the respect achievement, so it is only revealed.
			Assert.Equal(ATAchievements.Achievement.STATE.REVEALED, respect.State);
			Assert.Equal(ATAchievements.Achievement.STATE.UNLOCKED, AchieveThat.Get().Methods.GetAchievement(CYEGameStateController.TotalBeerAchievementID).State);
			NoScriptExceptions();
		}
	}
}
