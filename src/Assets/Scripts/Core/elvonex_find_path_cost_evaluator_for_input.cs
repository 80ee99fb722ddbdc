/*
 * Decides which tile-to-tile edges a squad may take when routing from player input, and what each
 * edge costs. IsEdgePossible refuses tiles that cannot be entered, and also tiles whose occupying
 * squads block this squad. CalculateEdgeCost starts from 1 and adds a small position-based
 * tie-breaker. For a squad it then adds or subtracts amounts for morphing enemy ground, entering
 * or leaving its own territory, slow tiles, nearby rival squads and ranged fire.
 */
using UnityEngine;

/// <summary>
/// 评估移动到指定瓷砖的代价(用于玩家输入)
/// </summary>
public class CYEFindPathCostEvaluatorForInput : CYEFindPathCostEvaluator {

	//==========================================================================================================================================

	/// <summary>
	/// 士兵
	/// </summary>
	public CYESquadController Squad;

	//==========================================================================================================================================

	/// <summary>
	/// 边是否是可能的
	/// </summary>
	/// <param name="edge">边</param>
	/// <param name="from">从顶点</param>
	/// <param name="to">到顶点</param>
	/// <returns>返回边是否是可能的,比如为true则表示是可能的,为false则表示是不可能的</returns>
	public override bool IsEdgePossible (CYEWalkingEdge edge, CYEWalkingVertex from, CYEWalkingVertex to)
	{
        //瓷砖不可进入
        if (edge.ConnectTo.Tile.Enterable == false) {
            return false;
        }

        // The start tile is never checked for blockers. Outside story maps the destination tile is
        // not checked either, so a squad can be sent onto an occupied target. On story maps the
        // destination must pass the checks too.
        if (edge.ConnectTo.Tile != from.Tile && (CYEWorldController.IsStoryMap || edge.ConnectTo.Tile != to.Tile)) { //Ignore to in storymap

            #region Squad Blocks Movement

            if (Squad && edge.ConnectTo.Tile.SquadsList.Count > 0) {
                foreach (CYESquadController squad in edge.ConnectTo.Tile.SquadsList) {

                    if (squad.People.Count <= 0) {
                        continue;
                    }

                    if (squad.People.Count > 0) {
                        if (squad.Player != CYE_PLAYER.NONE || squad.ThisDragon || !squad.IsDuringMovement || squad.MovementPath.Count <= 0 || squad.IsDuringCombat) {

                            #region Not Following A Path

                            // An occupant that is owned by a player, a dragon, not moving along a
                            // path, or fighting will block. It does not block only if the config
                            // allows passing through same-type squads and the occupant is not
                            // fighting, belongs to this squad's player and has the same type.
                            if (!CYEMainConfig.Get().InputSettings.CanMoveTroughSameType || squad.IsDuringCombat
                                    || squad.Player != Squad.Player || squad.SquadType != Squad.SquadType) {
                                //不智能,但是给玩家直接的Feedback
                                return false;
                            }

                            #endregion

                        }
                    }

                    //计算是否被阻挡

                    if (squad.CanMeleeWithHis && squad.SquadType != Squad.SquadType) {
                        // A squad that can melee with this one blocks it whenever their types
                        // differ, even if the check above let it through.
                        return false;
                    }

                    if ((!CYEMainConfig.Get().InputSettings.CanSendOversizePeopleCount) && !squad.CanMeleeWithHis
                            && squad.Player == Squad.Player && squad.SquadType == Squad.SquadType
                                && squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue >= CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad) {
                        // Unless oversize sending is allowed, a friendly same-type squad that
                        // cannot melee blocks once its active plus inactive HP sum reaches the
                        // per-squad cap.
                        return false;
                    }

                }
            }

            #endregion

        }

        return true;
	}

	/// <summary>
	/// 计算边的开销
	/// </summary>
	/// <param name="edge">边</param>
	/// <param name="from">从顶点</param>
	/// <param name="to">到顶点</param>
	/// <returns>边的开销</returns>
	public override float CalculateEdgeCost (CYEWalkingEdge edge, CYEWalkingVertex from, CYEWalkingVertex to)
	{
		#region Variables

		float ret = 1.0f;

		//首选最近的路径
		//给每条边分配一个权重(开销)，让其偏向直线排列（我们对到达连接顶点的点的差异进行校正，
		//即使我们通过最近的一条边进行连接）

		float cz = ((edge.ConnectTo.Tile.transform.position.x + edge.ConnectTo.Tile.transform.position.y * 1.12345f) * 0.001f);
		cz += (edge.ConnectTo.Index) * 0.0001f;
		cz += (edge.ConnectFrom.Index2D - edge.ConnectTo.Index2D).magnitude * 0.1f;
		// cz stays small next to the fixed penalties. For a tile at (2, 3) with Index 4, reached
		// by a diagonal step of (1, 1), it is about 0.0054 + 0.0004 + 0.141 = 0.147.
		ret += cz;

		bool is_squad = Squad != null;

		#endregion

		#region Morphing Tile(If We're A Squad Controller)

		//如果地形变形尚未完成，尽量不要通过它
		if (is_squad && (!CYEMainConfig.Get().GameplaySettings.CanMoveFromEnemyToEnemyTile) && !Squad.AlwaysCanMoveOnAllTiles 
				&& edge.ConnectFrom.Tile.Player != CYE_PLAYER.NEUTRAL 
			       && edge.ConnectFrom.Tile.Player != Squad.Player
				    && edge.ConnectTo.Tile.Player != CYE_PLAYER.NEUTRAL 
				       && edge.ConnectTo.Tile.Player != Squad.Player) {

			#region Morphing And Enemies

			// This runs only when both tiles belong to a player other than this squad's and are
			// not neutral. need_time is the remaining morph fraction divided by the morphing
			// speed: progress 0.5 at a coefficient of 2 gives 0.25, which adds 0.0045.
			float need_time = 1.0f - edge.ConnectFrom.Tile.MorphProgress;
			float morphing_coeficient = from.Tile.MorphingSpeedPerPerson * Squad.RealTileMorphingSpeed;
			if (morphing_coeficient > 0.0f) {
				need_time /= morphing_coeficient;
			}

			ret += (need_time * 0.018f);

			#endregion

		}

		#endregion

		#region Tiles Speed

		if (is_squad) {
			if (edge.ConnectTo.Tile.Player != Squad.Player) {
				ret += 0.1f;
			}

			if (!Squad.AlwaysCanMoveOnAllTiles) {
				bool is_entering = false;

				//如果我不在自己的领地
				if (edge.ConnectFrom.Tile.Player != Squad.Player) {

					//如果，我走向自己的或中立的领地，则减去enter tile cost,让我走
					if (edge.ConnectTo.Tile.Player == Squad.Player || edge.ConnectTo.Tile.Player == CYE_PLAYER.NEUTRAL) {
						// Stepping from foreign ground into own or neutral ground subtracts 0.5.
						// is_entering then stops a neutral-to-neutral step from also paying the
						// leave cost below.
						ret -= 0.5f;
						is_entering = true;
					}

				}

				//否则，如果我要走向非己方的领地
				if (!is_entering && edge.ConnectTo.Tile.Player != Squad.Player) {

					//如果，我是从己方或中立的领地走出，则增加 the "Leave Cost"
					if (edge.ConnectFrom.Tile.Player == Squad.Player || edge.ConnectFrom.Tile.Player == CYE_PLAYER.NEUTRAL) {
						// Leaving own or neutral ground for a tile owned by someone else adds 0.5,
						// on top of the 0.1 already added for any target tile that is not the
						// squad's own.
						ret += 0.5f;
					}
				}

				#region 每个瓷砖都有自己的效果实现

				//地形加成（带有伤害和恢复场地）
				ret += 21.0f * (1.0f - Mathf.Clamp(edge.ConnectFrom.Tile.MovementSpeedMultiplier, 0.0f, 1.0f));
				// Each end of the edge adds 21 times its missing speed fraction, so a tile with
				// multiplier 0.5 adds 10.5 and a tile at 1 or above adds nothing.
				ret += 21.0f * (1.0f - Mathf.Clamp(edge.ConnectTo.Tile.MovementSpeedMultiplier, 0.0f, 1.0f));

				#endregion

				//如果附近有对方的同类部队，增加开销
				if (edge.ConnectTo.Tile.SquadsList.Count > 0) {
					foreach (CYESquadController squad in edge.ConnectTo.Tile.SquadsList) {

						if (squad.People.Count <= 0) {
							continue;
						}

						if (squad.SquadType == Squad.SquadType
						   && squad.SquadTile.Player != Squad.Player
						    ) {
							#region Opposite

							// Each non-empty squad of the same type on the target tile whose own
							// tile is not ours adds 1 when it stands within 3 units.
							if ((squad.transform.position - Squad.transform.position).magnitude <= 3.0f) {
								ret += 1.0f;
							}

							#endregion
						}

					}
				}

			}

			#region Ignore Tiles Under Fire

			{
                if (edge.ConnectTo.Tile.SquadsWithDistantAttackList.Count > 0) {
                    foreach (CYESquadController squad in edge.ConnectTo.Tile.SquadsWithDistantAttackList) {
                        if ((squad.Player != Squad.Player)) {
                            if (squad.SquadTile != to.Tile) { //临时子弹轨迹不会被遮挡
                                if (squad.HelperDistantAttacks.BlockDistantAttackTarget) {
                                    // Each enemy ranged squad that covers the target tile and
                                    // blocks its target adds 4, unless that squad stands on the
                                    // destination tile. This check runs even for squads with
                                    // AlwaysCanMoveOnAllTiles.
                                    ret += 4.0f;
                                }
                            }
                        }
                    }
                }
            }

			#endregion

		}

		#endregion

		#region Clean And Sanity Of And Result

		if (ret < 0.0f) { //如果为负,那么证明上面的地形加成太高了,deduction太多了,导致结果为负.那么取ret=cz(仅仅有考虑距离因素的开销)
			ret = cz;
		}

		#endregion

		return ret;
	}
}
