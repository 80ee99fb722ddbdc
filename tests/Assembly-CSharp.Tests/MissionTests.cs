using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
	public class MissionTests : GameTest
	{
		const CYE_PLAYER P1 = CYE_PLAYER.PLAYER1;

		// The last enemy squad destroyed completes the main goal "crush": the success splash, then the victory menu,
		// and back to the main menu; the win is kept in the statistics of the save.
		[Fact]
		public void CrushingEveryEnemyShowsSuccessThenVictoryAndTheWinIsSaved()
		{
			Battle.OpenLocal();
			Battle.Start();
			Battle.Send(0, 5, 1, 4, 1);
			Battle.Send(0, 5, 2, 4, 2);
			Battle.Send(0, 0, 2, 1, 2);
			Game.Frames(50);
			Battle.Send(0, 4, 1, 3, 1);
			Battle.Send(0, 4, 2, 3, 2);
			Game.Frames(50);
			Battle.Send(0, 3, 1, 2, 1);
			Battle.Send(0, 3, 2, 2, 2);
			Game.Frames(50);
			Battle.Send(0, 1, 2, 2, 2);
			Game.Frames(300);

			Assert.Equal(0, Battle.SquadCount(CYE_PLAYER.PLAYER2));
			Assert.True(CYEWorldController.Get().FinishedGame);
			Assert.True(CYEIngameUI.Get().IsSuccessSplashActive());
			// The clock stops while the success splash is shown.
			Assert.Equal(0f, Time.timeScale);
			Assert.True(Game.Click("SuccessContinueButton"));
			Assert.NotNull(Game.Find("WinTitle"));
			// After a finished game the victory menu offers no way back to the battle.
			Assert.Null(Game.Find("BackToBattleButton"));
			Assert.Equal(1, CYEWorldController.Get().BattleState.Statistics.Wins);

			Assert.True(Game.Click("CampaignMapButton"));
			Game.Frames(60);
			Assert.Equal("NewMainMenu", Game.SceneName());
			Restart();
			// After Restart the win is read back from the save's global statistics.
			Assert.Equal(1, CYEGameStateController.Get().GameState.GlobalStatistics.Wins);
			NoScriptExceptions();
		}

		// Crushed by the AI (at the fastest speed): the failure splash, the defeat menu, the loss in the save, and
		// "try again" starts the battle anew from its setup phase.
		[Fact]
		public void CrushedByTheAIShowsFailureAndTryAgainStartsAnew()
		{
			Battle.OpenStory();
			Battle.Start();
			for (int i = 0; i < 4; i++)
				Assert.True(Game.Click("FasterButton"));
			// Four clicks on Faster take the time scale to 5.
			Assert.Equal(5f, Time.timeScale);
			// This waits up to 12 × 100 frames and stops as soon as the failure splash shows.
			for (int i = 0; i < 12 && !CYEIngameUI.Get().IsFailureSplashPanelActive(); i++)
				Game.Frames(100);

			Assert.True(CYEIngameUI.Get().IsFailureSplashPanelActive());
			Assert.Equal(0, Battle.SquadCount(P1));
			Assert.Equal(CYE_GAMERESULTTYPE.PLAYER2WINS, CYEWorldController.Get().GameResult);
			Assert.True(Game.Click("FailureContinueButton"));
			Assert.NotNull(Game.Find("LoseTitle"));
			CYEBattleState battle = CYEWorldController.Get().BattleState;
			Assert.False(battle.WasWon);
			Assert.Equal(1, battle.Statistics.Loses);

			Assert.True(Game.Click("TryAgainButton"));
			Game.Frames(60);
			Assert.Equal("Battle_AI_1", Game.SceneName());
			Assert.False(CYEMainSetupPhaseController.Get().IsGameStarted);
			// Two visits are counted: the first battle and the try-again.
			Assert.Equal(2, CYEWorldController.Get().BattleState.Statistics.Visits);
			NoScriptExceptions();
		}

		// A goal won in a campaign's battle: taking the archery range completes "take_range", and its respect reward goes
		// to the campaign.
		[Fact]
		public void GoalWonInACampaignBattleAddsItsRespect()
		{
			Battle.OpenStory();
			Battle.Start();
			int respect = CYEGameStateController.Get().CurrentCampaign.RespectPoints;
			Battle.Send(0, 0, 1, 1, 0);
			Game.Frames(120);
			// Only "take_range" is achieved, and its respect raises the campaign's total by
			// exactly 1.
			Assert.Equal(new[] { "take_range" }, CYEWorldController.Get().BattleState.AchievedGoals.ConvertAll(g => g.NameID).ToArray());
			Assert.Equal(respect + 1, CYEGameStateController.Get().CurrentCampaign.RespectPoints);
			NoScriptExceptions();
		}

		// The pause menu stops the clock and offers the way back; back to the battle (picked on the keyboard: the arrow
		// keys move the menu's selection, Enter clicks it), the clock runs again.
		[Fact]
		public void PauseStopsTheBattleUntilBackToBattle()
		{
			Battle.OpenLocal();
			Battle.Start();
			Assert.True(Game.Click("PauseButton"));
			Assert.Equal(0f, Time.timeScale);
			Assert.NotNull(Game.Find("PauseTitle"));
			float played = CYEWorldController.Get().TimeOfGameplay;
			Battle.Drag(0, 2, 1, 2);
			Game.Frames(30);
			// Gameplay time does not advance while paused, and the drag is ignored.
			Assert.Equal(played, CYEWorldController.Get().TimeOfGameplay);
			Assert.Null(Game.Find("SendCount_1"));

			Game.Key(KeyCode.DownArrow);
			Assert.Equal("CampaignMapButton", EventSystem.current.currentSelectedGameObject.name);
			Game.Key(KeyCode.UpArrow);
			Game.Key(KeyCode.Return);
			Assert.Null(Game.Find("PausePanel"));
			Game.Frames(30);
			Assert.True(CYEWorldController.Get().TimeOfGameplay > played);
			Battle.Send(0, 0, 2, 1, 2);
			Game.Frames(60);
			Assert.Equal(P1, Battle.Owner(1, 2));
			NoScriptExceptions();
		}

		/// <summary>
		/// Goals are added to the Battle_Local_1 object and marked as main goals. They count only
		/// after LoadGoals runs, so they must be added before it.
		/// </summary>
		static T AddGoal<T>(string nameID) where T : CYEMissionGoal
		{
			T goal = Game.Find("Battle_Local_1").AddComponent<T>();
			goal.NameID = nameID;
			goal.Name = nameID;
			goal.IsMainGoal = true;
			return goal;
		}

		// Each goal kind is checked against the play: surviving in time completes (the first goal won shows the success
		// splash, then the battle goes on), capturing the range completes, protecting it from the player who takes it
		// fails for good, gathering without a squad on the field and the crush goals stay open; the save keeps what was won.
		[Fact]
		public void EachGoalKindFollowsThePlay()
		{
			Battle.OpenLocal();
			CYEBuildingController range = CYEWorldController.Get().GetBuildingAt(Host.BattleScene.TilePos(1, 0));
			CYETimeSurvivalGoal survive = AddGoal<CYETimeSurvivalGoal>("survive");
			// The survival goal is set to 2 s. It is still open at frame 45 and completed by frame
			// 75.
			survive.InTime = survive.InTimeCounter = 2f;
			CYECaptureBuildingGoal capture = AddGoal<CYECaptureBuildingGoal>("capture");
			capture.BuildingObjects.Add(range);
			CYEProtectTheBuildingGoal protect = AddGoal<CYEProtectTheBuildingGoal>("protect");
			protect.BuildingObject = range;
			protect.EnemyPlayer = P1;
			protect.InTime = protect.InTimeCounter = 60f;
			CYEGatherResourceGoal gather = AddGoal<CYEGatherResourceGoal>("gather");
			gather.ResourceType = "Food";
			gather.RequiredTotalExtractedQuantity = 2f;
			CYELetTheEnemiesCrushYouGoal crushMe = AddGoal<CYELetTheEnemiesCrushYouGoal>("crush_me");
			CYEMissionController.Get().LoadGoals();
			// The five goals added here plus one goal the battle already has make six.
			Assert.Equal(6, CYEMissionController.Get().Goals.Count);
			Battle.Start();

			Game.Frames(45);
			Assert.False(survive.IsCompleted);
			Game.Frames(30);
			Assert.True(survive.IsCompleted);
			CYEBattleState battle = CYEWorldController.Get().BattleState;
			// The first completed goal marks the battle as won. After the splash the battle goes
			// on: the game is not finished and the clock runs at 1.
			Assert.True(battle.WasWon);
			Game.Frames(60);
			Assert.True(CYEIngameUI.Get().IsSuccessSplashActive());
			Assert.True(Game.Click("SuccessContinueButton"));
			Assert.False(CYEWorldController.Get().FinishedGame);
			Assert.Equal(1f, Time.timeScale);

			Battle.Send(0, 0, 2, 1, 1);
			Game.Frames(90);
			// The first order alone does not take the range. It is captured only after the second
			// order reaches (1,0).
			Assert.False(capture.IsCompleted);
			Battle.Send(0, 1, 1, 1, 0);
			Game.Frames(60);
			Assert.True(capture.IsCompleted);
			// Player 1 taking the range makes the protect goal impossible for good.
			Assert.False(protect.PermanentlyCanBeAchieved);
			Assert.False(protect.IsCompleted);
			Assert.False(gather.IsCompleted);
			Assert.True(gather.PermanentlyCanBeAchieved);
			Assert.False(crushMe.IsCompleted);
			Assert.True(crushMe.PermanentlyCanBeAchieved);
			Assert.Equal(new[] { "survive", "capture" }, battle.AchievedGoals.ConvertAll(g => g.NameID).ToArray());
			NoScriptExceptions();
		}
	}
}
