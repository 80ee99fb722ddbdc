/*
 * Models one resource deposit sitting on a map tile: each frame it regenerates the stored
 * Quantity, moves units of it into a player's resource pool while that player's squad works the
 * tile, and switches the visible depletion stage of its child objects. Update first works out
 * whether the tile counts as being in combat. It then runs the regeneration and extraction timers,
 * calling ForceExtraction, which calls ExtractResource to move amounts into the pool. Next,
 * UpdateVis redraws the deposit, and an optional squad on the same GameObject (MySquad) is resized
 * or pulled back to match. When CYENetArmyController's player owns the tile, both timers are held
 * full and no amount is changed locally; UpdateResourceQuantity lets outside code set Quantity
 * instead. The phase-object lists are built lazily on the first Update that passes the controller
 * guard, after Start has registered the deposit with its tile.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// MyTile, used throughout, is not declared in this class, so it is inherited from
/// CYEStaticObjectController.
/// </summary>
public class CYEResourceController : CYEStaticObjectController
{
    #region Cache
    /// <summary>
    /// Set to the ranged squad that last counted as firing on this tile. Nothing in this class
    /// clears it, so once it is set the combat cool-down in Update recovers more slowly for the
    /// rest of this object's life.
    /// </summary>
    private CYESquadController LastSquadWithDistantAttack = null;
    #endregion

    [System.Serializable]
    public class ExtractingPhases
    {
        public List<GameObject> ObjectsToShow = new List<GameObject>();
    }

    [System.Serializable]
    public class SingleObject
    {
        public List<GameObject> ObjectsWithPlayerSwitch = new List<GameObject>();
        public List<GameObject> Objects = new List<GameObject>();
    }

    /// <summary>
    /// Regeneration adds up to RegeneratedQuantityPerInterval every RegeneratingInterval seconds,
    /// never past MaxQuantityAfterRegeneration. For example, with Quantity 49.5, a cap of 50 and a
    /// step of 1, only 0.5 is added; the result is then also clamped to the global per-tile
    /// maximum.
    /// </summary>
    public float RegeneratingInterval = 20.0f;
    public float RegeneratedQuantityPerInterval = 1.0f;
    public float MaxQuantityAfterRegeneration = 50.0f; // выше этого количество не воостановится никогда после регенерации
    [HideInInspector]
    public List<CYESpriteSorter> AllSpriteSorters = new List<CYESpriteSorter>();
    /// <summary>
    /// Squad component on this same GameObject, looked up in Awake. When present, the deposit's
    /// amount is also shown as that squad's head count, and the squad retreats and dies off in
    /// combat.
    /// </summary>
    private CYESquadController MySquad = null;
    public GameObject MyVisualObject = null;

    /// <summary>
    /// Seconds of calm since combat was last seen near this deposit. Any value under 1.2 is still
    /// treated as combat, so a fight keeps counting for a short while after it ends.
    /// </summary>
    private float TimeSinceLastGoHide = 1.0f;
    /// <summary>
    /// Countdown to the next random shuffle of people inside ExtractingArea, re-armed to 0.7–1.5 s
    /// each time it fires.
    /// </summary>
    private float TimeSinceLastPersonReposition = 1.0f;

    public GameObject EarnResourceAnimationObjectPrefab = null;

    /// <summary>
    /// Passed unchanged to each spawned earn animation as its PathToTargetObject.
    /// </summary>
    public string PathToTargetObjectForEarnAnimation = string.Empty;

    /// <summary>
    /// Must be non-empty. It is matched against CYEResourcesInfoData.Type in the player pools, and
    /// its first character is used in the text label.
    /// </summary>
    public string Type;
    /// <summary>
    /// Starts at MAX so that the first Update sees an owner change, which fills the regeneration
    /// counter and resets extraction. UpdateVis writes the real owner back only at the end of that
    /// frame, so every check in Update sees the same change flag.
    /// </summary>
    private CYE_PLAYER CurrentTilePlayer = CYE_PLAYER.MAX;

    /// <summary>
    /// Divides the deposit into visual steps. With the value 10, UpdateVis maps Quantity onto stage
    /// indexes 0 (full) through 10 (empty).
    /// </summary>
    private float FullQuantity = 10.0f;
    public float Quantity = 10.0f;
    /// <summary>
    /// Quantity as it stood at the end of the previous Update; comparing rounded-up values tells
    /// when the squad head count must be recomputed.
    /// </summary>
    private float PrevQuantity = 10.0f;

    /// <summary>
    /// When true, regeneration pauses while HasCombat is set, except on the frame the tile changes
    /// owner.
    /// </summary>
    public bool RegenerateOnlyIfNoCombat = false;

    public float MorphingSpeedPerPerson = 0.3f;

    private List<ExtractingPhases> ObjectsToShowPhases = new List<ExtractingPhases>();

    /// <summary>
    /// Stage index shown last; -1 makes the first UpdateVis call always pick a stage.
    /// </summary>
    private int LastPhase = -1;
    /// <summary>
    /// Phase count of the first group, used as the stride for every group when stages are built.
    /// </summary>
    private int MaxPhasesPerObject = -1;

    private List<GameObject> AllExtractingPhaseObjects = new List<GameObject>();
    private List<CYEObjectsSetActiveNotificator> ObjectsSetActiveNotificatorList = new List<CYEObjectsSetActiveNotificator>();
    private List<SingleObject> ExtractingPhaseObjectsInSingleObject = new List<SingleObject>();

    /// <summary>
    /// Seconds accumulated toward the next one-unit extraction; reset whenever extraction is not
    /// allowed or the owner changes.
    /// </summary>
    private float ExtractingTimer = 0.0f;
    private float RegeneratingTimeCounter = 0.0f;

    /// <summary>
    /// Bounds handed to UpdateMyPosition when people are shuffled around the deposit during calm
    /// periods.
    /// </summary>
    public Rect ExtractingArea;

    public Sprite SpriteUI = null;

    /// <summary>
    /// The looping extraction sound is picked from this set, or from ExtractingSoundsForGeneria for
    /// a PLAYER2 squad when that set is not empty. The JustSomeExtracted sets give one-shot sounds
    /// when the rounded amount drops.
    /// </summary>
    public AudioClip[] ExtractingSounds = { }; // если есть хотя бы 1 звук - звук будет издаваться, когда происходит добыча чего либо
    public AudioClip[] JustSomeExtractedSoundsForGeneria = { };
    public AudioClip[] ExtractingSoundsForGeneria = { };
    public AudioClip[] JustSomeExtractedSounds = { };
    /// <summary>
    /// Handle to the looping sound now playing. It is created once extraction starts and faded or
    /// destroyed in the first frame that DoExtract is false.
    /// </summary>
    private GameObject ExtractingSound = null;

    /// <summary>
    /// Fraction of the per-tile maximum still stored, recomputed every Update and used for the
    /// sprite alpha in UpdateVis.
    /// </summary>
    private float ExtractionDelta = 1.0f;
    /// <summary>
    /// Cached lazily by UpdateTextElements; stays null for deposits that own a squad.
    /// </summary>
    private TextMesh[] TextElements = null; // некоторые обьекты имеют название ресурса типо "Meat:20", так что в Квантити - 20

    /// <summary>
    /// True until the first successful ExtractResource after a reset. Update sets it back to true
    /// when the tile has no owner or changes owner. While true, extraction triggers a position
    /// reset and ForceExtraction always plays the earn animation.
    /// </summary>
    private bool JustBegan = true;

    private bool HasSquad = false;
    /// <summary>
    /// Cleared at the end of the first full Update, after UpdateVis has used it to build the phase
    /// stages.
    /// </summary>
    private bool IsFirstUpdate = true;

    private float WatcherInterval = 0;

    #region MonoBehavior functions

    void Awake()
    {
        // Fetched in Awake so that Start and every Update can branch on whether the deposit owns a
        // squad.
        MySquad = this.gameObject.GetComponent<CYESquadController>();
    }

    void Start()
    {
        // Base setup runs first; the rest of Start relies on MyTile.
        base.Start();

        // Snaps the deposit onto the tile grid before it registers with its tile.
        transform.position = CYEWorldController.Get().SnapToEveryTile(this.gameObject.transform.position);

        // An amount set in the Inspector is clamped to the global per-tile maximum before it is
        // first displayed.
        Quantity = Mathf.Clamp(Quantity, 0, CYEMainResourcesController.Get().MaxResourcesQuantityPerTile);

        UpdateTextElements();

        // Pairs with OnResourceExit in OnDestroy.
        MyTile.OnResourceEnter(this);

        // FILL ObjectsSetActiveNotificatorList - вообще, можно было и каждый раз, но это дороже и большой толки нет
        ObjectsSetActiveNotificatorList.Clear();
        // The true argument includes inactive children, so notificators on phase objects that are
        // hidden at startup are found too.
        CYEObjectsSetActiveNotificator[] ObjectsSetActiveNotificatorArr = GetComponentsInChildren<CYEObjectsSetActiveNotificator>(true);
        ObjectsSetActiveNotificatorList.AddRange(ObjectsSetActiveNotificatorArr);
    }

    void Update()
    {
        // Without the main resources controller nothing runs. IsFirstUpdate also stays true, so
        // phase collection waits until the controller is active.
        if (!CYEMainResourcesController.Get() ||
            !CYEMainResourcesController.Get().isActiveAndEnabled)
            return;

        #region IS_FIRST_UPDATE
        if (IsFirstUpdate)
        {
            // If there is no "Phases" child, the whole hierarchy is searched instead;
            // GetComponentsInChildren also returns the starting transform itself.
            Transform ObjectsTransform = transform.FindChild("Phases");
            Transform[] TransformPhasesArr = (ObjectsTransform ? ObjectsTransform : transform).GetComponentsInChildren<Transform>(true);

            AllExtractingPhaseObjects.Clear();

            ExtractingPhaseObjectsInSingleObject.Clear();

            if (TransformPhasesArr.Length > 0)
            {
                Transform _SingleObjectTransform = null;
                SingleObject CurrentSingleObject = null;
                // Transforms arrive in hierarchy order, and each time the parent of a "phase"
                // transform differs from the previous one, a new SingleObject group starts. Phases
                // of one parent that are interleaved with another parent's therefore end up in
                // separate groups.
                foreach (Transform goT in TransformPhasesArr)
                {
                    if (goT.name == "Phases")
                    {
                        CYESpriteSorter sortComp = goT.GetComponent<CYESpriteSorter>();
                        if (sortComp && sortComp.PointsOfResortingEdges.Count > 0)
                        {
                            AllSpriteSorters.Add(sortComp);
                        }
                    }

                    // Contains is case-sensitive, so the "Phases" container itself does not match
                    // "phase" and is never treated as a phase object.
                    if (goT.name.Contains("phase"))
                    {
                        AllExtractingPhaseObjects.Add(goT.gameObject);

                        if ((_SingleObjectTransform==null) ||
                            (_SingleObjectTransform!=null) && (_SingleObjectTransform!=goT.parent))
                        {
                            _SingleObjectTransform = goT.parent;
                            CurrentSingleObject = new SingleObject();
                            ExtractingPhaseObjectsInSingleObject.Add(CurrentSingleObject);
                        }

                        if (CurrentSingleObject!=null)
                        {
                            CurrentSingleObject.Objects.Add(goT.gameObject);
                        }
                    }
                }
            }
        }
        #endregion

        CYETileController MyTileController = MyTile;

        List<CYESquadController> MyTileControllerSquadsList = MyTileController.SquadsList;

        bool HasCombat = false;
        bool DoGoOnSide = false;
        bool IsRealCombat = false;
        // IsRealCombat becomes true when the tile is in combat and any squad on it reports
        // IsThisRealCombat; it blocks extraction entirely.
        if (MyTileController.DuringCombat)
        {
            for (int j = 0; j < MyTileControllerSquadsList.Count; j++)
            {
                IsRealCombat = IsRealCombat || MyTileControllerSquadsList[j].IsThisRealCombat;
            }
        }

        // HasCombat is only worked out for deposits that own a squad. For others it stays false,
        // and extraction is then limited only by IsRealCombat.
        if (MySquad)
        {
            for (int i = 0; i < MyTileControllerSquadsList.Count; i++)
            {
                if (MyTileControllerSquadsList[i] != MySquad &&
                    MyTileControllerSquadsList[i].People.Count > 0)
                {
                    CYESquadDistantAttacks _SquadDistantAttacks = MyTileControllerSquadsList[i].GetActiveDistantAttacks();

                    // Another squad with living people counts as combat if it belongs to a player
                    // other than the tile owner, or if it has an active ranged attack aimed at a
                    // squad that still has people.
                    if ((MyTileControllerSquadsList[i].Player != MyTileController.Player) ||
                        (_SquadDistantAttacks &&
                        _SquadDistantAttacks.CurrentTargetSquad &&
                        _SquadDistantAttacks.CurrentTargetSquad.People.Count > 0))
                    {
                        HasCombat = true;
                    }
                }
            }

            // Records whether a ranged squad had already been seen before this frame, because that
            // choice sets how fast the calm timer grows below.
            bool IsPrevSLastSquadWithDistantAttack = false;

            if (LastSquadWithDistantAttack)
            {
                IsPrevSLastSquadWithDistantAttack = true;
            }

            if (MyTileController && MyTileController.SquadsWithDistantAttackList.Count > 0)
            {
                foreach (CYESquadController squadController in MyTileController.SquadsWithDistantAttackList)
                {
                    if (squadController &&
                        squadController.People.Count > 0)
                    {
                        CYESquadDistantAttacks _SquadDistantAttacks = squadController.GetActiveDistantAttacks();

                        // Only ranged squads whose current target stands on this very tile are
                        // considered.
                        if (_SquadDistantAttacks &&
                            _SquadDistantAttacks.CurrentTargetSquad &&
                            (_SquadDistantAttacks.CurrentTargetSquad.SquadTile == MyTile))
                        {
                            // Squads of three or more need more than one bullet in flight; smaller
                            // squads need just one. For example, a squad of four with a single
                            // bullet does not yet count as combat.
                            if ((_SquadDistantAttacks.ActiveBullets.Count > 1) && (squadController.People.Count >= 3) ||
                                (squadController.People.Count < 3) && (_SquadDistantAttacks.ActiveBullets.Count > 0))
                            {
                                LastSquadWithDistantAttack = squadController;

                                HasCombat = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (HasCombat)
            {
                TimeSinceLastGoHide = 0.0f;
            }
            else
            {
                DoGoOnSide = true;
                // Without a recorded ranged squad the timer passes 1.2 in about 1.2 s. After one
                // has been seen, each frame adds only a random 0.2–0.5 share of deltaTime, so calm
                // must last roughly 2.4–6 s. DoGoOnSide marks that this frame had no fresh combat.
                TimeSinceLastGoHide += (IsPrevSLastSquadWithDistantAttack ? UnityEngine.Random.Range(0.2f, 0.5f) : 1f) * Time.deltaTime;
            }

            if (TimeSinceLastGoHide < 1.2f)
            {
                // The cool-down keeps HasCombat set until enough calm time has passed.
                HasCombat = true;
            }

            if (!HasCombat)
            {
                // An unfinished building on the tile is treated like combat, which makes the squad
                // retreat and stops extraction.
                if (MyTileController &&
                    MyTileController.BuildingOnTile &&
                    MyTileController.BuildingOnTile.Incomplete)
                {
                    HasCombat = true;
                }
            }
        }

        // The owner differs from the value UpdateVis recorded, so this is true on the first frame
        // and on every frame the tile changes hands.
        bool NewCurrentTilePlayerType = (MyTile.Player != CurrentTilePlayer);

        // Regeneration is skipped only when RegenerateOnlyIfNoCombat is set and combat is active.
        // An owner change always gets through and fills the counter, so one regeneration step
        // happens at once.
        if (!(RegenerateOnlyIfNoCombat && HasCombat) || NewCurrentTilePlayerType)
        {
            if (NewCurrentTilePlayerType)
                RegeneratingTimeCounter = RegeneratingInterval;
            else
                RegeneratingTimeCounter += Time.deltaTime;

            if (RegeneratingTimeCounter >= RegeneratingInterval)
            {
                // While the net controller's own player owns the tile, this instance never
                // regenerates. The counter is held at a full interval, so regeneration resumes at
                // once when that stops being true.
                if(CYENetArmyController.Get() && CYENetArmyController.Get().Player == MyTile.Player)
                {
                    RegeneratingTimeCounter = RegeneratingInterval;
                }
                else
                {
                    // Subtracting the interval rather than zeroing keeps any overshoot for the
                    // next interval.
                    RegeneratingTimeCounter -= RegeneratingInterval;
                
                    if (Quantity < MaxQuantityAfterRegeneration)
                    {
                        Quantity += Mathf.Min(MaxQuantityAfterRegeneration-Quantity, RegeneratedQuantityPerInterval);
                        Quantity = Mathf.Clamp(Quantity, 0, CYEMainResourcesController.Get().MaxResourcesQuantityPerTile);
                        
                        if(CYENetArmyController.Get())
                        {
                            // Each local regeneration step is reported to the net controller with
                            // the new amount.
                            CYENetArmyController.Get().UpdateResourceQuantity(this, Quantity);
                        }
                    }
                }
            }
        }

        // Clamped every frame, which also catches direct writes to the public Quantity field.
        Quantity = Mathf.Clamp(Quantity, 0, CYEMainResourcesController.Get().MaxResourcesQuantityPerTile);

        // удаление, высчитывание, регенерация и т.д.
        if (MyTileController.Player == CYE_PLAYER.NONE ||
            (MyTile.Player != CurrentTilePlayer))
        {
            ExtractingTimer = 0;
            JustBegan = true;
        }

        CYESquadController _otherSquad = null;
        bool DoResetPersonPositionsToNestsCoords = false;
        bool DoMovedOnSideForOtherSquad = false;
        bool DoExtract = false;
        if (Quantity > 0)
        {
            bool ExtractionAllowed = false;
            bool EnemyIsDuringMorph = false;
            if (MyTileController)
            {
                if (MyTileController.DuringMorph)
                {
                    EnemyIsDuringMorph = MyTileController.DuringMorph;
                }
            }
            if (!EnemyIsDuringMorph)
            {
                // In person-only mode, extraction needs at least one squad on the tile.
                if (!CYEMainResourcesController.Get().ExtractingOnlyByPerson || MyTileControllerSquadsList.Count >= 1)
                {
                    if (!IsRealCombat && MyTileController.Player != CYE_PLAYER.NONE)
                    {
                        ExtractionAllowed = true;

                        // The base interval comes from the main controller. Person-only mode uses
                        // the per-person interval instead, which ExtrTimeMult then scales.
                        float ExtractingTimeInterval = CYEMainResourcesController.Get().ExtractingCostTimeInterval;
                        if (CYEMainResourcesController.Get().ExtractingOnlyByPerson)
                        {
                            ExtractingTimeInterval = CYEMainResourcesController.Get().ExtractingSinglePersonCostTimeInterval;
                        }

                        float ExtrTimeMult = 1;

                        // _otherSquad ends up as a squad with people that is not this object's own
                        // squad. In person-only mode the loop stops at the first such squad;
                        // otherwise it keeps the last one.
                        for (int sqCount = 0; sqCount < MyTileControllerSquadsList.Count; sqCount++)
                        {
                            CYESquadController _squadController = MyTileControllerSquadsList[sqCount];
                            if(_squadController)
                            {
                                if (_squadController.People.Count > 0 || _squadController.InactivePeople.Count > 0)
                                {
                                    if (gameObject != _squadController.gameObject) // - need for types with the same own squad and regenerating resources (may be unused in current version of game)
                                    {
                                        _otherSquad = _squadController;

                                        if (CYEMainResourcesController.Get().ExtractingOnlyByPerson)
                                        {
                                            // The multiplier is ResourceExtractingTime divided by
                                            // the squad's total HP, and the timer advances by
                                            // deltaTime divided by it. For example, with
                                            // ResourceExtractingTime 2 and total HP 4 the
                                            // multiplier is 0.5, so the timer runs twice as fast;
                                            // more HP means faster extraction.
                                            ExtrTimeMult = 1 / (_otherSquad.PeopleHPSumValue + _otherSquad.InactivePeopleHPSumValue) * _otherSquad.ResourceExtractingTime;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        bool CanMove = false;
                        // Only a squad of the tile owner that is outside real combat, not blocked,
                        // and standing still (or waiting for another squad) may extract and be
                        // moved aside.
                        if (_otherSquad && _otherSquad.Player == MyTile.Player)
                        {
                            if (!_otherSquad.IsDuringCombat || !_otherSquad.IsThisRealCombat)
                            {
                                if (!_otherSquad.IsUnderBlocking())
                                {
                                    CanMove = _otherSquad.MovementPath.Count <= 0 || _otherSquad.IsWaitingForSquad();
                                }
                            }
                        }
                        DoMovedOnSideForOtherSquad = CanMove;

                        // HasCombat together with DoGoOnSide means only the cool-down or an
                        // unfinished building is holding combat. If the owner squad is idle, the
                        // timer jumps past 1.2, so the cool-down ends from the next frame.
                        if (HasCombat)
                        {
                            if (DoGoOnSide && CanMove)
                            {
                                TimeSinceLastGoHide = 2.5f;
                            }
                        }

                        if (!HasCombat && ExtrTimeMult != 0)
                        {
                            // Extraction runs either when no squad is on the tile at all (possible
                            // only outside person-only mode) or when the owner squad can work and
                            // no unfinished building stands here.
                            if (MyTileControllerSquadsList.Count == 0 || 
                                Quantity > 0 && CanMove &&
                                (!MyTileController.BuildingOnTile || !MyTileController.BuildingOnTile.Incomplete))
                            {
                                // When CanMove is false here, the squad list is empty, so
                                // _otherSquad is only read when CanMove has made sure it is set.
                                if (!CanMove || _otherSquad.People.Count > 0)
                                {
                                    ExtractingTimer += Time.deltaTime /ExtrTimeMult;

                                    if (ExtractingTimeInterval > 0 &&
                                        ExtractingTimer >= ExtractingTimeInterval)
                                    {
                                        if (CYENetArmyController.Get() && CYENetArmyController.Get().Player == MyTile.Player)
                                        {
                                            ExtractingTimer = ExtractingTimeInterval;
                                        }
                                        else
                                        {
                                            while (ExtractingTimer > ExtractingTimeInterval) ExtractingTimer -= ExtractingTimeInterval;

                                            // At most one unit is taken per extraction, or
                                            // whatever smaller amount remains.
                                            float _q2e = Mathf.Min(Quantity, 1);
                                            if (JustBegan)
                                            {
                                                // The first extraction after a reset asks the
                                                // repositioning code below to reset the owner
                                                // squad's people.
                                                DoResetPersonPositionsToNestsCoords = true;
                                            }
                                            ForceExtraction(_q2e, _otherSquad);

                                            if (CYENetArmyController.Get())
                                            {
                                                // The extracted amount is also reported to the net
                                                // controller so other instances can follow.
                                                CYENetArmyController.Get().ExtractResource(this, _q2e);
                                            }
                                        }
                                    }
                                }

                                // The owner squad is notified each frame it is working here, even
                                // on frames when the timer has not yet fired.
                                if (CanMove)
                                {
                                    if (_otherSquad)
                                    {
                                        _otherSquad.NotifyResourcesExtracting();
                                        WatcherInterval = 0;
                                        if (MySquad)
                                        {
                                            _otherSquad.NotifyGoOnSide();
                                        }

                                        if (_otherSquad.People.Count > 0)
                                        {
                                            DoExtract = true;

                                            #region ExtractingSound
                                            // The looping sound is started only once and then kept
                                            // until extraction stops; a PLAYER2 squad uses the
                                            // Generia set when it has one.
                                            if (!ExtractingSound)
                                            {
                                                if ((_otherSquad.Player == CYE_PLAYER.PLAYER2) &&
                                                    ExtractingSoundsForGeneria != null &&
                                                    ExtractingSoundsForGeneria.Length > 0)
                                                {
                                                    ExtractingSound = CYESoundManager.Get().SpawnRandomSound(ExtractingSoundsForGeneria, transform.position, 1f, true, true, 0f, 0f, string.Empty, true, false);
                                                }
                                                else
                                                {
                                                    ExtractingSound = CYESoundManager.Get().SpawnRandomSound(ExtractingSounds, transform.position, 1f, true, true, 0f, 0f, string.Empty, true, false);
                                                }
                                            }
                                            #endregion

                                            // Destroyed notificators are pruned first. Then each
                                            // remaining one is asked in turn, and the loop stops
                                            // at the first one whose NotifyDoActivate returns
                                            // true, so at most one activates per frame.
                                            for (int j=ObjectsSetActiveNotificatorList.Count-1; j>=0; j--)
                                            {
                                                if (!ObjectsSetActiveNotificatorList[j])
                                                {
                                                    ObjectsSetActiveNotificatorList.RemoveAt(j);
                                                }
                                            }
                                            foreach (CYEObjectsSetActiveNotificator _objSetActive in ObjectsSetActiveNotificatorList)
                                            {
                                                if (_objSetActive)
                                                {
                                                    if (_objSetActive.NotifyDoActivate())
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (MySquad)
                                    {
                                        MySquad.NotifyResourcesExtracting();
                                        WatcherInterval = 0;
                                        MySquad.NotifyGoOnSide();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Whenever extraction is not allowed, accumulated time is dropped instead of carried
            // over.
            if (!ExtractionAllowed)
            {
                ExtractingTimer = 0;
            }
        }

        // For example, 25 left with a per-tile maximum of 50 gives 0.5.
        ExtractionDelta = Quantity/CYEMainResourcesController.Get().MaxResourcesQuantityPerTile;

        UpdateVis();
        
        if (MySquad)
        {
            // In combat, every person is sent to the squad's spawn point, and those already
            // standing there are counted. Once all have arrived, the whole squad is killed through
            // its HP sum, so retreating people vanish. Without a spawn point nobody is counted.
            if (HasCombat)
            {
                int _numOfPRetreated = 0;
                if (MySquad.SpawnPointObject)
                {
                    foreach (CYESquadPersonController person in MySquad.People)
                    {
                        if (person.DestPos != MySquad.SpawnPointObject.transform.position)
                        {
                            person.BeginMove(MySquad.SpawnPointObject.transform.position, 1, 1, 1, false);
                        }
                        else
                        {
                            if (person.CurrentPos == person.DestPos)
                            {
                                _numOfPRetreated++;
                            }
                        }
                    }
                    foreach (CYESquadPersonController person in MySquad.InactivePeople)
                    {
                        if (person.DestPos != MySquad.SpawnPointObject.transform.position)
                        {
                            person.BeginMove(MySquad.SpawnPointObject.transform.position, 1, 1, 1, false);
                        }
                        else
                        {
                            if (person.CurrentPos == person.DestPos)
                            {
                                _numOfPRetreated++;
                            }
                        }
                    }
                }

                if (_numOfPRetreated >= MySquad.People.Count + MySquad.InactivePeople.Count)
                {
                    int hpCeil = Mathf.CeilToInt(MySquad.PeopleHPSumValue + MySquad.InactivePeopleHPSumValue);
                    if (hpCeil > 0)
                    {
                        MySquad.KillPeople(hpCeil, hpCeil);
                    }
                }

                // The squad component stays disabled during combat, and its persons are updated
                // from here each frame instead.
                if (MySquad.enabled)
                    MySquad.enabled = false;
                if (!MySquad.enabled)
                    MySquad.UpdatePersons();
            }
            else
            {
                // People are shuffled only while the squad is enabled, not moving aside, and
                // either no other squad is present or the owner squad is free and has not moved
                // aside.
                if (MySquad.enabled &&
                    !MySquad.MovedOnSide &&
                    !MySquad.IsGoOnSide &&
                    (!_otherSquad || DoMovedOnSideForOtherSquad && !_otherSquad.MovedOnSide))
                {
                    TimeSinceLastPersonReposition -= Time.deltaTime;

                    // A first extraction forces a shuffle at once. Otherwise one shared
                    // probability is drawn, and each person moves with that chance, so some frames
                    // move most people and others hardly any.
                    if (DoResetPersonPositionsToNestsCoords || TimeSinceLastPersonReposition <= 0)
                    {
                        TimeSinceLastPersonReposition = UnityEngine.Random.Range(0.7f, 1.5f);
                        float _changeProbability = UnityEngine.Random.value;
                        MySquad.MovedOnSide = false;
                        foreach (CYESquadPersonController person in MySquad.People)
                        {
                            if (UnityEngine.Random.value <= _changeProbability)
                            {
                                person.UpdateMyPosition(ExtractingArea.xMin, ExtractingArea.xMax, ExtractingArea.yMin, ExtractingArea.yMax);
                            }
                        }
                        foreach (CYESquadPersonController person in MySquad.InactivePeople)
                        {
                            if (UnityEngine.Random.value <= _changeProbability)
                            {
                                person.UpdateMyPosition(ExtractingArea.xMin, ExtractingArea.xMax, ExtractingArea.yMin, ExtractingArea.yMax);
                            }
                        }
                        if (_otherSquad)
                        {
                            _otherSquad.MovedOnSide = false;
                            foreach (CYESquadPersonController person in _otherSquad.People)
                            {
                                if (DoResetPersonPositionsToNestsCoords)
                                {
                                    // On the first extraction the owner squad's people get a
                                    // zero-sized area instead of ExtractingArea.
                                    person.UpdateMyPosition(0, 0, 0, 0);
                                }
                                else if (UnityEngine.Random.value <= _changeProbability)
                                {
                                    person.UpdateMyPosition(ExtractingArea.xMin, ExtractingArea.xMax, 
                                                            ExtractingArea.yMin, ExtractingArea.yMax);
                                }
                            }
                            foreach (CYESquadPersonController person in _otherSquad.InactivePeople)
                            {
                                if (DoResetPersonPositionsToNestsCoords)
                                {
                                    person.UpdateMyPosition(0, 0, 0, 0);
                                }
                                else if (UnityEngine.Random.value <= _changeProbability)
                                {
                                    person.UpdateMyPosition(ExtractingArea.xMin, ExtractingArea.xMax, 
                                                            ExtractingArea.yMin, ExtractingArea.yMax);
                                }
                            }
                        }
                    }
                }
            
                // The head count is recomputed when the squad was disabled (for example after
                // combat) or when the rounded amount changed.
                if (!MySquad.enabled ||
                    Mathf.CeilToInt(PrevQuantity) != Mathf.CeilToInt(Quantity))
                {
                    if (!MySquad.enabled)
                        MySquad.enabled = true;

                    // The target head count is the rounded-up amount, compared with the rounded-up
                    // HP total. For example, Quantity 3.2 wants 4 people; if the HP total is 5.5,
                    // which rounds to 6, two people are killed.
                    int peopleAmount = Mathf.CeilToInt(Quantity);

                    int mySquadPeopleCount = Mathf.CeilToInt(MySquad.PeopleHPSumValue + MySquad.InactivePeopleHPSumValue);
                    if (mySquadPeopleCount - peopleAmount != 0)
                    {
                        if (mySquadPeopleCount > peopleAmount)
                        {
                            float deltaTemp = mySquadPeopleCount - peopleAmount;
                            MySquad.KillPeople(deltaTemp, deltaTemp, true);
                        }
                        else if (mySquadPeopleCount < peopleAmount)
                        {
                            List<CYESquadPersonController> _unitList = new List<CYESquadPersonController>();
                            Vector3 _posGround = this.transform.position;
                            // Each missing person is created at the deposit, moved to the spawn
                            // point if there is one, and sent walking back to the deposit; all are
                            // added in a single AddPeople call.
                            for (int i = 0; i < peopleAmount - mySquadPeopleCount; i++)
                            {
                                GameObject _unitGo = MySquad.InstantiateNewPerson(_posGround, Quaternion.identity, null);
                                CYESquadPersonController _unit = _unitGo.GetComponent<CYESquadPersonController>();

                                _unit.IsActive = true;

                                _unit.HPFracture = CYEMainConfig.Get().GameplaySettings.DefaultHPFracture;
                                _unit.SetPlayer(MySquad.Player);
                                _unit.MySquad = MySquad;
                                _unit.IsNewPerson = true;
                                if (MySquad.SpawnPointObject)
                                {
                                    // The spawn position is written to the transform, StartPos and
                                    // CurrentPos together, so the person starts its walk from
                                    // there.
                                    _unit.transform.position = _unit.StartPos = _unit.CurrentPos = MySquad.SpawnPointObject.transform.position;
                                    _unit.BeginMove(this.transform.position, 1, 1, 1, true);
                                }

                                _unitList.Add(_unit);
                            }

                            if (_unitList.Count > 0)
                            {
                                MySquad.AddPeople(_unitList, MySquad);
                            }
                        }
                    }
                }

                // A squad left with no people at all is switched off; it is switched back on when
                // the rounded amount next changes.
                if (MySquad.enabled &&
                    MySquad.People.Count <= 0 &&
                    MySquad.InactivePeople.Count <= 0)
                {
                    MySquad.enabled = false;
                }
            }
        }

        // The loop is faded out at speed 5 if it has a CYESoundObject, otherwise destroyed. Either
        // way the reference is dropped, so a new loop can start.
        if (!DoExtract && ExtractingSound)
        {
            CYESoundObject SndObj = ExtractingSound.GetComponent<CYESoundObject>();
            if (SndObj)
            {
                SndObj.FadeOutSpeed = 5f;
                SndObj.doFadeOut = true;
            }
            else
            {
                Destroy(ExtractingSound);
            }
            ExtractingSound = null;
        }

        // Cleared only after UpdateVis has run, so stage building during the first frame still
        // sees IsFirstUpdate.
        IsFirstUpdate = false;
        // An empty deposit that cannot regenerate removes itself. With a squad, only this
        // component is destroyed and the squad tears itself down; otherwise the whole GameObject
        // goes.
        if (Quantity <= 0 && RegeneratedQuantityPerInterval <= 0)
        {
            if (MySquad)
            {
                Destroy(this);
                MySquad.DestroySquad();
            }
            else
            {
                Destroy(this.gameObject);
            }

            return;
        }

        // Skipped on the destroy path above.
        PrevQuantity = Quantity;
    }

    #endregion

    #region Functions

    // В основном - для восстановления ресурсов через сетку (а они там выполняются хер пойми в каком порядке)
    public void UpdateResourceQuantity(float quantity)
    {
        // Only clamps and stores the amount; timers are untouched, and visuals and the squad
        // follow on the next Update.
        Quantity = Mathf.Clamp(quantity, 0, CYEMainResourcesController.Get().MaxResourcesQuantityPerTile);
    }

    /// <summary>
    /// Public entry for taking an amount from the deposit. With withoutAdding, the tile loses the
    /// amount but the player's pool is not credited. Sounds play when the rounded-up amount
    /// changes. A human owner also sees an earn animation on the first extraction, on a rounded
    /// change, or when the deposit empties.
    /// </summary>
    public void ForceExtraction(float quantity, CYESquadController squad, bool withoutAdding = false)
    {
        // Captured before ExtractResource, which clears JustBegan on success.
        bool bJustBegan = JustBegan;

        int _quantityCeilBefore = Mathf.CeilToInt(Quantity);
        bool ExtractionHappens = ExtractResource(MyTile.Player, quantity, withoutAdding);
        int _quantityCeilAfter = Mathf.CeilToInt(Quantity);

        // For example, Quantity 4.5 minus 1 is 3.5, so the rounded value goes from 5 to 4 and a
        // sound plays. If the pool is full, the overflow goes back to the tile, and the rounded
        // value may not change.
        if (_quantityCeilBefore != _quantityCeilAfter)
        {
            if (squad && 
                (squad.Player == CYE_PLAYER.PLAYER2) &&
                JustSomeExtractedSoundsForGeneria != null &&
                JustSomeExtractedSoundsForGeneria.Length > 0)
            {
                CYESoundManager.Get().SpawnRandomSound(JustSomeExtractedSoundsForGeneria, transform.position, 1f, true, false, 0f, 0f, string.Empty, true, false);
            }
            else
            {
                CYESoundManager.Get().SpawnRandomSound(JustSomeExtractedSounds, transform.position, 1f, true, false, 0f, 0f, string.Empty, true, false);
            }
        }

        if (ExtractionHappens)
        {
            if (bJustBegan || _quantityCeilBefore != _quantityCeilAfter || Quantity <= 0)
            {
                if (EarnResourceAnimationObjectPrefab)
                {
                    // Earn animations are spawned only for human-controlled owners.
                    if (CYEWorldController.Get().IsHumanPlayer(MyTile.Player))
                    {
                        GameObject EarnResourceAnimationObject = Instantiate(EarnResourceAnimationObjectPrefab, transform.position, Quaternion.identity) as GameObject;

                        CYEEarnedStuffToTopBarAnimation _earnResAnim = EarnResourceAnimationObject.GetComponent<CYEEarnedStuffToTopBarAnimation>();
                        if (_earnResAnim)
                        {
                            if (_earnResAnim.MySpriteRenderer)
                                _earnResAnim.MySpriteRenderer.sprite = SpriteUI;

                            _earnResAnim.PathToTargetObject = PathToTargetObjectForEarnAnimation;

                            {
                                GameObject resourcesSlots = null;
                                if (CYEIngameUI.Get())
                                {
                                    // The player's resource slot UI is scanned, and the first
                                    // Image whose sprite matches this deposit's SpriteUI becomes
                                    // the animation target.
                                    if ((resourcesSlots = CYEIngameUI.Get().GetResourcesSlotsForPlayer(MyTile.Player)))
                                    {
                                        Transform[] resourcesNamesTransformArray = resourcesSlots.GetComponentsInChildren<Transform>(true);
                                        foreach (Transform resourcesName in resourcesNamesTransformArray)
                                        {
                                            UnityEngine.UI.Image _resImage = resourcesName.GetComponent<UnityEngine.UI.Image>();
                                            if (_resImage && _resImage.sprite == SpriteUI)
                                            {
                                                _earnResAnim.TargetObject = _resImage.gameObject;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A spawned prefab without the animation component is destroyed right
                            // away.
                            Destroy(EarnResourceAnimationObject);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the deposit and the requested amount are both positive, the
    /// controller is active, Type is set, the player is PLAYER1 or PLAYER2, and that player's pool
    /// lists this Type.
    /// </summary>
    private bool ExtractResource(CYE_PLAYER player, float quantity2extr, bool withoutAdding)
    {
        if (Quantity <= 0 || quantity2extr <= 0)
            return false;

        if (!CYEMainResourcesController.Get() ||
            !CYEMainResourcesController.Get().isActiveAndEnabled)
            return false;

        if (Type.Length <= 0)
        {
            Debug.Log("RESOURCES: no definied type name!");
            return false;
        }
        if (player != CYE_PLAYER.PLAYER1 && player != CYE_PLAYER.PLAYER2)
        {
            Debug.Log("RESOURCES: wrong player: " + (int)player);
            return false;
        }

        float _nQ = 0;
        bool _found = false;
        // The pool is chosen by player; a null list simply leaves _found false.
        List<CYEResourcesInfoData> _curr = (player == CYE_PLAYER.PLAYER1 ? CYEMainResourcesController.Get().ResourcesQuantityForPlayer1 : CYEMainResourcesController.Get().ResourcesQuantityForPlayer2);
        bool _doUpdateUI = false;
        for (int i = 0; _curr != null && i < _curr.Count; i++)
        {
            if (_curr[i].Type == Type)
            {
                // A request is cut down to what the deposit still holds.
                if (quantity2extr > Quantity)
                {
                    quantity2extr = Quantity;
                }

                float q_bef = Quantity;

                float _q = _curr[i].Quantity + quantity2extr;
                // Overflow above the per-player cap goes back into the tile. For example, a pool
                // of 99.5 with a cap of 100 taking 1 is set to 100, and 0.5 is returned, so the
                // tile only loses 0.5.
                if (_q >= CYEMainResourcesController.Get().MaxResourcesQuantityPerPlayer)
                {
                    _nQ = _q - CYEMainResourcesController.Get().MaxResourcesQuantityPerPlayer;
                    _q = CYEMainResourcesController.Get().MaxResourcesQuantityPerPlayer;
                }

                // With withoutAdding, the pool is not written, but the overflow is still computed
                // from its level, so a full pool still limits what leaves the tile.
                if (!withoutAdding)
                {
                    _curr[i].Quantity = _q;
                }

                _doUpdateUI = true;

                Quantity = Mathf.Clamp(Quantity - quantity2extr + _nQ, 0, CYEMainResourcesController.Get().MaxResourcesQuantityPerTile);

                if (!withoutAdding)
                {
                    // Only what actually left the tile is counted, overflow already subtracted.
                    _curr[i].TotalExtractedQuantity += q_bef - Quantity;
                }

                if (JustBegan)
                    JustBegan = false;
                _found = true;

                break;
            }
        }
        // Both players' slots are refreshed whenever a matching pool entry was found.
        if (_doUpdateUI && CYEIngameUI.Get())
        {
            CYEIngameUI.Get().UpdateResourcesSlots(CYE_PLAYER.PLAYER1);
            CYEIngameUI.Get().UpdateResourcesSlots(CYE_PLAYER.PLAYER2);
        }

        if (!_found)
        {
            Debug.Log("RESOURCES: player have no such resources type: " + Type);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Keeps the visual in line with the tile, broadcasts owner changes, prunes destroyed phase
    /// objects, shows the stage that matches the remaining amount, fades the sprite, and refreshes
    /// the label.
    /// </summary>
    private void UpdateVis()
    {
        if (MyVisualObject && MyTile && MyTile.TileSpriteObject)
        {
            MyVisualObject.transform.localPosition = MyTile.TileSpriteObject.transform.localPosition;
        }

        if (MyTile.Player != CurrentTilePlayer)
        {
            // SetPlayer goes to every child component; receivers are optional. The stored owner is
            // updated afterwards, and that closes the owner-change flag Update reads.
            BroadcastMessage("SetPlayer", MyTile.Player, SendMessageOptions.DontRequireReceiver);
            CurrentTilePlayer = MyTile.Player;
        }

        // Higher values mean more depleted. With FullQuantity 10, Quantity 10 gives 0, Quantity 3
        // gives 7, Quantity 0 gives 10; amounts above FullQuantity clamp to 0.
        int shouldBeVisible = Mathf.RoundToInt((1 - Mathf.Clamp(Quantity / FullQuantity, 0, 1)) * FullQuantity);

        bool isThereDestroyedObjects = false;

        #region Remove Destroyed Objects
        for (int i=AllExtractingPhaseObjects.Count-1; i>=0; i--)
        {
            if (AllExtractingPhaseObjects[i]==null)
            {
                AllExtractingPhaseObjects.RemoveAt(i);
                isThereDestroyedObjects = true;
            }
        }

        for (int i=0; i<ExtractingPhaseObjectsInSingleObject.Count; i++)
        {
            for (int j=ExtractingPhaseObjectsInSingleObject[i].ObjectsWithPlayerSwitch.Count-1; j>=0; j--)
            {
                if (ExtractingPhaseObjectsInSingleObject[i].ObjectsWithPlayerSwitch[j]==null)
                {
                    ExtractingPhaseObjectsInSingleObject[i].ObjectsWithPlayerSwitch.RemoveAt(j);
                    isThereDestroyedObjects = true;
                }
            }
        }

        // When phase objects were destroyed, empty groups are dropped and the stage table is
        // cleared. It is rebuilt only when the stage index next changes, because the rebuild sits
        // under that check.
        if (IsFirstUpdate || isThereDestroyedObjects)
        {
            for (int i=ExtractingPhaseObjectsInSingleObject.Count-1; i>=0; i--)
            {
                for (int j=ExtractingPhaseObjectsInSingleObject[i].Objects.Count-1; j>=0; j--)
                {
                    if (ExtractingPhaseObjectsInSingleObject[i].Objects[j]==null)
                    {
                        ExtractingPhaseObjectsInSingleObject[i].Objects.RemoveAt(j);
                    }
                }
                if (ExtractingPhaseObjectsInSingleObject[i].Objects.Count <= 0)
                {
                    ExtractingPhaseObjectsInSingleObject.RemoveAt(i);
                }
            }

            ObjectsToShowPhases.Clear();
        }
        #endregion

        #region Defining of ObjectsToShowPhases
        if (shouldBeVisible >= 0)
            if (shouldBeVisible != LastPhase)
            {
                if (ObjectsToShowPhases.Count <= 0)
                {
                    if (ExtractingPhaseObjectsInSingleObject.Count > 0)
                    {
                        // The first group's phase count is used as the stride for all groups.
                        MaxPhasesPerObject = ExtractingPhaseObjectsInSingleObject[0].Objects.Count;

                        // For example, two groups of three phases give 2 + 2·2 = 6 stages.
                        int ObjectsToShowPhasesCount = 2 + (MaxPhasesPerObject-1) * ExtractingPhaseObjectsInSingleObject.Count;
                        for (int i=0; i<ObjectsToShowPhasesCount; i++)
                        {
                            ExtractingPhases _phase = new ExtractingPhases();
                            ObjectsToShowPhases.Add(_phase);
                        }

                        for (int i=0; i<ExtractingPhaseObjectsInSingleObject.Count; i++)
                        {
                            for (int j=0; j<ObjectsToShowPhases.Count; j++)
                            {
                                // Each stage holds exactly one object per group. With two groups
                                // of three phases, stages 0–5 pick phase indexes (0,0), (1,0),
                                // (2,0), (2,1), (2,2), (2,2), so the first group runs through its
                                // phases before the second group starts.
                                int _sorterPast = j - i * MaxPhasesPerObject + 1;
                                _sorterPast = Mathf.Clamp(_sorterPast,-1, MaxPhasesPerObject);
                                if (j < MaxPhasesPerObject)
                                    _sorterPast--;
                                _sorterPast = Mathf.Clamp(_sorterPast, 0, ExtractingPhaseObjectsInSingleObject[i].Objects.Count-1);
                                if (_sorterPast >= 0 && _sorterPast < ExtractingPhaseObjectsInSingleObject[i].Objects.Count)
                                {
                                    ObjectsToShowPhases[j].ObjectsToShow.Add(ExtractingPhaseObjectsInSingleObject[i].Objects[_sorterPast]);
                                }
                            }
                        }
                    }
                }
                // Stage indexes at or past the table size (for example 6–10 when there are 6
                // stages) leave the visuals as they are, though LastPhase is still updated.
                if (ObjectsToShowPhases.Count > 0 && shouldBeVisible < ObjectsToShowPhases.Count)
                {
                    //Deactivate all not for show
                    for (int i=AllExtractingPhaseObjects.Count-1; i>=0; i--)
                    {
                        if (AllExtractingPhaseObjects[i] != null)
                        {
                            // Despite its name, the flag is set when the object belongs to the
                            // current stage; only objects not flagged are turned off, animated
                            // ones through CYEActivationAnimation.
                            bool _should_hide = false;
                            for (int j=ObjectsToShowPhases[shouldBeVisible].ObjectsToShow.Count-1; j>=0; j--)
                            {
                                if (ObjectsToShowPhases[shouldBeVisible].ObjectsToShow[j] == AllExtractingPhaseObjects[i])
                                {
                                    _should_hide = true;
                                    break;
                                }
                            }
                            if (!_should_hide)
                            {
                                if (AllExtractingPhaseObjects[i].GetComponent<CYEActivationAnimation>())
                                {
                                    AllExtractingPhaseObjects[i].GetComponent<CYEActivationAnimation>().SetNewActivationState(false);
                                }
                                else
                                {
                                    AllExtractingPhaseObjects[i].gameObject.SetActive(false);
                                }
                            }
                        }
                    }

                    // Every player-switch object is turned off on each stage change.
                    for (int i=0; i<ExtractingPhaseObjectsInSingleObject.Count; i++)
                    {
                        for (int j=ExtractingPhaseObjectsInSingleObject[i].ObjectsWithPlayerSwitch.Count-1; j>=0; j--)
                        {
                            if (ExtractingPhaseObjectsInSingleObject[i].ObjectsWithPlayerSwitch[j]!=null)
                            {
                                if (ExtractingPhaseObjectsInSingleObject[i].ObjectsWithPlayerSwitch[j].GetComponent<CYEActivationAnimation>())
                                {
                                    ExtractingPhaseObjectsInSingleObject[i].ObjectsWithPlayerSwitch[j].GetComponent<CYEActivationAnimation>().SetNewActivationState(false);
                                }
                                else
                                {
                                    ExtractingPhaseObjectsInSingleObject[i].ObjectsWithPlayerSwitch[j].SetActive(false);
                                }
                            }
                        }
                    }
                    
                    //Activate in the needed order for all _for_show
                    for (int i=ObjectsToShowPhases[shouldBeVisible].ObjectsToShow.Count-1; i>=0; i--)
                    {
                        if (ObjectsToShowPhases[shouldBeVisible].ObjectsToShow[i]==null)
                        {
                            ObjectsToShowPhases[shouldBeVisible].ObjectsToShow.RemoveAt(i);
                        }
                        else if (ObjectsToShowPhases[shouldBeVisible].ObjectsToShow[i].GetComponent<CYEActivationAnimation>())
                        {
                            ObjectsToShowPhases[shouldBeVisible].ObjectsToShow[i].GetComponent<CYEActivationAnimation>().SetNewActivationState(true);
                        }
                        else if (!ObjectsToShowPhases[shouldBeVisible].ObjectsToShow[i].gameObject.GetActive())
                        {
                            CYEInstantiateObject[] instObjectsList = ObjectsToShowPhases[shouldBeVisible].ObjectsToShow[i].gameObject.GetComponentsInChildren<CYEInstantiateObject>(true);
                            for (int j=0; j<instObjectsList.Length; j++)
                            {
                                if (!instObjectsList[j].ThisObjectIsDefaultParent)
                                {
                                    // The enable and disable flags are set by direction: moving to
                                    // a higher (more depleted) stage sets AlwaysOnDisable, and
                                    // moving back sets AlwaysOnEnable. Default-parent instances
                                    // are left alone.
                                    if (LastPhase < shouldBeVisible)
                                    {
                                        instObjectsList[j].AlwaysOnEnable = false;
                                        instObjectsList[j].AlwaysOnDisable = true;
                                    }
                                    else
                                    {
                                        instObjectsList[j].AlwaysOnEnable = true;
                                        instObjectsList[j].AlwaysOnDisable = false;
                                    }
                                }
                            }

                            ObjectsToShowPhases[shouldBeVisible].ObjectsToShow[i].gameObject.SetActive(true);

                            CYESpriteSorter _sorter = ObjectsToShowPhases[shouldBeVisible].ObjectsToShow[i].gameObject.GetComponent<CYESpriteSorter>();
                            if (_sorter)
                            {
                                // Sets PreviousPosition to twice this object's position, then runs
                                // one UpdateSorter call with ForceUpdateForInvisible on and
                                // switches the flag back off.
                                _sorter.PreviousPosition = transform.position * 2;
                                _sorter.ForceUpdateForInvisible = true;
                                _sorter.UpdateSorter();
                                _sorter.ForceUpdateForInvisible = false;
                            }
                        }
                    }

                }
                
                // Recorded even when no stage was applied, so the same index is not tried again
                // until it changes.
                LastPhase = shouldBeVisible;
            }
        #endregion

        SpriteRenderer _thisSR = GetComponent<SpriteRenderer>();
        if (_thisSR)
        {
            // Alpha is 1 − (1 − ExtractionDelta)². For example, a delta of 0.5 gives 0.75, 0 gives
            // fully transparent, and 1 gives opaque.
            _thisSR.color = new Color(_thisSR.color.r, _thisSR.color.g, _thisSR.color.b, 1 - Mathf.Pow(1 - ExtractionDelta, 2));
        }

        UpdateTextElements();
    }
    
    /// <summary>
    /// Only deposits without a squad show a label. The TextMesh list is fetched lazily from active
    /// children, and each label reads the first character of Type, a colon, and the rounded-up
    /// amount; for example, Type "Meat" with 19.2 gives "M:20".
    /// </summary>
    private void UpdateTextElements()
    {
        if (!MySquad)
        {
            if (TextElements == null || TextElements.Length <= 0)
                TextElements = gameObject.GetComponentsInChildren<TextMesh>();

            foreach (TextMesh textElement in TextElements)
            {
                textElement.text = Type[0] + ":" + Mathf.CeilToInt(Quantity).ToString();
            }
        }
    }

    #endregion

    /// <summary>
    /// Also runs when Update destroys only this component, so the tile is always released from the
    /// resource.
    /// </summary>
    void OnDestroy()
    {
        if (MyTile)
            MyTile.OnResourceExit(this);
    }
}
