// Stand-in for Photon PUN's PhotonNetwork (the game's online service is not rebuilt; nothing goes on
// the network). Real in this process:
// - offlineMode = true gives a local room in which the local player is the master client.
// - The online calls keep a "server" of rooms in memory: ConnectUsingSettings, JoinRandomRoom,
//   CreateRoom, JoinRoom, LeaveRoom, GetRoomList, Disconnect, room, isMasterClient, player,
//   playerList, otherPlayers, Instantiate (prefab from Resources, view IDs given out), LoadLevel, time.
// - The answers come as PUN's messages, sent with SendMessage to every GameObject with a
//   MonoBehaviour, on a later frame (from a hidden DontDestroyOnLoad object "PhotonMono"):
//   OnConnectedToPhoton, OnConnectedToMaster, OnJoinedLobby, OnReceivedRoomListUpdate, OnCreatedRoom,
//   OnJoinedRoom, OnPhotonRandomJoinFailed, OnPhotonCreateRoomFailed, OnPhotonJoinRoomFailed,
//   OnPhotonPlayerConnected, OnPhotonPlayerDisconnected, OnMasterClientSwitched, OnLeftRoom,
//   OnDisconnectedFromPhoton, OnFailedToConnectToPhoton.
// - PhotonView.RPC runs the [PunRPC] method here for targets that include this side (All*, MasterClient
//   when master); what is meant for the other side (Others*, All*, MasterClient when not master) is
//   recorded in SentRPCs and raised through RPCSentToRemote, when online in a room.
//
// Test API (a test's own calls play the other player):
//   static Room SimulateRemoteRoom(string roomName, ExitGames.Client.Photon.Hashtable customProperties)
//       a room made by a remote player (its master), open and visible, found by JoinRoom / JoinRandomRoom /
//       GetRoomList; sends OnReceivedRoomListUpdate when in the lobby.
//   static PhotonPlayer SimulateRemotePlayerJoin(string playerName)
//       a remote player joins the local player's room; sends OnPhotonPlayerConnected(player).
//   static void SimulateRemotePlayerLeave(PhotonPlayer player)
//       that player leaves (null: the first remote one); its networked objects are destroyed; sends
//       OnMasterClientSwitched if it was the master, then OnPhotonPlayerDisconnected(player).
//   static bool SimulateRemoteRPC(int viewID, string methodName, params object[] args)
//       an RPC from the first remote player, run at once on this side's view with that viewID.
//   static GameObject SimulateRemoteInstantiate(string prefabName, Vector3 position, Quaternion rotation)
//       PhotonNetwork.Instantiate as done by the first remote player (owner = that player).
//   static bool SimulateServerUnreachable   ConnectUsingSettings then answers OnFailedToConnectToPhoton.
//   static double SimulateServerTimeOffset  added to PhotonNetwork.time.
//   static readonly List<PhotonRpcRecord> SentRPCs;  static event Action<PhotonRpcRecord> RPCSentToRemote
//   static void DeliverPendingMessages()    sends the queued messages now.
//   static void SimulateReset()             back to the start state: disconnected, no rooms, nothing queued.
using System;
using System.Collections.Generic;
using UnityEngine;

// An RPC that was sent toward the other side.
public class PhotonRpcRecord
{
	public int ViewID;
	public string MethodName;
	public PhotonTargets Target;
	public object[] Args;

	public override string ToString()
	{
		return MethodName + " -> " + Target + " (view " + ViewID + ", " + (Args == null ? 0 : Args.Length) + " args)";
	}
}

public static class PhotonNetwork
{
	public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;

	public static bool SimulateServerUnreachable;
	public static double SimulateServerTimeOffset;
	public static readonly List<PhotonRpcRecord> SentRPCs = new List<PhotonRpcRecord>();
	public static event Action<PhotonRpcRecord> RPCSentToRemote;

	static bool offline;
	static bool connecting;
	static bool connectedOnline;
	static bool inLobby;
	static Room currentRoom;
	static int epoch;
	static PhotonPlayer localPlayer = new PhotonPlayer(true, -1, string.Empty);
	static readonly List<Room> serverRooms = new List<Room>();
	static readonly Dictionary<int, int> lastViewIdOfActor = new Dictionary<int, int>();
	static readonly List<KeyValuePair<GameObject, int>> networkObjects = new List<KeyValuePair<GameObject, int>>();

	public static bool offlineMode
	{
		get { return offline; }
		set
		{
			if (value == offline)
			{
				return;
			}
			if (value)
			{
				if (connectedOnline || connecting)
				{
					LeaveServer();
				}
				offline = true;
				NewRoom(new Room("offline room", null));
				Queue(delegate { SendToAll("OnConnectedToMaster"); });
			}
			else
			{
				offline = false;
				currentRoom = null;
				localPlayer.ID = -1;
			}
		}
	}

	public static bool connected
	{
		get { return offline || connectedOnline; }
	}

	public static bool insideLobby
	{
		get { return !offline && inLobby; }
	}

	public static bool inRoom
	{
		get { return currentRoom != null; }
	}

	public static Room room
	{
		get { return currentRoom; }
	}

	public static PhotonPlayer player
	{
		get { return localPlayer; }
	}

	public static bool isMasterClient
	{
		get { return offline || (currentRoom != null && currentRoom.masterClientId == localPlayer.ID); }
	}

	public static PhotonPlayer[] playerList
	{
		get { return currentRoom == null ? new PhotonPlayer[] { localPlayer } : currentRoom.players.ToArray(); }
	}

	public static PhotonPlayer[] otherPlayers
	{
		get { return currentRoom == null ? new PhotonPlayer[0] : currentRoom.players.FindAll(p => p != localPlayer).ToArray(); }
	}

	// Server time in seconds (shared by both sides).
	public static double time
	{
		get { return Time.realtimeSinceStartup + SimulateServerTimeOffset; }
	}

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (offline)
		{
			offlineMode = false;
		}
		if (connectedOnline || connecting)
		{
			Debug.LogWarning("ConnectUsingSettings() while already connected or connecting.");
			return false;
		}
		connecting = true;
		int started = epoch;
		Queue(delegate
		{
			if (started != epoch)
			{
				return;
			}
			connecting = false;
			if (SimulateServerUnreachable)
			{
				SendToAll("OnFailedToConnectToPhoton");
				return;
			}
			connectedOnline = true;
			SendToAll("OnConnectedToPhoton");
			Queue(delegate
			{
				if (started == epoch)
				{
					EnterLobby();
				}
			});
		});
		return true;
	}

	public static bool JoinRandomRoom()
	{
		if (offline)
		{
			return JoinOfflineRoom(false);
		}
		if (!CanJoin("JoinRandomRoom"))
		{
			return false;
		}
		int started = epoch;
		Queue(delegate
		{
			if (started != epoch || currentRoom != null)
			{
				return;
			}
			Room found = serverRooms.Find(r => r.open && r.visible && !r.IsFull);
			if (found == null)
			{
				SendToAll("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" });
				return;
			}
			EnterRoom(found, false);
		});
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (offline)
		{
			return JoinOfflineRoom(false);
		}
		if (string.IsNullOrEmpty(roomName))
		{
			Debug.LogError("JoinRoom failed: the room name is empty.");
			return false;
		}
		if (!CanJoin("JoinRoom"))
		{
			return false;
		}
		int started = epoch;
		Queue(delegate
		{
			if (started != epoch || currentRoom != null)
			{
				return;
			}
			Room found = serverRooms.Find(r => r.name == roomName);
			if (found == null)
			{
				SendToAll("OnPhotonJoinRoomFailed", new object[] { (short)32758, "Game does not exist" });
			}
			else if (!found.open)
			{
				SendToAll("OnPhotonJoinRoomFailed", new object[] { (short)32764, "Game closed" });
			}
			else if (found.IsFull)
			{
				SendToAll("OnPhotonJoinRoomFailed", new object[] { (short)32765, "Game full" });
			}
			else
			{
				EnterRoom(found, false);
			}
		});
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (offline)
		{
			return JoinOfflineRoom(true);
		}
		if (!CanJoin("CreateRoom"))
		{
			return false;
		}
		if (string.IsNullOrEmpty(roomName))
		{
			roomName = Guid.NewGuid().ToString();
		}
		int started = epoch;
		Queue(delegate
		{
			if (started != epoch || currentRoom != null)
			{
				return;
			}
			if (serverRooms.Exists(r => r.name == roomName))
			{
				SendToAll("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
				return;
			}
			Room created = new Room(roomName, roomOptions);
			serverRooms.Add(created);
			EnterRoom(created, true);
		});
		return true;
	}

	public static bool LeaveRoom()
	{
		if (currentRoom == null)
		{
			Debug.LogWarning("LeaveRoom() while not in a room.");
			return false;
		}
		if (offline)
		{
			currentRoom = null;
			DestroyNetworkObjects(-1);
			Queue(delegate { SendToAll("OnLeftRoom"); });
			return true;
		}
		ExitRoom();
		int started = epoch;
		Queue(delegate
		{
			SendToAll("OnLeftRoom");
			Queue(delegate
			{
				if (started == epoch && connectedOnline && currentRoom == null)
				{
					EnterLobby();
				}
			});
		});
		return true;
	}

	public static void Disconnect()
	{
		if (offline)
		{
			offline = false;
			currentRoom = null;
			localPlayer.ID = -1;
			DestroyNetworkObjects(-1);
			Queue(delegate { SendToAll("OnDisconnectedFromPhoton"); });
			return;
		}
		if (!connectedOnline && !connecting)
		{
			return;
		}
		LeaveServer();
		Queue(delegate { SendToAll("OnDisconnectedFromPhoton"); });
	}

	public static RoomInfo[] GetRoomList()
	{
		if (!insideLobby)
		{
			return new RoomInfo[0];
		}
		return serverRooms.FindAll(r => r.visible).ToArray();
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
	{
		if (currentRoom == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
			return null;
		}
		return InstantiateFor(localPlayer, prefabName, position, rotation);
	}

	public static void LoadLevel(string levelName)
	{
		Application.LoadLevel(levelName);
	}

	public static void LoadLevel(int levelNumber)
	{
		Application.LoadLevel(levelNumber);
	}

	// ---- test API (see the top comment) ----

	public static Room SimulateRemoteRoom(string roomName, ExitGames.Client.Photon.Hashtable customProperties)
	{
		if (string.IsNullOrEmpty(roomName))
		{
			roomName = Guid.NewGuid().ToString();
		}
		RoomOptions options = new RoomOptions();
		options.maxPlayers = 2;
		options.customRoomProperties = customProperties;
		Room created = new Room(roomName, options);
		created.AddPlayer(new PhotonPlayer(false, 0, "Remote"));
		serverRooms.Add(created);
		if (insideLobby)
		{
			Queue(delegate { SendToAll("OnReceivedRoomListUpdate"); });
		}
		return created;
	}

	public static PhotonPlayer SimulateRemotePlayerJoin(string playerName)
	{
		if (currentRoom == null || offline)
		{
			Debug.LogError("SimulateRemotePlayerJoin: the local player is not in an online room.");
			return null;
		}
		if (currentRoom.IsFull)
		{
			Debug.LogError("SimulateRemotePlayerJoin: the room is full.");
			return null;
		}
		PhotonPlayer joined = currentRoom.AddPlayer(new PhotonPlayer(false, 0, playerName));
		Queue(delegate { SendToAll("OnPhotonPlayerConnected", joined); });
		return joined;
	}

	public static void SimulateRemotePlayerLeave(PhotonPlayer leaving)
	{
		if (currentRoom == null)
		{
			return;
		}
		if (leaving == null)
		{
			leaving = currentRoom.players.Find(p => p != localPlayer);
		}
		if (leaving == null || leaving == localPlayer || !currentRoom.players.Remove(leaving))
		{
			return;
		}
		DestroyNetworkObjects(leaving.ID);
		bool masterSwitched = PickNewMaster(currentRoom, leaving.ID);
		Queue(delegate
		{
			if (masterSwitched)
			{
				SendToAll("OnMasterClientSwitched", FindPlayer(currentRoom == null ? 0 : currentRoom.masterClientId));
			}
			SendToAll("OnPhotonPlayerDisconnected", leaving);
		});
	}

	public static bool SimulateRemoteRPC(int viewID, string methodName, params object[] args)
	{
		PhotonPlayer sender = FirstRemotePlayer();
		PhotonView view = FindView(viewID);
		if (sender == null || view == null)
		{
			Debug.LogError("SimulateRemoteRPC: " + (sender == null ? "no remote player in the room." : "no PhotonView with ID " + viewID + "."));
			return false;
		}
		return view.ExecuteRPC(methodName, args, sender);
	}

	public static GameObject SimulateRemoteInstantiate(string prefabName, Vector3 position, Quaternion rotation)
	{
		PhotonPlayer remote = FirstRemotePlayer();
		if (remote == null)
		{
			Debug.LogError("SimulateRemoteInstantiate: no remote player in the room.");
			return null;
		}
		return InstantiateFor(remote, prefabName, position, rotation);
	}

	public static void DeliverPendingMessages()
	{
		Deliver(int.MaxValue);
	}

	public static void SimulateReset()
	{
		epoch++;
		offline = false;
		connecting = false;
		connectedOnline = false;
		inLobby = false;
		currentRoom = null;
		localPlayer = new PhotonPlayer(true, -1, string.Empty);
		serverRooms.Clear();
		lastViewIdOfActor.Clear();
		networkObjects.Clear();
		pending.Clear();
		SentRPCs.Clear();
		SimulateServerUnreachable = false;
		SimulateServerTimeOffset = 0;
	}

	// ---- used by PhotonView / PhotonPlayer ----

	internal static PhotonPlayer FindPlayer(int actorId)
	{
		if (currentRoom == null)
		{
			return actorId == localPlayer.ID ? localPlayer : null;
		}
		if (actorId == 0)
		{
			actorId = currentRoom.masterClientId;
		}
		return currentRoom.players.Find(p => p.ID == actorId);
	}

	internal static void SendRPC(PhotonView view, string methodName, PhotonTargets target, object[] args)
	{
		if (currentRoom == null)
		{
			Debug.LogError("Could not execute RPC " + methodName + ": the client is not in a room.");
			return;
		}
		if (args == null)
		{
			args = new object[0];
		}
		bool here;
		switch (target)
		{
			case PhotonTargets.Others:
			case PhotonTargets.OthersBuffered:
				here = false;
				break;
			case PhotonTargets.MasterClient:
				here = isMasterClient;
				break;
			default:
				here = true;
				break;
		}
		bool there = !offline && (target != PhotonTargets.MasterClient || !here);
		if (there)
		{
			PhotonRpcRecord record = new PhotonRpcRecord();
			record.ViewID = view.viewID;
			record.MethodName = methodName;
			record.Target = target;
			record.Args = args;
			SentRPCs.Add(record);
			if (RPCSentToRemote != null)
			{
				RPCSentToRemote(record);
			}
		}
		if (here)
		{
			view.ExecuteRPC(methodName, args, localPlayer);
		}
	}

	// ---- internals ----

	static bool CanJoin(string call)
	{
		if (!connectedOnline)
		{
			Debug.LogError(call + " failed: the client is not connected.");
			return false;
		}
		if (currentRoom != null)
		{
			Debug.LogError(call + " failed: the client is already in a room.");
			return false;
		}
		return true;
	}

	static bool JoinOfflineRoom(bool created)
	{
		NewRoom(new Room("offline room", null));
		Queue(delegate
		{
			if (created)
			{
				SendToAll("OnCreatedRoom");
			}
			SendToAll("OnJoinedRoom");
		});
		return true;
	}

	static void EnterLobby()
	{
		inLobby = true;
		SendToAll("OnJoinedLobby");
		int started = epoch;
		Queue(delegate
		{
			if (started == epoch && insideLobby)
			{
				SendToAll("OnReceivedRoomListUpdate");
			}
		});
	}

	static void EnterRoom(Room target, bool created)
	{
		inLobby = false;
		NewRoom(target);
		if (created)
		{
			SendToAll("OnCreatedRoom");
		}
		SendToAll("OnJoinedRoom");
	}

	// The local player enters the room; view IDs are counted per room.
	static void NewRoom(Room target)
	{
		target.AddPlayer(localPlayer);
		currentRoom = target;
		lastViewIdOfActor.Clear();
	}

	// The local player leaves its room on the server (the room goes when empty).
	static void ExitRoom()
	{
		Room left = currentRoom;
		if (left == null)
		{
			return;
		}
		currentRoom = null;
		left.players.Remove(localPlayer);
		DestroyNetworkObjects(-1);
		if (left.players.Count == 0)
		{
			serverRooms.Remove(left);
		}
		else
		{
			PickNewMaster(left, localPlayer.ID);
		}
		localPlayer.ID = -1;
	}

	static void LeaveServer()
	{
		ExitRoom();
		epoch++;
		connecting = false;
		connectedOnline = false;
		inLobby = false;
	}

	static bool PickNewMaster(Room target, int leftId)
	{
		if (target.masterClientId != leftId || target.players.Count == 0)
		{
			return false;
		}
		int lowest = int.MaxValue;
		foreach (PhotonPlayer p in target.players)
		{
			lowest = Math.Min(lowest, p.ID);
		}
		target.masterClientId = lowest;
		return true;
	}

	static PhotonPlayer FirstRemotePlayer()
	{
		if (currentRoom == null || offline)
		{
			return null;
		}
		return currentRoom.players.Find(p => p != localPlayer);
	}

	static PhotonView FindView(int viewID)
	{
		foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>())
		{
			if (view != null && view.viewID == viewID)
			{
				return view;
			}
		}
		return null;
	}

	static GameObject InstantiateFor(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation)
	{
		GameObject prefab = Resources.Load(prefabName) as GameObject;
		if (prefab == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
			return null;
		}
		GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation) as GameObject;
		foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true))
		{
			int last;
			lastViewIdOfActor.TryGetValue(owner.ID, out last);
			lastViewIdOfActor[owner.ID] = ++last;
			view.viewID = owner.ID * 1000 + last;
			view.ownerId = owner.ID;
		}
		networkObjects.Add(new KeyValuePair<GameObject, int>(go, owner.ID));
		return go;
	}

	// Destroys the objects made by Instantiate for that actor (-1: all of them, as when the local player leaves).
	static void DestroyNetworkObjects(int actorId)
	{
		for (int i = networkObjects.Count - 1; i >= 0; i--)
		{
			if (actorId != -1 && networkObjects[i].Value != actorId)
			{
				continue;
			}
			GameObject go = networkObjects[i].Key;
			networkObjects.RemoveAt(i);
			if (go != null)
			{
				UnityEngine.Object.Destroy(go);
			}
		}
	}

	// ---- messages, sent on a later frame ----

	static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();
	static PhotonMono pump;
	internal static int pumpFrame;

	static void Queue(Action action)
	{
		pending.Add(new KeyValuePair<int, Action>(pumpFrame, action));
		if (pump == null)
		{
			GameObject go = new GameObject("PhotonMono");
			UnityEngine.Object.DontDestroyOnLoad(go);
			pump = go.AddComponent<PhotonMono>();
		}
	}

	// Runs the queued actions stamped before the given frame; what they queue waits for a later call.
	internal static void Deliver(int beforeFrame)
	{
		List<Action> due = new List<Action>();
		for (int i = 0; i < pending.Count; i++)
		{
			if (pending[i].Key < beforeFrame)
			{
				due.Add(pending[i].Value);
				pending.RemoveAt(i);
				i--;
			}
		}
		foreach (Action action in due)
		{
			action();
		}
	}

	static void SendToAll(string message)
	{
		SendToAll(message, null, false);
	}

	static void SendToAll(string message, object argument)
	{
		SendToAll(message, argument, true);
	}

	static void SendToAll(string message, object argument, bool withArgument)
	{
		if (logLevel == PhotonLogLevel.Full)
		{
			Debug.Log("PUN message: " + message);
		}
		HashSet<GameObject> done = new HashSet<GameObject>();
		foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
		{
			if (behaviour == null || behaviour.gameObject == null || !done.Add(behaviour.gameObject))
			{
				continue;
			}
			if (withArgument)
			{
				behaviour.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				behaviour.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}

// Hidden object that sends PhotonNetwork's queued messages on the next frame.
public class PhotonMono : MonoBehaviour
{
	void Update()
	{
		PhotonNetwork.Deliver(PhotonNetwork.pumpFrame);
	}

	void LateUpdate()
	{
		PhotonNetwork.pumpFrame++;
	}
}
