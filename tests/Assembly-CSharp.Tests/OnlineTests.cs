using System;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// The other player of an online battle is played by the test through the host's opponent commands (the Photon
	// stand-in's Simulate calls).
	public class OnlineTests : GameTest, IDisposable
	{
		/// <summary>
		/// The network state is reset before and after each test so rooms and sent RPCs can't leak
		/// between tests.
		/// </summary>
		public OnlineTests()
		{
			PhotonNetwork.SimulateReset();
		}

		/// <summary>
		/// This explicit implementation is the one xUnit calls, so it must call GameTest's Dispose
		/// to keep the engine reset and folder cleanup.
		/// </summary>
		void IDisposable.Dispose()
		{
			PhotonNetwork.SimulateReset();
			Dispose();
		}

		// The other player, played through the host's opponent commands.
		static void Opponent(string command)
		{
			// The host's reply starts with "opponent" only when it accepted the command.
			Assert.StartsWith("opponent", Commands.Execute("opponent " + command));
		}

		static bool Sent(string method)
		{
			return PhotonNetwork.SentRPCs.Exists(r => r.MethodName == method);
		}

		static string MessageBox()
		{
			GameObject box = Game.Find("GenericMessageBoxNoHeader(Clone)");
			// Returns null when no message box is open.
			return box ? box.transform.Find("MainPanel/ContentText").GetComponent<Text>().text : null;
		}

		/// <summary>
		/// Unlike Duel.RunUntil, this fails the test when the condition never holds.
		/// </summary>
		static void FramesUntil(Func<bool> done, int max)
		{
			for (int i = 0; i < max && !done(); i++)
				Game.Frames(1);
			Assert.True(done());
		}

		// Both players ready in the room: the battle loads; both loaded and ready, the setup phase ends after the countdown.
		static void PlayWithTheOpponent()
		{
			Opponent("ready");
			FramesUntil(() => Game.SceneName() == "Battle_Online_1", 300);
			StartTheBattle();
		}

		/// <summary>
		/// The opponent's first ready means it has loaded. Until then the box ends in "...". After
		/// both players are ready, the box closes when the countdown ends.
		/// </summary>
		static void StartTheBattle()
		{
			Game.Frames(5);
			Opponent("ready");
			Game.Frames(30);
			Assert.EndsWith("...", MessageBox());
			Assert.True(Game.Click("ReadyButton"));
			Assert.True(Sent("OnSetupPhaseOpponentIsReady"));
			Opponent("ready");
			FramesUntil(() => MessageBox() == null, 300);
			Assert.True(CYEMainSetupPhaseController.Get().IsGameStarted);
			Assert.True(Time.timeScale > 0f);
			Game.Frames(30);
		}

		// The player makes a room and waits; an opponent joins, both get ready, the battle loads and starts after the
		// countdown; the player's order goes to the other side, the other side's order moves its squad here; its squads
		// are crushed and the summary waits for its ready; TRY AGAIN and its accept load the battle again; its leaving is
		// told and the player goes back to the menu.
		[Fact]
		public void RoomWaitsForAnOpponentThenOrdersGoBothWays()
		{
			Assert.True(Game.Click("BarbaricDuelButton"));
			Assert.True(Game.Click("CrushAnyoneButton"));
			Assert.True(Game.Click("BattleButton"));
			Game.Frames(30);
			Assert.True(PhotonNetwork.inRoom && PhotonNetwork.isMasterClient);
			Assert.Equal("Waiting for an opponent...", MessageBox());

			Opponent("join");
			Game.Frames(10);
			Assert.True(Sent("OnReadyToBattle"));
			PlayWithTheOpponent();

			PhotonNetwork.SentRPCs.Clear();
			// Battle.Send takes the count first, unlike Duel.Send. This sends 10 people from (0,2)
			// to (1,2). The RPC carries the target tile centre (1.5, 2.5) with z 0.5 and the count
			// as its fourth argument.
			Battle.Send(10, 0, 2, 1, 2);
			PhotonRpcRecord move = PhotonNetwork.SentRPCs.Find(r => r.MethodName == "MoveSquad");
			Assert.NotNull(move);
			Assert.Equal(PhotonTargets.Others, move.Target);
			Assert.Equal(new Vector3(1.5f, 2.5f, 0.5f), (Vector3)move.Args[2]);
			Assert.Equal(10f, Convert.ToSingle(move.Args[3]));

			Opponent("order 5 2 4 2 10");
			Game.Frames(60);
			Assert.Equal(10, Battle.People(CYE_PLAYER.PLAYER1, 1, 2));
			Assert.Equal(10, Battle.People(CYE_PLAYER.PLAYER2, 4, 2));

			Opponent("order 4 2 1 2 10");
			Opponent("order 5 1 0 1 6");
			// With the opponent's squads crushed, the summary ready is sent. For 150 frames
			// without the opponent's ready the game stays unfinished.
			FramesUntil(() => Sent("OnReadyToSummary"), 300);
			Game.Frames(150);
			Assert.False(CYEWorldController.Get().FinishedGame);
			Opponent("ready");
			FramesUntil(() => CYEIngameUI.Get().IsSuccessSplashActive(), 300);
			Assert.Equal(CYE_GAMERESULTTYPE.PLAYER1WINS, CYEWorldController.Get().GameResult);
			Assert.True(Game.Click("SuccessContinueButton"));
			Assert.NotNull(Game.Find("WinTitle"));

			PhotonNetwork.SentRPCs.Clear();
			Assert.True(Game.Click("TryAgainButton"));
			Assert.True(Sent("OnRequestRematch"));
			Assert.Equal("Waiting for an opponent...", MessageBox());
			Opponent("accept");
			FramesUntil(() => Sent("OnOpponentLoaded"), 120);
			Assert.Equal("Battle_Online_1", Game.SceneName());
			Assert.False(CYEWorldController.Get().FinishedGame);
			// The opponent is still in the room after the rematch.
			Assert.Equal(1, PhotonNetwork.otherPlayers.Length);
			StartTheBattle();

			Opponent("leave");
			Game.Frames(30);
			Assert.Equal("Your opponent has left the game.", MessageBox());
			Assert.True(Game.Click("CustomButton"));
			FramesUntil(() => Game.SceneName() == "NewMainMenu", 120);
			NoScriptExceptions();
		}

		// JOIN A RANDOM GAME with no room to join: the room the game makes instead stays open to a stranger; one joins,
		// names the battle, and it loads here.
		[Fact]
		public void RandomJoinWithNoRoomWaitsInAnOpenRoom()
		{
			Assert.True(Game.Click("BarbaricDuelButton"));
			Assert.True(Game.Click("Battle_Online_1"));
			Assert.True(Game.Click("JoinRandomGameButton"));
			Game.Frames(30);
			Assert.True(PhotonNetwork.inRoom && PhotonNetwork.isMasterClient);
			// The room made in place of a random one must stay open and visible so a stranger can
			// join.
			Assert.True(PhotonNetwork.room.open && PhotonNetwork.room.visible);

			Opponent("join");
			Game.Frames(10);
			PlayWithTheOpponent();
			NoScriptExceptions();
		}

		// No server to reach: the connection failure is shown; cancel leaves it, disconnected, on the battle choice.
		[Fact]
		public void UnreachableServerIsToldAndCancelGoesBack()
		{
			PhotonNetwork.SimulateServerUnreachable = true;
			Assert.True(Game.Click("BarbaricDuelButton"));
			Assert.True(Game.Click("CrushAnyoneButton"));
			Assert.True(Game.Click("BattleButton"));
			Game.Frames(30);
			Assert.False(PhotonNetwork.inRoom);
			Assert.Equal("Could not connect to the server.", MessageBox());

			Assert.True(Game.Click("CustomButton"));
			Game.Frames(5);
			Assert.Null(MessageBox());
			Assert.False(PhotonNetwork.connected);
			Assert.NotNull(Game.Find("BattleButton"));
			NoScriptExceptions();
		}

		// The second player: the menu's online battle list gives a free account the premium summary for the premium
		// battle; for the free one it joins a random room, the opponent's; the opponent (master) makes the NetController
		// in the menu and in the battle; the battle loads here as player 2, an order given here goes to the other side
		// and the other side's order moves its squad here.
		[Fact]
		public void ListJoinsARandomRoomAndOrdersGoBothWays()
		{
			// The remote room is made before the menu opens so the random join finds it.
			Opponent("room RemoteRoom Battle_Online_1");
			Assert.True(Game.Click("BarbaricDuelButton"));
			Assert.True(Game.Click("Battle_Online_2"));
			// Battle_Online_2 is the premium battle. A free account gets the premium summary
			// instead of the online type panel.
			Assert.True(CYEPremiumSummaryMessage.Get().gameObject.activeSelf);
			Assert.Null(Game.Find("OnlineMultiTypePanel"));
			Assert.True(Game.Click("NoButton"));
			Assert.True(Game.Click("Battle_Online_1"));
			Assert.True(Game.Click("JoinRandomGameButton"));
			Game.Frames(30);
			Assert.Equal("RemoteRoom", PhotonNetwork.room.name);
			Assert.False(PhotonNetwork.isMasterClient);
			// The room is closed once this player has joined as its second player.
			Assert.False(PhotonNetwork.room.open);

			PlayWithTheOpponent();
			PhotonNetwork.SentRPCs.Clear();
			Battle.Send(6, 5, 2, 4, 2);
			PhotonRpcRecord move = PhotonNetwork.SentRPCs.Find(r => r.MethodName == "MoveSquad");
			Assert.NotNull(move);
			// Six people go from (5,2) to (4,2), and the RPC targets the centre (4.5, 2.5).
			Assert.Equal(new Vector3(4.5f, 2.5f, 0.5f), (Vector3)move.Args[2]);
			Assert.Equal(6f, Convert.ToSingle(move.Args[3]));

			// No one is on (1,2) beforehand, so the 10 found afterwards came from the opponent's
			// order.
			Assert.Equal(0, Battle.People(CYE_PLAYER.PLAYER1, 1, 2));
			Opponent("order 0 2 1 2 10");
			Game.Frames(60);
			Assert.Equal(10, Battle.People(CYE_PLAYER.PLAYER1, 1, 2));
			NoScriptExceptions();
		}
	}
}
