/*
 * Drives the main menu's settings panel, its exit question and its reset through clicks. It checks
 * the game state, the toggle labels, which panels are active and what is written to PlayerPrefs.
 * Label reads the text child of a toggle button.
 */
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class SettingsTests : GameTest
	{
		static string Label(Button button)
		{
			return button.GetComponentInChildren<Text>().text;
		}

		// The settings panel's toggles change the settings and their labels, controls and credits open, back closes.
		[Fact]
		public void SettingsTogglesControlsCreditsAndBack()
		{
			CYEMainMenuUI ui = CYEMainMenuUI.Get();
			CYEGameState state = CYEGameStateController.Get().GameState;
			Assert.True(Game.Click("SettingsButton"));
			Assert.True(ui.SettingsPanel.activeSelf);
			// The credits button cannot be clicked while the settings panel is open, so Click
			// returns false.
			Assert.False(Game.Click("CreditsButton"));
			Assert.Equal("ON", Label(ui.SoundEffectsButton));
			Assert.Equal("OFF", Label(ui.FullScreenButton));

			Game.Click("SoundEffectsButton");
			Game.Click("MusicButton");
			Game.Click("HintsButton");
			Game.Click("FullScreenButton");
			Assert.Equal(0f, state.SFXVolume);
			// The sound effects toggle also zeroes the voice volume, although voice has no toggle
			// of its own.
			Assert.Equal(0f, state.VoiceVolume);
			Assert.Equal(0f, state.MusicVolume);
			Assert.False(state.ShowHints);
			Assert.True(UnityEngine.Screen.fullScreen);
			Assert.Equal(new[] { "OFF", "OFF", "OFF", "ON" }, new[] { Label(ui.SoundEffectsButton), Label(ui.MusicButton), Label(ui.HintsButton), Label(ui.FullScreenButton) });
			Assert.True(ui.SoundEffectsButton.transform.Find("ImageNo").gameObject.activeSelf);
			// The change is written to the save at once, without quitting, as an XML element under
			// the save key.
			Assert.Contains("<SFXVolume>0</SFXVolume>", PlayerPrefs.GetString(CYEGameStateController.SaveKey));

			Game.Click("SoundEffectsButton");
			// A second click brings the volume back from 0 to 1.
			Assert.Equal(1f, state.SFXVolume);
			Assert.Equal("ON", Label(ui.SoundEffectsButton));

			Game.Click("ControlsButton");
			Assert.True(ui.KeyboardControlsPanel.activeSelf);
			// On the keyboard, controls opens the keyboard panel rather than the gamepad one.
			Assert.False(ui.GamePadControlsPanel.activeSelf);
			Game.Click("CloseControlsButton");
			Assert.False(ui.KeyboardControlsPanel.activeSelf);

			Assert.True(Game.Click("BackButton"));
			// The settings panel hides only after its closing frames, while CurrentPanel is
			// already null.
			Game.Frames(20);
			Assert.False(ui.SettingsPanel.activeSelf);
			Assert.Null(ui.CurrentPanel);

			Assert.True(Game.Click("CreditsButton"));
			Assert.True(ui.CreditScreen.activeSelf);
			// The credits screen hides the lower panel, and credits back brings back both the
			// lower and the top panel.
			Assert.False(ui.LowerPanel.activeSelf);
			Assert.True(Game.Click("CreditsBackButton"));
			Assert.False(ui.CreditScreen.activeSelf);
			Assert.True(ui.LowerPanel.activeSelf && ui.TopPanel.activeSelf);
			NoScriptExceptions();
		}

		// Exit asks first; No keeps the game running, Yes quits.
		[Fact]
		public void ExitAsksAndQuitsOnlyOnYes()
		{
			Assert.True(Game.Click("ExitButton"));
			Game.Frames(2);
			CYEGenericMessageBox box = CYEGenericMessageBox.GetCurrentMessageBox();
			Assert.NotNull(box);
			Assert.Equal("Do you really want to quit the game?", box.ContentText.text);
			Assert.True(Game.Click("NoButton"));
			Game.Frames(2);
			Assert.Null(CYEGenericMessageBox.GetCurrentMessageBox());
			// No closes the question and leaves no quit requested.
			Assert.False(EngineLoop.QuitRequested);

			Assert.True(Game.Click("ExitButton"));
			Game.Frames(2);
			Assert.True(Game.Click("YesButton"));
			Assert.True(EngineLoop.QuitRequested);
			NoScriptExceptions();
		}

		// Reset forgets the progress and reloads the menu, keeping the settings and the achievements.
		[Fact]
		public void ResetForgetsProgressButKeepsSettingsAndAchievements()
		{
			Game.Click("SettingsButton");
			Game.Click("MusicButton");
			Game.Click("BackButton");
			Game.Frames(20);
			CYEGameState state = CYEGameStateController.Get().GameState;
			state.VisitedCampaigns.Find(c => c.NameID == "StoryMap_1").RespectPoints = 2;
			state.GlobalStatistics.Wins = 3;
			// The progress and an unlocked achievement are set directly, to see which of them the
			// reset keeps.
			AchieveThat.Get().Achievements.Unlock("FIRST_BEER");

			Assert.True(Game.Click("ResetGameButton"));
			Game.Frames(3);
			// The reset reloads the menu, so the state is fetched again instead of reusing the old
			// object.
			state = CYEGameStateController.Get().GameState;
			Assert.Equal(0, state.GlobalStatistics.Wins);
			Assert.Equal(0, state.VisitedCampaigns.Find(c => c.NameID == "StoryMap_1").RespectPoints);
			// The music setting changed before the reset is kept.
			Assert.Equal(0f, state.MusicVolume);
			Assert.Equal(ATAchievements.Achievement.STATE.UNLOCKED, AchieveThat.Get().Achievements.GetAchievementSavedState("FIRST_BEER").State);
			Assert.True(CYEMainMenuUI.Get().LowerPanel.activeSelf);
			Game.Click("ConquerButton");
			// The campaign button shows the respect reset to 0 of its 6.
			Assert.Equal("0 / 6", CYEMainMenuUI.Get().CampaignButton.transform.Find("Respect").GetComponent<Text>().text);
			NoScriptExceptions();
		}
	}
}
