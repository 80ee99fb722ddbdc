/*
 * Receives Photon RPCs from the other client and applies them to the local squads, tiles,
 * buildings, items and match flow. Squads and items are found by scanning the world controller's
 * lists for a matching NetID, so each lookup is linear and takes the first match. Handlers named
 * Please... clamp a damage amount, send the final value out through the net army controller and
 * then apply it locally, while their plain counterparts apply a received amount directly. The
 * instance registers itself with the army controller in both Awake and Start, and stores the
 * opponent's load flag and start time so other code can poll them.
 */
using UnityEngine;

public class CYENetViewController : MonoBehaviour {
    /// <summary>
    /// Cached singleton. Get falls back to a scene search while it is null, and Awake overwrites
    /// it.
    /// </summary>
    static CYENetViewController m_Instance = null;

    bool OpponentAlreadyLoaded;
    double TimeOfGameStart;

    bool DebugMode;

    public static CYENetViewController Get()
    {
        if(m_Instance == null)
        {
			// FindObjectOfType returns an active instance from the loaded scenes, or null when
			// there is none.
			m_Instance = (CYENetViewController)FindObjectOfType(typeof(CYENetViewController));
        }

        return m_Instance;
    }
    
    void Awake()
    {
        // Registering in both Awake and Start lets the army controller receive this view even if
        // it could not be found at Awake time.
        m_Instance = this;

        if(CYENetArmyController.Get())
        {
            CYENetArmyController.Get().SetNetViewController(this);
        }
    }

	// Use this for initialization
	void Start ()
    {
        if (CYENetArmyController.Get())
        {
            CYENetArmyController.Get().SetNetViewController(this);
        }

        // DebugMode is read once, from the main config, in Start.
        DebugMode = CYEMainConfig.Get().DebugSettings.EnableMultiplayerDebugMode;
    }

    void LogReceive(string text)
    {
        {
            Debug.Log("NET - Receive: " + text);
        }
    }

    /// <summary>
    /// Searches regular squads first and then animal squads, and returns the first NetID match or
    /// null.
    /// </summary>
    public CYESquadController GetSquadByNetId(int netId)
    {
        foreach(CYESquadController squad in CYEWorldController.Get().AllSquads)
        {
            if(squad.NetID == netId)
            {
                return squad;
            }
        }
        foreach (CYESquadController animalSquad in CYEWorldController.Get().AllAnimalSquads)
        {
            if (animalSquad.NetID == netId)
            {
                return animalSquad;
            }
        }

        return null;
    }

    CYEItem GetItemByNetId(int netId)
    {
        // Linear search of all items that returns null when no NetID matches.
        foreach (CYEItem item in CYEWorldController.Get().AllItems)
        {
            if (item.NetID == netId)
            {
                return item;
            }
        }

        return null;
    }



    /// <summary>
    /// NET CHAT MESSAGE
    /// </summary>
    [PunRPC]
    void OnNetChatButton(string text, PhotonMessageInfo info)
    {
        Debug.Log(text);
    }

    /// <summary>
    /// NET READY TO BATTLE
    /// </summary>
    [PunRPC]
    void OnReadyToBattle(string battleName, bool isPremium, PhotonMessageInfo info)
    {
        // Passes the opponent's chosen battle and premium flag to the net controller.
        CYENetController.Get().SetOpponentReadyForBattle(battleName, isPremium);
    }

    /// <summary>
    /// NET BATTLE END SUMMARY
    /// </summary>
    [PunRPC]
    void OnRequestRematch(bool onRandomScene, string battleName, PhotonMessageInfo info)
    {
        // Rematch requests are ignored when no in-game UI is present.
        if (CYEIngameUI.Get())
        {
            CYEIngameUI.Get().OnReceiveRematchData(onRandomScene, battleName);
        }
    }

    [PunRPC]
    void OnAcceptRematch(bool onRandomScene, string battleName, PhotonMessageInfo info)
    {
        // The rematch is accepted only while the in-game UI exists.
        if (CYEIngameUI.Get())
        {
            // Disconnecting is blocked before the scene change. Without a loading screen, the
            // level loads at once.
            CYENetArmyController.Get().CanDisconnect = false;

            if (CYELoadingScreenUI.Get())
            {
                CYELoadingScreenUI.Get().FateToScene(battleName, false);
            }
            else
            {
                Application.LoadLevel(battleName);
            }
        }
    }

    /// <summary>
    /// NET SETUP PHASE END
    /// </summary>
    [PunRPC]
    void OnSetupPhaseOpponentIsReady(PhotonMessageInfo info)
    {
        // Forwards the opponent's setup-phase readiness to the main setup phase controller.
        CYEMainSetupPhaseController.Get().SetupPhaseOpponentIsReady();
    }

    /// <summary>
    /// NET SUMMARY END
    /// </summary>
    [PunRPC]
    void OnReadyToSummary(PhotonMessageInfo info)
    {
        // Only sets a flag on the world controller; nothing else happens here.
        CYEWorldController.Get().OpponentIsReadyToSummary = true;
    }

    /// <summary>
    /// NET SQUAD MOVE
    /// </summary>
    [PunRPC]
    void MoveSquad(int sourceNetID, int destNetID, Vector3 to, float amount, PhotonMessageInfo info)
    {
        // Only regular squads are searched here, so an animal squad id matches nothing.
        foreach(CYESquadController squad in CYEWorldController.Get().AllSquads)
        {
            if (squad.NetID == sourceNetID)
            {
                squad.MoveByNet(destNetID, to, amount);
                // Logs the delay in seconds between the sender's timestamp and the local Photon
                // time.
                Debug.Log("Move delay " + (PhotonNetwork.time - info.timestamp));
                break;
            }
        }
    }

    [PunRPC]
    void TryMoveSquad(int sourceNetID, Vector3 to, float amount, PhotonMessageInfo info)
    {
        foreach (CYESquadController squad in CYEWorldController.Get().AllSquads)
        {
            if (squad.NetID == sourceNetID)
            {
                // Unlike MoveSquad, this starts movement locally toward the target position and
                // sends no destination squad id.
                squad.StartMovement(to, amount, false);
                break;
            }
        }
    }

    [PunRPC]
    public void KillPeople(int sourceSquadNetID, float amount, float killForce, bool fromCombat, PhotonMessageInfo info)
    {
        // Both lists are searched. Each loop stops at its own first match, and the animal list is
        // searched even after a regular squad matched.
        foreach (CYESquadController squad in CYEWorldController.Get().AllSquads)
        {
            if (squad.NetID == sourceSquadNetID)
            {
                squad.KillPeople(amount, killForce, fromCombat, true);
                break;
            }
        }

        foreach (CYESquadController animalSquad in CYEWorldController.Get().AllAnimalSquads)
        {
            if (animalSquad.NetID == sourceSquadNetID)
            {
                animalSquad.KillPeople(amount, killForce, fromCombat, true);
                break;
            }
        }
    }

    [PunRPC]
    public void PleaseKillPeople(int sourceSquadNetID, float amount, float killForce, bool fromCombat, PhotonMessageInfo info)
    {
        foreach (CYESquadController squad in CYEWorldController.Get().AllSquads)
        {
            if (squad.NetID == sourceSquadNetID)
            {
                // Clamps the requested damage to the squad's total HP (active plus inactive) and
                // rounds up when the amount reaches that total. For example, 7.3 against 5.2 + 1.0
                // becomes 6.2, and Ceil then gives 7.
                float checkAmount = amount;
                checkAmount = Mathf.Min(checkAmount, squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue);
                if (checkAmount >= squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue)
                {
                    checkAmount = Mathf.Ceil(checkAmount);
                }

                // The final amount is sent out through the army controller before it is applied
                // here, so the outgoing and local values match.
                CYENetArmyController.Get().KillPeople(sourceSquadNetID, checkAmount, killForce, fromCombat);
                squad.KillPeople(checkAmount, killForce, fromCombat, true);

                break;
            }
        }

        foreach (CYESquadController animalSquad in CYEWorldController.Get().AllAnimalSquads)
        {
            if (animalSquad.NetID == sourceSquadNetID)
            {
                // Same clamping, rounding and sending as for regular squads.
                float checkAmount = amount;
                checkAmount = Mathf.Min(checkAmount, animalSquad.PeopleHPSumValue + animalSquad.InactivePeopleHPSumValue);
                if (checkAmount >= animalSquad.PeopleHPSumValue + animalSquad.InactivePeopleHPSumValue)
                {
                    checkAmount = Mathf.Ceil(checkAmount);
                }

                CYENetArmyController.Get().KillPeople(sourceSquadNetID, checkAmount, killForce, fromCombat);
                animalSquad.KillPeople(checkAmount, killForce, fromCombat, true);

                break;
            }
        }
    }

    [PunRPC]
    public void KillPeopleComplex(int sourceSquadNetID, float amount, float killForce, bool fromCombat, 
        bool canKillDuringMove, float fromSideX, float fromSideY, bool byBossHit, PhotonMessageInfo info)
    {
        // Unlike KillPeople, the lookup goes through GetSquadByNetId, so a regular squad wins over
        // an animal squad with the same id, and a missing squad is logged and ignored.
        CYESquadController squad = GetSquadByNetId(sourceSquadNetID);
        if(!squad)
        {
            Debug.LogError("KillPeopleComplex: No Squad in list! ID = " + sourceSquadNetID);
            return;
        }

        squad.KillPeople(amount, killForce, fromCombat, true, fromSideX, fromSideY, true, byBossHit);
    }

    [PunRPC]
    public void PleaseKillPeopleComplex(int sourceSquadNetID, float amount, float killForce, 
        bool fromCombat, bool canKillDuringMove, float fromSideX, float fromSideY, bool byBossHit, PhotonMessageInfo info)
    {
        CYESquadController squad = GetSquadByNetId(sourceSquadNetID);
        if (!squad)
        {
            Debug.LogError("PleaseKillPeopleComplex: No Squad in list! ID = " + sourceSquadNetID);
            return;
        }

        // Clamped and rounded as in PleaseKillPeople, then sent out before being applied locally.
        amount = Mathf.Min(amount, squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue);
        if (amount >= squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue)
        {
            amount = Mathf.Ceil(amount);
        }

        CYENetArmyController.Get().KillPeopleComplex(sourceSquadNetID, amount, killForce, fromCombat, 
            canKillDuringMove, fromSideX, fromSideY, byBossHit);

        squad.KillPeople(amount, killForce, fromCombat, true, fromSideX, fromSideY, true, byBossHit);
    }

    /// <summary>
    /// NET CHANGE TILE PLAYER
    /// </summary>
    [PunRPC]
    void ChangeTilePlayer(int x, int y, int newPlayer, PhotonMessageInfo info)
    {
        // The tile's new owner arrives as an int and is cast back to CYE_PLAYER.
        CYEWorldController.Get().GetTileAtIndex(x, y).ChangePlayer((CYE_PLAYER)newPlayer, false);
    }

    [PunRPC]
    void MorphSquad(int squadNetId, int x, int y, PhotonMessageInfo info)
    {
        // Requires a building with a squad-morph helper on tile (x, y).
        CYETileController tile = CYEWorldController.Get().GetTileAtIndex(x, y);
        CYESquadController newSquad = GetSquadByNetId(squadNetId);

        tile.BuildingOnTile.HelperSquadMorph.MorphSquad(newSquad);
    }

    [PunRPC]
    void SpawnPeople(int squadNetId, int x, int y, float peopleCount, PhotonMessageInfo info)
    {
        CYETileController tile = CYEWorldController.Get().GetTileAtIndex(x, y);
        CYESquadController newSquad = GetSquadByNetId(squadNetId);

        // Adds peopleCount people to the found squad through the spawn helper of that tile's
        // building.
        tile.BuildingOnTile.HelperSquadSpawn.AddPeople(peopleCount, newSquad, true);
    }

    [PunRPC]
    void FinishBuilding(int squadNetId, int x, int y, PhotonMessageInfo info)
    {
        CYETileController tile = CYEWorldController.Get().GetTileAtIndex(x, y);
        CYESquadController newSquad = GetSquadByNetId(squadNetId);

        // Requires a building with a building-morph helper on tile (x, y).
        tile.BuildingOnTile.HelperBuildingMorph.FinishBuilding(newSquad);
    }

    [PunRPC]
    void JoinSquad(int squadSourceId, int squadDestId, PhotonMessageInfo info)
    {
        CYESquadController squadSource = GetSquadByNetId(squadSourceId);
        CYESquadController squadDest = GetSquadByNetId(squadDestId);

        // Merges the source squad into the destination; both ids must resolve to squads.
        squadSource.JoinToSquad(squadDest);
    }

    [PunRPC]
    void OnOpponentLoaded(double timeOfGameStart, PhotonMessageInfo info)
    {
        // Stored for polling through GetOpponentAlreadyLoaded and GetTimeOfGameStart.
        OpponentAlreadyLoaded = true;
        TimeOfGameStart = timeOfGameStart;
    }


    [PunRPC]
    void OnDistantAttackStart(int shootingSquadId, int targetSquadId, PhotonMessageInfo info)
    {
        CYESquadController squadAttacker = GetSquadByNetId(shootingSquadId);
        CYESquadController squadTarget = GetSquadByNetId(targetSquadId);
        // Missing squads are logged, but the attack starts only when both squads exist and the
        // attacker has a distant-attack helper.
        if(!squadAttacker)
        {
            Debug.LogError("OnDistantAttackStart No squadAttacker ! ID = " + shootingSquadId);
        }
        if (!squadTarget)
        {
            Debug.LogError("OnDistantAttackStart No squadTarget ! ID = " + targetSquadId);
        }

        if (squadAttacker && squadAttacker.SquadTile && squadAttacker.SquadTile.BuildingOnTile && 
            squadAttacker.SquadTile.BuildingOnTile.HelperWatchtowerBuilding && squadAttacker.SquadTile.BuildingOnTile.HelperWatchtowerBuilding.CheckSquadOnTile())
        {
        }

        if (squadAttacker && squadTarget && squadAttacker.HelperDistantAttacks)
        {
            squadAttacker.HelperDistantAttacks.StartForcedAttacking(squadTarget);
        }
    }

    [PunRPC]
    void OnDistantAttackStop(int shootingSquadId, PhotonMessageInfo info)
    {
        CYESquadController squadAttacker = GetSquadByNetId(shootingSquadId);
        if (!squadAttacker)
        {
            Debug.LogError("OnDistantAttackStop: no squadAttacker!");
            return;
        }

        // The attacker must have a distant-attack helper.
        squadAttacker.HelperDistantAttacks.StopForcedAttacking();
    }

    [PunRPC]
    void OnDistantAttackBounceStart(int shootingSquadId, int sourceSquadId, int targetSquadId, PhotonMessageInfo info)
    {
        CYESquadController squad = GetSquadByNetId(shootingSquadId);
        CYESquadController squadSourceToBeCopied = GetSquadByNetId(sourceSquadId);
        CYESquadController squadTargetBounce = GetSquadByNetId(targetSquadId);

        // The bounce copies the source squad's distant-attack helper and aims at the bounce
        // target.
        squad.StartForcedDistantAttackBouncing(squadSourceToBeCopied.HelperDistantAttacks, squadTargetBounce);
    }

    [PunRPC]
    void OnDistantAttackBounceStop(int shootingSquadId, PhotonMessageInfo info)
    {
        // Both bounce RPCs require the shooting squad id to resolve.
        CYESquadController squad = GetSquadByNetId(shootingSquadId);
        squad.StopForcedDistantAttackBouncing();
    }

    [PunRPC]
    void RoundSquadHP(int squadId, PhotonMessageInfo info)
    {
        // Unlike the bounce RPCs, a missing squad here is logged and skipped.
        CYESquadController squad = GetSquadByNetId(squadId);
        if(!squad)
        {
            Debug.LogError("RoundSquadHP: no squad!");
            return;
        }

        squad.RoundHP(true);
    }

    [PunRPC]
    void ExtractResource(int x, int y, float quantity, PhotonMessageInfo info)
    {
        CYETileController tile = CYEWorldController.Get().GetTileAtIndex(x, y);
        // Extraction is forced with no extracting squad.
        tile.ResourceOnTile.ForceExtraction(quantity, null, true);
    }

    [PunRPC]
    void UpdateResourceQuantity(int x, int y, float quantity, PhotonMessageInfo info)
    {
        CYETileController tile = CYEWorldController.Get().GetTileAtIndex(x, y);
        // Overwrites the resource quantity with the sent value instead of extracting.
        tile.ResourceOnTile.UpdateResourceQuantity(quantity);
    }

    [PunRPC]
    void StartBuilding(int squadId, PhotonMessageInfo info)
    {
        CYESquadController squad = GetSquadByNetId(squadId);
        if(squad)
        {
            // Building is mirrored by switching combat on for all of the squad's people, and
            // StopBuilding switches it off again.
            squad.SetCombatForAllPeople(true);
        }
    }

    [PunRPC]
    void StopBuilding(int squadId, PhotonMessageInfo info)
    {
        CYESquadController squad = GetSquadByNetId(squadId);
        if (squad)
        {
            squad.SetCombatForAllPeople(false);
        }
    }

    [PunRPC]
    void UseItem(string itemName, int x, int y, int destPlayer, Vector3 startPos, int newNetID, int dummySquadNetId, PhotonMessageInfo info)
    {
        CYETileController tile = CYEWorldController.Get().GetTileAtIndex(x, y);

        // Spawns the item only when the in-game UI exists, using the destination player's item
        // controller, then applies the sender's start position.
        if (CYEIngameUI.Get())
        {
            CYEItemsController itemController = CYEIngameUI.Get().GetItemsControllerForPlayer((CYE_PLAYER)destPlayer);
            if (itemController)
            {
                // The spawned item carries the NetID the sender chose.
                GameObject newObj = itemController.SpawnItem(itemName, tile, (CYE_PLAYER)destPlayer, newNetID);
                if (newObj)
                {
                    CYEItem newItem = newObj.GetComponent<CYEItem>();
                    if (newItem)
                    {
                        newItem.StartPos = startPos;
                    }

                    CYEDummyItemController dummyItem = newItem.GetComponent<CYEDummyItemController>();
                    if (dummyItem)
                    {
                        // Gives the dummy item's squad the sender's NetID.
                        dummyItem.SetNewNetIdForSquadInDummyItem(dummySquadNetId);
                    }
                }
            }
        }
    }

    [PunRPC]
    void DestroyItem(int itemId, PhotonMessageInfo info)
    {
        CYEItem item = GetItemByNetId(itemId);
        // The item id must resolve. The dummy is destroyed with false here and with true in
        // DestroyDummyItem.
        CYEDummyItemController dummyItem = item.GetComponent<CYEDummyItemController>();
        if (dummyItem)
        {
            dummyItem.DestroyDummyItem(false);
        }
    }

    [PunRPC]
    void DestroyDummyItem(int itemId)
    {
        // Each item RPC from here on looks the item up by NetID and does nothing when the item or
        // the needed controller is missing.
        CYEItem item = GetItemByNetId(itemId);
        if (item)
        {
            CYEDummyItemController dummy = item.GetComponent<CYEDummyItemController>();
            if (dummy)
            {
                dummy.DestroyDummyItem(true);
            }
        }
    }

    [PunRPC]
    void TakeLifeInDummyItem(float amount, int itemId)
    {
        CYEItem item = GetItemByNetId(itemId);
        if (item)
        {
            CYEDummyItemController dummy = item.GetComponent<CYEDummyItemController>();
            if (dummy)
            {
                dummy.TakeLifeInDummyItem(amount, true);
            }
        }
    }

    [PunRPC]
    void UpdateDummyItemState(float operatingCounter, float hp_qunatity, float morphingSpeedPerSingleItem, float enemyDefenseDivider, int itemId)
    {
        // Copies the sender's counter, HP, speed and defense values onto the local dummy item.
        CYEItem item = GetItemByNetId(itemId);
        if (item)
        {
            CYEDummyItemController dummy = item.GetComponent<CYEDummyItemController>();
            if (dummy)
            {
                dummy.UpdateDummyItemState(operatingCounter, hp_qunatity, morphingSpeedPerSingleItem, enemyDefenseDivider);
            }
        }
    }

    [PunRPC]
    void BeginDetonateLandmineItem(float timeOffset, int itemId)
    {
        CYEItem item = GetItemByNetId(itemId);
        if (item)
        {
            CYELandmineItemController controller = item.GetComponent<CYELandmineItemController>();
            if (controller)
            {
                controller.BeginDetonateLandmineItem(timeOffset, true);
            }
        }
    }

    [PunRPC]
    void DetonateLandmineItem(int itemId)
    {
        CYEItem item = GetItemByNetId(itemId);
        if (item)
        {
            CYELandmineItemController controller = item.GetComponent<CYELandmineItemController>();
            if (controller)
            {
                controller.DetonateLandmineItem(true);
            }
        }
    }

    [PunRPC]
    void DestroySmokescreenItem(int itemId)
    {
        CYEItem item = GetItemByNetId(itemId);
        if (item)
        {
            CYESmokescreenItemController controller = item.GetComponent<CYESmokescreenItemController>();
            if (controller)
            {
                controller.DestroySmokescreenItem(true);
            }
        }
    }

    [PunRPC]
    void TakeOverBoss(int squadID, int destPlayer, PhotonMessageInfo info)
    {
        CYESquadController thisSquad = GetSquadByNetId(squadID);
        if (thisSquad)
        {
            // Hands the boss squad to destPlayer, which is cast from an int.
            thisSquad.TakeOverBoss((CYE_PLAYER)destPlayer);
        }
    }

    [PunRPC]
    void SetBossExhausted(int squadID, bool exhausted, bool withSFX, PhotonMessageInfo info)
    {
        CYESquadController thisSquad = GetSquadByNetId(squadID);
        // Only squads with a dragon can be exhausted; other squads are ignored.
        if (thisSquad && thisSquad.ThisDragon)
        {
            thisSquad.ThisDragon.SetIsExhausted(exhausted, withSFX);
        }
    }

    /// <summary>
    /// Stays true once set, because nothing in this class resets it.
    /// </summary>
    public bool GetOpponentAlreadyLoaded()
    {
        return OpponentAlreadyLoaded;
    }

    public double GetTimeOfGameStart()
    {
        return TimeOfGameStart;
    }



}
