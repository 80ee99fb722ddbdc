using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class DialogueTests : GameTest
	{
		// The dialogue before the story battle stops the map and is written out line by line; a click hurries the
		// line being written, the next click brings the next speaker's line; after the last line the battle panel opens.
		[Fact]
		public void DialogueBeforeTheStoryBattleIsAdvancedByClicks()
		{
			Map.Open();
			Map.Tap(4, 1, 120);
			Assert.True(Map.Shown("DialoguePanel"));
			Assert.Equal(0f, Time.timeScale);
			Assert.False(Map.Shown("BattlePanel"));
			Assert.Equal("Barbarian Chief", Map.Text("LeftLabel/ActorName"));
			string line = "The river village pays no beer. We march on them!";
			// The arguments are reversed: the shown text must be a start of the full line, meaning
			// the line is still being written; the next assert adds that it is not finished.
			Assert.StartsWith(Map.Text("DialogueContent"), line);
			Assert.NotEqual(line, Map.Text("DialogueContent"));

			Assert.True(Game.Click("DialoguePanelButton"));
			Game.Frames(10);
			// After one click, the whole line is shown.
			Assert.Equal(line, Map.Text("DialogueContent"));
			Assert.True(Game.Click("DialoguePanelButton"));
			Game.Frames(10);
			Assert.Equal("River Chieftain", Map.Text("RightLabel/ActorName"));
			Game.Click("DialoguePanelButton");
			Game.Frames(10);
			Assert.Equal("Come and try, barbarian.", Map.Text("DialogueContent"));
			// Two clicks in a row: the first hurries the line being written, the second brings the
			// next one.
			Game.Click("DialoguePanelButton");
			Game.Click("DialoguePanelButton");
			Game.Frames(10);
			Assert.Equal("Crush them!", Map.Text("DialogueContent"));
			Game.Click("DialoguePanelButton");
			Game.Frames(5);

			Assert.False(Map.Shown("DialoguePanel"));
			Assert.True(Time.timeScale > 0f);
			Assert.Equal("Battle_AI_1", Map.Text("BattlePanel/SimplePanel/BattleName"));
			NoScriptExceptions();
		}

		// Back on the map after the campaign's last battle is won, the beaten chieftain speaks, then the epilogue stays
		// until closed.
		[Fact]
		public void AfterTheLastWinTheChieftainYieldsThenTheEpilogue()
		{
			Map.Open();
			Map.WinStoryBattle();
			Assert.Equal("River Chieftain", Map.Text("RightLabel/ActorName"));
			// Same reversed order: the text shown so far begins the chieftain's line.
			Assert.StartsWith(Map.Text("DialogueContent"), "We yield! The road east is yours.");
			Map.SkipDialogue();
			Assert.False(Map.Shown("DialoguePanel"));
			Assert.True(Map.Shown("EpilogueScreen"));
			Assert.True(Game.Click("EpilogueCloseButton"));
			Assert.False(Map.Shown("EpilogueScreen"));
			NoScriptExceptions();
		}

		// The map's hint box goes when the player has got it, and is not shown at all with hints turned off.
		[Fact]
		public void HintBoxGoesOnIGetItAndIsNotShownWithHintsOff()
		{
			Map.Open();
			Assert.True(Map.Shown("HintBox/HintContent"));
			Assert.True(Game.Click("IGetItButton"));
			Game.Frames(2);
			Assert.False(Map.Shown("HintBox"));

			Assert.True(Game.Click("MenuButton"));
			Assert.True(Game.Click("MainMenuButton"));
			Game.Frames(30);
			Game.Click("SettingsButton");
			// The result of these clicks is not checked; the assert on the hint box after
			// reopening the map is what tests it.
			Game.Click("HintsButton");
			Game.Click("BackButton");
			Game.Frames(20);
			Map.Open();
			Assert.False(Map.Shown("HintBox"));
			NoScriptExceptions();
		}

		// The bonus battle opens with its two-page tutorial in place of the battle's panel, shown again on OK; then pages come
		// by their conditions: the setup slot's while it is empty; once the battle runs, "pick your squad", the drag locked
		// until one is picked; then the finger's path, with only the whole squad to send: another path is stopped by its
		// page, the finger's path goes; with the finger's tile taken, the last page frees the drag and the counts.
		[Fact]
		public void BonusBattleTutorialPagesComeByTheirConditions()
		{
			Map.Open();
			Map.WinStoryBattle();
			Map.SkipDialogue();
			Game.Click("EpilogueCloseButton");
			Map.Tap(3, 1, 120);
			Map.Tap(2, 0, 120);
			Assert.True(Game.Click("LetsFightButton"));
			Game.Frames(30);
			Assert.Equal("Battle_Bonus_1", Game.SceneName());

			Assert.True(Map.Shown("TutorialPanel"));
			Assert.False(Map.Shown("IngameUI/GamePanel"));
			Assert.StartsWith("Drag from your squad", Map.Text("ContentText"));
			Assert.True(Game.Click("NextButton"));
			Assert.True(Game.Click("OKButton"));
			Assert.StartsWith("Pick what goes into your setup slot", Map.Text("ContentText"));
			Assert.True(Game.Click("OKButton"));
			Assert.True(Game.Click("ReadyButton"));
			Game.Frames(2);
			Assert.StartsWith("Tap your squad", Map.Text("ContentText"));
			Assert.True(Game.Click("OKButton"));
			Battle.Drag(0, 2, 1, 2);
			// The drag is locked before the squad is tapped, so no count buttons come up.
			Assert.Null(Game.Find("SendCount_1"));

			Battle.Tap(0.5f, 2.5f);
			Game.Frames(2);
			Assert.StartsWith("Now drag it along the path the finger shows", Map.Text("ContentText"));
			Assert.True(Game.Click("OKButton"));
			Battle.Drag(0, 3, 1, 3);
			Assert.Null(Game.Find("SendCount_1"));
			Battle.Drag(0, 2, 1, 1);
			// Only the whole squad of 10 is offered on this page.
			Assert.False(Game.Click("SendCount_5"));
			Assert.True(Game.Click("SendCount_10"));
			Game.Frames(2);
			// Sending along a path other than the finger's brings up this page.
			Assert.StartsWith("Not that way", Map.Text("ContentText"));
			Assert.True(Game.Click("OKButton"));
			Battle.Send(10, 0, 2, 1, 2, 2, 2);
			Game.Frames(60);
			Assert.Equal(10, Battle.People(CYE_PLAYER.PLAYER1, 1, 2));
			Assert.StartsWith("Well done", Map.Text("ContentText"));
			Assert.True(Game.Click("OKButton"));
			// A send of one person works only once the last page has freed the counts.
			Battle.Send(1, 0, 1, 1, 1);
			NoScriptExceptions();
		}
	}
}
