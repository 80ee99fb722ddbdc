using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class LocalBattleTests : GameTest
	{
		// From the main menu's local battle list, each player sets up in turn (the clock waits for both), then both
		// give orders with the mouse and their squads fight for the middle tile until one side is gone.
		[Fact]
		public void TwoPlayersSetUpInTurnThenTheirSquadsFightForTheMiddle()
		{
			Battle.OpenLocal();
			CYEMainSetupPhaseController setup = CYEMainSetupPhaseController.Get();
			Assert.Equal(CYE_PLAYER.PLAYER1, setup.CurrentPlayer);
			Assert.True(Game.Click("ReadyButton"));
			Assert.Equal(CYE_PLAYER.PLAYER2, setup.CurrentPlayer);
			Assert.False(setup.IsGameStarted);
			// A time scale of 0 is how the clock waits while player 2 is still in setup.
			Assert.Equal(0f, Time.timeScale);
			Assert.True(Game.Click("ReadyButton"));
			Assert.True(setup.IsGameStarted);

			Battle.Send(0, 0, 2, 1, 2);
			Battle.Send(0, 5, 2, 4, 2);
			Game.Frames(50);
			Battle.Send(0, 4, 2, 3, 2);
			Game.Frames(50);
			Battle.Send(0, 1, 2, 2, 2);
			Battle.Send(0, 3, 2, 2, 2);
			Game.Frames(120);

			CYEWorldController world = CYEWorldController.Get();
			Assert.True(world.GetTotalKillsCount(CYE_PLAYER.PLAYER1) > 0f && world.GetTotalKillsCount(CYE_PLAYER.PLAYER2) > 0f);
			int p1 = Battle.People(CYE_PLAYER.PLAYER1, 2, 2), p2 = Battle.People(CYE_PLAYER.PLAYER2, 2, 2);
			// Exactly one side must have people left on (2,2).
			Assert.True((p1 > 0) != (p2 > 0), "one side holds (2,2): " + p1 + " / " + p2);
			// Between 1 and 9 survivors remain on (2,2).
			Assert.InRange(p1 + p2, 1, 9);
			Assert.Equal(p1 > 0 ? CYE_PLAYER.PLAYER1 : CYE_PLAYER.PLAYER2, Battle.Owner(2, 2));
			NoScriptExceptions();
		}
	}
}
