/*
 * Lets a squad raise the attack and distant-defence multipliers of same-side squads at the offsets
 * it lists, but only while those squads are fighting. Each booster registers itself in
 * CYEWorldController.Get().AllBoosters. The static UpdateBoostForSquad resets a squad's multiplier
 * and walks every registered booster. A booster that matches calls UpdateBoostingEffect to show
 * one of eight directional effects, and NotifyDuringBoosting to mark its own people and keep its
 * sound playing. Update counts frames since the last refresh: it hides effects that were not
 * refreshed and ends the boosting state, sound and distant-combat status after three unrefreshed
 * frames.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One boost target position, relative to the booster squad.
/// </summary>
[System.Serializable]
public class CYESquadBoostEntry
{
    /// <summary>
    /// World-space offset from the booster's position; the y part is negated when the booster
    /// belongs to PLAYER2, so one list serves both sides.
    /// </summary>
    public Vector2 Offset;  
}

public class CYESquadBooster : MonoBehaviour
{   
    /// <summary>
    /// Value every squad's AttackBoostMultByNeighbors is reset to at the start of each
    /// UpdateBoostForSquad call, before any booster adds to it.
    /// </summary>
    [HideInInspector]
    public static float BoostByNeighborsBase = 1.0f;

    /// <summary>
    /// Round-robin cursors into OwnerSquad.People and InactivePeople; NotifyDuringBoosting advances
    /// them by one per call.
    /// </summary>
    int LastBoostetActive = 0;
    int LastBoostetInactive = 0;

    bool IsBoosting = false;
    /// <summary>
    /// Frames since the last NotifyDuringBoosting; Update drops IsBoosting once this passes 2.
    /// </summary>
    int BoostingTick = 0;

    public GameObject BoostTargetEffect;

    /// <summary>
    /// An empty array disables this booster, because UpdateBoostForSquad skips boosters without
    /// entries.
    /// </summary>
    public CYESquadBoostEntry[] BoostNeighborsEntries = new CYESquadBoostEntry[0];
    /// <summary>
    /// Added per unit of OwnerSquad.PeopleHPSumValue, e.g. 0.05 × 10 = +0.5 to the boosted squad's
    /// multipliers.
    /// </summary>
    public float BoostNeighborsPerPerson = 0.05f;

    [HideInInspector]
    public CYESquadController OwnerSquad;

    /// <summary>
    /// Eight effect objects built in Start; index i faces 45·i degrees, matching the index
    /// UpdateBoostForSquad derives from direction.
    /// </summary>
    [HideInInspector]
    public List<GameObject> BoostingEffects = new List<GameObject>();

    /// <summary>
    /// Parallel to BoostingEffects: frames since each effect was last refreshed; an effect is
    /// hidden once its count reaches 2.
    /// </summary>
    [HideInInspector]
    public List<int> BoostingEffectsTicks = new List<int>();

	public AudioClip[] BoostingSounds = new AudioClip[0];
	/// <summary>
	/// At most one boosting sound at a time; null means none is playing.
	/// </summary>
	GameObject BoostingSoundObject;

    /// <summary>
    /// Registration happens in Awake, so the booster is listed even before Start has built its
    /// effects; UpdateBoostForSquad skips it while it is inactive or disabled.
    /// </summary>
    void Awake ()
    {
        OwnerSquad = GetComponent<CYESquadController>();
        CYEWorldController.Get().AllBoosters.Add(this);
    }

    void OnDestroy()
    {
        // Unregistration and sound fade-out are done only when the world controller can still be
        // obtained.
        if (CYEWorldController.Get())
        {
			FinishBoostingSound ();
            CYEWorldController.Get().AllBoosters.Remove(this);
        }
    }

    void Start()
    {
        BoostingEffects.Clear ();

        if (BoostTargetEffect)
         {
            // One effect per 45° direction; odd indices are the diagonals.
            for (int i = 0; i < 8; i++)
            {
                GameObject NewObj = (GameObject)Instantiate(BoostTargetEffect,Vector3.zero,Quaternion.identity);
                NewObj.transform.parent = transform;
                NewObj.transform.position = transform.position;
                
                if (i % 2 != 0)
                {
                    Transform EnergyLine = NewObj.transform.FindChild("EnergyLine");
                    Animator anim = EnergyLine.GetComponentInChildren<Animator>();
                    if (anim)
                    {
                        // Diagonal effects turn their energy-line animator back by 45° and switch
                        // it to its diagonal animation.
                        anim.transform.localRotation = Quaternion.Euler(0, 0, -45);
                        anim.SetBool("FortyFive", true);
                    }
                }
                // Rotating the parent points the whole effect in direction i.
                NewObj.transform.localRotation = Quaternion.Euler(0, 0, 45 * i);
               
                SpriteRenderer[] sr = NewObj.GetComponentsInChildren<SpriteRenderer>();
                foreach (SpriteRenderer s in sr)
                {
                    if (s.name != "EnergyLine")
                    {
                        if (i % 2 != 0)
                        {
                            if (s.name == "SmallLightBall")
                            {
                                // On diagonals the small ball's x offset grows by √2−1 (about
                                // 0.414), the extra length of a unit square's diagonal over its
                                // side.
                                s.transform.localPosition += new Vector3(Mathf.Sqrt(2.0f) - 1.0f, 0, 0);
							}
                        }
                        // Counter-rotates every sprite except the energy line by −45·i, cancelling
                        // the parent's rotation so those sprites keep their original orientation.
                        s.transform.localRotation = Quaternion.Euler(0, 0, -45 * i);
                    }
                    // Sprites start hidden; UpdateBoostingEffect enables them.
                    s.enabled = false;
                }
                
                // DontRequireReceiver avoids errors on children without a SetPlayer method.
                NewObj.BroadcastMessage("SetPlayer", OwnerSquad.Player, SendMessageOptions.DontRequireReceiver);

                BoostingEffects.Add(NewObj);
                // Starting at 2 means the first Update counts past the threshold and deactivates
                // any effect that is active.
                BoostingEffectsTicks.Add(2);
            }
        }
    }

    /// <summary>
    /// Recomputes one squad's neighbour boost from scratch, so it must be called again for the
    /// boost to persist; every booster adds at most once per call.
    /// </summary>
    static public void UpdateBoostForSquad(CYESquadController BoostedSquad)
    {
        if (!BoostedSquad)
            return;

        if (BoostedSquad.IsKilled)
            return;

        if (BoostedSquad.Player == CYE_PLAYER.NONE)
            return;

        // The reset comes before the movement and empty-squad checks, so a squad that is moving
        // without being blocked, or has no people, keeps only the base value.
        BoostedSquad.AttackBoostMultByNeighbors = BoostByNeighborsBase;

		if (BoostedSquad.IsDuringMovement && !BoostedSquad.IsUnderBlocking ())
			return;

        if (BoostedSquad.People.Count == 0)
            return;

        foreach (CYESquadBooster booster in CYEWorldController.Get().AllBoosters)
        {
            if (!booster)
                continue;

            if (!booster.isActiveAndEnabled)
                continue;

			if (!booster.OwnerSquad)
				continue;

            bool IsBoostingBySquad = false;

			// A booster that is in combat or being blocked does not boost, and IsBoostingBySquad
			// stays false for it.
			if(!booster.OwnerSquad.IsDuringCombat && !booster.OwnerSquad.IsUnderBlocking ())
			{
                if (booster.OwnerSquad.ActiveCount <= 0)
                    continue;

                if (booster.BoostNeighborsEntries.Length <= 0)
                    continue;

                // Tiles sit one unit apart, so 1.5 admits the eight neighbours (a diagonal is √2 ≈
                // 1.41) but nothing two tiles away.
                if ((booster.transform.position - BoostedSquad.transform.position).magnitude > 1.5f)        //squad is faraway
                    continue;

                // Refreshes PeopleHPSumValue before it is used both for the boost amount and for
                // the spark count in UpdateBoostingEffect.
                booster.OwnerSquad.UpdateHPSum();

                int BoostersCountMax = booster.BoostNeighborsEntries.Length;
                bool BreakFromBoosterLoop = false;
			    // BreakFromBoosterLoop stops after the first entry that boosts, so overlapping
			    // entries cannot add twice.
			    for (int CurBoosterEntry = 0; CurBoosterEntry < BoostersCountMax; CurBoosterEntry++)
			    {   
					CYESquadBoostEntry Entry = booster.BoostNeighborsEntries [CurBoosterEntry];

				    Vector3 newPos = booster.gameObject.transform.position + new Vector3 (
					    Entry.Offset.x,
					    Entry.Offset.y * (booster.OwnerSquad.Player == CYE_PLAYER.PLAYER2 ? -1 : 1),
					    0
				    );

				    List<CYESquadController> SquadsHere = CYEWorldController.Get().GetSquadAt(newPos);

				    if (SquadsHere != null)
				    {
                        for (int LocalI = 0; LocalI < SquadsHere.Count; LocalI++)
					    {   
						    CYESquadController squadHere = SquadsHere[LocalI];

						    if (!squadHere)
						    {
							    continue;
						    }

						    if(squadHere.gameObject == booster.gameObject)
						    {
							    continue;
						    }

						    // Only the squad being updated, on the booster's own side, is boosted;
						    // other squads found at the offset are ignored.
						    if(squadHere == BoostedSquad && BoostedSquad.Player == booster.OwnerSquad.Player && booster.OwnerSquad.Player != CYE_PLAYER.NONE)   //boost here
						    {
                                // Boosts only a squad that is fighting: in melee, under or blocked
                                // by a distant attack, or with unexhausted distant attacks aimed
                                // at a target it cannot melee or whose ThisDummy is set.
                                if(squadHere.IsDuringCombat 
									|| squadHere.IsUnderActiveDistantAttack()
									|| squadHere.IsBlockedByDistantAttack
									|| (squadHere.HelperDistantAttacks && !squadHere.HelperDistantAttacks.IsExhausted && 
										( 
									        (squadHere.HelperDistantAttacks.CurrentTargetSquad && (!squadHere.HelperDistantAttacks.CurrentTargetSquad.CanMeleeWithHis || squadHere.HelperDistantAttacks.CurrentTargetSquad.ThisDummy))
									     || (squadHere.HelperDistantAttacks.ForcedTargetSquad && (!squadHere.HelperDistantAttacks.ForcedTargetSquad.CanMeleeWithHis || squadHere.HelperDistantAttacks.ForcedTargetSquad.ThisDummy))
									        )
									   )
									)
								{
									IsBoostingBySquad = true;
									BreakFromBoosterLoop = true;

									// Multipliers are changed only when there is no
									// CYENetArmyController or on the Photon master client; the
									// visual effect below runs on every client.
									if(!CYENetArmyController.Get() || PhotonNetwork.isMasterClient)
									{
										BoostedSquad.AttackBoostMultByNeighbors += booster.BoostNeighborsPerPerson * booster.OwnerSquad.PeopleHPSumValue;
										// E.g. base 1.0 + 0.05 × 10 = 1.5; the Max keeps the
										// result at 1.0 or more even if the added term is
										// negative.
										BoostedSquad.AttackBoostMultByNeighbors = Mathf.Max(BoostedSquad.AttackBoostMultByNeighbors, 1.0f);
										
										BoostedSquad.MyDefenseAgainstDistantAttack += booster.BoostNeighborsPerPerson * booster.OwnerSquad.PeopleHPSumValue;
										BoostedSquad.MyDefenseAgainstDistantAttack = Mathf.Max(BoostedSquad.MyDefenseAgainstDistantAttack, 1.0f);

										BoostedSquad.UpdateAttackMultiplier();

                                        BoostedSquad.NotifyUnderBoosting(booster);
									}

                                    //set boosting effect
									if(BoostedSquad.transform.position != booster.transform.position)
									{
                                        // Angle of the offset from "up", in degrees, plus 90; a
                                        // squad directly above gives z 0, ZAngle 90, index 2.
                                        float ZAngle = Quaternion.FromToRotation(new Vector3(0, 1, 0), BoostedSquad.transform.position - booster.transform.position).ToEuler().z * Mathf.Rad2Deg + 90;
                                        int BoostingEffectIndex = Mathf.RoundToInt(ZAngle / 45.0f);

                                        // Wraps one full turn, e.g. ZAngle 405 gives 9, which
                                        // becomes 1; negative indices are skipped by the next
                                        // check.
                                        if (BoostingEffectIndex >= 8)
                                        {
                                            BoostingEffectIndex -= 8;
                                        }

                                        if (BoostingEffectIndex >= 0 && BoostingEffectIndex < booster.BoostingEffects.Count)
                                        {
                                            booster.UpdateBoostingEffect(BoostingEffectIndex, BoostedSquad);
                                        }
                                    }
									// Leaves the squad list; the flag set above then leaves the
									// entry loop.
									break;
								}
						    }
					    }
				    }

                    if (BreakFromBoosterLoop)
                    {
                        break;
                    }
			    }
            }

            if (IsBoostingBySquad)
            {
                // Called once per boosted squad per update, which keeps the booster's IsBoosting
                // alive.
                booster.NotifyDuringBoosting();
			}
        }
    }

    /// <summary>
    /// Shows effect index for this frame and feeds sparks to the boosted squad; returns true only
    /// when the effect was inactive before.
    /// </summary>
    public bool UpdateBoostingEffect(int index, CYESquadController boostedSquad)
    {
        bool ret = false;

        GameObject obj = BoostingEffects[index];
        if (obj)
        {
            bool ShowEffect = true;

            if (!GameObjectExtensions.GetActive(obj) && ShowEffect)
            {
                ret = true;
                obj.SetActive(ShowEffect);
            }

            if (ShowEffect)
            {
                 CYEBoostingEffect boostingEffect = obj.GetComponent <CYEBoostingEffect>();

                // The first boost of a squad creates its spark holder and copies the prefab from
                // this effect's CYEBoostingEffect.
                if (!boostedSquad.SparksFromBoostingEffect)
                {   //create new for squad
                    GameObject newObject = new GameObject("SparksFromBoostingEffect");
                    newObject.transform.parent = boostedSquad.transform;
                    boostedSquad.SparksFromBoostingEffect = newObject.AddComponent <CYEBoostingEffect> ();
                    boostedSquad.SparksFromBoostingEffect.Player       = OwnerSquad.Player;
                    boostedSquad.SparksFromBoostingEffect.ParentForNewSparks = boostedSquad.gameObject;
                    boostedSquad.SparksFromBoostingEffect.SparkWithAnimationPrefab = boostingEffect.SparkWithAnimationPrefab;
                }

                if (boostedSquad.SparksFromBoostingEffect)
                {
                    // Sparks are added on every call, one per 0.5 of boost rounded up: 0.05 × 12 =
                    // 0.6 gives ceil(1.2) = 2.
                    int newSparksCount = Mathf.CeilToInt((BoostNeighborsPerPerson * OwnerSquad.PeopleHPSumValue) / 0.5f);
                    boostedSquad.SparksFromBoostingEffect.SparksCount += newSparksCount;
                }
            }

            SpriteRenderer[] renderers = obj.GetComponentsInChildren<SpriteRenderer>();
            if (renderers != null)
            {
                for (int i = 0, count = renderers.Length; i < count; ++i)
                {
                    SpriteRenderer r = renderers[i];
                    r.enabled = ShowEffect;
                }
            }
            
            if (index % 2 != 0)
            {
                Animator anim = obj.GetComponentInChildren<Animator>();
                if (anim)
                {
                    anim.SetBool("FortyFive", true);
                }
            }

            //persist smooth
            obj.transform.localPosition = Vector3.Lerp(obj.transform.localPosition, (boostedSquad.AvargePeoplePosition - boostedSquad.transform.position), Time.deltaTime * 2.0f);

            // Resetting the tick keeps the effect visible; Update hides it after two frames
            // without this.
            BoostingEffectsTicks[index] = 0;
        }

        return ret;
    }

    /// <summary>
    /// Hides the effect without destroying it, so UpdateBoostingEffect can show it again.
    /// </summary>
    public void StopBoostingEffect(int index)
    {
        BoostingEffects[index].SetActive(false);
    }
    
    void Update()
    {
        // While the game is paused no ticks advance, so boosts and effects are not timed out.
        if (Time.timeScale <= 0.0f)
            return;

        BoostingTick++;
        // Three frames without NotifyDuringBoosting end the boosting state.
        if (BoostingTick > 2)
        {   //notify, that not boosting anymore
			FinishBoostingSound ();

            if (IsBoosting)
            {
                IsBoosting = false;
                // Clears the squad's distant-combat status that NotifyDuringBoosting set on its
                // people.
                OwnerSquad.SetDistantCombat(false); //refresh status of DistantAttack
            }
            else if (OwnerSquad.People.Count == 0 || (OwnerSquad.People.Count > 0 && OwnerSquad.People.First.Value.InDistantCombat))
            {
                OwnerSquad.SetDistantCombat(false); //refresh status of DistantAttack
            }
        }

        for (int i = 0; i < BoostingEffects.Count; i++)
        {
            BoostingEffectsTicks[i]++;

            // Deactivates any effect not refreshed by UpdateBoostingEffect in the last two
            // Updates.
            if (BoostingEffectsTicks[i] >= 2)
            {
                if (GameObjectExtensions.GetActive(BoostingEffects[i]))
                {
                    StopBoostingEffect(i);
                }
            }
        }
    }

    public void NotifyDuringBoosting()     //called on each update (each tick) while boosting, not only when the boost changes
    {   //somebody in area around boosting squad

        // The cursor runs 0..Count inclusive, so every Count+1 calls one call notifies nobody
        // before wrapping to 0.
        if (LastBoostetActive >= OwnerSquad.People.Count)
        {
            LastBoostetActive = 0;
        }
        else
        {
            LastBoostetActive++;
        }

        //notify next squad person in active range
        if (OwnerSquad.People.Count > 0 && LastBoostetActive < OwnerSquad.People.Count)
		{
			// About 99% of calls mark the current person; the rest skip them for this pass.
			if (Random.value > 0.01f)
			{
				OwnerSquad.People.ElementAt(LastBoostetActive).SetDistantCombat(true);
				OwnerSquad.People.ElementAt(LastBoostetActive).SetLookAtDir(false, 0.0f, -1.0f);
			}
        }

        if (LastBoostetInactive >= OwnerSquad.InactivePeople.Count)
        {
            LastBoostetInactive = 0;
        }
        else
        {
            LastBoostetInactive++;
        }

        //notify next squad person in inactive range
        if (OwnerSquad.InactivePeople.Count > 0 && LastBoostetInactive < OwnerSquad.InactivePeople.Count)
        {
			if (Random.value > 0.01f)
			{
				OwnerSquad.InactivePeople.ElementAt(LastBoostetInactive).SetDistantCombat(true);
				OwnerSquad.InactivePeople.ElementAt(LastBoostetInactive).SetLookAtDir(false, 0.0f, -1.0f);
			}
        }

		// Does nothing if a sound is already playing, so repeated calls keep a single sound.
		PlayBoostingSound ();

        IsBoosting = true;
        BoostingTick = 0;
    }

    public bool IsDuringBoosting()
    {
        return IsBoosting;
    }

    /// <summary>
    /// Tells the eight tiles around the entered tile, but not the tile itself, that this squad's
    /// booster is near.
    /// </summary>
    public void EnterTile(CYETileController tile)
    {
        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                if (x == 0 && y == 0)
                    continue;

                CYETileController tileNext = CYEWorldController.Get().GetTileControllerAt(tile.transform.position + new Vector3(x, y, 0));
                if (tileNext)
                {
                    tileNext.OnSquadBoosterEnter(OwnerSquad);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors EnterTile for the same eight tiles; it must be called with the same tile so enter
    /// and exit stay paired.
    /// </summary>
    public void ExitTile(CYETileController tile)
    {
        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                if (x == 0 && y == 0)
                    continue;

                CYETileController tileNext = CYEWorldController.Get().GetTileControllerAt(tile.transform.position + new Vector3(x, y, 0));
                if (tileNext)
                {
                    tileNext.OnSquadBoosterExit(OwnerSquad);
                }
            }
        }
    }
    
    public void PlayBoostingSound()
    {
        if (BoostingSoundObject == null)
        {
            // The result is kept so later calls do not spawn another sound.
            BoostingSoundObject = CYESoundManager.Get().SpawnRandomSound(BoostingSounds, transform.position, 1.0f, true, true, 1.0f);
        }		   
    }

    /// <summary>
    /// Ends the boosting sound and clears the reference so the next PlayBoostingSound spawns a
    /// fresh one.
    /// </summary>
    void FinishBoostingSound()
    {
        if (BoostingSoundObject)
        {
            CYESoundObject SoundObject = BoostingSoundObject.GetComponent<CYESoundObject>();
            if (SoundObject)
            {
                SoundObject.doFadeOut = true;
                SoundObject.FadeOutSpeed = 4.0f;
                // Detached so that destroying the former parent does not cut the fade short.
                BoostingSoundObject.transform.parent = null; //disconnect from parent
            }
            else
            {
                // A sound without CYESoundObject cannot fade, so it is removed at once.
                Destroy(BoostingSoundObject);
            }
            BoostingSoundObject = null;
        }
    }
}
