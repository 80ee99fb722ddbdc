// The other player of an online game, played from the host's input through the Photon stand-in's Simulate calls
// (the game's server and the other machine are not rebuilt): its room, its joining and leaving, its ready RPCs, its
// orders, its rematch request and its answer to the player's. Describe writes an RPC the game sends toward it
// (PhotonNetwork.RPCSentToRemote), as the host prints it.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Host
{
	public static class Opponent
	{
		public const string Help = "opponent room NAME [BATTLE] | opponent join | opponent ready | opponent order X1 Y1 X2 Y2 N | opponent rematch | opponent accept | opponent leave";

		// Runs one "opponent ..." command at once; the game answers in the next frames.
		public static string Run(string arg)
		{
			string[] words = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			switch (words.Length == 0 ? "" : words[0].ToLowerInvariant())
			{
				case "room":
					if (words.Length < 2)
						return Help;
					// as a free player's CYENetController makes it: the battle (RANDOM for a quick match) and IsDemo
					ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
					props["BattleName"] = words.Length > 2 ? words[2] : "RANDOM";
					props["IsDemo"] = true;
					PhotonNetwork.SimulateRemoteRoom(words[1], props);
					return "opponent made room " + words[1] + " for " + props["BattleName"];
				case "join":
					return PhotonNetwork.SimulateRemotePlayerJoin("Opponent") != null ? "opponent joined room " + PhotonNetwork.room.name : "not in an online room with a free place";
				case "leave":
					if (PhotonNetwork.otherPlayers.Length == 0)
						return "no opponent in the room";
					PhotonNetwork.SimulateRemotePlayerLeave(null);
					return "opponent left";
				case "ready":
					return Ready();
				case "order":
					return words.Length == 6 ? Order(words) : Help;
				case "rematch":
					return Rematch();
				case "accept":
					return Accept();
				default:
					return Help;
			}
		}

		// A master opponent's battle NetController comes over as the battle scene is built (it makes it in
		// CYENetArmyController.Start; PUN delivers it on this side's load, before its first frame).
		public static void BattleLoaded()
		{
			if (PhotonNetwork.inRoom && !PhotonNetwork.isMasterClient && PhotonNetwork.otherPlayers.Length > 0)
				PhotonNetwork.SimulateRemoteInstantiate("NetController", Vector3.zero, Quaternion.identity);
		}

		// The battle's NetController the opponent's OnSetupPhaseOpponentIsReady went to.
		static CYENetViewController setupReadyView;

		// The opponent's next ready RPC, in the order the game's own side sends them: in the main menu's room
		// OnReadyToBattle; in the battle OnOpponentLoaded, then OnSetupPhaseOpponentIsReady, then, once a side is crushed,
		// OnReadyToSummary. A master opponent makes the menu's NetController (PhotonNetwork.Instantiate) with its first
		// one; its battle one comes with the scene.
		static string Ready()
		{
			if (PhotonNetwork.otherPlayers.Length == 0)
				return "no opponent in the room";
			CYENetViewController view = UnityEngine.Object.FindObjectOfType<CYENetViewController>();
			if (!view && !PhotonNetwork.isMasterClient)
				view = PhotonNetwork.SimulateRemoteInstantiate("NetController", Vector3.zero, Quaternion.identity).GetComponent<CYENetViewController>();
			if (!view)
				return "no NetController yet";
			if (UnityEngine.Object.FindObjectOfType<CYEMainMenuUI>())
				return Send(view, "OnReadyToBattle", BattleName(), false) + " in room " + PhotonNetwork.room.name;
			if (!view.GetOpponentAlreadyLoaded())
				return Send(view, "OnOpponentLoaded", PhotonNetwork.time + 5);
			if (setupReadyView != view)
			{
				setupReadyView = view;
				return Send(view, "OnSetupPhaseOpponentIsReady");
			}
			// the battle has ended when this side has told the opponent so (CYEWorldController's OnReadyToSummary)
			CYEWorldController world = CYEWorldController.Get();
			if (!world || !world.IsReadyToSummary)
				return "the battle has not ended";
			return Send(view, "OnReadyToSummary");
		}

		// The opponent's TRY AGAIN in its summary of the battle (reached after its OnReadyToSummary): its OnRequestRematch,
		// as its CYEIngameUI.OnTryAgain sends it.
		static string Rematch()
		{
			CYENetViewController view = UnityEngine.Object.FindObjectOfType<CYENetViewController>();
			CYEWorldController world = UnityEngine.Object.FindObjectOfType<CYEWorldController>();
			if (!view || !world || PhotonNetwork.otherPlayers.Length == 0)
				return "not in an online battle";
			if (!world.OpponentIsReadyToSummary)
				return "the opponent is not in the battle's summary";
			return Send(view, "OnRequestRematch", false, Application.loadedLevelName);
		}

		// The opponent's YES to the player's rematch request: its OnAcceptRematch with the battle the request named.
		static string Accept()
		{
			CYENetViewController view = UnityEngine.Object.FindObjectOfType<CYENetViewController>();
			PhotonRpcRecord request = PhotonNetwork.SentRPCs.FindLast(r => r.MethodName == "OnRequestRematch");
			if (!view || !UnityEngine.Object.FindObjectOfType<CYEWorldController>() || PhotonNetwork.otherPlayers.Length == 0)
				return "not in an online battle";
			if (request == null)
				return "no rematch request from the player";
			return Send(view, "OnAcceptRematch", request.Args);
		}

		// The room's battle; in a RANDOM room a free player picks a battle open to a free account.
		static string BattleName()
		{
			string name = (string)PhotonNetwork.room.customProperties["BattleName"];
			if (name != "RANDOM")
				return name;
			CYEBattleDescription free = CYEGameStateController.Get().CampaignsList.OnlineMultiBattles.FirstOrDefault(b => b && b.AvailableOnFreeAccountStatus);
			return free ? free.name : string.Empty;
		}

		// The opponent's MoveSquad: N people of its squad on tile X1,Y1 go to tile X2,Y2; a squad split off takes the
		// opponent's next free NetID, a squad sent whole keeps its own.
		static string Order(string[] words)
		{
			int[] n = new int[5];
			for (int i = 0; i < 5; i++)
				n[i] = int.Parse(words[i + 1], CultureInfo.InvariantCulture);
			CYEWorldController world = CYEWorldController.Get();
			CYENetViewController view = UnityEngine.Object.FindObjectOfType<CYENetViewController>();
			CYENetArmyController army = UnityEngine.Object.FindObjectOfType<CYENetArmyController>();
			if (!world || !view || !army)
				return "not in an online battle";
			CYETileController from = world.GetTileAtIndex(n[0], n[1]);
			CYETileController to = world.GetTileAtIndex(n[2], n[3]);
			CYESquadController squad = from ? from.AllSquadsList.Find(s => s && s.Player == army.Player) : null;
			if (!squad || !to)
				return "no opponent squad on tile " + n[0] + "," + n[1] + (to ? "" : " or no tile " + n[2] + "," + n[3]);
			int dest = squad.NetID;
			if (n[4] < squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue)
			{
				int band = squad.NetID / 10000000;
				dest = world.AllSquads.Where(s => s && s.NetID / 10000000 == band).Max(s => s.NetID) + 1;
			}
			return Send(view, "MoveSquad", squad.NetID, dest, to.transform.position, (float)n[4]);
		}

		static string Send(CYENetViewController view, string method, params object[] args)
		{
			int id = view.GetComponent<PhotonView>().viewID;
			return PhotonNetwork.SimulateRemoteRPC(id, method, args) ? "opponent sent " + Call(method, args) : "could not send " + method;
		}

		// An RPC the game sends toward the opponent, as the host prints it.
		public static string Describe(PhotonRpcRecord rpc)
		{
			return "sent to the opponent: " + Call(rpc.MethodName, rpc.Args) + " -> " + rpc.Target;
		}

		static string Call(string method, object[] args)
		{
			return method + "(" + string.Join(", ", (args ?? new object[0]).Select(Arg)) + ")";
		}

		static string Arg(object a)
		{
			if (a is Vector3)
			{
				Vector3 v = (Vector3)a;
				return "(" + Arg(v.x) + " " + Arg(v.y) + " " + Arg(v.z) + ")";
			}
			if (a is float || a is double)
				return Convert.ToDouble(a).ToString("0.##", CultureInfo.InvariantCulture);
			return a is string ? "\"" + a + "\"" : Convert.ToString(a, CultureInfo.InvariantCulture);
		}
	}
}
