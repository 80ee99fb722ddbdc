/*
 * Runs two-player matchmaking over Photon and then starts the agreed battle scene. Each public
 * join or create method first calls Disconnect to reset the shared state, then stores a mode and a
 * battle name and connects. The Photon callbacks OnJoinedLobby, OnReceivedRoomListUpdate,
 * OnJoinedRoom and the failure handlers read CurrentMode to decide whether to create a room, join
 * one or wait. Once the main menu is showing and the room holds two players, Update finds a
 * networked controller object, or has the master client spawn one. It then sends a ready RPC
 * carrying the battle name, and once both sides are ready it counts down TwoPlayersTimer before
 * loading the battle.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;


/// <summary>
/// Lives on a persistent object reached through Get. Disconnect resets most of its matchmaking
/// fields at once.
/// </summary>
public class CYENetController : MonoBehaviour {

	/// <summary>
	/// Networked object that is either found in the scene or spawned by the master client. Its
	/// PhotonView carries the ready RPC sent by OnReadyToBattle.
	/// </summary>
	GameObject NetController = null;
	PhotonView NetControllerPhotonView;
	public string SecretWord;
	/// <summary>
	/// Set once the local ready RPC has gone out, so Update sends it only once per match. It is
	/// cleared whenever the room is no longer full or the main menu is gone.
	/// </summary>
	public bool ReadyToBattle = false;
	/// <summary>
	/// Set by SetOpponentReadyForBattle. The countdown in Update runs only while both this and
	/// ReadyToBattle are true.
	/// </summary>
	bool OpponentReadyToBattle = false;

	/// <summary>
	/// Holds the mode chosen by the last public entry point. The Photon callbacks switch on it to
	/// pick between creating a room, joining one and waiting.
	/// </summary>
	enum NETMODE {JOINRANDOMROOM, JOINPRIVATEROOM, CREATEPRIVATEROOM, CREATEPUBLICROOM, JOINORCREATERANDOMPUBLICROOM, JOINORCREATECUSTOMPUBLICROOM, NONE};
	NETMODE CurrentMode = NETMODE.NONE;
	NETMODE LastJoinMode = NETMODE.NONE;
	float TimeSinceLastJoinRandomOrCustomRoom = -1; //Time since last join player in public random room or Custom public room

	/// <summary>
	/// Used directly as the room name, so creating and joining a private room both go by it.
	/// </summary>
	string PrivatePassword = null;
	/// <summary>
	/// Scene name that is loaded when the match starts. An empty string means no battle has been
	/// chosen yet, which both OnReadyToBattle and SetOpponentReadyForBattle test.
	/// </summary>
	string BattleName = null;
	/// <summary>
	/// Battle that a premium non-master player proposes when it joins a room whose battle is
	/// RANDOM.
	/// </summary>
	string RandomBattleName = null;
	/// <summary>
	/// Set when this player created the room and is alone in it. Update then loads the scene once a
	/// second player arrives.
	/// </summary>
	bool WaitForOpponent = false;
	float WaitingTimer = 0;

	/// <summary>
	/// Counts down from TwoPlayersTime in unscaled seconds, and only while both sides are ready.
	/// Disconnect refills it. With a value of 2 at 60 fps, that is about 120 frames before either
	/// side loads.
	/// </summary>
	float TwoPlayersTimer = 2;
	float TwoPlayersTime = 2; //After battle name agreed wait 2 second for set settings at master client

	/// <summary>
	/// Set for a player who enters a room that is already full, and also in the join-random and
	/// join-private modes. Update loads the scene from it.
	/// </summary>
	bool CanLoadScene = false;

	/// <summary>
	/// Arms OnReceivedRoomListUpdate for a single pass. It is cleared there before the list is
	/// read, so later list updates do not start new joins.
	/// </summary>
	bool WaitForRoomList = false;

	private CYENetController() {
		Debug.Log("Create CYENetController");
	}

	/// <summary>
	/// Cached by Get and null until the first call.
	/// </summary>
	private static CYENetController Instance = null;

	/// <summary>
	/// Starts true and returns to true on Disconnect. Only SetOpponentReadyForBattle changes it
	/// otherwise.
	/// </summary>
	bool IsOpponentPremium = true;

	// Use this for initialization
	void Start() {

	}
	/// <summary>
	/// Scene start is split by who made the room. A creator waits with WaitForOpponent, while a
	/// joiner holds CanLoadScene. Both paths wait for TwoPlayersTimer to reach zero, so the battle
	/// name has time to cross over before loading.
	/// </summary>
	void Update() {
		// Acts only in the main menu with a full two-player room. In any other state the ready
		// flags are dropped, so a new opponent gets a fresh handshake.
		if (CYEMainMenuUI.Get() && PhotonNetwork.room != null && PhotonNetwork.room.playerCount == 2) {
			// Both sides are ready: tick the timer down and skip the setup below.
			if (TwoPlayersTimer > 0 && ReadyToBattle && OpponentReadyToBattle) {
				TwoPlayersTimer -= Time.unscaledDeltaTime;
			}
			else if (!ReadyToBattle) {
				// The controller object may already exist, because a PhotonNetwork.Instantiate by
				// the master appears on every client. Looking it up first keeps a second copy from
				// being made.
				if (!NetController) {
					CYENetViewController photonViewController = (CYENetViewController)FindObjectOfType (typeof(CYENetViewController));
					if (photonViewController) {
						NetController = photonViewController.gameObject;
					}

					// A non-master that finds nothing yet tries again on a later frame, since
					// ReadyToBattle stays false.
					if (!NetController && PhotonNetwork.isMasterClient) { //Only masterClient can create NetController
						NetController = PhotonNetwork.Instantiate("NetController", Vector3.zero, Quaternion.identity, 0);
						Debug.Log("1 PhotonNetwork.Instantiate(NetController)");
					}
				}
				if (NetController) {
					NetControllerPhotonView = NetController.GetComponent <PhotonView>();
					// ReadyToBattle goes true only after the RPC call, so a missing PhotonView
					// means the handshake is retried next frame.
					if (NetControllerPhotonView) {
						OnReadyToBattle();
						ReadyToBattle = true;
					}
				}
			}
			// Joiner path. The return skips the WaitForOpponent block for this frame.
			if (CanLoadScene && TwoPlayersTimer <= 0) {
				if (CYELoadingScreenUI.Get ()) {
					CYELoadingScreenUI.Get().FateToScene (BattleName, false);
				} else {
					Application.LoadLevel(BattleName);
				}
				CanLoadScene = false;
				return;
			}
		}
		else {
			ReadyToBattle = false;
			OpponentReadyToBattle = false;
		}
		// Creator path. The four modes that can leave a player alone in a new room all wait here
		// for a second player and an expired timer. JOINRANDOMROOM and JOINPRIVATEROOM are not
		// listed here; they start through CanLoadScene instead.
		if (WaitForOpponent) {
			switch(CurrentMode) {
			case NETMODE.CREATEPUBLICROOM:
				if (PhotonNetwork.room.playerCount == 2 && TwoPlayersTimer <= 0) {
					WaitForOpponent = false;
					TimeSinceLastJoinRandomOrCustomRoom = -1f;
					if (CYELoadingScreenUI.Get ()) {
						CYELoadingScreenUI.Get().FateToScene (BattleName, false);
					} else {
						Application.LoadLevel(BattleName);
					}
				}
				break;

			case NETMODE.CREATEPRIVATEROOM:
				if (PhotonNetwork.room.playerCount == 2 && TwoPlayersTimer <= 0) {
					WaitForOpponent = false;
					TimeSinceLastJoinRandomOrCustomRoom = -1f;
					if (CYELoadingScreenUI.Get ()) {
						CYELoadingScreenUI.Get().FateToScene (BattleName, false);
					} else {
						Application.LoadLevel(BattleName);
					}
				}
				break;

			case NETMODE.JOINORCREATERANDOMPUBLICROOM:
				if (PhotonNetwork.room.playerCount == 2 && TwoPlayersTimer <= 0) {
					WaitForOpponent = false;
					TimeSinceLastJoinRandomOrCustomRoom = -1f;
					if (CYELoadingScreenUI.Get ()) {
						CYELoadingScreenUI.Get().FateToScene (BattleName, false);
					} else {
						Application.LoadLevel(BattleName);
					}
				}
				break;

			case NETMODE.JOINORCREATECUSTOMPUBLICROOM:
				if (PhotonNetwork.room.playerCount == 2 && TwoPlayersTimer <= 0) {
					WaitForOpponent = false;
					TimeSinceLastJoinRandomOrCustomRoom = -1f;
					if (CYELoadingScreenUI.Get ()) {
						CYELoadingScreenUI.Get().FateToScene (BattleName, false);
					} else {
						Application.LoadLevel(BattleName);
					}
				}
				break;
			}
			TimeSinceLastJoinRandomOrCustomRoom = -1f;
		}
	}
	/// <summary>
	/// Sends this player's battle name and premium flag to the other client. First, if this client
	/// is not master, the room battle is RANDOM and it has no battle yet, it picks one. A demo room
	/// or a free account draws at random among OnlineMultiBattles entries marked
	/// AvailableOnFreeAccountStatus; otherwise it uses RandomBattleName. If no battle qualifies,
	/// the name stays empty. For example, a premium joiner with RandomBattleName set sends that
	/// name, and the master adopts it.
	/// </summary>
	public void OnReadyToBattle() {
		if (!PhotonNetwork.isMasterClient && (string)PhotonNetwork.room.customProperties["BattleName"] == "RANDOM" && BattleName == string.Empty) { //Not masterclient select battle for multiplayer battle name
			if ((bool)PhotonNetwork.room.customProperties["IsDemo"]  || CYEGameStateController.Get().IsFreeAccount()) {//Only demo battle name in demo room
				List<CYEBattleDescription> FreeAccountMultiBattles = new List<CYEBattleDescription>();
				List<CYEBattleDescription> MultiBattles = CYEGameStateController.Get().CampaignsList.OnlineMultiBattles;

				foreach (CYEBattleDescription battle in MultiBattles) {
					if (battle.AvailableOnFreeAccountStatus) {
						FreeAccountMultiBattles.Add(battle);
					}
				}
				if (FreeAccountMultiBattles.Count > 0) {
					// Random.Range with int arguments excludes the upper bound, so the index stays
					// between 0 and Count - 1.
					int RandomIndex = UnityEngine.Random.Range(0, FreeAccountMultiBattles.Count);
					BattleName = FreeAccountMultiBattles[RandomIndex].name;
				}
			}
			else { //Premium account select battle name
				BattleName = RandomBattleName;
			}

		}
		NetControllerPhotonView.RPC ("OnReadyToBattle", PhotonTargets.Others, new object[] { BattleName, CYEGameStateController.Get().IsPremiumAccount () });
	}

	public void JoinRandomRoom() {
		// Disconnect must come first because it empties BattleName and RandomBattleName, so any
		// value set before it would be lost.
		Disconnect();
		Debug.Log("JoinRandomRoom");
		CurrentMode = NETMODE.JOINRANDOMROOM;
		LastJoinMode = CurrentMode;
		ConnectToPhoton();
	}
	public void JoinOrCreateRandomPublicRoom(string battleName) {
		Disconnect();
		Debug.Log("JoinOrCreateRandomPublicRoom: " + battleName);
		RandomBattleName = battleName;
		// An empty name marks the battle as still to be chosen, which is what OnReadyToBattle and
		// SetOpponentReadyForBattle expect.
		BattleName = string.Empty;
		CurrentMode = NETMODE.JOINORCREATERANDOMPUBLICROOM;
		LastJoinMode = CurrentMode;
		ConnectToPhoton();
	}

	public void JoinOrCreateCustomPublicRoom(string battleName) {
		Disconnect();
		Debug.Log("JoinOrCreateCustomPublicRoom: " + battleName);
		BattleName = battleName;		
		CurrentMode = NETMODE.JOINORCREATECUSTOMPUBLICROOM;
		LastJoinMode = CurrentMode;
		ConnectToPhoton();
	}

	/// <summary>
	/// The password doubles as the room name that OnJoinedLobby passes to JoinRoom.
	/// </summary>
	public void JoinPrivateRoom(string password) {
		Disconnect();
		PrivatePassword = password;
		CurrentMode = NETMODE.JOINPRIVATEROOM;
		LastJoinMode = CurrentMode;
		ConnectToPhoton();
	}

	public void CreatePrivateRoom(string battleName, string password) {
		Disconnect();
		BattleName = battleName;
		PrivatePassword = password;
		CurrentMode = NETMODE.CREATEPRIVATEROOM;
		ConnectToPhoton();
	}

	public void CreatePublicRoom(string battleName) {
		Disconnect();
		BattleName = battleName;
		CurrentMode = NETMODE.CREATEPUBLICROOM;
		ConnectToPhoton();
	}	

	/// <summary>
	/// Opens a connection only when not connected or in offline mode; the flow then continues in
	/// OnJoinedLobby. The string given to ConnectUsingSettings is the game version, and Photon
	/// matches only players who connected with the same version. Cancelling the message box calls
	/// OnMultiMessageCancel, which disconnects.
	/// </summary>
	void ConnectToPhoton() {
		if (!PhotonNetwork.connected || PhotonNetwork.offlineMode) {
			PhotonNetwork.offlineMode = false;
			PhotonNetwork.ConnectUsingSettings("v1.09"); //MultiPlayer battle versions 
			CYEGenericMessageBox.Show( string.Empty, ScriptLocalization.Get("GUI/multi_connecting", false)
			                                       	                , CYEGenericMessageBox.ButtonsConfigEnum.CUSTOM
			                                       	                , ScriptLocalization.Get("GUI/cancel", false)
			                                       	                , OnMultiMessageCancel, null, null, false, true, true);
		}
	}

	public void OnMultiMessageCancel() {
		Disconnect();
	}

	/// <summary>
	/// Photon callback after connecting and entering the lobby. It turns CurrentMode into a create,
	/// join or wait request.
	/// </summary>
	void OnJoinedLobby() {
		Debug.Log ("OnJoinedLobby with CurrentMode: " + CurrentMode);
		switch (CurrentMode) {
		case NETMODE.CREATEPUBLICROOM:
			RoomOptions roomOptions = new RoomOptions ();
			roomOptions.isVisible = true;
			roomOptions.isOpen = true;
			roomOptions.maxPlayers = 2;
			roomOptions.customRoomProperties = new ExitGames.Client.Photon.Hashtable ();
			roomOptions.customRoomProperties [(object)"BattleName"] = (object)BattleName;
			// Listing BattleName here makes it readable from GetRoomList, which the room-list
			// filters rely on.
			roomOptions.customRoomPropertiesForLobby = new string[1]{
					"BattleName"
			};
			// A null room name lets the server assign one.
			PhotonNetwork.CreateRoom (null, roomOptions, null);
			break;

		case NETMODE.JOINRANDOMROOM:
			// A failed random join lands in OnPhotonRandomJoinFailed, which creates a RANDOM room.
			PhotonNetwork.JoinRandomRoom ();
			break;

		case NETMODE.JOINORCREATERANDOMPUBLICROOM:
			Debug.Log("TimeSinceLastJoinRandomOrCustomRoom " + TimeSinceLastJoinRandomOrCustomRoom);
			// Free accounts must filter rooms by whether the battle is available to them, so they
			// wait for the room list. Other accounts take any random room.
			if (CYEGameStateController.Get().IsFreeAccount()) {
				WaitForRoomList = true;
			}
			else {
				PhotonNetwork.JoinRandomRoom ();
			}
			break;

		case NETMODE.JOINORCREATECUSTOMPUBLICROOM:
			Debug.Log("JOINORCREATECUSTOMPUBLICROOM JoinRandomRoom: " + BattleName);
			WaitForRoomList = true;
			break;

		case NETMODE.CREATEPRIVATEROOM:
			RoomOptions roomOptions2 = new RoomOptions ();
			// An invisible room stays out of the lobby list and can be joined only by its exact
			// name, which here is the password.
			roomOptions2.isVisible = false;
			roomOptions2.isOpen = true;
			roomOptions2.maxPlayers = 2;
			roomOptions2.customRoomProperties = new ExitGames.Client.Photon.Hashtable ();
			roomOptions2.customRoomProperties [(object)"BattleName"] = (object)BattleName;
			PhotonNetwork.CreateRoom (PrivatePassword, roomOptions2, null);
			break;

		case NETMODE.JOINPRIVATEROOM:
			PhotonNetwork.JoinRoom (PrivatePassword);
			break;

		}
	}

	/// <summary>
	/// Handles the first room list after OnJoinedLobby armed the wait. It joins the first open room
	/// with fewer than two players that fits the mode, and creates a new room if none was taken.
	/// </summary>
	void OnReceivedRoomListUpdate() {
		switch(CurrentMode) {
		case NETMODE.JOINORCREATECUSTOMPUBLICROOM:
			if (WaitForRoomList) {
				WaitForRoomList = false;
				RoomInfo[] rooms = PhotonNetwork.GetRoomList ();
				bool JoinedToRoom = false;
				if (rooms != null && rooms.Length > 0) {
					foreach (RoomInfo room in rooms) {
						if (JoinedToRoom)
							break;
						Debug.Log (string.Empty);
						Debug.Log ("Available room: " + room.name);
						Debug.Log ("room.playerCount: " + room.playerCount);
						Debug.Log ("room.open: " + room.open);
						if (room.playerCount < 2 && room.open) {
							if ((string)room.customProperties ["BattleName"] == BattleName) {
								Debug.Log ("Try JoinRoom " + room.name);
								// A true result only means the request was sent. A refusal from
								// the server comes back through OnPhotonJoinRoomFailed.
								if (PhotonNetwork.JoinRoom (room.name)) {
									JoinedToRoom = true;
									break;
								}
							}
							else if ((string)room.customProperties ["BattleName"] == "RANDOM") {
								// A demo RANDOM room is joined only when this player's chosen
								// battle is in OnlineMultiBattles and marked free. The inner break
								// ends that search, and the JoinedToRoom check at the top of the
								// outer loop ends the scan.
								if ((bool)room.customProperties ["IsDemo"]) {
									List<CYEBattleDescription> MultiBattles = CYEGameStateController.Get().CampaignsList.OnlineMultiBattles;
									foreach (CYEBattleDescription battle in MultiBattles) {
										if (battle.name == BattleName) {
											if (battle.AvailableOnFreeAccountStatus) {
												Debug.Log ("Try JoinRoom " + room.name);
												if (PhotonNetwork.JoinRoom (room.name)) {
													JoinedToRoom = true;
												}
											}
											break;
										}
									}
								}
								else {
									Debug.Log ("Try JoinRoom " + room.name);
									if (PhotonNetwork.JoinRoom (room.name)) {
										JoinedToRoom = true;
									}
								}
							}
						}
					}
				}
				if (!JoinedToRoom) {
					RoomOptions roomOptions = new RoomOptions ();
					roomOptions.isVisible = true;
					roomOptions.isOpen = true;
					roomOptions.maxPlayers = 2;
					roomOptions.customRoomProperties = new ExitGames.Client.Photon.Hashtable ();
					roomOptions.customRoomProperties [(object)"BattleName"] = (object)BattleName;
					// IsDemo records whether the creator has a free account, so later searches can
					// tell demo rooms apart.
					roomOptions.customRoomProperties [(object)"IsDemo"] = CYEGameStateController.Get().IsFreeAccount();//Is room for free account players
					roomOptions.customRoomPropertiesForLobby = new string[]{
						"BattleName",
						"IsDemo"
					};
					PhotonNetwork.CreateRoom (null, roomOptions, null);
				}
			}
			break;
		// Reached only for free accounts, because OnJoinedLobby sends every other account straight
		// to JoinRandomRoom.
		case NETMODE.JOINORCREATERANDOMPUBLICROOM:
			if (WaitForRoomList) {
				WaitForRoomList = false;
				RoomInfo[] randomRooms = PhotonNetwork.GetRoomList ();
				bool JoinedToRandomRoom = false;
				if (randomRooms != null && randomRooms.Length > 0) {
					foreach (RoomInfo room in randomRooms) {
					if (JoinedToRandomRoom)
						break;
						Debug.Log (string.Empty);
						Debug.Log ("Available room: " + room.name);
						Debug.Log ("room.playerCount: " + room.playerCount);
						Debug.Log ("room.open: " + room.open);
						if (room.playerCount < 2 && room.open) {
							// RANDOM rooms are joined as they are. A room fixed to one battle goes
							// to the else branch, which joins it only if that battle is marked
							// free.
							if ((string)room.customProperties ["BattleName"] == "RANDOM" || CYEGameStateController.Get ().IsPremiumAccount ()) {
								Debug.Log ("Try JoinRoom " + room.name);
								if (PhotonNetwork.JoinRoom (room.name)) {
									JoinedToRandomRoom = true;
									break;
								}
							}
							else {//This room is not RANDOM. Join only free account battle
								string RoomBattleName = (string)room.customProperties ["BattleName"];
								List<CYEBattleDescription> MultiBattles = CYEGameStateController.Get().CampaignsList.OnlineMultiBattles;
								foreach (CYEBattleDescription battle in MultiBattles) {
									if (battle.name == RoomBattleName) {
										if (battle.AvailableOnFreeAccountStatus) {
											Debug.Log ("Try JoinRoom " + room.name);
											if (PhotonNetwork.JoinRoom (room.name)) {
												JoinedToRandomRoom = true;
											}
										}
										break;
									}
								}
							}
						}
					}
				}
				if (!JoinedToRandomRoom) {
					RoomOptions randomRoomOptions = new RoomOptions ();
					randomRoomOptions.isVisible = true;
					randomRoomOptions.isOpen = true;
					randomRoomOptions.maxPlayers = 2;
					randomRoomOptions.customRoomProperties = new ExitGames.Client.Photon.Hashtable ();
					// The new room is marked RANDOM, so the joiner's OnReadyToBattle picks the
					// battle.
					randomRoomOptions.customRoomProperties [(object)"BattleName"] = (object)"RANDOM";
					randomRoomOptions.customRoomProperties["IsDemo"] = CYEGameStateController.Get().IsFreeAccount();//Is room for free account players
					randomRoomOptions.customRoomPropertiesForLobby = new string[2]{
						"BattleName",
						"IsDemo"
					};
					PhotonNetwork.CreateRoom (null, randomRoomOptions, null);
				}
			}
			break;
		}
	}
	/// <summary>
	/// Reached when JoinRandomRoom finds no room to enter. It creates a RANDOM room tagged with
	/// this player's free-account status. OnJoinedRoom then either waits or, in JOINRANDOMROOM
	/// mode, sets CanLoadScene.
	/// </summary>
	void OnPhotonRandomJoinFailed() { //No free random rooms or no rooms at all
        RoomOptions roomOptions = new RoomOptions();
        roomOptions.isVisible = true;
        roomOptions.isOpen = true;
        roomOptions.maxPlayers = 2;
        roomOptions.customRoomProperties = new ExitGames.Client.Photon.Hashtable();
        roomOptions.customRoomProperties[(object)"BattleName"] = (object)"RANDOM";
		roomOptions.customRoomProperties["IsDemo"] = CYEGameStateController.Get().IsFreeAccount();//Is room for free account players
		roomOptions.customRoomPropertiesForLobby = new string[2]{"BattleName", "IsDemo"};
        PhotonNetwork.CreateRoom(null, roomOptions, null);   
	}
	/// <summary>
	/// In the custom mode it scans the room list again. It accepts any open room with fewer than
	/// two players whose battle matches or is RANDOM, without reading IsDemo, and otherwise creates
	/// its own room. Every other mode shows the cannot-find message.
	/// </summary>
	void OnPhotonJoinRoomFailed() { //You try join to arled close or taken room
		switch (CurrentMode) {
		case NETMODE.JOINORCREATECUSTOMPUBLICROOM:
			RoomInfo[] rooms = PhotonNetwork.GetRoomList ();
			bool JoinedToRoom = false;
			if (rooms != null && rooms.Length > 0) {
				foreach (RoomInfo room in rooms) {
					Debug.Log (string.Empty);
					Debug.Log ("Available room: " + room.name);
					Debug.Log ("room.playerCount: " + room.playerCount);
					Debug.Log ("room.open: " + room.open);
					if (room.playerCount < 2 && room.open && ((string)room.customProperties ["BattleName"] == BattleName || (string)room.customProperties ["BattleName"] == "RANDOM")) {
						Debug.Log ("Try JoinRoom " + room.name);
						if (PhotonNetwork.JoinRoom (room.name)) {
							JoinedToRoom = true;
							break;
						}
					}
				}
			}
			if (!JoinedToRoom) {
				RoomOptions roomOptions = new RoomOptions ();
				roomOptions.isVisible = true;
				roomOptions.isOpen = true;
				roomOptions.maxPlayers = 2;
				roomOptions.customRoomProperties = new ExitGames.Client.Photon.Hashtable ();
				roomOptions.customRoomProperties [(object)"BattleName"] = (object)BattleName;
				roomOptions.customRoomProperties [(object)"IsDemo"] = CYEGameStateController.Get().IsFreeAccount();//Is room for free account players
				roomOptions.customRoomPropertiesForLobby = new string[]{
					"BattleName",
					"IsDemo"
				};
				PhotonNetwork.CreateRoom (null, roomOptions, null);
			}

			break;

		default:
			Debug.LogError("CANT FIND GAME");
			CYEGenericMessageBox.Show(string.Empty, ScriptLocalization.Get("GUI/multi_cantfind", false)
				, CYEGenericMessageBox.ButtonsConfigEnum.CUSTOM
				, ScriptLocalization.Get("GUI/cancel", false)
				, OnMultiMessageCancel, null, null, false, false, true);
			break;

		}
	}

	/// <summary>
	/// Shows the cannot-create message; cancelling it disconnects.
	/// </summary>
	void OnPhotonCreateRoomFailed() {
		Debug.LogError("CANT CREATE GAME");
		CYEGenericMessageBox.Show(string.Empty, ScriptLocalization.Get("GUI/multi_cantcreate", false)
			, CYEGenericMessageBox.ButtonsConfigEnum.CUSTOM
			, ScriptLocalization.Get("GUI/cancel", false)
			, OnMultiMessageCancel, null, null, false, false, true);
	}

	/// <summary>
	/// Both connection-failure callbacks show a message only while the main menu exists.
	/// </summary>
	void OnConnectionFail() {
		if (CYEMainMenuUI.Get ()) {
			CYEGenericMessageBox.Show(string.Empty, ScriptLocalization.Get("GUI/multi_connectionfailed", false)
				, CYEGenericMessageBox.ButtonsConfigEnum.CUSTOM
				, ScriptLocalization.Get("GUI/cancel", false)
				, OnMultiMessageCancel, null, null, false, true, true);
		}
    }
    void OnFailedToConnectToPhoton() {
		if (CYEMainMenuUI.Get ()) {
			CYEGenericMessageBox.Show(string.Empty, ScriptLocalization.Get("GUI/multi_connectionfailed", false)
				, CYEGenericMessageBox.ButtonsConfigEnum.CUSTOM
				, ScriptLocalization.Get("GUI/cancel", false)
				, OnMultiMessageCancel, null, null, false, true, true);
		}
    }
	void OnConnectedToPhoton() {
		Debug.Log("OnConnectedToPhoton");
    }

    void OnDisconnectedFromPhoton() {
		Debug.Log("OnDisconnectedFromPhoton");
	}
	/// <summary>
	/// Runs after both creating and joining a room. In the join-or-create modes, a count of two
	/// means this player joined an existing room, so it closes and hides the room and starts via
	/// CanLoadScene. A count of one means it created the room and waits.
	/// </summary>
	void OnJoinedRoom() {
		Debug.Log ("OnJoinedRoom with CurrentMode: " + CurrentMode);
		switch (CurrentMode) {

		case NETMODE.CREATEPUBLICROOM:
			CYEGenericMessageBox.Show(string.Empty, ScriptLocalization.Get("GUI/multi_waiting", false)
				, CYEGenericMessageBox.ButtonsConfigEnum.CUSTOM
				, ScriptLocalization.Get("GUI/cancel", false)
				, OnMultiMessageCancel, null, null, false, true, true);
			WaitForOpponent = true;
			break;

		case NETMODE.JOINRANDOMROOM:
			if (PhotonNetwork.room.playerCount == 2) {
				// Closing and hiding the full room stops a third player from finding or joining
				// it.
				PhotonNetwork.room.open = false;
				PhotonNetwork.room.visible = false;
				BattleName = (string)PhotonNetwork.room.customProperties ["BattleName"];
			}
			// Set even when this player is alone in the room; Update still waits for two players
			// and an expired timer.
			CanLoadScene = true;
			break;

		case NETMODE.CREATEPRIVATEROOM:
			CYEGenericMessageBox.Show(string.Empty, ScriptLocalization.Get("GUI/multi_waiting", false)
				, CYEGenericMessageBox.ButtonsConfigEnum.CUSTOM
				, ScriptLocalization.Get("GUI/cancel", false)
				, OnMultiMessageCancel, null, null, false, false, true);
			WaitForOpponent = true;
			break;

		case NETMODE.JOINPRIVATEROOM:
			PhotonNetwork.room.open = false;
			PhotonNetwork.room.visible = false;
			BattleName = (string)PhotonNetwork.room.customProperties ["BattleName"];
			CanLoadScene = true;
			break;

		case NETMODE.JOINORCREATERANDOMPUBLICROOM:
		case NETMODE.JOINORCREATECUSTOMPUBLICROOM:
			Debug.Log("PhotonNetwork.room.playerCount " + PhotonNetwork.room.playerCount);
			if (PhotonNetwork.room.playerCount == 2) {
				PhotonNetwork.room.open = false;
				PhotonNetwork.room.visible = false;
				string RoomBattleName = (string)PhotonNetwork.room.customProperties ["BattleName"];
				// A RANDOM room keeps this player's own BattleName, which is empty after
				// JoinOrCreateRandomPublicRoom, so OnReadyToBattle will pick the battle.
				if (RoomBattleName != "RANDOM") {
					BattleName = RoomBattleName;
				}
				CanLoadScene = true;
			}
			else {
				CYEGenericMessageBox.Show(string.Empty, ScriptLocalization.Get("GUI/multi_waiting", false)
					, CYEGenericMessageBox.ButtonsConfigEnum.CUSTOM
					, ScriptLocalization.Get("GUI/cancel", false)
					, OnMultiMessageCancel, null, null, false, true, true);
				WaitForOpponent = true;
			}
			break;
		}
		TimeSinceLastJoinRandomOrCustomRoom = -1f;
	}

	//Try close current room
    public void Disconnect()
	{
		// Resets the matchmaking fields so the next entry point starts from defaults.
		// TwoPlayersTimer is refilled to TwoPlayersTime, and IsOpponentPremium goes back to true.
		if (PhotonNetwork.connected) {
			PhotonNetwork.Disconnect ();
		}
		CurrentMode = NETMODE.NONE;
		WaitForOpponent = false;
		TimeSinceLastJoinRandomOrCustomRoom = -1f;
		TwoPlayersTimer = TwoPlayersTime;
		CanLoadScene = false;
		ReadyToBattle = false;
		BattleName = RandomBattleName = string.Empty;
		WaitingTimer = 0;
		OpponentReadyToBattle = false;
		WaitForRoomList = false;
		IsOpponentPremium = true;
	}

	//GET Singleton instance 
	public static CYENetController Get() {
		// Finds the persistent CYEMAINNET object by name, or instantiates the prefab of that name
		// from Resources. It renames the new object so later Find calls match, and keeps it across
		// scene loads. The component on it is then cached in Instance.
		if (Instance == null) {
			GameObject controllerGameObj = GameObject.Find ("CYEMAINNET");
			if (!controllerGameObj) {
				controllerGameObj = Instantiate (Resources.Load("CYEMAINNET"), Vector3.zero, Quaternion.identity) as GameObject;
				controllerGameObj.name = "CYEMAINNET";
				DontDestroyOnLoad (controllerGameObj);
			}
			if (controllerGameObj) {
				Instance = controllerGameObj.GetComponent<CYENetController>();
			}
			
			DontDestroyOnLoad(Instance);
		}
		return Instance;
	}

	/// <summary>
	/// Marks the opponent ready and stores its premium flag. Only the master client takes the
	/// opponent's battle name, and only while its own is empty. This way, in a RANDOM room the
	/// joiner's choice from OnReadyToBattle becomes the battle for both players.
	/// </summary>
	public void SetOpponentReadyForBattle(string battleName, bool isOponnentPremium) {
		OpponentReadyToBattle = true;
		IsOpponentPremium = isOponnentPremium;
		if (BattleName == string.Empty && PhotonNetwork.isMasterClient) { //Only masterclient select battle battle for multiplayer battle if not free account (demo)
			BattleName = battleName;
		}
	}
	/// <summary>
	/// Returns the flag stored by the last SetOpponentReadyForBattle, or true after Disconnect.
	/// </summary>
	public bool GetIsIsOpponentPremium() {
		return IsOpponentPremium;
	}

}
