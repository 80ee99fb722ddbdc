/*
 * Runs a squad's ranged attack: on each TickDistantAttacks step it finds enemy squads standing at
 * the tile offsets listed in DistantAttacks, picks one target, and advances a shot timer through a
 * series of attack ticks followed by cooldown ticks. Attack ticks that fall inside the series call
 * PerformAttack, which sizes the damage from both squads' numbers and hands a damage record to the
 * world controller. UpdateAttackingEffects spawns particle effects and projectile objects at a
 * pace set by SpawnBulletInterval. LateUpdate turns the two tick counters into a 0..1 reload value
 * for the reload object and the squad flag. Begin/FinishDuringDistantAttack switch the attacking
 * state and tell the network controller, and EnterTile/ExitTile register the squad with each tile
 * it can hit.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Awake looks up a CYESquadController on this GameObject as OwnerSquad, and most steps here do
/// nothing or stop when it is missing.
/// </summary>
public class CYESquadDistantAttacks : MonoBehaviour {

    /// <summary>
    /// When set, target lookups pass false to GetSquadAt during selection, bullet counts come from
    /// the squad whose shot is being returned, and PerformAttack uses the previous owner's stats.
    /// SetThisIsBounceAttack also swaps in the reflected sound set.
    /// </summary>
    [HideInInspector]
    public bool ThisIsBounceAttack;
    /// <summary>
    /// A target set from outside through StartForcedAttacking. While it exists, automatic target
    /// search is skipped and this squad is attacked every step, provided it belongs to another
    /// player.
    /// </summary>
    public CYESquadController ForcedTargetSquad;
    /// <summary>
    /// Set by StopForcedAttacking so the next TickDistantAttacks goes through the reset branch
    /// once. That step clears it again at its end.
    /// </summary>
    bool AttackingForcedTargetSquadJustFinished;

    /// <summary>
    /// Counts cooldown ticks after a series has ended. Zero means shots are allowed. Once it passes
    /// TickCountForDistantAttackCooldown, both counters go back to zero and a new series can start.
    /// </summary>
    [HideInInspector]
    public int TickCounterForDistantAttackCooldown;
    /// <summary>
    /// Counts the attack ticks already spent in the current series. Only ticks whose new value is
    /// at most TickCountForDistantAttackSeries deal damage. Idle regeneration counts it back down.
    /// </summary>
    [HideInInspector]
    public int TickCounterForDistantAttackSeries;
    /// <summary>
    /// Raised when TimeToNextDistantAttack runs out during a step and lowered later in the same
    /// step, after the tick has been spent or the timer refilled.
    /// </summary>
    bool DoTickTimer;
    /// <summary>
    /// Lets an idle squad win back spent series ticks, one per combat tick interval, as long as its
    /// cooldown counter is zero.
    /// </summary>
    public bool RegenerateTicksDuringIdle;
    [HideInInspector]
    public bool IsDuringRegeneration;
    [HideInInspector]
    public bool IsExhausted;

    /// <summary>
    /// True while a target is being tracked. While it is false, candidates must stand within half a
    /// unit of the offset cell, and Update eases the tracked position back toward this squad.
    /// </summary>
    bool HasTargetForDistantAttack;
    /// <summary>
    /// The number of candidates that pass the target filters in the last search. PerformAttack
    /// divides its strength by this count, so two equal targets each take half.
    /// </summary>
    int TotalTargetsCount;
    [HideInInspector]
    public CYESquadController CurrentTargetSquad;
    /// <summary>
    /// A smoothed aim point that moves toward the target by Time.deltaTime * 1.5 of the gap each
    /// step. Distances measured from it rank candidates, so the nearest squad to where the squad
    /// was already aiming wins.
    /// </summary>
    Vector3 CurrentTargetSquadPositionForDistantAttack = Vector3.zero;
    /// <summary>
    /// Reset every tick to x = 0, y = 0, with z = -1 for a flipped player 2 and 1 otherwise. Later
    /// code reads a nonzero x or y as a real aim point.
    /// </summary>
    Vector3 CurrentTargetPos = Vector3.zero;
    [HideInInspector]
    public bool SomeoneUnderAttack;
    CYESquadController PrevTargetSquad;

    /// <summary>
    /// Seconds left in the current combat tick. Each tick lasts CombatTickInterval *
    /// PeopleKillIntervalMult. LateUpdate reads 1 - TimeToNextDistantAttack / interval as the
    /// fraction of the tick already elapsed.
    /// </summary>
    [HideInInspector]
    public float TimeToNextDistantAttack;
    /// <summary>
    /// A delay that only runs down while someone is under attack. No series tick is spent until it
    /// reaches zero, and every reset branch puts it back to DefaultTimeToFirstDistantAttack.
    /// </summary>
    [HideInInspector]
    public float TimeToFirstDistantAttack = 0.1f;
    [HideInInspector]
    public float DefaultTimeToFirstDistantAttack = 0.1f;
    /// <summary>
    /// A separate delay for the visual effects. UpdateAttackingEffects returns early while it is
    /// above zero.
    /// </summary>
    [HideInInspector]
    public float TimeToFirstDistantAttackEffects;
    [HideInInspector]
    public float DefaultTimeToFirstDistantAttackEffects;

    /// <summary>
    /// Cell offsets relative to this squad. For player 2 the y is mirrored when
    /// FlipDistantAttacksForPlayer2 is set. Each entry is one cell the squad can hit.
    /// </summary>
    public CYESquadDistantAttackEntry[] DistantAttacks = new CYESquadDistantAttackEntry[0];
    /// <summary>
    /// Recomputed at the top of each TickDistantAttacks from the network role, so any value set in
    /// the inspector is overwritten.
    /// </summary>
    public bool AutoAttack = true;
    /// <summary>
    /// The network id of the forced target, -1 when there is none. It lets TickDistantAttacks find
    /// the squad again through the net view controller after the reference has been lost.
    /// </summary>
    int ForcedTargetSquadID = -1;
    public bool BlockDistantAttackTarget;
    public bool AttackTargetsInMove;
    public bool AttackInMove;
    public bool AttackOnlyDuringMove;
    /// <summary>
    /// When set, only the chosen offset is attacked and only its effect marker is shown. When
    /// clear, every offset is attacked each step and all markers stay visible.
    /// </summary>
    public bool DistantAttackOnlyOne = true;
    public bool FlipDistantAttacksForPlayer2 = true;
    /// <summary>
    /// Both tick counts are divided by PeopleKillIntervalMult in Awake, and the result is
    /// truncated: a series of 2 with a multiplier of 1.5 becomes 1.
    /// </summary>
    public int TickCountForDistantAttackCooldown = 1;
    public int TickCountForDistantAttackSeries = 2;

    bool DuringDistantAttack;
    bool LastDuringDistantAttack;
    /// <summary>
    /// The 0..1 bar value that LateUpdate works out each frame. It shows ticks left in the series,
    /// or how far the cooldown has got while exhausted.
    /// </summary>
    [HideInInspector]
    public float FlagProgressValue = 1.0f;
    public GameObject VisualReloadPrefab;
    [HideInInspector]
    public GameObject VisualReloadObject;
    [HideInInspector]
    public bool VisualReloadObjectIsVisible;
    public GameObject AttackTargetEffect;
    public GameObject DistantAttackSFX;
    List<GameObject> DistantAttackEffectTargets = new List<GameObject>();
    List<GameObject> ActiveDistantAttackSFXs = new List<GameObject>();
    GameObject BulletPrefab;
    public GameObject BulletPlayer1Prefab;
    public GameObject BulletPlayer2Prefab;
    /// <summary>
    /// Recomputed before each spawn decision from the shooter count times
    /// MaxActiveBulletsPerPerson. It is both the cap on live projectiles and the divisor of the
    /// spawn interval.
    /// </summary>
    private int MaxActiveBullets = 1;
    public int MaxActiveBulletsPerPerson = 1;
    /// <summary>
    /// The time between shots for the whole squad. It begins at StartBulletInterval /
    /// SpawnBulletIntervalMult, switches to the default interval after the first shot, and goes
    /// back to the start value whenever the attack ends.
    /// </summary>
    float SpawnBulletInterval;
    public float StartBulletInterval = 0.4f;
    public float DefaultBulletInterval = 0.8f;
    public float SpawnBulletIntervalMult = 1f;
    float SpawnBulletTime;
    /// <summary>
    /// Projectile objects still in flight. PerformAttack uses them to stick arrows onto hit people.
    /// Missing entries are removed at the end of each tick, and Start may share this list with the
    /// source squad's component.
    /// </summary>
    [HideInInspector]
    public List<GameObject> ActiveBullets = new List<GameObject>();
    /// <summary>
    /// The index of the person who fires next. It counts upward and jumps to a random valid index
    /// when it leaves the range. FinishDuringDistantAttack sets it back to -1.
    /// </summary>
    int ShooterID = -1;

    public float DistantAttackMultiplier = 1f;

    /// <summary>
    /// Stays true for two more Update calls after a projectile is spawned, because
    /// NotifiyWasSomeBulletFireNow sets the countdown to 2.
    /// </summary>
    [HideInInspector]
    public bool WasSomeBulletFireNow;
    int WasSomeBulletFireNowTick;

    [HideInInspector]
    public CYESquadController OwnerSquad;
    /// <summary>
    /// The squad whose stats and bullet counts a bounce attack borrows. SetPreviousDistantAttacks
    /// sets it, or Awake and Update fill it in with OwnerSquad when it is empty.
    /// </summary>
    CYESquadController PreviousOwner;
    CYESquadDistantAttacks PreviousDistantAttacks;

    /// <summary>
    /// The active distant attack component of OwnerSquad.FromSquad. Start copies its timers and
    /// shares its effect and bullet lists, so a squad created from another one carries on in
    /// mid-series.
    /// </summary>
    CYESquadDistantAttacks FromSquadDistantAttacks;

    /// <summary>
    /// Makes sure the copy from FromSquadDistantAttacks happens only once, even if Start runs
    /// again.
    /// </summary>
    bool wasCopyAttackState;

    public void Awake () {
        // If OwnerSquad already holds a squad before it is set again from this GameObject, that
        // squad is kept as the previous owner.
        if (PreviousOwner == null && OwnerSquad)
        {
            PreviousOwner = OwnerSquad;
            PreviousDistantAttacks = this;
        }
        OwnerSquad = GetComponent<CYESquadController>();
        VisualReloadObject = null;
        // A far-off sentinel position. Update eases it toward the squad, and Start sets it to the
        // squad's position.
        CurrentTargetSquadPositionForDistantAttack = Vector3.one * -666f;
        HasTargetForDistantAttack = false;
        ActiveDistantAttackSFXs.Clear();
        ActiveBullets.Clear();
        // Squads that attack targets in motion get a shorter first-shot delay: 0.1 s against 0.5 s
        // for the others.
        DefaultTimeToFirstDistantAttack = 0.5f;
        if (AttackTargetsInMove) {
            DefaultTimeToFirstDistantAttack = 0.1f;
        }
        DefaultTimeToFirstDistantAttackEffects = 0f;
        // Integer truncation: a cooldown of 1 with a multiplier of 2 becomes 0, and a zero
        // cooldown hides the reload bar and the flag progress.
        TickCountForDistantAttackCooldown = (int)(TickCountForDistantAttackCooldown / PeopleKillIntervalMult);
        TickCountForDistantAttackSeries = (int)(TickCountForDistantAttackSeries / PeopleKillIntervalMult);
        if (VisualReloadObject) {
            VisualReloadObject.SetActive(false);
        }
        UpdateFlagGraphics(1f);
        // A multiplier of 2 halves the start interval, from 0.4 to 0.2. Zero or a negative value
        // leaves the interval as it is.
        if (SpawnBulletIntervalMult > 0f)
        {
            SpawnBulletInterval = StartBulletInterval / SpawnBulletIntervalMult;
        }
        else
        {
            SpawnBulletInterval = StartBulletInterval;
        }
    }

    void OnEnable()
    {
        // Clears the squad's distant combat state before the component joins the world's list of
        // distant attackers.
        if (OwnerSquad) {
            OwnerSquad.SetDistantCombat(false);
        }
        CYEWorldController.Get().AllDistantAttackSquads.Add(this);
    }

    void OnDisable()
    {
        // Drops the target and the attacking state. The world controller may already be gone
        // during teardown, so it is checked before the list entry is removed.
        HasTargetForDistantAttack = false;
        DuringDistantAttack = false;
        CurrentTargetSquad = null;
        if (CYEWorldController.Get()) {
            if (OwnerSquad) {
                OwnerSquad.SetDistantCombat(false);
            }
            CYEWorldController.Get().AllDistantAttackSquads.Remove(this);
        }
    }

	public void Start () {
	    // One hidden effect marker is created per offset at the cell it points to, mirrored for
	    // player 2, and parented to this squad so it moves with it. TickDistantAttacks turns these
	    // markers on and off.
	    if (AttackTargetEffect && OwnerSquad)
        {
            foreach (CYESquadDistantAttackEntry da in DistantAttacks)
            {
                var targetPos = transform.position;
                var offset = (Vector3)da.Offset;
                if (FlipDistantAttacksForPlayer2 && OwnerSquad.Player == CYE_PLAYER.PLAYER2) {
                    offset.y = -offset.y;
                }
                targetPos.x += offset.x;
                targetPos.y += offset.y;
                var dkf = Instantiate(AttackTargetEffect, targetPos, transform.rotation) as GameObject;
                dkf.transform.parent = transform;
                DistantAttackEffectTargets.Add(dkf);
                dkf.SetActive(false);
            }
        }

        HasTargetForDistantAttack = false;
        CurrentTargetSquadPositionForDistantAttack = transform.position;

        // The source component is found only once. The copy then takes over its timers and
        // counters, and reuses its effect and bullet lists by reference after removing entries
        // that compare equal to null.
        if (OwnerSquad && OwnerSquad.FromSquad && !FromSquadDistantAttacks) {
            FromSquadDistantAttacks = OwnerSquad.FromSquad.GetActiveDistantAttacks();
        }
        if (FromSquadDistantAttacks && !wasCopyAttackState) {
            TimeToNextDistantAttack = FromSquadDistantAttacks.TimeToNextDistantAttack;
            TickCounterForDistantAttackCooldown = FromSquadDistantAttacks.TickCounterForDistantAttackCooldown;
            TickCounterForDistantAttackSeries = FromSquadDistantAttacks.TickCounterForDistantAttackSeries;
            if (FromSquadDistantAttacks.ActiveDistantAttackSFXs != null && FromSquadDistantAttacks.ActiveDistantAttackSFXs.Count > 0) {
                ActiveDistantAttackSFXs = FromSquadDistantAttacks.ActiveDistantAttackSFXs;
                while (ActiveDistantAttackSFXs.Remove(null)) { }
            }
            if (FromSquadDistantAttacks.ActiveBullets != null && FromSquadDistantAttacks.ActiveBullets.Count > 0)
            {
                ActiveBullets = FromSquadDistantAttacks.ActiveBullets;
                while (ActiveBullets.Remove(null)) { }
            }
            wasCopyAttackState = true;
        }

        // All distant attack components of one squad share a single reload object: the first one
        // that already has it passes it on here.
        if (OwnerSquad) {
            var grs = OwnerSquad.GetAllActiveDistantAttacks();
            if (grs != null)
            {
                foreach (var gr in grs) {
                    if (gr != this && gr.VisualReloadObject) {
                        VisualReloadObject = gr.VisualReloadObject;
                        break;
                    }
                }
            }
        }
        // On non-story maps a new reload object is created. Its first child gets a 1x1 white
        // sprite at one pixel per unit, so the child's local scale is the bar size in world units
        // and its SpriteRenderer color tints it.
        if (!VisualReloadObject && VisualReloadPrefab && OwnerSquad && !CYEWorldController.IsStoryMap)
        {
            VisualReloadObject = Instantiate(VisualReloadPrefab, transform.position, transform.rotation) as GameObject;
            VisualReloadObject.transform.parent = transform;

            var tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, new Color(1f, 1f, 1f, 1f));
            tex.Apply();
            var sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 1f);
            var spriteRenderer = VisualReloadObject.transform.GetChild(0).GetComponent<SpriteRenderer>();
            spriteRenderer.sprite = sprite;
        }
        if (VisualReloadObject) {
            VisualReloadObject.SetActive(false);
        }
        if (OwnerSquad) {
            CYESquadPersonController person = null;
            if (OwnerSquad.People.Count > 0)
            {
                person = OwnerSquad.People.First.Value;
            }
            else if (OwnerSquad.InactivePeople.Count > 0)
            {
                person = OwnerSquad.InactivePeople.First.Value;
            }
        }
	}

    public int GetActiveBulletsCount() {
        return ActiveBullets.Count;
    }

    void Update () {
        if (GetComponent<AudioSource>()) {
            // Slows attack audio with game speed: pitch = 0.5 + 0.5 * timeScale, so a timeScale of
            // 2 gives 1.5 and a timeScale of 0.5 gives 0.75.
            GetComponent<AudioSource>().pitch = 1f * (0.5f + Time.timeScale * 0.5f);
        }
        if (Time.timeScale <= 0f) {
            return;
        }

        if (OwnerSquad && OwnerSquad.Player == CYE_PLAYER.PLAYER2)
        {
            BulletPrefab = BulletPlayer2Prefab;
        }
        else
        {
            BulletPrefab = BulletPlayer1Prefab;
        }

        // The countdown is compared before it is decremented. From 2 it goes to 1 and then 0, and
        // the flag clears on the third Update after a shot.
        if (WasSomeBulletFireNowTick-- <= 0) {
            WasSomeBulletFireNow = false;
        }

        if (PreviousOwner == null && OwnerSquad) {
            PreviousOwner = OwnerSquad;
            PreviousDistantAttacks = this;
        }

        // Outside an active attack the tracked target is dropped each frame, so the aim point
        // drifts back to the squad at a rate of deltaTime * 1.5.
        if (!DuringDistantAttack) {
            HasTargetForDistantAttack = false;
        }
        if (!HasTargetForDistantAttack)
        {
            CurrentTargetSquadPositionForDistantAttack = Vector3.Lerp(CurrentTargetSquadPositionForDistantAttack, transform.position, Time.deltaTime * 1.5f);
        }
    }

    private void LateUpdate()
    {
        if (Time.timeScale <= 0f) {
            return;
        }

        // A cooldown count of zero turns off both the flag progress bar and the reload object.
        IsVisibleDistantAttackFlag = TickCountForDistantAttackCooldown > 0;
        if (VisualReloadObject)
        {
            // The reload object is shown only while an attack is running or either counter is
            // above zero.
            bool needToActive = TickCountForDistantAttackCooldown > 0 && (DuringDistantAttack || TickCounterForDistantAttackCooldown > 0 || TickCounterForDistantAttackSeries > 0);
            if (VisualReloadObject.GetActive() != needToActive) {
                VisualReloadObject.SetActive(needToActive);
            }
        }
        FlagProgressValue = 0f;
        if (TickCountForDistantAttackSeries > 0) {
            // The interval is guarded against zero because it is used as a divisor.
            // curCounterValue is the fraction of the current tick already elapsed: with 1 s left
            // of a 2 s tick it is 0.5.
            float cyeTickInterval = CYEMainConfig.Get().CombatSettings.CombatTickInterval * PeopleKillIntervalMult;
            if (cyeTickInterval == 0f) {
                cyeTickInterval = 0.0001f;
            }
            var curCounterValue = 1f - TimeToNextDistantAttack / cyeTickInterval;
            FlagProgressValue = 0f;
            if (TickCountForDistantAttackCooldown > 0) {
                // Cooldown progress: with a cooldown of 2, a counter of 1 and half a tick elapsed,
                // (1 - 1 + 0.5) / 2 = 0.25. The squad counts as exhausted until this reaches 1.
                FlagProgressValue = (TickCounterForDistantAttackCooldown - 1 + curCounterValue) / TickCountForDistantAttackCooldown;
            }
            IsExhausted = false;
            SpriteRenderer spriteRenderer = null;
            if (VisualReloadObject) {
                spriteRenderer = VisualReloadObject.transform.GetChild(0).GetComponent<SpriteRenderer>();
            }
            if (TickCounterForDistantAttackCooldown == 0 || FlagProgressValue >= 1f) {
                if (TickCountForDistantAttackSeries > 0) {
                    // Ticks left in the series: with a series of 2, a counter of 1 and half a tick
                    // elapsed, 1 - (0 + 0.5) / 2 = 0.75. During an active attack whose first delay
                    // has passed, the divisor grows by one: 1 - (1 + 0.5) / 3 = 0.5.
                    FlagProgressValue = 1f - (TickCounterForDistantAttackSeries - 1 + curCounterValue) / TickCountForDistantAttackSeries;
                    if (IsDuringDistantAttack() && TimeToFirstDistantAttack <= 0f)
                    {
                        FlagProgressValue = 1f - (TickCounterForDistantAttackSeries + curCounterValue) / (TickCountForDistantAttackSeries + 1);
                    }
                }
                else {
                    FlagProgressValue = 0f;
                }
                IsExhausted = false;
            }
            else {
                IsExhausted = true;
            }
            // Regenerating squads never show as exhausted, so the bar stays green while ticks come
            // back.
            if (RegenerateTicksDuringIdle && IsDuringRegeneration) {
                IsExhausted = false;
            }
            if (spriteRenderer) {
                if (IsExhausted) {
                    spriteRenderer.color = new Color(1f, 0.25f, 0, 1f);
                }
                else {
                    spriteRenderer.color = new Color(0.2f, 1f, 0, 1f);
                }
            }
            // The division can give NaN, for example 0/0, so NaN becomes 0 before clamping to
            // 0..1.
            if (float.IsNaN(FlagProgressValue)) {
                FlagProgressValue = 0f;
            }
            FlagProgressValue = Mathf.Clamp(FlagProgressValue, 0f, 1f);
            if (VisualReloadObject)
            {
                if (OwnerSquad) {
                    // The bar sits half a unit to the right of the squad's people. Its child is
                    // scaled to the progress value and shifted by (0.9 - value) * -0.5, so a full
                    // bar sits at y = 0.05 and a half bar at y = -0.2.
                    VisualReloadObject.transform.position = OwnerSquad.AvargePeoplePosition + new Vector3(0.5f, 0f, 0f);
                }
                VisualReloadObject.transform.GetChild(0).transform.localPosition = new Vector3(0f, (0.9f - FlagProgressValue) * -0.5f, 0f);
                VisualReloadObject.transform.GetChild(0).transform.localScale = new Vector3(
                    VisualReloadObject.transform.GetChild(0).transform.localScale.x,
                    FlagProgressValue,
                    1f);
            }
        }
        else {
            IsExhausted = false;
        }
        // Values below 0.01 are set to zero so the flag never shows a sliver.
        if (FlagProgressValue < 0.01f) {
            FlagProgressValue = 0f;
        }
        UpdateFlagGraphics(FlagProgressValue);
        VisualReloadObjectIsVisible = VisualReloadObject && VisualReloadObject.GetActive();
    }

    void UpdateFlagGraphics(float delta)
    {
        // When the squad has a flag, the flag's progress bar shows the value and the reload object
        // is hidden again in this same frame. VisualReloadObjectIsVisible therefore only stays
        // true for squads without a flag.
        if (OwnerSquad && OwnerSquad.SquadFlag && VisualReloadObject)
        {
            var flag = OwnerSquad.SquadFlag;
            if (flag) {
                // The second argument of SetProgressBarPlayer is true only while the squad is
                // under blocking and the flag's last value differs from this one.
                flag.SetIsProgressBar(VisualReloadObject && IsVisibleDistantAttackFlag, false);
                flag.SetProgressBarPlayer(OwnerSquad.Player, OwnerSquad.IsUnderBlocking() && !(flag.GetLastValue == delta));
                if (VisualReloadObject && IsVisibleDistantAttackFlag) {
                    flag.SetProgressBarCooldownState(IsExhausted);
                    // A full bar is not pushed to the flag while the squad stands on a finished
                    // helper spawn building owned by its own player. Lower values still are.
                    var isDuringBaracksMorph = MyTile.BuildingOnTile 
                        && MyTile.BuildingOnTile.HelperSquadSpawn 
                        && !MyTile.BuildingOnTile.Incomplete
                        && MyTile.Player == OwnerSquad.Player;
                    if (delta < 1f || !isDuringBaracksMorph) {
                        flag.SetProgressBarValue(delta, true);
                    }
                    if (VisualReloadObject.GetActive()) {
                        VisualReloadObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One attack step, which uses Time.deltaTime. It works in this order: pick the mode, run the
    /// timer, search for targets, spend the tick, notify and attack each target, start or stop the
    /// attacking state, regenerate when idle, and finally aim the squad's people. Doing nothing
    /// when paused, disabled or killed keeps the counters frozen.
    /// </summary>
    public void TickDistantAttacks()
    {
        if (Time.timeScale <= 0f) {
            return;
        }
        if (!isActiveAndEnabled) {
            return;
        }
        if (OwnerSquad == null)
        {
            Debug.LogError("No OwnerSquad in TickDistantAttacks!");
            return;
        }

        if (OwnerSquad.IsKilled) {
            return;
        }

        // With a network army controller present, a squad auto-attacks only where this client is
        // in charge of it. The master client handles ordinary squads. For a dragon owned by a
        // player, only a client whose player is not its owner handles it. Without that controller,
        // AutoAttack is always true.
        AutoAttack = CYENetArmyController.Get() && (OwnerSquad.ThisIsDragon && OwnerSquad.Player != CYE_PLAYER.NONE || !PhotonNetwork.isMasterClient) ? 
            OwnerSquad.ThisIsDragon && OwnerSquad.Player != CYE_PLAYER.NONE && !(CYENetArmyController.Get().Player == OwnerSquad.Player) 
            : true;
        var needBlockMove = true;
        var isServerTick = false;
        var needWaitReload = false;

        SomeoneUnderAttack = false;
        CurrentTargetPos = new Vector3(0f, 0f, (FlipDistantAttacksForPlayer2 && OwnerSquad.Player == CYE_PLAYER.PLAYER2 ? -1 : 1));

        CYESquadController potentialCurrentTargetSquad = null;

        bool enemyOnMyTile = false;
        bool enemyDummyOnMyTile = false;
        // Two separate checks: any enemy in SquadsList, and any enemy dummy in the wider
        // AllSquadsList. Each feeds the reset condition below.
        if (MyTile) {
            for (int i = 0; i < MyTile.SquadsList.Count; i++) {
                if (MyTile.SquadsList[i].Player != OwnerSquad.Player) {
                    enemyOnMyTile = true;
                    break;
                }
            }
            for (int i = 0; i < MyTile.AllSquadsList.Count; i++) {
                if (MyTile.AllSquadsList[i].Player != OwnerSquad.Player && MyTile.AllSquadsList[i].ThisDummy) {
                    enemyDummyOnMyTile = true;
                }
            }
        }

        var ownerDragon = OwnerSquad.ThisDragon;

        // The forced target is looked up again by its network id once the object reference has
        // been lost.
        if (CYENetArmyController.Get() && !ForcedTargetSquad && ForcedTargetSquadID >= 0 && CYENetArmyController.Get().GetNetViewController()) {
            ForcedTargetSquad = CYENetArmyController.Get().GetNetViewController().GetSquadByNetId(ForcedTargetSquadID);
        }

        if (ForcedTargetSquad && ForcedTargetSquad == OwnerSquad) {
            StopForcedAttacking();
        }

        // The reset branch runs for any of these: a forced attack that just ended, melee combat,
        // an enemy dummy here, a blocked attack, or an attack-only-in-move squad that still has
        // people. A non-dragon also resets when it has no people or shares its tile with an enemy.
        // A dragon that is not regenerating also resets when it has no people without
        // AttackInMove, or when its bait priorities outrank distant attacks. The reset restarts
        // the first-shot delays and lets the squad move.
        if (AttackingForcedTargetSquadJustFinished || OwnerSquad.IsDuringCombat || enemyDummyOnMyTile || OwnerSquad.IsAttackBlocked || (AttackOnlyDuringMove && OwnerSquad.PeopleHPSumValue > 0f)
            || ((OwnerSquad.PeopleHPSumValue <= 0f || enemyOnMyTile) && !ownerDragon)
            || (ownerDragon && !ownerDragon.IsDuringRegeneration &&
                ((OwnerSquad.PeopleHPSumValue <= 0f && !AttackInMove)
                    || (enemyOnMyTile && OwnerSquad.PeopleHPSumValue > 0f && ownerDragon.DistantAttackSquadsPriority <= ownerDragon.EatBaitPriority)
                    || ownerDragon.DistantAttackSquadsPriority <= ownerDragon.FollowBaitPriority))) {
            TimeToFirstDistantAttack = DefaultTimeToFirstDistantAttack;
            TimeToFirstDistantAttackEffects = DefaultTimeToFirstDistantAttackEffects;
            HasTargetForDistantAttack = false;
            needWaitReload = true;
            needBlockMove = false;
        } else {
            // A forced enemy target is taken directly, with no search: it counts as the only
            // target, gets notified, and gets effects every step.
            if (ForcedTargetSquad && ForcedTargetSquad.Player != OwnerSquad.Player) {
                TotalTargetsCount = 1;
                needBlockMove = true;

                CurrentTargetSquad = potentialCurrentTargetSquad = ForcedTargetSquad;
                CurrentTargetPos = CurrentTargetSquad.AvargePeoplePosition;
                NotifySquadBeforePerformAttack(CurrentTargetSquad);
                UpdateAttackingEffects(CurrentTargetSquad);
                HasTargetForDistantAttack = true;
                CurrentTargetSquadPositionForDistantAttack = Vector3.Lerp(CurrentTargetSquadPositionForDistantAttack, CurrentTargetSquad.AvargePeoplePosition, Time.deltaTime * 1.5f);
                if (CurrentTargetSquad.People.Count > 0 || AttackTargetsInMove)
                {
                    SomeoneUnderAttack = true;
                }
            }

            var canAutoAttack = AutoAttack && !ForcedTargetSquad;

            // Kept so the decrement below can be undone when no target is found. That pauses the
            // timer while idle.
            var timeToNextDistantAttackPrev = TimeToNextDistantAttack;
            if (!OwnerSquad.IsDuringCombat) {
                float distantAttackTickTimeMult = 1f;
                TimeToNextDistantAttack -= Time.deltaTime * distantAttackTickTimeMult;
                // A flying dragon with a path, a target and no people left runs its timer eleven
                // times as fast, dt plus 10 * dt.
                if (OwnerSquad.ThisDragon && CurrentTargetSquad && OwnerSquad.MovementPath.Count > 0 
                    && !OwnerSquad.IsBlockedByDistantAttack 
                    && !OwnerSquad.IsDuringCombat && (OwnerSquad.ThisDragon && OwnerSquad.ThisDragon.IsDuringFly)
                    && OwnerSquad.People.Count <= 0 && !IsExhausted
                ) {
                    TimeToNextDistantAttack -= Time.deltaTime * 10f;
                }
                if (TimeToNextDistantAttack <= 0f) {
                    DoTickTimer = true;
                    
                    // Once the series is spent, each run-out tick adds a cooldown tick. Passing
                    // the cooldown count resets both counters and the first-shot delay. With a
                    // series of 2 and a cooldown of 1, the cycle is two damaging ticks, one spent
                    // tick with no damage, then the reset.
                    if (TickCounterForDistantAttackSeries >= TickCountForDistantAttackSeries) {
                        TickCounterForDistantAttackCooldown += 1;
                        if (TickCounterForDistantAttackCooldown > TickCountForDistantAttackCooldown) {
                            TickCounterForDistantAttackSeries = 0;
                            TickCounterForDistantAttackCooldown = 0;
                            TimeToNextDistantAttack = 0f;

                            if (TickCountForDistantAttackCooldown > 0) {
                                TimeToFirstDistantAttack = DefaultTimeToFirstDistantAttack;
                                TimeToFirstDistantAttackEffects = DefaultTimeToFirstDistantAttackEffects;
                            }

                            DoTickTimer = false;
                        }
                    }
                }
            }

            // Provoking squads take priority. Once one is seen, the search starts over with
            // preFirstPath set and skips every squad that does not provoke. Because preFirstPath
            // stays set, the search runs at most twice.
            bool preFirstPath = false;
            int currentTargetId = -1;

            int distantAttacksLength = DistantAttacks.Length;
            if (canAutoAttack) {
                int potentialCurrentTargetId = -1;
                CYESquadController bestSquad = null;
                bool restartSeek;
                do {
                    restartSeek = false;

                    currentTargetId = -1;
                    potentialCurrentTargetId = -1;
                    float minPriotity = 99999f;
                    potentialCurrentTargetSquad = null;
                    bestSquad = null;

                    // The current target is kept as the starting best candidate if it still stands
                    // at one of the offsets. minPriotity then holds its distance, and a newcomer
                    // must beat that distance.
                    if (CurrentTargetSquad && CurrentTargetSquad != OwnerSquad) {
                        if (!preFirstPath || CurrentTargetSquad.ProvokeDistantAttacks) {
                            potentialCurrentTargetSquad = CurrentTargetSquad;
                            for (int dat_id = 0; dat_id < distantAttacksLength; dat_id++)
                            {
                                CYESquadDistantAttackEntry da = DistantAttacks[dat_id];
                                Vector3 targetPos = gameObject.transform.position + new Vector3(da.Offset.x, da.Offset.y * (FlipDistantAttacksForPlayer2 && OwnerSquad.Player == CYE_PLAYER.PLAYER2 ? -1f : 1f), 0f);
                                var targetSquadList = CYEWorldController.Get().GetSquadAt(targetPos, ThisIsBounceAttack ? false : true);
                                if (targetSquadList != null)
                                {
                                    for (int s_id = 0; s_id < targetSquadList.Count; s_id++)
                                    {
                                        var s = targetSquadList[s_id];
                                        if (s == potentialCurrentTargetSquad)
                                        {
                                            currentTargetId = potentialCurrentTargetId = dat_id;
                                            bestSquad = potentialCurrentTargetSquad = s;
                                            // Distances ignore z. A vector pointing 15° to 75° off
                                            // an axis, where |nx*ny| is at least 0.25, is divided
                                            // by √2. A diagonal neighbour at (1,1) therefore
                                            // measures 1.0, the same as a straight neighbour.
                                            Vector3 distVector = CurrentTargetSquadPositionForDistantAttack - s.AvargePeoplePosition;
                                            distVector.z = 0f;
                                            Vector3 tntV3 = distVector.normalized;
                                            if (Mathf.Abs(tntV3.x * tntV3.y) >= 0.25f) {
                                                distVector /= Mathf.Sqrt(2f);
                                            }
                                            float dist = distVector.magnitude;

                                            minPriotity = dist;
                                            CurrentTargetPos = potentialCurrentTargetSquad.transform.position;
                                            SomeoneUnderAttack = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The full search over every offset, counting all candidates that pass the
                    // filters into TotalTargetsCount.
                    TotalTargetsCount = 0;
                    for (int dat_id = 0; dat_id < distantAttacksLength && !restartSeek; dat_id++)
                    {
                        CYESquadDistantAttackEntry da = DistantAttacks[dat_id];
                        Vector3 targetPos = gameObject.transform.position + new Vector3(da.Offset.x, da.Offset.y * (FlipDistantAttacksForPlayer2 && OwnerSquad.Player == CYE_PLAYER.PLAYER2 ? -1f : 1f), 0f);
                        var targetTile = CYEWorldController.Get().GetTileControllerAt(targetPos);
                        // Every enterable cell in range is marked with SubsidenceByDistantAttack
                        // on each search pass, whether or not a squad stands on it.
                        if (targetTile && targetTile.Enterable) {
                            targetTile.SubsidenceByDistantAttack = true;
                        }
                        var targetSquadList = CYEWorldController.Get().GetSquadAt(targetPos, ThisIsBounceAttack ? false : true);
                        if (targetSquadList != null)
                        {
                            for (int s_id = 0; s_id < targetSquadList.Count; s_id++)
                            {
                                var s = targetSquadList[s_id];
                                if (preFirstPath && !s.ProvokeDistantAttacks) {
                                    continue;
                                }
                                bool needNextCheck = true;
                                // A flying dragon does not pick again squads already hit during
                                // this flight. PerformAttack adds them to KilledSquadsDuringFly.
                                if (OwnerSquad.ThisDragon && OwnerSquad.ThisDragon.IsDuringFly) {
                                    var eidsq = OwnerSquad.ThisDragon.KilledSquadsDuringFly.GetEnumerator();
                                    while (eidsq.MoveNext()) {
                                        var ds = eidsq.Current;
                                        if (ds == s) {
                                            needNextCheck = false;
                                            break;
                                        }
                                    }
                                }
                                if (!needNextCheck) {
                                    continue;
                                }
                                // Before a target is tracked, a non-dragon attacker only accepts
                                // squads whose people center lies within ±0.5 of the offset cell.
                                if (!HasTargetForDistantAttack) {
                                    if (!OwnerSquad.ThisDragon && (
                                        s.AvargePeoplePosition.x < targetPos.x - 0.5f
                                        || s.AvargePeoplePosition.x > targetPos.x + 0.5f
                                        || s.AvargePeoplePosition.y < targetPos.y - 0.5f
                                        || s.AvargePeoplePosition.y > targetPos.y + 0.5f
                                        )) {
                                        continue;
                                    }
                                }
                                if (s.Player != OwnerSquad.Player)
                                {
                                    // Dragons skip targets that can fight them in melee. The next
                                    // test accepts squads with active people, inactive people when
                                    // AttackTargetsInMove is set, or, with
                                    // BlockDistantAttackTarget, squads that are moving or have
                                    // inactive people.
                                    if (!OwnerSquad.ThisIsDragon || !s.CanMeleeWithHis) {
                                        if ((s.MovementPath.Count > 0 || s.IsDuringMovement || s.InactivePeople.Count > 0) && BlockDistantAttackTarget
                                            || (s.People.Count > 0 || (AttackTargetsInMove && s.InactivePeople.Count > 0))
                                            ) {
                                            // Neutral squads are only targeted when they are
                                            // dragons. For a dragon attacker, its bait squad types
                                            // are left alone, and with AttackInMove further
                                            // conditions apply on movement, people and shared
                                            // tiles.
                                            if (s.Player != CYE_PLAYER.NONE || s.ThisDragon)
                                            {
                                                // Not go to bait squad
                                                if (!OwnerSquad.ThisDragon || !OwnerSquad.ThisDragon.BaitSquadType.Contains(s.SquadType) && (
                                                    !AttackInMove
                                                    || (OwnerSquad.People.Count > 0 && !OwnerSquad.IsUnderBlocking() && OwnerSquad.MovementPath.Count > 0)
                                                    || OwnerSquad.InactivePeople.Count <= 0
                                                    || s.SquadTile == OwnerSquad.SquadTile
                                                    )) {
                                                    Vector3 distVector = CurrentTargetSquadPositionForDistantAttack - s.AvargePeoplePosition;
                                                    distVector.z = 0f;
                                                    Vector3 tntV3 = distVector.normalized;
                                                    if (Mathf.Abs(tntV3.x * tntV3.y) >= 0.25f) {
                                                        distVector /= Mathf.Sqrt(2f);
                                                    }
                                                    float dist = distVector.magnitude;

                                                    // How much closer than the current best this
                                                    // candidate is, rounded to 0.1: with a best of 1.0
                                                    // and a candidate at 0.73, the gain is 0.3. The
                                                    // first candidate always wins against the starting
                                                    // value of 99999.
                                                    float newPriority = Mathf.Round((minPriotity - dist) * 10f) / 10f;
                                                    // While tracking, a candidate that is at least 0.05
                                                    // closer wins if its rounded-up HP is no lower, and
                                                    // one at equal distance needs strictly more HP. With
                                                    // no target yet, a candidate wins on more HP, when
                                                    // the current pick can fight in melee, or, with
                                                    // AttackTargetsInMove, on more total HP counting
                                                    // inactive people.
                                                    if (
                                                        (HasTargetForDistantAttack
                                                        && (
                                                            (newPriority > 0f
                                                            && (
                                                                !potentialCurrentTargetSquad
                                                                || Mathf.CeilToInt(s.PeopleHPSumValue) >= Mathf.CeilToInt(potentialCurrentTargetSquad.PeopleHPSumValue)
                                                            )
                                                            ) 
                                                            || (
                                                                newPriority == 0f
                                                                && (
                                                                    !potentialCurrentTargetSquad
                                                                    || Mathf.CeilToInt(s.PeopleHPSumValue) > Mathf.CeilToInt(potentialCurrentTargetSquad.PeopleHPSumValue)
                                                                    )
                                                                )
                                                            )
                                                        )
                                                        || (
                                                            !HasTargetForDistantAttack
                                                            && (
                                                                !potentialCurrentTargetSquad
                                                                || Mathf.CeilToInt(s.PeopleHPSumValue) > Mathf.CeilToInt(potentialCurrentTargetSquad.PeopleHPSumValue)
                                                                || potentialCurrentTargetSquad.CanMeleeWithHis
                                                                || (AttackTargetsInMove && s.PeopleHPSumValue + s.InactivePeopleHPSumValue > potentialCurrentTargetSquad.PeopleHPSumValue + potentialCurrentTargetSquad.InactivePeopleHPSumValue)
                                                            )
                                                        )
                                                    ) {

                                                        // A winner may still be passed over: an exhausted
                                                        // dragon, a melee-capable squad while this squad
                                                        // stands on a tile whose resource quantity is above
                                                        // zero, a melee-capable non-dragon non-dummy while
                                                        // this squad is regenerating, exhausted or
                                                        // mid-series, or a helper dummy spawned less than
                                                        // 0.5 s ago.
                                                        bool realTarget = true;
                                                        if (s.ThisIsDragon && s.ThisDragon.IsExhausted)
                                                        {
                                                            realTarget = false;
                                                        } else if (s.CanMeleeWithHis && OwnerSquad.SquadTile.ResourceOnTile && OwnerSquad.SquadTile.ResourceOnTile.Quantity > 0f) {
                                                            realTarget = false;
                                                        } else {
                                                            if (!s.ThisIsDragon && s.CanMeleeWithHis && !s.ThisDummy && (IsDuringRegeneration || IsExhausted || TickCounterForDistantAttackSeries > 0)) {
                                                                realTarget = false;
                                                            }
                                                            else if (s.ThisDummy && s.ThisDummy.HelperItem && s.ThisDummy.HelperItem.UnscaledTimeSinceSpawn < 0.5f) {
                                                                realTarget = false;
                                                            }
                                                        }

                                                        if (realTarget)
                                                        {
                                                            // Targets with active people are also recorded as
                                                            // bestSquad. After the search, bestSquad replaces a
                                                            // winner that only has inactive people.
                                                            if (s.People.Count > 0f) {
                                                                potentialCurrentTargetId = dat_id;
                                                                bestSquad = s;
                                                            }
                                                            currentTargetId = dat_id;
                                                            potentialCurrentTargetSquad = s;
                                                            minPriotity = dist;
                                                            CurrentTargetPos = potentialCurrentTargetSquad.transform.position;

                                                            SomeoneUnderAttack = true;
                                                        }
                                                    }

                                                    // Candidates that pass the filters count toward the
                                                    // split of damage, even when the priority test does
                                                    // not pick them.
                                                    TotalTargetsCount += 1;
                                                }

                                                if (!preFirstPath && s.ProvokeDistantAttacks) {
                                                    preFirstPath = true;
                                                    restartSeek = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                } while (restartSeek);

                // Prefers the best target with active people when the search found one.
                if (potentialCurrentTargetId >= 0 && bestSquad)
                {
                    currentTargetId = potentialCurrentTargetId;
                    potentialCurrentTargetSquad = bestSquad;
                }
            }

            // When either squad has just reached its tile and neither attacks targets in motion,
            // both squads' first-shot and next-shot timers are set to their average, 0.5 and 0.1
            // becoming 0.3 each, so the two fire together.
            if (SomeoneUnderAttack && potentialCurrentTargetSquad && !AttackTargetsInMove) {
                var advil = potentialCurrentTargetSquad.GetActiveDistantAttacks();
                if (advil) {
                    if (OwnerSquad.IsJustReachTile || potentialCurrentTargetSquad.IsJustReachTile) {
                        if (!advil.AttackTargetsInMove) {
                            TimeToFirstDistantAttack = advil.TimeToFirstDistantAttack = (TimeToFirstDistantAttack + advil.TimeToFirstDistantAttack) * 0.5f;
                            TimeToNextDistantAttack = advil.TimeToNextDistantAttack = (TimeToNextDistantAttack + advil.TimeToNextDistantAttack) * 0.5f;
                        }
                    }
                }
            }

            if (SomeoneUnderAttack) {
                float deltaTimeDistantTime = 1f;
                TimeToFirstDistantAttack -= Time.deltaTime * deltaTimeDistantTime;
                TimeToFirstDistantAttackEffects -= Time.deltaTime * deltaTimeDistantTime;
            }
            
            // With no target, the first-shot delays restart. Unless the squad is partway through
            // cooldown, this step's timer decrement is undone as well.
            if (!potentialCurrentTargetSquad) {
                TimeToFirstDistantAttack = DefaultTimeToFirstDistantAttack;
                TimeToFirstDistantAttackEffects = DefaultTimeToFirstDistantAttackEffects;
                if (TickCounterForDistantAttackCooldown == 0 || TickCounterForDistantAttackCooldown > TickCountForDistantAttackCooldown) {
                    TimeToNextDistantAttack = timeToNextDistantAttackPrev;
                }
            }
            else if (DoTickTimer && potentialCurrentTargetSquad && TimeToFirstDistantAttack <= 0f) {
                // A run-out tick with a target and an elapsed first delay starts the next tick and
                // spends one from the series. The new counter value has to be at most the series
                // count for the tick to deal damage.
                TimeToNextDistantAttack += CYEMainConfig.Get().CombatSettings.CombatTickInterval * PeopleKillIntervalMult;
                TickCounterForDistantAttackSeries += 1;
                if (TickCounterForDistantAttackSeries < TickCountForDistantAttackSeries) {
                    TickCounterForDistantAttackCooldown = 0;
                }
                if (TickCounterForDistantAttackSeries <= TickCountForDistantAttackSeries) {
                    isServerTick = true;
                }
            }

            // A run-out tick that was not spent above, because there was no target or the delay
            // had not passed, still refills the timer by one interval.
            if (DoTickTimer) {
                if (TimeToNextDistantAttack <= 0f) {
                    TimeToNextDistantAttack += CYEMainConfig.Get().CombatSettings.CombatTickInterval * PeopleKillIntervalMult;
                }
                DoTickTimer = false;
            }

            if (SomeoneUnderAttack) {
                for (int i = 0; i < DistantAttackEffectTargets.Count; i++) {
                    GameObject da = DistantAttackEffectTargets[i];
                    if (da) {
                        // With one attack only, just the marker on the target's own cell is shown.
                        // Otherwise every marker is shown. Later in this method all markers are
                        // hidden when the squad resets or has no people.
                        bool needActive = !DistantAttackOnlyOne || (potentialCurrentTargetSquad && da.transform.position == potentialCurrentTargetSquad.transform.position);
                        if (da.GetActive() != needActive) {
                            da.SetActive(needActive);
                        }
                    }
                }
                if (potentialCurrentTargetSquad)
                {
                    CurrentTargetSquadPositionForDistantAttack = Vector3.Lerp(CurrentTargetSquadPositionForDistantAttack, potentialCurrentTargetSquad.AvargePeoplePosition, Time.deltaTime * 1.5f);
                }
                HasTargetForDistantAttack = true;
            }
            else {
                for (int i = 0; i < DistantAttackEffectTargets.Count; i++) {
                    GameObject da = DistantAttackEffectTargets[i];
                    if (da && !da.GetActive()) {
                        da.SetActive(true);
                    }
                }
            }

            if (canAutoAttack)
            {
                if (!DistantAttackOnlyOne || (SomeoneUnderAttack && currentTargetId >= 0)) {
                    if (DistantAttacks.Length > 0)
                    {
                        // One attack covers only the chosen offset. Otherwise every offset is
                        // covered, and the range is clamped to the array length. TotalTargetsCount
                        // is capped at the number of offsets covered, so the damage split never
                        // uses more targets than cells.
                        int positionStart = DistantAttackOnlyOne ? currentTargetId : 0;
                        int positionEnd = DistantAttackOnlyOne ? currentTargetId + 1 : distantAttacksLength;
                        if (positionStart < 0) {
                            positionStart = 0;
                        }
                        if (positionEnd > DistantAttacks.Length) {
                            positionEnd = DistantAttacks.Length;
                        }
                        var attackLength = positionEnd - positionStart;

                        TotalTargetsCount = Mathf.Min(TotalTargetsCount, attackLength);

                        for (int dat_id = positionStart; dat_id < positionEnd; dat_id++)
                        {
                            CYESquadDistantAttackEntry da = DistantAttacks[dat_id];
                            Vector3 targetPos = gameObject.transform.position + new Vector3(da.Offset.x, da.Offset.y * (FlipDistantAttacksForPlayer2 && OwnerSquad.Player == CYE_PLAYER.PLAYER2 ? -1f : 1f), 0f);
                            // This pass always calls GetSquadAt with true, unlike the search
                            // above, which passes false for bounce attacks.
                            var targetSquadList = CYEWorldController.Get().GetSquadAt(targetPos, true);
                            if (targetSquadList != null)
                            {
                                for (int s_id = 0; s_id < targetSquadList.Count; s_id++)
                                {
                                    var s = targetSquadList[s_id];
                                    if (!s || (preFirstPath && !s.ProvokeDistantAttacks)) {
                                        continue;
                                    }
                                    if (!HasTargetForDistantAttack) {
                                        if (!OwnerSquad.ThisDragon && (
                                            s.AvargePeoplePosition.x < targetPos.x - 0.5f
                                            || s.AvargePeoplePosition.x > targetPos.x + 0.5f
                                            || s.AvargePeoplePosition.y < targetPos.y - 0.5f
                                            || s.AvargePeoplePosition.y > targetPos.y + 0.5f
                                            )) {
                                            continue;
                                        }
                                    }
                                    if (s.Player != OwnerSquad.Player)
                                    {
                                        if (s.Player != CYE_PLAYER.NONE || s.ThisDragon)
                                        {
                                            // The bait filter here also lets through every squad
                                            // when the dragon's bait type is empty.
                                            if (!OwnerSquad.ThisDragon || OwnerSquad.ThisDragon.BaitSquadType == string.Empty || !OwnerSquad.ThisDragon.BaitSquadType.Contains(s.SquadType)) {
                                                NotifySquadBeforePerformAttack(s);

                                                // Targets are notified every step. The aim point and
                                                // effects update while the squad is not exhausted or
                                                // on a damaging tick, and damage is dealt only on a
                                                // damaging tick outside melee, against a target with
                                                // people or while AttackTargetsInMove is set.
                                                if (isServerTick || !IsExhausted) {
                                                    CurrentTargetPos = s.AvargePeoplePosition;

                                                    CurrentTargetSquad = potentialCurrentTargetSquad = s;
                                                    UpdateAttackingEffects(s);
                                                    SomeoneUnderAttack = true;
                                                    if (s.People.Count > 0 || AttackTargetsInMove)
                                                    {
                                                        if (isServerTick && !OwnerSquad.IsDuringCombat) {
                                                            PerformAttack(s);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // A dragon with no target this step still refreshes its effects, so effects left on a
        // squad it has stopped hitting get removed.
        if (!SomeoneUnderAttack && OwnerSquad.ThisDragon)
        {
            UpdateSFXs(CurrentTargetSquad);
        }

        // Если нет нападений в дист. атаку - закрываем даже возможный клиенский эффект
        if (needWaitReload || OwnerSquad.People.Count <= 0) {
            for (int i = 0; i < DistantAttackEffectTargets.Count; i++) {
                GameObject da = DistantAttackEffectTargets[i];
                if (da && da.GetActive()) {
                    da.SetActive(false);
                }
            }
        }

        // Attacking needs a target, a free squad, a zero cooldown counter and no melee. Sound
        // plays only while projectiles are in flight.
        if (needBlockMove && SomeoneUnderAttack && TickCounterForDistantAttackCooldown == 0 && !OwnerSquad.IsDuringCombat)
        {
            if (ActiveBullets.Count > 0) {
                TickDistantAttackSound();
            }
            if (!DuringDistantAttack)
            {
                if (CurrentTargetSquad) {
                    BeginDuringDistantAttack(CurrentTargetSquad);
                } else {
                    BeginDuringDistantAttack(potentialCurrentTargetSquad);
                }
            } else if (PrevTargetSquad != CurrentTargetSquad && CurrentTargetSquad && CYENetArmyController.Get() && !ThisIsBounceAttack 
                && ((!OwnerSquad.ThisIsDragon || OwnerSquad.Player == CYE_PLAYER.NONE) && PhotonNetwork.isMasterClient || OwnerSquad.ThisIsDragon && OwnerSquad.Player != CYE_PLAYER.NONE && CYENetArmyController.Get().Player != OwnerSquad.Player)) {
                // When the target changes during an attack, the network controller hears of the
                // new target. This uses the same authority test as
                // Begin/FinishDuringDistantAttack.
                CYENetArmyController.Get().DistantAttackStart(OwnerSquad, CurrentTargetSquad);
            }
        }
        else
        {
            // Leaving the attack resets the first-shot delays and brings the shot pace back to the
            // start interval, so the next attack opens with a quick first shot.
            FinishDistantAttackSound();
            if (DuringDistantAttack) {
                if (!needBlockMove || !SomeoneUnderAttack || TickCounterForDistantAttackCooldown != 0)
                {
                    FinishDuringDistantAttack();
                    TimeToFirstDistantAttack = DefaultTimeToFirstDistantAttack;
                    TimeToFirstDistantAttackEffects = DefaultTimeToFirstDistantAttackEffects;
                    SpawnBulletTime = 0f;
                    if (SpawnBulletIntervalMult > 0f)
                    {
                        SpawnBulletInterval = StartBulletInterval / SpawnBulletIntervalMult;
                    }
                    else
                    {
                        SpawnBulletInterval = StartBulletInterval;
                    }
                }
            }
            // Effects are destroyed unless this is a dragon flying with a target and not in melee.
            // A dragon's effects vanish at once, while others get 0.25 s to fade. Only non-dragons
            // clear the list here.
            if (!OwnerSquad.ThisDragon || !OwnerSquad.ThisDragon.DistantAttack || !OwnerSquad.ThisDragon.DistantAttack.CurrentTargetSquad
                || !OwnerSquad.ThisDragon.IsDuringFly || OwnerSquad.IsDuringCombat)
            {
                for (int i = 0; i < ActiveDistantAttackSFXs.Count; i++)
                {
                    GameObject da = ActiveDistantAttackSFXs[i];
                    if (da)
                    {
                        if (OwnerSquad.ThisDragon)
                        {
                            Destroy(da);
                        }
                        else
                        {
                            Destroy(da, 0.25f);
                        }
                    }
                }
            }
            if (!OwnerSquad.ThisDragon)
            {
                ActiveDistantAttackSFXs.Clear(); 
            }
        }

        // Only the change to not attacking is reported to the squad here. The people's distant
        // combat state is switched on when a projectile is fired.
        if (LastDuringDistantAttack != DuringDistantAttack) {
            if (!DuringDistantAttack) {
                OwnerSquad.SetDistantCombat(DuringDistantAttack);
            }
            LastDuringDistantAttack = DuringDistantAttack;
        }

        // Drops effects and projectiles that have been destroyed, so list counts only cover live
        // objects.
        while (ActiveDistantAttackSFXs.Remove(null)) { }

        for (int i = ActiveBullets.Count - 1; i >= 0; i--)
        {
            if (!ActiveBullets[i])
            {
                ActiveBullets.RemoveAt(i);
            }
        }

        IsDuringRegeneration = false;

        // A squad morphing its own tile may regenerate even while it is moving.
        bool needRegenMiddleStep = OwnerSquad.SquadTile.DuringMorph && OwnerSquad.SquadTile.LastMorphingSquad == OwnerSquad;

        // Regeneration runs when the squad is idle, or when it is aiming at a melee-capable squad
        // that is neither a dragon nor a dummy. It needs no melee, no movement (apart from the
        // morph case), living people, RegenerateTicksDuringIdle set, a zero cooldown and spent
        // series ticks.
        if ((!SomeoneUnderAttack 
            && !DuringDistantAttack
            ) || (CurrentTargetSquad 
                && CurrentTargetSquad.CanMeleeWithHis 
                && !CurrentTargetSquad.ThisIsDragon
                && !CurrentTargetSquad.ThisDummy
                ))
        {
            if (!OwnerSquad.IsDuringCombat)
            {
                if (!OwnerSquad.IsDuringMovement || needRegenMiddleStep)
                {
                    if (OwnerSquad.PeopleHPSumValue > 0f && RegenerateTicksDuringIdle)
                    {
                        if (TickCounterForDistantAttackCooldown <= 0 && TickCounterForDistantAttackSeries > 0)
                        {
                            IsDuringRegeneration = true;
                            TimeToNextDistantAttack += Time.deltaTime;
                            // The timer fills up and gives back one series tick per full interval.
                            // With a 1 s interval and 2 ticks spent, the squad is fresh again
                            // after 2 s.
                            if (TimeToNextDistantAttack >= CYEMainConfig.Get().CombatSettings.CombatTickInterval * PeopleKillIntervalMult)
                            {
                                TimeToNextDistantAttack -= CYEMainConfig.Get().CombatSettings.CombatTickInterval * PeopleKillIntervalMult;
                                TickCounterForDistantAttackSeries -= 1;
                                if (TickCounterForDistantAttackSeries <= 0)
                                {
                                    TickCounterForDistantAttackSeries = 0;
                                    TickCounterForDistantAttackCooldown -= 1;
                                    if (TickCounterForDistantAttackCooldown <= 0)
                                    {
                                        TickCounterForDistantAttackCooldown = 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // People face the target and keep it only while the squad stands still and is not in
        // melee.
        bool haveTarget = needBlockMove && SomeoneUnderAttack 
            && !OwnerSquad.IsDuringCombat 
            && !OwnerSquad.IsDuringMovement;
        Vector3 targetDirAttack = Vector3.zero;
        if (haveTarget) {
            targetDirAttack = CurrentTargetPos - OwnerSquad.AvargePeoplePosition;
        }
        // A squad that is cooling down, regenerating or exhausted keeps facing its last candidate
        // while it stands still.
        bool forceLookAtDir = (IsDuringRegeneration || IsExhausted || TickCounterForDistantAttackCooldown > 0)
                && !OwnerSquad.IsDuringCombat
                && !OwnerSquad.IsDuringMovement;
        bool forceLookAtDir2 = false;
        if (forceLookAtDir && potentialCurrentTargetSquad) {
            forceLookAtDir2 = true;
            // The facing is the rounded cell offset to the target: a target at +2.4, -0.6 gives a
            // facing of (2, -1).
            OwnerSquad.LookAtDir.x = Mathf.RoundToInt(potentialCurrentTargetSquad.transform.position.x - transform.position.x);
            OwnerSquad.LookAtDir.y = Mathf.RoundToInt(potentialCurrentTargetSquad.transform.position.y - transform.position.y);
        } else if (CurrentTargetSquad && CurrentTargetSquad != PrevTargetSquad) {
            forceLookAtDir2 = haveTarget;
            OwnerSquad.LookAtDir.x = Mathf.RoundToInt(CurrentTargetSquad.transform.position.x - transform.position.x);
            OwnerSquad.LookAtDir.y = Mathf.RoundToInt(CurrentTargetSquad.transform.position.y - transform.position.y);
        }
        else {
            if (!CurrentTargetSquad && (CurrentTargetPos.x != 0f || CurrentTargetPos.y != 0f))
            {
                forceLookAtDir2 = haveTarget;
                OwnerSquad.LookAtDir.x = Mathf.RoundToInt(CurrentTargetPos.x - transform.position.x);
                OwnerSquad.LookAtDir.y = Mathf.RoundToInt(CurrentTargetPos.y - transform.position.y);
            }
            else {
                if (!CurrentTargetSquad && !haveTarget && !forceLookAtDir) {
                    forceLookAtDir2 = false;
                }
            }
        }

        var eids = OwnerSquad.People.GetEnumerator();
        while (eids.MoveNext())
        {
            var person = eids.Current;
            if (!person) {
                continue;
            }
            // Every person gets the regeneration, target and facing flags. With no forced facing
            // but an attack still running, the squad's stored facing is reused; otherwise facing
            // is released.
            person.InRegeneration = forceLookAtDir;
            person.HasTarget = haveTarget;
            person.TickToResetTarget = 0;
            if (haveTarget) {
                person.SetDir(targetDirAttack);
            }
            if (forceLookAtDir2) {
                person.SetLookAtDir(false, OwnerSquad.LookAtDir.x, OwnerSquad.LookAtDir.y, forceLookAtDir2);
            }
            else if (DuringDistantAttack)
            {
                person.SetLookAtDir(false, OwnerSquad.LookAtDir.x, OwnerSquad.LookAtDir.y, true);
            }
            else {
                person.SetLookAtDir(false, 0, 0, false);
            }
        }

        AttackingForcedTargetSquadJustFinished = false;

        // Stored so the next step can tell when the target changes, which re-aims the people and
        // reports the new target to the network.
        PrevTargetSquad = CurrentTargetSquad;
    }

    private void NotifySquadBeforePerformAttack(CYESquadController squad)
    {
        var wasBlocked = false;
        // Blocking is attempted only before cooldown and only with BlockDistantAttackTarget. A
        // bounceable squad never blocks its own previous owner, which stops a bounced shot from
        // being blocked back.
        if (TickCounterForDistantAttackCooldown == 0 && BlockDistantAttackTarget) {
            if (!(OwnerSquad.CanBounceDistantAttacks && PreviousOwner == squad) && squad.NotifyUnderBlockingDistantAttack(this)) {
                wasBlocked = true;
            }
        }
        // Targets with no people get no notice unless AttackTargetsInMove is set. The
        // active-attack notice is also held back while this squad is exhausted.
        if (squad.People.Count > 0 || AttackTargetsInMove) {
            if (!IsExhausted) {
                squad.NotifyUnderActiveDistantAttack();
            }
            if (squad.NotifyUnderDistantAttack(this)) {
                wasBlocked = true;
            }
        }
    }

    private void PerformAttack(CYESquadController squad)
    {
        var tdmThis = this;
        var containerMaster = OwnerSquad;
        // A bounced shot borrows the previous owner's multipliers, upgrades, HP and target count,
        // so it hits as the original shooter would.
        if (OwnerSquad.CanBounceDistantAttacks && ThisIsBounceAttack && PreviousDistantAttacks && PreviousOwner) {
            tdmThis = PreviousDistantAttacks;
            containerMaster = PreviousOwner;
        }

        float attackMultiplier = 1f;
        containerMaster.UpdateAttackMultiplier();
        if (containerMaster.SquadTile.BuildingOnTile) {
            var boostTowerBuilding = containerMaster.SquadTile.BuildingOnTile.HelperBoostBuilding;
            if (boostTowerBuilding) {
                attackMultiplier = boostTowerBuilding.GetAttackMultBoost(containerMaster);
            }
        }
        var upgData = containerMaster.GetUpgradeData();
        float forceMultiplier = upgData.DistantAttackForceMultiplier;

        float killCount = 0f;
        float killForce = 0f;
        float sourceDivDamageCount = Mathf.Max(tdmThis.TotalTargetsCount, 1);
        // Strength is the product of every multiplier divided by the number of targets: 1 × 1.2
        // boost × 1 × 1 × 1 split over 2 targets gives 0.6.
        float myStrength = (DistantAttackMultiplier * attackMultiplier * containerMaster.AttackMultByBoozeItem * containerMaster.AttackBoostMultByNeighbors * forceMultiplier) / sourceDivDamageCount;
        if (float.IsInfinity(myStrength) || float.IsNaN(myStrength))
        {
            Debug.LogError("myStrength " + myStrength);
        }
        var deltaKill = myStrength;
        if (squad.MyDefenseAgainstDistantAttack > 0f) {
            deltaKill /= squad.MyDefenseAgainstDistantAttack;
        }
        // A negative defense cancels the damage entirely. A positive one divides the strength: a
        // defense of 2 halves it.
        if (squad.MyDefenseAgainstDistantAttack < 0f) {
            killCount = 0f;
        } else {
            // Damage scales with the attacker's HP, counting inactive people for squads that
            // attack on the move.
            if (AttackOnlyDuringMove || AttackInMove)
            {
                killCount = (containerMaster.PeopleHPSumValue + containerMaster.InactivePeopleHPSumValue) * deltaKill;
            }
            else
            {
                killCount = containerMaster.PeopleHPSumValue * deltaKill;
            }
            bool needFirstDmg = killCount > 0f;
            // Any positive damage is raised to at least MinimumKillCountPerSquad plus a quarter of
            // itself. With a raw 1.0 and a minimum of 2 this gives 2.25. It is then scaled by
            // PeopleKillIntervalMult and rounded to hundredths, and if rounding hits 0 the value
            // becomes 0.01.
            if (killCount > 0f)
            {
                killCount = Mathf.Max(killCount, CYEMainConfig.Get().GameplaySettings.MinimumKillCountPerSquad + killCount * 0.25f);
            }
            killCount = Mathf.Round(killCount * PeopleKillIntervalMult * 100f) / 100f;
            if (killCount <= 0f && needFirstDmg) {
                killCount = 0.01f;
            }
            // KillForce keeps the uncapped value, while KillCount below is capped at the target's
            // HP.
            killForce = killCount;

            if (!squad.ThisDummy)
            {
                var aSquadPHP = squad.PeopleHPSumValue;
                if (AttackTargetsInMove) {
                    aSquadPHP = squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue;
                }
                killCount = Mathf.Min(aSquadPHP, killCount);

                // A shot that wipes out the only target drops tracking, so the next step searches
                // again.
                if (DistantAttackOnlyOne && killCount >= aSquadPHP) {
                    HasTargetForDistantAttack = false;
                    CurrentTargetSquadPositionForDistantAttack = Vector3.Lerp(CurrentTargetSquadPositionForDistantAttack, transform.position, Time.deltaTime * 1.5f);
                }
            }
        }
        if (float.IsInfinity(killCount) || float.IsNaN(killCount))
        {
            Debug.LogError("killCount " + killCount);
        }
        if (float.IsInfinity(killForce) || float.IsNaN(killForce))
        {
            Debug.LogError("killForce " + killForce);
        }

        var damage = new CYEWorldController.DistantCombatDamage();
        damage.DamagerDistantAttacksSquad = this;
        damage.SquadToDamage = squad;
        damage.SquadToDamageNetID = squad.NetID;
        damage.KillCount = killCount;
        damage.KillForce = killForce;
        damage.KillerPlayer = OwnerSquad.Player;
        damage.KillerSquadType = OwnerSquad.SquadType;
        damage.AttackFromSide = damage.SquadToDamage.transform.position - damage.DamagerDistantAttacksSquad.transform.position;

        containerMaster.ResetAttackMultiplier();
        if (squad && killCount > 0f)
        {
            // About 1.5 arrows stick per HP fraction killed: 2.25 killed with a fracture of 1
            // gives ceil(3.375) = 4. Each flying arrow within 0.11 units of a person's blood point
            // is stopped, attached to that person and given 3 s to live.
            int needDirKillCount = Mathf.CeilToInt(1.5f * killCount / CYEMainConfig.Get().GameplaySettings.DefaultHPFracture);
            for (int i = ActiveBullets.Count - 1; i >= 0; i--)
            {
                GameObject bullet = ActiveBullets[i];
                if (!bullet)
                {
                    ActiveBullets.RemoveAt(i);
                    continue;
                }
                else
                {
                    CYEParabolicMove ownerBulletController = bullet.GetComponent<CYEParabolicMove>();
                    if (ownerBulletController && ownerBulletController.HaveArrowObject && !ownerBulletController.IsStopped)
                    {
                        LinkedListNode<CYESquadPersonController> personNode = squad.People.Last;
                        var eid = personNode;
                        while (eid != null)
                        {
                            personNode = eid;
                            eid = eid.Previous;
                            var person = personNode.Value;
                            if (person.HaveBloodSourceObject) {
                                var bso = person.BloodSourceObject.transform.position;
                                var boc = ownerBulletController.ArrowObject.transform.position;
                                boc.z = bso.z;
                                var bsoc = bso - boc;
                                if (bsoc.magnitude < 0.11f)
                                {
                                    ownerBulletController.PotentialParent = person.BloodSourceObject;
                                    ownerBulletController.PotentialParentSprite = person.AnimPersonRender;
                                    ownerBulletController.IsStopped = true;
                                    ownerBulletController.StopBeforeEndTimeOfLife = 1f;
                                    ownerBulletController.StartTimeOfLife = ownerBulletController.TimeOfLife = 3f;
                                    needDirKillCount -= 1;
                                    break;
                                }
                            }
                        }
                    }
                    if (needDirKillCount <= 0) {
                        break;
                    }
                }
            }
        }

        // A player's squad is recorded as its own player's final striker. A neutral squad fills
        // the PLAYER1 slot unless the target belongs to PLAYER1, and in that case it fills the
        // PLAYER2 slot.
        if (OwnerSquad.Player == CYE_PLAYER.PLAYER1 || (OwnerSquad.Player == CYE_PLAYER.NONE && squad.Player != CYE_PLAYER.PLAYER1))
        {
            CYEWorldController.Get().FinalStrikeSquadForPlayer1 = OwnerSquad;
        }
        else if (OwnerSquad.Player == CYE_PLAYER.PLAYER2 || (OwnerSquad.Player == CYE_PLAYER.NONE && squad.Player != CYE_PLAYER.PLAYER2))
        {
            CYEWorldController.Get().FinalStrikeSquadForPlayer2 = OwnerSquad;
        }

        // Damage from a dragon in a networked game is applied at once. All other damage is queued
        // with the world controller.
        if (!OwnerSquad.ThisIsDragon || !CYENetArmyController.Get()) {
            CYEWorldController.Get().RegisterDistantCombatDamage(damage);
        }
        else {
            CYEWorldController.Get().DamageSquad(damage, true);
        }
        if (OwnerSquad.ThisDragon && OwnerSquad.ThisDragon.IsDuringFly) {
            OwnerSquad.ThisDragon.KilledSquadsDuringFly.Add(squad);
        }
    }

    /// <summary>
    /// Removes effects that are missing, not on the current target in one-target mode, or on a
    /// squad with no active people when AttackTargetsInMove is clear, pausing each before
    /// destroying it. The rest are moved to the shooter and turned toward their squad. Returns true
    /// when an effect still sits on the given squad and that squad has active people or
    /// AttackTargetsInMove is set.
    /// </summary>
    private bool UpdateSFXs(CYESquadController squad) {
        if (!squad) {
            return false;
        }
        var ownerDragon = OwnerSquad.ThisDragon;
        bool someOneUnderAttack = false;
        for (int i = ActiveDistantAttackSFXs.Count - 1; i >= 0; i--) {
            if (ActiveDistantAttackSFXs[i] == null || (DistantAttackOnlyOne && ActiveDistantAttackSFXs[i].transform.parent != squad.transform) || (ActiveDistantAttackSFXs[i].transform.parent.GetComponent<CYESquadController>().ActiveCount <= 0f && !AttackTargetsInMove)) {
                if (ActiveDistantAttackSFXs[i]) {
                    ActiveDistantAttackSFXs[i].GetComponent<ParticleSystem>().Pause();
                    if (ownerDragon) {
                        Destroy(ActiveDistantAttackSFXs[i]);
                    }
                    else {
                        Destroy(ActiveDistantAttackSFXs[i], 0.25f);
                    }
                }
                ActiveDistantAttackSFXs.RemoveAt(i);
            }
            else {
                if (ActiveDistantAttackSFXs[i]) {
                    if (ActiveDistantAttackSFXs[i].transform.parent == squad.transform) {
                        if (squad.ActiveCount > 0f || AttackTargetsInMove) {
                            someOneUnderAttack = true;
                        }
                    }
                }

                if (ActiveDistantAttackSFXs[i]) {
                    var targetSquad = ActiveDistantAttackSFXs[i].transform.parent.GetComponent<CYESquadController>();
                    if (targetSquad) {
                        ActiveDistantAttackSFXs[i].transform.rotation = Quaternion.Euler(0f, -90f, 0f);
                        ActiveDistantAttackSFXs[i].transform.position = OwnerSquad.AvargeSpritePeoplePosition;
                        // The angle between +x and the flattened shooter-to-target vector, in
                        // degrees, negated when the shooter is lower. The particle start rotation
                        // is -(angle + 90) wrapped to ±180: a shooter directly left of its target
                        // gives 180, then 270, then -90.
                        float rot = Mathf.Rad2Deg * Vector3.AngleBetween(new Vector3(1f, 0f, 0f), Vector3.Scale(ActiveDistantAttackSFXs[i].transform.position - targetSquad.AvargePeoplePosition, new Vector3(1f, 1f, 0f)));
                        if (ActiveDistantAttackSFXs[i].transform.position.y < squad.AvargePeoplePosition.y) {
                            rot *= -1f;
                        }
                        ActiveDistantAttackSFXs[i].transform.Rotate(rot, 0f, 0f);
                        rot += 90f;
                        if (rot > 180f) {
                            rot -= 360f;
                        }
                        if (rot < -180f) {
                            rot += 360f;
                        }
                        ActiveDistantAttackSFXs[i].GetComponent<ParticleSystem>().startRotation = -rot * Mathf.Deg2Rad;
                    }
                }
            }
        }

        return someOneUnderAttack;
    }

    /// <summary>
    /// Runs only after the effects delay has passed. It refreshes effects, adds a new one while the
    /// series or timer allows it, and spawns projectiles at the current pace.
    /// </summary>
    private void UpdateAttackingEffects(CYESquadController squad) {
        if (TimeToFirstDistantAttackEffects > 0f)
        {
            return;
        }
        bool someOneUnderAttack = UpdateSFXs(squad);
        if (DistantAttackSFX && TickCounterForDistantAttackCooldown == 0)
        {
            if (TickCounterForDistantAttackSeries < TickCountForDistantAttackSeries || TimeToNextDistantAttack > 0f) {
                // A new effect is added when none is on the target yet, or when there are fewer
                // effects than targets.
                if (!someOneUnderAttack || ActiveDistantAttackSFXs.Count < TotalTargetsCount) {
                    var dsfx = Instantiate(DistantAttackSFX, OwnerSquad.AvargeSpritePeoplePosition, Quaternion.Euler(0f, -90f, 0f)) as GameObject;
                    dsfx.transform.parent = squad.transform;
                    float rot = Mathf.Rad2Deg * Vector3.AngleBetween(new Vector3(1f, 0f, 0f), Vector3.Scale(dsfx.transform.position - squad.AvargePeoplePosition, new Vector3(1f, 1f, 0f)));
                    if (dsfx.transform.position.y < squad.AvargePeoplePosition.y) {
                        rot *= -1f;
                    }
                    dsfx.transform.Rotate(rot, 0f, 0f);
                    rot += 90f;
                    if (rot > 180f) {
                        rot -= 360f;
                    }
                    if (rot < -180f) {
                        rot += 360f;
                    }
                    dsfx.GetComponent<ParticleSystem>().startRotation = -rot * Mathf.Deg2Rad;
                    ActiveDistantAttackSFXs.Add(dsfx);
                }
            }
        }

        if (BulletPrefab)
        {
            SpawnBulletTime += Time.deltaTime;
            // Each shooter may keep MaxActiveBulletsPerPerson projectiles in flight. A bounce
            // attack instead counts the previous owner's people, or adds up every squad attacking
            // this one.
            MaxActiveBullets = Mathf.CeilToInt(OwnerSquad.People.Count + (AttackInMove ? OwnerSquad.InactivePeople.Count : 0));
            MaxActiveBullets *= MaxActiveBulletsPerPerson;
            if (ThisIsBounceAttack) {
                MaxActiveBullets = 0;
                bool haveBouncer = false;
                if (PreviousDistantAttacks)
                {
                    var contMasterPs = PreviousOwner;
                    if (contMasterPs) {
                        haveBouncer = true;
                        MaxActiveBullets = Mathf.CeilToInt(contMasterPs.People.Count + (AttackInMove ? contMasterPs.InactivePeople.Count : 0));
                    }
                }
                if (!haveBouncer) {
                    var edwsq = OwnerSquad.AttackingDistantAttackSquads.GetEnumerator();
                    while (edwsq.MoveNext()) {
                        var dw = edwsq.Current;
                        if (dw) {
                            MaxActiveBullets += Mathf.CeilToInt(dw.OwnerSquad.People.Count + (AttackInMove ? dw.OwnerSquad.InactivePeople.Count : 0)) * dw.MaxActiveBulletsPerPerson;
                        }
                    }
                }
            }
            // While the interval still equals its start value, the first person is switched into
            // distant combat ahead of the first shot.
            if (SpawnBulletInterval == StartBulletInterval) {
                CYESquadPersonController person = null;
                if (OwnerSquad.People.Count > 0)
                {
                    person = OwnerSquad.People.First.Value;
                }
                else if (OwnerSquad.InactivePeople.Count > 0 && AttackInMove)
                {
                    person = OwnerSquad.InactivePeople.First.Value;
                }
                if (person && !person.InDistantCombat) {
                    person.SetDistantCombat(true);
                }
            }

            float bounceSubsidence = 0f;
            // A bounce adds 65% to its first interval, so 0.4 becomes 0.66 before the first
            // returned shot.
            if (ThisIsBounceAttack && SpawnBulletInterval == StartBulletInterval / SpawnBulletIntervalMult)
            {
                bounceSubsidence = SpawnBulletInterval * 0.65f;
            }

            // The squad's interval is shared among its shooters: 0.8 s with 5 shooters fires every
            // 0.16 s.
            if (MaxActiveBullets > 0 && SpawnBulletTime > (SpawnBulletInterval + bounceSubsidence) / MaxActiveBullets)
            {
                SpawnBulletTime = 0f;
                if (BulletPrefab && TickCounterForDistantAttackCooldown == 0)
                {
                    if (TickCounterForDistantAttackSeries < TickCountForDistantAttackSeries || TimeToNextDistantAttack > 0f) {
                        if (!someOneUnderAttack || ActiveBullets.Count < MaxActiveBullets) {
                            int allPeopleCount = OwnerSquad.People.Count + (AttackInMove ? OwnerSquad.InactivePeople.Count : 0);
                            if (allPeopleCount > 0) {
                                // Shooters take turns. The first shot uses the first person, then
                                // indexes run through People and after that InactivePeople. An
                                // index out of range jumps to a random shooter.
                                ShooterID += 1;
                                if (ShooterID < 0 || ShooterID >= allPeopleCount)
                                {
                                    ShooterID = UnityEngine.Random.Range(0, allPeopleCount);
                                }

                                CYESquadPersonController person = null;
                                if (SpawnBulletInterval == StartBulletInterval)
                                {
                                    if (OwnerSquad.People.Count > 0)
                                    {
                                        person = OwnerSquad.People.First.Value;
                                    }
                                    else if (OwnerSquad.InactivePeople.Count > 0 && AttackInMove)
                                    {
                                        person = OwnerSquad.InactivePeople.First.Value;
                                    }
                                }
                                else if (OwnerSquad.People.Count > 0 && ShooterID < OwnerSquad.People.Count)
                                {
                                    person = OwnerSquad.People.ElementAt(ShooterID);
                                }
                                else if (OwnerSquad.InactivePeople.Count > 0 && ShooterID - OwnerSquad.People.Count < OwnerSquad.InactivePeople.Count && AttackInMove)
                                {
                                    person = OwnerSquad.InactivePeople.ElementAt(ShooterID - OwnerSquad.People.Count);
                                }
                                if (person) {
                                    if (person.IsActive || AttackInMove)
                                    {
                                        if (!person.InDistantCombat) {
                                            person.SetDistantCombat(true);
                                        }
                                        // With a multiplier of 1, the first shot at 0.4 switches
                                        // the pace to the default 0.8, and later shots keep 0.8.
                                        if (SpawnBulletInterval < StartBulletInterval)
                                        {
                                            SpawnBulletInterval = StartBulletInterval;
                                        }
                                        else
                                        {
                                            SpawnBulletInterval = DefaultBulletInterval;
                                        }
                                        if (SpawnBulletIntervalMult > 0f)
                                        {
                                            SpawnBulletInterval = SpawnBulletInterval / SpawnBulletIntervalMult;
                                        }
                                        if (SpawnBulletInterval != 0f)
                                        {
                                            Vector3 spawnPos = person.transform.position;

                                            // A watchtower's ballista shoots from its sprite, 0.05
                                            // lower, and passes the sprite's sort offset to the
                                            // projectile. Otherwise shots start from the person's
                                            // animated or visual object, with z forced to 0.
                                            bool itBalliestaFire = this == OwnerSquad.WatchTowerDistantAttacks && MyTile.BuildingOnTile && MyTile.BuildingOnTile.HelperWatchtowerBuilding && MyTile.BuildingOnTile.HelperWatchtowerBuilding.MyBallistaSpriteRenderer;
                                            float defaultBeginSpriteSorterAddZ = 0f;
                                            if (itBalliestaFire) {
                                                var spriteSorter = MyTile.BuildingOnTile.HelperWatchtowerBuilding.MyBallistaSpriteRenderer.GetComponent<CYESpriteSorter>();
                                                if (spriteSorter) {
                                                    defaultBeginSpriteSorterAddZ = spriteSorter.AddZToSorting;
                                                }
                                                spawnPos = MyTile.BuildingOnTile.HelperWatchtowerBuilding.MyBallistaSpriteRenderer.transform.position + new Vector3(0f, -0.05f, 0f);
                                            } else if (person.AnimPersonObject) {
                                                spawnPos = person.AnimPersonObject.transform.position;
                                            } else if (person.VisualPersonObject) {
                                                spawnPos = person.VisualPersonObject.transform.position;
                                            }
                                            spawnPos.z = 0f;

                                            GameObject bullet = null;

                                            if (!bullet)
                                            {
                                                if (bullet == null) {
                                                    bullet = Instantiate(BulletPrefab, spawnPos, Quaternion.Euler(0f, 0f, 0f)) as GameObject;
                                                }
                                                if (bullet) {
                                                    NotifiyWasSomeBulletFireNow();
                                                    CYEParabolicMove bpc = bullet.GetComponent<CYEParabolicMove>();
                                                    if (bpc)
                                                    {
                                                        bpc.DefaultBeginSpriteSorterAddZ = defaultBeginSpriteSorterAddZ;

                                                        float increaseDestinationPlaceValue = 0.5f;
                                                        bool destAsTerrain = true;
                                                        destAsTerrain = false;
                                                        CYESquadPersonController personForPos = null;
                                                        if (squad.People.Count > 0) {
                                                            personForPos = squad.People.ElementAt(UnityEngine.Random.Range(0, squad.People.Count));
                                                        }
                                                        if (personForPos)
                                                        {
                                                            // Aim spread grows with target strength: 0.02 + 0.3
                                                            // × (1 - (1 - HP/cap)²). Half strength gives 0.245
                                                            // and full strength gives 0.32, with 0.2 more for a
                                                            // single person. Min and max landing points are
                                                            // drawn around a random person, raised 0.1.
                                                            increaseDestinationPlaceValue = 0.02f + 0.3f * (1f - Mathf.Pow(1f - Mathf.Clamp(squad.PeopleHPSumValue / CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad, 0f, 1f), 2f));
                                                            if (personForPos.IsSinglePerson)
                                                            {
                                                                increaseDestinationPlaceValue += 0.2f;
                                                            }

                                                            bpc.MinDestinationPlace = new Vector2(personForPos.transform.position.x + UnityEngine.Random.Range(-increaseDestinationPlaceValue, increaseDestinationPlaceValue), personForPos.transform.position.y + UnityEngine.Random.Range(-increaseDestinationPlaceValue, increaseDestinationPlaceValue) + 0.1f);
                                                            bpc.MaxDestinationPlace = new Vector2(personForPos.transform.position.x + UnityEngine.Random.Range(-increaseDestinationPlaceValue, increaseDestinationPlaceValue), personForPos.transform.position.y + UnityEngine.Random.Range(-increaseDestinationPlaceValue, increaseDestinationPlaceValue) + 0.1f);

                                                            // Against a squad that can bounce shots, half the
                                                            // projectiles stop early with no fade.
                                                            if (squad.CanBounceDistantAttacks && UnityEngine.Random.value < 0.5f)
                                                            {
                                                                bpc.MinTimeOfLife -= bpc.StopBeforeEndTimeOfLife;
                                                                bpc.MaxTimeOfLife -= bpc.StopBeforeEndTimeOfLife;

                                                                bpc.FadeOutBeforeEndTimeOfLife = 0f;
                                                                bpc.StopBeforeEndTimeOfLife = 0.1f;
                                                            }
                                                        }
                                                        else {
                                                            destAsTerrain = true;
                                                        }
                                                        // With no person to aim at, shots land around the
                                                        // squad's position within ±0.5.
                                                        if (destAsTerrain)
                                                        {
                                                            bpc.MinDestinationPlace = new Vector2(squad.transform.position.x + UnityEngine.Random.Range(-increaseDestinationPlaceValue, increaseDestinationPlaceValue), squad.transform.position.y + UnityEngine.Random.Range(-increaseDestinationPlaceValue, increaseDestinationPlaceValue));
                                                            bpc.MaxDestinationPlace = new Vector2(squad.transform.position.x + UnityEngine.Random.Range(-increaseDestinationPlaceValue, increaseDestinationPlaceValue), squad.transform.position.y + UnityEngine.Random.Range(-increaseDestinationPlaceValue, increaseDestinationPlaceValue));
                                                        }

                                                        bpc.Ini();
                                                    }
                                                }
                                            }

                                            ActiveBullets.Add(bullet);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Switching to a different target first clears the current one. The id is kept for looking the
    /// target up again over the network. The counters, timers, delays and exhaustion flags,
    /// including the dragon's, are reset so the forced attack starts a fresh series.
    /// </summary>
    public void StartForcedAttacking(CYESquadController newTarget) {
        if (!newTarget) {
            Debug.LogError("StartForcedAttacking: No newTarget!");
            return;
        }
        if (ForcedTargetSquad && ForcedTargetSquad != newTarget) {
            ForcedTargetSquad
                = CurrentTargetSquad
                = null;
        }
        ForcedTargetSquad = newTarget;
        ForcedTargetSquadID = ForcedTargetSquad.NetID;
        if (TickCounterForDistantAttackCooldown > 0 || TickCounterForDistantAttackCooldown <= TickCountForDistantAttackCooldown) {
            TickCounterForDistantAttackCooldown
                = TickCounterForDistantAttackSeries
                = 0;
            TimeToNextDistantAttack = 0f;
            TimeToFirstDistantAttack = DefaultTimeToFirstDistantAttack;
            TimeToFirstDistantAttackEffects = DefaultTimeToFirstDistantAttackEffects;
            IsDuringRegeneration = false;
            IsExhausted = false;
            if (OwnerSquad.ThisDragon)
            {
                OwnerSquad.ThisDragon.SetIsExhausted(false, false);
            }
        }
        AttackingForcedTargetSquadJustFinished = false;
    }

    /// <summary>
    /// The once-only reset flag is raised only when a forced or current target was actually set.
    /// </summary>
    public void StopForcedAttacking() {
        if (ForcedTargetSquad || CurrentTargetSquad) {
            ForcedTargetSquad = null;
            AttackingForcedTargetSquadJustFinished = true;
        }
        ForcedTargetSquadID = -1;
    }

    /// <summary>
    /// The network start message is sent only by the client in charge: the master for ordinary or
    /// neutral squads, or a client that does not own the dragon. The flag is set on every client.
    /// </summary>
    public void BeginDuringDistantAttack(CYESquadController targetSquad)
    {
        if (!DuringDistantAttack)
        {
            if (CYENetArmyController.Get() && !ThisIsBounceAttack && ((!OwnerSquad.ThisIsDragon || OwnerSquad.Player == CYE_PLAYER.NONE) && PhotonNetwork.isMasterClient || OwnerSquad.ThisIsDragon && OwnerSquad.Player != CYE_PLAYER.NONE && CYENetArmyController.Get().Player != OwnerSquad.Player))
            {
                if (!targetSquad) {
                    Debug.LogError("No targetSquad to attack from distant");
                } else {
                    CYENetArmyController.Get().DistantAttackStart(OwnerSquad, targetSquad);
                }
            }
            DuringDistantAttack = true;
        }
    }

    /// <summary>
    /// Sends the stop message under the same rule, and resets the shooter index so the next attack
    /// starts with shooter 0.
    /// </summary>
    public void FinishDuringDistantAttack()
    {
        if (DuringDistantAttack)
        {
            if (CYENetArmyController.Get() && !ThisIsBounceAttack && ((!OwnerSquad.ThisIsDragon || OwnerSquad.Player == CYE_PLAYER.NONE) && PhotonNetwork.isMasterClient || OwnerSquad.ThisIsDragon && OwnerSquad.Player != CYE_PLAYER.NONE && CYENetArmyController.Get().Player != OwnerSquad.Player))
            {
                CYENetArmyController.Get().DistantAttackStop(OwnerSquad);
            }
            DuringDistantAttack = false;
            ShooterID = -1;
        }
    }

    public bool IsDuringDistantAttack()
    {
        return DuringDistantAttack;
    }

    public AudioClip[] DistantAttackSounds = new AudioClip[0];
    public AudioClip[] ReflectedDistantAttackSounds = new AudioClip[0];

    public float DistantAttackSoundTimeInterval = 0.5f;
    public float DistantAttackSoundTimeVariance = 0.1f;

    float DistantAttackSoundTimer;
    AudioClip LastDistantAttackSound;
    GameObject DistantAttackSoundObject;
    /// <summary>
    /// Stretches combat ticks and scales kill counts. Awake divides the tick counts by it,
    /// LateUpdate and the timer multiply the interval by it, and PerformAttack multiplies damage by
    /// it.
    /// </summary>
    [HideInInspector]
    public float PeopleKillIntervalMult = 1f;
    /// <summary>
    /// Set in LateUpdate from a cooldown count above zero. Decides whether the flag shows progress.
    /// </summary>
    bool IsVisibleDistantAttackFlag = true;

    /// <summary>
    /// A random clip is spawned every interval ± variance, and as soon as the last sound object is
    /// gone. Its minimum hearing distance scales with squad strength: half the people cap gives 0.4
    /// + 0.35 = 0.75 of the default.
    /// </summary>
    void TickDistantAttackSound()
    {
        DistantAttackSoundTimer -= Time.deltaTime;
        if (!DistantAttackSoundObject)
        {
            DistantAttackSoundTimer = 0f;
        }
        if (DistantAttackSoundTimer <= 0f)
        {
            DistantAttackSoundTimer += DistantAttackSoundTimeInterval + Random.Range(-DistantAttackSoundTimeVariance, DistantAttackSoundTimeVariance);
            if (DistantAttackSounds.Length > 0)
            {
                LastDistantAttackSound = DistantAttackSounds[Random.Range(0, DistantAttackSounds.Length)];
                DistantAttackSoundObject = CYESoundManager.Get().SpawnSound(LastDistantAttackSound, transform.position, 1f, true, false, 0.2f, 0f, string.Empty, true, false);
            }
        }

        if (DistantAttackSoundObject && !CYEMainConfig.Get().AudioSettings.SameVolumeAndMinDistanceForAllSounds)
        {
            DistantAttackSoundObject.GetComponent<CYESoundObject>().TargetMinDistance = CYEMainConfig.Get().AudioSettings.DefaultMinDistance * (0.4f + 0.7f * (OwnerSquad.PeopleHPSumValue / CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad));
        }
    }

    /// <summary>
    /// Only fades the sound object if it is still playing the last clip, so a pooled object that
    /// moved on to another sound is left alone.
    /// </summary>
    void FinishDistantAttackSound()
    {
        if (DistantAttackSoundObject && DistantAttackSoundObject.GetComponent<AudioSource>().clip == LastDistantAttackSound)
        {
            DistantAttackSoundTimer = 0f;
            if (DistantAttackSoundObject.GetComponent<CYESoundObject>())
            {
                DistantAttackSoundObject.GetComponent<CYESoundObject>().doFadeOut = true;
                DistantAttackSoundObject.GetComponent<CYESoundObject>().FadeOutSpeed = 10f;
            }
        }
    }

    /// <summary>
    /// Frees the reload object and effects (the effects of a dragon boss at once, others after 0.25
    /// s) and unregisters from every tile this squad could hit from its current tile.
    /// </summary>
    void OnDestroy() {
        FinishDistantAttackSound();
        var dragonBoss = GetComponent<CYESquadDragonBoss>();
        if (VisualReloadObject) {
            Destroy(VisualReloadObject);
        }
        for (int i = ActiveDistantAttackSFXs.Count - 1; i >= 0; i--) {
            if (ActiveDistantAttackSFXs[i] != null) {
                if (dragonBoss) {
                    Destroy(ActiveDistantAttackSFXs[i]);
                } else {
                    Destroy(ActiveDistantAttackSFXs[i], 0.25f);
                }
            }
        }
        if (MyTile) {
            foreach (CYESquadDistantAttackEntry da in DistantAttacks) {
                CYETileController thisDistantTargetTile = CYEWorldController.Get().GetTileControllerAt(MyTile.transform.position + new Vector3(da.Offset.x, da.Offset.y * (FlipDistantAttacksForPlayer2 && OwnerSquad.Player == CYE_PLAYER.PLAYER2 ? -1f : 1f), 0f));
                if (thisDistantTargetTile) {
                    thisDistantTargetTile.OnSquadWithDistantAttackExit(OwnerSquad);
                }
            }
        }
    }

    CYETileController MyTile;

    /// <summary>
    /// Registers the squad with each cell it can hit from the new tile, using the same player 2
    /// mirroring as targeting.
    /// </summary>
    public void EnterTile(CYETileController tile) {
        MyTile = tile;
        foreach (CYESquadDistantAttackEntry da in DistantAttacks) {
            CYETileController thisDistantTargetTile = CYEWorldController.Get().GetTileControllerAt(tile.transform.position + new Vector3(da.Offset.x, da.Offset.y * (FlipDistantAttacksForPlayer2 && OwnerSquad.Player == CYE_PLAYER.PLAYER2 ? -1f : 1f), 0f));
            if (thisDistantTargetTile) {
                thisDistantTargetTile.OnSquadWithDistantAttackEnter(OwnerSquad);
            }
        }
    }

    public void ExitTile(CYETileController tile) {
        // Clears the current tile only when it is the one being left, so an exit reported for
        // another tile keeps the current one.
        if (MyTile == tile) {
            MyTile = null;
        }
        foreach (CYESquadDistantAttackEntry da in DistantAttacks) {
            CYETileController thisDistantTargetTile = CYEWorldController.Get().GetTileControllerAt(tile.transform.position + new Vector3(da.Offset.x, da.Offset.y * (FlipDistantAttacksForPlayer2 && OwnerSquad.Player == CYE_PLAYER.PLAYER2 ? -1f : 1f), 0f));
            if (thisDistantTargetTile) {
                thisDistantTargetTile.OnSquadWithDistantAttackExit(OwnerSquad);
            }
        }
    }

    public void SetThisIsBounceAttack(bool value) {
        // The reflected sound set replaces the normal one on the change to bounce.
        if (!ThisIsBounceAttack && value) {
            DistantAttackSounds = ReflectedDistantAttackSounds;
        }
        ThisIsBounceAttack = value;
    }

    void NotifiyWasSomeBulletFireNow() {
        WasSomeBulletFireNow = true;
        WasSomeBulletFireNowTick = 2;
    }

    public CYESquadController GetPreviousOwner() {
        return PreviousOwner;
    }

    public CYESquadDistantAttacks GetPreviousDistantAttacks() {
        return PreviousDistantAttacks;
    }

    /// <summary>
    /// Marks the given component as the source of a bounce, so PerformAttack and bullet counts use
    /// its squad.
    /// </summary>
    public void SetPreviousDistantAttacks(CYESquadDistantAttacks newPreviousOwner) {
        PreviousOwner = newPreviousOwner.OwnerSquad;
        PreviousDistantAttacks = newPreviousOwner;
    }
}
