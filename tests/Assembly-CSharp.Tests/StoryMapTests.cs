using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// The campaign's story map played as a player does (host scene StoryMap_1: squad at 0,1, village at 2,2, bonus battle
	// at 2,0 asking 1 respect, story battle Battle_AI_1 at 4,1 guarding the locked area x 4..6, the locked area x 7 beyond
	// it); shared by the map's tests.
	static class Map
	{
		public static void Open()
		{
			Game.Click("ConquerButton");
			Game.Frames(5);
			Assert.True(Game.Click("StoryMap_1Button"));
			// The map scene needs these frames to load before it can be tapped.
			Game.Frames(60);
		}

		// A tap: press and release at one point of the screen, where the (following) camera shows that place of the map.
		public static void Tap(float x, float y, int frames)
		{
			Vector3 screen = Game.ToScreen(new Vector3(x, y, 0f));
			// A point off screen could not be tapped, so the test fails here instead of missing
			// the tap.
			Assert.InRange(screen.x, 0f, Game.ScreenWidth);
			Assert.InRange(screen.y, 0f, Game.ScreenHeight);
			Input.SetMousePosition(screen);
			// Pressed for one frame and released the next; the release is what counts as the tap.
			Input.SetMouseButton(0, true);
			Game.Frames(1);
			Input.SetMouseButton(0, false);
			Game.Frames(1);
			if (frames > 0)
				Game.Frames(frames);
		}

		public static void TakeVillageAndBeer()
		{
			// The first tap marches the squad there and takes the village; the second collects its
			// beer.
			Tap(2, 2, 90);
			Tap(2, 2, 30);
		}

		public static void SkipDialogue()
		{
			Assert.True(Game.Click("SkipDialogueButton"));
			Game.Frames(20);
			Assert.True(Game.Click("SkipDialogueButton"));
			Game.Frames(20);
		}

		public static void EnterStoryBattle()
		{
			// These frames cover the march to the battle and the opening of its dialogue.
			Tap(4, 1, 120);
			SkipDialogue();
			Assert.True(Game.Click("LetsFightButton"));
			Game.Frames(30);
			Assert.Equal("Battle_AI_1", Game.SceneName());
		}

		// Playing the battle out is the battle tests' part: its win is recorded as the mission controller records a main
		// goal achieved (won, goal kept, its respect reward, saved), then the player goes back to the map.
		public static void WinStoryBattle()
		{
			EnterStoryBattle();
			CYEBattleState battle = CYEWorldController.Get().BattleState;
			battle.SetWon();
			battle.AchievedGoals.Add(new CYEMissionGoalState { NameID = "crush" });
			// The story battle's respect reward is 1, which the map then shows.
			battle.ObtainedRespectPoints += 1;
			CYEGameStateController.Get().SaveState();
			CYEIngameUI.Get().OnBackToMap();
			Game.Frames(120);
			Assert.Equal("StoryMap_1", Game.SceneName());
		}

		// The active object of that name, or "Parent/Child" for an active child of the active object named Parent.
		public static GameObject Find(string name)
		{
			// Split in two only: "A/B/C" gives "A" and "B/C", which Transform.Find resolves as a
			// path.
			string[] path = name.Split(new[] { '/' }, 2);
			GameObject go = Game.Find(path[0]);
			Transform child = go && path.Length > 1 ? go.transform.Find(path[1]) : null;
			// An inactive child, or one of a missing parent, counts as absent.
			return path.Length == 1 ? go : child && child.gameObject.activeInHierarchy ? child.gameObject : null;
		}

		public static string Text(string name)
		{
			return Find(name).GetComponent<Text>().text;
		}

		public static bool Shown(string name)
		{
			return Find(name) != null;
		}

		public static CYE_PLAYER Owner(int x, int y)
		{
			return CYEWorldController.Get().GetTileAt(new Vector3(x, y, 0f)).Player;
		}

		public static Vector3 SquadAt()
		{
			CYESquadController squad = CYEWorldController.Get().StoryMapController.CurrentSquad;
			// With no squad, (-1, -1), a position off every tile the tests use.
			return squad ? squad.transform.position : new Vector3(-1f, -1f);
		}

		// The opacity of the fog over a tile (0 with none).
		public static float Fog(int x, int y)
		{
			CYEFadeOutTile fog = CYEWorldController.Get().GetTileAt(new Vector3(x, y, 0f)).FadeOutTile;
			return fog ? fog.GetOpacity() : 0f;
		}

		// The player the village's banner shows.
		public static CYE_PLAYER Banner()
		{
			// The banner's Animator stores the owner as the integer "Player".
			return (CYE_PLAYER)Object.FindObjectOfType<CYEStoryMapVillage>().GetComponentInChildren<CYEAnimationSwapper>().GetComponent<Animator>().GetInteger("Player");
		}

		public static CYECampaignState Campaign
		{
			get { return CYEGameStateController.Get().CurrentCampaign; }
		}
	}

	public class StoryMapTests : GameTest
	{
		// The chosen campaign opens its map; the squad takes the village (its banner turns from unguarded to the
		// player's), its beer tribute is collected, and the story battle is picked and started.
		[Fact]
		public void CampaignMapTakesAVillageAndItsBeerThenStartsTheStoryBattle()
		{
			Map.Open();
			Assert.Equal("StoryMap_1", Game.SceneName());
			Assert.Equal("StoryMap_1", Map.Campaign.NameID);
			// The village starts as PLAYER2's even though its banner shows neutral.
			Assert.Equal(CYE_PLAYER.PLAYER2, Map.Owner(2, 2));
			Assert.Equal(CYE_PLAYER.NEUTRAL, Map.Banner());

			Map.Tap(2, 2, 90);
			// The casts through Vector2 drop z, so only x and y are compared.
			Assert.Equal(new Vector3(2f, 2f), (Vector3)(Vector2)Map.SquadAt());
			Assert.Equal(CYE_PLAYER.PLAYER1, Map.Owner(2, 2));
			Assert.Equal(CYE_PLAYER.PLAYER1, Map.Banner());
			Assert.Equal("0", Map.Text("BeerCount"));
			Map.Tap(2, 2, 30);
			// The village's tribute is 3 beer.
			Assert.Equal("3", Map.Text("BeerCount"));
			Assert.Equal(3, Map.Campaign.BeerCount);

			Map.Tap(4, 1, 120);
			Map.SkipDialogue();
			Assert.Equal("Battle_AI_1", Map.Text("BattlePanel/SimplePanel/BattleName"));
			Assert.Equal("Crush your enemies", Map.Text("BattlePanel/SimplePanel/MainGoalText"));
			Assert.True(Game.Click("LetsFightButton"));
			Game.Frames(30);
			Assert.Equal("Battle_AI_1", Game.SceneName());
			NoScriptExceptions();
		}

		// The locked area beyond the story battle refuses the squad (the map's hint says why, shown by its conditions), the
		// area beyond it is under the fog, and the bonus battle refuses to start without respect; winning the story battle
		// unlocks the area (the fog fades out) and gives the respect.
		[Fact]
		public void LockedAreaAndBonusBattleOpenOnlyAfterTheStoryBattleIsWon()
		{
			Map.Open();
			for (int y = 0; y < 3; y++)
				Assert.Equal(0.8f, Map.Fog(7, y));
			Map.Tap(5, 1, 120);
			// Refused: the squad never leaves its start at 0,1.
			Assert.Equal(new Vector3(0f, 1f), (Vector3)(Vector2)Map.SquadAt());
			Assert.StartsWith("The road east", Map.Text("InstructionContent"));
			Assert.True(Game.Click("DialoguePanelButton"));
			Game.Frames(10);
			Assert.True(Game.Click("IUnderstandButton"));
			Map.Tap(2, 0, 120);
			Assert.Equal("Battle_Bonus_1", Map.Text("BattlePanel/SimplePanel/BattleName"));
			Assert.True(Map.Shown("NotEnoughRespect"));
			// The bonus battle asks 1 respect.
			Assert.Equal("1x", Map.Text("RequairedText"));
			Assert.False(Map.Shown("LetsFightButton"));
			// Tapping elsewhere on the map closes the battle panel.
			Map.Tap(1, 1, 90);
			Assert.False(Map.Shown("BattlePanel"));

			Map.WinStoryBattle();
			Map.SkipDialogue();
			Assert.True(Game.Click("EpilogueCloseButton"));
			Assert.Equal("1", Map.Text("RespectPoints"));
			// Winning unlocks the locked area, so its tiles become the player's.
			for (int x = 4; x < 7; x++)
				Assert.Equal(CYE_PLAYER.PLAYER1, Map.Owner(x, 0));
			for (int y = 0; y < 3; y++)
				Assert.Equal(0f, Map.Fog(7, y));
			Map.Tap(6, 1, 120);
			Assert.Equal(new Vector3(6f, 1f), (Vector3)(Vector2)Map.SquadAt());
			// The squad walks back to the middle before heading for the bonus battle at 2,0.
			Map.Tap(3, 1, 120);
			Map.Tap(2, 0, 120);
			Assert.Equal("Battle_Bonus_1", Map.Text("BattlePanel/SimplePanel/BattleName"));
			Assert.False(Map.Shown("NotEnoughRespect"));
			Assert.True(Game.Click("LetsFightButton"));
			Game.Frames(30);
			Assert.Equal("Battle_Bonus_1", Game.SceneName());
			NoScriptExceptions();
		}

		// The campaign: a won story battle shows won on the map, and again after a new start on the same save,
		// with the village, the beer and the squad's place kept.
		[Fact]
		public void WonStoryBattleStaysWonAfterANewStart()
		{
			Map.Open();
			Map.TakeVillageAndBeer();
			Map.WinStoryBattle();
			Map.SkipDialogue();
			Assert.Equal(CYE_PLAYER.PLAYER1, Map.Owner(4, 1));
			Assert.Equal(CYE_PLAYER.PLAYER1, Map.Owner(6, 2));
			Assert.Equal("1", Map.Text("RespectPoints"));
			// Kept whole, z included, to compare with the position after the restart.
			Vector3 squad = Map.SquadAt();

			Restart();
			Game.Click("ConquerButton");
			Game.Frames(5);
			Assert.Equal("1 / 6", Map.Text("StoryMap_1Button/Respect"));
			Assert.True(Game.Click("StoryMap_1Button"));
			Game.Frames(60);
			Assert.Equal("1", Map.Text("RespectPoints"));
			Assert.Equal("3", Map.Text("BeerCount"));
			Assert.Equal(CYE_PLAYER.PLAYER1, Map.Owner(4, 1));
			Assert.Equal(CYE_PLAYER.PLAYER1, Map.Owner(6, 2));
			Assert.Equal(CYE_PLAYER.PLAYER1, Map.Owner(2, 2));
			Assert.Equal(squad, Map.SquadAt());
			// On reopening, the story dialogue is not shown again.
			Assert.False(Map.Shown("DialoguePanel"));
			NoScriptExceptions();
		}
	}
}
