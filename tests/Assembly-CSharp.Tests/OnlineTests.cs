using System;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// The other player of an online battle is played by the test through the Photon stand-in's Simulate calls.
	public class OnlineTests : GameTest, IDisposable
	{
		public OnlineTests()
		{
			PhotonNetwork.SimulateReset();
		}

		void IDisposable.Dispose()
		{
			PhotonNetwork.SimulateReset();
			Dispose();
		}

		static int View()
		{
			return UnityEngine.Object.FindObjectOfType<CYENetViewController>().GetComponent<PhotonView>().viewID;
		}

		static bool Sent(string method)
		{
			return PhotonNetwork.SentRPCs.Exists(r => r.MethodName == method);
		}

		static string MessageBox()
		{
			GameObject box = Game.Find("GenericMessageBoxNoHeader(Clone)");
			return box ? box.transform.Find("MainPanel/ContentText").GetComponent<Text>().text : null;
		}

		static void FramesUntil(Func<bool> done, int max)
		{
			for (int i = 0; i < max && !done(); i++)
				Game.Frames(1);
			Assert.True(done());
		}

		// Both players ready: the battle loads and starts when the countdown is over.
		static void PlayWithTheRemote(int view)
		{
			Assert.True(PhotonNetwork.SimulateRemoteRPC(view, "OnReadyToBattle", "Battle_Online_1", false));
			FramesUntil(() => Game.SceneName() == "Battle_Online_1", 300);
			Game.Frames(5);
			view = View();
			Assert.True(PhotonNetwork.SimulateRemoteRPC(view, "OnOpponentLoaded", PhotonNetwork.time + 1));
			Game.Frames(30);
			Assert.EndsWith("...", MessageBox());
			Assert.True(Game.Click("ReadyButton"));
			Assert.True(Sent("OnSetupPhaseOpponentIsReady"));
			Assert.True(PhotonNetwork.SimulateRemoteRPC(view, "OnSetupPhaseOpponentIsReady"));
			FramesUntil(() => MessageBox() == null, 300);
			Assert.True(CYEMainSetupPhaseController.Get().IsGameStarted);
			Assert.True(Time.timeScale > 0f);
			Game.Frames(30);
		}

		// J15: the player makes a room and waits; an opponent joins, both get ready, the battle loads and starts after the
		// countdown; the player's order goes to the other side, the other side's order moves its squad here, and its
		// leaving is told.
		[Fact]
		public void RoomWaitsForAnOpponentThenOrdersGoBothWays()
		{
			Assert.True(Game.Click("BarbaricDuelButton"));
			Assert.True(Game.Click("CrushAnyoneButton"));
			Assert.True(Game.Click("BattleButton"));
			Game.Frames(30);
			Assert.True(PhotonNetwork.inRoom && PhotonNetwork.isMasterClient);
			Assert.Equal("Waiting for an opponent...", MessageBox());

			PhotonNetwork.SimulateRemotePlayerJoin("Remote");
			Game.Frames(10);
			Assert.True(Sent("OnReadyToBattle"));
			PlayWithTheRemote(View());
			int view = View();

			PhotonNetwork.SentRPCs.Clear();
			Battle.Send(10, 0, 2, 1, 2);
			PhotonRpcRecord move = PhotonNetwork.SentRPCs.Find(r => r.MethodName == "MoveSquad");
			Assert.NotNull(move);
			Assert.Equal(PhotonTargets.Others, move.Target);
			Assert.Equal(new Vector3(1.5f, 2.5f, 0.5f), (Vector3)move.Args[2]);
			Assert.Equal(10f, Convert.ToSingle(move.Args[3]));

			int remote = Battle.People(CYE_PLAYER.PLAYER2, 5, 2);
			Assert.True(PhotonNetwork.SimulateRemoteRPC(view, "MoveSquad", 10000004, 10000005, new Vector3(4.5f, 2.5f, 0f), 10f));
			Game.Frames(60);
			Assert.Equal(10, Battle.People(CYE_PLAYER.PLAYER1, 1, 2));
			Assert.Equal(remote, Battle.People(CYE_PLAYER.PLAYER2, 4, 2));

			PhotonNetwork.SimulateRemotePlayerLeave(null);
			Game.Frames(30);
			Assert.Equal("Your opponent has left the game.", MessageBox());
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

		// J15, the second player: the room of the battle chosen is found and joined; the remote master's NetController
		// comes over (in the menu, and again in the battle as its scene is loaded, as PUN delivers a master's Instantiate);
		// both get ready, the battle loads here as player 2, an order given here goes to the other side and the other
		// side's order moves its squad here.
		[Fact]
		public void JoinsARemoteRoomAndOrdersGoBothWays()
		{
			ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
			props["BattleName"] = "Battle_Online_1";
			props["IsDemo"] = true;
			Room remoteRoom = PhotonNetwork.SimulateRemoteRoom("RemoteRoom", props);

			Assert.True(Game.Click("BarbaricDuelButton"));
			Assert.True(Game.Click("CrushAnyoneButton"));
			Assert.True(Game.Click("BattleButton"));
			Game.Frames(30);
			Assert.True(PhotonNetwork.inRoom);
			Assert.Same(remoteRoom, PhotonNetwork.room);
			Assert.False(PhotonNetwork.isMasterClient);
			Assert.False(remoteRoom.open);

			PhotonNetwork.SimulateRemoteInstantiate("NetController", Vector3.zero, Quaternion.identity);
			Game.Frames(5);
			Assert.True(Sent("OnReadyToBattle"));
			Assert.True(PhotonNetwork.SimulateRemoteRPC(View(), "OnReadyToBattle", "Battle_Online_1", false));
			FramesUntil(() => Game.SceneName() == "Battle_Online_1", 300);
			// The master, loaded first, made its battle NetController in CYENetArmyController.Start; it arrives here as the
			// scene is built, before this side's first battle frame (the menu's one went with the menu scene).
			PhotonNetwork.SimulateRemoteInstantiate("NetController", Vector3.zero, Quaternion.identity);
			Game.Frames(5);
			int view = View();
			Assert.True(PhotonNetwork.SimulateRemoteRPC(view, "OnOpponentLoaded", PhotonNetwork.time + 1));
			Game.Frames(30);
			Assert.True(Game.Click("ReadyButton"));
			Assert.True(PhotonNetwork.SimulateRemoteRPC(view, "OnSetupPhaseOpponentIsReady"));
			FramesUntil(() => MessageBox() == null, 300);
			Assert.True(CYEMainSetupPhaseController.Get().IsGameStarted);
			Game.Frames(30);

			PhotonNetwork.SentRPCs.Clear();
			Battle.Send(6, 5, 2, 4, 2);
			PhotonRpcRecord move = PhotonNetwork.SentRPCs.Find(r => r.MethodName == "MoveSquad");
			Assert.NotNull(move);
			Assert.Equal(PhotonTargets.Others, move.Target);
			Assert.Equal(new Vector3(4.5f, 2.5f, 0.5f), (Vector3)move.Args[2]);
			Assert.Equal(6f, Convert.ToSingle(move.Args[3]));

			Assert.Equal(0, Battle.People(CYE_PLAYER.PLAYER1, 1, 2));
			Assert.True(PhotonNetwork.SimulateRemoteRPC(view, "MoveSquad", 1, 5, new Vector3(1.5f, 2.5f, 0f), 10f));
			Game.Frames(60);
			Assert.Equal(10, Battle.People(CYE_PLAYER.PLAYER1, 1, 2));
			NoScriptExceptions();
		}
	}
}
