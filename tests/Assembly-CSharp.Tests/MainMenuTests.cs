using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class MainMenuTests : GameTest
	{
		// Config from Resources, platform set up, progress loaded, menu panels shown; a chosen campaign fades in
		// the loading screen, then its story map loads with the platform controller still the only one.
		[Fact]
		public void StartShowsTheMainMenuAndAChosenCampaignLoadsBehindTheLoadingScreen()
		{
			CYEMainMenuUI ui = CYEMainMenuUI.Get();
			Assert.Equal(CYEMainConfig.Get().MainMenuSceneName, Game.SceneName());
			Assert.NotNull(CYEPlatformController.Get());
			Assert.True(Soomla.Store.SoomlaStore.Initialized);
			Assert.Equal("en", I2.Loc.LocalizationManager.CurrentLanguageCode);
			Assert.NotNull(CYEGameStateController.Get().GameState);
			Assert.True(ui.TopPanel.activeSelf && ui.LowerPanel.activeSelf);
			Assert.False(ui.SingleChooseCampaignPanel.activeSelf || ui.SettingsPanel.activeSelf || ui.CreditScreen.activeSelf);

			Assert.True(Game.Click("ConquerButton"));
			Assert.True(ui.SingleChooseCampaignPanel.activeSelf);
			// The Conquer button stays disabled while its campaign panel is open.
			Assert.False(ui.ConquerButton.GetComponent<Button>().interactable);
			// A new save has none of the campaign's 6 respect.
			Assert.Equal("0 / 6", ui.CampaignButton.transform.Find("Respect").GetComponent<Text>().text);
			Assert.True(Game.Click("StoryMap_1Button"));
			Game.Frames(5);
			Assert.True(CYELoadingScreenUI.Get().BackgroundImage.gameObject.activeSelf);
			// Five frames after the choice, the menu scene is still loaded behind the loading
			// screen. The story map follows within 60 more frames.
			Assert.Equal("NewMainMenu", Game.SceneName());

			Game.Frames(60);
			Assert.Equal("StoryMap_1", Game.SceneName());
			Assert.Equal("StoryMap_1", CYEGameStateController.Get().CurrentCampaign.NameID);
			// Loading the map must not add a second platform controller.
			Assert.Single(Object.FindObjectsOfType<CYEPlatformController>());
			NoScriptExceptions();
		}
	}
}
