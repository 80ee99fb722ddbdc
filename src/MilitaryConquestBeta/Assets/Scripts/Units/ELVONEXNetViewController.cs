using UnityEngine;

public class ELVONEXNetViewController : MonoBehaviour {
    static ELVONEXNetViewController m_Instance = null;

    bool OpponentAlreadyLoaded;
    double TimeOfGameStart;

    bool DebugMode;

    public static ELVONEXNetViewController Get()
    {
        if(m_Instance == null)
        {
			m_Instance = (ELVONEXNetViewController)FindObjectOfType(typeof(ELVONEXNetViewController));
        }

        return m_Instance;
    }
    
    void Awake()
    {
        m_Instance = this;

        if(ELVONEXNetArmyController.Get())
        {
            ELVONEXNetArmyController.Get().SetNetViewController(this);
        }
    }

	// Use this for initialization
	void Start ()
    {
        if (ELVONEXNetArmyController.Get())
        {
            ELVONEXNetArmyController.Get().SetNetViewController(this);
        }

        DebugMode = ELVONEXMainConfig.Get().DebugSettings.EnableMultiplayerDebugMode;
    }

    void LogReceive(string text)
    {
        {
            Debug.Log("NET - Receive: " + text);
        }
    }

    public ELVONEXSquadController GetSquadByNetId(int netId)
    {
        foreach(ELVONEXSquadController squad in ELVONEXWorldController.Get().AllSquads)
        {
            if(squad.NetID == netId)
            {
                return squad;
            }
        }
        foreach (ELVONEXSquadController animalSquad in ELVONEXWorldController.Get().AllAnimalSquads)
        {
            if (animalSquad.NetID == netId)
            {
                return animalSquad;
            }
        }

        return null;
    }

    ELVONEXItem GetItemByNetId(int netId)
    {
        foreach (ELVONEXItem item in ELVONEXWorldController.Get().AllItems)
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
        ELVONEXNetController.Get().SetOpponentReadyForBattle(battleName, isPremium);
    }

    /// <summary>
    /// NET BATTLE END SUMMARY
    /// </summary>
    [PunRPC]
    void OnRequestRematch(bool onRandomScene, string battleName, PhotonMessageInfo info)
    {
        if (ELVONEXIngameUI.Get())
        {
            ELVONEXIngameUI.Get().OnReceiveRematchData(onRandomScene, battleName);
        }
    }

    [PunRPC]
    void OnAcceptRematch(bool onRandomScene, string battleName, PhotonMessageInfo info)
    {
        if (ELVONEXIngameUI.Get())
        {
            ELVONEXNetArmyController.Get().CanDisconnect = false;

            if (ELVONEXLoadingScreenUI.Get())
            {
                ELVONEXLoadingScreenUI.Get().FateToScene(battleName, false);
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
        ELVONEXMainSetupPhaseController.Get().SetupPhaseOpponentIsReady();
    }

    /// <summary>
    /// NET SUMMARY END
    /// </summary>
    [PunRPC]
    void OnReadyToSummary(PhotonMessageInfo info)
    {
        ELVONEXWorldController.Get().OpponentIsReadyToSummary = true;
    }

    /// <summary>
    /// NET SQUAD MOVE
    /// </summary>
    [PunRPC]
    void MoveSquad(int sourceNetID, int destNetID, Vector3 to, float amount, PhotonMessageInfo info)
    {
        foreach(ELVONEXSquadController squad in ELVONEXWorldController.Get().AllSquads)
        {
            if (squad.NetID == sourceNetID)
            {
                squad.MoveByNet(destNetID, to, amount);
                Debug.Log("Move delay " + (PhotonNetwork.time - info.timestamp));
                break;
            }
        }
    }

    [PunRPC]
    void TryMoveSquad(int sourceNetID, Vector3 to, float amount, PhotonMessageInfo info)
    {
        foreach (ELVONEXSquadController squad in ELVONEXWorldController.Get().AllSquads)
        {
            if (squad.NetID == sourceNetID)
            {
                squad.StartMovement(to, amount, false);
                break;
            }
        }
    }

    [PunRPC]
    public void KillPeople(int sourceSquadNetID, float amount, float killForce, bool fromCombat, PhotonMessageInfo info)
    {
        foreach (ELVONEXSquadController squad in ELVONEXWorldController.Get().AllSquads)
        {
            if (squad.NetID == sourceSquadNetID)
            {
                squad.KillPeople(amount, killForce, fromCombat, true);
                break;
            }
        }

        foreach (ELVONEXSquadController animalSquad in ELVONEXWorldController.Get().AllAnimalSquads)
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
        foreach (ELVONEXSquadController squad in ELVONEXWorldController.Get().AllSquads)
        {
            if (squad.NetID == sourceSquadNetID)
            {
                float checkAmount = amount;
                checkAmount = Mathf.Min(checkAmount, squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue);
                if (checkAmount >= squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue)
                {
                    checkAmount = Mathf.Ceil(checkAmount);
                }

                ELVONEXNetArmyController.Get().KillPeople(sourceSquadNetID, checkAmount, killForce, fromCombat);
                squad.KillPeople(checkAmount, killForce, fromCombat, true);

                break;
            }
        }

        foreach (ELVONEXSquadController animalSquad in ELVONEXWorldController.Get().AllAnimalSquads)
        {
            if (animalSquad.NetID == sourceSquadNetID)
            {
                float checkAmount = amount;
                checkAmount = Mathf.Min(checkAmount, animalSquad.PeopleHPSumValue + animalSquad.InactivePeopleHPSumValue);
                if (checkAmount >= animalSquad.PeopleHPSumValue + animalSquad.InactivePeopleHPSumValue)
                {
                    checkAmount = Mathf.Ceil(checkAmount);
                }

                ELVONEXNetArmyController.Get().KillPeople(sourceSquadNetID, checkAmount, killForce, fromCombat);
                animalSquad.KillPeople(checkAmount, killForce, fromCombat, true);

                break;
            }
        }
    }

    [PunRPC]
    public void KillPeopleComplex(int sourceSquadNetID, float amount, float killForce, bool fromCombat, 
        bool canKillDuringMove, float fromSideX, float fromSideY, bool byBossHit, PhotonMessageInfo info)
    {
        ELVONEXSquadController squad = GetSquadByNetId(sourceSquadNetID);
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
        ELVONEXSquadController squad = GetSquadByNetId(sourceSquadNetID);
        if (!squad)
        {
            Debug.LogError("PleaseKillPeopleComplex: No Squad in list! ID = " + sourceSquadNetID);
            return;
        }

        amount = Mathf.Min(amount, squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue);
        if (amount >= squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue)
        {
            amount = Mathf.Ceil(amount);
        }

        ELVONEXNetArmyController.Get().KillPeopleComplex(sourceSquadNetID, amount, killForce, fromCombat, 
            canKillDuringMove, fromSideX, fromSideY, byBossHit);

        squad.KillPeople(amount, killForce, fromCombat, true, fromSideX, fromSideY, true, byBossHit);
    }

    /// <summary>
    /// NET CHANGE TILE PLAYER
    /// </summary>
    [PunRPC]
    void ChangeTilePlayer(int x, int y, int newPlayer, PhotonMessageInfo info)
    {
        ELVONEXWorldController.Get().GetTileAtIndex(x, y).ChangePlayer((ELVONEX_PLAYER)newPlayer, false);
    }

    [PunRPC]
    void MorphSquad(int squadNetId, int x, int y, PhotonMessageInfo info)
    {
        ELVONEXTileController tile = ELVONEXWorldController.Get().GetTileAtIndex(x, y);
        ELVONEXSquadController newSquad = GetSquadByNetId(squadNetId);

        tile.BuildingOnTile.HelperSquadMorph.MorphSquad(newSquad);
    }

    [PunRPC]
    void SpawnPeople(int squadNetId, int x, int y, float peopleCount, PhotonMessageInfo info)
    {
        ELVONEXTileController tile = ELVONEXWorldController.Get().GetTileAtIndex(x, y);
        ELVONEXSquadController newSquad = GetSquadByNetId(squadNetId);

        tile.BuildingOnTile.HelperSquadSpawn.AddPeople(peopleCount, newSquad, true);
    }

    [PunRPC]
    void FinishBuilding(int squadNetId, int x, int y, PhotonMessageInfo info)
    {
        ELVONEXTileController tile = ELVONEXWorldController.Get().GetTileAtIndex(x, y);
        ELVONEXSquadController newSquad = GetSquadByNetId(squadNetId);

        tile.BuildingOnTile.HelperBuildingMorph.FinishBuilding(newSquad);
    }

    [PunRPC]
    void JoinSquad(int squadSourceId, int squadDestId, PhotonMessageInfo info)
    {
        ELVONEXSquadController squadSource = GetSquadByNetId(squadSourceId);
        ELVONEXSquadController squadDest = GetSquadByNetId(squadDestId);

        squadSource.JoinToSquad(squadDest);
    }

    [PunRPC]
    void OnOpponentLoaded(double timeOfGameStart, PhotonMessageInfo info)
    {
        OpponentAlreadyLoaded = true;
        TimeOfGameStart = timeOfGameStart;
    }


    [PunRPC]
    void OnDistantAttackStart(int shootingSquadId, int targetSquadId, PhotonMessageInfo info)
    {
        ELVONEXSquadController squadAttacker = GetSquadByNetId(shootingSquadId);
        ELVONEXSquadController squadTarget = GetSquadByNetId(targetSquadId);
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
        ELVONEXSquadController squadAttacker = GetSquadByNetId(shootingSquadId);
        if (!squadAttacker)
        {
            Debug.LogError("OnDistantAttackStop: no squadAttacker!");
            return;
        }

        squadAttacker.HelperDistantAttacks.StopForcedAttacking();
    }

    [PunRPC]
    void OnDistantAttackBounceStart(int shootingSquadId, int sourceSquadId, int targetSquadId, PhotonMessageInfo info)
    {
        ELVONEXSquadController squad = GetSquadByNetId(shootingSquadId);
        ELVONEXSquadController squadSourceToBeCopied = GetSquadByNetId(sourceSquadId);
        ELVONEXSquadController squadTargetBounce = GetSquadByNetId(targetSquadId);

        squad.StartForcedDistantAttackBouncing(squadSourceToBeCopied.HelperDistantAttacks, squadTargetBounce);
    }

    [PunRPC]
    void OnDistantAttackBounceStop(int shootingSquadId, PhotonMessageInfo info)
    {
        ELVONEXSquadController squad = GetSquadByNetId(shootingSquadId);
        squad.StopForcedDistantAttackBouncing();
    }

    [PunRPC]
    void RoundSquadHP(int squadId, PhotonMessageInfo info)
    {
        ELVONEXSquadController squad = GetSquadByNetId(squadId);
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
        ELVONEXTileController tile = ELVONEXWorldController.Get().GetTileAtIndex(x, y);
        tile.ResourceOnTile.ForceExtraction(quantity, null, true);
    }

    [PunRPC]
    void UpdateResourceQuantity(int x, int y, float quantity, PhotonMessageInfo info)
    {
        ELVONEXTileController tile = ELVONEXWorldController.Get().GetTileAtIndex(x, y);
        tile.ResourceOnTile.UpdateResourceQuantity(quantity);
    }

    [PunRPC]
    void StartBuilding(int squadId, PhotonMessageInfo info)
    {
        ELVONEXSquadController squad = GetSquadByNetId(squadId);
        if(squad)
        {
            squad.SetCombatForAllPeople(true);
        }
    }

    [PunRPC]
    void StopBuilding(int squadId, PhotonMessageInfo info)
    {
        ELVONEXSquadController squad = GetSquadByNetId(squadId);
        if (squad)
        {
            squad.SetCombatForAllPeople(false);
        }
    }

    [PunRPC]
    void UseItem(string itemName, int x, int y, int destPlayer, Vector3 startPos, int newNetID, int dummySquadNetId, PhotonMessageInfo info)
    {
        ELVONEXTileController tile = ELVONEXWorldController.Get().GetTileAtIndex(x, y);

        if (ELVONEXIngameUI.Get())
        {
            ELVONEXItemsController itemController = ELVONEXIngameUI.Get().GetItemsControllerForPlayer((ELVONEX_PLAYER)destPlayer);
            if (itemController)
            {
                GameObject newObj = itemController.SpawnItem(itemName, tile, (ELVONEX_PLAYER)destPlayer, newNetID);
                if (newObj)
                {
                    ELVONEXItem newItem = newObj.GetComponent<ELVONEXItem>();
                    if (newItem)
                    {
                        newItem.StartPos = startPos;
                    }

                    ELVONEXDummyItemController dummyItem = newItem.GetComponent<ELVONEXDummyItemController>();
                    if (dummyItem)
                    {
                        dummyItem.SetNewNetIdForSquadInDummyItem(dummySquadNetId);
                    }
                }
            }
        }
    }

    [PunRPC]
    void DestroyItem(int itemId, PhotonMessageInfo info)
    {
        ELVONEXItem item = GetItemByNetId(itemId);
        ELVONEXDummyItemController dummyItem = item.GetComponent<ELVONEXDummyItemController>();
        if (dummyItem)
        {
            dummyItem.DestroyDummyItem(false);
        }
    }

    [PunRPC]
    void DestroyDummyItem(int itemId)
    {
        ELVONEXItem item = GetItemByNetId(itemId);
        if (item)
        {
            ELVONEXDummyItemController dummy = item.GetComponent<ELVONEXDummyItemController>();
            if (dummy)
            {
                dummy.DestroyDummyItem(true);
            }
        }
    }

    [PunRPC]
    void TakeLifeInDummyItem(float amount, int itemId)
    {
        ELVONEXItem item = GetItemByNetId(itemId);
        if (item)
        {
            ELVONEXDummyItemController dummy = item.GetComponent<ELVONEXDummyItemController>();
            if (dummy)
            {
                dummy.TakeLifeInDummyItem(amount, true);
            }
        }
    }

    [PunRPC]
    void UpdateDummyItemState(float operatingCounter, float hp_qunatity, float morphingSpeedPerSingleItem, float enemyDefenseDivider, int itemId)
    {
        ELVONEXItem item = GetItemByNetId(itemId);
        if (item)
        {
            ELVONEXDummyItemController dummy = item.GetComponent<ELVONEXDummyItemController>();
            if (dummy)
            {
                dummy.UpdateDummyItemState(operatingCounter, hp_qunatity, morphingSpeedPerSingleItem, enemyDefenseDivider);
            }
        }
    }

    [PunRPC]
    void BeginDetonateLandmineItem(float timeOffset, int itemId)
    {
        ELVONEXItem item = GetItemByNetId(itemId);
        if (item)
        {
            ELVONEXLandmineItemController controller = item.GetComponent<ELVONEXLandmineItemController>();
            if (controller)
            {
                controller.BeginDetonateLandmineItem(timeOffset, true);
            }
        }
    }

    [PunRPC]
    void DetonateLandmineItem(int itemId)
    {
        ELVONEXItem item = GetItemByNetId(itemId);
        if (item)
        {
            ELVONEXLandmineItemController controller = item.GetComponent<ELVONEXLandmineItemController>();
            if (controller)
            {
                controller.DetonateLandmineItem(true);
            }
        }
    }

    [PunRPC]
    void DestroySmokescreenItem(int itemId)
    {
        ELVONEXItem item = GetItemByNetId(itemId);
        if (item)
        {
            ELVONEXSmokescreenItemController controller = item.GetComponent<ELVONEXSmokescreenItemController>();
            if (controller)
            {
                controller.DestroySmokescreenItem(true);
            }
        }
    }

    [PunRPC]
    void TakeOverBoss(int squadID, int destPlayer, PhotonMessageInfo info)
    {
        ELVONEXSquadController thisSquad = GetSquadByNetId(squadID);
        if (thisSquad)
        {
            thisSquad.TakeOverBoss((ELVONEX_PLAYER)destPlayer);
        }
    }

    [PunRPC]
    void SetBossExhausted(int squadID, bool exhausted, bool withSFX, PhotonMessageInfo info)
    {
        ELVONEXSquadController thisSquad = GetSquadByNetId(squadID);
        if (thisSquad && thisSquad.ThisDragon)
        {
            thisSquad.ThisDragon.SetIsExhausted(exhausted, withSFX);
        }
    }

    public bool GetOpponentAlreadyLoaded()
    {
        return OpponentAlreadyLoaded;
    }

    public double GetTimeOfGameStart()
    {
        return TimeOfGameStart;
    }



}
