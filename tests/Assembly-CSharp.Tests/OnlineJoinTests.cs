using System;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// The player joins a room a remote player made; the test plays that remote master through the Photon stand-in.
	public class OnlineJoinTests : GameTest, IDisposable
	{
		public OnlineJoinTests()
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
