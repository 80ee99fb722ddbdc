using Host;
using Xunit;

namespace Tests
{
	public class AchievementPlayTests : GameTest
	{
		// During play: the first tribute beer collected on the campaign map unlocks FIRST_BEER: reported to the
		// platform (Steam methods, Steam not running), kept in the save and loaded on the next start.
		[Fact]
		public void FirstBeerOnTheMapUnlocksItsAchievementKeptAcrossARestart()
		{
			Map.Open();
			// The platform methods must be the Steam implementation, or the test stops here.
			ATSteamMethods platform = Assert.IsType<ATSteamMethods>(AchieveThat.Get().Methods);
			// Not unlocked at the start, so any unlock seen below comes from this play.
			Assert.NotEqual(ATAchievements.Achievement.STATE.UNLOCKED, platform.GetAchievement("FIRST_BEER").State);

			Map.Tap(2, 2, 90);
			// The first tap must have taken tile (2,2) before the second collects the tribute.
			Assert.Equal(CYE_PLAYER.PLAYER1, Map.Owner(2, 2));
			Map.Tap(2, 2, 30);
			Assert.Equal(3, Map.Campaign.BeerCount);
			Assert.Equal(ATAchievements.Achievement.STATE.UNLOCKED, AchieveThat.Get().Achievements.GetAchievementSavedState("FIRST_BEER").State);
			Assert.Equal(ATAchievements.Achievement.STATE.UNLOCKED, platform.GetAchievement("FIRST_BEER").State);
			Game.Frames(30);

			Restart();
			// After the restart the unlock must come back both from the save and from the
			// platform.
			Assert.Equal(ATAchievements.Achievement.STATE.UNLOCKED, AchieveThat.Get().Achievements.GetAchievementSavedState("FIRST_BEER").State);
			Assert.Equal(ATAchievements.Achievement.STATE.UNLOCKED, AchieveThat.Get().Methods.GetAchievement("FIRST_BEER").State);
			NoScriptExceptions();
		}
	}
}
