using Host;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class LanguageTests : GameTest
	{
		static string Label(string buttonName)
		{
			return Game.Find(buttonName).GetComponentInChildren<Text>().text;
		}

		// Started on a Polish system, the menu's terms and the game's own messages are in Polish.
		[Fact]
		public void PolishSystemShowsThePolishMenu()
		{
			// The game is booted again as if the system language were Polish.
			Restart(SystemLanguage.Polish);
			Assert.Equal("pl", LocalizationManager.CurrentLanguageCode);
			Assert.Equal("ZMIAŻDŻ WROGÓW", Game.Find<Text>("Title").text);
			Assert.Equal("PODBIJAJ", Label("ConquerButton"));
			Assert.Equal("USTAWIENIA", Label("SettingsButton"));

			Game.Click("ExitButton");
			Game.Frames(2);
			Assert.Equal("Czy na pewno chcesz wyjść z gry?", CYEGenericMessageBox.GetCurrentMessageBox().ContentText.text);
			Assert.Equal("TAK", Label("YesButton"));
			NoScriptExceptions();
		}

		// A system language the game has no texts for falls back to English; in a right-to-left language the
		// game's messages come through ArabicSupport's fix (joined letters in display order), not as written.
		[Fact]
		public void UnsupportedLanguageFallsBackToEnglishAndRightToLeftTextIsFixed()
		{
			// Booting Polish first means the English that follows comes from the fallback, not
			// from the constructor's English boot.
			Restart(SystemLanguage.Polish);
			Restart(SystemLanguage.Unknown);
			Assert.Equal("en", LocalizationManager.CurrentLanguageCode);
			Assert.Equal("CONQUER", Label("ConquerButton"));

			const string question = "هل تريد الخروج من اللعبة؟";
			// The Arabic term is added at runtime. The finally block sets English back even if an
			// assert fails.
			LocalizationManager.AddTerm("GUI/menu_exit_question", "Arabic [ar]", question);
			LocalizationManager.CurrentLanguage = "Arabic";
			try
			{
				Game.Click("ExitButton");
				Game.Frames(2);
				string shown = CYEGenericMessageBox.GetCurrentMessageBox().ContentText.text;
				// The NotEqual proves the fix changed the text, so the Equal cannot pass on the
				// raw string.
				Assert.NotEqual(question, shown);
				Assert.Equal(ArabicSupport.ArabicFixer.Fix(question), shown);
			}
			finally
			{
				LocalizationManager.CurrentLanguage = "English";
			}
			NoScriptExceptions();
		}
	}
}
