/*
 * Runs a squad's per-frame late update and the helpers it relies on. LateUpdate checks whether the
 * squad is empty and destroys it, applies tile damage, rounds HP, and spawns the squad flag and
 * the movement target flag. It then refreshes the flag graphics, the path line, the selection
 * visuals, idle animations and morph scaling, all from shared squad state such as People,
 * InactivePeople, Path, DrawPath and the flag references. Order matters: the kill check runs first
 * and returns before anything else touches a destroyed squad. Defence values are reset and
 * re-divided only after tile damage has used last frame's values. While the game is paused, only
 * the blink pulse, flag positioning and a short start-up person placement run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public partial class CYESquadController : MonoBehaviour 
{
    /// <summary>
    /// Syncs the squad flag each frame: visibility, fade-in opacity, progress bar, watchtower state
    /// and player colour. It does nothing unless both SquadFlag and MyTile exist. LateUpdate calls
    /// it after it may have just created the flag.
    /// </summary>
    public void UpdateFlagGraphics()
    {
        if (SquadFlag && MyTile)
        {
            // Only PLAYER1's flag follows the tile's Enterable state; other players' flags keep
            // whatever active state they already have.
            if (Player == CYE_PLAYER.PLAYER1)
            {
                if (MyTile.Enterable)
                {
                    if (!SquadFlag.gameObject.GetActive())
                    {
                        SquadFlag.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (SquadFlag.gameObject.GetActive())
                    {
                        SquadFlag.gameObject.SetActive(false);
                    }
                }
            }

            // A squad without a symbol hides its flag even when the Enterable check above has just
            // shown it.
            if (!SquadSymbol)
            {
                SquadFlag.gameObject.SetActive(false);
            }

            //Flag trans
            if (FlagLifeTime < 0.8f)
            {
                FlagLifeTime += Time.deltaTime;
                // The cap keeps a long frame from pushing the lifetime past 1; once it reaches
                // 0.8, the else branch below takes over.
                if (FlagLifeTime > 1f)
                {
                    FlagLifeTime = 1f;
                }

                // Opacity stays 0 for the first 0.2 seconds, then rises linearly to 1 at 0.8. For
                // example, FlagLifeTime 0.5 gives (0.5 - 0.2) / 0.6 = 0.5.
                float FlagOpacity = Mathf.Clamp((FlagLifeTime - 0.2f) / 0.6f, 0f, 1f);
                SquadFlag.SetOpacity(FlagOpacity, true);
            }
            else
            {
                SquadFlag.SetOpacity(1f, false);
            }


            if (SquadFlag)
            {
                // The mismatch is captured before the progress bar calls below, so a player
                // difference seen either now or after them triggers the SetPlayer broadcast.
                bool PlayerChange = SquadFlag.Player != Player;
                // The recruitment branch is taken only outside a watchtower, when CanBeReqruited
                // is set, and either the squad is a Peasant squad or a tent owned by the same
                // player stands at its position.
                CYEItem NextToItem = CYEWorldController.Get().GetItemByTypeAt(transform.position, typeof(CYETentItemController));
                if (!IsInWatchTower && CanBeReqruited && (SquadType == "Peasant" || (NextToItem && NextToItem.OwnerPlayer == Player)))
                {
                    CYESpawnBuilding SpwnH = null;
                    if(MyTile.BuildingOnTile)
                    {
                        SpwnH = MyTile.BuildingOnTile.HelperSquadSpawn;
                    }
                    CYESquadDistantAttacks DA = GetActiveDistantAttacks();
                    // Because && binds tighter than ||, the bar is on in three cases. The first is
                    // an active distant attack other than the watchtower's. The second is
                    // MainDistantAttacks with no people left. The third is a spawn helper on a
                    // tile this player owns, with the squad standing still and having HP.
                    SquadFlag.SetIsProgressBar(DA && DA != WatchTowerDistantAttacks || (MainDistantAttacks && People.Count <= 0) || (SpwnH && CanBeReqruited && MyTile.Player == Player && !DuringMovement && PeopleHPSum > 0f));
                    SquadFlag.SetProgressBarPlayer(Player);
                    if (SpwnH)
                    {
                        // The bar value is left untouched while the squad is fighting, blocked, or
                        // its distant attack has a target or is exhausted.
                        if (!DuringCombat && !IsUnderBlocking())
                        {
                            if (!DA || (!DA.CurrentTargetSquad && !DA.IsExhausted))
                            {
                                SquadFlag.SetProgressBarCooldownState(false);
                                // At the people cap the bar shows full. Without food it shows full
                                // in cooldown state. Otherwise it shows spawn progress, e.g.
                                // SpawnTimer 3 of SpawnPeriod 10 gives 0.3.
                                if ((PeopleHPSum + InactivePeopleHPSum) >= CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad)
                                {
                                    SquadFlag.SetProgressBarValue(1f);
                                }
                                else if (!SpwnH.HaveFood)
                                {
                                    SquadFlag.SetProgressBarCooldownState(!SpwnH.HaveFood);
                                    SquadFlag.SetProgressBarValue(1f);
                                }
                                else
                                {
                                    SquadFlag.SetProgressBarValue(SpwnH.SpawnTimer / SpwnH.SpawnPeriod);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Outside recruitment, an empty squad with MainDistantAttacks keeps the bar
                    // on. Otherwise the bar is switched off only when no distant attack is active,
                    // so an active attack keeps its bar.
                    if (MainDistantAttacks && People.Count <= 0)
                        SquadFlag.SetIsProgressBar(true);
                    else
                    {
                        if (!GetActiveDistantAttacks())
                            SquadFlag.SetIsProgressBar(false);
                    }
                }                
                
                // SquadTile.BuildingOnTile is dereferenced without a null check, so IsInWatchTower
                // is expected to imply a building on SquadTile.
                if (IsInWatchTower && SquadTile.BuildingOnTile.HasSquad && People.Count > 0)
                    SquadFlag.SetIsWatchtower(true);
                else
                    SquadFlag.SetIsWatchtower(false);

                if (PlayerChange || SquadFlag.Player != Player)
                {
                    // BroadcastMessage reaches the flag and all its children. DontRequireReceiver
                    // lets objects without a SetPlayer method pass silently.
                    SquadFlag.BroadcastMessage("SetPlayer", Player, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// Shows the big symbol, or the normal symbol as a fallback, tinted with newColor, and only for
    /// human players' squads. An existing SquadMorphEffect renderer is reused; otherwise a new one
    /// is built with a CYEEmoKid that fades it out over 1.1 seconds. LateUpdate drives its pulsing
    /// scale.
    /// </summary>
    public void SpawnMorphEffect(Color newColor)
    {
        Sprite currentSpecSprite = SquadBigSymbol;
        if (!currentSpecSprite)
        {
            currentSpecSprite = SquadSymbol;
        }

        if (currentSpecSprite != null && CYEWorldController.Get().IsHumanPlayer(Player))
        {
            if (!SquadMorphEffect)
            {
                // The effect object is not parented to the squad; it is placed at the squad's
                // position once and stays there.
                GameObject newGameObj = new GameObject("SquadMorphEffect");
                SquadMorphEffect = newGameObj.AddComponent<SpriteRenderer>();
                CYEEmoKid emoKid = newGameObj.AddComponent<CYEEmoKid>();
                emoKid.TimeToDie = 1.1f;
                emoKid.SpriteRendererToFadeOut = SquadMorphEffect;
                emoKid.PowOfFade = 4f;

                newGameObj.transform.localScale = Vector3.one;
                newGameObj.transform.position = transform.position;
                SquadMorphEffect.sortingLayerName = "Over2";
            }

            if (SquadMorphEffect)
            {
                SquadMorphEffect.sprite = currentSpecSprite;
                SquadMorphEffect.color = newColor;
            }
        }
    }

    public void SpawnOverSizeEffect(Color newColor, bool forRecruiting = false)
    {

    }

    /// <summary>
    /// Scaled-time work runs only while Time.timeScale is above 0. The pulse value and flag
    /// positions are updated every frame. A paused start-up period places disabled persons on their
    /// tile.
    /// </summary>
    void LateUpdate()
    {
        // A squad without a tile skips everything, including the blink pulse and flag positioning.
        if (!MyTile)
            return;

        // Reset every frame, so it is true only in the frame in which a target flag was spawned
        // below.
        JustCreatetNewTargetFlag = false;

		if (Time.timeScale > 0f)
		{
			//Checking killedq
			if ((People.Count + InactivePeople.Count) <= 0)
			{
				Killed = true;
			}
			else
			{
                Killed = false;
			}
			
			if (Killed)
			{
				DestroySquad();
				return;
			}

			//Line check
			if (LineDrawer && Path.Count <= 0 && DrawPath.Count > 0)
			{
				// Once the path is used up, a line that still has vertices is emptied and pushed
				// to the drawer so it disappears.
				DrawPath.Clear();
                LineDrawer.SetPath(DrawPath);
			}

            // Marks that tile damage happened this frame, which blocks the HP rounding below.
            bool TileApplyKill = false;


			//Tile applied kill
            if (MyTile && MyTile.TakingLifeMultiplier > 0f && MyDefenseAgainstMelee > 0f)
            {
                // Damage applies only while the tile takes life and melee defence is positive; the
                // positive defence also keeps the division below from being by zero. Subtracting
                // the interval keeps the leftover time, so ticks keep pace with frame time. The
                // timer is reset once the tile stops hurting.
                LifeTakingByTileTimer += Time.deltaTime;
                float TickInterval = CYEMainConfig.Get().CombatSettings.CombatTickInterval * 1f;
                if (LifeTakingByTileTimer >= TickInterval)
                {
                    //Kill it
                    LifeTakingByTileTimer -= TickInterval;

                    float MassKillCoefficent = CYEMainConfig.Get().CombatSettings.CombatTickPowerMultiplier;
                    float MassEffectConst = CYEMainConfig.Get().CombatSettings.MassEffectConst;
                    // Example with assumed settings, multiplier 1, defence 2, coefficient 3 and
                    // MassEffectConst 0.5: ClusterEffect = 2 / 2 = 1 and KillCount = 3 * 1 * 0.5 +
                    // 1 * 0.5 = 2. It is then raised to at least the minimum plus a quarter of
                    // itself and rounded to two decimals.
                    float ClusterEffect = (MyTile.TakingLifeMultiplier + 1f) / MyDefenseAgainstMelee;
                    float KillCount = MassKillCoefficent * ClusterEffect * MassEffectConst + ClusterEffect * (1f - MassEffectConst);
                    if (KillCount > 0)
                        KillCount = Mathf.Max(KillCount, CYEMainConfig.Get().GameplaySettings.MinimumKillCountPerSquad + KillCount * 0.25f);
                    KillCount = Mathf.Round(KillCount * 100f) / 100f;
                    // realKillCount keeps the uncapped amount, while KillCount is capped at the HP
                    // the squad has left.
                    float realKillCount = KillCount;

                    KillCount = Mathf.Min(KillCount, PeopleHPSumValue + InactivePeopleHPSumValue);

                    // Movement and seizure flags are saved and restored around KillPeople, so
                    // whatever it does to them is undone and tile damage leaves the movement state
                    // as it was.
                    bool DuringMovementClone = DuringMovement;
                    bool WaitForTileSeizureClone = WaitForTileSeizure;
                    KillPeople(KillCount, realKillCount, true, true, -666f, -666f, true);
                    DuringMovement = DuringMovementClone;
                    WaitForTileSeizure = WaitForTileSeizureClone;
                    TileApplyKill = true;
                }
            }
            else
            {
                LifeTakingByTileTimer = 0f;
            }

            // HP rounding runs offline (no net army controller) or on the master client, which
            // also tells the net controller to round the same squad.
            if(!CYENetArmyController.Get() || PhotonNetwork.isMasterClient)
            {
                // Rounding needs a fully idle squad: not under fire, no path, no inactive HP, not
                // moving or fighting, and no tile damage this frame or pending.
                if (!IsAttackedFromDistant && Path.Count <= 0 && InactivePeopleHPSum <= 0f && !DuringMovement && !DuringCombat && !TileApplyKill && LifeTakingByTileTimer <= 0f)
                {
                    bool IsShieldedFromDistant = false;
                    CYESquadDistantAttacks DA = GetActiveDistantAttacks();
                    // A squad whose distant attack targets a shielder squad skips rounding.
                    if (DA && DA.CurrentTargetSquad && DA.CurrentTargetSquad.SquadType.Contains("Shielder"))
                    {
                        IsShieldedFromDistant = true;
                    }

                    if (!IsShieldedFromDistant)
                    {
                        // More people times the default fracture than the HP sum means someone
                        // holds a partial share. For example, 5 people × 1 > 4.5 HP, so RoundHP
                        // ceils the last person.
                        if (People.Count * CYEMainConfig.Get().GameplaySettings.DefaultHPFracture > PeopleHPSum)
                        {
                            RoundHP();
                            {
                                if (CYENetArmyController.Get())
                                    CYENetArmyController.Get().RoundSquadHP(this);
                            }
                        }
                    }
                }
            }

            //Boost check
            List<CYEItem> CheckForBoost = CYEWorldController.Get().GetItemsAt(gameObject.transform.position);

            // This only hides the boost effect when the neighbour multiplier is at most 1; nothing
            // here shows it.
            if (BoostEffect && AttackBoostMultByNeighbors <= 1f)
            {
                BoostEffect.SetActive(false);
            }


            //Creating Flag for ourselves

            if (!SquadFlag)
            {
                // The flag is created only for squads with a symbol and without CanMeleeWithHis.
                if (SquadSymbol)
                {
					if(!CanMeleeWithHis)
						SquadFlag = SpawnSquadFlag();
                }
            }

            //Spawn of target

            if(!MovementTargetSquadFlag)
            {
                // A target flag is needed while a path remains, or when an empty squad's average
                // people position drifts more than 0.75 from the squad. Only human, uncontrolled
                // squads outside the story map get one.
                if (Path.Count > 0 || (People.Count <= 0 && (AvargePeoplePosition - transform.position).magnitude > 0.75f))
                {
					if (!IsDuringControll)
					{
						bool CanSpawnTargetFlag = CYEWorldController.Get().IsHumanPlayer(Player) && !CYEWorldController.Get().StoryMapController;

						if (CanSpawnTargetFlag)
						{
							CYEFlagController tf = SpawnSquadFlag();

							Vector3 OwnerCalculated = transform.position;
							if (Path.Count > 0)
							{
								// The flag sits at the last path point plus the default offset, or
								// at the squad itself when there is no path.
								OwnerCalculated = (Vector3)Path[Path.Count - 1];
							}
							else
							{
								OwnerCalculated = transform.position;
							}
							tf.transform.position = OwnerCalculated + CYEMainConfig.Get().GraphicsSettings.GetDefaultFlagOffset();
							JustCreatetNewTargetFlag = true;

							tf.transform.parent = transform;
							SetNewMovementTargetSquadFlag(tf.gameObject);
						}
					}
                }
            }

            //Update Flags;

            UpdateFlagGraphics();           

			//MyDefense Sum with Item from ground
			
            MyDefenseAgainstMelee = DefaultMyDefenseAgainstMelee;
            // Both defences start from their defaults each frame, so a ground item's divider lasts
            // only while the squad stands on it. Tile damage earlier in this frame used last
            // frame's values.
            MyDefenseAgainstDistantAttack = DefaultMyDefenseAgainstDistantAttack;
            if (CheckForBoost != null && CheckForBoost.Count > 0)
            {
                // Only the first dummy item owned by another player applies, because of the break.
                // For example, a default of 4 with divider 2 gives 2. A zero default is left
                // unchanged.
                if (Player == CYE_PLAYER.PLAYER1 || Player == CYE_PLAYER.PLAYER2)
                {
                    foreach (var item in CheckForBoost)
                    {
                        if (item)
                        {
                            CYEDummyItemController Dummy = item.HelperDummy;
                            if (Dummy)
                            {
                                if (Dummy.HelperItem.OwnerPlayer != Player)
                                {
									if(DefaultMyDefenseAgainstMelee > 0f)
										MyDefenseAgainstMelee = DefaultMyDefenseAgainstMelee / Dummy.EnemyDefenseDivider;
									if(DefaultMyDefenseAgainstDistantAttack > 0f)
										MyDefenseAgainstDistantAttack = DefaultMyDefenseAgainstDistantAttack / Dummy.EnemyDefenseDivider;
                                    break;
                                }
                            }
                        }
                    }
                }
            }


            // The average people position is refreshed before the click mesh, the line code and
            // the subsidence marks read it.
            CalculateAvargePeoplePosition();
            if (ClickableMesh && !CYEWorldController.Get().StoryMapController)
            {
                ClickableMesh.transform.position = AvargePeoplePosition;
            }

            //Line drawer
            if (LineDrawer)
            {
                // Distance between the squad's anchor and where its people actually are.
                float DistFromPeoples = (AvargePeoplePosition - transform.position).magnitude;

                // AreWeBusy ends true when any human army controller belongs to this squad's
                // player.
                bool AreWeBusy = false;
                foreach (var PlayerUI in CYEWorldController.Get().HumanArmyControllers)
                {
                    if (PlayerUI.Player == Player)
                    {
                        AreWeBusy = true;
                    }
                }



                // For non-human squads, or once no path remains and people have caught up, the
                // line is cleared. Beyond 0.3 with at least two children, one child is destroyed
                // per frame; within 0.3 the whole path is cleared.
                if (!AreWeBusy || (Path.Count <= 0 && (InactivePeople.Count <= 0 || DistFromPeoples < 0.8f)))
                {
                    //Clear
                    if (LineDrawer.transform.childCount > 0)
                    {
                        if (DistFromPeoples > 0.3f && LineDrawer.transform.childCount >= 2)
                        {
                            Destroy(LineDrawer.transform.GetChild(0).gameObject);
                        }
                        else if (DistFromPeoples < 0.3f)
                        {
                            DrawPath.Clear();
                            LineDrawer.SetPath(DrawPath);
                        }
                    }
                }
                else
                {

                    // Since && binds tighter than ||, this means inactive people with nothing
                    // drawn, or any remaining path.
                    if (InactivePeople.Count > 0 && DrawPath.Count <= 0 || Path.Count > 0)
                    {
                        // The line is rebuilt only when the squad has changed tile since
                        // PreviousPosition and the first drawn vertex is not already the tile
                        // under its people.
                        if (CYEWorldController.Get().GetTileAt(transform.position).transform.position != CYEWorldController.Get().GetTileAt(PreviousPosition).transform.position)
                        {
                            if (DrawPath.Count <= 0 || ((CYELineDrawer.PathVertex)DrawPath[0]).Position != CYEWorldController.Get().GetTileAt(AvargePeoplePosition).transform.position)
                            {
                                CYELineDrawer.PathVertex newPathPos = new CYELineDrawer.PathVertex();
                                newPathPos.Correct = true;
                                DrawPath.Clear();
                                CYETileController RefDrawTargetTile = null;
                                // The line starts at the tile under the people when they are
                                // within 0.5, otherwise at the previous tile, and at the squad's
                                // position if no tile is found; z is forced to the squad's z.
                                if(DistFromPeoples < 0.5f)
                                {
                                    RefDrawTargetTile = CYEWorldController.Get().GetTileAt(AvargePeoplePosition);
                                }
                                else
                                {
                                    RefDrawTargetTile = CYEWorldController.Get().GetTileAt(PreviousPosition);
                                }

                                if(RefDrawTargetTile)
                                    newPathPos.Position = RefDrawTargetTile.transform.position;
                                else
                                    newPathPos.Position = gameObject.transform.position;

                                newPathPos.Position.z = transform.position.z;
                                CYELineDrawer.PathVertex LastPassedLineVertex = null;

                                DrawPath.Add(newPathPos);

                                // The squad's own position is inserted only when it is on another
                                // tile and does not coincide with Path[0], the start vertex, or
                                // the last vertex.
                                if (MyTile != RefDrawTargetTile)
                                {
                                    if ((Path.Count > 0 && (gameObject.transform.position.x == ((Vector3)Path[0]).x && gameObject.transform.position.y == ((Vector3)Path[0]).y)) ||
                                        gameObject.transform.position.x == newPathPos.Position.x && gameObject.transform.position.y == newPathPos.Position.y)
                                    {
                                    }
                                    else
                                    {
                                        newPathPos = new CYELineDrawer.PathVertex();
                                        newPathPos.Correct = true;

                                        newPathPos.Position = gameObject.transform.position;

                                        LastPassedLineVertex = null;
                                        if (DrawPath.Count > 0)
                                        {
                                            LastPassedLineVertex = (CYELineDrawer.PathVertex)DrawPath[DrawPath.Count - 1];
                                        }

                                        if (LastPassedLineVertex != null && newPathPos.Position.x == LastPassedLineVertex.Position.x && newPathPos.Position.y == LastPassedLineVertex.Position.y)
                                        {
                                        }
                                        else
                                            DrawPath.Add(newPathPos);
                                    }
                                }
                                if (Path.Count > 0)
                                {
                                    // Path points equal in x and y to the last added vertex are
                                    // skipped, so the line never gets consecutive duplicate
                                    // vertices.
                                    for (int i = 0; i < Path.Count; ++i)
                                    {
                                        newPathPos = new CYELineDrawer.PathVertex();

                                        newPathPos.Position = (Vector3)Path[i];
                                        newPathPos.Position.z = transform.position.z;
                                        newPathPos.Correct = true;

                                        LastPassedLineVertex = null;
                                        if (DrawPath.Count > 0)
                                        {
                                            LastPassedLineVertex = (CYELineDrawer.PathVertex)DrawPath[DrawPath.Count - 1];
                                        }

                                        if (LastPassedLineVertex != null && newPathPos.Position.x == LastPassedLineVertex.Position.x && newPathPos.Position.y == LastPassedLineVertex.Position.y)
                                        {
                                            continue;
                                        }

                                        DrawPath.Add(newPathPos);
                                    }
                                }

                                LineDrawer.SetPath(DrawPath);
                                // The drawer's LateUpdate is invoked right after SetPath, in the
                                // same frame as the path change.
                                LineDrawer.LateUpdate();
                            }
                        }
                    }
                }
            }

            // Tiles under the people are flagged for subsidence: the tile at the average position
            // if the people drift beyond 0.8, otherwise MyTile. This is skipped for a dragon that
            // still has inactive people. Nothing here clears the flag.
            if (!ThisIsDragon || InactivePeople.Count == 0)
            {
				if ((AvargePeoplePosition - transform.position).magnitude > 0.8f)
				{
					CYETileController ttc = CYEWorldController.Get().GetTileControllerAt(AvargePeoplePosition);
					if(ttc)
						ttc.SubsidenceBySquadPersons = true;
				}
				else
					if(MyTile)
						MyTile.SubsidenceBySquadPersons = true;

            }


            // A moving squad, or one with inactive people, also marks the tile at its own
            // position.
            if (Path.Count > 0 || InactivePeople.Count > 0)
            {
				CYETileController ttc = CYEWorldController.Get().GetTileControllerAt(transform.position);
				if (ttc)
					ttc.SubsidenceBySquadPersons = true;
            }

			if (!MovedOnSide)
			{
				CYETileController ttcp = CYEWorldController.Get().GetTileControllerAt(AvargePeoplePosition);
				if (ttcp)
					ttcp.SubsidenceBySquadPersons = true;
			}

            if (SquadFlag)
            {
                CYESquadDistantAttacks mda = GetActiveDistantAttacks();
                // The flag shows as disabled while the squad is blocked or in combat with people,
                // unless its distant attack has a forced target and someone is under attack.
                SquadFlag.SetIsDisabled((IsUnderBlocking() || IsDuringCombat) && (!mda || !mda.ForcedTargetSquad || !mda.SomeoneUnderAttack) && People.Count > 0);
            }

            //Some selection correction

            if (IsSelected || CYEWorldController.IsStoryMap)
            {
                if (SquadFlag)
                {
                    // Selected squads, and every squad on the story map, show a selected flag.
                    SquadFlag.SetIsSelected(true);
                }

                if (!SelectionObject && !CYEWorldController.IsStoryMap)
                {
                    // PLAYER2 uses the Generia prefab and every other player the Barbarian one.
                    // The object is created once and follows the people below.
                    GameObject BuildingForSelection = CYEMainConfig.Get().GameplaySettings.BarbarianSquadSelectionPrefab;
                    if (Player == CYE_PLAYER.PLAYER2)
                        BuildingForSelection = CYEMainConfig.Get().GameplaySettings.GeneriaSquadSelectionPrefab;

                    if (BuildingForSelection)
                        SelectionObject = Instantiate(BuildingForSelection, transform.position, SelectionObjectStartRot) as GameObject;
                    if (SelectionObject)
                        SelectionObject.transform.parent = transform;
                }

                // BlinkingDelta wraps to stay in [0, 1) and advances by unscaled time, driving the
                // pulse value computed after this block.
                BlinkingDelta += Time.unscaledDeltaTime;
                if (BlinkingDelta > 1f)
                    BlinkingDelta -= 1f;
            }
            else
            {
                if (SquadFlag)
                {
                    SquadFlag.SetIsSelected(false);
                }

                
                if (SelectionObject)
                {
                    // Deselecting destroys both selection objects at once and resets the blink,
                    // which makes the pulse value 0.
                    DestroyImmediate(SelectionObject);
                    SelectionObject = null;
                }

                if (TargetSelectionObject)
                {
                    DestroyImmediate(TargetSelectionObject);
                    TargetSelectionObject = null;
                }
                BlinkingDelta = 0f;
            }
		}

        // A cosine pulse over BlinkingDelta: 0 at 0 and 1, peaking at 1 at 0.5. For example, a
        // delta of 0.25 gives 0.5, so flags rise by up to 0.1.
        float Utricky = (Mathf.Cos((BlinkingDelta - 0.5f) * Mathf.PI * 2f) * 0.5f + 0.5f);
        FlagAnimHeightPos = Utricky * 0.1f;

        UpdateFlagsPositions();

		if (Time.timeScale > 0f)
		{
			if (SelectionObject)
			{
				SelectionObject.transform.position = AvargePeoplePosition;
			}

			if (TargetSelectionObject)
			{
				// The target marker fades between 0.3 and 0.5 alpha and shrinks from scale 1.15 at
				// pulse 0 to 1 at pulse 1.
				TargetSelectionObject.GetComponentInChildren<SpriteRenderer>().color = new Color(0f, 1f, 0f, 0.3f + Utricky * 0.2f);
				TargetSelectionObject.transform.localScale = Vector3.one * (1f + 0.15f * (1f - Utricky));
			}

			if (IsSelected && !CYEWorldController.IsStoryMap)
			{
				foreach (CYESquadPersonController Person in People)
				{
					Person.NotifyHighlight(Utricky);
				}
				foreach (CYESquadPersonController Person in InactivePeople)
				{
					Person.NotifyHighlight(Utricky);
				}
			}

			bool CanPlayUISound = true;
			// UI sounds play only for a player driven by a human army controller.
			if (Player == CYE_PLAYER.PLAYER1 && !CYEWorldController.Get().IsHumanArmyControllerForPlayer1)
			{
				CanPlayUISound = false;
			}
			else if (Player == CYE_PLAYER.PLAYER2 && !CYEWorldController.Get().IsHumanArmyControllerForPlayer2)
			{
				CanPlayUISound = false;
			}


			if (CanPlayUISound && IsSelected && !PrevIsSelected)
			{
                // On the story map, the focus sound and voice play only when story map dragging is
                // off.
                if (!CYEWorldController.IsStoryMap || !CYEMainConfig.Get().InputSettings.CanDragStoryMap)
                {
                    CYESoundManager.Get().SpawnRandomSound(FocusSounds, transform.position);
                    if (CurrentVoiceSet != null)
                    {
                        SpawnVoice(CurrentVoiceSet.Focus, transform.position);
                    }
                }
			}

			// IsSelected takes the request collected in NextIsSelected, which is then cleared, so
			// selection must be requested again for the next frame.
			IsSelected = NextIsSelected;
			NextIsSelected = false;
            PrevIsSelected = IsSelected;

			if (TalkCloud)
			{
				// The cloud follows the people, and combat or distant fire forces the quarrel
				// type.
				TalkCloud.transform.position = AvargePeoplePosition + TalkCloud.CloudOffset;
				if (IsDuringCombat || IsAttackedFromDistant)
					TalkCloud.CurrentType = CYE_TALK_TYPE.QUARREL;
			}


			if (CanPlayFunnyIdleAnimation && CYEMainConfig.Get().GraphicsSettings.MaxFunnyIdleInterval > 0f)
			{
				// The countdown starts only when a maximum interval is configured; after each
				// trigger it is re-rolled between the min and max settings.
				FunnyIdleInterval -= Time.deltaTime;
				if (FunnyIdleInterval <= 0f)
				{
					if (People.Count > 0)
					{
						List<int> FoundedPers = new List<int>();
						float minHight = 9999f;
						int SliceCount = 0;

						// Collects indexes whose y is below the running minimum plus 0.02, and the
						// minimum follows each accepted y. For example, y values 1.0, 0.5, 0.51,
						// 0.9 collect indexes 0, 1 and 2; the first person is always taken.
						foreach (var Per in People)
						{
							float newly = Per.transform.position.y;
							if (newly < (minHight + 0.02f))
							{
								minHight = newly;
								FoundedPers.Add(SliceCount);
							}
							SliceCount++;
						}


						int RandInd = UnityEngine.Random.Range(0, People.Count);
						if (FoundedPers.Count > 0)
						{
							RandInd = FoundedPers[UnityEngine.Random.Range(0, FoundedPers.Count)];
						}

						// ElementAt walks the linked list to the chosen index.
						People.ElementAt(RandInd).TriggerFunnyIdle();
					}

					FunnyIdleInterval = UnityEngine.Random.Range(CYEMainConfig.Get().GraphicsSettings.MinFunnyIdleInterval, CYEMainConfig.Get().GraphicsSettings.MaxFunnyIdleInterval);
				}
			}

			if (!IsDuringControll)
			{
				// Input is dropped whenever the squad is not under control.
				CurrentInput = null;
			}

            //Dragon
            if (ThisIsDragon)
            {
                ThisDragon.UpdateVis();
            }

          

			// Saved after every use this frame. IsJustReachTile is true only in the frame in which
			// the counter becomes 1.
			PreviousAvargePeoplePosition = AvargePeoplePosition;
			if (People.Count > 0)
			{
                IsJustReachTileCount++;
                TimeSinceReachTile += Time.deltaTime;
                IsJustReachTile = (IsJustReachTileCount == 1);
			}


            UpdateFlagText();

            // When ShowTargetFlag is off the target flag is hidden; otherwise it is shown and its
            // text refreshed, even when no flag exists.
            if (!ShowTargetFlag && MovementTargetSquadFlag)
            {
                if (MovementTargetSquadFlag.IsVisible)
                    MovementTargetSquadFlag.SetVisible(false);
            }
            else
            {
                if (MovementTargetSquadFlag && !MovementTargetSquadFlag.IsVisible)
                    MovementTargetSquadFlag.SetVisible(true);

                UpdateTargetFlagText();
            }



			UpdateMovementSound();

            //Destroy line on blocking
            if(LineDrawer && MovementPath.Count > 0)
            {
                // The path line blinks while the squad is held up: blocked, waiting for a squad,
                // fighting, waiting for seizure, or standing on an enemy tile that is mid-morph
                // with progress.
                if (IsUnderBlocking() || WaitForSquad || DuringCombat || WaitForTileSeizure || (MyTile.Player != Player && MyTile.DuringMorph && MyTile.IsSomeProgress))
                {
                    LineDrawer.NotifyBlinking();
                }
            }

			// Persons with disabled components get LateUpdatePerson called from here. The next
			// node is read before each call, so the walk survives the current node being removed
			// from the list.
			LinkedListNode<CYESquadPersonController> tmp = People.First;
			LinkedListNode<CYESquadPersonController> tmpNext = tmp;
			while(tmpNext != null)
			{
				tmp = tmpNext;
				tmpNext = tmpNext.Next;

				CYESquadPersonController Per = tmp.Value;
				if (Per && !Per.enabled)
				{
					Per.LateUpdatePerson();
				}
			}

            tmp = InactivePeople.First;
            tmpNext = tmp;
            while (tmpNext != null)
            {
                tmp = tmpNext;
                tmpNext = tmpNext.Next;

                CYESquadPersonController Per = tmp.Value;
                if (Per && !Per.enabled)
                {
                    Per.LateUpdatePerson();
                }
            }

            if (SquadMorphEffect)
			{
                // FadeOutD maps the first 0.4 of the fade delta onto 0 to 1 and stays 1 after
                // that. The lerp speeds up tenfold once the raw delta passes 0.15. For example, a
                // raw 0.06 gives F = 0.15 and a target scale of about 1.96; a raw 0.4 or more
                // gives about 1.19.
                float HalfMorphTime = 0.15f;
                CYEEmoKid EK = SquadMorphEffect.GetComponent<CYEEmoKid>();
                if(EK)
                {
                    float FadeOutD = EK.GetFadeOutDelta();
                    float MorphSpeedDegradationSpeed = 1f;
                    if (FadeOutD > HalfMorphTime)
                    {
                        MorphSpeedDegradationSpeed = 10f;
                    }
                    if (FadeOutD < 0.4f)
                    {
                        FadeOutD = FadeOutD / 0.4f;
                    }
                    else
                    {
                        FadeOutD = 1f;
                    }

                    float Meph = Mathf.Abs(HalfMorphTime - FadeOutD);

                    float MorphEffect = FadeOutD * 0.05f + (1f - Meph) * 0.95f;


                    SquadMorphEffect.transform.localScale = Vector3.Lerp(SquadMorphEffect.transform.localScale, Vector3.one + Vector3.one * MorphEffect, Time.deltaTime * 8f * MorphSpeedDegradationSpeed);
                }
			}


            if (SquadOverSizeEffect)
            {
                // Same scaling as the morph effect but weighted 0.1 and 0.9, and cut to a quarter
                // for recruiting.
                float HalfMorphTime = 0.15f;
                CYEEmoKid EK = SquadOverSizeEffect.GetComponent<CYEEmoKid>();
                if (EK)
                {
                    float FadeOutD = EK.GetFadeOutDelta();
                    float MorphSpeedDegradationSpeed = 1f;
                    if (FadeOutD > HalfMorphTime)
                    {
                        MorphSpeedDegradationSpeed = 10f;
                    }
                    if (FadeOutD < 0.4f)
                    {
                        FadeOutD = FadeOutD / 0.4f;
                    }
                    else
                    {
                        FadeOutD = 1f;
                    }

                    float Meph = Mathf.Abs(HalfMorphTime - FadeOutD);

                    float MorphEffect = FadeOutD * 0.1f + (1f - Meph) * 0.9f;

                    if (SquadOverSizeEffectForRecruiting)
                        MorphEffect *= 0.25f;

                    SquadOverSizeEffect.transform.localScale = Vector3.Lerp(SquadOverSizeEffect.transform.localScale, Vector3.one + Vector3.one * MorphEffect, Time.deltaTime * 8f * MorphSpeedDegradationSpeed);
                }
            }

        }

		//Async person moveing
		if(Time.timeScale <= 0f && CYEWorldController.Get().UnscaledTimeSinceAwake < 1.5f)
		{
			// While paused within 1.5 unscaled seconds of world awake, disabled persons are placed
			// at MyTile's sprite height and their visuals and shadows refreshed. MyTile is
			// non-null here because of the early return at the top.
			CYETileController ttc = CYEWorldController.Get().GetTileControllerAt(transform.position);
			if(ttc)
				ttc.SubsidenceBySquadPersons = true;

			LinkedListNode<CYESquadPersonController> tmp = People.First;
			LinkedListNode<CYESquadPersonController> tmpNext = tmp;
			while(tmpNext != null)
			{
				tmp = tmpNext;
				tmpNext = tmpNext.Next;

				CYESquadPersonController Per = tmp.Value;
				if (Per && !Per.enabled)
				{
					Per.TileUnderPersonPosBeforeKill.y = MyTile.SpriteLocalPosition.y;
					Per.UpdateVisualPersonObject(false, true);
					Per.UpdateShadow();
				}
			}
		
			tmp = InactivePeople.First;
            tmpNext = tmp;
            while (tmpNext != null)
            {
                tmp = tmpNext;
                tmpNext = tmpNext.Next;

                CYESquadPersonController Per = tmp.Value;
                if (Per && !Per.enabled)
                {
					Per.TileUnderPersonPosBeforeKill.y = MyTile.SpriteLocalPosition.y;
					Per.UpdateVisualPersonObject(false, true);
					Per.UpdateShadow();
                }
            }
		}
	}

	/// <summary>
	/// A null flag is ignored and the current flag is a no-op. Otherwise the old flag goes through
	/// RemoveTargetFlag first. If newFlag lacks a CYEFlagController, the target flag ends up null.
	/// </summary>
	public void SetNewMovementTargetSquadFlag(GameObject newFlag)
	{
		if (!newFlag)
			return;

		if (!MovementTargetSquadFlag || newFlag != MovementTargetSquadFlag)
		{
			if (MovementTargetSquadFlag)
			{
				RemoveTargetFlag();
			}

			MovementTargetSquadFlag = newFlag.GetComponent<CYEFlagController>();
			if (MovementTargetSquadFlag)
			{
                MovementTargetSquadFlag.gameObject.SetActive(true);

                // The "Input" suffix is added only once, and the flag becomes the squad's first
                // child at 0.75 opacity.
                if (!MovementTargetSquadFlag.name.Contains("Input"))
                    MovementTargetSquadFlag.name = MovementTargetSquadFlag.name + "Input";
                MovementTargetSquadFlag.transform.parent = transform;
                MovementTargetSquadFlag.transform.SetAsFirstSibling();
                MovementTargetSquadFlag.IsTargetFlag = true;
				MovementTargetSquadFlag.SetOpacity(0.75f, true);
                MovementTargetSquadFlag.UpdateSorters();
            }
		}
	}

	/// <summary>
	/// Without inactives, needs at least one active person, since People.Last is read unchecked.
	/// The last person's fracture is ceiled and clamped to [0, default]; for example, 0.3 becomes 1
	/// when the default is at least 1.
	/// </summary>
	public void RoundHP(bool withInactives = false)
	{
		UpdateHPSumFractureBeforeRound();

		if (withInactives)
		{
			// Pools the last active person's fracture with all inactive HP and ceils the total.
			// The shortfall goes first to the last active person, up to the default, then to
			// inactive people in order. Example, default 1: 0.4 + 1.3 = 1.7, ceiled to 2, so the
			// last person gets 0.3 and becomes 0.7.
			float Hp = InactivePeopleHPSumValue;
			if (People.Count > 0)
				Hp += People.Last.Value.HPFracture;

			float roundedHp = Mathf.CeilToInt(Hp);
			if (roundedHp != Hp)
			{
				float hpdiff = roundedHp - Hp;
				if (People.Count > 0)
				{
					CYESquadPersonController LA = People.Last.Value;

					float maxPossAdd = Mathf.Min(CYEMainConfig.Get().GameplaySettings.DefaultHPFracture - LA.HPFracture, hpdiff);
					LA.HPFracture += maxPossAdd;
					hpdiff -= maxPossAdd;
				}

				if (hpdiff > 0f)
				{
					foreach (var ilout in InactivePeople)
					{
						float maxPossAdd = Mathf.Min(CYEMainConfig.Get().GameplaySettings.DefaultHPFracture - ilout.HPFracture, hpdiff);
						ilout.HPFracture += maxPossAdd;
						hpdiff -= maxPossAdd;

						if (hpdiff <= 0f)
							break;
					}
				}

				// The HP sum is recomputed only when rounding changed something.
				UpdateHPSum();
			}
		}
		else
		{
			CYESquadPersonController LA = People.Last.Value;
			float roundedHp = Mathf.Clamp(Mathf.CeilToInt(LA.HPFracture), 0f, CYEMainConfig.Get().GameplaySettings.DefaultHPFracture);
			if (LA.HPFracture != roundedHp)
			{
				LA.HPFracture = roundedHp;
				UpdateHPSum();
			}
		}
	}
}
