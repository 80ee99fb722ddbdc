/*
 * Moves a squad one step along its queued path, splitting it or merging it into squads already on
 * the next tile. It first trims path nodes the squad already stands on, then checks the player's
 * other squads to decide whether to stop, wait or continue. If the squad may enter the next tile,
 * it totals the HP already there against the per-squad cap and moves only what fits. The people
 * moved go into a new squad or into an own-player squad already on that tile. An emptied source
 * squad hands over its flag and network id and is destroyed, while a partly sent one may keep its
 * path to send the rest later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CYESquadController : MonoBehaviour 
{

	/// <summary>
	/// Returns the squad that received people on this step, whether newly spawned or merged into,
	/// or null when nothing moved because the path was empty or the squad was blocked, waiting or
	/// unable to enter the next tile.
	/// </summary>
	public CYESquadController MoveAlongPath( bool overrideTask = false, CYEAISquadHelper.TASK newTask = CYEAISquadHelper.TASK.NONE )
	{
		
		if ( !SquadPrefab || !WasStart )
		{
			return null;
		}

		CYESquadController newSquad = null;

		// Nodes equal to the current position are already reached; DrawPath is trimmed in step so
		// the drawn line keeps matching Path.
		while ( this.Path.Count > 0 && this.transform.position == (Vector3)Path[ 0 ] )
		{
			Path.RemoveAt( 0 );

			if ( this.DrawPath.Count > 0 )
			{
				this.DrawPath.RemoveAt( 0 );
			}
		}

		// An empty path after trimming ends movement and clears the tile-seizure wait, so a later
		// call does not try again.
		if ( Path.Count == 0 )
		{
			DuringMovement = false;
			this.WaitForTileSeizure = false;
			Debug.LogError( "Trying to move squad with empty path" );
			return newSquad;
		}

		// A squad already waiting for another squad is treated as blocked, so it is not sent this
		// step.
		bool underBlock = this.IsUnderBlocking() || this.WaitForSquad;

		if ( this.Path.Count >= 1 && !this.ThisIsDragon ) 
		{
			// Only the first own-player squad that meets the conflict test below is handled,
			// because of the break at the end of that block.
			foreach ( CYESquadController squad in CYEWorldController.Get().AllSquads )
			{
				if ( squad && squad != this && squad.Player == this.Player && !squad.CanMeleeWithHis && squad != this.DestinationSquad )
				{
					// An idle own-player squad of another type on the next node stops this squad,
					// unless its tile holds this player's finished building with HelperSquadMorph
					// set.
					if ( this.Path.Count > 0 && squad.Path.Count <= 0 && (Vector3)Path[ 0 ] == squad.transform.position && squad.SquadType != this.SquadType )
					{
						if ( !( squad.MyTile.Player == this.Player && squad.MyTile.BuildingOnTile &&  !squad.MyTile.BuildingOnTile.Incomplete && squad.MyTile.BuildingOnTile.HelperSquadMorph ) )
						{
							this.StopMovement();
						}
					}

					// Conflict: both squads end on the same single next node, or this squad's next
					// node is the other moving squad's current position.
					if ( ( !squad.IsUnderBlocking() && !this.WaitForSquad && squad.InactivePeople.Count <= 0  || this.Path.Count <= 1 ) && ( squad.Path.Count >= 1 && this.Path.Count == 1 && ( Vector3 ) squad.Path[ 0 ] == ( Vector3 ) Path[ 0 ] ) || ( squad.Path.Count > 0 && this.Path.Count > 0 && (Vector3)Path[ 0 ] == squad.transform.position) )
					{
						if ( squad.WaitForSquad || squad.Path.Count <= 0 )
						{
							// If the other squad's final node is this squad's next node, this
							// squad stops instead of walking into it.
							if ( squad.Path.Count > 0 && this.Path.Count > 0 && (Vector3)Path[ 0 ] == (Vector3)squad.Path[ squad.Path.Count - 1 ] )
							{
								this.StopMovement();
							}
							if ( !squad.WaitForSquadCount )
							{
								squad.StopMovement();
							}
						}
						else if ( !squad.WaitForSquad )
						{
							if ( squad.DuringMovement || squad.People.Count <= 0 )
							{
								// Waiting applies only when the two squads head for different
								// final nodes; a squad already waiting returns at once instead of
								// registering twice.
								if ( squad.Path.Count > 0 && this.Path.Count > 0 && (Vector3)Path[ Path.Count - 1 ] != (Vector3)squad.Path[ squad.Path.Count -1 ] )
								{
									if( this.WaitForSquad )
									{
										return newSquad;
									}
									this.NotifyWaitForSquad();
									underBlock = true;
								}
							}
						}

						// StopMovement clears Path, so an empty path here means this squad was
						// stopped above and must not move.
						if ( Path.Count <= 0 )
						{
							this.WaitForSquad = false;
							return newSquad;
						}
						break;
					}
				}
			}
		}

		bool canEnterFinalTile = Path.Count > 0  && this.CanEnterTile( this.gameObject.transform.position , (Vector3)Path[ 0 ] );

		if ( underBlock || !canEnterFinalTile || this.WaitForSquad )
		{
			return newSquad;
		}
		// All squads on the next tile; their HP decides how many people may still enter under the
		// cap.
		List<CYESquadController> foundSquad = CYEWorldController.Get().GetSquadAt( (Vector3)Path[ 0 ] );

		// The amount asked for, kept so PeopleToSend can be capped now and the unsent rest worked
		// out at the end.
		float tempPeopleToSend = PeopleToSend;

		if ( canEnterFinalTile )
		{
			CYESquadController mixerSquad = null;

			float hpsum = 0;

			bool otherSquadFromOtherPlayer = false;

			// Any squad of another player here, including neutral ones, blocks the
			// HelperSquadMorph exception in the merge tests below.
			if ( foundSquad != null )
			{
				for ( int i = 0 ; i < foundSquad.Count; i++ )
				{
					if ( foundSquad[ i ].Player != this.Player )
					{
						otherSquadFromOtherPlayer = true;
						break;
					}
				}

				// hpsum adds own-player squads that may share the tile and neutral squads other
				// than dragons. mixerSquad ends as the last own-player squad, but is cleared when
				// that squad counts toward hpsum only through CanMeleeWithHis or a helper
				// building, as its type differs.
				for ( int i = 0 ; i < foundSquad.Count; i++ )
				{
					CYESquadController squad = foundSquad[ i ];

					if ( squad == this )
					{
						continue;
					}

					squad.UpdateHPSum();
					if ( squad.Player == this.Player )
					{
						mixerSquad = squad;

						if ( squad.SquadType == this.SquadType || squad.CanMeleeWithHis || (!otherSquadFromOtherPlayer && squad.SquadTile.Player == this.Player && squad.SquadTile.BuildingOnTile && !squad.SquadTile.BuildingOnTile.Incomplete && squad.SquadTile.BuildingOnTile.HelperSquadMorph) )
						{	
							if ( squad.SquadType != this.SquadType )
							{
								mixerSquad = null;
							}

							hpsum += squad.InactivePeopleHPSum + squad.PeopleHPSum;
						}

					}
					else if ( squad.Player == CYE_PLAYER.NONE && !squad.ThisIsDragon )
					{
						hpsum += squad.InactivePeopleHPSum + squad.PeopleHPSum;
					}
				}
			}
		
			float basePeopleToSend = PeopleToSend;

			float fromMixerHpSum = 0f;
			float HPSumFromPreviousSquad = 0f;

			bool AddingMovementStop = false;

			// Pass-through for human players: when an own-player squad blocks the next tile and
			// this path goes further, that squad is sent on along the same path so this one can
			// follow.
			if ( CYEMainConfig.Get().InputSettings.CanMoveTroughSameType && CYEWorldController.Get().IsHumanPlayer( this.Player ) && mixerSquad && this.Path.Count > 1 )
			{
				CYESquadController preferedSquad = mixerSquad;
			
				if ( this.PathByPathFinding || ( preferedSquad.Path.Count <= 0 && (Vector3)Path[ Path.Count - 1 ] != preferedSquad.transform.position ) )
				{
					bool haveWayToSquad = false;
					// A way exists if any path tile other than the two squads' own tiles is empty,
					// or if the last tile holds an own squad of this type still under the cap.
					for ( int i = 0; i < Path.Count; i++ )
					{
						CYETileController t = CYEWorldController.Get().GetTileControllerAt( (Vector3)Path[i] );
						if ( t && t != SquadTile && t != preferedSquad.SquadTile )
						{
							if ( t.SquadsList.Count <= 0 )
							{
								haveWayToSquad = true;
								break;
							}
							else if ( i == ( Path.Count -1 ) )
							{
								for ( int n = 0; n < t.SquadsList.Count; n++ )
								{
									CYESquadController ch = t.SquadsList[ n ];
									if ( ch && ch.Player == Player && ch.SquadType == this.SquadType && (  ch.InactivePeopleHPSum + ch.PeopleHPSum ) < CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad )
									{
										haveWayToSquad = true;
										break;
									}
								}
							}
						}
						if ( haveWayToSquad )
						{
							break;
						}
					}

					if ( haveWayToSquad )
					{
						if ( preferedSquad.SquadType == this.SquadType || preferedSquad.CanMeleeWithHis || ( !otherSquadFromOtherPlayer && preferedSquad.SquadTile.Player == this.Player && preferedSquad.SquadTile.BuildingOnTile && !preferedSquad.SquadTile.BuildingOnTile.Incomplete && preferedSquad.SquadTile.BuildingOnTile.HelperSquadMorph ) )
						{
							bool temporalyStop = false;

							List<Vector3> path = new List<Vector3>();

							for ( int i = 0; i < Path.Count; i++ )
							{
								path.Add( (Vector3)Path[ i ] );
							}

							// reverseSend is the room left on the tile, e.g. cap 10 with hpsum 6.4
							// gives 10 - 7 = 3.
							float reverseSend = CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad - Mathf.Ceil( hpsum );

							if ( tempPeopleToSend > reverseSend )
							{
								this.PeopleToSend = tempPeopleToSend;
							}
							else
							{
								this.PeopleToSend = Mathf.Min( reverseSend , tempPeopleToSend );
							}
							this.PeopleToSend = Mathf.Ceil( this.PeopleToSend );

							if ( mixerSquad )
							{
								if ( this.PeopleToSend > hpsum )
								{
									fromMixerHpSum = this.PeopleToSend;

									if ( fromMixerHpSum > 0f )
									{
										// A negative value means the blocking squad holds fewer
										// people than are being sent, so it moves off first and
										// its new squad waits for this many people.
										float refulData = Mathf.Ceil( mixerSquad.PeopleHPSum + mixerSquad.InactivePeopleHPSum ) - fromMixerHpSum;

										if (  refulData < 0f )
										{
											mixerSquad.PathByPathFinding = this.PathByPathFinding;
											CYESquadController mixerNewSquad = mixerSquad.StartMovement( path , PeopleToSend , true , CYEAISquadHelper.TASK.NONE );
											if ( mixerNewSquad )
											{
												mixerNewSquad.NotifyWaitForSquadCount( PeopleToSend );
											}

											// Whatever the blocking squad could not send itself is
											// sent again later from the receiving squad.
											HPSumFromPreviousSquad = this.PeopleToSend - mixerSquad.SendedPeople;
										}
									}

									fromMixerHpSum = 0f;
								}
								else
								{
									mixerSquad.PathByPathFinding = this.PathByPathFinding;
									CYESquadController mixerNewSquad = mixerSquad.StartMovement( path , mixerSquad.Path.Count > 0 ? Mathf.Ceil( mixerSquad.PeopleHPSum + mixerSquad.InactivePeopleHPSum  ) : PeopleToSend , false , CYEAISquadHelper.TASK.NONE );
									if ( mixerNewSquad && fromMixerHpSum > 0f )
									{
										List<CYESquadPersonController> peopleFromMixer = this.TransferPeople( fromMixerHpSum , false );
										if ( peopleFromMixer.Count > 0 )
										{
											mixerNewSquad.AddPeople( peopleFromMixer , this , false , this.MovementSoundObject );
										}
									}
								}

								if ( mixerSquad )
								{
									mixerSquad.UpdateHPSum();
								}

								// The blocking squad may have been emptied or destroyed by its own
								// StartMovement, and then there is nothing to merge into.
								if ( !mixerSquad || mixerSquad.People.Count <= 0 )
								{
									mixerSquad = null;
								}

								// hpsum is reread from the blocking squad, since part of it may
								// have left the tile.
								if ( preferedSquad )
								{
									hpsum = preferedSquad.PeopleHPSum + preferedSquad.InactivePeopleHPSum;
								}
								else
								{
									hpsum = 0;
								}

								if ( preferedSquad )
								{
									// The receiving squad is later stopped if the blocking squad
									// stays put or this was the last step.
									if ( preferedSquad.Path.Count <= 0 || this.Path.Count <= 1 )
									{
										AddingMovementStop = true;
									}
								}

								if ( temporalyStop )
								{
									AddingMovementStop = false;
								}

							}

						}

					}

				}
			}

			// Final cap: with cap 10, hpsum 7.3 and 5 asked, min(10 - 8, 5) gives 2; a full tile
			// gives 0 or less and nobody moves.
			PeopleToSend = Mathf.Min( CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad - Mathf.Ceil( hpsum ) , tempPeopleToSend );
			PeopleToSend = Mathf.Ceil( PeopleToSend );

			// A full own-player squad on a reachable tile shows the red oversize effect when
			// nothing could be sent.
			if ( this.PeopleToSend <= 0 && mixerSquad && mixerSquad.SquadTile.IsAchievable && Mathf.CeilToInt( mixerSquad.InactivePeopleHPSumValue + mixerSquad.PeopleHPSumValue ) >= CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad )
			{
				mixerSquad.SpawnOverSizeEffect( Color.red );
			}

			// SendedPeople is the rounded-up HP actually taken, which can differ from PeopleToSend
			// when fractions are split.
			List<CYESquadPersonController> Transfer = TransferPeople( this.PeopleToSend );
			this.SendedPeople = 0f;
			foreach ( CYESquadPersonController person in Transfer )
			{
				this.SendedPeople += person.HPFracture;
			}
			this.SendedPeople = Mathf.Ceil( this.SendedPeople );
			if ( Transfer.Count > 0 )
			{
				if ( underBlock )
				{
					mixerSquad = null;
				}
				// With no squad to merge into, a new squad is spawned on the next node and carries
				// the rest of the path without that node.
				if ( mixerSquad == null )
				{
					GameObject newPerson;
					if ( underBlock || Path.Count <= 0 )
					{
						newPerson= Instantiate( this.SquadPrefab , this.gameObject.transform.position , this.gameObject.transform.rotation ) as GameObject;
					}
					else
					{
						newPerson = Instantiate( this.SquadPrefab , (Vector3)this.Path[ 0 ] , this.gameObject.transform.rotation ) as GameObject;
					}

					mixerSquad = newPerson.GetComponent<CYESquadController>();

					SquadInitData squadData = new SquadInitData();

					squadData.Player = this.Player;
					squadData.FromSquad = this;

					if ( this.Path.Count > 1 || underBlock )
					{
						squadData.ShouldGo = true;
						squadData.Path = (ArrayList)this.Path.Clone();
						if ( !underBlock )
						{
							squadData.Path.RemoveAt( 0 );
						}

						squadData.DrawPath = (ArrayList)this.DrawPath.Clone();

						if ( !underBlock && squadData.DrawPath.Count > 0 )
						{
							squadData.DrawPath.RemoveAt( 0 );
						}
					}
					else
					{
						squadData.ShouldGo = false;
					}

					squadData.PeopleCount = PeopleToSend;
					squadData.People = Transfer;

					if ( MovementSoundObject )
					{
						squadData.MovementSoundObject = MovementSoundObject;
					}

					if ( this.AIHelper )
					{
						if ( overrideTask )
						{
							squadData.SquadTask = newTask;
						}
						else
						{
							squadData.SquadTask = this.AIHelper.CurrentTask;
						}
					}

					// InitSquad is delivered by Unity's SendMessage, so it runs on every component
					// of the new object that defines it.
					mixerSquad.gameObject.SendMessage( "InitSquad" , squadData );

					if ( underBlock )
					{
						mixerSquad.NotifyWaitForSquad();
						mixerSquad.DuringMovement = true;
					}

					mixerSquad.PathByPathFinding = PathByPathFinding;

					mixerSquad.BlinkingDelta = this.BlinkingDelta;

					if ( SelectionObject )
					{
						mixerSquad.SelectionObjectStartRot = SelectionObject.transform.rotation;
					}

					if ( AddingMovementStop )
					{
						mixerSquad.StopMovement();
					}

					// Item children are copied here, while the merge branch below moves them,
					// because this squad may keep people of its own.
					foreach ( Transform child in gameObject.transform )
					{
						GameObject child1 = child.gameObject;
						if ( child.tag.Equals( "Item" ) )
						{
							GameObject itemWO = Instantiate( child1 );
							itemWO.transform.SetParent( mixerSquad.transform , false );
							itemWO.transform.position = AvargePeoplePosition;
						}
					}
					// When this squad is now empty, the new squad takes over its network id, so
					// the network keeps tracking one squad.
					if ( CYENetArmyController.Get() )
					{
						if ( this.People.Count == 0 && this.InactivePeople.Count == 0 )
						{
							mixerSquad.NetID = this.NetID;
						}
						else
						{
							mixerSquad.NetID = CYENetArmyController.Get().GetNextSquadNetId( this.Player );
						}
					}
					
				}
				else
				{
					if ( mixerSquad.PeopleToSend > 0f )
					{
						basePeopleToSend = mixerSquad.PeopleToSend;
					}
					if ( mixerSquad )
					{
						mixerSquad.AddPeople( Transfer , this , false , MovementSoundObject );

						// Children are copied into a list first because reparenting them changes
						// the transform's child list during the loop.
						foreach ( Transform child in gameObject.transform.Cast<Transform>().ToList() )
						{
							if ( child.tag.Equals( "Item" ) )
							{
								child.transform.SetParent( mixerSquad.transform , false );
								child.transform.position = AvargePeoplePosition;

							}
						}
					}
				}
				if ( mixerSquad )
				{
					newSquad = mixerSquad;

					newSquad.FromSquad = this;
					newSquad.PeopleToSend = basePeopleToSend;

					// Left-over HP from the pass-through step is started again along this squad's
					// path from the receiving squad.
					if ( HPSumFromPreviousSquad > 0 )
					{
						List<Vector3> path = new List<Vector3>();

						for ( int i = 0; i < Path.Count; i++ )
						{
							path.Add( (Vector3)Path[ i ] );
						}

						CYESquadController send = newSquad.StartMovement( path , HPSumFromPreviousSquad , false , CYEAISquadHelper.TASK.NONE );
					}

				}
			}

			if ( CYENetArmyController.Get() && mixerSquad )
			{
				CYENetArmyController.Get().MoveSquad( NetID , mixerSquad.NetID , (Vector3)Path[ 0 ] , PeopleToSend );
			}

			// An emptied squad hands its flag to the receiver, replacing the receiver's own flag,
			// and passes on the later of the two move times.
			if ( ( this.People.Count == 0 && this.InactivePeople.Count == 0 ) )
			{
				if ( mixerSquad && SquadFlag)
				{
					if ( mixerSquad.SquadFlag )
					{
						if ( CYEPoolManager.Get() )
						{
							CYEPoolManager.Get().Push( mixerSquad.SquadFlag.gameObject , CYEPoolManager.ObjectType.SQUAD_FLAG );
						}
						else
						{
							DestroyImmediate( mixerSquad.SquadFlag );
						}
						mixerSquad.SquadFlag = null;
					}
					SquadFlag.transform.parent = mixerSquad.gameObject.transform;
					SquadFlag.transform.SetAsLastSibling();
					mixerSquad.SquadFlag = SquadFlag;
					mixerSquad.SquadFlag.BroadcastMessage( "SetPlayer" , mixerSquad.Player , SendMessageOptions.DontRequireReceiver );
					mixerSquad.TimeOfMove = Mathf.Max( mixerSquad.TimeOfMove , this.TimeOfMove );
					SquadFlag = null;
				}
			}

			// An emptied squad leaves its tile and is destroyed; no later code in this method
			// reads its people.
			if ( ( this.People.Count == 0 && this.InactivePeople.Count == 0 ) )
			{
				this.MyTile.OnSquadExit( this );

				this.SendMessage( "ExitTile" , this.MyTile , SendMessageOptions.DontRequireReceiver );

				this.DestroySquad();
			}
		}

		bool recalcPeopleToSend = false;

		// When the last step reaches an own squad of the same type in combat or shooting at a
		// target that cannot be engaged in melee, the path is kept and the rest is sent later.
		if ( !(( this.People.Count == 0 && this.InactivePeople.Count == 0 )) && tempPeopleToSend > 0f && Path.Count == 1 && foundSquad != null && foundSquad.Count > 0 )
		{
			foreach ( CYESquadController squad in foundSquad )
			{
				if ( squad && squad.Player == this.Player && squad.SquadType == this.SquadType )
				{
					CYESquadDistantAttacks distant = squad.GetActiveDistantAttacks();

					if ( squad.IsThisRealCombat || ( distant && distant.CurrentTargetSquad && !distant.CurrentTargetSquad.CanMeleeWithHis  ) )
					{
						recalcPeopleToSend = true;
					}
				}
			}
		}

		if ( recalcPeopleToSend )
		{
			// Example: 8 asked and 3 sent leaves PeopleToSend at 5 for the next call.
			PeopleToSend = tempPeopleToSend - PeopleToSend;
		}
		else
		{
			// Otherwise all movement state is reset, as in StopMovement, plus the tile-seizure
			// wait.
			DuringMovement = false;
			this.WaitForTileSeizure = false;
			PathByPathFinding = false;
			IsDuringControll = false;
			Path.Clear();
			DrawPath.Clear();
			if ( LineDrawer )
			{
				LineDrawer.SetPath( DrawPath );
			}

			this.RemoveTargetFlag();
			this.RefreshDestinationTile();
		}

		return newSquad;
		
	}

}
