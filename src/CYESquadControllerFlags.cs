/*
 * Handles the squad's distant-attack bouncing state and places and labels its two flags: its own
 * flag (SquadFlag) and the flag marking where it is heading (MovementTargetSquadFlag).
 * StartForced/StopForced set and clear the forced source and target. Begin/Finish and
 * NewTargetSquad track the bounce in progress and, on the master client, report its start and stop
 * through CYENetArmyController. UpdateFlagText and UpdateTargetFlagText write squad HP totals into
 * the Text and TextMesh children of those flags and keep cached lists of those components between
 * calls. UpdateFlagsPositions runs each frame: it picks a spot for each flag, eases the flag
 * toward it, may cut MovementPath short and redraw the line, and removes the target flag once the
 * squad is idle.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public partial class CYESquadController : MonoBehaviour
{
    // distant attacks
    public void StartForcedDistantAttackBouncing(CYESquadDistantAttacks newSourceDistantAttack,
                                                 CYESquadController    newTarget)
    {
        // The checks use Unity's object bool conversion, so destroyed objects count as missing
        // too; either missing argument leaves the current forced state untouched.
        if (!newTarget)
            return;

        if (!newSourceDistantAttack)
            return;

        SourceDistantAttack                     = newSourceDistantAttack;
        ForcedDistantTargetSquad                = newTarget;
        // Clearing this marks a forced attack as running; StopForcedDistantAttackBouncing sets it
        // back to true.
        DistantAttackingForcedTargetSquadJustFinished = false;
    }

    public void StopForcedDistantAttackBouncing()
    {
        // The additional attack is told to stop before its component is destroyed. The field is
        // not set to null here; once Unity has destroyed the component, its bool check reads
        // false.
        if (AdditionalDistantAttack)
        {
            AdditionalDistantAttack.StopForcedAttacking ();
            Destroy (AdditionalDistantAttack);
        }

        // JustFinished is raised only when a forced source or target existed, so calling this on a
        // squad with no forced attack leaves the flag as it was.
        if (ForcedDistantTargetSquad || SourceDistantAttack)
        {
            SourceDistantAttack = null;
            ForcedDistantTargetSquad = null;
            DistantAttackingForcedTargetSquadJustFinished = true;
        }
    }

    /// <summary>
    /// Acts only when the target really changes, so repeated calls with the same squad send no
    /// extra network message.
    /// </summary>
    public void NewTargetSquadForDistantAttackBouncing(CYESquadController newTarget)
    {
        if (CurrentDistantTargetSquad != newTarget)
        {
            CurrentDistantTargetSquad = newTarget;
            // Only the master client reports the bounce, and only when a net army controller
            // exists. AdditionalDistantAttack is dereferenced here, so on the master client
            // BeginDuringDistantAttackBouncing is expected to have run first.
            if (CYENetArmyController.Get () && PhotonNetwork.isMasterClient)
            {
                CYENetArmyController.Get ().OnDistantAttackBounceStart (this,
                                                                        AdditionalDistantAttack.GetPreviousOwner (),
                                                                        newTarget);
            }
        }
    }

    public void BeginDuringDistantAttackBouncing(CYESquadDistantAttacks newAdditionalDistantAttack)
    {
        // The first attack to begin wins; later calls are ignored until
        // FinishDuringDistantAttackBouncing clears the field.
        if (!AdditionalDistantAttack)
            AdditionalDistantAttack = newAdditionalDistantAttack;
    }

    public void FinishDuringDistantAttackBouncing()
    {
        // The stop message goes out only if a bounce was in progress. CurrentDistantTargetSquad is
        // cleared in every case, so the next NewTargetSquadForDistantAttackBouncing call counts
        // any target as a change.
        if (AdditionalDistantAttack)
        {
            AdditionalDistantAttack = null;
            if (CYENetArmyController.Get () && PhotonNetwork.isMasterClient)
            {
                CYENetArmyController.Get ().OnDistantAttackBounceStop (this);
            }
        }

        CurrentDistantTargetSquad = null;
    }

    /// <summary>
    /// Shows the squad's total HP (active plus inactive people) on every Text and TextMesh under
    /// SquadFlag. Unless force_update is set, it returns early when nothing shown would change.
    /// </summary>
    public void UpdateFlagText (bool force_update = false)
    {
        // This first value is replaced after UpdateHPSum below; the early-exit test compares the
        // stored sums, not this number.
        float SquadPlayers = InactivePeopleHPSum + PeopleHPSum;

        // Skipping is only allowed when the update is not forced, the squad is not in its
        // just-reached-tile state, and the people count is between 1 and the per-squad cap.
        if (!force_update &&
            !IsJustReachTile &&
            People.Count > 0 &&
            People.Count <= CYEMainConfig.Get ().GameplaySettings.PeopleCapPerSquad)
        {
            // All four cached values must match the current ones. The call then returns only if
            // there is no flag or the flag is the same instance as last time.
            if (PeopleHPSum == LastPeopleHPSum &&
                InactivePeopleHPSum == LastInactivePeopleHPSum &&
                People.Count == LastPeopleCount &&
                InactivePeople.Count == LastInactivePeopleCount)
            {
                if (!SquadFlag || LastFlagId == SquadFlag.GetInstanceID ())
                {
                    return;
                }
            }
        }

        bool recalculate_num = false;
        // A new flag object has a new instance ID. The cached text components then belong to the
        // old flag, so all of them are dropped and collected again from the new one.
        if (SquadFlag && LastFlagId != SquadFlag.GetInstanceID ())
        {
            recalculate_num = true;
        }

        UpdateHPSum ();
        SquadPlayers = InactivePeopleHPSum + PeopleHPSum;

        // The loop walks backwards so RemoveAt does not shift elements that have not been checked
        // yet. Destroyed or inactive texts are dropped.
        for (int i = FlagTextElements.Count - 1; i >= 0; --i)
        {
            if (FlagTextElements [i] == null || !FlagTextElements [i].gameObject.activeInHierarchy || recalculate_num)
            {
                FlagTextElements.RemoveAt (i);
            }
        }

        for (int i = FlagTextMeshElements.Count - 1; i >= 0; --i)
        {
            if (FlagTextMeshElements [i] == null || !FlagTextMeshElements [i].gameObject.activeInHierarchy || recalculate_num)
            {
                FlagTextMeshElements.RemoveAt (i);
            }
        }

        if (SquadFlag)
        {
            // Components are collected only when the list is empty. New children added to a flag
            // whose list still holds valid entries are not picked up until the list empties.
            if (FlagTextElements.Count <= 0)
            {
                Text [] transform_parent = SquadFlag.GetComponentsInChildren<Text> ();
                FlagTextElements.AddRange (transform_parent);
            }

            if (FlagTextMeshElements.Count <= 0)
            {
                TextMesh [] transform_parent = SquadFlag.GetComponentsInChildren<TextMesh> ();
                FlagTextMeshElements.AddRange (transform_parent);
            }

            // The cache is refreshed only when something was actually written to. A flag without
            // text components therefore never satisfies the early exit and is checked again on
            // every call.
            if (FlagTextMeshElements.Count > 0 || FlagTextElements.Count > 0)
            {
                LastPeopleHPSum = PeopleHPSum;
                LastInactivePeopleHPSum = InactivePeopleHPSum;
                LastPeopleCount = People.Count;
                LastInactivePeopleCount = InactivePeople.Count;
            }

            // Without a flag, LastFlagId keeps its old value; the early exit copes with this
            // through its !SquadFlag test.
            LastFlagId = SquadFlag.GetInstanceID ();
        }

        // A debug option rounds fractional HP up for display. For example 12.4 shows as 13;
        // otherwise the float text "12.4" is shown.
        if (CYEMainConfig.Get ().DebugSettings.CeilingDisplayedSquadCount)
        {
            SquadPlayers = Mathf.Ceil (SquadPlayers);
        }

        foreach (Text txt in FlagTextElements)
        {
            if (txt)
            {
                txt.text = SquadPlayers.ToString ();
            }
        }

        foreach (TextMesh txt in FlagTextMeshElements)
        {
            if (txt)
            {
                txt.text = SquadPlayers.ToString ();
            }
        }
    }

    /// <summary>
    /// Empties both target-flag text caches, so the next target flag has its components collected
    /// again.
    /// </summary>
    void ClearTargetFlagTextElements ()
    {
        if (TargetFlagTextElements != null)
        {
            for (int i = TargetFlagTextElements.Count - 1; i >= 0; --i)
            {
                TargetFlagTextElements.RemoveAt (i);
            }
        }

        if (TargetFlagTextMeshElements != null)
        {
            for (int i = TargetFlagTextMeshElements.Count - 1; i >= 0; --i)
            {
                TargetFlagTextMeshElements.RemoveAt (i);
            }
        }
    }

    /// <summary>
    /// Writes onto the movement target flag how many people will end up on the target tile. It
    /// merges the counts of this player's other squads of the same type that target the same tile
    /// and hides their target flags.
    /// </summary>
    void UpdateTargetFlagText ()
    {
        if (TargetFlagTextElements != null)
        {
            for (int i = TargetFlagTextElements.Count - 1; i >= 0; --i)
            {
                if (TargetFlagTextElements [i] == null || !TargetFlagTextElements [i].gameObject.activeInHierarchy)
                {
                    TargetFlagTextElements.RemoveAt (i);
                }
            }
        }

        if (TargetFlagTextMeshElements != null)
        {
            for (int i = TargetFlagTextMeshElements.Count - 1; i >= 0; --i)
            {
                if (TargetFlagTextMeshElements [i] == null || !TargetFlagTextMeshElements [i].gameObject.activeInHierarchy)
                {
                    TargetFlagTextMeshElements.RemoveAt (i);
                }
            }
        }

        // The stale-entry removal above needs no forced flush because a change of target flag goes
        // through ClearTargetFlagTextElements.
        float SquadPlayers = InactivePeopleHPSum + PeopleHPSum;

        // When only part of the squad is sent, the shown count is capped by PeopleToSend. For
        // example, an HP total of 30 with PeopleToSend 10 shows 10.
        if (Path.Count > 0 && PeopleToSend > 0)
        {
            SquadPlayers = Mathf.Min (SquadPlayers, (float) PeopleToSend);
        }

        if (MovementTargetSquadFlag)
        {
            CYETileController flag_tile = MovementTargetSquadFlag.TileUnder;
            if (flag_tile)
            {
                bool is_await_tile = false;

                // Scans every world flag for active target flags standing on the same tile whose
                // squads share this squad's player and SquadType. This squad's own target flag
                // also matches.
                for (int i = 0; i < CYEWorldController.Get ().AllFlags.Count; i++)
                {
                    CYEFlagController flag = CYEWorldController.Get ().AllFlags[i];
                    if (flag.IsTargetFlag && 
                        flag.isActiveAndEnabled &&
                        flag.MySquad &&
                        flag.TileUnder == flag_tile &&
                        flag.MySquad.Player == Player &&
                        flag.MySquad.SquadType == SquadType)
                    {
                        if (flag.MySquad != this)
                        {
                            // Other squads' matching target flags are hidden, and their counts
                            // (capped by their own PeopleToSend when moving) are added, so only
                            // one merged number is shown.
                            flag.SetVisible (false);
                            if (flag.MySquad && flag.MySquad.Path.Count>0 && flag.MySquad.PeopleToSend > 0)
                            {
                                SquadPlayers += (float) Mathf.Min (flag.MySquad.InactivePeopleHPSum + flag.MySquad.PeopleHPSum,
                                                flag.MySquad.PeopleToSend);
                            }
                            else
                            {
                                SquadPlayers += flag.MySquad.InactivePeopleHPSum + flag.MySquad.PeopleHPSum;
                            }
                        }

                        // Any matching flag still visible, this squad's own included, means a flag
                        // is already showing on the tile. Only when none is visible is this
                        // squad's target flag turned back on.
                        if (flag.IsVisible)
                        {
                            is_await_tile = true;
                        }
                    }
                }

                if (!is_await_tile)
                {
                    MovementTargetSquadFlag.SetVisible (true);
                }
            }

            // Components are collected only when the list is empty, as in UpdateFlagText.
            if (TargetFlagTextElements.Count <= 0)
            {
                Text [] transform_parent = MovementTargetSquadFlag.GetComponentsInChildren<Text> ();
                TargetFlagTextElements.AddRange (transform_parent);
            }

            if (TargetFlagTextMeshElements.Count <= 0)
            {
                TextMesh [] transform_parent = MovementTargetSquadFlag.GetComponentsInChildren<TextMesh> ();
                TargetFlagTextMeshElements.AddRange (transform_parent);
            }

            if (CYEMainConfig.Get ().DebugSettings.CeilingDisplayedSquadCount)
            {
                SquadPlayers = Mathf.Ceil (SquadPlayers);
            }

            // The merged total is clamped to the per-squad cap. For example, 27 with a cap of 20
            // shows 20.
            if (SquadPlayers > CYEMainConfig.Get ().GameplaySettings.PeopleCapPerSquad)
            {
                SquadPlayers = CYEMainConfig.Get ().GameplaySettings.PeopleCapPerSquad;
            }

            if (TargetFlagTextElements != null)
            {
                foreach (Text txt in TargetFlagTextElements)
                {
                    if (txt)
                        txt.text = SquadPlayers.ToString ();
                }
            }

            if (TargetFlagTextMeshElements != null)
            {
                foreach (TextMesh txt in TargetFlagTextMeshElements)
                {
                    if (txt)
                        txt.text = SquadPlayers.ToString ();
                }
            }
        }
        else
        {
            // Without a target flag, the cached components are dropped so a later target flag
            // starts from an empty cache.
            ClearTargetFlagTextElements ();
        }
    }

    /// <summary>
    /// Runs every frame. It eases SquadFlag toward one of four placements, sets its height and draw
    /// order, then positions, stacks, tilts and fades MovementTargetSquadFlag, and can trim
    /// MovementPath.
    /// </summary>
    void UpdateFlagsPositions ()
    {
        bool in_action = false;
        bool is_moving = false;

        // When time is paused, deltaTime is 0. Falling back to unscaled time keeps the flags
        // easing.
        float dt = Time.deltaTime;
        if (dt <= 0.0f)
            dt = Time.unscaledDeltaTime;

        // The flag may be moved off the squad once the squad has people or has just reached a
        // tile, and either its player is human-controlled or more than 0.5 s have passed since it
        // reached the tile.
        CanOffsetFlagBecauseTimeSinceReachTile = false;
        if ((IsJustReachTile || People.Count > 0) &&
            (((int) Player == (int) CYE_PLAYER.PLAYER1 &&
              CYEWorldController.Get ().IsHumanArmyControllerForPlayer1) ||
             (Player == CYE_PLAYER.PLAYER2 &&
              CYEWorldController.Get ().IsHumanArmyControllerForPlayer2) ||
             TimeSinceReachTile > 0.5f))
        {
            CanOffsetFlagBecauseTimeSinceReachTile = true;
        }

        // Cosine of the world swing phase, between -1 and 1. Scaled by 15, it gives the target
        // flag's tilt in degrees while it marks a path.
        float move_flags_dt = Mathf.Cos (CYEWorldController.Get ().FlagsSwingDelta * Mathf.PI * 2);

        if (SquadFlag && SquadTile)
        {
            Vector3 SquadPosition = new Vector3 ();

            // An idle squad with people restarts the movement blend timer.
            if (!DuringMovement && Path.Count <= 0 && People.Count > 0)
            {
                TimeOfMove = 0;
            }

            bool other_squad_in_tile = false;
            // Set when any squad of another player shares the tile; the placements below mirror
            // the flag to avoid overlapping it.
            for (int j = 0; j < SquadTile.SquadsList.Count; j++)
            {
                if (SquadTile.SquadsList[j].Player != Player)
                {
                    other_squad_in_tile = true;
                    break;
                }
            }

            Vector3 TilePosition = SquadTile.SpritePosition;

            // First placement: at the building's banner when a building occupies the tile and the
            // squad has settled there, is fighting or is blocked. A selected squad or a dragon
            // never takes this placement.
            if (SquadTile.BuildingOnTile && !IsSelected &&
                ((People.Count > 0 && CanOffsetFlagBecauseTimeSinceReachTile) ||
                 IsDuringCombat || IsUnderBlocking ()) &&
                !ThisIsDragon)
            {
                TimeOfMove = 0;

                Vector3 real_banner = SquadTile.BuildingOnTile.GetRealBannerPosition ();

                Vector3 Position2 = SquadTile.BuildingOnTile.BannerPosition + SquadTile.transform.position;

                // Mirror about the tile sprite's x: x' = tx - (x - tx). For example, with the tile
                // at 2.0 and the banner at 2.3, the flag goes to 1.7, leaving the other side for
                // the opposing flag.
                if ((int) Player == (int) CYE_PLAYER.PLAYER1)
                {
                    if (other_squad_in_tile)
                    {
                        Position2.x = TilePosition.x - (Position2.x - TilePosition.x);
                    }
                }

                SquadPosition = Position2 + FlagPosOffset;
                // Lerp with dt*5 moves the flag a fixed share of the remaining distance each
                // frame, giving an ease-out. FlagPosOffset is added after the blend.
                SquadFlag.transform.position = Vector3.Lerp (SquadFlag.transform.position, Position2, dt * 5) + FlagPosOffset;

                is_moving = true;
            }
            else if ((TalkCloud || MyTile.ResourceOnTile || IsResourcesExtracting || EnemyIsDragon ||
                      (SquadTile.SquadsList.Count > 1 &&
                      (SquadTile.SquadsList[0].TalkCloud ||
                        SquadTile.SquadsList[1].TalkCloud ||
                            IsDuringCombat ||
                                other_squad_in_tile ||
                                    OtherIsMyDragon))) &&
                     ((People.Count > 0 && CanOffsetFlagBecauseTimeSinceReachTile) ||
                      other_squad_in_tile || IsDuringCombat))
            {
                // Second placement: the default flag offset from the tile. It applies when
                // something else occupies the tile visually (talk cloud, resource, extraction,
                // dragon, another squad or combat) and the squad has settled or is fighting.
                TimeOfMove = 0;

                Vector3 Position2 = CYEMainConfig.Get ().GraphicsSettings.GetDefaultFlagOffset () + SquadTile.transform.position;

                // Player 1 mirrors when an opponent shares the tile. Player 2 mirrors when one of
                // the first two squads on the tile has no player.
                if ((int) Player == (int) CYE_PLAYER.PLAYER1 && other_squad_in_tile)
                {
                    Position2.x = TilePosition.x - (Position2.x - TilePosition.x);
                }
                else if ((int) Player == (int) CYE_PLAYER.PLAYER2 && SquadTile.SquadsList.Count > 1 && 
                         (SquadTile.SquadsList [0].Player == CYE_PLAYER.NONE || SquadTile.SquadsList [1].Player == CYE_PLAYER.NONE))
                {
                    Position2.x = TilePosition.x - (Position2.x - TilePosition.x);
                }

                // Dragons mirror again. If a player mirror already happened, the two mirrors about
                // the same x cancel out and the flag returns to its unmirrored side.
                if (ThisIsDragon || EnemyIsDragon)
                {
                    Position2.x = TilePosition.x - (Position2.x - TilePosition.x);
                }

                SquadPosition = Position2 + FlagPosOffset;
                SquadFlag.transform.position = Vector3.Lerp (SquadFlag.transform.position, Position2, dt * 5) + FlagPosOffset;

                is_moving = true;
            }
            else if (!DuringCombat &&
                     ((People.Count <= 0 && DuringMovement) || // if moving out
                      !CanOffsetFlagBecauseTimeSinceReachTile ||
                      IsSelected ||
                      (SquadTile.Player != Player && SquadTile.Player != CYE_PLAYER.NEUTRAL && !SquadTile.BuildingOnTile && !SquadTile.ResourceOnTile) ||
                      (!DuringMovement && People.Count <= 0 && (AvargePeoplePosition - transform.position).magnitude > 0.5f) ||
                      (DuringMovement && Path.Count > 0 && !IsUnderBlocking () && !WaitForSquad)))
            {
                // Third placement: the flag follows the people while they move out, are unsettled,
                // selected, or stand on enemy ground. TimeOfMove grows with dt, and once clamped
                // to 1 the blend reaches the raised position after one second.
                TimeOfMove += dt;

                // The raised spot sits 0.06 below the people's average position plus the flag
                // animation height; PeoplePosition below is the same spot without the animation
                // height.
                Vector3 Position2 = AvargePeoplePosition + new Vector3 (0, -0.06f, 0) + new Vector3 (0.0f, FlagAnimHeightPos, 0);

                SquadPosition = Vector3.Lerp (AvargePeoplePosition, Position2, Mathf.Clamp (TimeOfMove, 0, 1)) + FlagPosOffset;

                Vector3 PeoplePosition = AvargePeoplePosition + new Vector3 (0, -0.06f, 0);
                if (ThisIsDragon)
                {
                    Position2 += CYEMainConfig.Get ().GraphicsSettings.GetDefaultFlagOffset ();
                    PeoplePosition += CYEMainConfig.Get ().GraphicsSettings.GetDefaultFlagOffset ();
                    if (SquadTile.SquadsList.Count > 1)
                    {
                        // On a shared tile a dragon subtracts twice the offset's x, which moves
                        // the offset to the opposite side of the people.
                        Position2.x -= CYEMainConfig.Get ().GraphicsSettings.GetDefaultFlagOffset ().x * 2;
                        PeoplePosition.x -= CYEMainConfig.Get ().GraphicsSettings.GetDefaultFlagOffset ().x * 2;
                    }
                }

                // The inner lerp eases toward the people, and the outer lerp blends that toward
                // the raised spot by the clamped move time.
                SquadFlag.transform.position = Vector3.Lerp (Vector3.Lerp (SquadFlag.transform.position, PeoplePosition, dt * 5), Position2, Mathf.Clamp (TimeOfMove, 0, 1)) + FlagPosOffset;

                in_action = true;
            }
            else
            {
                // Fallback placement: the squad's own position plus the default flag offset,
                // mirrored for a dragon sharing its tile.
                TimeOfMove = 0;

                Vector3 Position2 = transform.position + CYEMainConfig.Get ().GraphicsSettings.GetDefaultFlagOffset ();

                if (ThisIsDragon && SquadTile.SquadsList.Count > 1)
                {
                    Position2.x = TilePosition.x - (Position2.x - TilePosition.x);
                }

                SquadPosition = Position2 + FlagPosOffset;
                SquadFlag.transform.position = Vector3.Lerp (SquadFlag.transform.position, Position2, dt * 5) + FlagPosOffset;

                is_moving = true;
            }

            // DestPosition is where the flag is heading. The target-flag stacking below compares
            // against it rather than the current eased position.
            SquadFlag.DestPosition = SquadPosition;

            // Height above the base: 0.08 when selected, 0.06 while following people, else 0, plus
            // the animation height.
            Vector3 LocalPos = new Vector3 (0, (IsSelected ? 0.08f : (in_action ? 0.06f : 0)) + FlagAnimHeightPos, 0);

            // Raises the flag 0.44 when it stands within half a unit to the right of the centre of
            // a tile holding an unoccupied building. For example, a tile at x=3 with the flag at
            // 3.2 is raised; a flag at 3.6 is not.
            if (SquadTile.BuildingOnTile && !SquadTile.BuildingOnTile.HasSquad)
            {
                if (SquadPosition.x > SquadTile.transform.position.x)
                {
                    if (SquadPosition.x < (float) SquadTile.transform.position.x + 0.5f)
                    {
                        LocalPos.y += 0.44f;
                    }
                }
            }

            SquadFlag.LocalPositionOffset = Vector3.Lerp (SquadFlag.LocalPositionOffset, LocalPos, dt * 5);

            // Chooses whether the flag draws above other content. SetToBeOver is called only when
            // the result changes from the previous frame.
            int ShouldFlagBeOver = (IsSelected || 
                                   (SquadFlag.TileUnder && SquadFlag.TileUnder.ResourceOnTile) ||
                                   ((is_moving || in_action) && (IsJustReachTileCount > 0 || (Path.Count <= 0 && SquadFlag.TileUnder == SquadTile)) || 
                                    (InactivePeople.Count > 0 && !in_action && SquadPosition.y != SquadFlag.transform.position.y))
                                    ) ? 1 : 0;
            if (ShouldFlagBeOver != PrevShouldFlagBeOver)
            {
                SquadFlag.SetToBeOver (ShouldFlagBeOver > 0);
                PrevShouldFlagBeOver = ShouldFlagBeOver;
            }
        }

        ShowTargetFlag = true;

        if (MovementTargetSquadFlag)
        {
            Vector3 TilePosition = MovementTargetSquadFlag.transform.position;
            bool TargetIsPath = false;

            // Walks MovementPath until it meets a tile holding an idle, living squad of this
            // player with a different SquadType. Completed helper-morph buildings of this player
            // do not stop the walk. UpperPoint ends on the last point before that tile.
            if (MovementPath.Count > 0)
            {
                TargetIsPath = true;

                Vector3 UpperPoint = TilePosition = (Vector3) MovementPath [0];
                int UpperPointIndex = -1;

                for (int i = 0; i < MovementPath.Count; i++)
                {
                    bool find_squad_with_other_type = false;
                    TilePosition = (Vector3) MovementPath [i];
                    CYETileController tile_to_check = CYEWorldController.Get ().GetTileControllerAt (TilePosition);
                    if (tile_to_check && tile_to_check.SquadsList.Count > 0)
                    {
                        bool is_helper_morph_building = tile_to_check.Player == Player && 
                                                        tile_to_check.BuildingOnTile && 
                                                        !tile_to_check.BuildingOnTile.Incomplete && 
                                                        tile_to_check.BuildingOnTile.HelperSquadMorph;

                        if (!is_helper_morph_building)
                        {
                            foreach (CYESquadController squad in tile_to_check.SquadsList)
                            {
                                if (squad && squad != this &&
                                    !squad.IsKilled &&
                                    squad.Path.Count <= 0 &&
                                    squad.Player == Player &&
                                    squad.SquadType != SquadType)
                                {
                                    find_squad_with_other_type = true;
                                    UpperPointIndex = i;
                                    break;
                                }
                            }
                        }
                    }

                    if (find_squad_with_other_type)
                        break;

                    UpperPoint = TilePosition;
                }

                // Trims from the end down to and including the blocking index. For example, a
                // 5-point path blocked at index 2 keeps points 0 and 1. Index 0 is never trimmed
                // because the test needs an index above 0.
                if (UpperPointIndex > 0)
                {
                    for (int i = MovementPath.Count - 1; i >= 0; --i)
                    {
                        MovementPath.RemoveAt (i);
                        if (i == UpperPointIndex)
                            break;
                    }

                    // The drawn line is rebuilt from Path, not MovementPath. It starts at the
                    // squad's position and drops path points within 0.01 of that start so the line
                    // has no zero-length segment.
                    DrawPath.Clear ();
                    CYELineDrawer.PathVertex first_pv = null;
                    if (Path.Count > 0)
                    {
                        first_pv = new CYELineDrawer.PathVertex ();
                        first_pv.Position = transform.position;
                        first_pv.Correct = true;
                        DrawPath.Add (first_pv);
                    }

                    for (int i = 0; i < Path.Count; i++)
                    {
                        CYELineDrawer.PathVertex pv = new CYELineDrawer.PathVertex ();
                        pv.Position = (Vector3) Path[i];
                        pv.Position.z = transform.position.z;
                        pv.Correct = true;

                        if (first_pv != null)
                        {
                            if ((pv.Position - first_pv.Position).magnitude <= 0.01f)
                            {
                                continue;
                            }
                        }

                        DrawPath.Add (pv);
                    }

                    if (LineDrawer)
                    {
                        LineDrawer.SetPath (DrawPath);
                    }
                }

                TilePosition = UpperPoint;
            }
            else
            {
                // Without a path, the target flag marks the squad's own position.
                TargetIsPath = false;
                TilePosition = transform.position;
            }

            CYETileController target_tile = CYEWorldController.Get ().GetTileControllerAt (TilePosition);

            MovementTargetSquadFlag.TileUnder = target_tile;

            bool squads_other_is_mine = false;
            bool squad_exists_and_other = false;

            if (target_tile)
            {
                // Records whether the target tile holds any other player's squad, and separately
                // any other squad of this player.
                for (int i = 0; i < target_tile.SquadsList.Count; i++)
                {
                    if (target_tile.SquadsList[i].Player != Player)
                    {
                        squad_exists_and_other = true;
                    }
                    else if (target_tile.SquadsList [i].Player == Player && target_tile.SquadsList [i] != this)
                    {
                        squads_other_is_mine = true;
                    }
                }

                MovementTargetSquadFlag.SetToBeOver (target_tile.ResourceOnTile || in_action);
            }

            // The target stays marked as a path end only when it is an empty, non-neutral tile of
            // another player with no other player's squad on it. Every other case drops the path
            // look and may shift the flag to the default offset.
            if (TargetIsPath &&
                target_tile &&
                target_tile.Player != Player &&
                target_tile.Player != CYE_PLAYER.NEUTRAL &&
                !squad_exists_and_other && 
                !target_tile.BuildingOnTile && 
                !target_tile.ResourceOnTile)
            {
            }
            else
            {
                TargetIsPath = false;

                if ((CanOffsetFlagBecauseTimeSinceReachTile && Path.Count <= 0 && !in_action) ||
                    (MyTile == target_tile && (MyTile.Player == Player || MyTile.Player == CYE_PLAYER.NEUTRAL)) ||
                    squad_exists_and_other || squads_other_is_mine ||
                    (target_tile && (target_tile.BuildingOnTile || target_tile.ResourceOnTile)))
                {
                    TilePosition += CYEMainConfig.Get ().GraphicsSettings.GetDefaultFlagOffset ();
                }
            }

            if (target_tile)
            {
                // Mirroring follows the same rules as the squad flag. In addition, a tile holding
                // only a single other-player squad always mirrors.
                bool need_reverse = (int) Player == (int) CYE_PLAYER.PLAYER1 && squad_exists_and_other;
                bool need_reverse_for_p2 = Player == CYE_PLAYER.PLAYER2 && target_tile.SquadsList.Count > 1 &&
                    (
                        (target_tile.SquadsList [0].Player == CYE_PLAYER.NONE && !target_tile.SquadsList [0].ThisIsDragon) ||
                        (target_tile.SquadsList [1].Player == CYE_PLAYER.NONE && !target_tile.SquadsList [1].ThisIsDragon)
                    );

                if (need_reverse ||
                    need_reverse_for_p2 ||
                    (squad_exists_and_other && target_tile.SquadsList.Count == 1))
                {
                    TilePosition.x = target_tile.SpritePosition.x - (TilePosition.x - target_tile.SpritePosition.x);
                }
            }

            // A freshly created target flag snaps into place instead of sliding in from wherever
            // it was.
            if (JustCreatetNewTargetFlag)
                MovementTargetSquadFlag.transform.position = TilePosition;
            else
                MovementTargetSquadFlag.transform.position = Vector3.Lerp (MovementTargetSquadFlag.transform.position, TilePosition, dt * 5);

            MovementTargetSquadFlag.DestPosition = TilePosition;

            Vector3 LocalPos2 = new Vector3 (0, 0, 0);

            // Gathers visible flags already on the target tile, excluding this squad's own flag,
            // whose destinations lie within 0.2 in x, so the target flag can be stacked above
            // them.
            bool has_other_is_target_squad = false;
            bool has_opponent_watchtower = false;
            float tiles_offset_up = 0.0f;
            int tiles_are_target_squad_count = 0;
            CYETileController movement_tile_under = MovementTargetSquadFlag.TileUnder;
            if (movement_tile_under)
            {
                foreach (CYEFlagController flag in CYEWorldController.Get ().AllFlags)
                {
                    float check_dest_offs = Mathf.Abs(flag.DestPosition.x - MovementTargetSquadFlag.DestPosition.x);
                    if (flag.IsVisible &&
                        flag.isActiveAndEnabled &&
                        flag.MySquad &&
                        flag.TileUnder &&
                        flag.TileUnder == movement_tile_under &&
                        flag != SquadFlag &&
                        check_dest_offs <= 0.2f)
                    {
                        // Counts non-target flags, and target flags of a different squad type
                        // whose TimeStampSinceLastReset is lower than this target flag's.
                        if ((flag.MySquad.SquadType != SquadType &&
                             MovementTargetSquadFlag.TimeStampSinceLastReset > flag.TimeStampSinceLastReset) ||
                            !flag.IsTargetFlag)
                        {
                            // The target flag itself is skipped here, and it loses the path swing.
                            if (flag == MovementTargetSquadFlag)
                            {
                                TargetIsPath = false;
                                continue;
                            }

                            if (flag.IsWatchtower)
                            {
                                has_opponent_watchtower = true;
                            }

                            if (flag.VisualPartsObject)
                            {
                                // Adds each counted flag's visual height above its tile and eases
                                // that flag's tilt back toward 0 so stacked flags stand upright.
                                tiles_offset_up += flag.VisualPartsObject.transform.localPosition.y - flag.TileUnder.SpriteLocalPosition.y;
                                Vector3 rotate_release = flag.VisualPartsObject.transform.localEulerAngles;
                                rotate_release.z = Mathf.LerpAngle (rotate_release.z, 0, dt * 10);
                                flag.VisualPartsObject.transform.localEulerAngles = rotate_release;
                            }

                            ++tiles_are_target_squad_count;
                            has_other_is_target_squad = true;
                        }
                    }
                }
            }

            bool need_check_to_show_target_flag = true;

            if (target_tile)
            {
                bool target_tile_want_rotate = target_tile.BuildingOnTile && !target_tile.BuildingOnTile.HasSquad;

                if (has_other_is_target_squad)
                {
                    // With more than one flag beneath it, the stack offset is computed as for one
                    // and the target flag is hidden.
                    if (tiles_are_target_squad_count > 1)
                    {
                        tiles_are_target_squad_count = 1;
                        need_check_to_show_target_flag = false;
                        ShowTargetFlag = false;
                    }
                    else
                    {
                        need_check_to_show_target_flag = true;
                    }

                    // Example: one flag below with a visual height of 0.1 gives 0.64+0.1=0.74 of
                    // local lift and a 0.04 world raise. DestPosition was reassigned earlier in
                    // this call, so the raise does not accumulate across frames.
                    LocalPos2.y += 0.64f * (float) tiles_are_target_squad_count + tiles_offset_up;
                    MovementTargetSquadFlag.transform.position = MovementTargetSquadFlag.DestPosition +=
                        new Vector3 (0, 0.02f + 0.02f * (float) tiles_are_target_squad_count, 0);

                    if (has_opponent_watchtower)
                    {
                        LocalPos2.y += 0.3f;
                    }
                }

                // Same 0.44 raise as the squad flag gets near an unoccupied building.
                if (target_tile_want_rotate)
                {
                    if (MovementTargetSquadFlag.DestPosition.x > target_tile.transform.position.x)
                    {
                        if (MovementTargetSquadFlag.DestPosition.x < (float) target_tile.transform.position.x + 0.5f)
                        {
                            LocalPos2.y += 0.44f;
                        }
                    }
                }
            }

            if (MovementTargetSquadFlag.VisualPartsObject)
            {
                // A path end swings between -15 and 15 degrees with the world phase; otherwise the
                // tilt eases to 0.
                if (TargetIsPath)
                {
                    Vector3 ForwardRotation = MovementTargetSquadFlag.VisualPartsObject.transform.localEulerAngles;
                    ForwardRotation.z = Mathf.LerpAngle (ForwardRotation.z, move_flags_dt * 15, Mathf.Clamp (dt * 10, 0, 1));
                    MovementTargetSquadFlag.VisualPartsObject.transform.localEulerAngles = ForwardRotation;
                }
                else
                {
                    Vector3 ForwardRotation = MovementTargetSquadFlag.VisualPartsObject.transform.localEulerAngles;
                    ForwardRotation.z = Mathf.LerpAngle (ForwardRotation.z, 0, dt * 10);
                    MovementTargetSquadFlag.VisualPartsObject.transform.localEulerAngles = ForwardRotation;
                }
            }

            if (need_check_to_show_target_flag)
            {
                ShowTargetFlag = true;
            }

            Vector3 flag_pos_1 = MovementTargetSquadFlag.transform.position;
            flag_pos_1.z = SquadFlag.transform.position.z;

            // A target flag sitting on the squad flag (within 0.01) would duplicate it, so it is
            // hidden.
            float dist_btw_target_and_cf_flag = (flag_pos_1 - SquadFlag.transform.position).magnitude;
            if (dist_btw_target_and_cf_flag < 0.01f)
            {
                ShowTargetFlag = false;
            }

            if (target_tile)
            {
                // Opacity grows with the distance from the squad flag, normalised by the default
                // offset length clamped to 0.0001..1 and capped at 0.75. For example, an offset
                // length of 0.5 and a distance of 0.25 give 0.5*0.75=0.375.
                float max_dist_hide = Mathf.Clamp (CYEMainConfig.Get ().GraphicsSettings.GetDefaultFlagOffset ().magnitude,
                                                   0.0001f, 1.0f);
                Vector3 flag_pos_3 = SquadFlag.transform.position;
                flag_pos_3.z = MovementTargetSquadFlag.transform.position.z;

                float dist_btw_target_and_cf_flag2 = (flag_pos_3 - MovementTargetSquadFlag.transform.position).magnitude;
                float dist_btw_target_and_cf_flag_first = Mathf.Clamp (dist_btw_target_and_cf_flag2 / max_dist_hide,
                                                                       0, 1);

                // While the people act on their own target tile, the flag also fades as it nears
                // that tile's default flag spot, reaching full effect 0.2 away.
                if (in_action &&
                    MyTile == target_tile &&
                    People.Count > 0)
                {
                    float max_dist_hide_for_norm = 0.2f;
                    Vector3 flag_pos_2 = MovementTargetSquadFlag.transform.position;
                    flag_pos_2.z = target_tile.transform.position.z;

                    float dist_btw_target_and_cf_ffag_target =
                        (flag_pos_2 - (target_tile.transform.position + CYEMainConfig.Get ().GraphicsSettings.GetDefaultFlagOffset ())).magnitude;
                    dist_btw_target_and_cf_flag_first = dist_btw_target_and_cf_flag_first * Mathf.Clamp (dist_btw_target_and_cf_ffag_target / max_dist_hide_for_norm, 0, 1);
                }

                MovementTargetSquadFlag.SetOpacity (dist_btw_target_and_cf_flag_first * 0.75f, true);
            }

            // Stacked target flags ease their lift faster (rate 7 instead of 5).
            MovementTargetSquadFlag.LocalPositionOffset = Vector3.Lerp (MovementTargetSquadFlag.LocalPositionOffset, LocalPos2 + new Vector3 (0.0f, FlagAnimHeightPos, 0), dt * (has_other_is_target_squad ? 7 : 5));
            
            // Once the squad stands still with people and no path, and is not following its people
            // (or is under control), the target flag is no longer needed and is removed.
            if (!DuringMovement && Path.Count <= 0 && (!in_action || IsDuringControll) && People.Count > 0)
            {
                RemoveTargetFlag ();
            }
        }
    }
}
