/*
 * Runs a boss squad's energy, exhaustion, takeover and idle behaviour, and animates its people.
 * Update reads and writes the tick counters and timer of the sibling CYESquadDistantAttacks
 * component: movement, melee and incoming distant attacks drain energy by advancing the
 * attack-series counter, and overrunning the series starts a cooldown in which the boss counts as
 * exhausted and regenerating. Peers with authority broadcast exhaustion and takeovers through
 * CYENetArmyController. On the master client, or when there is no network controller, Update also
 * steers the boss towards nearby bait squads and makes it hop to a random neighbour tile when
 * idle. UpdateVis, called from outside, turns the resulting flags into flight bobbing, exhaustion
 * shaking, sorting offsets and sleep or wake calls on each person.
 */
#region Using

using System.Collections.Generic;
using UnityEngine;

#endregion

public class CYESquadDragonBoss : MonoBehaviour
{
    /// <summary>
    /// Radius in tiles of the bait search in Update; it also sets the square of cells scanned, from
    /// floor(-value) to ceil(value) on each axis.
    /// </summary>
    public float DistanceToRespond = 1.0f;
    [HideInInspector]
    public bool HasDistantTarget = false;
    [HideInInspector]
    public bool IsDuringRegeneration = false;

    [HideInInspector]
    public float DistanceAttackEnergyWaste = 1.0f;

    /// <summary>
    /// Matched with string.Contains against each candidate's SquadType, so a squad is bait if its
    /// type is a substring of this text.
    /// </summary>
    public string BaitSquadType = string.Empty;

    /// <summary>
    /// Reset to zero together with FlyAnimDelta whenever the boss is not flying.
    /// </summary>
    private float PrevFlyDelta = 0.0f;

    /// <summary>
    /// Seconds of uninterrupted idleness before the boss hops to a random neighbour tile; zero or
    /// less turns the hop off.
    /// </summary>
    public float JumpOnNeighborTailInterval = 4;
    private float JumpOnNeighborTailTime = 0.0f;

    public bool TakeOverBySquadDuringRegeneration = false;
    public bool CanTakeOverBySquadOnNoMyTile = false;

    public bool StopMovementDuringRegeneration = false;

    public bool IsFlyingBoss = false;

    /// <summary>
    /// Scales the per-second drain while the squad has inactive people; zero or less turns this
    /// drain off.
    /// </summary>
    public float TakeEnergyTickDuringMove = 1.0f;
    /// <summary>
    /// Factor applied to the last enemy killing force while in combat or after TakeLife; zero or
    /// less turns this drain off.
    /// </summary>
    public float TakeEnergyTickDuringMelee = 1.0f;
    public float TakeEnergyTickDuringAttackFromDistant = 1.0f;

    [HideInInspector]
    public CYESquadController OwnerSquad = null;
    [HideInInspector]
    public CYESquadDistantAttacks DistantAttack = null;

    [HideInInspector]
    public bool IsDuringFly = false;

    /// <summary>
    /// Compared with FollowBaitPriority: a higher value makes any non-bait enemy in range stop the
    /// bait search, while a lower or equal value lets the boss keep following bait even with a
    /// distant target.
    /// </summary>
    public int DistantAttackSquadsPriority = 3;
    public int EatBaitPriority = 2;
    public int FollowBaitPriority = 1;

    public GameObject ExhaustionSFX = null;
    [HideInInspector]
    public bool IsExhausted = false;
    [HideInInspector]
    public bool ShowExhaustionSFX = false;
    /// <summary>
    /// Starts true so that the first non-exhausted UpdateVis runs the wake-up pass once and clears
    /// the people's exhausted and sleep states.
    /// </summary>
    private bool WasSetIsExhausted = true;

    /// <summary>
    /// Static, so the bobbing phase is shared by every instance of this class, and each flying
    /// boss's UpdateVis advances the same value.
    /// </summary>
    public static float FlyAnimDelta = 0.0f;

    [HideInInspector]
    public List<CYESquadController> KilledSquadsDuringFly = new List<CYESquadController>();

    /// <summary>
    /// Set by TakeLife and cleared by the next Update, so one hit counts as melee drain for exactly
    /// one frame.
    /// </summary>
    private bool WasSomeTakeLife = false;

    // Use this for initialization
    void Awake()
    {
        // Starts true so other code sees a distant target until the first Update recomputes it.
        HasDistantTarget = true;
        if (!OwnerSquad)
        {
            OwnerSquad = gameObject.GetComponent<CYESquadController>();
        }
        if (!DistantAttack)
        {
            DistantAttack = GetComponent<CYESquadDistantAttacks>();
        }
        KilledSquadsDuringFly.Clear();
    }

    void Start()
    {
    }

    /// <summary>
    /// Returns the distant attack's flag progress, or a full 1.0 when the boss has no distant
    /// attack component.
    /// </summary>
    public float GetEnergy()
    {
        if (!DistantAttack)
        {
            return 1.0f;
        }
        return DistantAttack.FlagProgressValue;
    }

    /// <summary>
    /// With both flags set, forces the distant attack into regeneration and queues the exhaustion
    /// effect. When no effect is already pending, it also pushes the series counter one past its
    /// limit and zeroes the cooldown counter and timer, the same state Update sets when the series
    /// overruns. Called with exhausted false, it only clears IsExhausted.
    /// </summary>
    public void SetIsExhausted(bool exhausted, bool withSFX)
    {
        IsExhausted = exhausted;
        if (exhausted && withSFX)
        {

            if (DistantAttack)
            {
                DistantAttack.IsDuringRegeneration = true;
                this.IsDuringRegeneration = true;
                if (!ShowExhaustionSFX)
                {
                    DistantAttack.TickCounterForDistantAttackSeries = DistantAttack.TickCountForDistantAttackSeries + 1;
                    DistantAttack.TickCounterForDistantAttackCooldown = 0;
                    DistantAttack.TimeToNextDistantAttack = 0.0f;
                }
            }
            ShowExhaustionSFX = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!OwnerSquad)
        {
            OwnerSquad = gameObject.GetComponent<CYESquadController>();
        }

        if (OwnerSquad)
        {
            // Authority rule: with no network controller every peer has it. For a dragon owned by
            // a player, it belongs to a peer whose local player is not the owner. Otherwise it
            // belongs to the master client.
            bool has_authority = !CYENetArmyController.Get() ||
                (OwnerSquad.ThisIsDragon && OwnerSquad.Player != CYE_PLAYER.NONE
                    ? CYENetArmyController.Get().Player != OwnerSquad.Player
                    : PhotonNetwork.isMasterClient);
            if (has_authority)
            {
                if (DistantAttack)
                {
                    // A cooldown counter in the range 1 to TickCountForDistantAttackCooldown means
                    // the cooldown is running, so the boss becomes exhausted and the change is
                    // sent to the other peers.
                    if (!IsExhausted && DistantAttack.TickCounterForDistantAttackCooldown > 0 && DistantAttack.TickCounterForDistantAttackCooldown <= DistantAttack.TickCountForDistantAttackCooldown)
                    {
                        IsExhausted = true;
                        ShowExhaustionSFX = true;
                        if (CYENetArmyController.Get())
                            CYENetArmyController.Get().SetBossExhausted(OwnerSquad, IsExhausted, ShowExhaustionSFX);
                    }
                    else
                        if ((DistantAttack.TickCounterForDistantAttackCooldown > DistantAttack.TickCountForDistantAttackCooldown) ||
                            (DistantAttack.TickCounterForDistantAttackCooldown <= 0 && DistantAttack.TickCounterForDistantAttackSeries <= DistantAttack.TickCountForDistantAttackSeries + 1))
                        {
                            if (IsExhausted)
                            {
                                IsExhausted = false;
                                if (CYENetArmyController.Get())
                                    CYENetArmyController.Get().SetBossExhausted(OwnerSquad, IsExhausted, ShowExhaustionSFX);
                            }
                        }
                }

                // While regenerating, the first enemy squad on the boss's tile that belongs to a
                // real player captures the boss. Unless CanTakeOverBySquadOnNoMyTile is set, that
                // squad's own tile must also belong to that player. The break stops any second
                // takeover in the same frame.
                if (TakeOverBySquadDuringRegeneration && IsDuringRegeneration && OwnerSquad.SquadTile.SquadsList.Count > 0)
                {
                    foreach (var s in OwnerSquad.SquadTile.SquadsList)
                    {
                        if (s.Player != OwnerSquad.Player && s.Player != CYE_PLAYER.NONE && s.Player != CYE_PLAYER.NEUTRAL)
                        {
                            if (CanTakeOverBySquadOnNoMyTile || s.SquadTile.Player == s.Player)
                            {
                                OwnerSquad.TakeOverBoss(s.Player);
                                if (CYENetArmyController.Get())
                                    CYENetArmyController.Get().TakeOverBoss(OwnerSquad, s.Player);
                                break;
                            }
                        }
                    }
                }
            }

            // Cleared every frame and set again below only if a distant attack is in progress or
            // the bait scan meets a non-bait enemy.
            HasDistantTarget = false;

            if (DistantAttack)
            {
                // Regenerating means the same cooldown window used for exhaustion above, or the
                // distant attack's own exhausted flag when no cooldown is running.
                IsDuringRegeneration = DistantAttack.TickCounterForDistantAttackCooldown > 0 &&
                    !(DistantAttack.TickCounterForDistantAttackCooldown > DistantAttack.TickCountForDistantAttackCooldown);
                if (!IsDuringRegeneration)
                {
                    IsDuringRegeneration = DistantAttack.IsExhausted;
                }
                // Movement drain applies while some people are inactive, melee drain during combat
                // or after TakeLife, and distant drain while the squad is being shot at.
                bool take_energy_from_move = TakeEnergyTickDuringMove > 0.0f && OwnerSquad.InactivePeople.Count > 0;
                bool take_energy_from_melee = TakeEnergyTickDuringMelee > 0.0f && (OwnerSquad.IsDuringCombat || WasSomeTakeLife);
                bool take_energy_from_distant_attack = TakeEnergyTickDuringAttackFromDistant > 0.0f && OwnerSquad.IsUnderDistantAttack();
                float combat_multiplier = 0.0f;
                float energy = 0.0f;
                if (take_energy_from_move)
                {
                    combat_multiplier += TakeEnergyTickDuringMove;
                }
                // Melee and distant drain share one base, the magnitude of the last enemy killing
                // force, and each active source multiplies it by its factor. For example, a force
                // of -3 with melee factor 0.5 and distant factor 2 gives 3 × 0.5 × 2 = 3.
                if (take_energy_from_melee || take_energy_from_distant_attack)
                {
                    energy = Mathf.Abs(OwnerSquad.LastEnemyKillingForce);
                    if (take_energy_from_melee)
                    {
                        energy *= TakeEnergyTickDuringMelee;
                    }
                    if (take_energy_from_distant_attack)
                    {
                        energy *= TakeEnergyTickDuringAttackFromDistant;
                    }
                }

                // The killing force and the TakeLife flag are consumed here every frame, even when
                // no drain is applied, so damage never carries over into a later frame.
                OwnerSquad.LastEnemyKillingForce = 0.0f;
                WasSomeTakeLife = false;
                if (take_energy_from_move || take_energy_from_melee || take_energy_from_distant_attack)
                {
                    if (!IsDuringRegeneration && !IsExhausted)
                    {
                        // Drain goes on only while the series has not overrun or the timer is not
                        // yet negative, and only while no cooldown is running.
                        if (DistantAttack.TickCounterForDistantAttackSeries <= DistantAttack.TickCountForDistantAttackSeries + 1 ||
                            DistantAttack.TimeToNextDistantAttack >= 0.0f)
                        {
                            if (DistantAttack.TickCounterForDistantAttackCooldown <= 0 || DistantAttack.TickCounterForDistantAttackCooldown > DistantAttack.TickCountForDistantAttackCooldown)
                            {
                                // The whole part of the energy adds complete ticks to the series
                                // counter, and the fractional part takes that fraction of a combat
                                // tick off the timer. Movement then takes off deltaTime scaled by
                                // the movement factor. For example, energy 2.4 with a 1 s tick
                                // adds 2 ticks and removes 0.4 s.
                                float rounded_energy = Mathf.Floor(energy);
                                if (energy > 0.0f)
                                {
                                    DistantAttack.TickCounterForDistantAttackSeries += (int)rounded_energy;
                                }
                                DistantAttack.TimeToNextDistantAttack -= CYEMainConfig.Get().CombatSettings.CombatTickInterval * (energy - rounded_energy);
                                DistantAttack.TimeToNextDistantAttack -= Time.deltaTime * combat_multiplier;
                                // When the timer runs out, one tick interval is added back and one
                                // more series tick is counted, so the timer stays near the range 0
                                // to one interval.
                                if (DistantAttack.TimeToNextDistantAttack <= 0.0f)
                                {
                                    DistantAttack.TimeToNextDistantAttack += CYEMainConfig.Get().CombatSettings.CombatTickInterval;
                                    DistantAttack.TickCounterForDistantAttackSeries++;
                                    // Overrunning the series clamps the counter to limit + 1 and
                                    // restarts the cooldown at 0, so the exhaustion check starts
                                    // from a clean cooldown. Only a peer with authority flips the
                                    // exhaustion flags and broadcasts them.
                                    if (DistantAttack.TickCounterForDistantAttackSeries > DistantAttack.TickCountForDistantAttackSeries + 1)
                                    {
                                        DistantAttack.TickCounterForDistantAttackSeries = DistantAttack.TickCountForDistantAttackSeries + 1;
                                        DistantAttack.TickCounterForDistantAttackCooldown = 0;
                                        DistantAttack.TimeToNextDistantAttack = 0.0f;
                                        if (has_authority)
                                        {
                                            DistantAttack.IsDuringRegeneration = true;
                                            IsDuringRegeneration = true;
                                            DistantAttack.IsExhausted = true;
                                            IsExhausted = true;
                                            ShowExhaustionSFX = true;
                                            if (CYENetArmyController.Get())
                                                CYENetArmyController.Get().SetBossExhausted(OwnerSquad, IsExhausted, ShowExhaustionSFX);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Parsed as (StopMovementDuringRegeneration && IsDuringRegeneration) ||
                // IsExhausted, so an exhausted boss is always held in place, whatever the flag
                // says.
                if (StopMovementDuringRegeneration && IsDuringRegeneration || IsExhausted)
                {
                    OwnerSquad.NotifyUnderBlocking();
                }
                else if (!IsExhausted && DistantAttack && DistantAttack.CurrentTargetSquad)
                {
                    OwnerSquad.ResetBlocking();
                }
                if (DistantAttack.IsDuringDistantAttack())
                {
                    HasDistantTarget = true;
                }
            }

            // The effect is spawned once at the people's average position. While the boss flies or
            // has no active people the request stays pending, and it is cleared after spawning
            // even when no prefab is assigned.
            if (ShowExhaustionSFX && !IsDuringFly && OwnerSquad.People.Count > 0)
            {
                if (ExhaustionSFX)
                {
                    Instantiate(ExhaustionSFX, OwnerSquad.AvargePeoplePosition, Quaternion.identity);
                }
                ShowExhaustionSFX = false;
            }
        }

        // Movement decisions run only on the master client, or locally when there is no network
        // controller.
        if (!CYENetArmyController.Get() || PhotonNetwork.isMasterClient)
        {
            if (OwnerSquad && OwnerSquad.ActiveCount > 0.0f)
            {
                // The bait search runs when there is no distant target, or when following bait has
                // priority at least equal to distant attacks.
                if (!HasDistantTarget || FollowBaitPriority >= DistantAttackSquadsPriority)
                {
                    float min_dist = 99999.0f;
                    CYESquadController closest_squad = null;
                    CYESquadController closest_squad2 = null;
                    int targets_count = 0;
                    int start_range = Mathf.FloorToInt(-DistanceToRespond);
                    int end_range = Mathf.CeilToInt(DistanceToRespond);
                    // With DistanceToRespond 1.0 the scan covers -1 to 1 on both axes, nine cells.
                    // The four corners, at about 1.41 away, are dropped when their tile exists and
                    // is enterable.
                    for (int i = start_range; i <= end_range; i++)
                    {
                        for (int j = start_range; j <= end_range; j++)
                        {
                            Vector3 tgt = gameObject.transform.position + new Vector3(i, j);
                            var tile = CYEWorldController.Get().GetTileControllerAt(tgt);
                            if (tile && tile.Enterable)
                            {
                                if ((tgt - gameObject.transform.position).magnitude > DistanceToRespond)
                                {
                                    continue;
                                }
                                // Enterable tiles inside the radius are marked for subsidence by
                                // the scan itself.
                                tile.SubsidenceByDistantAttack = true;
                            }
                            List<CYESquadController> squads = CYEWorldController.Get().GetSquadAt(tgt);
                            if (squads != null)
                            {
                                for (int k = 0; k < squads.Count; k++)
                                {
                                    CYESquadController squad = squads[k];
                                    if (squad.Player != OwnerSquad.Player)
                                    {
                                        // Bait must match BaitSquadType and have CanMeleeWithHis
                                        // false. A later candidate replaces the current one if it
                                        // has more active HP, or more active plus inactive HP, so
                                        // the choice favours health, not distance.
                                        if (BaitSquadType.Contains(squad.SquadType) && !squad.CanMeleeWithHis)
                                        {
                                            float dist = (transform.position - squad.transform.position).sqrMagnitude;
                                            if (closest_squad == null || squad.PeopleHPSumValue > closest_squad.PeopleHPSumValue || squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue > closest_squad.PeopleHPSumValue + closest_squad.InactivePeopleHPSumValue)
                                            {
                                                if (squad.ActiveCount > 0.0f)
                                                {
                                                    closest_squad2 = squad;
                                                }
                                                closest_squad = squad;
                                                min_dist = dist;
                                            }
                                            targets_count++;
                                        }
                                        else if (DistantAttackSquadsPriority > FollowBaitPriority)
                                        {
                                            HasDistantTarget = true;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (!closest_squad && closest_squad2)
                    {
                        closest_squad = closest_squad2;
                    }

                    if (closest_squad)
                    {
                        // Moves the whole squad, active and inactive people, towards the chosen
                        // bait squad's position.
                        OwnerSquad.StartMovement(closest_squad.transform.position, OwnerSquad.People.Count + OwnerSquad.InactivePeople.Count);
                    }
                }
            }

            if (JumpOnNeighborTailInterval > 0.0f)
            {
                // Any activity, including combat, movement, flight or a current distant target,
                // restarts the idle timer, so the hop needs an unbroken idle stretch.
                if (OwnerSquad.IsDuringCombat || OwnerSquad.IsDuringMovement || IsDuringFly || (DistantAttack && DistantAttack.CurrentTargetSquad != null))
                {
                    JumpOnNeighborTailTime = 0.0f;
                }
                else
                {
                    JumpOnNeighborTailTime += Time.deltaTime;
                    if (JumpOnNeighborTailTime > JumpOnNeighborTailInterval)
                    {
                        // Only the interval is subtracted, so overshoot carries over. For example,
                        // with an interval of 4 and an accumulated 4.02 s, 0.02 s remain if no hop
                        // is possible.
                        JumpOnNeighborTailTime -= JumpOnNeighborTailInterval;
                        List<Vector3> tiles = new List<Vector3>();
                        List<Vector3> existed_tiles = new List<Vector3>();
                        int start_range = -1;
                        int end_range = 1;
                        for (int i = start_range; i <= end_range; i++)
                        {
                            for (int j = start_range; j <= end_range; j++)
                            {
                                // The eight cells around the boss are candidates. Each must be an
                                // enterable tile that the squad may enter from its current tile.
                                if (i == 0 && j == 0)
                                    continue;

                                Vector3 tgt = gameObject.transform.position + new Vector3(i, j);
                                var tile = CYEWorldController.Get().GetTileControllerAt(tgt);
                                if (tile && tile.Enterable && OwnerSquad.CanEnterTile(OwnerSquad.SquadTile, tile))
                                {
                                    existed_tiles.Add(tgt);
                                }
                            }
                        }
                        if (existed_tiles.Count > 0) {
                            // A successful hop restarts the timer from zero and moves the squad to
                            // one random candidate, passed as a single-element path.
                            JumpOnNeighborTailTime = 0;
                            tiles.Add(existed_tiles[UnityEngine.Random.Range(0, existed_tiles.Count)]);
                            OwnerSquad.StartMovement(tiles, OwnerSquad.People.Count + OwnerSquad.InactivePeople.Count);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Visual pass, meant to run after Update has set the exhaustion and regeneration flags. It
    /// decides whether a flying boss is airborne, then applies height, sorting and the exhaustion
    /// or wake-up animation calls to every person.
    /// </summary>
    public void UpdateVis()
    {
        if (OwnerSquad)
        {
            if (IsFlyingBoss)
            {
                // A blocked flying boss stays grounded. Otherwise it flies while its people's
                // average position lies on a tile other than the squad's tile, unless it is
                // regenerating or in combat.
                if (OwnerSquad.IsUnderBlocking())
                {
                    IsDuringFly = false;
                }
                else
                {
                    IsDuringFly = CYEWorldController.Get().GetTileControllerAt(OwnerSquad.AvargePeoplePosition) != OwnerSquad.SquadTile && !IsDuringRegeneration && !OwnerSquad.IsDuringCombat;
                }
            }

            List<CYESquadPersonController> people = new List<CYESquadPersonController>();
            foreach (var p in OwnerSquad.People)
            {
                people.Add(p);
            }
            foreach (var p in OwnerSquad.InactivePeople)
            {
                people.Add(p);
            }
            // For a flying boss, any inactive or moving person also forces flight.
            if (IsFlyingBoss)
            {
                foreach (var p in people)
                {
                    if (!p.IsActive || p.DuringMovement)
                    {
                        IsDuringFly = true;
                        break;
                    }
                }
            }

            float fly = 0;
            if (IsDuringFly)
            {
                // The phase advances six cycles per second and wraps into 0 to 1. The cosine maps
                // it to 0 at phase 0.5 and 1 at phase 0 or 1. The height then runs from 0.6 to
                // 0.75; for example, phase 0.25 gives 0.5 and a height of 0.675.
                FlyAnimDelta += Time.deltaTime * 6;
                if (FlyAnimDelta > 1)
                {
                    FlyAnimDelta -= 1;
                }
                fly = Mathf.Cos((FlyAnimDelta - 0.5f) * Mathf.PI * 2) * 0.5f + 0.5f;
                fly = 0.6f + fly * 0.15f;
            }
            else
            {
                // Landing clears the list of squads killed during the flight and resets the shared
                // bobbing phase.
                KilledSquadsDuringFly.Clear();
                FlyAnimDelta = 0.0f;
                PrevFlyDelta = 0.0f;
            }
            if (IsExhausted)
            {
                // The begin-cooldown voice line and the exhausted state on people wait until no
                // person is inactive, and happen only once per exhaustion thanks to
                // WasSetIsExhausted.
                if (OwnerSquad.InactivePeople.Count <= 0)
                {
                    if (!WasSetIsExhausted)
                    {
                        OwnerSquad.PlayBeginCooldownVO();
                        WasSetIsExhausted = true;
                        foreach (var p in OwnerSquad.People)
                        {
                            p.SetExhausted(true);
                        }
                        foreach (var p in OwnerSquad.InactivePeople)
                        {
                            p.SetExhausted(true);
                        }
                    }
                }
            }
            else
            {
                // On leaving exhaustion, runs once: clears exhausted and sleep on every person,
                // then triggers their wake-up.
                if (WasSetIsExhausted)
                {
                    WasSetIsExhausted = false;
                    foreach (var p in OwnerSquad.People)
                    {
                        p.SetExhausted(false);
                    }
                    foreach (var p in OwnerSquad.InactivePeople)
                    {
                        p.SetExhausted(false);
                    }
                    foreach (var p in OwnerSquad.People)
                    {
                        p.SetSleep(false);
                    }
                    foreach (var p in OwnerSquad.InactivePeople)
                    {
                        p.SetSleep(false);
                    }
                    foreach (var p in OwnerSquad.People)
                    {
                        p.TriggerWakeUp();
                    }
                    foreach (var p in OwnerSquad.InactivePeople)
                    {
                        p.TriggerWakeUp();
                    }
                }
            }
            foreach (var p in people)
            {
                if (p.VisualPersonObject)
                {
                    // Sets the animation object's local height to the bobbing value, which is 0
                    // when not flying, so landing puts people back on the ground.
                    var pos = new Vector3(p.AnimPersonObject.transform.localPosition.x, fly, p.AnimPersonObject.transform.localPosition.z);
                    p.AnimPersonObject.transform.localPosition = pos;
                    // An exhausted flying boss on the ground gets a random offset of up to ±0.1 on
                    // each axis added to each person's visual every call, which makes it shake.
                    if (IsExhausted && !IsDuringFly && IsFlyingBoss)
                    {
                        float range = 0.1f;
                        p.VisualPersonObject.transform.localPosition += new Vector3(UnityEngine.Random.Range(-range, range),
                            UnityEngine.Random.Range(-range, range), UnityEngine.Random.Range(-range, range));
                    }
                    // Overwritten for every person, so it ends up as the last visual person's
                    // world position.
                    OwnerSquad.AvargeSpritePeoplePosition = p.VisualPersonObject.transform.position;
                    p.UpdateShadow();
                    if (p.MySorter && IsFlyingBoss)
                    {
                        if (IsDuringFly)
                        {
                            // While airborne, a flying boss's people sort one step lower than
                            // their default; on the ground they go back to the default.
                            p.MySorter.AddZToSorting = fly > 0.0f ? (p.DefaultAddZToSorting + -1) : p.DefaultAddZToSorting;
                        }
                        else
                        {
                            p.MySorter.AddZToSorting = p.DefaultAddZToSorting;
                        }
                    }
                }
            }
            // While flying, the squad flag's visual is lifted by the same bobbing value.
            if (IsDuringFly && OwnerSquad.SquadFlag && OwnerSquad.SquadFlag.VisualPartsObject)
            {
                OwnerSquad.SquadFlag.VisualPartsObject.transform.localPosition += new Vector3(0, fly);
            }
        }
    }

    /// <summary>
    /// Marks that the boss took damage, which triggers melee energy drain in the next Update; the
    /// count argument is not used.
    /// </summary>
    public void TakeLife(float count = 0)
    {
        WasSomeTakeLife = true;
    }
}
