/*
 * Drives the main menu with a gamepad and with the keyboard, and checks the selection, panels and
 * settings after each input. Selected reads the event system's current selection by name, or null
 * when nothing is selected.
 */
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
	public class PadTests : GameTest
	{
		static string Selected()
		{
			GameObject go = EventSystem.current.currentSelectedGameObject;
			return go ? go.name : null;
		}

		// With a gamepad the stick moves the menu selection (once per push, however long held) and A clicks it.
		[Fact]
		public void StickMovesTheMenuSelectionAndAClicksIt()
		{
			// Restarting with a gamepad swaps the menu's input controller for the pad one and
			// shows the pad hints.
			Restart(gamepad: true);
			CYEMainMenuUI ui = CYEMainMenuUI.Get();
			Assert.IsType<CYEPadController>(ui.HumanArmyController.InputController);
			Assert.NotNull(Game.Find("PadHints"));

			Game.Stick(0, -1);
			Assert.Equal("ConquerButton", Selected());
			// A longer hold still moves the selection by one item.
			Game.Stick(0, -1, 10);
			Assert.Equal("BarbaricDuelButton", Selected());
			// Down, up, down nets one step, so the settings button is the item after the duel
			// button.
			Game.Stick(0, -1);
			Game.Stick(0, 1);
			Game.Stick(0, -1);
			Assert.Equal("SettingsButton", Selected());
			Game.PadButton("A");
			Assert.True(ui.SettingsPanel.activeSelf);

			Game.Stick(0, -1);
			Assert.Equal("SoundEffectsButton", Selected());
			Game.PadButton("A");
			// A on the sound effects toggle turns it off, the same as a click does.
			Assert.Equal(0f, CYEGameStateController.Get().GameState.SFXVolume);
			// Four more pushes go from the sound effects toggle to the controls button.
			for (int i = 0; i < 4; i++)
				Game.Stick(0, -1);
			Assert.Equal("ControlsButton", Selected());
			Game.PadButton("A");
			// With a gamepad in use, controls opens the gamepad panel rather than the keyboard
			// one.
			Assert.True(ui.GamePadControlsPanel.activeSelf);
			Assert.False(ui.KeyboardControlsPanel.activeSelf);
			NoScriptExceptions();
		}

		// On the keyboard, Escape closes the open panel, then asks to exit, and in the question answers no.
		[Fact]
		public void EscapeGoesBackThenAsksToExitAndEscapeAnswersNo()
		{
			CYEMainMenuUI ui = CYEMainMenuUI.Get();
			Assert.Null(Game.Find("PadHints"));
			Game.Click("SettingsButton");
			Game.Key(KeyCode.Escape);
			// CurrentPanel is cleared at once, but the panel only hides after its closing frames.
			Assert.Null(ui.CurrentPanel);
			Game.Frames(20);
			Assert.False(ui.SettingsPanel.activeSelf);

			Game.Key(KeyCode.Escape);
			Game.Frames(2);
			Assert.NotNull(CYEGenericMessageBox.GetCurrentMessageBox());
			// A second Escape while the question is open answers no, so no quit is requested.
			Game.Key(KeyCode.Escape);
			Game.Frames(2);
			Assert.Null(CYEGenericMessageBox.GetCurrentMessageBox());
			Assert.False(EngineLoop.QuitRequested);
			NoScriptExceptions();
		}
	}
}
