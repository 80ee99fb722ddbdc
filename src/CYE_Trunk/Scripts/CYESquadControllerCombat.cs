/*
 * Handles a squad's people, multipliers and combat layout, plus its teardown and its tracking of
 * the tile it stands on. The squad keeps two linked lists, People and InactivePeople.
 * UpdatePersons ticks both lists and moves revived members from the inactive list into People,
 * merging their HP fractions. GetForceRatioInCombat compares this squad with the first enemy on
 * its tile and gives a signed value. GetFrontPosForBattle and GetTailPosForBattle turn that value
 * into line offsets. OnDestroy destroys every member, leaves the tile, stops all voice and sound
 * loops and removes the squad from the world controller's lists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Linq;
using System;
using Random = UnityEngine.Random;

public partial class CYESquadController : MonoBehaviour
{
    /// <summary>
    /// Destroys the inactive members first, then the active ones, skipping entries whose objects
    /// are already gone. It then leaves the current tile and stops every voice and sound loop the
    /// squad may have started.
    /// </summary>
    private void OnDestroy()
    {
        for (int personIndex = 0; personIndex < InactivePeople.Count; personIndex++)
        {
            if (InactivePeople.ElementAt(personIndex))
            {
                InactivePeople.ElementAt(personIndex).enabled = true;   //INFO: for destroy with player killed message
                Destroy(InactivePeople.ElementAt(personIndex).gameObject);
            }
        }

        for (int personIndex = 0; personIndex < People.Count; personIndex++)
        {
            if (People.ElementAt(personIndex))
            {
                People.ElementAt(personIndex).enabled = true;   //INFO: for destroy with player killed message
                Destroy(People.ElementAt(personIndex).gameObject);
            }
        }

        if (MyTile)
        {
            MyTile.OnSquadExit(this);
            // DontRequireReceiver lets the message go out even when no component on this object
            // handles ExitTile.
            SendMessage("ExitTile", MyTile, SendMessageOptions.DontRequireReceiver);
        }

        StopBoostingVO();
        StopCooldownVO();
        StopDistantAttackVO();
        StopTileMorphingVO();

        StopHagglingVO();
        StopWorkingVO();

        StopMeleeAttackVO();
        RemoveMoveSound();
        FinishMeleeAttackSound();

        // The destination is refreshed and the squad is unregistered only while a world controller
        // exists.
        if (CYEWorldController.Get())
        {
            RefreshDestinationTile();
            CYEWorldController.Get().AllSquads.Remove(this);
            CYEWorldController.Get().AllAnimalSquads.Remove(this);
        }
    }

    /// <summary>
    /// Fills the MyUpgradeData cache on first use. If no upgrade data can be found, only
    /// MoveSpeedMult is returned. With a movement multiplier of 1.2 and MoveSpeedMult of 0.5 the
    /// result is 0.6.
    /// </summary>
    private float GetCurrentSpeedMult()
    {
        if(MyUpgradeData == null)
        {
            MyUpgradeData = GetUpgradeData();
        }
        if(MyUpgradeData == null)
        {
            return MoveSpeedMult;
        }
        return MyUpgradeData.MovementSpeedMultiplier * MoveSpeedMult;
    }

    /// <summary>
    /// AttackMult is the product of the base value and both boosts, so defaults of 1, 1.5 from
    /// booze and 1.2 from neighbours give 1.8.
    /// </summary>
    public void UpdateAttackMultiplier()
    {
        AttackMult = DefaultAttackMult * AttackMultByBoozeItem * AttackBoostMultByNeighbors;
    }

    /// <summary>
    /// Setting both boosts to 1 makes AttackMult equal DefaultAttackMult again.
    /// </summary>
    public void ResetAttackMultiplier()
    {
        AttackMultByBoozeItem = 1f;
        AttackBoostMultByNeighbors = 1f;
        AttackMult = DefaultAttackMult * AttackMultByBoozeItem * AttackBoostMultByNeighbors;
    }

    /// <summary>
    /// Gives a value in (-1, 1): positive when this squad is stronger, negative when the enemy is,
    /// and 0 when they are equal. It also returns 0 when there is no combat, no enemy, or either
    /// side scores zero. Dragons are never picked as the opponent, and only the first non-dragon
    /// enemy in the tile's list counts.
    /// </summary>
    private float GetForceRatioInCombat()
    {
        if (MyTile && this.IsDuringCombat)
        {
            CYESquadController otherSquad = null;
            for(int sqIndex = 0; sqIndex < SquadTile.SquadsList.Count; sqIndex++)
            {
                CYESquadController sq = SquadTile.SquadsList[sqIndex];
                if (sq && sq.Player != this.Player && !sq.ThisIsDragon)
                {
                    otherSquad = sq;
                    break;
                }
            }

            if (otherSquad)
            {
                float thisDefenseMultBoostByBuilding = 1;
                float otherDefenseMultBoostByBuilding = 1;
                if (MyTile.BuildingOnTile)
                {
                    CYEBoostBuilding boostBuilding = MyTile.BuildingOnTile.HelperBoostBuilding;
                    if (boostBuilding)
                    {
                        thisDefenseMultBoostByBuilding = boostBuilding.GetAttackMultBoost(this);
                        otherDefenseMultBoostByBuilding = boostBuilding.GetAttackMultBoost(otherSquad);
                    }
                }

                float tickPowerMult = CYEMainConfig.Get().CombatSettings.CombatTickPowerMultiplier;
                float massEffectConst = CYEMainConfig.Get().CombatSettings.MassEffectConst;

                float thisAttackForceMult = this.GetUpgradeData().AttackForceMultiplier;
                float othersAttackForceMult = otherSquad.GetUpgradeData().AttackForceMultiplier;

                // Multipliers are recomputed for both squads so the comparison uses current booze
                // and neighbour boosts.
                this.UpdateAttackMultiplier();
                otherSquad.UpdateAttackMultiplier();

                float attack1 = (this.AttackMult * thisDefenseMultBoostByBuilding * thisAttackForceMult);
                float attack2 = (otherSquad.AttackMult * otherDefenseMultBoostByBuilding * othersAttackForceMult);

                // Each side's attack is divided by the opponent's melee defense, but only when
                // that defense is positive, so a zero defense leaves the attack unchanged.
                float attackMult1 = attack1;
                if (otherSquad.MyDefenseAgainstMelee > 0)
                {
                    attackMult1 /= otherSquad.MyDefenseAgainstMelee;
                }

                float attackMult2 = attack2;
                if (this.MyDefenseAgainstMelee > 0)
                {
                    attackMult2 /= this.MyDefenseAgainstMelee;
                }

                float attackSum1 = 0;
                float attackSum2 = 0;

                // Each side's strength is its total HP, active plus inactive, times its effective
                // attack. attackSum1 is the enemy's strength and attackSum2 is this squad's.
                attackSum1 = (otherSquad.InactivePeopleHPSum + otherSquad.PeopleHPSum) * attackMult2;
                attackSum2 = (this.InactivePeopleHPSum + this.PeopleHPSum) * attackMult1;

                // Worked example: this squad has strength 200 and the enemy 100. The smaller is
                // divided by the larger, giving a ratio of 0.5, and the result is +0.5. Swapping
                // the two strengths gives -0.5.
                if (attackSum1 > 0 && attackSum2 > 0)
                {
                    float ratio = attackSum2 / attackSum1;
                    if (attackSum2 > attackSum1)
                    {
                        ratio = attackSum1 / attackSum2;
                    }
                    if (attackSum1 > attackSum2)
                    {
                        return (-(1f - ratio));
                    }
                    else
                    {
                        return ((1f - ratio));
                    }
                }
            }
        }
        return 0.0f;
    }

    /// <summary>
    /// Negative ratios are damped to 40% before use, so the result stays within [-0.3, 0.26]. A
    /// ratio of 0.5 gives 0.1 - 0.2 = -0.1. A ratio of -0.5 becomes -0.2 and gives 0.18.
    /// </summary>
    private float GetFrontPosForBattle()
    {
        float ratio = GetForceRatioInCombat();
        float cRatio = Mathf.Clamp(ratio, -1f, 1f);
        if (cRatio < 0.0f)
        {
            cRatio = 0.4f * cRatio;
        }

        float newPos = 0.1f - 0.4f * cRatio;

        return newPos;
    }

    /// <summary>
    /// For a non-negative ratio the result runs linearly from 0.3 at ratio 0 to 0.45 at ratio 1.
    /// For example, 0.5 gives 0.375.
    /// </summary>
    private float GetTailPosForBattle()
    {
        float ratio = GetForceRatioInCombat();
        float cRatio = Mathf.Clamp(ratio, -1f, 1f);
        if (cRatio < 0.0f)
        {
            cRatio -= cRatio;
            cRatio = 1 - cRatio;
        }

        float newPos = 0.3f + 0.15f * cRatio;

        return newPos;
    }

    /// <summary>
    /// Places a person on a random point of a 216-degree arc, which is 1.2π, centred straight below
    /// the squad. The angle runs from -1.1π to 0.1π, leaving the 144 degrees above free. The
    /// distance from the squad's position is 0.2 to 0.32 units.
    /// </summary>
    private Vector3 GetPersonPositionWithBoss()
    {
        float arc = 3.7699115f;
        float angle = 1.5707964f + -Random.Range(0.0f, arc) - (6.2831855f - arc) * 0.5f;
        float radius = Random.Range(0.2f, 0.32f);
        return new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0.0f) + gameObject.transform.position;
    }

	/// <summary>
	/// Picks where a person should stand. It prefers a random point on the resort edges of a
	/// building, a story battle or a resource on the tile. Without one, it uses an arc around a
	/// dragon boss or a random spread around the squad. If none of these apply and withOffset is
	/// set, the squad's own position is returned. The person's current z is kept in every case.
	/// </summary>
	private Vector3 CalculateNewPositionForPerson(CYESquadPersonController person, float minX, float maxX, bool withOffset = false)
    {
        Vector3 pos = gameObject.transform.position;

        bool destroyedPositionWasFinded = false;
        List<CYESpriteSorter> sorters = new List<CYESpriteSorter>();
        // Building sorters take priority. A story battle's sorters are used only when the tile
        // belongs to another player.
        if (IsDuringBuilding)
        {
            if (MyTile.BuildingOnTile && MyTile.BuildingOnTile.AllSpriteSorters.Length > 0)
            {
                sorters.AddRange(MyTile.BuildingOnTile.AllSpriteSorters);
            }
            else if (MyTile.Player != Player && MyTile.StoryBattleOnTile && MyTile.StoryBattleOnTile.AllSpriteSorters.Length > 0)
            {
                sorters.AddRange(MyTile.StoryBattleOnTile.AllSpriteSorters);
            }
        }        
        // Resource sorters are added only while extracting and when withOffset is false. When a
        // building is also present they are tried after the building's sorters.
        if (ShouldExtractResources && SquadTile.ResourceOnTile && !withOffset)
        {
            sorters.AddRange(SquadTile.ResourceOnTile.AllSpriteSorters);
        }
        foreach (CYESpriteSorter item in sorters)
        {
            if (item && item.isActiveAndEnabled)
            {
                // At least two points are needed to form a segment. The integer Random.Range
                // excludes its upper bound, so the start index runs from 0 to Count - 2.
                if (item.PointsOfResortingEdges.Count > 1)
                {
                    int randEdgeIndex = Random.Range(0, item.PointsOfResortingEdges.Count - 1);
                    if (randEdgeIndex + 1 < item.PointsOfResortingEdges.Count)
                    {
                        Vector3 edge = item.PointsOfResortingEdges[randEdgeIndex + 1] - item.PointsOfResortingEdges[randEdgeIndex];
                        float offset = 0.05f;
                        Vector3 randomOffset = new Vector3(Random.Range(-offset, offset), Random.Range(-offset, offset));
                        // Takes a random point along the chosen segment with up to ±0.05 of
                        // jitter, then clamps it to within 0.45 of the tile centre on each axis.
                        pos = item.transform.position + item.PointsOfResortingEdges[randEdgeIndex] + randomOffset + edge * Random.value;
                        pos.x = Mathf.Clamp(pos.x, MyTile.transform.position.x - 0.45f, MyTile.transform.position.x + 0.45f);
                        pos.y = Mathf.Clamp(pos.y, MyTile.transform.position.y - 0.45f, MyTile.transform.position.y + 0.45f);
                        destroyedPositionWasFinded = true;

                        // Stops at this sorter with probability 0.5 plus its local y. Otherwise a
                        // later sorter in the list may overwrite the position.
                        if (Random.value <= 0.5f + item.transform.localPosition.y)
                        {
                            break;
                        }

                    }
                } 
            }
        }
        if (!destroyedPositionWasFinded)
        {
            if (this.EnemyIsDragon || this.OtherIsMyDragon)
            {
                pos = GetPersonPositionWithBoss();
            }
            else if(!withOffset)
            { 

                float minPointX = minX;
                float maxPointX = maxX;

                // Only the bound nearer zero is scaled by PeopleScale. The far bound is scaled by
                // the person's spacing ratio but is kept from crossing the near bound, so a
                // right-side range keeps min ≤ max and a left-side range does the same mirrored.
                if (maxPointX > 0)
                {
                    minPointX *= CYEMainConfig.Get().GraphicsSettings.PeopleScale;
                    maxPointX = Mathf.Max(minPointX, maxPointX * person.PersonSpacingRatio);
                }
                else
                {
                    maxPointX *= CYEMainConfig.Get().GraphicsSettings.PeopleScale;
                    minPointX = Mathf.Min(maxPointX, minPointX * person.PersonSpacingRatio);
                }
                // A squad with a single member keeps it on the squad's y. Otherwise y is spread by
                // ±0.3 times the spacing ratio.
                pos = new Vector3(Random.Range(minPointX, maxPointX), (People.Count + InactivePeople.Count) == 1 ? 0 : Random.Range(-0.3f, 0.3f) * person.PersonSpacingRatio, 0) + gameObject.transform.position;
            }
        }

        pos.z = person.transform.position.z;

        return pos;
    }
    

    /// <summary>
    /// Collects the enabled attack sources in a fixed order: main, additional, then watch tower.
    /// When none is active it returns null rather than an empty array.
    /// </summary>
    public CYESquadDistantAttacks[] GetAllActiveDistantAttacks()
    {
        List<CYESquadDistantAttacks> attack = null;

        if (MainDistantAttacks && MainDistantAttacks.isActiveAndEnabled)
        {
            if (attack == null)
            {
                attack = new List<CYESquadDistantAttacks>();
            }
            attack.Add(MainDistantAttacks);
        }
        if (AdditionalDistantAttack && AdditionalDistantAttack.isActiveAndEnabled)
        {
            if (attack == null)
            {
                attack = new List<CYESquadDistantAttacks>();
            }
            attack.Add(AdditionalDistantAttack);
        }
        if (WatchTowerDistantAttacks && WatchTowerDistantAttacks.isActiveAndEnabled)
        {
            if (attack == null)
            {
                attack = new List<CYESquadDistantAttacks>();
            }
            attack.Add(WatchTowerDistantAttacks);
        }

        if (attack == null)
        {
            return null;
        }

        return attack.ToArray();
    }

	/// <summary>
	/// Returns the first enabled source in the same priority order and stores it in
	/// HelperDistantAttacks. When nothing is active, HelperDistantAttacks keeps its previous value.
	/// </summary>
	public CYESquadDistantAttacks GetActiveDistantAttacks()
	{
        if (MainDistantAttacks && MainDistantAttacks.isActiveAndEnabled)
		{
            return HelperDistantAttacks = MainDistantAttacks;
		}
        if (AdditionalDistantAttack && AdditionalDistantAttack.isActiveAndEnabled)
		{
            return HelperDistantAttacks = AdditionalDistantAttack;
		}
        if (WatchTowerDistantAttacks && WatchTowerDistantAttacks.isActiveAndEnabled)
        {
            return HelperDistantAttacks = WatchTowerDistantAttacks;
        }
       
        return null;
	}

    /// <summary>
    /// Walks both lists from tail to head. Previous is read before the current node can be removed,
    /// so removals do not break the walk. Destroyed members are dropped, the rest are ticked, and
    /// inactive members that have become active are moved into People.
    /// </summary>
    public void UpdatePersons()
    {
		bool underControllUpdated = false;
		int peopleCount = People.Count - 1;
        LinkedListNode<CYESquadPersonController> node = People.Last;

        LinkedListNode<CYESquadPersonController> ent = node;
        while (ent != null)
        {            
            node = ent;
            ent = ent.Previous;
            
            CYESquadPersonController person = node.Value;

            if (person == null)
            {
				People.Remove(node);
                peopleCount--;
                continue;
            }

            person.MySquad = this;

            // Only active members get the squad's current speed multiplier before ticking.
            person.SetMovementSpeedMultiplier(CurrentMoveSpeedMult);
            person.Tick();

            if (!person.IsActive)
            {
                LastPeopleCountForAvargeCalculation = 0;
            }

            // An empty path clears each person's new flag.
            if(Path.Count == 0)
            {
                person.IsNewPerson = false;
            }

            // Members whose component is disabled do not update themselves, so they are updated
            // here.
            if(!person.enabled)
            {
                person.UpdatePerson();
            }
        }

        CYESquadDistantAttacks distantCombat = GetActiveDistantAttacks();
        bool distantCobatIsDuring = false;
        if (distantCombat && distantCombat.IsDuringDistantAttack())
        {
            distantCobatIsDuring = true;
        }

        bool hpSumNeedUpdate = false;
        int inactivePeopleCount = InactivePeople.Count - 1;
        node = InactivePeople.Last;

        ent = node;
        while (ent != null)
        {
            node = ent;
            ent = ent.Previous;
            
            CYESquadPersonController person = node.Value;

            if (person == null)
            {
				InactivePeople.Remove(node);
                inactivePeopleCount--;
                continue;
            }

			// Marks subsidence on at most one tile per call: the tile an inactive, moving member
			// started on, if it is not the squad's tile and the member is still on it.
			if (!underControllUpdated && person.DuringMovement && person.StartTileUnderPerson && person.StartTileUnderPerson != MyTile && person.StartTileUnderPerson == person.TileUnderPerson)
            {
            	person.StartTileUnderPerson.SubsidenceBySquadPersons = true;
                underControllUpdated = true;
            }

            person.MySquad = this;
            person.Tick();

            if (person.IsActive)
            {             
				peopleCount = People.Count;
                // When a revived person joins a non-empty squad, its HP fraction is merged into
                // the last member, which is capped at DefaultHPFracture, and only the excess
                // returns as a new member. With a default of 1.0, 0.7 + 0.5 leaves the last member
                // at 1.0 and the new one at 0.2. With 0.3 + 0.5, the total of 0.8 is absorbed and
                // the person's object is destroyed.
                InactivePeople.Remove(node);
                if (peopleCount > 0)
                {
					CYESquadPersonController last = People.Last.Value;
					last.HPFracture += person.HPFracture;
					if(last.HPFracture > CYEMainConfig.Get().GameplaySettings.DefaultHPFracture)
                    {
                        person.IsActive = true;
                        person.MySquad = this;
						person.HPFracture = last.HPFracture - CYEMainConfig.Get().GameplaySettings.DefaultHPFracture;
						last.HPFracture = CYEMainConfig.Get().GameplaySettings.DefaultHPFracture;
                        // A member joining while a distant attack is running is switched into
                        // distant combat straight away.
                        if (distantCobatIsDuring)
                        {
                            person.SetDistantCombat(true);
                        }
                        People.AddLast(person.LLNode);
                    }
                    else
                    {
                        Destroy(person.gameObject);
                    }
                }
                else
                {
                    person.MySquad = this;
                    if (distantCobatIsDuring)
                    {
                        person.SetDistantCombat(true);
                    }
                    People.AddLast(person.LLNode);
                }

                inactivePeopleCount--;
                hpSumNeedUpdate = true;
            }
            if (person != null && !person.enabled)
            {
                person.UpdatePerson();
            }
        }

        // HP totals are recomputed once after the loop, and only if a member changed lists.
        if (hpSumNeedUpdate)
        {
            UpdateHPSum();
        }
    }

    /// <summary>
    /// A particle effect is stopped and detached so its existing particles can play out. It then
    /// gets a CYEEmoKid with a TimeToDie of 1.5. Any other effect object is destroyed at once. Both
    /// paths clear the reference and reset the ID to -1.
    /// </summary>
    private void DestroyMoveEffect()
    {
        if (MoveEffect)
        {
            ParticleSystem ps = MoveEffect.GetComponent<ParticleSystem>();
            if (ps)
            {
                ps.Stop();
                MoveEffect.transform.parent = null;
                MoveEffect.AddComponent<CYEEmoKid>().TimeToDie = 1.5f;
            }
            else
            {
                Destroy(MoveEffect);
            }
                

            MoveEffect = null;
            CurrentMoveEffectID = -1;
        }
    }

    /// <summary>
    /// The flag is reset on every call. It is set again only when the tile has a resource with
    /// quantity left, the squad is alone on the tile, it is not blocked or moving, and it either
    /// has no path or is waiting for another squad.
    /// </summary>
    private void CheckShouldExtractResources()
    {
        ShouldExtractResources = false;
        if (SquadTile.ResourceOnTile && SquadTile.ResourceOnTile.Quantity > 0 && (SquadTile.SquadsList.Count <= 1) && !IsUnderBlocking() && !DuringMovement)
        {
            if (MovementPath.Count <= 0 || IsWaitingForSquad())
            {
                ShouldExtractResources = true;
            }
        }
    }

    /// <summary>
    /// Dummy squads are skipped. Positions are compared with exact float equality, so any change in
    /// position, or a tile whose position differs from the squad's, makes the tile be looked up
    /// again. Exit is then called before enter.
    /// </summary>
    private void UpdateTileUnderPerson()
    {
        if (!ThisDummy)
        {
            if (!MyTile || CurrentPosition.x != transform.position.x || CurrentPosition.y != transform.position.y || (MyTile.Position.x != CurrentPosition.x) || (MyTile.Position.y != CurrentPosition.y))
            {
                Debug.Log("UpdateTileUnderPerson " + this.name);
                CurrentPosition = transform.position; 
                MyTile = CYEWorldController.Get().GetTileControllerAt(CurrentPosition);

                OnExitTile();
                OnEnterTile();
            }
        }
    }
}
