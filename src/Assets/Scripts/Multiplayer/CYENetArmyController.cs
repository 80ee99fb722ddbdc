/*
 * Stands in for the remote opponent's army in a two-player Photon match and forwards local game
 * events to the other client as RPCs through the PhotonView on the shared "NetController" object.
 * Start numbers squads, hooks tile ownership changes, finds or creates that controller (only the
 * master instantiates it), assigns players so the master's human is PLAYER1, and shows a waiting
 * box. Update then runs a WAITINGFOROPPONENT, COUNTDOWN, PLAY state machine that holds time scale
 * at zero until an agreed Photon start time passes. Most public methods send one RPC, naming
 * squads and items by NetID and tiles by grid index, so they need NetControllerPhotonView set
 * first.
 */
using UnityEngine;

public class CYENetArmyController : CYEArmyController
{
	/// <summary>
	/// While true, Get may search the scene for an instance; Awake, OnDestroy, OnApplicationQuit
	/// and ResetInstance all set it back to true.
	/// </summary>
	public static bool CanFindInstance = true;

	public static CYENetArmyController Get ()
	{
		// In offline mode there is no network opponent, so callers get null and treat the match as
		// local.
		if (PhotonNetwork.offlineMode == true) {
			return null;
		}

		// A found but inactive or disabled instance switches Photon to offline mode and clears the
		// cache, so later calls take the early null return instead of searching again.
		if (CanFindInstance == true) {
			if (m_Instance == null) {
				m_Instance = (CYENetArmyController)GameObject.FindObjectOfType (typeof(CYENetArmyController));
			}

			if (m_Instance) {
				if (m_Instance.isActiveAndEnabled == false) {
					PhotonNetwork.offlineMode = true;
					m_Instance = null;
				}
			}
		}

		return m_Instance;
	}
		
	public static void ResetInstance ()
	{
		m_Instance = null;
		CanFindInstance = true;
	}

	/// <summary>
	/// Cached instance, filled by Awake or by the lazy lookup in Get.
	/// </summary>
	private static CYENetArmyController m_Instance;

	private GameObject NetController;
	private PhotonView NetControllerPhotonView;

	private CYENetViewController NetViewController;
	[HideInInspector]
	public bool CanDisconnect = true;

	/// <summary>
	/// Shared counters for all players; GetNextSquadNetId and GetNextItemNetId add a per-player
	/// offset so each player's IDs fall in their own range.
	/// </summary>
	private int SquadNetIdPool;
	private int ItemNetIdPool;

	/// <summary>
	/// Retry state for the setup-ready RPC: set while the send is pending, cleared by a successful
	/// send in OnSetupPhaseOpponentIsReady, and polled by Update.
	/// </summary>
	private bool WasOnSetupPhaseOpponentIsReady;
	private bool WasOnSetupPhaseOpponentIsReadySuccess;
	private float WasOnSetupPhaseOpponentIsReadyTryTimer = 0f;

	/// <summary>
	/// Makes sure the OnOpponentLoaded RPC goes out only once.
	/// </summary>
	private bool NotifyOpponent = false;
	[HideInInspector]
	public CYEGenericMessageBox MultiWaitingBox;
	private bool WasSetAlphaForMultiWaitingBox = false;

	enum STATE
	{
		WAITINGFOROPPONENT,
		COUNTDOWN,
		PLAY
	}

	private STATE CurrentState = STATE.WAITINGFOROPPONENT;
	/// <summary>
	/// Agreed start moment, on the PhotonNetwork.time clock, at which COUNTDOWN turns into PLAY.
	/// </summary>
	private double TimeOfGameStart = 0.0;

	void OnDestroy ()
	{
		CanFindInstance = true;

		// A rematch sets CanDisconnect to false so the same room stays connected across the scene
		// reload.
		if (CanDisconnect == true) {
			PhotonNetwork.Disconnect ();
		}
	}

	void OnApplicationQuit ()
	{
		CanFindInstance = true;
	}

	void Awake ()
	{
		m_Instance = this;
		CanFindInstance = true;
	}

	void Start ()
	{
		Debug.Log ("Start NetArmyController");


		base.Start ();

		//prepare squads and tiles
		if (CYEWorldController.Get ()) {
			if (CYEIngameUI.Get ()) {
				CYEIngameUI.Get ().FasterButton.SetActive (false);
			}
			// The game stays frozen here; only the COUNTDOWN branch of Update restores the
			// configured game speed.
			Time.timeScale = 0f;

			//set id and prepare squads
			for (int i = 0; i < CYEWorldController.Get().SizeX; i++) {
				for (int j = 0; j < CYEWorldController.Get().SizeY; j++) {
					CYETileController tile = CYEWorldController.Get ().GetTileAtIndex (i, j);
					if (tile) {
						if (tile.AllSquadsList.Count > 0) {
							// Indexed by (int)squad.Player, so each player keeps at most one squad
							// per tile (the last one in the list wins), and only those squads get
							// a NetID.
							CYESquadController[] tempPlayerSquads = new CYESquadController[4];
							foreach (CYESquadController squad in tile.AllSquadsList) {
								tempPlayerSquads [(int)squad.Player] = squad;
							}
							foreach (CYESquadController squad in tempPlayerSquads) {
								if (squad != null) {
									// IDs come from the shared counter in x-then-y tile order, so
									// two clients loading the same map and squads reach matching
									// IDs.
									squad.NetID = GetNextSquadNetId (squad.Player);
								}
							}
						}
					}
					if (tile) {
						// Ownership changes on every tile are reported through
						// HandleTilePlayerChange.
						tile.PlayerChangeEvent += HandleTilePlayerChange;
					}
				}
			}
		}

		// The master reuses a CYENetViewController already in the scene before creating one with
		// PhotonNetwork.Instantiate; other clients only look one up, and if that gives null,
		// Update returns early with time frozen.
		if (PhotonNetwork.isMasterClient) {
			if (!NetController) {
				CYENetViewController existingNetViewController = (CYENetViewController)GameObject.FindObjectOfType (typeof(CYENetViewController));
				if (existingNetViewController) {
					NetController = existingNetViewController.gameObject;
				}
			}
			if (!NetController) {
				NetController = PhotonNetwork.Instantiate ("NetController", Vector3.zero, Quaternion.identity, 0);
				Debug.Log ("2 PhotonNetwork.Instantiate(NetController)");
			}
			NetControllerPhotonView = NetController.GetComponent<PhotonView> ();

			SetNetViewController (NetController.GetComponent<CYENetViewController> ());
		} else {
			SetNetViewController (CYENetViewController.Get ());
		}

		//setup players
		CYEHumanArmyController human = (CYEHumanArmyController)FindObjectOfType (typeof(CYEHumanArmyController));
		// This controller always takes the player opposite the local human, so on each client it
		// represents the remote side.
		if (PhotonNetwork.isMasterClient) {
			human.ChangePlayer (CYE_PLAYER.PLAYER1);
			ChangePlayer (CYE_PLAYER.PLAYER2);
		} else {
			human.ChangePlayer (CYE_PLAYER.PLAYER2);
			ChangePlayer (CYE_PLAYER.PLAYER1);

			// The non-master's own human is PLAYER2, so that player is made the leading one here.
			CYEWorldController.Get ().SetLeadingPlayer (CYE_PLAYER.PLAYER2);
		}


		// Cancelling the box calls OnCancelWaitingForOpponent; the COUNTDOWN state later reuses
		// this box's text for the countdown digits.
		MultiWaitingBox = CYEGenericMessageBox.Show (string.Empty, I2.Loc.ScriptLocalization.Get ("GUI/multi_waiting"), CYEGenericMessageBox.ButtonsConfigEnum.CUSTOM, I2.Loc.ScriptLocalization.Get ("GUI/cancel"), OnCancelWaitingForOpponent);

	}

	void OnPhotonPlayerDisconnected ()
	{
		// After the game has finished, a leaving opponent is ignored; otherwise the game freezes,
		// the room is closed and hidden so nobody else can join, and the message box leads back to
		// the main menu.
		if (CYEWorldController.Get ().FinishedGame == false) {

			Time.timeScale = 0f;
			if (PhotonNetwork.room != null) {
				PhotonNetwork.room.open = false;
				PhotonNetwork.room.visible = false;
			}

			CYEGenericMessageBox.Show (string.Empty, I2.Loc.ScriptLocalization.Get ("GUI/multi_opponentdisconnected"), CYEGenericMessageBox.ButtonsConfigEnum.CUSTOM, I2.Loc.ScriptLocalization.Get ("GUI/ok"), OnMultiPanelCloseAfterPlayerDisconnected, null, null, true, false, true);
		}
	}

	public void OnCancelWaitingForOpponent ()
	{
		if (CYEIngameUI.Get ()) {
			// With both players in the room, the exit question box is shown before OnContinue
			// runs.
			if ((PhotonNetwork.room != null) && (PhotonNetwork.room.playerCount >= 2)) {
				CYEIngameUI.Get ().ShowOnContinueQuestionBoxWithText ("GUI/menu_exit_question");
			}
			CYEIngameUI.Get ().OnContinue ("campaign_map");
		} else {
			CYELoadingScreenUI.Get ().FateToScene (CYEMainConfig.Get ().MainMenuSceneName);
		}
	}

	public void OnMultiPanelCloseAfterPlayerDisconnected ()
	{
		CYELoadingScreenUI.Get ().FateToScene (CYEMainConfig.Get ().MainMenuSceneName);
	}

	void OnDisconnectedFromPhoton ()
	{
		Time.timeScale = 0f;

		CYEGenericMessageBox.Show (string.Empty, I2.Loc.ScriptLocalization.Get ("GUI/multi_disconnected"), CYEGenericMessageBox.ButtonsConfigEnum.CUSTOM, I2.Loc.ScriptLocalization.Get ("GUI/ok"), OnMultiPanelCloseAfterPlayerDisconnected, null, null, true, false, true);
	}

	void Update ()
	{
		base.Update ();

		if (WasOnSetupPhaseOpponentIsReady == true) {
			if (WasOnSetupPhaseOpponentIsReadySuccess == false) {
				// Waits for a full room and a started setup phase, then retries every 1.5 seconds;
				// unscaled time is used because timeScale is usually zero here.
				if ((PhotonNetwork.room != null) && (PhotonNetwork.room.playerCount >= 2)) {
					if (CYEMainSetupPhaseController.Get ().IsGameStarted == true) {
						WasOnSetupPhaseOpponentIsReadyTryTimer += Time.unscaledDeltaTime;
						if (WasOnSetupPhaseOpponentIsReadyTryTimer > 1.5f) {
							WasOnSetupPhaseOpponentIsReadyTryTimer = 0f;
							OnSetupPhaseOpponentIsReady ();
						}
					}
				}
			}
		}

		// Without a net controller there is nothing to sync with, so the game stays frozen and the
		// state machine does not run.
		if (!NetViewController) {
			Time.timeScale = 0f;
			return;
		}

		if (NotifyOpponent == false) {
			// The condition reduces to the box being missing or active; the start time is set 5
			// seconds ahead and sent buffered so an opponent who joins later still receives it.
			if (!MultiWaitingBox || (MultiWaitingBox && MultiWaitingBox.gameObject.GetActive () == true)) {
				NotifyOpponent = true;
				TimeOfGameStart = PhotonNetwork.time + 5;

				NetControllerPhotonView.RPC ("OnOpponentLoaded", PhotonTargets.OthersBuffered, TimeOfGameStart);
			}
		}

		switch (CurrentState) {
		case STATE.WAITINGFOROPPONENT:
			Time.timeScale = 0f;
			// Each client keeps the later of its own and the opponent's start time, so both count
			// down to the same moment; for example, own 105 and opponent 107 give 107 on both.
			if (NetViewController.GetOpponentAlreadyLoaded () == true) {
				CurrentState = STATE.COUNTDOWN;
				if (NetViewController.GetTimeOfGameStart () > TimeOfGameStart) {
					TimeOfGameStart = NetViewController.GetTimeOfGameStart ();
				}
			}
			WasSetAlphaForMultiWaitingBox = false;
			break;
		case STATE.COUNTDOWN:
			Time.timeScale = 0f;
			if (!MultiWaitingBox || (MultiWaitingBox && MultiWaitingBox.gameObject.GetActive () == true)) {
				double timer = TimeOfGameStart - PhotonNetwork.time;
				// Reaching the start time removes the waiting box and restores the configured game
				// speed.
				if (timer <= 0.0) {
					CurrentState = STATE.PLAY;
					if (MultiWaitingBox) {
						MultiWaitingBox.DestroyBox ();
						MultiWaitingBox = null;
					}
					Time.timeScale = CYEMainConfig.Get ().GameplaySettings.GameSpeed;
				} else {
					if (MultiWaitingBox) {
						// The remaining time is rounded up, so 2.3 seconds shows as "3...".
						MultiWaitingBox.ContentText.text = Mathf.Ceil ((float)timer).ToString () + "...";
					}
				}

				if (MultiWaitingBox) {
					// The alpha change is applied once on entering COUNTDOWN and again whenever
					// the box's alpha is back at 1 or more.
					if (!WasSetAlphaForMultiWaitingBox || (MultiWaitingBox.GetBoxAlpha () >= 1f)) {
						MultiWaitingBox.SetBoxAlpha (0.65f, 2f);
						WasSetAlphaForMultiWaitingBox = true;
					}
				}

			}
			break;
		case STATE.PLAY:
			break;
		}

	}

	public void OnChatButton ()
	{
		NetControllerPhotonView.RPC ("OnNetChatButton", PhotonTargets.Others, "TEST");
	}

	public void OnRequestRematch (bool onRandomScene, string battleName)
	{
		NetControllerPhotonView.RPC ("OnRequestRematch", PhotonTargets.Others, onRandomScene, battleName);
		// The ad is shown after the request has been sent.
		CYEPlatformController.ShowAd ();
	}

	public void OnAcceptRematch (bool onRandomScene, string battleName)
	{
		//disable disconnect on exit/destroy because we using the same room
		CanDisconnect = false;
		NetControllerPhotonView.RPC ("OnAcceptRematch", PhotonTargets.Others, onRandomScene, battleName);
		CYEPlatformController.ShowAd ();
		//if we accept rematch, when just reset scene
		if (CYELoadingScreenUI.Get ()) {
			// Without a loading screen the scene is loaded directly.
			CYELoadingScreenUI.Get ().FateToScene (battleName);
		} else {
			Application.LoadLevel (battleName);
		}
	}

	public void OnSetupPhaseOpponentIsReady ()
	{
		// If the view is missing, a lookup is tried first; if it still fails, the pending flag
		// stays set and Update retries through its timer.
		if (!NetControllerPhotonView) {
			SetNetViewController (CYENetViewController.Get ());
			Debug.LogError ("No NetControllerPhotonView!");
		}

		WasOnSetupPhaseOpponentIsReady = true;
		WasOnSetupPhaseOpponentIsReadySuccess = false;

		if (NetControllerPhotonView) {
			// Buffered, so an opponent who joins later still gets the ready notice.
			NetControllerPhotonView.RPC ("OnSetupPhaseOpponentIsReady", PhotonTargets.OthersBuffered);
			WasOnSetupPhaseOpponentIsReadySuccess = true;
			WasOnSetupPhaseOpponentIsReady = false;
		}
	}

	public void OnReadyToSummary ()
	{
		NetControllerPhotonView.RPC ("OnReadyToSummary", PhotonTargets.Others);
	}

	public void MoveSquad (int sourceNetID, int destNetID, Vector3 to, float amount)
	{
		// Each RPC name here is a string and must match an RPC method on the components of the
		// NetController's PhotonView, or the call fails on the receiving client.
		NetControllerPhotonView.RPC ("MoveSquad", PhotonTargets.Others, sourceNetID, destNetID, to, amount);
	}

	public void TryMoveSquad (int sourceNetID, Vector3 to, float amount)
	{
		NetControllerPhotonView.RPC ("TryMoveSquad", PhotonTargets.Others, sourceNetID, to, amount);
	}

	public void KillPeople (int sourceSquadNetID, float amount, float killForce, bool fromCombat)
	{
		NetControllerPhotonView.RPC ("KillPeople", PhotonTargets.Others, sourceSquadNetID, amount, killForce, fromCombat);
	}

	public void PleaseKillPeople (int sourceSquadNetID, float amount, float killForce, bool fromCombat)
	{
		NetControllerPhotonView.RPC ("PleaseKillPeople", PhotonTargets.Others, sourceSquadNetID, amount, killForce, fromCombat);
	}

	public void KillPeopleComplex (int sourceSquadNetID, float amount, float killForce, bool fromCombat, bool canKillDuringMove, float fromSideX, float fromSideY, bool byBossHit)
	{
		NetControllerPhotonView.RPC ("KillPeopleComplex", PhotonTargets.Others, sourceSquadNetID, amount, killForce, fromCombat, canKillDuringMove, fromSideX, fromSideY, byBossHit);
	}

	public void PleaseKillPeopleComplex (int sourceSquadNetID, float amount, float killForce, bool fromCombat, bool canKillDuringMove, float fromSideX, float fromSideY, bool byBossHit)
	{
		NetControllerPhotonView.RPC ("PleaseKillPeopleComplex", PhotonTargets.Others, sourceSquadNetID, amount, killForce, fromCombat, canKillDuringMove, fromSideX, fromSideY, byBossHit);
	}

	public int GetNextSquadNetId (CYE_PLAYER player)
	{
		// The counter rises on every call whatever the player, so values never repeat; with the
		// pool at 3, PLAYER2 gets 10000003, NONE gets 50000003 and PLAYER1 gets 3.
		int id = SquadNetIdPool++;
		if (player == CYE_PLAYER.PLAYER2) {
			id += 10000000;
		} else if (player == CYE_PLAYER.NONE) {
			id += 50000000;
		}

		return id;
	}

	public int GetNextItemNetId (CYE_PLAYER player)
	{
		int id = ItemNetIdPool++;
		if (player == CYE_PLAYER.PLAYER2) {
			id += 10000000;
		} else if (player == CYE_PLAYER.NONE) {
			id += 50000000;
		}

		return id;
	}

	void HandleTilePlayerChange (object sender, CYETileController.TilePlayerChangeEvent data)
	{
		// Changes to this controller's own Player, the remote side, are never sent from here;
		// neutral (NONE) changes are sent only by the master, while other changes are sent by
		// either client.
		if (data.NewPlayer != Player) {
			if ((data.NewPlayer != CYE_PLAYER.NONE) || (PhotonNetwork.isMasterClient == true)) {
				CYETileController sndr = (CYETileController)sender;
				// Tiles are sent as integer grid indices from the tile's world position, not as
				// object references.
				Vector3 index = CYEWorldController.Get ().CalculateIndexOfPositon (sndr.transform.position);
				NetControllerPhotonView.RPC ("ChangeTilePlayer", PhotonTargets.Others, (int)index.x, (int)index.y, data.NewPlayer);
			}
		}
	}

	public void MorphSquad (CYEBuildingController building, CYESquadController squad)
	{
		// The building's tile is sent as a grid index together with the squad's NetID.
		Vector3 index = CYEWorldController.Get ().CalculateIndexOfPositon (building.Tile.transform.position);
		NetControllerPhotonView.RPC ("MorphSquad", PhotonTargets.Others, squad.NetID, (int)index.x, (int)index.y);
	}

	public void SpawnPeople (CYEBuildingController building, CYESquadController squad, float peopleCount)
	{
		Vector3 index = CYEWorldController.Get ().CalculateIndexOfPositon (building.Tile.transform.position);
		NetControllerPhotonView.RPC ("SpawnPeople", PhotonTargets.Others, squad.NetID, (int)index.x, (int)index.y, peopleCount);
	}

	public void FinishBuilding (CYEBuildingController building, CYESquadController squad)
	{
		Vector3 index = CYEWorldController.Get ().CalculateIndexOfPositon (building.Tile.transform.position);
		NetControllerPhotonView.RPC ("FinishBuilding", PhotonTargets.Others, squad.NetID, (int)index.x, (int)index.y);
	}

	public void JoinSquad (CYESquadController sourceSquad, CYESquadController destSquad)
	{
		NetControllerPhotonView.RPC ("JoinSquad", PhotonTargets.Others, sourceSquad.NetID, destSquad.NetID);
	}

	public void DistantAttackStart (CYESquadController attackerSquad, CYESquadController targetSquad)
	{
		NetControllerPhotonView.RPC ("OnDistantAttackStart", PhotonTargets.Others, attackerSquad.NetID, targetSquad.NetID);
	}

	public void DistantAttackStop (CYESquadController attackerSquad)
	{
		NetControllerPhotonView.RPC ("OnDistantAttackStop", PhotonTargets.Others, attackerSquad.NetID);
	}

	public void OnDistantAttackBounceStart (CYESquadController shootingSquad, CYESquadController sourceSquad, CYESquadController targetSquad)
	{
		NetControllerPhotonView.RPC ("OnDistantAttackBounceStart", PhotonTargets.Others, shootingSquad.NetID, sourceSquad.NetID, targetSquad.NetID);
	}

	public void OnDistantAttackBounceStop (CYESquadController attackerSquad)
	{
		NetControllerPhotonView.RPC ("OnDistantAttackBounceStop", PhotonTargets.Others, attackerSquad.NetID);
	}

	public void StartBuilding (CYESquadController squad)
	{
		NetControllerPhotonView.RPC ("StartBuilding", PhotonTargets.Others, squad.NetID);
	}

	public void StopBuilding (CYESquadController squad)
	{
		NetControllerPhotonView.RPC ("StopBuilding", PhotonTargets.Others, squad.NetID);
	}

	public void SetNetViewController (CYENetViewController ctrl)
	{
		Debug.Log ("SetNetViewController: " + ctrl);

		// A null controller or the one already held is ignored; otherwise the PhotonView and its
		// GameObject are cached from the new controller.
		if (!ctrl || ctrl == NetViewController) {
			return;
		}

		NetViewController = ctrl;
		NetControllerPhotonView = NetViewController.GetComponent<PhotonView> ();
		NetController = NetControllerPhotonView.gameObject;
	}

	public void RoundSquadHP (CYESquadController squad)
	{
		NetControllerPhotonView.RPC ("RoundSquadHP", PhotonTargets.Others, squad.NetID);
	}

	public void ExtractResource (CYEResourceController res, float quantity)
	{
		Vector3 index = CYEWorldController.Get().CalculateIndexOfPositon(res.Tile.transform.position);
		NetControllerPhotonView.RPC ("ExtractResource", PhotonTargets.Others, (int)index.x, (int)index.y, quantity);
	}

	public void UpdateResourceQuantity (CYEResourceController res, float quantity)
	{
		Vector3 index = CYEWorldController.Get().CalculateIndexOfPositon(res.Tile.transform.position);
		NetControllerPhotonView.RPC ("UpdateResourceQuantity", PhotonTargets.Others, (int)index.x, (int)index.y, quantity);
	}

	public void UseItem (string itemName, CYETileController destTile, CYE_PLAYER destPlayer, Vector3 startPos, int newNetID, int dummySquadNetId)
	{
		// The target tile goes over as a grid index; the player, start position and both NetIDs
		// are sent as given.
		Vector3 index = CYEWorldController.Get ().CalculateIndexOfPositon (destTile.transform.position);
		NetControllerPhotonView.RPC ("UseItem", PhotonTargets.Others, itemName, (int)index.x, (int)index.y, destPlayer, startPos, newNetID, dummySquadNetId);
	}

	public void DestroyItem (int itemId)
	{
		NetControllerPhotonView.RPC ("DestroyItem", PhotonTargets.Others, itemId);
	}

	public void DestroyDummyItem (int itemId)
	{
		NetControllerPhotonView.RPC ("DestroyDummyItem", PhotonTargets.Others, itemId);
	}

	public void TakeLifeInDummyItem (float amount, int itemId)
	{
		NetControllerPhotonView.RPC ("TakeLifeInDummyItem", PhotonTargets.Others, amount, itemId);
	}


	public void UpdateDummyItemState (float operatingCounter, float hp_qunatity, float morphingSpeedPerSingleItem, float enemyDefenseDivider, int itemId)
	{
		NetControllerPhotonView.RPC ("UpdateDummyItemState", PhotonTargets.Others, operatingCounter, hp_qunatity, morphingSpeedPerSingleItem, enemyDefenseDivider, itemId);
	}

	public void BeginDetonateLandmineItem (float timeOffset, int itemId)
	{
		NetControllerPhotonView.RPC ("BeginDetonateLandmineItem", PhotonTargets.Others, timeOffset, itemId);
	}

	public void DetonateLandmineItem (int itemId)
	{
		NetControllerPhotonView.RPC ("DetonateLandmineItem", PhotonTargets.Others, itemId);
	}

	public void DestroySmokescreenItem (int itemId)
	{
		NetControllerPhotonView.RPC ("DestroySmokescreenItem", PhotonTargets.Others, itemId);
	}

	public void TakeOverBoss (CYESquadController boss, CYE_PLAYER destPlayer)
	{
		// The player is sent as an int.
		NetControllerPhotonView.RPC ("TakeOverBoss", PhotonTargets.Others, boss.NetID, (int)destPlayer);
	}

	public void SetBossExhausted (CYESquadController boss, bool exhausted, bool withSFX)
	{
		NetControllerPhotonView.RPC ("SetBossExhausted", PhotonTargets.Others, boss.NetID, exhausted, withSFX);
	}

	public CYENetViewController GetNetViewController ()
	{
		return NetViewController;
	}

}
