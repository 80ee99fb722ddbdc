/*
 * Manages the people that make up a squad. Each person is a CYESquadPersonController carrying an
 * HPFracture. People that are in place sit in the People linked list, and people still walking in
 * sit in InactivePeople. Each list has a running sum in PeopleHPSum or InactivePeopleHPSum.
 * AddPeople receives persons from another squad or from nowhere: it blends distant-attack timers,
 * morphs persons when squad types differ, and either seats them at once or sends them walking.
 * JoinToSquad moves this squad's people into another squad through TransferPeople and AddPeople,
 * then calls DestroySquad. KillPeople removes HP from the list tails and plays the death effects.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ArabicSupport;
using Photon;

public partial class CYESquadController: MonoBehaviour
{
	/// <summary>
	/// Recomputes the cached mean positions only when someone is still walking in, when the active
	/// count changed since the last call, or when forced. Otherwise the previous averages stay.
	/// Only people whose game object is active are counted. The sprite average uses
	/// AnimPersonObject where a person has one.
	/// </summary>
	public void CalculateAvargePeoplePosition(bool forceRecalculate = false)
	{
		if (InactivePeople.Count > 0 || (People.Count > 0 && (forceRecalculate || People.Count != LastPeopleCountForAvargeCalculation)))
		{
			AvargeActivePeoplePosition = Vector3.zero;
			AvargeInactivePeoplePosition = Vector3.zero;
			AvargePeoplePosition = Vector3.zero;
			AvargeSpritePeoplePosition = Vector3.zero;
			int inactivePeopleAvargeCountPosition = 0;
			// Walks from tail to head and steps `current` back before the body runs, so the
			// `continue` for hidden people cannot stall the loop.
			var last = InactivePeople.Last;
			var current = last;
			while (current != null)
			{
				last = current;
				current = current.Previous;

				CYESquadPersonController	iterator = last.Value;
				if (!iterator.gameObject.GetActive())
					continue;
				inactivePeopleAvargeCountPosition++;
				AvargePeoplePosition += iterator.transform.position;
				AvargeInactivePeoplePosition += iterator.transform.position;
				if (iterator.AnimPersonObject)
					AvargeSpritePeoplePosition += iterator.AnimPersonObject.transform.position;
				else
					AvargeSpritePeoplePosition += iterator.transform.position;
			}

			int activePeopleAvargeCountPosition = 0;
			last = People.Last;
			current = last;
			while (current != null)
			{
				last = current;
				current = current.Previous;

				CYESquadPersonController	iterator = last.Value;
				if (!iterator || !iterator.gameObject.GetActive())
					continue;
				activePeopleAvargeCountPosition++;
				AvargePeoplePosition += iterator.transform.position;
				AvargeActivePeoplePosition += iterator.transform.position;
				if (iterator.AnimPersonObject)
					AvargeSpritePeoplePosition += iterator.AnimPersonObject.transform.position;
				else
					AvargeSpritePeoplePosition += iterator.transform.position;
			}

			// Example: 3 counted walkers and 2 counted active people divide the overall and sprite
			// sums by 5. With nobody counted, both averages stay at Vector3.zero.
			float sum = inactivePeopleAvargeCountPosition + activePeopleAvargeCountPosition;
			if (sum > 0)
			{
				AvargePeoplePosition /= sum;
				AvargeSpritePeoplePosition /= sum;
			}
			// When a group has no counted members, its average falls back to the overall average
			// instead of staying at zero.
			if (inactivePeopleAvargeCountPosition > 0)
				AvargeInactivePeoplePosition /= inactivePeopleAvargeCountPosition;
			else
				AvargeInactivePeoplePosition = AvargePeoplePosition;
			if (activePeopleAvargeCountPosition > 0)
				AvargeActivePeoplePosition /= activePeopleAvargeCountPosition;
			else
				AvargeActivePeoplePosition = AvargePeoplePosition;
		}

		// Recorded even when nothing was recomputed, so a later call with an unchanged count and
		// nobody walking does no work.
		LastPeopleCountForAvargeCalculation = People.Count;
	}

	/// <summary>
	/// Merges this squad into destSquad: moves as much HP as fits under the per-squad cap, lets
	/// AddPeople seat it, destroys persons that ended up in neither of destSquad's lists, then
	/// destroys this squad.
	/// </summary>
	public void JoinToSquad(CYESquadController destSquad)
	{
		// Both sums are refreshed first because the HP fields are read just below.
		UpdateHPSum();
        destSquad.UpdateHPSum();
		float totalPeopleBufferOccupationCount = 0.0f;

		// Occupancy is measured in HP, not in person count.
		totalPeopleBufferOccupationCount += destSquad.InactivePeopleHPSum + destSquad.PeopleHPSum;
		if (totalPeopleBufferOccupationCount > 0.0f)
		{
			// The take-over voice plays only when the destination already holds HP and exactly one
			// side is neutral. The side that is not neutral plays it.
			if (Player == CYE_PLAYER.NONE || destSquad.Player == CYE_PLAYER.NONE)
			{
				if (Player != CYE_PLAYER.NONE)
					PlayUnitTakeOverVO();
				else
					destSquad.PlayUnitTakeOverVO();
			}
		}

		// Example: a cap of 20, 15 HP already at the destination and 8 HP here give min(5, 8) = 5
		// HP to transfer.
		float squadFreeSpaceForPeople = Math.Min((CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad - totalPeopleBufferOccupationCount), InactivePeopleHPSum + PeopleHPSum);

		List<CYESquadPersonController> peopleTransferToNewSquad = new List<CYESquadPersonController>();
		peopleTransferToNewSquad = TransferPeople(squadFreeSpaceForPeople, false);
		// Paths are compared index by index, starting from the end of the destination's path. If
		// the destination path is longer than this one, the first index checked is out of range
		// and the loop stops with no mismatch. On a mismatch, the transferred HP is added to
		// destSquad.PeopleToSend, rounded up (2.5 HP adds 3).
		if (destSquad.Path.Count > 0 && Path.Count > 0)
		{
			bool	invalideSquadPath = false;
			for (int iTile = destSquad.Path.Count - 1; iTile >= 0; iTile--)
			{
				if (iTile >= Path.Count)
					break;
				if (destSquad.Path[iTile] != Path[iTile])
				{
					invalideSquadPath = true;
					break;
				}
			}
			if (invalideSquadPath)
			{
				float	transferedHP = 0.0f;
				foreach (CYESquadPersonController iTransferedPerson in peopleTransferToNewSquad)
				{
					transferedHP += iTransferedPerson.HPFracture;
				}
				destSquad.PeopleToSend += Mathf.Ceil(transferedHP);
			}
		}

		if (peopleTransferToNewSquad.Count > 0)
			destSquad.AddPeople(peopleTransferToNewSquad, this, true);

		// AddPeople can fold a person's HP into the destination tail without listing that person.
		// Such leftovers are found by scanning both destination lists and destroyed here.
		foreach (CYESquadPersonController personController in peopleTransferToNewSquad)
		{
			bool	personIsRelevant = false;
			foreach (CYESquadPersonController person in destSquad.People)
			{
				if (person == personController)
				{
					personIsRelevant = true;
					break;
				}
			}
			foreach (CYESquadPersonController person in destSquad.InactivePeople)
			{
				if (person == personController)
				{
					personIsRelevant = true;
					break;
				}
			}
			if (!personIsRelevant)
			{
				UnityEngine.Object.Destroy(personController.gameObject);
			}
		}

		DestroySquad();
	}

	/// <summary>
	/// Normalizes a list so that persons below DefaultHPFracture are raised to it. It then drops
	/// surplus tail persons and gives the remainder to the new last person. Example with a default
	/// of 1: [1, 0.4, 0.3] sums to 1.7 and becomes [1, 1, 1]. The tail is trimmed while (count-1)
	/// &gt;= ceil(1.7) = 2, which leaves [1, 1]. The last person then gets 1.7 - 1 = 0.7.
	/// </summary>
	private void CleanListOfPeople(LinkedList<CYESquadPersonController> people)
	{
		// Lists of zero or one person are left entirely untouched, including their player
		// assignment.
		if (people.Count <= 1)
			return;

		float sumFracture = 0;
		float excessFracture = 0;
		foreach (CYESquadPersonController iPerson in people)
		{
			// Every listed person is also reassigned to this squad's player.
			iPerson.SetPlayer(Player);
			sumFracture += iPerson.HPFracture;
			if (iPerson.HPFracture < CYEMainConfig.Get().GameplaySettings.DefaultHPFracture)
			{
				excessFracture += iPerson.HPFracture;
				iPerson.HPFracture = CYEMainConfig.Get().GameplaySettings.DefaultHPFracture;
			}
		}
		if ((excessFracture > 0.0f && people.Count > 0) || (people.Count > 1 && ((people.Count - 1) * CYEMainConfig.Get().GameplaySettings.DefaultHPFracture) >= (float)Math.Ceiling(sumFracture)))
		{
			while(people.Count > 1 && ((people.Count - 1) * CYEMainConfig.Get().GameplaySettings.DefaultHPFracture) >= (float)Math.Ceiling(sumFracture))
			{
				Destroy(people.Last.Value.gameObject);
				people.RemoveLast();
			}
			float   curSumFracture = (people.Count - 1) * CYEMainConfig.Get().GameplaySettings.DefaultHPFracture;
			float   lastPersonFracture = sumFracture - curSumFracture;
			// When nothing is left over beyond the full persons, the last person receives the
			// whole sum instead of a non-positive value.
			if (lastPersonFracture <= 0.0f)
			{
				people.Last.Value.HPFracture = sumFracture;
			}
			else
				people.Last.Value.HPFracture = lastPersonFracture;
		}
	}

	/// <summary>
	/// Takes ownership of incoming persons. Every entry except the last is either seated straight
	/// into People (withoutTimeout, or the sender is on the same tile) or sent walking into
	/// InactivePeople. The last entry is handled afterwards and may only top up the People tail.
	/// The caller's list is modified in place when persons are morphed.
	/// </summary>
	public void AddPeople(List<CYESquadPersonController> people
		, CYESquadController fromSquad
		, bool withoutTimeout = false
		, GameObject movementSoundObject = null)
	{
		// Any non-empty delivery triggers ReorganizeSquadDuringBattle at the end.
		bool	isMoving = people.Count > 0;
		if (fromSquad)
		{
			CYESquadDistantAttacks	destDistantAttack = GetActiveDistantAttacks();
			CYESquadDistantAttacks	srcDistantAttack = fromSquad.GetActiveDistantAttacks();

			// When both squads have an active distant attack, the destination's timers become
			// HP-weighted averages of both. Example for the both-cooling branch: dest 10 HP with
			// counter 4 and sender 5 HP with counter 10 give round((40 + 50) / 15) = 6.
			if (destDistantAttack && srcDistantAttack)
			{
				float	destHPSum = (PeopleHPSum + InactivePeopleHPSum);
				float	senderHpSum = 0.0f;
				foreach (CYESquadPersonController iPerson in people)
				{
					senderHpSum += iPerson.HPFracture;
				}
				float	hpSum = destHPSum + senderHpSum;
				float	fullCooldown = CYEMainConfig.Get().CombatSettings.CombatTickInterval * destDistantAttack.PeopleKillIntervalMult;

				if (hpSum > 0.0f)
				{
					if (destDistantAttack.TickCounterForDistantAttackCooldown > 0 && srcDistantAttack.TickCounterForDistantAttackCooldown > 0)
					{
						destDistantAttack.TickCounterForDistantAttackCooldown = (int)Math.Round(((destHPSum * destDistantAttack.TickCounterForDistantAttackCooldown) + (senderHpSum * srcDistantAttack.TickCounterForDistantAttackCooldown)) / hpSum);
						destDistantAttack.TimeToNextDistantAttack = ((destHPSum * destDistantAttack.TimeToNextDistantAttack) + (senderHpSum * srcDistantAttack.TimeToNextDistantAttack)) / hpSum;
					}
					else if (destDistantAttack.TickCounterForDistantAttackCooldown > 0 && srcDistantAttack.TickCounterForDistantAttackCooldown <= 0)
					{
						float	destAddingVal = destHPSum * destDistantAttack.TickCounterForDistantAttackCooldown;
						float	srcRemainingSeria = srcDistantAttack.TickCountForDistantAttackSeries - srcDistantAttack.TickCounterForDistantAttackSeries;
						float	srcAddingValue = senderHpSum * srcRemainingSeria;
						if (srcAddingValue >= destAddingVal)
						{
							float	srcRemainingCooldown = srcDistantAttack.TickCountForDistantAttackCooldown - srcDistantAttack.TickCounterForDistantAttackCooldown;
							float	hpSumForDestAttack = destHPSum * srcRemainingCooldown;
							float	hpSumForSrcAttack = senderHpSum * srcDistantAttack.TickCounterForDistantAttackSeries;
							destDistantAttack.TickCounterForDistantAttackSeries = (int)Math.Round((hpSumForDestAttack + hpSumForSrcAttack) / hpSum);
							// The destination's own timer is mirrored against fullCooldown, which
							// is CombatTickInterval times PeopleKillIntervalMult, before it is
							// averaged with the sender's.
							destDistantAttack.TimeToNextDistantAttack = ((destHPSum * (fullCooldown - destDistantAttack.TimeToNextDistantAttack)) + (senderHpSum * srcDistantAttack.TimeToNextDistantAttack)) / hpSum;
							destDistantAttack.TickCounterForDistantAttackCooldown = 0;
							destDistantAttack.IsDuringRegeneration = false;
						}
						else
						{
							float	hpSumForSrcAttack = senderHpSum * srcRemainingSeria;
							destDistantAttack.TickCounterForDistantAttackCooldown = (int)Math.Round(((destHPSum * destDistantAttack.TickCounterForDistantAttackCooldown) + hpSumForSrcAttack) / hpSum);
							destDistantAttack.TimeToNextDistantAttack = ((destHPSum * destDistantAttack.TimeToNextDistantAttack) + (senderHpSum * (fullCooldown - srcDistantAttack.TimeToNextDistantAttack))) / hpSum;
						}
					}
					else if (destDistantAttack.TickCounterForDistantAttackCooldown <= 0 && srcDistantAttack.TickCounterForDistantAttackCooldown > 0)
					{
						float	srcRemainingCooldown = srcDistantAttack.TickCountForDistantAttackCooldown - srcDistantAttack.TickCounterForDistantAttackCooldown;
						float	hpSumForSrcAttack = senderHpSum * srcRemainingCooldown;
						destDistantAttack.TickCounterForDistantAttackSeries = (int)Math.Round((hpSumForSrcAttack + (destHPSum * destDistantAttack.TickCounterForDistantAttackSeries)) / hpSum);
						destDistantAttack.TimeToNextDistantAttack = ((destHPSum * destDistantAttack.TimeToNextDistantAttack) + (senderHpSum * (fullCooldown - srcDistantAttack.TimeToNextDistantAttack))) / hpSum;
					}
					else
					{
						destDistantAttack.TickCounterForDistantAttackSeries = (int)Math.Round(((destHPSum * destDistantAttack.TickCounterForDistantAttackSeries) + (senderHpSum * srcDistantAttack.TickCounterForDistantAttackSeries)) / hpSum);
						destDistantAttack.TimeToNextDistantAttack = ((destHPSum * destDistantAttack.TimeToNextDistantAttack) + (senderHpSum * srcDistantAttack.TimeToNextDistantAttack)) / hpSum;
						destDistantAttack.TickCounterForDistantAttackCooldown = 0;
						destDistantAttack.IsDuringRegeneration = false;
					}
				}
			}
			// When squad types differ, each incoming person is replaced by a fresh person of this
			// squad that takes its state through Replace. The old object is destroyed and the list
			// slot is overwritten, so callers holding the list see the new controllers.
			if (fromSquad.SquadType != SquadType)
			{
				for (int iPeople = 0; iPeople < people.Count; iPeople++)
				{
					CYESquadPersonController	personController = people[iPeople];
					GameObject	newPersonObject = InstantiateNewPerson(personController.gameObject.transform.position, personController.gameObject.transform.rotation, null);
					CYESquadPersonController	newPersonController = newPersonObject.GetComponent<CYESquadPersonController>();
					newPersonController.Replace(personController);
					newPersonController.MySquad = this;
					people[iPeople] = newPersonController;
					Destroy(personController.gameObject);
				}
				if (CYEWorldController.Get().IsHumanPlayer(Player))
				{
					CYESoundManager.Get().SpawnRandomSound(MorphToSounds, transform.position);
					if (CurrentVoiceSet != null)
						SpawnVoice(CurrentVoiceSet.MorphTo, transform.position);
				}
				SpawnMorphEffect(Color.white);
			}
			else if (movementSoundObject && fromSquad.InactivePeople.Count <= 0)
			{
				if (!MovementSoundObject)
				{
					MovementSoundObject = movementSoundObject;
					if (movementSoundObject == fromSquad.MovementSoundObject)
					{
						PrevInactivePeopleHPSumValueForMovement = fromSquad.PrevInactivePeopleHPSumValueForMovement;
						fromSquad.MovementSoundObject = null;
					}
				}
			}
		}

		// A moving squad that receives people usually stops. With a sender, it stops only when the
		// sender lies roughly ahead along the path. Example: the next tile is to the right (1,0)
		// and the sender is also to the right, so vecToSender is (-1,0), the dot is -1, and
		// movement is cancelled. Path[0] is read here, so Path must be non-empty while
		// DuringMovement holds.
		if (DuringMovement && !IsUnderBlocking() && !WaitForSquad)
		{
			if (fromSquad)
			{
				Vector3	vecToTile = new Vector3();
				vecToTile = (Vector3)Path[0] - gameObject.transform.position;
				vecToTile.z = 0.0f;
				vecToTile.Normalize();
				Vector3	vecToSender = new Vector3();
				vecToSender = gameObject.transform.position - fromSquad.transform.position;
				vecToSender.z = 0.0f;
				vecToSender.Normalize();
				float	rotationDifference = Vector3.Dot(vecToTile, vecToSender);
				if (rotationDifference < -0.95f)
				{
                    IsDuringControll = false;
					DuringMovement = false;
					WaitForTileSeizure = false;
					PathByPathFinding = false;
					Path.Clear();
					DrawPath.Clear();
					if (LineDrawer)
						LineDrawer.SetPath(DrawPath);
					RemoveTargetFlag();
					RefreshDestinationTile();
				}
			}
			else
			{
                IsDuringControll = false;
				WaitForTileSeizure = false;
				DuringMovement = false;
				PathByPathFinding = false;
				Path.Clear();
				DrawPath.Clear();
				if (LineDrawer)
					LineDrawer.SetPath(DrawPath);
				RemoveTargetFlag();
				RefreshDestinationTile();
			}
		}

		// Battle-line x range for placing persons: PLAYER1 uses negated tail and front positions,
		// PLAYER2 uses front then tail, and any other player keeps 0..0. A squad moved to the side
		// uses its last x bounds instead.
		float	xStart = 0.0f;
		float	xGoal = 0.0f;
		switch (Player)
		{
			case CYE_PLAYER.PLAYER1:
				xStart = -GetTailPosForBattle();
				xGoal = -GetFrontPosForBattle();
				break;

			case CYE_PLAYER.PLAYER2:
				xStart = GetFrontPosForBattle();
				xGoal = GetTailPosForBattle();
				break;

			default:
				break;
		}
		if (MovedOnSide)
		{
			xStart = LastMinX;
			xGoal = LastMaxX;
		}

		int		peopleIndex = 0;
		float	addingHP = UpdateSum(people);


		int	outPeopleIndex = 0;
		// ReSharper disable once TooWideLocalVariableScope
		foreach (CYESquadPersonController personController in people)
		{
			// New persons and the final entry borrow MoveOffset from existing members round-robin.
			// Example: with 3 active members, four such persons take the offsets of members 0, 1,
			// 2, 0. InactivePeople is used only when People is empty, and ElementAt walks the
			// linked list each time.
			if (personController.IsNewPerson || personController == people[people.Count - 1] || outPeopleIndex > 0)
			{
				if (People.Count > 0)
				{
					personController.MoveOffset = People.ElementAt(peopleIndex).MoveOffset;
					peopleIndex++;
					if (peopleIndex >= People.Count)
						peopleIndex = 0;
				}
				else if (InactivePeople.Count > 0)
				{
					personController.MoveOffset = InactivePeople.ElementAt(peopleIndex).MoveOffset;
					peopleIndex++;
					if (peopleIndex >= InactivePeople.Count)
						peopleIndex = 0;
				}

				outPeopleIndex--;
			}
		}

		CYEResourceController	res = CYEWorldController.Get().GetResourceAt(gameObject.transform.position);
		// Persons are spread over a resource's extracting area only if a resource with a
		// positive-size area lies at the squad position and the squad has no movement path left or
		// is waiting for a squad.
		bool	isResourceExtractingPosition = res && res.ExtractingArea.width > 0.0f && res.ExtractingArea.height > 0.0f && (MovementPath.Count <= 0 || IsWaitingForSquad());

		CheckShouldExtractResources();

		// Stops one short of the end because the last entry is merged or placed separately below.
		for (int personIndex = 0; personIndex < people.Count - 1; personIndex++)
		{
			CYESquadPersonController personController = people[personIndex];
			personController.SetCombat(DuringCombat);
			personController.MySquad = this;

			// Immediate seating: the person becomes active, goes to the People tail, and its HP is
			// added to PeopleHPSum without any walk.
			if (withoutTimeout || (fromSquad != null && fromSquad.MyTile == MyTile))
			{
				personController.IsActive = true;
				if (People.Count <= 0)
					People.AddFirst(personController.LLNode);
				else
					People.AddLast(personController.LLNode);
				PeopleHPSum += personController.HPFracture;
				continue;
			}

			// The walk cooldown is divided by tile speed. A dragon keeps it unchanged. With a
			// sender, the two tiles' multipliers are averaged: Global 1 with multipliers 2 and 1
			// gives 1 / 1.5 ≈ 0.67. Without a sender, this tile's multiplier alone is used.
			float	movementCooldownMult = GlobalMovementCooldown;
			if (ThisIsDragon)
			{
				movementCooldownMult /= 1.0f;
			}
			else if (fromSquad != null)
			{
				movementCooldownMult /= (fromSquad.MyTile.MovementSpeedMultiplier * 0.5f + MyTile.MovementSpeedMultiplier * 0.5f);
			}
			else
			{
				movementCooldownMult /= MyTile.MovementSpeedMultiplier;
			}
			// Walking persons stay inactive and are appended to InactivePeople until they arrive.
			// Their HP counts in InactivePeopleHPSum meanwhile.
			personController.IsActive = false;
			Vector3	newPos = gameObject.transform.position;
			bool	isMovingPosition = !DuringCombat && !IsDuringBuilding && !MovedOnSide && !ShouldExtractResources;
			if (isResourceExtractingPosition)
			{
				personController.ResetOffset(newPos
					, res.ExtractingArea.xMin
					, res.ExtractingArea.xMax
					, res.ExtractingArea.yMin
					, res.ExtractingArea.yMax);
			}
			else if (personController.IsOffsetFromManualSpacing)
			{
				personController.ResetOffset(newPos, 0.0f, 0.0f, 0.0f, 0.0f);
			}
			newPos = CalculateNewPositionForPerson(personController, xStart, xGoal, isMovingPosition);
			if (ThisIsDragon)
			{
				personController.BeginMove(newPos
					, movementCooldownMult
					, 1.0f
					, 1.0f
					, !DuringCombat && !IsDuringBuilding);
			}
			else if (fromSquad != null)
			{
				personController.BeginMove(newPos
					, movementCooldownMult
					, fromSquad.MyTile.MovementSpeedMultiplier
					, MyTile.MovementSpeedMultiplier
					, isMovingPosition);
			}
			else
			{
				personController.BeginMove(newPos
					, movementCooldownMult
					, MyTile.MovementSpeedMultiplier
					, MyTile.MovementSpeedMultiplier
					, isMovingPosition);
			}
			if (InactivePeople.Count <= 0)
				InactivePeople.AddFirst(personController.LLNode);
			else
				InactivePeople.AddLast(personController.LLNode);
			InactivePeopleHPSum += personController.HPFracture;
		}

		if (people.Count > 0)
		{
			// For immediate seating, the last person's HP is poured into the People tail. Anything
			// above DefaultHPFracture spills back into the last person, who is then appended.
			// Example with a default of 1: a tail of 0.7 plus 0.6 becomes 1, and the last person
			// is appended holding 0.3. Without spill, the last person is listed nowhere.
			if (withoutTimeout || (fromSquad != null && fromSquad.MyTile == MyTile))
			{
				var lastPerson = people[people.Count - 1];
				PeopleHPSum += lastPerson.HPFracture;
				if (People.Count > 0)
				{
					var peoplesTail = People.Last.Value;
					peoplesTail.HPFracture += lastPerson.HPFracture;
					if (peoplesTail.HPFracture > CYEMainConfig.Get().GameplaySettings.DefaultHPFracture)
					{
						float	extraHp = peoplesTail.HPFracture - CYEMainConfig.Get().GameplaySettings.DefaultHPFracture;
						peoplesTail.HPFracture = CYEMainConfig.Get().GameplaySettings.DefaultHPFracture;
						var newPersonTail = lastPerson;
						newPersonTail.IsActive = true;
						newPersonTail.HPFracture = extraHp;
						newPersonTail.SetPlayer(Player);
						newPersonTail.MySquad = this;
						People.AddLast(newPersonTail.LLNode);
						newPersonTail.SetCombat(DuringCombat);
					}
					else if (!lastPerson.MySquad)
					{
						Destroy(lastPerson.gameObject);
					}
				}
				else
				{
					lastPerson.SetCombat(DuringCombat);
					lastPerson.IsActive = true;
					lastPerson.MySquad = this;
					People.AddFirst(lastPerson.LLNode);
				}
			}
			else
			{
				// Without a sender, this walk cooldown is GlobalMovementCooldown unmodified.
				float	movementCooldownMult = GlobalMovementCooldown;
				if (fromSquad != null)
				{
					if (ThisIsDragon)
					{
						movementCooldownMult /= 1.0f;
					}
					else
					{
						movementCooldownMult /= (fromSquad.MyTile.MovementSpeedMultiplier * 0.5f + MyTile.MovementSpeedMultiplier * 0.5f);
					}
				}
				CYESquadPersonController	personController = people[people.Count - 1];
				Vector3	newPos = gameObject.transform.position;
				bool	isMovingPosition = false;
				// Only a new person walks to a moving-formation slot, and only when the squad is
				// neither building nor extracting resources.
				if (personController.IsNewPerson && !IsDuringBuilding && !IsResourcesExtracting)
				{
					isMovingPosition = true;
				}
				if (isResourceExtractingPosition)
				{
					personController.ResetOffset(newPos
						, res.ExtractingArea.xMin
						, res.ExtractingArea.xMax
						, res.ExtractingArea.yMin
						, res.ExtractingArea.yMax);
				}
				else if (personController.IsOffsetFromManualSpacing)
				{
					personController.ResetOffset(newPos, 0.0f, 0.0f, 0.0f, 0.0f);
				}
				newPos = CalculateNewPositionForPerson(personController, xStart, xGoal, ((isMovingPosition || !DuringCombat || ThisIsDragon) && !MovedOnSide));
				if (ThisIsDragon)
				{
					personController.BeginMove(newPos
						, movementCooldownMult
						, 1.0f
						, 1.0f
						, !DuringCombat && !IsDuringBuilding && !MovedOnSide);
				}
				else if (fromSquad != null)
				{
					personController.BeginMove(newPos
						, movementCooldownMult
						, fromSquad.MyTile.MovementSpeedMultiplier
						, MyTile.MovementSpeedMultiplier
						, (isMovingPosition || (!DuringCombat && !IsDuringBuilding)) && !MovedOnSide);
				}
				else
				{
					personController.BeginMove(newPos
						, movementCooldownMult
						, MyTile.MovementSpeedMultiplier
						, MyTile.MovementSpeedMultiplier
						, (isMovingPosition || !DuringCombat || ThisIsDragon) && !MovedOnSide);
					// Debug.DrawLine is visible only in the Unity editor's scene view.
					UnityEngine.Debug.DrawLine(personController.transform.position, newPos);
				}
				personController.MySquad = this;
				InactivePeople.AddLast(personController.LLNode);
				personController.SetCombat(DuringCombat);

				InactivePeopleHPSum += personController.HPFracture;
			}
		}

		if (fromSquad != null)
		{
			// The longer of the two life-taking timers is kept.
			LifeTakingByTileTimer = Mathf.Max(LifeTakingByTileTimer, fromSquad.LifeTakingByTileTimer);

			// The move effect is re-parented here only once the sender has nobody still walking,
			// so a sender still sending people keeps its effect.
			if (!MoveEffect && fromSquad.MoveEffect && fromSquad.InactivePeople.Count <= 0)
			{
				MoveEffect = fromSquad.MoveEffect;
				MoveEffect.transform.parent = transform;
				fromSquad.MoveEffect = null;
			}

			// Items are re-parented to this squad only when the sender is killed or empty.
			if (fromSquad.Killed || (fromSquad.People.Count + fromSquad.InactivePeople.Count) <= 0)
			{
				CYEItem[]	items = fromSquad.GetComponentsInChildren<CYEItem>();
				if (items != null)
				{
					for (int i = 0; i < items.Length; i++)
					{
						CYEItem item = items[i];
						item.transform.parent = transform;
					}
				}
			}
			if (fromSquad.MovementTargetSquadFlag)
			{
				SetNewMovementTargetSquadFlag(fromSquad.MovementTargetSquadFlag.gameObject);
				fromSquad.MovementTargetSquadFlag = null;
			}
		}

		// Only People is normalized. Walkers in InactivePeople keep their fractions until they are
		// handled elsewhere.
		CleanListOfPeople(People);


		UpdateHPSum();

		if (isMoving)
			ReorganizeSquadDuringBattle();
	}

	/// <summary>
	/// Removes `count` HP from the squad, starting at the People tail. It touches walkers only when
	/// canKillDuringMove is set, and any HP left over is otherwise dropped. Dragons and dummies
	/// forward the hit and return before any person is touched. The fromSide values default to
	/// -666.
	/// </summary>
	public void KillPeople(float count, float killForce, bool fromCombat = false, bool canKillDuringMove = false, float fromSideX = -666, float fromSideY = -666, bool withUpdateStatistics = true, bool byBossHit = false)
	{
		float restLifeToTake = count;
		// The death tile is logged per player only for positive counts with statistics enabled.
		if (count > 0.0f && withUpdateStatistics)
		{
			if (Player == CYE_PLAYER.PLAYER1)
				CYEWorldController.Get().LastPlayer1DeathsOnTiles.Add(MyTile);
			else if (Player == CYE_PLAYER.PLAYER2)
				CYEWorldController.Get().LastPlayer2DeathsOnTiles.Add(MyTile);
		}
		// A side value of exactly ±10 turns the squad to face that side.
		if (fromSideX == 10.0f)
			LookAtDir.x = 1.0f;
		else if (fromSideX == -10.0f)
			LookAtDir.x = -1.0f;

		LastKilledPeopleCount += restLifeToTake;

		if (ThisIsDragon)
		{
			if (fromCombat)
				LastEnemyKillingForce += killForce;
			ThisDragon.TakeLife(0);
			if (CurrentVoiceSet != null && killForce > 0.0f)
				SpawnVoice(CurrentVoiceSet.DieSingle, transform.position);
			return;
		}
		else if (ThisDummy)
		{
			ThisDummy.TakeLifeInDummyItem(count);
			return;
		}

		// The visible counts before and after killing give the number of persons that visibly die.
		// Example: a ratio of 0.5 and 7 persons give 4. After two deaths, 5 persons give ceil(2.5)
		// = 3, so one visible death. Both counts are at least 1.
		int	countTotalVisibleUnits = Mathf.CeilToInt((People.Count + InactivePeople.Count) * CYEMainConfig.Get().GameplaySettings.VisiblePeopleRatio);
		countTotalVisibleUnits = Mathf.Max(countTotalVisibleUnits, 1);

		List<CYESquadPersonController> peopleToDelete = new List<CYESquadPersonController>();
		// Each person loses min(its HP, the remainder). A person at or below 0.0001 is unlinked.
		// Combat victims are kept for the death animation, and others are destroyed at once. The
		// tail is iterated with the previous node saved first, so Remove does not break the walk.
		var iterCur = People.Last;
		var iterLast = iterCur;
		while (iterLast != null)
		{
			iterCur = iterLast;
			iterLast = iterLast.Previous;

			CYESquadPersonController curPerson = iterCur.Value;
			if (restLifeToTake <= 0.0f)
				break;
			float	personLifeToTake = Mathf.Min(curPerson.HPFracture, restLifeToTake);
			curPerson.HPFracture -= personLifeToTake;
			restLifeToTake -= personLifeToTake;
			PeopleHPSum -= personLifeToTake;

			if (curPerson.HPFracture <= 0.0001f)
			{
				if (fromCombat)
					peopleToDelete.Add(curPerson);
				else
					Destroy(curPerson.gameObject);
				People.Remove(iterCur);
			}
		}
		if (canKillDuringMove)
		{
			iterCur = InactivePeople.Last;
			iterLast = iterCur;
			while (iterLast != null)
			{
				iterCur = iterLast;
				iterLast = iterLast.Previous;

				CYESquadPersonController curPerson = iterCur.Value;
				if (restLifeToTake <= 0.0f)
					break;
				float	personLifeToTake = Mathf.Min(curPerson.HPFracture, restLifeToTake);
				curPerson.HPFracture -= personLifeToTake;
				restLifeToTake -= personLifeToTake;
				InactivePeopleHPSum -= personLifeToTake;

				if (curPerson.HPFracture <= 0.0001f)
				{
					if (fromCombat)
						peopleToDelete.Add(curPerson);
					else
						Destroy(curPerson.gameObject);
					InactivePeople.Remove(iterCur);
				}
			}
		}

		int	countTotalVisibleUnitsAfterKilling = Mathf.CeilToInt((People.Count + InactivePeople.Count) * CYEMainConfig.Get().GameplaySettings.VisiblePeopleRatio);
		countTotalVisibleUnitsAfterKilling = Mathf.Max(countTotalVisibleUnitsAfterKilling, 1);
		int	hidedUnitsCount = countTotalVisibleUnits - countTotalVisibleUnitsAfterKilling;

		int	diePeopleCount = hidedUnitsCount;
		// The alternate death animation is picked with probability AnotherDieAnimationProbability:
		// with 0.3, Random.value must be at least 0.7.
		for (int personIndex = peopleToDelete.Count - 1; personIndex >= 0; personIndex--)
		{
			CYESquadPersonController personController = peopleToDelete[personIndex];
			personController.SetIsDie(true, CYEMainConfig.Get().GraphicsSettings.AnotherDieAnimationProbability > 0.0f && UnityEngine.Random.value >= Mathf.Clamp((1.0f - CYEMainConfig.Get().GraphicsSettings.AnotherDieAnimationProbability), 0, 1), byBossHit);
			if (personController.gameObject.GetActive())
			{
				PlayPersonDieSound();
				float	dirParamX = fromSideX;
				// A side of 0 is replaced by a random -1, 0 or 1, because the integer Random.Range
				// excludes its upper bound.
				if (dirParamX == 0.0f)
					dirParamX = UnityEngine.Random.Range(-1, 2);
				personController.KillFromSide = new Vector2(dirParamX, fromSideY);
				personController.RefreshScale();
				Vector2	bloodSpawnPos = personController.transform.position;
				// Blood is jittered ±0.1 in x and ±0.15 in y unless the person has a
				// BloodSourceObject, which then sets the position.
				bloodSpawnPos = new Vector2(UnityEngine.Random.Range(-0.1f, 0.1f) + bloodSpawnPos.x, UnityEngine.Random.Range(-0.15f, 0.15f) + bloodSpawnPos.y);
				if (personController.BloodSourceObject)
					bloodSpawnPos = personController.BloodSourceObject.transform.position;
				personController.CreateBloodSplash(bloodSpawnPos, -dirParamX, fromSideY);
			}
			else
			{
				Destroy(personController.gameObject);
			}
		}

		bool	enemyFromCombat = false;
		// The squad is empty: it is untagged and marked Killed, and its flag goes back to the
		// pool, or is destroyed when no pool manager exists.
		if (People.Count == 0 && InactivePeople.Count == 0)
		{
			gameObject.tag = "Untagged";
			Killed = true;
			if (SquadFlag)
			{
				if (CYEPoolManager.Get())
				{
					CYEPoolManager.Get().Push(SquadFlag.gameObject, CYEPoolManager.ObjectType.SQUAD_FLAG);
					SquadFlag = null;
				}
				else Destroy(SquadFlag);
			}
			// Only a wipe-out from combat shakes the camera, plays the kill sound, runs the
			// achievement check and spawns the blob light. The shake and the light are skipped
			// when CanMeleeWithHis is set. A wipe-out outside combat just stops the AudioSource.
			if (fromCombat)
			{
				if (CameraObject && !CanMeleeWithHis)
				{
					CameraObject.SendMessage("Shake");
				}
				PlayKillSquadSound();
				enemyFromCombat = true;

				// The check runs only for a non-leading, non-neutral squad whose achievement is
				// still locked. The achievement unlocks when the first leading-player squad on
				// this tile is a warrior squad with people and an active booster, and a
				// non-exhausted leading-player archer distant attack on this squad also has an
				// active booster.
				if (Player != CYEWorldController.Get().GetLeadingPlayer() && Player != CYE_PLAYER.NONE)
				{
					ATAchievements.Achievement	savedState = AchieveThat.Get().Achievements.GetAchievementSavedState("GANGBANG");
					if (savedState == null || savedState.State != ATAchievements.Achievement.STATE.UNLOCKED)
					{
					bool	hasActiveBooster = false;
					for (int iSquadOnTile = 0; iSquadOnTile < SquadsAtTile.Count; iSquadOnTile++)
					{
						CYESquadController	squad = SquadsAtTile[iSquadOnTile];
						if (squad && squad.Player == CYEWorldController.Get().GetLeadingPlayer())
						{
							if (squad.People.Count > 0 && squad.SquadType.Contains("Warrior"))
							{
								foreach (CYESquadBooster booster in squad.BoostingSquads)
								{
									if (booster != null && booster.IsDuringBoosting())
									{
										hasActiveBooster = true;
										break;
									}
								}
							}
							// The scan stops at the first leading-player squad found, whether or
							// not it qualified.
							break;
						}
					}

					bool	hasActiveBoosterFromArcher = false;
					if (hasActiveBooster)
					{
						for (int i = 0; i < AttackingDistantAttackSquads.Count; i++)
						{
							CYESquadDistantAttacks	squadDistantAttack = AttackingDistantAttackSquads[i];
							if (squadDistantAttack && squadDistantAttack.OwnerSquad && squadDistantAttack.OwnerSquad.Player == CYEWorldController.Get().GetLeadingPlayer() && squadDistantAttack.OwnerSquad.SquadType.Contains("Archer") && !squadDistantAttack.IsExhausted)
							{
								foreach (CYESquadBooster booster in squadDistantAttack.OwnerSquad.BoostingSquads)
								{
									if (booster != null && booster.IsDuringBoosting())
									{
										hasActiveBoosterFromArcher = true;
										break;
									}
								}
							}
						}
					}

					if (hasActiveBoosterFromArcher && hasActiveBooster)
						AchieveThat.Get().Achievements.Unlock("GANGBANG");
				}
				}
				if (CYEMainConfig.Get().GraphicsSettings.BlobLightPrefab && !CanMeleeWithHis)
					Instantiate(CYEMainConfig.Get().GraphicsSettings.BlobLightPrefab, transform.position, Quaternion.identity);
			}
			else
			{
				GetComponent<AudioSource>().Stop();
			}
		}
		// The death voice is skipped when the squad was wiped out in combat. One visible death
		// plays the single line, more than one plays the many line, and PLAYER1 passes 0.5 as the
		// last argument.
		if (!enemyFromCombat && CurrentVoiceSet != null)
		{
			if (diePeopleCount == 1)
				SpawnVoice(CurrentVoiceSet.DieSingle, transform.position, 1.0f, true, false, 0.0f, (Player == CYE_PLAYER.PLAYER1) ? 0.5f : 0.0f);
			else if (diePeopleCount > 1)
				SpawnVoice(CurrentVoiceSet.DieMany, transform.position, 1.0f, true, false, 0.0f, (Player == CYE_PLAYER.PLAYER1) ? 0.5f : 0.0f);
		}

		// Reorganization runs only for positive counts, while the HP sums are refreshed in every
		// case that reaches this point.
		if (count > 0.0f)
			ReorganizeSquadDuringBattle();

		UpdateHPSum();
	}

}
