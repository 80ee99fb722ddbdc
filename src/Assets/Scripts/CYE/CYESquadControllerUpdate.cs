/*
 * Runs one squad's per-frame logic. It does nothing while the game is paused or the squad has no
 * tile. Otherwise it expires short-lived status flags through frame counters, prunes finished
 * boosters and steps the squad along its path. It then chooses how the squad's people stand on the
 * tile: a side-by-side battle layout, building or extracting spots, or back at the centre. Next it
 * drives the dust effect, voice-over and melee sound from the squad's current activity, and
 * manages bounce distant attacks copied from squads that fire at it. State is carried between
 * frames in fields such as MovedOnSide, ReorganizeSquad, SquadsAtTile and the Was...VoiceStart
 * flags.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

    /// <summary>
    /// Squad object.
    /// </summary>
	public partial class CYESquadController : MonoBehaviour {

        #region MonoBehaviour callbacks

		/// <summary>
		/// Update() called every frame.
		/// </summary>
		void Update () {
			// A zero or negative time scale freezes everything below, including the flag counters,
			// so every flag keeps its value through a pause.
			if (Time.timeScale <= 0)
				return;

			// Almost every step below reads MyTile's squad lists, owner or building, so nothing
			// runs without a current tile.
			if (!MyTile)
				return;

			// This call repeats on every frame while WaitForSquadCount stays set, each time with
			// the current PeopleToSend.
			if (WaitForSquadCount)
				NotifyWaitForSquadCount(PeopleToSend);

            RefreshDestinationTile();
            
            // The per-squad boost update is skipped entirely when the world holds no boosters.
            if (CYEWorldController.Get().AllBoosters.Count > 0)
                CYESquadBooster.UpdateBoostForSquad(this);

            // Each flag here is cleared once its counter passes its limit, and the counter only
            // counts up in this method. With the counter at 0, updates 1 to 4 leave the flag set
            // and update 5 clears it.
            TicksSinceLastIsAttackedFromDistant++;
            if (TicksSinceLastIsAttackedFromDistant > 4)
            { IsAttackedFromDistant = false; }
            TicksSinceLastIsAttackedFromActiveDistant++;
            if (TicksSinceLastIsAttackedFromActiveDistant > 4)
            { IsAttackedFromActiveDistant = false; }
            TicksSinceLastBlockingDistantAttack++;
            // Unlike the two flags above, this one is only cleared when it is currently set.
            if (TicksSinceLastBlockingDistantAttack > 4 && IsBlockedByDistantAttack)
			{
				IsBlockedByDistantAttack = false;
			}
			// The blocking-type flags use a shorter window than the distant-attack ones. The
			// counter reaches 3 on the third update after it was zeroed, which clears the flag.
			TicksSinceLastBlocking++;
			if (TicksSinceLastBlocking > 2)
				IsBlocked = false;
			
			TicksSinceLastAttackBlocking++;
			if (TicksSinceLastAttackBlocking > 2)
				IsAttackBlocked = false;
			
			TicksSinceLastWaitForSquad++;
			if (TicksSinceLastWaitForSquad > 2)
				WaitForSquad = false;

			// The die-sound marker uses the same pattern, so it stays set for two updates after
			// its counter was zeroed.
			WasInThisFramePlayedDieSoundTicks++;
			if (WasInThisFramePlayedDieSoundTicks > 2)
				WasInThisFramePlayedDieSound = false;

			TicksSinceLastGoOnSide++;
			if (TicksSinceLastGoOnSide > 2)
				IsGoOnSide = false;

			TicksSinceLastResourcesExtracting++;
			// The IsResourcesExtracting check makes this block run once, on the frame extraction
			// ends, and not on every frame after it.
			if (TicksSinceLastResourcesExtracting > 2 && IsResourcesExtracting)
			{
				IsResourcesExtracting = false;

				// People are only reset when no combat or building still holds them. Combat mode
				// is dropped, and UpdateMyPosition gets all-zero arguments for both active and
				// inactive people.
				if (!IsDuringCombat && !IsDuringBuilding)
				{
					SetCombatForAllPeople(false);

					foreach (CYESquadPersonController person in People)
					{
						person.UpdateMyPosition(0f, 0f, 0f, 0f);
					}
					foreach (CYESquadPersonController person in InactivePeople)
					{
						person.UpdateMyPosition(0f, 0f, 0f, 0f);
					}
				}
			}
            
            if (BoostingSquads.Count > 0)
            {
                // The list is walked backwards so that RemoveAt does not shift an unvisited entry
                // into the slot just checked. Null boosters and those no longer boosting are
                // dropped.
                for (int i = BoostingSquads.Count - 1; i >= 0; i--)
                {
                    CYESquadBooster squadBooster = BoostingSquads[i];
                    if (squadBooster == null || !squadBooster.IsDuringBoosting())
                        BoostingSquads.RemoveAt(i);
                }
            }

			// Fighting or being blocked always turns digging off for the whole squad.
			if (IsDuringCombat || IsUnderBlocking())
			{
				SetDigForAllPeople(false);
			}


			// The multiplier is refreshed on every frame, before UpdatePersons and before the
			// later path step and flag moves read it.
			CurrentMoveSpeedMult = GetCurrentSpeedMult();
            
			UpdatePersons();
			
            float tileMorphingMult = GetUpgradeData().MorphingSpeedMultiplier;
			// The target speed scales with the summed HP of active and inactive people and with
			// frame time. For example, 1 × 20 HP × 1.5 × 0.02 s gives 0.6. The lerp factor of 0.5
			// moves halfway each frame, so from 0 it goes 0.3, then 0.45, then 0.525.
			float newTileMorphingSpeed = MorphingSpeedMult * (PeopleHPSumValue + InactivePeopleHPSumValue) * tileMorphingMult * Time.deltaTime;
			RealTileMorphingSpeed = Mathf.Lerp(RealTileMorphingSpeed, newTileMorphingSpeed, 0.5f);

            // Enemy contact and tile-seizure release are only checked while the squad is neither
            // blocked nor waiting for another squad.
            if (!IsUnderBlocking() && !WaitForSquad)
            {
                // The wait ends once the tile under the squad belongs to this player or is
                // neutral. Any other owner keeps it waiting.
                if (WaitForTileSeizure)
                {
                    CYETileController controller = CYEWorldController.Get().GetTileControllerAt(gameObject.transform.position);
                    if (controller.Player == Player || controller.Player == CYE_PLAYER.NEUTRAL)
                        WaitForTileSeizure = false;
                }

                // A moving non-dragon squad that shares a tile with another player's squad reacts
                // only to the first such squad found. Depending on the input setting, it either
                // waits, or drops its path, line, flag and all movement state.
                if (DuringMovement && !ThisIsDragon)
                {
                    List<CYESquadController> squadsAtTile = CYEWorldController.Get().GetSquadAt(gameObject.transform.position, false);
                    if (squadsAtTile != null)
                    {
                        for (int i = 0; i < squadsAtTile.Count; i++)
                        {
                            CYESquadController squad = squadsAtTile[i];
                            if (squad.Player != Player)
                            {
                                if (CYEMainConfig.Get().InputSettings.ContinueSquadMovementPathAfterBlocking)
                                    NotifyWaitForSquad();
                                else
                                {
                                    IsDuringControll = false;
                                    // Both the logical and the drawn path are emptied, and the
                                    // line drawer gets the empty path so the on-screen line
                                    // disappears.
                                    Path.Clear();
                                    DrawPath.Clear();
                                    if (LineDrawer)
                                    { LineDrawer.SetPath(DrawPath); }
                                    RemoveTargetFlag();
                                    DuringMovement = false;
                                    WaitForTileSeizure = false;
                                    PathByPathFinding = false;
                                    // The destination is refreshed again because the path it came
                                    // from has just been cleared.
                                    RefreshDestinationTile();
                                }
                                break;
                            }
                        }
                    }
                }
            }
            
			// On story maps that have a story controller, and for any dragon, tile seizure never
			// holds the squad back.
			if ((CYEWorldController.IsStoryMap && CYEWorldController.Get().StoryMapController) || ThisIsDragon)
				WaitForTileSeizure = false;

			// The squad only steps along its path when nothing blocks or holds it and every person
			// is in the active list. Otherwise it stays in place this frame.
			if (DuringMovement && !IsUnderBlocking() && !WaitForSquad && !WaitForTileSeizure && InactivePeople.Count == 0 && !WaitForNetMovement)
			{
				MoveAlongPath(false, CYEAISquadHelper.TASK.NONE);
			}

			#region Moving Effect Part

			// An index of -1 means no dust effect. Otherwise the tier follows the inactive
			// people's HP sum: 40 gives 2, 20 gives 1, and exactly 16 gives 0, because the test is
			// strictly greater than.
			int requiredEffectID = -1;
			if (InactivePeople.Count > 0 && !IsDuringCombat && !IsUnderBlocking())
			{
				if (InactivePeopleHPSum > 32)
					requiredEffectID = 2;
				else if (InactivePeopleHPSum > 16)
					requiredEffectID = 1;
				else
					requiredEffectID = 0;
			}

			if (requiredEffectID >= 0)
			{
				// The clamp keeps the index inside the configured prefab array. With two prefabs,
				// tier 2 becomes 1. With none, the upper bound is 0, and the Length test below
				// prevents any indexing.
				requiredEffectID =
					Mathf.Clamp(requiredEffectID,
					0,
					Mathf.Max(0, CYEMainConfig.Get().GraphicsSettings.SquadMoveEffectPrefabs.Length - 1));

				if (MoveEffect)
				{
					// A change of tier destroys the current effect, so the check below spawns the
					// right prefab in the same frame.
					if (requiredEffectID != CurrentMoveEffectID)
					{
						DestroyMoveEffect();
					}
				}

				if (!MoveEffect)
				{
					if (CYEMainConfig.Get().GraphicsSettings.SquadMoveEffectPrefabs.Length > 0)
					{
						if (CYEMainConfig.Get().GraphicsSettings.SquadMoveEffectPrefabs[requiredEffectID])
						{
							// No effect is spawned while the current tile's name contains "Swamp".
							// CurrentMoveEffectID only changes when an effect is actually created.
							if (!MyTile.name.Contains("Swamp"))
							{
								CurrentMoveEffectID = requiredEffectID;

								MoveEffect = Instantiate(CYEMainConfig.Get().GraphicsSettings.SquadMoveEffectPrefabs[requiredEffectID], AvargeInactivePeoplePosition, transform.rotation) as GameObject;
								// The effect is parented to the squad, so it moves with it in
								// addition to the smoothing below.
								MoveEffect.transform.parent = transform;
							}
						}
					}
				}
			}
			else
			{
				if (MoveEffect)
				{
					DestroyMoveEffect();
				}
			}


			if (MoveEffect)
			{
				// The effect eases toward the inactive people's average position. At 60 fps the
				// factor is about 0.0167 × 12 ≈ 0.2, so it covers a fifth of the remaining gap
				// each frame.
				MoveEffect.transform.position = Vector3.Lerp(MoveEffect.transform.position, AvargeInactivePeoplePosition, Time.deltaTime * 12f);
			}

			#endregion Moving Effect Part

            #region Special check for dragons
            // The dragon fields are rebuilt from the tile's SquadsList on every frame, so they
            // never carry over stale values. The local squadController ends up holding the last
            // Peasant squad of player NONE found on the tile, excluding this one.
            OtherIsMyDragon = false;
            EnemyIsDragon = false;
            OtherMyDragon = null;
            EnemyDragon = null;
            CYESquadController squadController = null;

            for (int i = 0; i < MyTile.SquadsList.Count; i++)
            {
                CYESquadController tileSquadController = MyTile.SquadsList[i];
                CYESquadDragonBoss tileDragonController = null;
                // Only other squads with a ThisDragon reference count. An owner different from
                // this squad's makes it the enemy dragon; the same owner makes it an own dragon.
                if (tileSquadController.ThisIsDragon)
                {
                    tileDragonController = tileSquadController.ThisDragon;
                    if (tileSquadController != this && tileDragonController)
                    {
                        if (tileSquadController.Player != Player)
                        {
                            EnemyDragon = tileDragonController;
                            EnemyIsDragon = true;
                        }
                        else
                        {
                            OtherMyDragon = tileDragonController;
                            OtherIsMyDragon = true;
                        }
                    }
                }

                if (tileSquadController != this && tileSquadController.Player == CYE_PLAYER.NONE && tileSquadController.SquadType == "Peasant")
                {
                    squadController = tileSquadController;
                }
            }
            #endregion SpecialCheckForDragons
            
			// withDummies becomes true at the first squad in AllSquadsList that is either another
			// player's or has CanMeleeWithHis and also has a ThisDummy. It later suppresses bounce
			// attacks.
			bool haveSameTypeSquad = false;
            bool haveCantMeleeAtacker = false, haveAtacker = false;
            bool withDummies = false;
            for (int i = 0; i < MyTile.AllSquadsList.Count; i++)
            {
                CYESquadController attacker = MyTile.AllSquadsList[i];
                if (attacker)
                {
                    if (attacker.Player != Player || attacker.CanMeleeWithHis)
                    {                        
                        if (attacker.ThisDummy)
                        { withDummies = true; break; }
                    }
                }
            }
			// The first squad on the tile that belongs to another player or has CanMeleeWithHis
			// sets haveAtacker and ends the scan. haveCantMeleeAtacker is also set only when that
			// squad lacks CanMeleeWithHis.
			for (int i = 0; i < MyTile.SquadsList.Count; i++)
			{
				CYESquadController squad = MyTile.SquadsList[i];
                
				if (squad.Player != Player || squad.CanMeleeWithHis)
				{
					haveAtacker = true;
                    if (!squad.CanMeleeWithHis)
                        haveCantMeleeAtacker = true;
					break;
				}
				else
				{
				    // Same-player squads are skipped while either squad still has inactive people,
				    // so spreading out only happens once both have fully arrived.
				    if (squad.InactivePeople.Count > 0 || InactivePeople.Count > 0)
				            continue;

					// This squad gives way only if its path is not longer than the other squad's.
					// With 2 steps against 5 it proceeds; with 5 against 2 the other squad is the
					// one expected to act on its own update.
					if ((squad.Path.Count <= 0 && Path.Count <= 0) || Path.Count <= squad.Path.Count)
					{
                        if (squad.gameObject == this.gameObject)
                            continue;

						if (squad.SquadType != this.SquadType)
                            continue;

						// Once an own squad of the same type qualifies, the return below ends this
						// frame's update. Positioning, voice-over and distant attacks are then
						// skipped, even when no move was started.
						haveSameTypeSquad = true;
						// A move only starts when the other squad lacks CanMeleeWithHis and this
						// squad has active people.
						if (!squad.CanMeleeWithHis && People.Count > 0)
						{
							List<CYETileController> tilesList = new List<CYETileController>();
							int freeCount = 0;
							// The nested loops visit the eight neighbours in this order, as (x, y)
							// offsets: (1,1), (-1,1), (0,1), (1,0), (-1,0), (1,-1), (-1,-1),
							// (0,-1). The centre is skipped.
							for (int row = 1; row >= -1; row--)
							{
								for (int col = 2; col >= 0; col--)
								{
									int newCol = 0;
									if (col == 0)
										newCol = 0;
									else if (col == 1)
										newCol = -1;
									else if (col == 2)
										newCol = 1;

									if (newCol == 0 && row == 0)
									{
										continue;
									}
									
									Vector3 newPos = transform.position + new Vector3((float)newCol, (float)row, 0f);
									CYETileController tileController = CYEWorldController.Get().GetTileControllerAt(newPos);
									if (tileController && tileController.Enterable)
									{
                                        // The score is stored on the tile controller itself, so it
                                        // overwrites any earlier value there. The base of
                                        // freeCount × 0.1 adds a small, rising term to each later
                                        // enterable tile. The first enterable tile with the same
                                        // owner, no building, squad or resource, and no combat
                                        // scores 0 + 1 + 1 + 1.5 + 1 + 2 = 6.5.
                                        tileController.FreeDirPoints = freeCount * 0.1f;

										if (tileController.Player == MyTile.Player)
											tileController.FreeDirPoints += 1;
                                        else if (tileController.Player == CYE_PLAYER.NONE)
                                            tileController.FreeDirPoints += 0.5f;
                                        else if (tileController.Player == CYE_PLAYER.NEUTRAL)
											tileController.FreeDirPoints += 0.25f;

										if (!tileController.BuildingOnTile)
											tileController.FreeDirPoints += 1f;

										if (tileController.SquadsList.Count <= 0)
											tileController.FreeDirPoints += 1.5f;

										if (tileController.ResourceOnTile == null)
											tileController.FreeDirPoints += 1f;

										if (!tileController.DuringCombat)
											tileController.FreeDirPoints += 2f;

										tilesList.Add(tileController);
										freeCount++;
									}
								}
							}

							if (tilesList.Count > 0)
							{
								// The tiles are sorted by descending score. The difference is
								// scaled by 100 and truncated to int, so scores closer than 0.01
								// compare as equal. For example, 6.5 against 6.4 gives 10.
								tilesList.Sort((CYETileController a, CYETileController b) =>
                                    (int)(100f * (b.FreeDirPoints - a.FreeDirPoints))
								);
								
								// The highest-scoring neighbour becomes the move target. Every
								// such move is also reported through Debug.LogError.
								StartMovement(tilesList[0].transform.position, PeopleHPSumValue + InactivePeopleHPSum, true);

								Debug.LogError("Repose squad " + name + " because same type at tile " + tilesList[0].name);
							}
						}

						return;
					}
				}
			}

			// Positioning runs when the squad has no active path, or when it is unblocked but
			// waiting for a squad or for tile seizure. A squad walking its path has
			// IsDuringBuilding cleared instead.
			if (!DuringMovement || MovementPath.Count <= 0 || (IsUnderBlocking() == false && (IsWaitingForSquad() || WaitForTileSeizure)))
			{
				// Building needs a builder that is not a dragon, has no attacker on the tile, is
				// not blocked, and has a non-tent building on the tile. The building must be
				// either incomplete on a tile this player owns, or complete on a tile someone else
				// owns.
				IsDuringBuilding = CanBuilding && !ThisIsDragon && !haveAtacker && !IsUnderBlocking() && MyTile.BuildingOnTile && !MyTile.BuildingOnTile.IsTentBuilding &&
					((MyTile.BuildingOnTile.Incomplete && MyTile.Player == Player) ||
					(!MyTile.BuildingOnTile.Incomplete && !(MyTile.Player == Player)));

                if (!IsDuringBuilding)
                {
                    // On story maps, standing on a village battle whose village is not guarded
                    // also counts as building.
                    if (CYEWorldController.IsStoryMap)
                    {
                        if (MyTile.StoryBattleOnTile)
                        {
                            if (MyTile.StoryBattleOnTile.IsVillage && MyTile.StoryBattleOnTile.Village)
                            {
                                if (!MyTile.StoryBattleOnTile.Village.IsGuarded)
                                {
                                    IsDuringBuilding = true;
                                }
                            }
                        }
                    }
                }

				bool movedOnSide = false, attackFromSide = false;
				// avargePos starts at the squad's centre and is shifted to a battle side below.
				// moveXMin and moveXMax bound the people's x positions, and 0/0 keeps them
				// centred.
				Vector3 avargePos = gameObject.transform.position;
				float moveXMin = 0f, moveXMax = 0f;
                bool attack1v1 = true;

                SquadsAtTile.Clear();
				// SquadsAtTile is a field reused every frame and rebuilt here from the tile's
				// regular squads.
				SquadsAtTile.AddRange(MyTile.SquadsList);
                if (SquadsAtTile.Count <= 1)
                {
                    // With no regular squad, or with one squad that is not mid-path, animal squads
                    // without a dummy are added. This squad is also added unless it is already
                    // present or is a dummy. SquadsAtTile[0] is only read when exactly one squad
                    // exists, thanks to short-circuit evaluation.
                    if (SquadsAtTile.Count == 0 || (
                    ((CanMeleeWithHis == false && (MovementPath.Count <= 0 || IsWaitingForSquad())) || (CanMeleeWithHis == true && (SquadsAtTile[0].MovementPath.Count <= 0 || SquadsAtTile[0].IsWaitingForSquad())))))
                    {
                        CYEDummyItemController dummy2 = ThisDummy;
                        for (int i = 0; i < MyTile.AnimalSquadsList.Count; i++)
                        {
                            CYESquadController squad = MyTile.AnimalSquadsList[i];
                            if (squad)
                            {
                                CYEDummyItemController dummy = squad.ThisDummy;
                                if (!dummy)
                                {
                                    SquadsAtTile.Add(squad);
                                }
                            }
                        }

                        bool foundMe = false;
                        foreach (CYESquadController squad in SquadsAtTile)
                        {
                            if (squad == this)
                            {
                                foundMe = true;
                                break;
                            }
                        }

                        if (!foundMe && !dummy2)
                        {
                            SquadsAtTile.Add(this);
                        }
                    }
                }

				// Squads with no people are dropped, walking backwards so that removal does not
				// skip entries. A null entry fails the first test and stays in the list.
				for (int i = SquadsAtTile.Count - 1; i >= 0; i--)
				{
					if (SquadsAtTile[i] && SquadsAtTile[i].People.Count + SquadsAtTile[i].InactivePeople.Count <= 0)
					{
						SquadsAtTile.RemoveAt(i);
					}
				}

                // extraBattle selects the side-by-side battle layout. It needs more than one
                // squad, plus either IsGoOnSide, an attacker or own dragon (for a non-dragon), an
                // enemy or own dragon (for a dragon), or CanMeleeWithHis on either of the first
                // two squads.
                bool extraBattle = IsGoOnSide && SquadsAtTile.Count > 1;
                if (!extraBattle)
                {
                    if (SquadsAtTile.Count > 1 && (
                        (!ThisIsDragon && (haveAtacker || OtherIsMyDragon)) 
                        || (ThisIsDragon && (EnemyIsDragon || OtherIsMyDragon)) 
                        || SquadsAtTile[0].CanMeleeWithHis || SquadsAtTile[1].CanMeleeWithHis))
                        extraBattle = true;
                }

				if (extraBattle)
				{
					if (attack1v1 || (ReorganizeSquad && ReorganizeByFight))
					{
						// The layout is only computed when the squad has not yet moved aside, or
						// when a fight-triggered reorganize was requested.
						if (!MovedOnSide || (ReorganizeSquad && ReorganizeByFight))
						{
							moveXMin = moveXMax = 0f;

                            CYE_PLAYER sidePlayer = Player;

                            // Only the first two squads are compared. samePlayers asks whether
                            // they share an owner, and meleeAttacker1v1 is true when exactly one
                            // of them has CanMeleeWithHis.
                            bool samePlayers = true;
                            if (SquadsAtTile.Count > 1)
                                samePlayers = SquadsAtTile[0].Player == SquadsAtTile[1].Player;

                            bool meleeAttacker1v1 = true;
                            if (SquadsAtTile.Count > 1)
                                meleeAttacker1v1 = (SquadsAtTile[0].CanMeleeWithHis ? 1 : 0) + (SquadsAtTile[1].CanMeleeWithHis ? 1 : 0) == 1;     
                            // For a same-owner pair where this squad melees with its own or is a
                            // dragon, NONE and NEUTRAL map to side NONE and every other player
                            // maps to PLAYER1.
                            if (CanMeleeWithHis || ThisIsDragon || EnemyIsDragon)
                            {
                                if (samePlayers)
                                {                                    
                                    if (CanMeleeWithHis || ThisIsDragon)
                                    {
                                        if (Player == CYE_PLAYER.NONE) sidePlayer = CYE_PLAYER.NONE;
                                        else if (Player == CYE_PLAYER.NEUTRAL) sidePlayer = CYE_PLAYER.NONE;
                                        else sidePlayer = CYE_PLAYER.PLAYER1;
                                    }
                                }
                            }
                            
							for (int i = 0; i < SquadsAtTile.Count; i++)
							{
								CYESquadController squad = SquadsAtTile[i];
								CYE_PLAYER p1 = squad.Player;
                                bool forceEnemyDragon = false;
                                // On a mixed tile with an enemy dragon owned by NONE, sides are
                                // forced. A NONE squad takes the PLAYER1 side and any other squad
                                // takes PLAYER2.
                                if (EnemyIsDragon && !samePlayers)
                                {
                                    if (EnemyDragon.OwnerSquad && EnemyDragon.OwnerSquad.Player == CYE_PLAYER.NONE)
                                    {
                                        if (Player == CYE_PLAYER.NONE)
                                        {
                                            p1 = CYE_PLAYER.PLAYER1;
                                            sidePlayer = CYE_PLAYER.PLAYER1;
                                        }
                                        else
                                        {
                                            p1 = CYE_PLAYER.PLAYER2;
                                            sidePlayer = CYE_PLAYER.PLAYER2;
                                        }
                                        forceEnemyDragon = true;
                                    }
                                }
                                // Bounds are written once per qualifying squad but always from
                                // this squad's GetTailPosForBattle and GetFrontPosForBattle. The
                                // last qualifying squad therefore sets moveXMin and moveXMax,
                                // while avargePos gains one offset per squad. Two left-side
                                // squads, for instance, move it by twice the tail distance and 0.4
                                // in y.
                                if (squad.Player != Player || forceEnemyDragon || (EnemyIsDragon &&(samePlayers || ThisIsDragon) ) || (meleeAttacker1v1 && samePlayers))
                                {
                                    switch (p1)
                                    {
                                        // A NONE or NEUTRAL owner always places the squad on the
                                        // left, spanning negative tail to negative front. Other
                                        // owners go left for side PLAYER1 and right, from front to
                                        // tail, for any other side.
                                        case CYE_PLAYER.NONE:
                                        case CYE_PLAYER.NEUTRAL:
                                            avargePos += new Vector3(-GetTailPosForBattle(), 0.2f, 0f);
                                            moveXMin = -GetTailPosForBattle();
                                            moveXMax = -GetFrontPosForBattle();
                                            break;
                                        default:
                                            switch (sidePlayer)
                                            {
                                                case CYE_PLAYER.PLAYER1:
                                                    avargePos += new Vector3(-GetTailPosForBattle(), 0.2f, 0f);
                                                    moveXMin = -GetTailPosForBattle();
                                                    moveXMax = -GetFrontPosForBattle();
                                                    break;
                                                case CYE_PLAYER.PLAYER2:
                                                case CYE_PLAYER.NONE:
                                                case CYE_PLAYER.NEUTRAL:
                                                    avargePos += new Vector3(GetTailPosForBattle(), 0.2f, 0f);
									                moveXMin = GetFrontPosForBattle();
									                moveXMax = GetTailPosForBattle();
                                                    break;
                                            }
                                            break;
                                    }
								}
							}

                            // attackFromSide records that a battle layout was computed on this
                            // frame.
                            attackFromSide = true;
						}

						movedOnSide = true;
					}
				}

                // Building also counts as standing aside. With no battle layout, moveXMin and
                // moveXMax stay 0, so people spread around the centre.
                if (attackFromSide || IsDuringBuilding)
                {
                    movedOnSide = true;
                }

                if (attack1v1)
                {
                    // This reads as (!MovedOnSide && movedOnSide) || ReorganizeSquad. It fires on
                    // the transition into a side or building stance, and on any reorganize
                    // request.
                    if (!MovedOnSide && movedOnSide || ReorganizeSquad)
                    {
                        MovedOnSide = true;
                        if (SquadFlag)
                        {
                            // The squad flag is sent to the layout position at the freshly
                            // computed speed multiplier.
                            CYESimpleMover squadFlagSimpleMover = SquadFlag.GetComponent<CYESimpleMover>();

                            CurrentMoveSpeedMult = GetCurrentSpeedMult();
                            squadFlagSimpleMover.SetMovementSpeedMultiplier(CurrentMoveSpeedMult);
                            squadFlagSimpleMover.BeginMove(avargePos, 1f, 1f, 1f);
                        }


                        // LastMinX and LastMaxX keep the x bounds that were last applied to the
                        // people.
                        LastMinX = moveXMin;
                        LastMaxX = moveXMax;

                        CYEResourceController resourceController = CYEWorldController.Get().GetResourceAt(gameObject.transform.position);
                        bool canExtracting = false;
                        // Extraction spots are used only when a resource here has an extracting
                        // area of positive width and height, and the squad has no movement path
                        // left or is waiting.
                        if (resourceController && resourceController.ExtractingArea.width > 0f && resourceController.ExtractingArea.height > 0f)
                        {
                            if (MovementPath.Count <= 0 || IsWaitingForSquad())
                            {
                                canExtracting = true;
                            }
                        }

                        foreach (CYESquadPersonController person in People.Concat(InactivePeople))
                        {
                            // A person's current DestPos.y is saved so that a fight-triggered
                            // reorganize keeps each person's row and changes only the x position.
                            float z = person.DestPos.y;

                            if (canExtracting)
                            {
                                person.ResetOffset(transform.position, resourceController.ExtractingArea.xMin, resourceController.ExtractingArea.xMax, resourceController.ExtractingArea.yMin, resourceController.ExtractingArea.yMax);
                            }
                            else if (person.IsOffsetFromManualSpacing)
                            {
                                person.ResetOffset(transform.position, 0f, 0f, 0f, 0f);
                            }

                            Vector3 destPos = CalculateNewPositionForPerson(person, moveXMin, moveXMax, false);
                            if (ReorganizeSquad && ReorganizeByFight)
                            {
                                destPos.y = z;
                            }

                            // Active and inactive people alike are moved without changing which
                            // list they belong to.
                            person.BeginMoveWithoutActivationChange(destPos, 1f, 1f, 1f, false, false);
                        }

                        // The requests are cleared here, and again unconditionally after this
                        // branch.
                        ReorganizeSquad = false;
                        ReorganizeByFight = false;
                    }
                    else if (!movedOnSide && MovedOnSide)
                    {
                        SetCombatForAllPeople(false);
                        SetDigForAllPeople(false);
                        if (SquadFlag)
                        {                            
                            CYESimpleMover squadFlagSimpleMover = SquadFlag.GetComponent<CYESimpleMover>();

                            CurrentMoveSpeedMult = GetCurrentSpeedMult();
                            squadFlagSimpleMover.SetMovementSpeedMultiplier(CurrentMoveSpeedMult);
                            squadFlagSimpleMover.BeginMove(gameObject.transform.position, 1f, 1f, 1f);
                        }

                        CYEResourceController resourceController = CYEWorldController.Get().GetResourceAt(gameObject.transform.position);
						bool canExtracting = false;
						if (resourceController && resourceController.ExtractingArea.width > 0f && resourceController.ExtractingArea.height > 0f)
						{
							if (MovementPath.Count <= 0 || IsWaitingForSquad())
							{
								canExtracting = true;
							}
						}

						foreach (CYESquadPersonController person in People)
						{
							if (canExtracting)
							{
								person.ResetOffset(gameObject.transform.position, resourceController.ExtractingArea.xMin, resourceController.ExtractingArea.xMax, resourceController.ExtractingArea.yMin, resourceController.ExtractingArea.yMax);
							}
							else if (person.IsOffsetFromManualSpacing)
							{
								person.ResetOffset(gameObject.transform.position, 0f, 0f, 0f, 0f);
							}

							person.BeginMove(gameObject.transform.position, 1f, 1f, 1f, true);
						}

						MovedOnSide = false;
					}
				}			
			}
			else
			{
				IsDuringBuilding = false;
			}

            // Reorganize requests last at most one frame, whether or not the positioning branch
            // used them.
            ReorganizeSquad = false;
            ReorganizeByFight = false;

            // Active work requires an incomplete, non-tent building with a morph helper. It also
            // requires that the morph helper reports WasSomeBuilding or that the working voice has
            // already started, and the second clause keeps the state alive once it has begun.
            IsDuringBuildingIncomplete = IsDuringBuilding && MyTile.BuildingOnTile && 
                !MyTile.BuildingOnTile.IsTentBuilding &&
                MyTile.BuildingOnTile.Incomplete && MyTile.BuildingOnTile.HelperBuildingMorph &&
                    (WasWorkingVoiceStart || MyTile.BuildingOnTile.HelperBuildingMorph.WasSomeBuilding);

            // On story maps, an enemy-owned story battle tile whose MorphProgress rose this frame
            // also counts as active work.
            if (CYEWorldController.IsStoryMap && !IsDuringBuildingIncomplete && IsDuringBuilding)
            {
                if (MyTile.StoryBattleOnTile && MyTile.Player != Player)
                {
                    if (WasWorkingVoiceStart || MyTile.PrevMorphProgress < MyTile.MorphProgress)
                    {
                        IsDuringBuildingIncomplete = true;
                    }
                }
            }

            // The working voice stops when the squad is neither building nor extracting. Otherwise
            // it plays while there are active people, and WasWorkingVoiceStart feeds back into the
            // check above on the next frame.
            if (!IsDuringBuildingIncomplete && !IsResourcesExtracting)
            {
                WasWorkingVoiceStart = false;
                StopWorkingVO();
            }
            else if (IsDuringBuildingIncomplete || IsResourcesExtracting)
            {
                if (CurrentVoiceSet != null)
                {
                    if (People.Count > 0)
                    {
                        PlayWorkingVO();
                    }

                    if (!WasWorkingVoiceStart)
                    {
                        WasWorkingVoiceStart = true;
                    }
                }
            }

            // A NONE Peasant squad on the same tile plays haggling while this non-none squad is
            // advancing a tile it does not own, free of combat and blocking. That squad's haggling
            // timer is counted down here.
            if (squadController &&
                Player != CYEGlobal.PlayerNone &&
                MyTile.Player != Player && MyTile.PrevMorphProgress < MyTile.MorphProgress && !IsDuringCombat && !IsBlocked && !IsUnderBlockingDistantAttack())
            {
                squadController.PlayHagglingVO();
                squadController.TimerToNextPlayHagglingVO -= Time.deltaTime;
            }
            else
            {
                // Otherwise both squads stop haggling, but only when this squad is not PlayerNone.
                if (Player != CYEGlobal.PlayerNone)
                {
                    if (squadController)
                        squadController.StopHagglingVO();
                    StopHagglingVO();
                }
            }

            // The tile-morphing voice is stopped once the tile is this player's or its progress
            // did not rise. Nothing in this method starts it.
            if (MyTile.Player == Player || MyTile.PrevMorphProgress >= MyTile.MorphProgress)
            {
                StopTileMorphingVO();                
            }

            if (CurrentVoiceSet != null)
            {
			// The boosting voice follows whether HelperBooster is still boosting. Like the
			// cooldown voice below, it needs a voice set.
			if (HelperBooster)
			{
                if (HelperBooster.IsDuringBoosting())
                {
                    PlayBoostingVO();
                }
                else
                {
                    StopBoostingVO();
                }
            }
            
                // The cooldown voice is only handled when the voice set has cooldown clips. It
                // plays while the active distant attack is exhausted.
                if (CurrentVoiceSet.Cooldown.Length > 0)
                {
                    CYESquadDistantAttacks activeDistantAttacks = GetActiveDistantAttacks();
				    if (activeDistantAttacks && activeDistantAttacks.IsExhausted)
				    {
					    PlayCooldownVO();
				    }
				    else
				    {
					    StopCooldownVO();
				    }
                }
            }

            // The force ratio stays 0 outside combat, so only the building and dragon clauses
            // below can start melee sound then.
            float forceRatioInCombat = 0f;

            if (DuringCombat)
            {
                forceRatioInCombat = GetForceRatioInCombat();                
            }

			// Melee audio plays in three cases: in combat with people where the squad is a dragon,
			// has a positive force ratio, or is owned by NONE at ratio 0; at a completed or enemy
			// building target whose first person fights; or for a dragon whose first person
			// fights. The melee sound ticks only in real combat.
			if (((DuringCombat && ((ThisIsDragon || (forceRatioInCombat > 0f)) || (forceRatioInCombat == 0f && Player == CYE_PLAYER.NONE)) && People.Count > 0) || 
                (IsDuringBuilding && !IsDuringBuildingIncomplete && People.Count > 0 && People.ElementAt(0).InCombat)
                || (ThisIsDragon && People.Count > 0 && People.ElementAt(0).InCombat)))
			{
				TimerToNextPlayMeleeAttackVO -= Time.deltaTime;
				
				PlayMeleeAttackVO();

                if (IsThisRealCombat)
                    TickMeleeAttackSound();
            }
			else
			{
				StopMeleeAttackVO();

                FinishMeleeAttackSound();
            }

            // The begin-melee voice fires once per approach toward a squad that cannot melee, and
            // is suppressed when a Peasant squad shares the tile. Its flag resets only once no
            // such attacker remains and combat has ended.
            if (haveCantMeleeAtacker && CurrentVoiceSet != null && !IsNoneSimpleton)
			{
				Vector3 pos = AvargeInactivePeoplePosition;
				// Copying z makes the distance a flat x-y check. An offset of (0.5, 0.5) gives
				// about 0.707, which is under 0.8 and triggers the voice.
				pos.z = SquadTile.Position.z;
				if (!WasBeginMeleeAttackVoiceStart && (SquadTile.Position - pos).magnitude < 0.8f)
				{
					if (!squadController && !WasBeginMeleeAttackVoiceStart)
					{
						SpawnVoice(CurrentVoiceSet.BeginMeleeAttack, transform.position, 1f, true);
					}

					WasBeginMeleeAttackVoiceStart = true;
				}
			}
			else if (!haveCantMeleeAtacker && !DuringCombat)
			{
				WasBeginMeleeAttackVoiceStart = false;
			}

            #region Distant Attacks Part

            // A squad counts as in a watchtower on its own tile whose completed building has a
            // watchtower helper. Bounce attacks are then suppressed.
            IsInWatchTower = false;
            if (SquadTile.BuildingOnTile && !SquadTile.BuildingOnTile.Incomplete && SquadTile.Player == Player && 
                SquadTile.BuildingOnTile.HelperWatchtowerBuilding)
            {
                IsInWatchTower = true;
            }

            // Bounce attacks are extra distant-attack components copied onto this squad from its
            // attackers. They are only managed when bouncing is allowed, the squad is outside a
            // watchtower and no dummy is present.
            if (CanBounceDistantAttacks && !IsInWatchTower && !withDummies)
            {
                CYESquadDistantAttacks bounceAttack = null;
                CYESquadDistantAttacks[] allGunAtacks = GetAllActiveDistantAttacks();
                if (allGunAtacks != null)
                {
                    // The backwards pass destroys every extra component that has gone stale: it
                    // has no owner, its previous owner is missing or empty, it is cooling down, it
                    // has no target, or its previous attack is a bounce or is cooling down.
                    // Bouncing is ended first when it is the AdditionalDistantAttack.
                    for (int i = allGunAtacks.Length - 1; i >= 0; i--)
                    {
                        CYESquadDistantAttacks gunAtack = allGunAtacks[i];
                        if (gunAtack && gunAtack != MainDistantAttacks)
                        {
                            if (!gunAtack.OwnerSquad || !gunAtack.GetPreviousOwner() || gunAtack.GetPreviousOwner().People.Count <= 0 
                                || gunAtack.TickCounterForDistantAttackCooldown > 0
                                || gunAtack.CurrentTargetSquad == null
                                || gunAtack.GetPreviousDistantAttacks().ThisIsBounceAttack
                                || (gunAtack.GetPreviousDistantAttacks() && gunAtack.GetPreviousDistantAttacks().TickCounterForDistantAttackCooldown > 0))
                            {
                                if (AdditionalDistantAttack && AdditionalDistantAttack == gunAtack)
                                {
                                    FinishDuringDistantAttackBouncing();
                                }
                                Destroy(gunAtack);
                            }
                        }
                    }
                    // The first remaining extra component with an owner becomes bounceAttack, and
                    // its presence blocks creating another copy below.
                    for (int i = 0; i < allGunAtacks.Length; i++)
                    {
                        CYESquadDistantAttacks gunAtack = allGunAtacks[i];
                        if (gunAtack && gunAtack != MainDistantAttacks && gunAtack.OwnerSquad)
                        {
                            bounceAttack = gunAtack;
                            break;
                        }
                    }
                }

                CYESquadDistantAttacks gunAtackToStart = null;

                // Forced mode needs both SourceDistantAttack and ForcedDistantTargetSquad. It uses
                // the source directly and marks the squad as attacked from a distance.
                bool isForcedToGiveUniqueTarget = SourceDistantAttack && ForcedDistantTargetSquad;

                if (!IsDuringCombat)
                {                    
                    if (IsAttackedFromDistant || isForcedToGiveUniqueTarget)
                    {
                        if (isForcedToGiveUniqueTarget)
                        {
                            IsAttackedFromDistant = true;
                            gunAtackToStart = SourceDistantAttack;
                        }
                        else
                        {
                            // Without forcing, only attackers aimed at this squad qualify, and
                            // both they and their previous attack must be ready and not a bounce.
                            // The one whose owner has the largest PeopleHPSum wins, and on a tie
                            // the first found is kept.
                            foreach (CYESquadDistantAttacks attacker in AttackingDistantAttackSquads)
                            {
                                if (attacker && attacker.TickCounterForDistantAttackCooldown == 0
                                    && attacker.CurrentTargetSquad == this && attacker.GetPreviousDistantAttacks() && attacker.GetPreviousDistantAttacks().TickCounterForDistantAttackCooldown == 0 && !attacker.GetPreviousDistantAttacks().ThisIsBounceAttack)
                                {
                                    if (!gunAtackToStart || attacker.OwnerSquad.PeopleHPSum > gunAtackToStart.OwnerSquad.PeopleHPSum)
                                    {
                                        gunAtackToStart = attacker;
                                    }
                                }
                            }
                        }
                        if (gunAtackToStart)
                        {
                            if (!bounceAttack)
                            {
                                // The copy clears its targets and delays its timers by 0.5 s. It
                                // is re-initialised through explicit Awake and Start calls, loses
                                // the copied reload visual, and has its damage scaled by
                                // BounceDistantAttacksMult.
                                CYESquadDistantAttacks newGunAtack = CYECloneComponent.CopyComponent(gunAtackToStart, gameObject) as CYESquadDistantAttacks;
                                if (newGunAtack)
                                {
                                    newGunAtack.ForcedTargetSquad = null;
                                    newGunAtack.CurrentTargetSquad = null;
                                    newGunAtack.TimeToNextDistantAttack += 0.5f;
                                    newGunAtack.DefaultTimeToFirstDistantAttack += 0.5f;
                                    newGunAtack.TimeToFirstDistantAttack = newGunAtack.DefaultTimeToFirstDistantAttack;
                                    newGunAtack.DefaultTimeToFirstDistantAttackEffects += 0.5f;
                                    newGunAtack.TimeToFirstDistantAttackEffects = newGunAtack.DefaultTimeToFirstDistantAttackEffects;
                                    newGunAtack.Awake();
                                    newGunAtack.Start();
                                    if (newGunAtack.VisualReloadObject)
                                        Destroy(newGunAtack.VisualReloadObject);
                                    newGunAtack.DistantAttackMultiplier *= BounceDistantAttacksMult;

                                    // The previous-attack chain is walked back to its first link,
                                    // and debugList stops the walk on a loop. If X points back to
                                    // Y and Y to Z, the copy records Z. If X has no previous
                                    // attack, it records X itself.
                                    CYESquadDistantAttacks copyFirstDistantAttack = gunAtackToStart;
                                    CYESquadController copyFirstSquadController = gunAtackToStart.OwnerSquad;

                                    CYESquadDistantAttacks copyFirstDistantAttackOld = copyFirstDistantAttack.GetPreviousDistantAttacks();
                                    CYESquadController copyFirstSquadControllerOld = copyFirstDistantAttack.GetPreviousOwner();

                                    List<CYESquadDistantAttacks> debugList = new List<CYESquadDistantAttacks>();

                                    while (copyFirstDistantAttackOld)
                                    {
                                        if (copyFirstDistantAttackOld == copyFirstDistantAttack || debugList.Contains(copyFirstDistantAttackOld))
                                            break;

                                        copyFirstDistantAttack = copyFirstDistantAttackOld;
                                        copyFirstSquadController = copyFirstSquadControllerOld;

                                        debugList.Add(copyFirstDistantAttack);

                                        copyFirstDistantAttackOld = copyFirstDistantAttack.GetPreviousDistantAttacks();
                                        copyFirstSquadControllerOld = copyFirstDistantAttack.GetPreviousOwner();
                                    }

                                    newGunAtack.SetPreviousDistantAttacks(copyFirstDistantAttack);

                                    // The copy is marked as a bounce and gets the forced target if
                                    // any. The main attack is disabled while the copy is bouncing.
                                    newGunAtack.SetThisIsBounceAttack(true);
                                    if (isForcedToGiveUniqueTarget)
                                        newGunAtack.StartForcedAttacking(ForcedDistantTargetSquad);

                                    BeginDuringDistantAttackBouncing(newGunAtack);

                                    if (MainDistantAttacks)
                                        MainDistantAttacks.enabled = false;
                                }
                            }
                        }
                    }
                }

                // The bouncing state follows whatever target the additional attack currently has.
                if (AdditionalDistantAttack && AdditionalDistantAttack.CurrentTargetSquad)
                    NewTargetSquadForDistantAttackBouncing(AdditionalDistantAttack.CurrentTargetSquad);

                // Without incoming fire or a chosen source on this frame, the attacker list is
                // cleared and every extra component is destroyed. gunAtackToStart is only chosen
                // outside combat, so during combat this always happens.
                if (!IsAttackedFromDistant || !gunAtackToStart)
                {
                    AttackingDistantAttackSquads.Clear();
                    allGunAtacks = GetAllActiveDistantAttacks();
                    if (allGunAtacks != null)
                    {
                        for (int i = allGunAtacks.Length - 1; i >= 0; i--)
                        {
                            CYESquadDistantAttacks gunAtack = allGunAtacks[i];
                            if (gunAtack != MainDistantAttacks)
                            {
                                if (AdditionalDistantAttack && AdditionalDistantAttack == gunAtack)
                                {
                                    FinishDuringDistantAttackBouncing();
                                }
                                Destroy(gunAtack);
                            }
                        }
                    }
                }
            }
            
            // The distant-attack voice plays only while the active attack has a target, is not
            // exhausted, and the squad is not in melee combat.
            if (CurrentVoiceSet != null)
            {
                CYESquadDistantAttacks activeAttack = GetActiveDistantAttacks();
                if (!activeAttack || !activeAttack.CurrentTargetSquad ||
                activeAttack.IsExhausted || 
                    DuringCombat)
                {
                    WasDistantAttackVoiceStart = false;
                    StopDistantAttackVO();
                }
                else if (activeAttack && activeAttack.CurrentTargetSquad)
                {
                    PlayDistantAttackVO();

                    if (!WasDistantAttackVoiceStart)
                    {
                        WasDistantAttackVoiceStart = true;
                    }
                }
            }

            // The boosting sparks are centred on the active people every frame.
            if (SparksFromBoostingEffect)
            {
                SparksFromBoostingEffect.CenterPosition = AvargeActivePeoplePosition;
            }

            #endregion Distant Attacks Part

            #region Debug

            // The debug label shows the squad's NetID on both the text and its shadow.
            if (DebugTextMesh)
            {
                string txt = string.Empty;

                txt = "" + "\nS: " + NetID;

                DebugTextMesh.text = txt;
                DebugTextMeshShadow.text = txt;
            }

            #endregion Debug
        }

        #endregion MonoBehaviour callbacks
    }
