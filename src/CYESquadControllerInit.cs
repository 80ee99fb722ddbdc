/*
 * Sets up and moves a squad on a unit-spaced tile grid. InitSquad rebuilds a squad from
 * SquadInitData and, when data.FromSquad is set, takes over state from that source squad:
 * distant-attack timers, flag, movement sound and effects. It also animates the clickable mesh and
 * flag from the source's position to this one. Combat methods switch the squad-level flags and
 * push the same state to every person in People and InactivePeople. The movement entry points
 * refuse to start when the squad has inactive people, is blocked, or shares its tile with an owned
 * squad, then fill Path and DrawPath and hand off to MoveAlongPath. PeopleHPSum and
 * InactivePeopleHPSum track the two linked lists and are refreshed through UpdateHPSum.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;


public partial class CYESquadController : MonoBehaviour
{
    /// <summary>
    /// Resets this squad and fills it from data. Existing people are destroyed first, so a reused
    /// squad starts with no people and zero HP sums before AddPeople refills it from data.People.
    /// When data.FromSquad is set, this squad continues that source squad's move, so timers, flag,
    /// sounds and effects may be taken from the source.
    /// </summary>
    void InitSquad(SquadInitData data)
    {
        // MyTile is refreshed from the person position, and if that leaves it unset, the world
        // lookup at the squad's own position fills it. Later code reads
        // MyTile.MovementSpeedMultiplier without a null check.
        UpdateTileUnderPerson();
        if (!MyTile)
            MyTile = CYEWorldController.Get().GetTileControllerAt(gameObject.transform.position);
        if (AIHelper != null)
        {
            AIHelper.CurrentTask = data.SquadTask;
        }
        // GlobalMovementCooldown is set to 1 here and serves below as the base move duration
        // before the tile speed division.
        GlobalMovementCooldown = 1;
        Player = data.Player;

        // Each person GameObject in both lists is destroyed, then the lists are cleared and the HP
        // sums zeroed.
        for (int i = 0; i < InactivePeople.Count; i++)
        {
            Destroy(InactivePeople.ElementAt(i).gameObject);
        }
        for (int i = 0; i < People.Count; i++)
        {
            Destroy(People.ElementAt(i).gameObject);
        }
        People.Clear();
        InactivePeople.Clear();
        PeopleHPSum = InactivePeopleHPSum = 0;

        DrawPath = data.DrawPath;

        CheckShouldExtractResources();

        // The duration is the base divided by the average of the source tile and destination tile
        // speed multipliers. Example: a source tile of 1.0 and a destination of 0.5 give a divisor
        // of 0.75, so the duration is 1 / 0.75 ≈ 1.33. Dragons keep the base value, because
        // dividing by 1 leaves it unchanged, and so does a squad without a source.
        float MoveDuration = GlobalMovementCooldown;
        if (ThisIsDragon)
            MoveDuration /= 1f;
        else if (data.FromSquad)
            MoveDuration /= data.FromSquad.MyTile.MovementSpeedMultiplier * 0.5f + MyTile.MovementSpeedMultiplier * 0.5f;

        if (data.FromSquad)
        {
            Vector3 StartVector = data.FromSquad.transform.position;

            // The ranged cooldown and series counters and the exhaustion and regeneration flags
            // are copied, so the new squad continues the source's distant-attack state instead of
            // starting fresh. This happens only when both squads have an active distant-attack
            // component.
            CYESquadDistantAttacks DA = GetActiveDistantAttacks();
            CYESquadDistantAttacks FromDA = data.FromSquad.GetActiveDistantAttacks();

            if (DA && FromDA)
            {
                DA.TickCounterForDistantAttackCooldown = FromDA.TickCounterForDistantAttackCooldown;
                DA.TickCounterForDistantAttackSeries = FromDA.TickCounterForDistantAttackSeries;
                DA.IsExhausted = FromDA.IsExhausted;
                DA.IsDuringRegeneration = FromDA.IsDuringRegeneration;
            }

            // The visual move starts from the source's flag rather than from the source's
            // position. The source gives up its flag object only when it is killed or has no
            // people in either list, meaning the whole squad moved; otherwise the source keeps its
            // flag.
            if (data.FromSquad.SquadFlag)
            {
                StartVector = data.FromSquad.SquadFlag.transform.position;

                if (!data.Flag)
                {
                    if (data.FromSquad.IsKilled || (data.FromSquad.People.Count <= 0 && data.FromSquad.InactivePeople.Count <= 0))
                    {
                        data.Flag = data.FromSquad.SquadFlag;
                        data.FromSquad.SquadFlag = null;
                    }
                }
            }
            // When taking over a flag, any flag this squad already had goes back to the pool, or
            // is destroyed when there is no pool manager. The taken flag is then reparented under
            // this squad, and its move time and lifetime are copied from the source.
            // FlagTextElements is rebuilt from the new flag's Text children.
            if (data.Flag)
            {
                if (SquadFlag)
                {
                    if (CYEPoolManager.Get())
                    {
                        CYEPoolManager.Get().Push(SquadFlag.gameObject, CYEPoolManager.ObjectType.SQUAD_FLAG);
                        SquadFlag = null;
                    }
                    else
                        Destroy(SquadFlag);
                }

                SquadFlag = data.Flag;
                SquadFlag.transform.parent = transform;
                SquadFlag.transform.SetAsLastSibling();
                TimeOfMove = data.FromSquad.TimeOfMove;
                FlagLifeTime = data.FromSquad.FlagLifeTime;

                FlagTextElements.Clear();
                Text[] lines = SquadFlag.GetComponentsInChildren<Text>();
                FlagTextElements.AddRange(lines);
            }
            else
            {
                // With no flag handed over, this squad's own flag, if it has one, jumps to the
                // start point and its move timer restarts.
                if (SquadFlag)
                {
                    SquadFlag.transform.position = StartVector;
                    TimeOfMove = 0;
                }
            }

            // The source's movement-target flag is moved to this squad and the source's reference
            // is cleared, so only one squad holds it.
            if(data.FromSquad.MovementTargetSquadFlag)
            {
                SetNewMovementTargetSquadFlag(data.FromSquad.MovementTargetSquadFlag.gameObject);
                data.FromSquad.MovementTargetSquadFlag = null;
            }

            // On the story map the clickable mesh is not moved to the source's average people
            // position before the move starts.
            if (!CYEWorldController.Get().StoryMapController)
            {
                ClickableMesh.transform.position = data.FromSquad.AvargePeoplePosition;
            }
            // The clickable mesh moves to this squad's position over MoveDuration. The last two
            // arguments are the source and destination tile speed multipliers, which are forced to
            // 1 for dragons.
            CYESimpleMover ClickableMeshSimpleMover = ClickableMesh.GetComponent<CYESimpleMover>();
            CurrentMoveSpeedMult = GetCurrentSpeedMult();
            ClickableMeshSimpleMover.SetMovementSpeedMultiplier(CurrentMoveSpeedMult);
            if (ThisIsDragon)
            {
                ClickableMeshSimpleMover.BeginMove(this.gameObject.transform.position, MoveDuration, 1f, 1f);
            }
            else
            {
                ClickableMeshSimpleMover.BeginMove(this.gameObject.transform.position, MoveDuration, data.FromSquad.MyTile.MovementSpeedMultiplier, MyTile.MovementSpeedMultiplier);
            }

            // The flag's target is shifted sideways when the lookup returns more than one squad on
            // this tile. For every squad of another player, one offset of GetTailPosForBattle in x
            // and 0.2 in y is added. The x shift is + against NONE or NEUTRAL; against another
            // player it is - for PLAYER1 and + for PLAYER2, and any other owner gets no x shift.
            // Example: a PLAYER1 squad sharing the tile with one PLAYER2 squad gets (-tail, 0.2,
            // 0).
            if (SquadFlag)
            {
                List<CYESquadController> squads = CYEWorldController.Get().GetSquadAt(gameObject.transform.position, false);
                float squadSpeedMult = data.FromSquad.MyTile.MovementSpeedMultiplier;
                float destinedSpeedMult = MyTile.MovementSpeedMultiplier;
                if (ThisIsDragon)
                    squadSpeedMult = destinedSpeedMult = 1f;

                Vector3 TargetPosition = this.gameObject.transform.position;
                if (squads != null && squads.Count > 1)
                {
                    for (int i = 0; i < squads.Count; i++)
                    {
                        CYESquadController squad = squads[i];
                        if (squad.Player != Player)
                        {
                            switch (squad.Player)
                            {
                                case CYE_PLAYER.NONE:
                                case CYE_PLAYER.NEUTRAL:
                                    TargetPosition += new Vector3(GetTailPosForBattle(), 0.2f, 0);
                                    break;
                                default:
                                    switch (Player)
                                    {
                                        case CYE_PLAYER.PLAYER1:
                                            TargetPosition += new Vector3(-GetTailPosForBattle(), 0.2f, 0);
                                            break;
                                        case CYE_PLAYER.PLAYER2:
                                            TargetPosition += new Vector3(GetTailPosForBattle(), 0.2f, 0);
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                }

                // The flag gets the same speed multiplier and duration as the mesh and is
                // recoloured through a SetPlayer broadcast. Its symbol sprite is swapped to
                // SquadSymbol, and the scale animation plays only when the sprite actually
                // changed.
                CYESimpleMover FlagSimpleMover = SquadFlag.GetComponent<CYESimpleMover>();
                float flagCurrentMoveSpeedMult = GetCurrentSpeedMult();
                FlagSimpleMover.SetMovementSpeedMultiplier(flagCurrentMoveSpeedMult);
                FlagSimpleMover.BeginMove(TargetPosition, MoveDuration, squadSpeedMult, destinedSpeedMult);
                SquadFlag.BroadcastMessage("SetPlayer", Player, SendMessageOptions.DontRequireReceiver);
                CYEFlagController flagController = SquadFlag.GetComponent<CYEFlagController>();
                if (flagController && flagController.SymbolObject)
                {
                    SpriteRenderer symbolSprite = flagController.SymbolObject.GetComponent<SpriteRenderer>();
                    if (symbolSprite && symbolSprite.sprite != SquadSymbol)
                    {
                        symbolSprite.sprite = SquadSymbol;
                        flagController.DoSymbolScaleAnim();
                    }
                }
            }
        }
        Path = data.Path;

        // Both positions start at the centre of the tile under the squad. With a source squad,
        // PreviousPosition becomes the source tile's centre when moving or when the tiles differ,
        // and PreviousTile is set only when the tiles differ.
        CurrentPosition = PreviousPosition =  CYEWorldController.Get().GetTileAt(transform.position).transform.position;
        if (data.FromSquad)
        {
            DuringMovement = data.ShouldGo;
            if (DuringMovement || data.FromSquad.MyTile != MyTile)
                PreviousPosition = CYEWorldController.Get().GetTileAt(data.FromSquad.transform.position).transform.position;
            if (data.FromSquad.MyTile != MyTile)
                PreviousTile = data.FromSquad.MyTile;
        }
        // A moving squad that arrives on a tile owned by another player (not neutral) is handled
        // here, outside the story map and only for non-dragons. With MoveAndSeize on, it waits for
        // seizure when it cannot enter the next path tile. With MoveAndSeize off, the move is
        // cancelled: control, path, draw path, target flag and movement flags are all cleared.
        if (DuringMovement && !CYEWorldController.IsStoryMap && !ThisIsDragon && MyTile.Player != Player && MyTile.Player != CYE_PLAYER.NEUTRAL)
        {
            if (CYEMainConfig.Get().GameplaySettings.MoveAndSeize)
            {
                if (Path.Count > 0 && !CanEnterTile(transform.position, (Vector3)Path[0]))
                    WaitForTileSeizure = true;
            }
            else
            {
                IsDuringControll = false;
                Path.Clear();
                DrawPath.Clear();
                RemoveTargetFlag();
                DuringMovement = false;
                PathByPathFinding = false;
            }
        }

        // People are added only after the path and movement state are final, so AddPeople sees the
        // squad's final state.
        AddPeople(data.People, data.FromSquad, false, data.MovementSoundObject);

        // Status carried over from the source: the larger tile life-taking timer wins (2 and 5
        // give 5). Distant-attack, blocking and wait-for-count states are re-notified on this
        // squad, and the wait count passed in is this squad's own PeopleToSend.
        if (data.FromSquad)
        {
            LifeTakingByTileTimer = Mathf.Max(LifeTakingByTileTimer, data.FromSquad.LifeTakingByTileTimer);
            if (data.FromSquad.IsUnderDistantAttack())
                NotifyUnderDistantAttack();
            if (data.FromSquad.IsUnderBlocking())
                NotifyUnderBlocking();
            if (data.FromSquad.IsUnderBlockingDistantAttack())
                NotifyUnderBlockingDistantAttack();
            if (data.FromSquad.WaitForSquadCount)
                NotifyWaitForSquadCount(PeopleToSend);
            // This block needs both squads to hold a flag. After a full hand-over the source's
            // reference was cleared, so in that case the block is skipped. Otherwise the flag
            // snaps to the source flag's position, and the lifetime is copied only when the source
            // has no people.
            if (data.FromSquad.SquadFlag && SquadFlag)
            {
                if (data.FromSquad.People.Count + data.FromSquad.InactivePeople.Count <= 0)
                {
                    FlagLifeTime = data.FromSquad.FlagLifeTime;
                }
                SquadFlag.transform.position = data.FromSquad.SquadFlag.transform.position;
            }

            // A source with no people in either list counts as emptied. Only then, and only for
            // the same SquadType, does the movement sound object move here. The source's reference
            // is cleared so both squads do not drive one object.
            bool IsUnderBuildingAndWithoutSquad = data.FromSquad.People.Count <= 0 && data.FromSquad.InactivePeople.Count <= 0;
            if (!MovementSoundObject && data.FromSquad.MovementSoundObject && IsUnderBuildingAndWithoutSquad && data.FromSquad.SquadType == SquadType)
            {
                MovementSoundObject = data.FromSquad.MovementSoundObject;

                MovementSoundObject.transform.position = AvargePeoplePosition;
                PrevInactivePeopleHPSumValueForMovement = data.FromSquad.PrevInactivePeopleHPSumValueForMovement;
                data.FromSquad.MovementSoundObject = null;
            }

            // Sound timing and sample IDs are copied whatever happened above, so the movement
            // sound sequence carries on across the split.
            DelayForAdditionalMovementSound = data.FromSquad.DelayForAdditionalMovementSound;
            VolumeMultiplyForAdditionalMovementSound = data.FromSquad.VolumeMultiplyForAdditionalMovementSound;
            LastTimeIntervalForMovementSound = data.FromSquad.LastTimeIntervalForMovementSound;
            TimeSinceLastMovementSound = data.FromSquad.TimeSinceLastMovementSound;
            CurrentMovementSoundSampleID = data.FromSquad.CurrentMovementSoundSampleID;
            PrevMovementSoundSampleID = data.FromSquad.PrevMovementSoundSampleID;

            // The move effect transfers when the source has no inactive people, however many
            // active people it still has.
            if (!MoveEffect && data.FromSquad.MoveEffect && data.FromSquad.InactivePeople.Count <= 0)
            {
                MoveEffect = data.FromSquad.MoveEffect;
                MoveEffect.transform.parent = transform;
                data.FromSquad.MoveEffect = null;
            }

            // Boosting sparks follow only when the source is emptied; the source's reference is
            // cleared afterwards.
            if (IsUnderBuildingAndWithoutSquad && data.FromSquad.SparksFromBoostingEffect)
            {
                data.FromSquad.SparksFromBoostingEffect.SetNewParent(gameObject);
                data.FromSquad.SparksFromBoostingEffect.transform.parent = transform;
                data.FromSquad.SparksFromBoostingEffect = null;
            }
        }

        // Each person gets the squad's current combat state. A dragon squad with exactly one
        // person has that person's move offset removed from its start and destination and then
        // zeroed, so it moves on the unshifted path.
        foreach (CYESquadPersonController i in People)
        {
            i.SetCombat(DuringCombat);
            if (People.Count + InactivePeople.Count == 1 && ThisIsDragon)
            {
                i.StartPos -= i.MoveOffset;
                i.DestPos -= i.MoveOffset;
                i.MoveOffset = new Vector3(0, 0, 0);
            }
        }
        foreach (CYESquadPersonController i in InactivePeople)
        {
            i.SetCombat(DuringCombat);
            if (People.Count + InactivePeople.Count == 1 && ThisIsDragon)
            {
                i.StartPos -= i.MoveOffset;
                i.DestPos -= i.MoveOffset;
                i.MoveOffset = new Vector3(0, 0, 0);
            }
        }
        // The average position is recomputed after people are added and offsets changed.
        // IsNoneSimpleton marks unowned Peasant squads.
        CalculateAvargePeoplePosition(false);

        IsNoneSimpleton = Player == CYE_PLAYER.NONE && SquadType == "Peasant";

        // The destination tile and HP sums are refreshed last, once the path and people are final.
        RefreshDestinationTile();
        UpdateHPSum();
    }

    /// <summary>
    /// Ends combat. When there are more active people than total HP, the HP fractions are
    /// recomputed and the last active person's fraction is rounded up, then clamped to the range 0
    /// to DefaultHPFracture. For example, 0.4 becomes 1 if the config allows it, and 0 stays 0.
    /// </summary>
    public void OnFinishCombat()
    {
        if (People.Count > PeopleHPSum)
        {
            CYESquadPersonController pc = People.Last.Value;
            UpdateHPSumFractureBeforeRound();
            pc.HPFracture = Mathf.Clamp(Mathf.CeilToInt(pc.HPFracture), 0, CYEMainConfig.Get().GameplaySettings.DefaultHPFracture);
        }
        // Reorganisation is requested only on the transition out of combat; it is marked as not
        // caused by a fight, and each person's combat state is switched off.
        if (DuringCombat)
        {
            ReorganizeSquad = true;
            ReorganizeByFight = false;
            SetCombatForAllPeople(false);
        }

        DuringCombat = false;
        IsThisRealCombat = false;
        UpdateHPSum();
    }

    /// <summary>
    /// Requests a fight-driven reorganisation when the squad had moved to the side and is in real
    /// melee or under distant attack.
    /// </summary>
    void ReorganizeSquadDuringBattle()
    {
        if (MovedOnSide && (IsThisRealCombat || IsUnderDistantAttack()))
        {
            ReorganizeSquad = true;
            ReorganizeByFight = true;
        }
    }

    /// <summary>
    /// Both lists get the same value, so inactive people stay in step with active ones.
    /// </summary>
    public void SetDigForAllPeople(bool value)
    {
        foreach (CYESquadPersonController i in People)
        {
            i.SetDig(value);
        }
        foreach (CYESquadPersonController i in InactivePeople)
        {
            i.SetDig(value);
        }
    }
    public void SetCombatForAllPeople(bool value)
    {
        foreach (CYESquadPersonController i in People)
        {
            i.SetCombat(value);
        }
        foreach (CYESquadPersonController i in InactivePeople)
        {
            i.SetCombat(value);
        }
    }
    /// <summary>
    /// Does nothing while attacks are blocked. Person combat is switched on and digging off only on
    /// the transition into combat. IsThisRealCombat becomes true when another squad on the tile
    /// belongs to a different player and neither side has CanMeleeWithHis set; the loop stops at
    /// the first match.
    /// </summary>
    public void OnBeginCombat()
    {
        if (IsAttackBlocked)
            return;
        MovedOnSide = false;
        if (!DuringCombat)
        {
            SetCombatForAllPeople(true);
            SetDigForAllPeople(false);
        }
        DuringCombat = true;
        IsThisRealCombat = false;
        for (int i = 0; i < MyTile.SquadsList.Count; i++)
        {
            if (MyTile.SquadsList[i] == this)
                continue;
            if (MyTile.SquadsList[i].Player != Player)
            {
                if (!MyTile.SquadsList[i].CanMeleeWithHis && !CanMeleeWithHis)
                {
                    IsThisRealCombat = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Pulls a flag from the pool, places it at the squad, colours it for Player and sets its
    /// symbol. The flag is not assigned to SquadFlag here. Returns null when there is no pool
    /// manager or the pool returns nothing.
    /// </summary>
    public CYEFlagController SpawnSquadFlag()
    {
        CYEFlagController FlagController = null;
        GameObject FlagObject = null;
        if (CYEPoolManager.Get())
            FlagObject = CYEPoolManager.Get().Pull(CYEPoolManager.ObjectType.SQUAD_FLAG, CYE_PLAYER.MAX);

        if (FlagObject)
        {
            FlagObject.transform.position = gameObject.transform.position;
            FlagObject.BroadcastMessage("SetPlayer", Player, SendMessageOptions.DontRequireReceiver);
            FlagController = FlagObject.GetComponent<CYEFlagController>();
            if (FlagController.SymbolObject && FlagController.SymbolObject)
            {
                SpriteRenderer symbolSprite = FlagController.SymbolObject.GetComponent<SpriteRenderer>();
                if (symbolSprite && symbolSprite.sprite != SquadSymbol)
                {
                    symbolSprite.sprite = SquadSymbol;
                    FlagController.DoSymbolScaleAnim();
                }
            }
        }
        return FlagController;
    }

    /// <summary>
    /// The line drawer is updated with the new owner first. When the owner actually changes during
    /// player control, the active drag is cancelled and the input released. The flag and every
    /// person then receive the new player.
    /// </summary>
    public void SetPlayer(CYE_PLAYER newPlayer)
    {
        UpdateLineDrawer(newPlayer);
        if (Player != newPlayer)
        {
            if (IsDuringControll && CurrentInput != null)
            {
                CurrentInput.CancelDrag();
                CurrentInput = null;
            }
        }
        Player = newPlayer;
        if (SquadFlag)
        {
            SquadFlag.BroadcastMessage("SetPlayer", newPlayer, SendMessageOptions.DontRequireReceiver);
        }

        // Each list is walked from last to first, and the predecessor is saved before each call so
        // the walk does not depend on the current node afterwards.
        var lit = InactivePeople.Last;
        for (var it = lit; it != null; it = lit)
        {
            lit = it.Previous;
            CYESquadPersonController data = it.Value;
            data.SetPlayer(newPlayer);
        }
        lit = People.Last;
        for (var it = lit; it != null; it = lit)
        {
            lit = it.Previous;
            CYESquadPersonController data = it.Value;
            data.SetPlayer(newPlayer);
        }

    }

    /// <summary>
    /// Null entries are skipped here, unlike in the other per-person setters in this file.
    /// </summary>
    public void SetDistantCombat(bool value)
    {
        foreach (CYESquadPersonController i in People)
        {
            if (i != null)
                i.SetDistantCombat(value);
        }
        foreach (CYESquadPersonController i in InactivePeople)
        {
            if (i != null)
                i.SetDistantCombat(value);
        }
    }

    public void SetDefaultPersonsColor(Color newColor)
    {
        foreach (CYESquadPersonController i in People)
            i.SetDefaultPersonColor(newColor);
        foreach (CYESquadPersonController i in InactivePeople)
            i.SetDefaultPersonColor(newColor);
    }
    public void ResetDefaultPersonsColor()
    {
        foreach (CYESquadPersonController i in People)
            i.ResetDefaultPersonColor();
        foreach (CYESquadPersonController i in InactivePeople)
            i.ResetDefaultPersonColor();
    }

    public void SetLookAtDir(bool lookAt, float x = 0, float y = 0)
    {
        foreach (CYESquadPersonController i in People)
            i.SetLookAtDir(lookAt, x, y, false);
        foreach (CYESquadPersonController i in InactivePeople)
            i.SetLookAtDir(lookAt, x, y, false);
    }

    /// <summary>
    /// Hands every person over to data. Each LinkedListNode is unlinked from this squad's list and
    /// appended to the target list, so order is kept and the same node objects move. A node can
    /// belong to only one list, so Remove must come before AddLast. HP sums are recomputed first,
    /// copied to data, then zeroed, and the squad ends empty.
    /// </summary>
    public void GetPersonObjects(GetPersonObjectsData data)
    {
        UpdateHPSum();
        LinkedListNode<CYESquadPersonController> activeIt = People.First;
        for (var it = activeIt; it != null; it = activeIt)
        {
            // Next is read before Remove, because a removed node no longer reports a Next.
            activeIt = it.Next;
            CYESquadPersonController pc = it.Value;
            People.Remove(it);
            data.ActivePeople.AddLast(it);
        }

        LinkedListNode<CYESquadPersonController> inactiveIt = InactivePeople.First;
        for (var it = inactiveIt; it != null; it = inactiveIt)
        {
            inactiveIt = it.Next;
            CYESquadPersonController pc = it.Value;
            InactivePeople.Remove(it);
            data.InactivePeople.AddLast(it);
        }

        data.ActivePeopleHPSum = PeopleHPSum;
        data.InactivePeopleHPSum = InactivePeopleHPSum;

        People.Clear();
        InactivePeople.Clear();
        PeopleHPSum = 0;
        InactivePeopleHPSum = 0;
    }

    /// <summary>
    /// Sends up to amount HP along a route pathfound through the given tile indexes. It is refused
    /// when there are inactive people, when the squad is blocked by distant attack, or when any
    /// other squad on the tile has an owner other than NONE. Each consecutive pair of indexes is
    /// pathfound, and positions already in Path are skipped. Example: A, B, C gives the legs A→B
    /// and B→C, and B is added once. A single index gives no leg.
    /// </summary>
    public void MoveWithPathFinding(Vector2[] tileIndexes, float amount)
    {
        if (InactivePeople.Count > 0)
        {
            Debug.Log("Trying to MoveWithPathFinding with InactivePeople in squad!");
            return;
        }

        if (IsBlockedByDistantAttack)
            return;
        List<CYESquadController> squads = CYEWorldController.Get().GetSquadAt(gameObject.transform.position, false);
        if (squads != null)
        {
            for (int i = 0; i < squads.Count; i++)
            {
                if (squads[i] == this)
                    continue;
                if (squads[i].Player != CYE_PLAYER.NONE)
                {
                    return;
                }
            }
        }

        // The send amount is capped at current HP: an amount of 10 with PeopleHPSum 6 sends 6.
        float PeopleToSend = Mathf.Min(amount, PeopleHPSum);
        this.PeopleToSend = PeopleToSend;
        IsDuringControll = false;
        Path.Clear();
        for (int i = 0; i < tileIndexes.Length - 1; i++)
        {
            List<CYEPathVertex> path = CYEWorldController.Get().WalkingGraph.FindPath(
                tileIndexes[i], tileIndexes[i + 1], Player, 1.0f, null, 0f
            );
            for (int j = 0; j < path.Count; j++)
            {
                CYEPathVertex vertex = path[j];
                if (!Path.Contains(vertex.Vertex.Position))
                {
                    Path.Add(vertex.Vertex.Position);
                }
            }
        }

        // The squad returned by MoveAlongPath is discarded here.
        MoveAlongPath(false, CYEAISquadHelper.TASK.NONE);
        RefreshDestinationTile();
    }

    /// <summary>
    /// Works like MoveWithPathFinding but takes a ready-made path and an AI task. Another owned
    /// squad on the tile blocks the move unless it is the same player and at least one of the two
    /// is a dragon. Example: a PLAYER1 dragon sharing the tile with a PLAYER1 squad may leave; with
    /// a PLAYER2 squad it may not.
    /// </summary>
    public void MoveAlongPath(List<CYEPathVertex> path, float amount, CYEAISquadHelper.TASK task)
    {
        if (InactivePeople.Count > 0 || IsBlockedByDistantAttack)
            return;
        List<CYESquadController> squads = CYEWorldController.Get().GetSquadAt(gameObject.transform.position, false);
        if (squads != null)
        {
            for (int i = 0; i < squads.Count; i++)
            {
                if (squads[i] == this)
                    continue;
                if (squads[i].Player != CYE_PLAYER.NONE && (squads[i].Player != Player || (!squads[i].ThisIsDragon && !ThisIsDragon)))
                {
                    return;
                }
            }
        }

        float PeopleToSend = Mathf.Min(amount, PeopleHPSum);
        this.PeopleToSend = PeopleToSend;
        IsDuringControll = false;
        Path.Clear();
        for (int i = 0; i < path.Count; i++)
        {
            CYEPathVertex vertex = path[i];
            if (!Path.Contains(vertex.Vertex.Position))
            {
                Path.Add(vertex.Vertex.Position);
            }
        }
        MoveAlongPath(true, task);
    }

    /// <summary>
    /// Spreads people toward the best free neighbouring tile. The eight neighbours are scanned in
    /// the order (1,1), (-1,1), (0,1), (1,0), (-1,0), (1,-1), (-1,-1), (0,-1), and only enterable
    /// tiles are scored. A tile scores 0.1 per earlier candidate, plus 1 for the same owner as
    /// MyTile, 0.5 for NONE or 0.25 for NEUTRAL. It gets a further 1 with no building, 1.5 with no
    /// squads, 1 with no resource and 2 with no combat. Scores are written onto the tile objects'
    /// FreeDirPoints.
    /// </summary>
    public void RunAfterSpawnOrTypeChange(List<CYESquadPersonController> peopleList, bool randomDirection = false)
    {
        List<CYETileController> tileControllerList = new List<CYETileController>();
        int fakeIterator = 0;
        for (int j = 1; j >= -1; j--)
            for (int i = 2; i >= 0; i--)
            {
                int CurrentX = 0;
                if (i == 0)
                    CurrentX = 0;
                else if (i == 1)
                    CurrentX = -1;
                else if (i == 2)
                    CurrentX = 1;
                if (CurrentX == 0 && j == 0)//check tile under squad
                    continue;
                Vector3 CurrentTileVector = this.transform.position + new Vector3(CurrentX, j, 0);
                CYETileController CurrentTile = CYEWorldController.Get().GetTileControllerAt(CurrentTileVector);
                if (CurrentTile && CurrentTile.Enterable)
                {
                    CurrentTile.FreeDirPoints = fakeIterator * 0.1f;
                    if (CurrentTile.Player == MyTile.Player)
                        CurrentTile.FreeDirPoints += 1;
                    else if (CurrentTile.Player == CYE_PLAYER.NONE)
                        CurrentTile.FreeDirPoints += 0.5f;
                    else if (CurrentTile.Player == CYE_PLAYER.NEUTRAL)
                        CurrentTile.FreeDirPoints += 0.25f;
                    if (!CurrentTile.BuildingOnTile)
                        CurrentTile.FreeDirPoints += 1f;
                    if (CurrentTile.SquadsList.Count <= 0)
                        CurrentTile.FreeDirPoints += 1.5f;
                    if (!CurrentTile.ResourceOnTile)
                        CurrentTile.FreeDirPoints += 1f;
                    if (!CurrentTile.DuringCombat)
                        CurrentTile.FreeDirPoints += 2f;

                    tileControllerList.Add(CurrentTile);
                    fakeIterator++;
                }
            }

        // When no neighbour qualifies, the direction defaults to straight down. The 0.75 scale
        // puts destinations three quarters of a tile from the centre.
        Vector3 nearestVector = new Vector3(0, -1, 0);
        if (tileControllerList.Count > 0)
        {
            // The comparer sorts by descending score, truncating 100 times the difference to an
            // int (a gap of 0.25 gives 25). The order bonus makes a later-scanned tile win a tie:
            // two tiles scoring 6.5 become 6.5 and 6.6.
            tileControllerList.Sort(delegate (CYETileController a, CYETileController b)
            {
                   return (int)(100 * (b.FreeDirPoints - a.FreeDirPoints));
            });
            nearestVector = (tileControllerList[0].transform.position - MyTile.transform.position);
        }

        nearestVector *= 0.75f;

        foreach (CYESquadPersonController pers in peopleList)
        {
            Vector3 destinationForPerson = pers.transform.position;
            // With randomDirection, each person picks a tile biased toward the best one. Squaring
            // a uniform value pushes it toward 0, and only the first 75% of the list is reachable.
            // Example: with 8 tiles, a value of 0.9 gives 0.81, and floor(8 × 0.75 × 0.81) = 4.
            if (tileControllerList.Count > 0 && randomDirection)
            {
                float valueInRange = Mathf.Pow(UnityEngine.Random.value, 2f);
                int randomTileIndex = Mathf.FloorToInt(tileControllerList.Count * 0.75f * valueInRange);
                randomTileIndex = Mathf.Clamp(randomTileIndex, 0, tileControllerList.Count - 1);
                nearestVector = (tileControllerList[randomTileIndex].transform.position - MyTile.transform.position);
                nearestVector *= 0.75f;
            }

            // Diagonal offsets are divided by √2, so (0.75, 0.75) becomes about (0.53, 0.53) and
            // the distance stays 0.75. Each non-zero axis is set from the squad position plus the
            // offset, and the other axis is jittered by ±0.2. On a diagonal both branches run, so
            // only the x jitter remains.
            Vector3 offsetVector = nearestVector;
            if (offsetVector.x != 0 && offsetVector.y != 0)
                offsetVector /= Mathf.Sqrt(2);
            if (offsetVector.x != 0)
            {
                destinationForPerson.x = offsetVector.x + transform.position.x;
                destinationForPerson.y += UnityEngine.Random.Range(-0.2f, 0.2f);
            }
            if (offsetVector.y != 0)
            {
                destinationForPerson.y = offsetVector.y + transform.position.y;
                destinationForPerson.x += UnityEngine.Random.Range(-0.2f, 0.2f);
            }

            pers.BeginMoveWithoutActivationChange(destinationForPerson, 1f, 1f, 1f, false, true);
        }
    }

    /// <summary>
    /// Starts movement along a given path. Leading waypoints equal in x and y to the current
    /// position are removed from the caller's list itself. A squad with no active people moves at
    /// once only when the first waypoint is its PreviousPosition. Returns MoveAlongPath's result,
    /// or null when that call does not run.
    /// </summary>
    public CYESquadController StartMovement(List<Vector3> path, float peopleToSend, bool overrideTask = false, CYEAISquadHelper.TASK newTask = CYEAISquadHelper.TASK.NONE)
    {
        CYESquadController ShouldNotBeDestroyed = null;
        while (path.Count > 0 && (transform.position.x == path[0].x && transform.position.y == path[0].y))
            path.RemoveAt(0);

        bool ShouldMoveImmediately = true;
        if (People.Count == 0)
        {
            ShouldMoveImmediately = false;
            if (path.Count > 0)
            {
                Vector3 tile3dPos = path[0];
                if (tile3dPos.x == PreviousPosition.x && tile3dPos.y == PreviousPosition.y)
                    ShouldMoveImmediately = true;
            }
        }
        // Deferred branch: the path is stored, drawn and flagged as moving. MoveAlongPath runs
        // only when the squad is blocked or stands on a tile it does not own.
        if (!ShouldMoveImmediately || IsUnderBlocking() || MyTile.Player != Player)
        {
            WaitForTileSeizure = false;
            IsDuringControll = false;
            Path.Clear();
            foreach (Vector3 i in path)
                Path.Add(i);
            DrawPath.Clear();

            // DrawPath begins with the squad's position when there is any waypoint. Waypoints
            // within 0.01 of that start vertex are left out of the drawing but stay in Path.
            CYELineDrawer.PathVertex prev = null;
            if (Path.Count > 0)
            {
                prev = new CYELineDrawer.PathVertex();
                prev.Position = transform.position;
                prev.Correct = true;
                DrawPath.Add(prev);
            }

            for (int i = 0; i < Path.Count; i++)
            {
                CYELineDrawer.PathVertex vertex = new CYELineDrawer.PathVertex();
                vertex.Position = (Vector3)Path[i];
                vertex.Position.z = transform.position.z;
                vertex.Correct = true;
                if (prev != null)
                {
                    Vector3 diff = vertex.Position - prev.Position;
                    if (diff.magnitude <= 0.01f)
                        continue;
                }
                DrawPath.Add(vertex);
            }

            this.PeopleToSend = peopleToSend;

            DuringMovement = true;

            if (LineDrawer)
            {
                LineDrawer.SetPath(DrawPath);
            }

            if (IsUnderBlocking() || MyTile.Player != Player)
            {
                ShouldNotBeDestroyed = MoveAlongPath(overrideTask, CYEAISquadHelper.TASK.NONE);
            }
        }
        else
        {
            IsDuringControll = false;
            Path.Clear();
            foreach (Vector3 i in path)
                Path.Add(i);
            DrawPath.Clear();

            // In the immediate branch the start vertex is always added, even when the path is
            // empty, and MoveAlongPath always runs.
            CYELineDrawer.PathVertex prev = new CYELineDrawer.PathVertex();
            prev.Position = transform.position;
            prev.Correct = true;
            DrawPath.Add(prev);

            for (int i = 0; i < Path.Count; i++)
            {
                CYELineDrawer.PathVertex vertex = new CYELineDrawer.PathVertex();
                vertex.Position = (Vector3)Path[i];
                vertex.Position.z = transform.position.z;
                vertex.Correct = true;
                if (prev != null)
                {
                    Vector3 diff = vertex.Position - prev.Position;
                    if (diff.magnitude <= 0.01f)
                        continue;
                }
                DrawPath.Add(vertex);
            }

            if (LineDrawer && DrawPath.Count > 0)
            {
                LineDrawer.SetPath(DrawPath);
            }
            this.PeopleToSend = peopleToSend;

            DuringMovement = true;

            ShouldNotBeDestroyed = MoveAlongPath(overrideTask, CYEAISquadHelper.TASK.NONE);
        }
        RefreshDestinationTile();
        return ShouldNotBeDestroyed;
    }

    /// <summary>
    /// Moves to a single destination. It returns this when refused: inactive people present, a
    /// dragon set to stop while exhausted, a distant-attack block, or an owned squad on the tile
    /// unless forceToSplit is set. Otherwise Path holds only the destination, and the result is
    /// MoveAlongPath's squad, or this when that is null, so the caller never receives null.
    /// </summary>
    public CYESquadController StartMovement(Vector3 destination, float amount, bool forceToSplit = false)
    {
        if (InactivePeople.Count > 0)
        {
            Debug.Log("Trying to MoveWithPathFinding with InactivePeople in squad!");
            return this;
        }

        if (ThisIsDragon && ThisDragon.StopMovementDuringRegeneration && ThisDragon.IsExhausted)
            return this;

        if (IsBlockedByDistantAttack)
            return this;
        List<CYESquadController> squads = CYEWorldController.Get().GetSquadAt(gameObject.transform.position, false);
        if (!forceToSplit && squads != null)
        {
            for (int i = 0; i < squads.Count; i++)
            {
                if (squads[i] == this)
                    continue;
                if (squads[i].Player != CYE_PLAYER.NONE)
                {
                    return this;
                }
            }   
        }

        float PeopleToSend = Mathf.Min(amount, PeopleHPSum);
        this.PeopleToSend = PeopleToSend;
        IsDuringControll = false;
        Path.Clear();
        Path.Add(destination);

        CYESquadController ShouldNotBeDestroyed = MoveAlongPath(false, CYEAISquadHelper.TASK.NONE);
        RefreshDestinationTile();
        if (!ShouldNotBeDestroyed)
            return this;
        return ShouldNotBeDestroyed;
    }
}
