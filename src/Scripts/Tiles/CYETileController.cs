/*
 * Runs one map tile: it tracks the squads, items, building, setup slot, resource and story battle
 * standing on it, settles what happens when squads meet there, and hands the tile to a new owner
 * once its morph progress reaches 1. Awake and Start snap the tile to a half-unit grid, cache its
 * child renderers (side, water edge, grass sets, mirror) and build a morphing overlay renderer,
 * while OnEnable and OnDisable add or remove the tile's node in CYETilesManager when that manager
 * exists. UpdateTile is the logic step: squad merging, combat start and ticks, morph progress and
 * ownership change, subsidence and fight effects. LateUpdateTile is the presentation step:
 * UpdateVis redraws morph sprites, grass, sorting orders, tint and water visuals, then the
 * short-lived click and reachability flags age. PrevMorphProgress is stored at the end of
 * LateUpdateTile and compared in the next UpdateTile, so the two steps are meant to alternate.
 */
#region

using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

#endregion

public class CYETileController : MonoBehaviour
{
    /// <summary>
    /// Raised by OnBuildingEnter only when a different building arrives; BuildingExitEvent is
    /// raised on every OnBuildingExit call, even for a building that is not the current one.
    /// </summary>
    public event EventHandler<BuildingEvent> BuildingEnterEvent;
    public event EventHandler<BuildingEvent> BuildingExitEvent;
    /// <summary>
    /// Raised at the end of every ChangePlayer call with the resulting owner, including calls where
    /// the owner did not actually change.
    /// </summary>
    public event EventHandler<TilePlayerChangeEvent> PlayerChangeEvent;
    /// <summary>
    /// Current owner; it picks which of the four tile sprites is shown, and a NEUTRAL owner makes
    /// the tile unmorphable in Awake.
    /// </summary>
    public CYE_PLAYER Player = CYE_PLAYER.NONE;
    /// <summary>
    /// Morph progress per second for each unit of a squad's PeopleHPSumValue, before the squad,
    /// resource, upgrade and building boosts are multiplied in.
    /// </summary>
    public float MorphingSpeedPerPerson = 1f;
    /// <summary>
    /// Editor setting copied into IsRealEnterable in Awake; only an enterable tile gets its first
    /// sorting order there, and morphability starts from this value.
    /// </summary>
    public bool Enterable = true;
    [HideInInspector]
    public bool IsRealEnterable = true;
    public float MovementSpeedMultiplier = 1f;
    /// <summary>
    /// Overwritten in Awake for morphable tiles: true only when at least one grass renderer was
    /// collected from the three grass groups.
    /// </summary>
    public bool IsGrass;
    public bool IsWater;
    public bool IsSwamp;
    public bool AreMountains;
    [HideInInspector]
    public List<SpriteRenderer> SpriteRenderersInChildren = new List<SpriteRenderer>();
    /// <summary>
    /// Scales the congestion darkening computed in UpdateVis; 0 turns that part of the tint off
    /// while a requested DestTileBlackout still applies.
    /// </summary>
    public float FilterOverTileMultiply = 1f;
    private Color LastBlackoutColor = Color.white;
    private Color LastColor = Color.white;
    /// <summary>
    /// Phase of the water bob, kept in [0,1): it advances 0.25 per second and wraps at 1, so one
    /// bob takes four seconds.
    /// </summary>
    private float WaterWaveTime;
    private float WaterWaveAnimTime;
    /// <summary>
    /// Added to the sprite's Y when SpritePosition and SpriteLocalPosition are recorded in
    /// LateUpdateTile.
    /// </summary>
    public float HeightOffset;
    public float TakingLifeMultiplier;
    /// <summary>
    /// Current vertical offset of the tile sprite; UpdateTile eases it toward the depth chosen for
    /// that frame.
    /// </summary>
    private float SubsidenceDeltaPos;
    private float SubsidenceDepthPos;
    /// <summary>
    /// Set from outside while a distant attack area covers the tile; while true the tile sinks
    /// toward DepthForDistantAttackArea.
    /// </summary>
    [HideInInspector]
    public bool SubsidenceByDistantAttack;
    private bool WasSubsidenceByDistantAttack;
    /// <summary>
    /// One-shot request to sink to DepthForSquads: UpdateTile clears it as soon as it uses it, so
    /// it has to be set again each frame to keep the tile down.
    /// </summary>
    [HideInInspector]
    public bool SubsidenceBySquadPersons;
    private bool WasSubsidenceBySquadPersons;
    /// <summary>
    /// Extra vertical kick from an explosion; UpdateTile decays it toward zero each frame, and
    /// while non-zero it also turns on the congestion tint in UpdateVis.
    /// </summary>
    [HideInInspector]
    public float SubsidenceByExplodeImpact;
    /// <summary>
    /// True when the tile sprite moved since the previous LateUpdateTile; the tile above reads it
    /// to decide whether to refresh side visibility and sorting.
    /// </summary>
    [HideInInspector]
    public bool WasSpritePositionChanged = true;
    /// <summary>
    /// The 'SpriteToMirror' child, flipped upside down and hidden in Awake, then moved each
    /// UpdateVis into the reflection position over a water tile below.
    /// </summary>
    [HideInInspector]
    public SpriteRenderer SpriteToMirror;
    private bool haveSpriteToMirror;
    private Transform MirrorTransform;
    [HideInInspector]
    public float DefaultSpriteToMirrorYPos;
    [HideInInspector]
    public SpriteRenderer TileSpriteRender;
    [HideInInspector]
    public bool HaveTileSpriteRender;
    [HideInInspector]
    public float GrassAnimationDelta = 1f;
    /// <summary>
    /// Every grass renderer of all three grass groups in collection order;
    /// EnableForSpecificPlayerInGrassRenderers, GrassAnimators and GrassSpriteAnimatiors are filled
    /// at the same indexes, so index i means the same renderer in each list.
    /// </summary>
    [HideInInspector]
    public List<SpriteRenderer> GrassRenderers = new List<SpriteRenderer>();
    [HideInInspector]
    public List<Animator> GrassAnimators = new List<Animator>();
    [HideInInspector]
    public List<CYESpriteAnimator> GrassSpriteAnimatiors = new List<CYESpriteAnimator>();
    /// <summary>
    /// Parallel to GrassRenderers; an entry is null when that renderer carries no
    /// CYEEnableForSpecificPlayer, and UpdateVis skips such entries.
    /// </summary>
    private List<CYEEnableForSpecificPlayer> EnableForSpecificPlayerInGrassRenderers = new List<CYEEnableForSpecificPlayer>();
    private List<Sprite> DefaultGrassSprites = new List<Sprite>();
    /// <summary>
    /// Owner sprite currently chosen for the tile; UpdateVis swaps it between the plain and
    /// building variants, and UpdateSorters compares against it to lift owned tiles.
    /// </summary>
    private Sprite CurrentTileSprite;
    /// <summary>
    /// Partial grass renderers of the Generia group: every renderer found except the first, which
    /// becomes GeneriaFullGrassRenderer.
    /// </summary>
    [HideInInspector]
    public List<SpriteRenderer> GeneriaGrassRenderers = new List<SpriteRenderer>();
    /// <summary>
    /// Default sprites parallel to GeneriaGrassRenderers; during a morph UpdateVis overwrites
    /// entries with the renderer's current sprite unless that sprite has the name excluded there.
    /// </summary>
    private List<Sprite> DefaultGeneriaGrassSprites = new List<Sprite>();
    [HideInInspector]
    public List<SpriteRenderer> BarbarianGrassRenderers = new List<SpriteRenderer>();
    private List<Sprite> DefaultBarbarianGrassSprites = new List<Sprite>();
    [HideInInspector]
    public List<SpriteRenderer> NoneGrassRenderers = new List<SpriteRenderer>();
    private List<Sprite> DefaultNoneGrassSprites = new List<Sprite>();
    /// <summary>
    /// Set once the child renderers used for tinting have been gathered; on the story map it also
    /// stops the tint pass after the first run.
    /// </summary>
    private bool WasGetSpriteRenderersFromChildren;
    [HideInInspector]
    public CYESpriteSorter[] AllSorters;
    [HideInInspector]
    public SpriteRenderer WaterVisAnimSpriteRender;
    [HideInInspector]
    public SpriteRenderer WaterMirrorSpriteRenderer;
    private GameObject WaterEdge;
    private SpriteRenderer WaterEdgeSpriteRenderer;
    private Vector3 TextureOffset;
    /// <summary>
    /// Tile one index below, looked up in Start; HaveLowerTile caches whether it exists so
    /// per-frame code avoids the Unity null check.
    /// </summary>
    [HideInInspector]
    public CYETileController LowerTile;
    [HideInInspector]
    public bool HaveLowerTile;
    /// <summary>
    /// Tile one index above, looked up in Start; HaveHigherTile caches whether it exists.
    /// </summary>
    [HideInInspector]
    public CYETileController HigherTile;
    [HideInInspector]
    public bool HaveHigherTile;
    public Sprite Player1Sprite;
    public Sprite Player2Sprite;
    public Sprite Player1BuildingSprite;
    public Sprite Player2BuildingSprite;
    public Sprite NeutralSprite;
    public Sprite NoneSprite;
    public GameObject Player1TakeOverEdgePrefab;
    public GameObject Player2TakeOverEdgePrefab;
    /// <summary>
    /// Darkening asked for this frame, 0 meaning none; UpdateVis eases CurrentTileBlackout toward
    /// it and resets it to 0, so a caller must set it every frame.
    /// </summary>
    [HideInInspector]
    public float DestTileBlackout;
    private float CurrentTileBlackout;
    /// <summary>
    /// Countdown set to 2 by NotifyIsUnachievable and lowered by one in each LateUpdateTile;
    /// IsAchievable is true only at 0. ClickedState, ClickedWhenUnachievableState and
    /// SendingPeopleState work the same way.
    /// </summary>
    private int AchievableState;
    private int ClickedState;
    private int ClickedWhenUnachievableState;
    private int SendingPeopleState;
    private List<CYESquadController> ApproachingSquads = new List<CYESquadController>();
    /// <summary>
    /// Seconds since a squad last stood on the tile; it starts above the one-second threshold so
    /// grass can show full on the first refresh.
    /// </summary>
    private float TimeSinceLastSquadPresence = 10f;
    /// <summary>
    /// Squads that cannot melee their own side; UpdateTile and TickCombat treat its first two
    /// entries as the pair that merges or fights.
    /// </summary>
    private List<CYESquadController> Squads = new List<CYESquadController>();
    private List<CYEItem> AllItems = new List<CYEItem>();
    /// <summary>
    /// Squads with CanMeleeWithHis set; kept out of Squads, so they never take part in the merge,
    /// combat and morph checks.
    /// </summary>
    private List<CYESquadController> AnimalSquads = new List<CYESquadController>();
    private List<CYESquadController> AllSquads = new List<CYESquadController>();
    private List<CYESquadController> SquadsWithDistantAttack = new List<CYESquadController>();
    private List<CYESquadController> SquadsBoosters = new List<CYESquadController>();
    /// <summary>
    /// Index into SquadFightEffectPrefabs of the FightEffect now shown; -1 until the first effect
    /// is made.
    /// </summary>
    private int CyrrentFightEffectID = -1;
    /// <summary>
    /// Player whose sprite is being morphed in. It can differ from LastMorphingSquad's player: the
    /// progress then drains, and at 0 UpdateTile switches it to that squad's player.
    /// </summary>
    private CYE_PLAYER MorphingPlayer = CYE_PLAYER.NONE;
    private CYE_PLAYER LastMorphingPlayer = CYE_PLAYER.NONE;
    /// <summary>
    /// False for tiles that are not enterable or are NEUTRAL; such tiles get no morphing overlay,
    /// no grass and no ownership morph.
    /// </summary>
    private bool IsMorphable = true;
    [HideInInspector]
    public GameObject TileSpriteObject;
    /// <summary>
    /// On the story map sorting orders are computed only once; this records that the first pass
    /// happened.
    /// </summary>
    private bool WasFirstUpdateSorters;
    [HideInInspector]
    public bool HaveTileSpriteObject;
    [HideInInspector]
    public GameObject TileSideObject;
    [HideInInspector]
    public SpriteRenderer TileSideSpriteRenderer;
    private bool HaveTileSideSpriteRenderer;
    private bool IsTileSideObject;
    [HideInInspector]
    public float FreeDirPoints;
    /// <summary>
    /// Snapshot refreshed in LateUpdateTile; LastPosition keeps the previous frame's value.
    /// </summary>
    [HideInInspector]
    public Vector3 Position;
    [HideInInspector]
    public Vector3 LastPosition;
    [HideInInspector]
    public Vector3 LocalPosition;
    [HideInInspector]
    public Vector3 SpritePosition;
    [HideInInspector]
    public Vector3 SpriteLocalPosition;
    [HideInInspector]
    public bool DoUpdateGrass;
    [HideInInspector]
    public SpriteRenderer GeneriaFullGrassRenderer;
    private Sprite DefaultGeneriaFullGrassSprite;
    [HideInInspector]
    public SpriteRenderer BarbarianFullGrassRenderer;
    private Sprite DefaultBarbarianFullGrassSprite;
    [HideInInspector]
    public SpriteRenderer NoneFullGrassRenderer;
    private Sprite DefaultNoneFullGrassSprite;
    /// <summary>
    /// Written from outside; when false on an owned tile without a building and
    /// CYECutOffMorphController is active, the tile morphs toward MorphingPlayerByCutOff by itself.
    /// </summary>
    [HideInInspector]
    public bool hasConnectionWithBuilding = true;
    /// <summary>
    /// Slows cut-off morphing near the owner's buildings when the controller asks for it: below 50
    /// units the speed is scaled by distance / 50.
    /// </summary>
    [HideInInspector]
    public float DistanceToMyClosestBuilding = 99999f;
    [HideInInspector]
    public CYE_PLAYER MorphingPlayerByCutOff = CYE_PLAYER.NONE;
    private CYEBuildingController Building;
    private CYESetupSlotController SetupSlot;
    private CYEResourceController Resource;
    [HideInInspector]
    public CYEStoryMapPathController StoryMapPathController;
    private CYEStoryMapBattleController StoryBattle;
    /// <summary>
    /// Squad now driving the morph; cleared when it stops qualifying, and released from its combat
    /// and dig animations by ChangePlayer.
    /// </summary>
    [HideInInspector]
    public CYESquadController LastMorphingSquad;
    /// <summary>
    /// Squad that absorbed a NONE squad in the last merge; its PreviousSquadType gets the absorbed
    /// squad's type.
    /// </summary>
    [HideInInspector]
    public CYESquadController LastMorphedToAnotherSquad;
    /// <summary>
    /// MorphProgress as of the last LateUpdateTile; UpdateTile compares against it to set
    /// IsSomeProgress and to fade the morph sound once progress falls.
    /// </summary>
    [HideInInspector]
    public float PrevMorphProgress;
    /// <summary>
    /// Take-over progress; reaching 1 calls ChangePlayer, which resets it to 0, and UpdateTile
    /// clamps it at 0 from below.
    /// </summary>
    [HideInInspector]
    public float MorphProgress;
    /// <summary>
    /// Set from outside on story map tiles; such a tile not owned by PLAYER1 morphs to PLAYER1 once
    /// a neighbour qualifies, as UpdateTile checks each step.
    /// </summary>
    [HideInInspector]
    public bool IsUnlockedStoryMapArea;
    [HideInInspector]
    public bool DuringMorph;
    [HideInInspector]
    public bool IsSomeProgress;
    [HideInInspector]
    public bool DuringCombat;
    /// <summary>
    /// Seconds collected toward the next combat tick; reset whenever combat starts, ends or the
    /// tile does not hold exactly two live squads.
    /// </summary>
    private float CombatTimer;
    private GameObject FightEffect;
    private CYESoundObject MorphingSoundObject;
    private int MorphingColorMultiplierID;
    /// <summary>
    /// Overlay child made in Start that shows the incoming owner's sprite one sorting order above
    /// the tile while a morph runs.
    /// </summary>
    private GameObject MorphingGameObject;
    [HideInInspector]
    public SpriteRenderer MorphingRenderer;
    private bool HaveMorphingRenderer;
    private GameObject CombatParticleObject;
    [HideInInspector]
    public bool wasCheckedConnection;
    /// <summary>
    /// Grid index used in Start to find the tiles above and below, so it has to be assigned before
    /// Start runs.
    /// </summary>
    [HideInInspector]
    public Vector2 TileIndex;
    private CYEFadeOutTile MyFadeOutTile;
    /// <summary>
    /// True when a NONE squad joined another squad during this UpdateTile; ChangePlayer then skips
    /// the plain tile take-over sound.
    /// </summary>
    private bool WasJustJoinNoneSquad;
    /// <summary>
    /// False until the first UpdateVis finishes; it forces the grass, tint and side refreshes on
    /// that first pass.
    /// </summary>
    private bool WasFirstUpdateVisual;
    private bool IsInManager;
    /// <summary>
    /// Node handed to CYETilesManager; made once so the same node is added and removed on every
    /// enable and disable.
    /// </summary>
    private LinkedListNode<CYETileController> MeInManager;
    /// <summary>
    /// Builds the caches used by every later call: snaps the position, finds the sprite object and
    /// its named children, registers mirrored sprites with the water renderer, sorts the three
    /// grass groups into full and partial renderers and converts their animations, and prepares the
    /// mirror sprite. Later code reads these fields instead of searching the hierarchy again.
    /// </summary>
    private void Awake()
    {
        // OnEnable, which Unity calls after Awake, hands this node to the manager, so the node has
        // to exist by then.
        if (MeInManager == null) {
            MeInManager = new LinkedListNode<CYETileController>(this);
        }
        // Snaps to the half-unit grid and forces Z to 0: x = 1.3 gives Round(2.6) = 3, times 0.5 =
        // 1.5.
        transform.position = new Vector3(Mathf.Round(transform.position.x * 2f) * 0.5f, Mathf.Round(transform.position.y * 2f) * 0.5f, 0);
        // GetComponentInChildren also searches this object, so the first SpriteRenderer found here
        // or below becomes the tile sprite object.
        TileSpriteObject = gameObject.GetComponentInChildren<SpriteRenderer>().gameObject;
        if (!TileSpriteObject) {
            TileSpriteObject = gameObject;
        }
        if (TileSpriteObject) {
            HaveTileSpriteObject = true;
        }
        // Adds the tile to the world's list of tile-tagged objects.
        CYEWorldController.Get().AllObjectsWithTileTag.Add(gameObject);
        IsRealEnterable = Enterable;
        // Morphability follows enterability, and a NEUTRAL owner rules it out.
        IsMorphable = IsRealEnterable;
        if (Player == CYE_PLAYER.NEUTRAL) {
            IsMorphable = false;
        }
        if (Enterable) {
            var renderer = TileSpriteObject.GetComponent<SpriteRenderer>();
            // First draw order, lower rows in front: at y = 2 it is -(int)(2.5 * 1000) - 1000000 =
            // -1002500. UpdateSorters refines it later with X and sinking.
            renderer.sortingOrder = -(int)((transform.position.y + 0.5f) * 1000f) - 1000000;
        }
        if (TileSpriteObject) {
            {
                // An optional 'Side' child draws the tile's vertical face; unless the tile is
                // water it is also handed to the water renderer to be reflected.
                var t = TileSpriteObject.transform.Find("Side");
                if (t) {
                    TileSideObject = t.gameObject;
                    if (!TileSideSpriteRenderer) {
                        TileSideSpriteRenderer = TileSideObject.GetComponent<SpriteRenderer>();
                        if (!IsWater && TileSideSpriteRenderer && CYEWorldController.Get().WaterRender) {
                            CYEWorldController.Get().WaterRender.AddSpriteToMirror(TileSideSpriteRenderer, null);
                        }
                    }
                    HaveTileSideSpriteRenderer = TileSideSpriteRenderer != null;
                    IsTileSideObject = true;
                }
            }
            // Water tiles may have an 'Edge' child, switched on and off in UpdateVis, and a
            // 'VisAnim' child whose sprite is mirrored and whose presence drives the alpha pulse.
            if (IsWater) {
                var t = TileSpriteObject.transform.Find("Edge");
                if (t) {
                    WaterEdge = t.gameObject;
                }
                if (WaterEdge) {
                    WaterEdgeSpriteRenderer = WaterEdge.GetComponent<SpriteRenderer>();
                }
                {
                    t = TileSpriteObject.transform.Find("VisAnim");
                    if (t) {
                        WaterVisAnimSpriteRender = t.GetComponent<SpriteRenderer>();
                        if (WaterVisAnimSpriteRender && CYEWorldController.Get().WaterRender) {
                            CYEWorldController.Get().WaterRender.AddSpriteToMirror(WaterVisAnimSpriteRender, null);
                        }
                    }
                }
            }
            // Tiles that cannot morph never show ownership grass, so all three grass groups are
            // hidden.
            if (!IsMorphable) {
                {
                    var t = TileSpriteObject.transform.Find("GrassGeneria");
                    if (t && t.gameObject.GetActive()) {
                        t.gameObject.SetActive(false);
                    }
                }
                {
                    var t = TileSpriteObject.transform.Find("GrassBarbs");
                    if (t && t.gameObject.GetActive()) {
                        t.gameObject.SetActive(false);
                    }
                }
                {
                    var t = TileSpriteObject.transform.Find("GrassNone");
                    if (t && t.gameObject.GetActive()) {
                        t.gameObject.SetActive(false);
                    }
                }
            } else if (IsMorphable) {
                {
                    var t = TileSpriteObject.transform.Find("GrassGeneria");
                    if (t && t.gameObject.GetActive()) {
                        // The story map removes the grass groups entirely, which leaves IsGrass
                        // false.
                        if (CYEWorldController.IsStoryMap) {
                            Destroy(t.gameObject);
                        } else {
                            // The first renderer returned for the group is its full grass layer;
                            // the rest are partial tufts, kept in order together with their
                            // starting sprites.
                            var index = 0;
                            foreach (var sr in t.GetComponentsInChildren<SpriteRenderer>(true)) {
                                GrassRenderers.Add(sr);
                                DefaultGrassSprites.Add(sr.sprite);
                                if (index != 0) {
                                    GeneriaGrassRenderers.Add(sr);
                                    DefaultGeneriaGrassSprites.Add(sr.sprite);
                                } else {
                                    GeneriaFullGrassRenderer = sr;
                                    DefaultGeneriaFullGrassSprite = sr.sprite;
                                }
                                ++index;
                            }
                        }
                    }
                }
                {
                    var t = TileSpriteObject.transform.Find("GrassBarbs");
                    if (t && t.gameObject.GetActive()) {
                        if (CYEWorldController.IsStoryMap) {
                            Destroy(t.gameObject);
                        } else {
                            var index = 0;
                            foreach (var sr in t.GetComponentsInChildren<SpriteRenderer>(true)) {
                                GrassRenderers.Add(sr);
                                DefaultGrassSprites.Add(sr.sprite);
                                if (index != 0) {
                                    BarbarianGrassRenderers.Add(sr);
                                    DefaultBarbarianGrassSprites.Add(sr.sprite);
                                } else {
                                    BarbarianFullGrassRenderer = sr;
                                    DefaultBarbarianFullGrassSprite = sr.sprite;
                                }
                                ++index;
                            }
                        }
                    }
                }
                {
                    var t = TileSpriteObject.transform.Find("GrassNone");
                    if (t && t.gameObject.GetActive()) {
                        if (CYEWorldController.IsStoryMap) {
                            Destroy(t.gameObject);
                        } else {
                            var index = 0;
                            foreach (var sr in t.GetComponentsInChildren<SpriteRenderer>(true)) {
                                GrassRenderers.Add(sr);
                                DefaultGrassSprites.Add(sr.sprite);
                                if (index != 0) {
                                    NoneGrassRenderers.Add(sr);
                                    DefaultNoneGrassSprites.Add(sr.sprite);
                                } else {
                                    NoneFullGrassRenderer = sr;
                                    DefaultNoneFullGrassSprite = sr.sprite;
                                }
                                ++index;
                            }
                        }
                    }
                }
                // Stores each grass renderer's CYEEnableForSpecificPlayer, Animator and
                // CYESpriteAnimator at matching indexes; where both animators exist, the
                // Animator's first clip is loaded into the sprite animator and the Animator is
                // switched off, so only the sprite animator plays.
                GrassSpriteAnimatiors.Clear();
                foreach (var gr in GrassRenderers) {
                    EnableForSpecificPlayerInGrassRenderers.Add(gr.GetComponent<CYEEnableForSpecificPlayer>());
                    var ani = gr.GetComponent<Animator>();
                    GrassAnimators.Add(ani);
                    GrassSpriteAnimatiors.Add(gr.GetComponent<CYESpriteAnimator>());
                    var grass = GrassSpriteAnimatiors[GrassSpriteAnimatiors.Count - 1];
                    if (grass && ani) {
                        grass.Initialize();
                        foreach (var clip in ani.runtimeAnimatorController.animationClips) {
                            grass.LoadFromClip(clip, false);
                            break;
                        }
                        ani.enabled = false;
                    }
                }
                IsGrass = GrassRenderers.Count > 0;
            }
            // 'Mirror' holds the water reflection renderer; it is switched off when there is no
            // CYEWaterRender.
            MirrorTransform = TileSpriteObject.transform.FindChild("Mirror");
            if (MirrorTransform && !CYEWaterRender.Get()) {
                MirrorTransform.gameObject.SetActive(false);
            }
            {
                // Stores the child's resting Y for the reflection maths in UpdateVis, then flips
                // it upside down and hides it.
                var t = TileSpriteObject.transform.Find("SpriteToMirror");
                if (t) {
                    SpriteToMirror = t.gameObject.GetComponent<SpriteRenderer>();
                    DefaultSpriteToMirrorYPos = SpriteToMirror.transform.localPosition.y;
                    SpriteToMirror.transform.localScale = new Vector3(SpriteToMirror.transform.localScale.x, -SpriteToMirror.transform.localScale.y, SpriteToMirror.transform.localScale.z);
                    SpriteToMirror.enabled = false;
                    haveSpriteToMirror = true;
                }
            }
        }
        AllSorters = GetComponentsInChildren<CYESpriteSorter>();
    }
    /// <summary>
    /// Adds the node at most once per enable; IsInManager is set even when no manager exists, so
    /// this enable will not try again later.
    /// </summary>
    private void OnEnable()
    {
        if (!IsInManager) {
            if (CYETilesManager.Get()) {
                CYETilesManager.Get().AddTileController(MeInManager);
            }
            IsInManager = true;
        }
    }
    /// <summary>
    /// Removes the node only if OnEnable marked it as added.
    /// </summary>
    private void OnDisable()
    {
        if (IsInManager) {
            if (CYETilesManager.Get()) {
                CYETilesManager.Get().RemoveTileController(MeInManager);
            }
            IsInManager = false;
        }
    }
    /// <summary>
    /// Looks up the neighbours by TileIndex, builds the morphing overlay for morphable tiles and
    /// shows the sprite that matches the owner.
    /// </summary>
    private void Start()
    {
        // Snaps again in case the tile was moved after Awake.
        gameObject.transform.position = new Vector3(Mathf.Round(gameObject.transform.position.x * 2f) * 0.5f, Mathf.Round(gameObject.transform.position.y * 2f) * 0.5f, 0);
        var renderer = TileSpriteObject.GetComponent<SpriteRenderer>();
        if (IsMorphable) {
            // The overlay copies the tile's sprite, transform and sorting layer, sits one order
            // above, starts hidden and uses the default gameplay material; UpdateVis shows it once
            // morph progress passes 0.01.
            MorphingGameObject = new GameObject("MorphingGameObject");
            MorphingGameObject.transform.position = gameObject.transform.position;
            MorphingGameObject.transform.rotation = gameObject.transform.rotation;
            MorphingGameObject.transform.parent = gameObject.transform;
            HaveMorphingRenderer = true;
            MorphingRenderer = MorphingGameObject.AddComponent<SpriteRenderer>();
            MorphingRenderer.sprite = renderer.sprite;
            MorphingRenderer.sortingOrder = renderer.sortingOrder + 1;
            MorphingRenderer.sortingLayerName = renderer.sortingLayerName;
            MorphingRenderer.sortingLayerID = renderer.sortingLayerID;
            CYEWorldController.Get().SetNewSharedMaterial(MorphingRenderer, CYEMainConfig.Get().GameplaySettings.OurDefaultMaterial);
            MorphingRenderer.enabled = false;
            MorphingRenderer.useLightProbes = true;
            MorphingRenderer.reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
            MorphingColorMultiplierID = Shader.PropertyToID("_ColorMultiplier");
        }
        // Tiles directly below and above in the grid; null at the map border, which HaveLowerTile
        // and HaveHigherTile record.
        LowerTile = CYEWorldController.Get().GetTileAtIndex((int)TileIndex.x, (int)TileIndex.y - 1);
        HaveLowerTile = LowerTile != null;
        HigherTile = CYEWorldController.Get().GetTileAtIndex((int)TileIndex.x, (int)TileIndex.y + 1);
        HaveHigherTile = HigherTile != null;
        // Shows the owner's sprite and keeps it as CurrentTileSprite; any other owner value leaves
        // the sprite as it was.
        switch (Player) {
            case CYE_PLAYER.PLAYER1:
                renderer.sprite = CurrentTileSprite = Player1Sprite;
                break;
            case CYE_PLAYER.PLAYER2:
                renderer.sprite = CurrentTileSprite = Player2Sprite;
                break;
            case CYE_PLAYER.NONE:
                renderer.sprite = CurrentTileSprite = NoneSprite;
                break;
            case CYE_PLAYER.NEUTRAL:
                renderer.sprite = CurrentTileSprite = NeutralSprite;
                break;
        }
    }
    /// <summary>
    /// Gives at most one of the two squads a talk cloud. With no clouds either squad is chosen at
    /// random (Range(0, 2) returns 0 or 1); if one squad's cloud has 0.2 or less of its lifetime
    /// left and the other has none, the other squad speaks; otherwise nothing spawns. The cloud
    /// appears at the squad's average people position plus the prefab offset and is parented to the
    /// squad.
    /// </summary>
    public void SpawnTalkClouds(CYESquadController scontr1, CYESquadController scontr2)
    {
        var spawnTalkCloud = 0;
        if (!scontr1.TalkCloud && !scontr2.TalkCloud) {
            if (UnityEngine.Random.Range(0, 2) == 0) {
                spawnTalkCloud = 1;
            } else {
                spawnTalkCloud = 2;
            }
        } else if (scontr1.TalkCloud && scontr1.TalkCloud.CloudLifeTime <= 0.2f && !scontr2.TalkCloud) {
            spawnTalkCloud = 2;
        } else if (!scontr1.TalkCloud && scontr2.TalkCloud && scontr2.TalkCloud.CloudLifeTime <= 0.2f) {
            spawnTalkCloud = 1;
        }
        if (spawnTalkCloud == 1) {
            scontr1.TalkCloud = Instantiate(CYEMainConfig.Get().GraphicsSettings.SquadTalkCloud, scontr1.AvargePeoplePosition + CYEMainConfig.Get().GraphicsSettings.SquadTalkCloud.CloudOffset, Quaternion.identity) as CYESquadTalkCloud;
            scontr1.TalkCloud.transform.parent = scontr1.transform;
        } else if (spawnTalkCloud == 2) {
            scontr2.TalkCloud = Instantiate(CYEMainConfig.Get().GraphicsSettings.SquadTalkCloud, scontr2.AvargePeoplePosition + CYEMainConfig.Get().GraphicsSettings.SquadTalkCloud.CloudOffset, Quaternion.identity) as CYESquadTalkCloud;
            scontr2.TalkCloud.transform.parent = scontr2.transform;
        }
    }

    /// <summary>
    /// One logic step, in order: count live squads, settle a meeting of two squads (merge, dragon
    /// rules, combat start and stop) or a lone squad's claim, add or drain MorphProgress from every
    /// source and change the owner at 1, tick combat, ease the sprite's sinking and pick the fight
    /// effect. DuringMorph, DuringCombat and LastMorphingSquad carry over between calls.
    /// </summary>
    public void UpdateTile()
    {
        IsSomeProgress = false;
        CYESquadController firstSquad = null;
        var squadsAliveCount = 0;
        // A squad counts as alive when its active plus inactive HP is above zero; the first such
        // squad is the candidate for a lone-squad claim.
        foreach (var squad in SquadsList) {
            if (squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue > 0f) {
                if (!firstSquad) {
                    firstSquad = squad;
                }
                squadsAliveCount++;
            }
        }
        WasJustJoinNoneSquad = false;
        if (!CYEWorldController.IsStoryMap && squadsAliveCount == 2) { // Morph squad if two squads
            // The pair is always the first two entries of Squads; the story map never runs this
            // branch.
            var squadA = Squads[0];
            var squadB = Squads[1];
            var dragonA = squadA.ThisDragon;
            var dragonB = squadB.ThisDragon;
            // A NONE squad meeting a squad without a dragon: if the other squad already owns the
            // tile, or the tile is NEUTRAL, the NONE squad is absorbed; otherwise the other squad
            // starts claiming the tile. In both cases one of them may speak.
            if (squadA.Player == CYE_PLAYER.NONE && !dragonA && !dragonB) {
                if ((squadB.Player == Player) || (Player == CYE_PLAYER.NEUTRAL)) {
                    LastMorphedToAnotherSquad = squadB;
                    LastMorphedToAnotherSquad.PreviousSquadType = squadA.SquadType;
                    // With networking the join is done here only when the local net player is not
                    // the tile's owner, and is sent on through JoinSquad; without networking it
                    // always happens.
                    if (!CYENetArmyController.Get() || CYENetArmyController.Get().Player != Player) {
                        if (CYENetArmyController.Get()) {
                            CYENetArmyController.Get().JoinSquad(squadA, squadB);
                        }
                        squadA.JoinToSquad(squadB);
                        WasJustJoinNoneSquad = true;
                    }
                } else {
                    // A squad held by a blocking distant attack cannot claim the tile.
                    if (squadB.IsUnderBlockingDistantAttack()) {
                        LastMorphingSquad = null;
                    } else if (LastMorphingSquad != squadB.gameObject) {
                        LastMorphingSquad = squadB;
                        if (!DuringMorph) {
                            DuringMorph = true;
                            MorphingPlayer = squadB.Player;
                        }
                    }
                }
                SpawnTalkClouds(squadA, squadB);
            } else if (squadB.Player == CYE_PLAYER.NONE && !dragonA && !dragonB) {
                // Same handling with the roles of the two squads swapped.
                if ((squadA.Player == Player) || (Player == CYE_PLAYER.NEUTRAL)) {
                    LastMorphedToAnotherSquad = squadA;
                    LastMorphedToAnotherSquad.PreviousSquadType = squadB.SquadType;
                    if (!CYENetArmyController.Get() || CYENetArmyController.Get().Player != Player) {
                        if (CYENetArmyController.Get()) {
                            CYENetArmyController.Get().JoinSquad(squadB, squadA);
                        }
                        squadB.JoinToSquad(squadA);
                        WasJustJoinNoneSquad = true;
                    }
                } else {
                    if (squadA.IsUnderBlockingDistantAttack()) {
                        LastMorphingSquad = null;
                    } else if (LastMorphingSquad != squadA.gameObject) {
                        LastMorphingSquad = squadA;
                        if (!DuringMorph) {
                            DuringMorph = true;
                            MorphingPlayer = squadA.Player;
                        }
                    }
                }
                SpawnTalkClouds(squadA, squadB);
            } else if ((dragonA && ((dragonA.TakeOverBySquadDuringRegeneration && dragonA.IsDuringRegeneration) ||
                dragonA.IsExhausted ||
                (dragonA.HasDistantTarget &&
                dragonA.BaitSquadType.Contains(squadB.SquadType) &&
                (dragonA.EatBaitPriority < dragonA.DistantAttackSquadsPriority ||
                dragonA.EatBaitPriority < dragonA.FollowBaitPriority)))) ||
                (dragonB && ((dragonB.TakeOverBySquadDuringRegeneration && dragonB.IsDuringRegeneration) ||
                (dragonB.IsExhausted ||
                (dragonB.HasDistantTarget &&
                dragonB.BaitSquadType.Contains(squadA.SquadType) &&
                (dragonB.EatBaitPriority < dragonB.DistantAttackSquadsPriority ||
                dragonB.EatBaitPriority < dragonB.FollowBaitPriority))))
                )) {
                // A dragon that is regenerating and can be taken over, is exhausted, or is busy
                // with a distant target while the other squad is bait of lower priority does not
                // fight: combat stops, and for a regenerating dragon the other squad claims the
                // tile; once regeneration is over the claim is dropped and MorphingPlayer returns
                // to the dragon's side.
                if (DuringCombat) {
                    squadA.OnFinishCombat();
                    squadB.OnFinishCombat();
                }
                DuringCombat = false;
                CombatTimer = 0f;
                if (dragonA && dragonA.TakeOverBySquadDuringRegeneration) {
                    if (dragonA.IsDuringRegeneration) {
                        LastMorphingSquad = squadB;
                        if (!DuringMorph) {
                            DuringMorph = true;
                            MorphingPlayer = squadB.Player;
                        }
                    } else {
                        DuringMorph = false;
                        LastMorphingSquad = null;
                        MorphingPlayer = squadA.Player;
                    }
                }
                if (dragonB && dragonB.TakeOverBySquadDuringRegeneration) {
                    if (dragonB.IsDuringRegeneration) {
                        LastMorphingSquad = squadA;
                        if (!DuringMorph) {
                            DuringMorph = true;
                            MorphingPlayer = squadA.Player;
                        }
                    } else {
                        DuringMorph = false;
                        LastMorphingSquad = null;
                        MorphingPlayer = squadB.Player;
                    }
                }
            } else if (((dragonA && (!dragonA.OwnerSquad || CYEWorldController.Get().GetTileControllerAt(dragonA.OwnerSquad.AvargePeoplePosition) !=
                    dragonA.OwnerSquad.SquadTile || dragonA.IsDuringFly)) ||
                    (dragonB && (!dragonB.OwnerSquad || CYEWorldController.Get().GetTileControllerAt(dragonB.OwnerSquad.AvargePeoplePosition) !=
                    dragonB.OwnerSquad.SquadTile || dragonB.IsDuringFly)))) {
                // A dragon whose owner squad is gone, off its own tile or flying does not fight
                // here either; the current claim is cancelled when it belongs to a side other than
                // the dragon owner's.
                if (LastMorphingSquad) {
                    if (((dragonA && dragonA.OwnerSquad && dragonA.OwnerSquad.Player !=
                        LastMorphingSquad.Player) ||
                        (dragonB && dragonB.OwnerSquad && dragonB.OwnerSquad.Player !=
                        LastMorphingSquad.Player))) {
                        LastMorphingSquad = null;
                    }
                }
            } else if (!DuringCombat || !squadA.IsDuringCombat || !squadB.IsDuringCombat) {
                // Reached unless the tile and both squads are already fighting. Combat needs
                // opposing players or a squad allowed to melee its own side: a running combat with
                // an emptied squad is closed; otherwise both squads are asked to begin,
                // DuringCombat follows whether either actually entered combat, and the timer
                // restarts only on the switch into combat.
                if (squadA.Player != squadB.Player || squadA.CanMeleeWithHis || squadB.CanMeleeWithHis) {
                    if ((DuringCombat || squadA.IsDuringCombat || squadB.IsDuringCombat) &&
                        (squadA.People.Count <= 0 || squadB.People.Count <= 0)) {
                        DuringCombat = false;
                        CombatTimer = 0f;
                        squadA.OnFinishCombat();
                        squadB.OnFinishCombat();
                    } else if (squadA.People.Count > 0 && squadB.People.Count > 0) {
                        squadA.OnBeginCombat();
                        squadB.OnBeginCombat();
                        if (squadA.IsDuringCombat || squadB.IsDuringCombat) {
                            if (!DuringCombat) {
                                CombatTimer = 0f;
                            }
                            DuringCombat = true;
                        } else {
                            DuringCombat = false;
                            CombatTimer = 0f;
                        }
                    }
                }
            }
        } else { // Morph squad if one squad
            // Reached on the story map or when the live count is not two, so combat timing
            // restarts.
            CombatTimer = 0f;
            if (squadsAliveCount == 1 && firstSquad) {
                var isCanToMorph = false;
                var aliveSquad = firstSquad;
                // Outside the story map a lone squad first leaves combat, and it cannot claim
                // while under a blocking distant attack, while it is a regenerating dragon that
                // can be taken over, while firing its active distant attack, or while its helper
                // booster is boosting; each of these also clears the current claim.
                if (!CYEWorldController.IsStoryMap) {
                    if (DuringCombat || aliveSquad.IsDuringCombat) {
                        aliveSquad.OnFinishCombat();
                    }
                    var dragon = aliveSquad.ThisDragon;
                    if (aliveSquad.IsUnderBlockingDistantAttack() ||
                        (dragon && dragon.TakeOverBySquadDuringRegeneration && dragon.IsDuringRegeneration)) {
                        LastMorphingSquad = null;
                    } else {
                        var cda = aliveSquad.GetActiveDistantAttacks();
                        if (cda && cda.IsDuringDistantAttack()) {
                            LastMorphingSquad = null;
                        } else {
                            var cb = aliveSquad.HelperBooster;
                            if (cb && cb.IsDuringBoosting()) {
                                LastMorphingSquad = null;
                            } else {
                                isCanToMorph = true;
                            }
                        }
                    }
                } else {
                    isCanToMorph = true;
                }
                // A new claimant from another side starts a morph against a non-neutral tile; a
                // squad of the owner's side, or a neutral one, only takes over LastMorphingSquad
                // of a morph already running, and the morph step below then drains that progress.
                if (isCanToMorph && LastMorphingSquad != aliveSquad) {
                    if ((aliveSquad.Player != Player) && (Player != CYE_PLAYER.NEUTRAL) && (aliveSquad.Player != CYE_PLAYER.NEUTRAL)) {
                        LastMorphingSquad = aliveSquad;
                        if (!DuringMorph) {
                            DuringMorph = true;
                            MorphingPlayer = aliveSquad.Player;
                        }
                    } else if (DuringMorph) {
                        LastMorphingSquad = aliveSquad;
                    }
                }
            }
            DuringCombat = false;
        }
        var ourBuilding = Building != null;
        if (IsMorphable) { // Morph tile with morphing squads
            // True when Squads holds exactly one entry and it has active people.
            var isJustOneSquad = false;
            if (Squads.Count == 1 && Squads[0].ActiveCount > 0f) {
                isJustOneSquad = true;
            }
            // An owned tile without a building that has lost its link to its owner's buildings
            // starts morphing on its own while the cut-off controller is active.
            var cutOffMorpher = CYECutOffMorphController.Get();
            var isCanToCutOff = false;
            if (!ourBuilding) {
                if (Player == CYE_PLAYER.PLAYER1 || Player == CYE_PLAYER.PLAYER2) {
                    if (cutOffMorpher.isActiveAndEnabled && !hasConnectionWithBuilding) {
                        isCanToCutOff = true;
                        DuringMorph = true;
                    }
                }
            }
            // Only the first item here with a HelperDummy counts: it sets the speed and the
            // player. It starts a morph toward the dummy's owner when the tile belongs to someone
            // else and there is no squad, not exactly one active squad, or the one squad is the
            // dummy owner's.
            var nearbyItems = CYEWorldController.Get().GetItemsAt(transform.position);
            var morphingSpeedPerSingleItem = 0f;
            var isCanToMorphByDummy = false;
            var morphingPlayerByDummy = MorphingPlayer;
            if (nearbyItems != null && nearbyItems.Count > 0) {
                foreach (var nearbyItem in nearbyItems) {
                    var dummy = nearbyItem.HelperDummy;
                    if (dummy) {
                        morphingSpeedPerSingleItem = dummy.MorphingSpeedPerSingleItem;
                        morphingPlayerByDummy = dummy.HelperItem.OwnerPlayer;
                        if (dummy.HelperItem.OwnerPlayer != Player) {
                            if (Squads.Count == 0 || !isJustOneSquad || (Squads.Count == 1 &&
                                Squads[0].Player == dummy.HelperItem.OwnerPlayer)) {
                                DuringMorph = true;
                                isCanToMorphByDummy = true;
                            }
                        }
                        break;
                    }
                }
            }
            var isUnguardedVillage = false;
            var isUnlockedStoryMapArea = IsUnlockedStoryMapArea;
            var isStoryMapArea_IsUnlockedByOtherOne = false;
            var storyMapTileMorphSpeed = 0.1f;
            // Story map speed for unlocked areas comes from the story map controller while it has
            // a current squad, otherwise 0.1 per second.
            if (CYEWorldController.IsStoryMap) {
                if (CYEWorldController.Get().StoryMapController.CurrentSquad) {
                    storyMapTileMorphSpeed = CYEWorldController.Get().StoryMapController.UnlocekdAreaTileMorphSpeed;
                }
                // An unlocked area not yet owned by PLAYER1 morphs only when one of its eight
                // neighbours belongs to PLAYER1, is past 0.35 of its own morph, or holds a won
                // story battle, and when its own story battle, if any, has been won. Setting i and
                // j to 2 ends both loops at the first match.
                if (IsUnlockedStoryMapArea && Player != CYE_PLAYER.PLAYER1) {
                    var isWon = false;
                    for (var i = -1; i <= +1; ++i) {
                        for (var j = -1; j <= +1; ++j) {
                            if (i == 0 && j == 0) continue;
                            var tile = CYEWorldController.Get().GetTileControllerAt(transform.position + new Vector3(i, j, 0f));
                            if (tile && tile.gameObject && tile != gameObject) {
                                var isOurTile = tile.Player == CYE_PLAYER.PLAYER1;
                                isWon = (tile.StoryBattle && tile.StoryBattle.isActiveAndEnabled &&
                                    tile.StoryBattle.BattleState != null && tile.StoryBattle.BattleState.WasWon);
                                if (isOurTile || (((tile.DuringMorph && (tile.MorphProgress > 0.35f)) || isWon))) {
                                    isStoryMapArea_IsUnlockedByOtherOne = true;
                                    i = j = +2;
                                    break;
                                }
                            }
                        }
                    }
                    isWon = (StoryBattle && StoryBattle.isActiveAndEnabled &&
                        StoryBattle.BattleState != null && StoryBattle.BattleState.WasWon);
                    if ((StoryBattle && !isWon) ||
                        !isStoryMapArea_IsUnlockedByOtherOne) {
                        isUnlockedStoryMapArea = false;
                    }
                }
                // An unguarded village is taken by squads like a battle map tile, not by
                // unlocking.
                if (CYEWorldController.IsStoryMap && StoryBattleOnTile && StoryBattleOnTile.IsVillage &&
                    StoryBattleOnTile.Village && !StoryBattleOnTile.Village.IsGuarded) {
                    isUnguardedVillage = true;
                    isUnlockedStoryMapArea = false;
                }
            }
            // An unlocked area morphs by itself, with no squad driving it.
            if (isUnlockedStoryMapArea && Player != CYE_PLAYER.PLAYER1) {
                DuringMorph = true;
                LastMorphingSquad = null;
            }
            if (DuringMorph) {
                // On the story map only unguarded villages and unlocked areas move their progress;
                // other story tiles keep DuringMorph without any change in progress.
                if (!CYEWorldController.IsStoryMap || isUnguardedVillage || isUnlockedStoryMapArea) {
                    // Progress grows only while something drives it and no combat runs; otherwise
                    // it falls at TileMorphingProgressFalldownTimeMult per second. Each source
                    // below adds its own rate, lifted to MinimumTileTakeOverSpeed when positive,
                    // and the last source applied decides the new owner.
                    if (((isCanToCutOff || isCanToMorphByDummy || LastMorphingSquad) && !DuringCombat) || isUnlockedStoryMapArea) {
                        var morpherNewPlayer = Player;
                        var cutOffMorphingSpeed = 0f;
                        var cutOffMorphingProgress = 0f;
                        if (!hasConnectionWithBuilding) {
                            // Near the owner's buildings cut-off speed shrinks: at distance 25 it
                            // is halved (25 / 50).
                            var distSpeedMult = 1f;
                            if (cutOffMorpher.MorphSpeedByDistanceToMyBuilding && DistanceToMyClosestBuilding < 50f) {
                                distSpeedMult *= DistanceToMyClosestBuilding / 50f;
                            }
                            if (cutOffMorpher && cutOffMorpher.isActiveAndEnabled) {
                                cutOffMorphingSpeed = cutOffMorpher.CutOffMorphingSpeed;
                            }
                            cutOffMorphingProgress = cutOffMorphingSpeed * distSpeedMult;
                        }
                        var resourceSpeedMult = 1f;
                        if (Resource) {
                            resourceSpeedMult = Resource.MorphingSpeedPerPerson;
                        }
                        if (isCanToMorphByDummy) {
                            // A dummy with MorphingSpeedPerSingleItem 4 gives 1 / 4 = 0.25 per
                            // second, about four seconds to a full take-over before the
                            // minimum-speed lift.
                            var morphingProgressDelta = 1f / morphingSpeedPerSingleItem * resourceSpeedMult;
                            if (morphingProgressDelta > 0f) {
                                morphingProgressDelta = Mathf.Max(morphingProgressDelta, CYEMainConfig.Get().GameplaySettings.MinimumTileTakeOverSpeed);
                            }
                            MorphProgress += morphingProgressDelta * Time.deltaTime;
                            morpherNewPlayer = morphingPlayerByDummy;
                            MorphingPlayer = morpherNewPlayer;
                        }
                        if (isUnlockedStoryMapArea) {
                            var morphingProgressDelta = storyMapTileMorphSpeed;
                            if (morphingProgressDelta > 0f) {
                                morphingProgressDelta = Mathf.Max(morphingProgressDelta, CYEMainConfig.Get().GameplaySettings.MinimumTileTakeOverSpeed);
                            }
                            MorphProgress += morphingProgressDelta * Time.deltaTime;
                            morpherNewPlayer = CYE_PLAYER.PLAYER1;
                            MorphingPlayer = morpherNewPlayer;
                        }
                        if (isCanToCutOff) {
                            var morphingProgressDelta = cutOffMorphingProgress * resourceSpeedMult;
                            if (morphingProgressDelta > 0f) {
                                morphingProgressDelta = Mathf.Max(morphingProgressDelta, CYEMainConfig.Get().GameplaySettings.MinimumTileTakeOverSpeed);
                            }
                            MorphProgress += morphingProgressDelta * Time.deltaTime;
                            morpherNewPlayer = MorphingPlayerByCutOff;
                            MorphingPlayer = morpherNewPlayer;
                        }
                        if (LastMorphingSquad) {
                            // Squad-driven morph. The squad adds progress only when its side
                            // differs from the owner, agrees with any dummy here and equals
                            // MorphingPlayer; if it differs from MorphingPlayer it first drains
                            // the other side's progress, and a squad of the owner's side drains it
                            // as well.
                            var morphingSpeedPerPersonBoost = 1f;
                            if (ourBuilding) {
                                var boostBuilding = Building.HelperBoostBuilding;
                                if (boostBuilding) {
                                    morphingSpeedPerPersonBoost = boostBuilding.GetMorphingSpeedPerPersonBoost(LastMorphingSquad);
                                }
                            }
                            var morphingBoostMult = LastMorphingSquad.GetUpgradeData().MorphingSpeedMultiplier;
                            morpherNewPlayer = LastMorphingSquad.Player;
                            if (!isCanToMorphByDummy || morphingPlayerByDummy == LastMorphingSquad.Player) {
                                if (LastMorphingSquad.Player != Player &&
                                    (morphingSpeedPerSingleItem == 0f || morphingPlayerByDummy == LastMorphingSquad.Player)) {
                                    if (LastMorphingSquad.Player == MorphingPlayer) {
                                        if (LastMorphingSquad.PeopleHPSumValue > 0f) {
                                            // The rate grows with the squad's HP:
                                            // MorphingSpeedPerPerson 1, MorphingSpeedMult 0.02 and
                                            // 50 HP, with every other factor 1, give 1.0 per
                                            // second, a take-over in about one second.
                                            var morphingSpeedDelta = MorphingSpeedPerPerson * morphingSpeedPerPersonBoost * LastMorphingSquad.MorphingSpeedMult * LastMorphingSquad.PeopleHPSumValue * resourceSpeedMult * morphingBoostMult;
                                            if (morphingSpeedDelta > 0f) {
                                                morphingSpeedDelta = Mathf.Max(morphingSpeedDelta, CYEMainConfig.Get().GameplaySettings.MinimumTileTakeOverSpeed);
                                            }
                                            var addMorphingProgress = morphingSpeedDelta * Time.deltaTime;
                                            MorphProgress += addMorphingProgress;
                                            if (!MorphingSoundObject && addMorphingProgress > 0f) { // Play start morphing sound
                                                // Building captures and unguarded villages use the
                                                // building sound at volume 1 + 0.2 * HP /
                                                // PeopleCapPerSquad (50 of 100 gives 1.1); plain
                                                // tiles use 0.3 + HP / cap (0.8), and a dragon squad
                                                // gets the second tile sound when the list has more
                                                // than one.
                                                if (isUnguardedVillage || (!CYEWorldController.IsStoryMap && ourBuilding &&
                                                    Building.OwnerPlayer != MorphingPlayer && !Building.Incomplete)) {
                                                    var snd = CYESoundManager.Get().SpawnSound(CYEMainConfig.Get().AudioSettings.BuildingTakingOverSound,
                                                        transform.position, 1f + 0.2f * (LastMorphingSquad.PeopleHPSumValue /
                                                        CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad), true, true, 1f, 0f, string.Empty, true, false);
                                                    if (snd) {
                                                        MorphingSoundObject = snd.GetComponent<CYESoundObject>();
                                                    }
                                                } else if (Squads.Count > 0) {
                                                    GameObject snd = null;
                                                    if (LastMorphingSquad.ThisDragon &&
                                                        CYEMainConfig.Get().AudioSettings.TileTakingOverSounds.Length > 1) {
                                                        snd = CYESoundManager.Get().SpawnSound(CYEMainConfig.Get().AudioSettings.TileTakingOverSounds[1],
                                                            transform.position,
                                                            0.3f + 1f * (LastMorphingSquad.PeopleHPSumValue /
                                                                CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad),
                                                            true, true, 1f, 0f, string.Empty, true, false);
                                                    } else {
                                                        snd = CYESoundManager.Get().SpawnRandomSound(CYEMainConfig.Get().AudioSettings.TileTakingOverSounds,
                                                            transform.position, 0.3f + 1f * (LastMorphingSquad.PeopleHPSumValue /
                                                            CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad), true, true, 1f, 0f, string.Empty, true, false);
                                                    }
                                                    if (snd) {
                                                        MorphingSoundObject = snd.GetComponent<CYESoundObject>();
                                                    }
                                                }
                                                // Keeps the fade check below from firing in the same
                                                // step the sound starts.
                                                PrevMorphProgress = MorphProgress;
                                            } else if (MorphingSoundObject && addMorphingProgress > 0f) {
                                                if (isUnguardedVillage || (!CYEWorldController.IsStoryMap && ourBuilding
                                                    && !Building.IsTentBuilding && Building.OwnerPlayer != MorphingPlayer && !Building.Incomplete)) {
                                                    MorphingSoundObject.SetVolume(1f + 0.2f * (LastMorphingSquad.PeopleHPSumValue /
                                                        CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad));
                                                    if (!LastMorphingSquad.IsUnderBlocking()) {
                                                        LastMorphingSquad.SetCombatForAllPeople(true);
                                                    }
                                                } else if (Squads.Count > 0) {
                                                    CYESquadController fromSquad = null;
                                                    CYESquadController toSquad = null;
                                                    for (var i = 0; i < Squads.Count; ++i) {
                                                        var square = Squads[i];
                                                        if (square.Player == CYE_PLAYER.NONE && square.SquadType == "Peasant") {
                                                            fromSquad = square;
                                                        } else if (square.Player != CYE_PLAYER.NONE && square.CanBeReqruited) {
                                                            toSquad = square;
                                                        }
                                                    }
                                                    MorphingSoundObject.SetVolume(0.3f + 1f * (LastMorphingSquad.PeopleHPSumValue /
                                                        CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad));
                                                    if (!LastMorphingSquad.IsUnderBlocking() && !LastMorphingSquad.IsDuringCombat) {
                                                        LastMorphingSquad.SetDigForAllPeople(true);
                                                    }
                                                    if (!(toSquad && fromSquad && Player != toSquad.Player)) {
                                                        LastMorphingSquad.PlayTileMorphingVO();
                                                    }
                                                }
                                            }
                                        } else {
                                            // A claimant with no HP left lets the progress fall.
                                            MorphProgress -= CYEMainConfig.Get().GameplaySettings.TileMorphingProgressFalldownTimeMult * Time.deltaTime;
                                        }
                                    } else {
                                        // A claimant opposing MorphingPlayer drains the existing
                                        // progress at its own rate plus the falldown; when
                                        // progress reaches 0 below, MorphingPlayer switches to
                                        // this squad.
                                        MorphProgress -= (MorphingSpeedPerPerson * LastMorphingSquad.MorphingSpeedMult * LastMorphingSquad.PeopleHPSumValue * resourceSpeedMult * morphingBoostMult + CYEMainConfig.Get().GameplaySettings.TileMorphingProgressFalldownTimeMult) * Time.deltaTime;
                                    }
                                } else {
                                    // A squad of the owner's side, or one at odds with the dummy,
                                    // pushes the progress back at its own rate plus the falldown.
                                    var falldownMultiplier = (MorphingSpeedPerPerson * morphingSpeedPerPersonBoost * LastMorphingSquad.MorphingSpeedMult * LastMorphingSquad.PeopleHPSumValue * resourceSpeedMult * morphingBoostMult + CYEMainConfig.Get().GameplaySettings.TileMorphingProgressFalldownTimeMult) * Time.deltaTime;
                                    MorphProgress -= falldownMultiplier;
                                }
                            }
                        }
                        // With a net controller the owner changes here only when the local net
                        // player is not the new owner, and a change to NONE only on the master
                        // client; otherwise progress is held at 1.
                        if (MorphProgress >= 1f) {
                            if (!CYENetArmyController.Get() || (CYENetArmyController.Get().Player != morpherNewPlayer &&
                                (morpherNewPlayer != CYE_PLAYER.NONE || PhotonNetwork.isMasterClient))) {
                                ChangePlayer(morpherNewPlayer, isUnguardedVillage);
                            } else {
                                MorphProgress = 1f;
                            }
                        }
                    } else {
                        MorphProgress -= CYEMainConfig.Get().GameplaySettings.TileMorphingProgressFalldownTimeMult * Time.deltaTime;
                    }
                    if (MorphingSoundObject && MorphProgress < PrevMorphProgress) { // Destroy morphing sound if needed
                        MorphingSoundObject.SetVolume(0f);
                        MorphingSoundObject.doFadeOut = true;
                        MorphingSoundObject = null;
                    }
                    // At 0 an opposing claimant turns the morph toward its side; with no claimant,
                    // or one of the owner's side, the morph ends.
                    if (MorphProgress <= 0f) {
                        MorphProgress = 0f;
                        if (LastMorphingSquad) {
                            if (LastMorphingSquad.Player != Player) {
                                MorphingPlayer = LastMorphingSquad.Player;
                            } else {
                                DuringMorph = false;
                                LastMorphingSquad = null;
                            }
                        } else {
                            DuringMorph = false;
                            LastMorphingSquad = null;
                        }
                    }
                }
            }
            // Remember last player of tile (the last one that was) 
            if (MorphingPlayer != Player) {
                LastMorphingPlayer = MorphingPlayer;
            }
            // Destroy morphing sound if needed
            if (LastMorphingSquad == null || Player == LastMorphingSquad.Player) { 
                if (MorphingSoundObject) {
                    MorphingSoundObject.SetVolume(0f);
                    MorphingSoundObject.doFadeOut = true;
                    MorphingSoundObject = null;
                }
            }
        }
        if (!CYEWorldController.IsStoryMap) {
            // Combat tick
            if (DuringCombat) {
                TickCombat();
            } else if (CombatParticleObject) {
                DestroyImmediate(CombatParticleObject);
                CombatParticleObject = null;
            }
            // Update dig position
            if (CYETileSubsidenceController.Get() && (TileSpriteObject != gameObject)) {
                // Target depth is the lowest of the depths that apply (water, a squad or distant
                // attack mark, a building), starting from 100 so any depth that applies wins; with
                // none the target is 0.
                var pos = TileSpriteObject.transform.localPosition;
                var depth = 100f;
                var anySubsidence = false;
                if (IsWater && depth > CYETileSubsidenceController.Get().DepthForWater) {
                    depth = CYETileSubsidenceController.Get().DepthForWater;
                    anySubsidence = true;
                }
                if (IsRealEnterable) {
                    if (SubsidenceBySquadPersons && depth > CYETileSubsidenceController.Get().DepthForSquads) {
                        depth = CYETileSubsidenceController.Get().DepthForSquads;
                        SubsidenceBySquadPersons = false;
                        anySubsidence = true;
                    }
                    if (SubsidenceByDistantAttack && depth > CYETileSubsidenceController.Get().DepthForDistantAttackArea) {
                        depth = CYETileSubsidenceController.Get().DepthForDistantAttackArea;
                        WasSubsidenceByDistantAttack = false;
                        anySubsidence = true;
                    }
                    if (BuildingOnTile && depth > CYETileSubsidenceController.Get().DepthForBuildings) {
                        depth = CYETileSubsidenceController.Get().DepthForBuildings;
                        anySubsidence = true;
                    }
                }
                if (!anySubsidence) {
                    depth = 0f;
                }
                var deltaTime = Time.deltaTime;
                // When time is paused during the first 1.5 seconds after the world woke, unscaled
                // time lets the tiles settle anyway.
                if (deltaTime <= 0f && CYEWorldController.Get().UnscaledTimeSinceAwake < 1.5f) {
                    deltaTime = Time.unscaledDeltaTime;
                }
                // Eases toward the target at MoveDownSpeed going down or MoveUpSpeed going up,
                // stopping exactly at the target.
                if (SubsidenceDeltaPos > depth) {
                    SubsidenceDeltaPos -= deltaTime * CYETileSubsidenceController.Get().MoveDownSpeed;
                    if (SubsidenceDeltaPos < depth) {
                        SubsidenceDeltaPos = depth;
                    }
                } else if (SubsidenceDeltaPos < depth) {
                    SubsidenceDeltaPos += deltaTime * CYETileSubsidenceController.Get().MoveUpSpeed;
                    if (SubsidenceDeltaPos > depth) {
                        SubsidenceDeltaPos = depth;
                    }
                }
                var waveFinalDelta = SubsidenceDeltaPos;
                if (IsWater) {
                    // Water bobs by up to 0.05 on a four-second cycle, phase-shifted by x + y so
                    // neighbouring tiles do not move in step.
                    WaterWaveTime += deltaTime * 0.25f;
                    if (WaterWaveTime > 1) {
                        WaterWaveTime--;
                    }
                    waveFinalDelta += 0.05f * Mathf.Cos((WaterWaveTime - 0.5f) * 2 * (float)Math.PI - transform.position.x - transform.position.y);
                }
                if (SubsidenceByExplodeImpact != 0.0f) {
                    // Each frame removes a Time.deltaTime share of the remaining kick.
                    SubsidenceByExplodeImpact = Mathf.Lerp(SubsidenceByExplodeImpact, 0, Time.deltaTime);
                    waveFinalDelta += SubsidenceByExplodeImpact;
                    anySubsidence = true;
                }
                pos.y = waveFinalDelta;
                TileSpriteObject.transform.localPosition = pos;
                // The morphing overlay follows the sprite so the two stay aligned.
                if (IsMorphable && MorphingGameObject) {
                    MorphingGameObject.transform.localPosition = pos;
                }
            }
        }
        if (!CYEWorldController.IsStoryMap) {
            // Check tile fight need
            var anyoneCombat = false;
            var anyoneBuildingAtAll = false;
            var squadsPeopleSum = 0f;
            // A squad building here, or standing with a dummy here, counts as fighting when its
            // first person is in combat; building an incomplete building switches to the building
            // effect.
            foreach (var squad in SquadsList) {
                if (squad.ActiveCount > 0f) {
                    var hasDummy = false;
                    var itemsHere = CYEWorldController.Get().GetItemsAt(transform.position);
                    if (itemsHere != null) {
                        foreach (var item in itemsHere) {
                            if (item && item.HelperDummy) {
                                hasDummy = true;
                                break;
                            }
                        }
                    }
                    if (squad.IsDuringBuilding || hasDummy) {
                        if (squad.People.First.Value.InCombat) {
                            anyoneCombat = true;
                            if (squad.IsDuringBuildingIncomplete) {
                                anyoneBuildingAtAll = true;
                            }
                        }
                    }
                }
                squadsPeopleSum += squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue;
            }
            // Progress happened when MorphProgress rose since the last LateUpdateTile.
            IsSomeProgress = (MorphProgress > 0f && PrevMorphProgress < MorphProgress);
            var futureEffectID = -1;
            // Effect size grows with the total HP on the tile: above 75 gives index 3, above 50
            // index 2 (60 HP gives 2), above 25 index 1, else 0.
            if (Squads.Count > 0) {
                if (DuringCombat || anyoneCombat) {
                    if (squadsPeopleSum > 75f) {
                        futureEffectID = 3;
                    } else if (squadsPeopleSum > 50f) {
                        futureEffectID = 2;
                    } else if (squadsPeopleSum > 25f) {
                        futureEffectID = 1;
                    } else {
                        futureEffectID = 0;
                    }
                }
            }
            if (futureEffectID >= 0) {
                futureEffectID = Mathf.Clamp(futureEffectID, 0, CYEMainConfig.Get().GraphicsSettings.SquadFightEffectPrefabs.Length);
                // The shown effect is replaced when its size changes, or when building starts and
                // the shown effect is not the building one.
                if (FightEffect) {
                    if (futureEffectID != CyrrentFightEffectID || (anyoneBuildingAtAll && CYEMainConfig.Get().GraphicsSettings.DuringBuildingEffectPrefab
                        && FightEffect.name.Contains(CYEMainConfig.Get().GraphicsSettings.DuringBuildingEffectPrefab.name) == false)) {
                        DestroyFightEffect();
                    }
                }
                if (!FightEffect && CYEMainConfig.Get().GraphicsSettings.SquadFightEffectPrefabs.Length > 0 &&
                    CYEMainConfig.Get().GraphicsSettings.SquadFightEffectPrefabs[futureEffectID]) {
                    CyrrentFightEffectID = futureEffectID;
                    if (anyoneBuildingAtAll && CYEMainConfig.Get().GraphicsSettings.DuringBuildingEffectPrefab) {
                        FightEffect = Instantiate(CYEMainConfig.Get().GraphicsSettings.DuringBuildingEffectPrefab,
                            transform.position, transform.rotation) as GameObject;
                    } else {
                        FightEffect = Instantiate(CYEMainConfig.Get().GraphicsSettings.SquadFightEffectPrefabs[futureEffectID],
                            transform.position, transform.rotation) as GameObject;
                    }
                    // Attached to the tile sprite 15 orders above it, so the effect sinks and
                    // sorts with the tile.
                    var ps = FightEffect.GetComponent<ParticleSystem>();
                    if (TileSpriteRender) {
                        if (ps) {
                            var particleRenderer = ps.GetComponent<ParticleSystemRenderer>();
                            if (particleRenderer) {
                                particleRenderer.sortingOrder = TileSpriteRender.sortingOrder + 15;
                            }
                        }
                        FightEffect.transform.parent = TileSpriteRender.transform;
                        FightEffect.transform.localPosition = Vector3.zero;
                    } else {
                        FightEffect.transform.parent = transform;
                    }
                }
            } else if (FightEffect) {
                DestroyFightEffect();
            }
            if (FightEffect) {
                // Glides the effect toward the tile position by 12 times the frame time each
                // frame.
                FightEffect.transform.position = Vector3.Lerp(FightEffect.transform.position, transform.position, Time.deltaTime * 12f);
            }
        }
    }
    /// <summary>
    /// Completes a take-over: ends the morph, sets owner and sprite, and when the owner really
    /// changed plays the capture or tile sound, replaces a finished building with its incomplete
    /// prefab (a tent is only destroyed) or spawns the take-over effect on a plain tile. It then
    /// tells every child the new owner, frees LastMorphingSquad from its combat and dig animations
    /// and raises PlayerChangeEvent.
    /// </summary>
    public void ChangePlayer(CYE_PLAYER newPlayer, bool isUnguardedVillage)
    {
        DuringMorph = false;
        var switched = (Player != newPlayer);
        Player = newPlayer;
        MorphProgress = 0f;
        UpdateTileSprite();
        if (switched) {
            if (isUnguardedVillage || (!CYEWorldController.IsStoryMap && Building && !Building.Incomplete)) {
                CYESoundManager.Get().SpawnRandomSound(CYEMainConfig.Get().AudioSettings.BuildingTakeOverFinishSounds,
                    transform.position, 1f, true, false, 0f, 0f, string.Empty, true, false);
                // Only the first squad of the new owner plays the capture line.
                if (SquadsList.Count > 0) {
                    foreach (var squad in SquadsList) {
                        if (squad && squad.Player == Player) {
                            squad.PlayBuildingCaptureVO();
                            break;
                        }
                    }
                }
            } else if (!WasJustJoinNoneSquad && LastMorphingSquad && Squads.Count == 1) {
                CYESoundManager.Get().SpawnRandomSound(CYEMainConfig.Get().AudioSettings.TileTakeOverFinishSounds,
                    transform.position, 0.3f + 1f * (LastMorphingSquad.PeopleHPSumValue /
                    CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad), true, false, 0f, 0f, string.Empty, true, false);
            }
            if (Building) {
                if (!Building.Incomplete) {
                    var par = Building.transform.parent;
                    var pos = Building.transform.position;
                    var prefab = Building.IncompleteBuildingPrefab;
                    var switchBack = Building.IsTentBuilding;
                    Building.DestroyBuilding();
                    if (!switchBack && prefab) {
                        var obj = Instantiate(prefab, pos, Quaternion.identity) as GameObject;
                        if (Building) {
                            obj.transform.parent = par;
                        }
                    }
                }
                if (Building) {
                    // The building, when still present, is also told the new owner.
                    Building.BroadcastMessage("SetPlayer", Player, SendMessageOptions.DontRequireReceiver);
                }
            } else if (!CYEWorldController.IsStoryMap && CYEMainConfig.Get().GraphicsSettings.TileTakeOverEffectPrefab) {
                var obj = Instantiate(CYEMainConfig.Get().GraphicsSettings.TileTakeOverEffectPrefab,
                    transform.position, transform.rotation) as GameObject;
                if (TileSpriteRender) {
                    obj.transform.parent = TileSpriteRender.transform;
                    obj.transform.localPosition = Vector3.zero;
                }
            }
        }
        // Children without a SetPlayer receiver are ignored.
        BroadcastMessage("SetPlayer", Player, SendMessageOptions.DontRequireReceiver);
        if (LastMorphingSquad) {
            if (!LastMorphingSquad.IsDuringCombat) {
                LastMorphingSquad.MovedOnSide = false;
                LastMorphingSquad.SetCombatForAllPeople(false);
            }
            LastMorphingSquad.SetDigForAllPeople(false);
        }
        LastMorphingSquad = null;
        PlayerChangeEvent?.Invoke(this, new TilePlayerChangeEvent(Player));
    }
    /// <summary>
    /// A particle effect is stopped and detached so its particles can finish, with a CYEEmoKid of
    /// TimeToDie 1.5 added to it; any other effect is destroyed at once.
    /// </summary>
    private void DestroyFightEffect()
    {
        if (FightEffect) {
            var ranParticle = FightEffect.GetComponent<ParticleSystem>();
            if (ranParticle) {
                ranParticle.Stop();
                FightEffect.transform.parent = null;
                FightEffect.AddComponent<CYEEmoKid>().TimeToDie = 1.5f;
            } else {
                Destroy(FightEffect);
            }
            FightEffect = null;
        }
    }
    /// <summary>
    /// Presentation step: redraws, ages the notification countdowns (a Notify sets 2, so the flag
    /// survives the next LateUpdateTile and clears on the second unless renewed), records positions
    /// and keeps PrevMorphProgress for the next UpdateTile.
    /// </summary>
    public void LateUpdateTile()
    {
        UpdateVis();
        if (AchievableState > 0) {
            AchievableState--;
        }
        if (ClickedWhenUnachievableState > 0) {
            ClickedWhenUnachievableState--;
        }
        if (ClickedState > 0) {
            ClickedState--;
        }
        if (SendingPeopleState > 0) {
            SendingPeopleState--;
        }
        LastPosition = Position;
        Position = transform.position;
        LocalPosition = transform.localPosition;
        if (HaveTileSpriteRender) {
            var spritePositionNow = TileSpriteRender.transform.position;
            WasSpritePositionChanged = SpritePosition != spritePositionNow;
            if (WasSpritePositionChanged) {
                SpritePosition = spritePositionNow;
                SpritePosition.y += HeightOffset;
            }
            SpriteLocalPosition = TileSpriteRender.transform.localPosition;
            SpriteLocalPosition.y += HeightOffset;
        }
        PrevMorphProgress = MorphProgress;
    }
    /// <summary>
    /// Writes into data.Ret whether any tile in the 3x3 block around this one, this tile included,
    /// is owned by data.Player, stopping at the first match.
    /// </summary>
    [UsedImplicitly]
    private void HasNeighbourTileBelongingToPlayer(HasNeighbourTileBelongingToPlayerData data)
    {
        data.Ret = false;
        for (var i = -1; i <= +1; ++i) {
            for (var j = -1; j <= +1; ++j) {
                var neighbour = CYEWorldController.Get().GetTileControllerAt(gameObject.transform.position + new Vector3(i, j, 0));
                if (neighbour && neighbour.Player == data.Player) {
                    data.Ret = true;
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Melee exchange between the first two squads, computed only on the master client once per
    /// CombatTickInterval. Each side's losses are the opponent's active count times tick power and
    /// attack, weighted by the mass-effect constant, plus a flat share of the attack; the result is
    /// lifted to a minimum, rounded to hundredths, capped at the HP left, then applied locally and
    /// sent over the network when there is a net controller.
    /// </summary>
    private void TickCombat()
    {
        if (!PhotonNetwork.isMasterClient) {
            return; // Only master client will calculate combat
        }
        var squadA = Squads[0];
        var squadB = Squads[1];
        if (squadA.ActiveCount > 0f && squadB.ActiveCount > 0f &&
            !squadA.CanMeleeWithHis && !squadB.CanMeleeWithHis) {
            var combatDeltaTimeMult = 1f;
            CombatTimer += Time.deltaTime;
            // Subtracting the interval instead of zeroing keeps leftover time, so ticks hold their
            // average rate under uneven frames.
            if (CombatTimer >= CYEMainConfig.Get().CombatSettings.CombatTickInterval * combatDeltaTimeMult) {
                CombatTimer -= CYEMainConfig.Get().CombatSettings.CombatTickInterval * combatDeltaTimeMult;
                var attackBoostPowerMult = 1f; // Boosting from defense buildings
                var attackBoostPowerMultB = 1f;
                if (BuildingOnTile) {
                    var boostBuilding = BuildingOnTile.HelperBoostBuilding;
                    if (boostBuilding) {
                        attackBoostPowerMult = boostBuilding.GetAttackMultBoost(squadA);
                        attackBoostPowerMultB = boostBuilding.GetAttackMultBoost(squadB);
                    }
                }
                var combatTickPower = CYEMainConfig.Get().CombatSettings.CombatTickPowerMultiplier;
                var massEffectPower = CYEMainConfig.Get().CombatSettings.MassEffectConst;
                var massEffectPower_Inverted = 1f - massEffectPower;
                var boostAttackA = squadA.GetUpgradeData().AttackForceMultiplier;
                var boostAttackB = squadB.GetUpgradeData().AttackForceMultiplier;
                squadA.UpdateAttackMultiplier();
                squadB.UpdateAttackMultiplier();
                // Attack is divided by the defender's melee defence when that is positive: attack
                // 1 against defence 2 gives 0.5.
                var squadAAttackMult = squadA.AttackMult * attackBoostPowerMult * boostAttackA;
                var squadBAttackMult = squadB.AttackMult * attackBoostPowerMultB * boostAttackB;
                var squadAAttackMult_lessDefenseByMelee = squadAAttackMult;
                if (squadB.MyDefenseAgainstMelee > 0f) {
                    squadAAttackMult_lessDefenseByMelee /= squadB.MyDefenseAgainstMelee;
                }
                var squadBAttackMult_lessDefenseByMelee = squadBAttackMult;
                if (squadA.MyDefenseAgainstMelee > 0f) {
                    squadBAttackMult_lessDefenseByMelee /= squadA.MyDefenseAgainstMelee;
                }
                var squadADeath = 0f;
                var squadBDeath = 0f;
                // With 20 active opponents, tick power 0.1, effective attack 0.5 and mass effect
                // 0.5: 20 * 0.1 * 0.5 * 0.5 + 0.5 * 0.5 = 0.75 losses.
                squadADeath = squadB.ActiveCount * combatTickPower * squadBAttackMult_lessDefenseByMelee * massEffectPower
                    + squadBAttackMult_lessDefenseByMelee * massEffectPower_Inverted;
                squadBDeath = squadA.ActiveCount * combatTickPower * squadAAttackMult_lessDefenseByMelee * massEffectPower
                    + squadAAttackMult_lessDefenseByMelee * massEffectPower_Inverted;
                if (squadADeath > 0) {
                    // With MinimumKillCountPerSquad 1, 0.75 becomes max(0.75, 1 + 0.1875) =
                    // 1.1875, which the next step rounds to 1.19.
                    squadADeath = Mathf.Max(squadADeath, CYEMainConfig.Get().GameplaySettings.MinimumKillCountPerSquad + squadADeath * 0.25f);
                }
                if (squadBDeath > 0) {
                    squadBDeath = Mathf.Max(squadBDeath, CYEMainConfig.Get().GameplaySettings.MinimumKillCountPerSquad + squadBDeath * 0.25f);
                }
                squadADeath = Mathf.Round(squadADeath * combatDeltaTimeMult * 100f) / 100f;
                squadBDeath = Mathf.Round(squadBDeath * combatDeltaTimeMult * 100f) / 100f;
                // Uncapped values go to KillPeople next to the capped ones.
                var squadADeathOrig = squadADeath;
                var squadBDeathOrig = squadBDeath;
                squadADeath = Mathf.Min(squadADeath, squadA.PeopleHPSumValue);
                squadBDeath = Mathf.Min(squadBDeath, squadB.PeopleHPSumValue);
                // A negative melee defence means the squad takes no losses; a squad with a blocked
                // attack deals none.
                if (squadA.MyDefenseAgainstMelee < 0f) {
                    squadADeath = 0f;
                }
                if (squadB.MyDefenseAgainstMelee < 0f) {
                    squadBDeath = 0f;
                }
                if (squadA.IsAttackBlocked) {
                    squadBDeath = 0f;
                }
                if (squadB.IsAttackBlocked) {
                    squadADeath = 0f;
                }
                // Records the squad that struck last for each player: that player's own squad, or
                // a NONE squad fighting the other side.
                if (((squadA.Player == CYE_PLAYER.PLAYER1)) ||
                    ((squadA.Player == CYE_PLAYER.NONE) && (squadB.Player != CYE_PLAYER.PLAYER1))) {
                    CYEWorldController.Get().FinalStrikeSquadForPlayer1 = squadA;
                } else if (((squadA.Player == CYE_PLAYER.PLAYER2)) ||
                    ((squadA.Player == CYE_PLAYER.NONE) && (squadB.Player != CYE_PLAYER.PLAYER2))) {
                    CYEWorldController.Get().FinalStrikeSquadForPlayer2 = squadA;
                }
                if (((squadB.Player == CYE_PLAYER.PLAYER1)) ||
                    ((squadB.Player == CYE_PLAYER.NONE) && (squadA.Player != CYE_PLAYER.PLAYER1))) {
                    CYEWorldController.Get().FinalStrikeSquadForPlayer1 = squadB;
                } else if (((squadB.Player == CYE_PLAYER.PLAYER2)) ||
                    ((squadB.Player == CYE_PLAYER.NONE) && (squadA.Player != CYE_PLAYER.PLAYER2))) {
                    CYEWorldController.Get().FinalStrikeSquadForPlayer2 = squadB;
                }
                // Kills are credited to the opponent's player and squad type, but not for NONE
                // losses or fights within one side.
                if (squadADeath > 0f && squadA.Player != squadB.Player &&
                    squadA.Player != CYE_PLAYER.NONE) {
                    CYEWorldController.Get().UpdateKillStatistics(squadB.Player, squadB.SquadType, squadADeath, this, false);
                }
                if (squadBDeath > 0f && squadB.Player != squadA.Player &&
                    squadB.Player != CYE_PLAYER.NONE) {
                    CYEWorldController.Get().UpdateKillStatistics(squadA.Player, squadA.SquadType, squadBDeath, this, false);
                }
                if (CYENetArmyController.Get()) {
                    // A lethal loss is rounded up before it is sent over the network.
                    if (squadADeath >= squadA.PeopleHPSumValue) {
                        squadADeath = Mathf.Ceil(squadADeath);
                    }
                    if (squadBDeath >= squadB.PeopleHPSumValue) {
                        squadBDeath = Mathf.Ceil(squadBDeath);
                    }
                    CYENetArmyController.Get().KillPeople(squadA.NetID, squadADeath, squadADeathOrig, true);
                    CYENetArmyController.Get().KillPeople(squadB.NetID, squadBDeath, squadBDeathOrig, true);
                }
                squadA.KillPeople(squadADeath, squadADeathOrig, true, false, -666f, -666f, true, squadB.ThisIsDragon);
                squadB.KillPeople(squadBDeath, squadBDeathOrig, true, false, -666f, -666f, true, squadA.ThisIsDragon);
            }
            // Attack multipliers are reset on every call, tick or not.
            if (squadA) {
                squadA.ResetAttackMultiplier();
            }
            if (squadB) {
                squadB.ResetAttackMultiplier();
            }
        }
    }
    /// <summary>
    /// Besides AllItemsList, UpdateVis reads the items: any landmine among them keeps grass from
    /// showing full.
    /// </summary>
    public void OnItemEnter(CYEItem item)
    {
        AllItems.Add(item);
    }
    public void OnItemExit(CYEItem item)
    {
        AllItems.Remove(item);
    }
    /// <summary>
    /// Sorts an arriving squad: squads that can melee their own side go to AnimalSquads, the rest
    /// to Squads, and every squad to AllSquads, each without duplicates. Only Squads takes part in
    /// merging, combat and morphing.
    /// </summary>
    public void OnSquadEnter(CYESquadController squad)
    {
        if (!squad.CanMeleeWithHis) {
            if (!Squads.Contains(squad)) {
                Squads.Add(squad);
            }
        } else {
            if (!AnimalSquads.Contains(squad)) {
                AnimalSquads.Add(squad);
            }
        }
        if (!AllSquads.Contains(squad)) {
            AllSquads.Add(squad);
        }
    }
    /// <summary>
    /// Removes the squad from all three lists; a list that lacks it stays unchanged.
    /// </summary>
    public void OnSquadExit(CYESquadController squad)
    {
        Squads.Remove(squad);
        AnimalSquads.Remove(squad);
        AllSquads.Remove(squad);
    }
    /// <summary>
    /// No duplicate check here: a squad added twice stays listed until it is removed twice.
    /// </summary>
    public void OnSquadWithDistantAttackEnter(CYESquadController squad)
    {
        SquadsWithDistantAttack.Add(squad);
    }
    public void OnSquadWithDistantAttackExit(CYESquadController squad)
    {
        SquadsWithDistantAttack.Remove(squad);
    }
    /// <summary>
    /// Same rule as the distant-attack list: plain add, one removal per exit.
    /// </summary>
    public void OnSquadBoosterEnter(CYESquadController squad)
    {
        SquadsBoosters.Add(squad);
    }
    public void OnSquadBoosterExit(CYESquadController squad)
    {
        SquadsBoosters.Remove(squad);
    }
    /// <summary>
    /// Repeated notices for the current building are ignored; a new building is force-started
    /// before listeners hear of it.
    /// </summary>
    public void OnBuildingEnter(CYEBuildingController building)
    {
        if (Building != building) {
            Building = building;
            Building.ForceStart();
            BuildingEnterEvent?.Invoke(this, new BuildingEvent(building));
        }
    }
    /// <summary>
    /// The reference is cleared only for the current building, but the exit event is raised in
    /// every case.
    /// </summary>
    public void OnBuildingExit(CYEBuildingController building)
    {
        if (Building == building) {
            Building = null;
        }
        BuildingExitEvent?.Invoke(this, new BuildingEvent(building));
    }
    /// <summary>
    /// The latest slot replaces any previous one, and an exit clears it only when it matches;
    /// resource and story battle follow the same rule.
    /// </summary>
    public void OnSetupSlotEnter(CYESetupSlotController setupSlot)
    {
        SetupSlot = setupSlot;
    }
    public void OnSetupSlotExit(CYESetupSlotController setupSlot)
    {
        if (SetupSlot == setupSlot) {
            SetupSlot = null;
        }
    }
    /// <summary>
    /// The resource's MorphingSpeedPerPerson scales every morph rate on this tile, and a resource
    /// of type Wood keeps grass from showing full.
    /// </summary>
    public void OnResourceEnter(CYEResourceController resource)
    {
        Resource = resource;
    }
    public void OnResourceExit(CYEResourceController resource)
    {
        if (Resource == resource) {
            Resource = null;
        }
    }
    public void OnStoryBattleEnter(CYEStoryMapBattleController storyBattle)
    {
        StoryBattle = storyBattle;
    }
    public void OnStoryBattleExit(CYEStoryMapBattleController storyBattle)
    {
        if (StoryBattle == storyBattle) {
            StoryBattle = null;
        }
    }
    /// <summary>
    /// Sets the tile sprite object's renderer to the owner's sprite; it works before UpdateVis has
    /// cached TileSpriteRender, and PlayerProperty uses it.
    /// </summary>
    public void UpdateVisInEditor()
    {
        if (TileSpriteObject) {
            var renderer = TileSpriteObject.GetComponent<SpriteRenderer>();
            switch (Player) {
                case CYE_PLAYER.PLAYER1:
                    renderer.sprite = CurrentTileSprite = Player1Sprite;
                    break;
                case CYE_PLAYER.PLAYER2:
                    renderer.sprite = CurrentTileSprite = Player2Sprite;
                    break;
                case CYE_PLAYER.NONE:
                    renderer.sprite = CurrentTileSprite = NoneSprite;
                    break;
                case CYE_PLAYER.NEUTRAL:
                    renderer.sprite = CurrentTileSprite = NeutralSprite;
                    break;
            }
        }
    }
    /// <summary>
    /// Same choice as UpdateVisInEditor but on TileSpriteRender, which UpdateVis fills from
    /// TileSpriteObject when it is unset.
    /// </summary>
    public void UpdateTileSprite()
    {
        switch (Player) {
            case CYE_PLAYER.PLAYER1:
                TileSpriteRender.sprite = CurrentTileSprite = Player1Sprite;
                break;
            case CYE_PLAYER.PLAYER2:
                TileSpriteRender.sprite = CurrentTileSprite = Player2Sprite;
                break;
            case CYE_PLAYER.NONE:
                TileSpriteRender.sprite = CurrentTileSprite = NoneSprite;
                break;
            case CYE_PLAYER.NEUTRAL:
                TileSpriteRender.sprite = CurrentTileSprite = NeutralSprite;
                break;
        }
    }
    /// <summary>
    /// Redraws a tile whose sprite is visible: water reflection, mirrored sprite, overlay and tile
    /// sprite blending, grass sets, sorting, tint, water pulse and edge, and side faces. An
    /// invisible tile returns at once and keeps its last look; on the story map sorting and child
    /// tinting run only once.
    /// </summary>
    private void UpdateVis()
    {
        if (!TileSpriteRender && TileSpriteObject) {
            TileSpriteRender = TileSpriteObject.GetComponent<SpriteRenderer>();
            HaveTileSpriteRender = TileSpriteRender != null;
        }
        // An invisible tile also skips the side refresh it would otherwise trigger for the tile
        // above.
        if (!HaveTileSpriteRender || !TileSpriteRender.isVisible) {
            return;
        }
        if (IsWater) {
            // The mirror renderer is shown only while it has a sprite.
            var haveWaterMirror = WaterMirrorSpriteRenderer != null;
            if (haveWaterMirror) {
                if (!WaterMirrorSpriteRenderer.sprite) {
                    if (WaterMirrorSpriteRenderer.enabled) {
                        WaterMirrorSpriteRenderer.enabled = false;
                    }
                } else {
                    if (!WaterMirrorSpriteRenderer.enabled) {
                        WaterMirrorSpriteRenderer.enabled = true;
                    }
                }
            }
            // Without a usable mirror sprite a new one is cut from the water render target, but
            // not in a frame where the camera has just updated the screen.
            if (!haveWaterMirror ||
                !WaterMirrorSpriteRenderer.sprite ||
                !WaterMirrorSpriteRenderer.sprite.texture) {
                if (CYEWaterRender.Get() && CYEWorldController.Get().MainCamera &&
                    !CYEWorldController.Get().MainCamera.wasJustScreenUpdate) {
                    if (WaterMirrorSpriteRenderer && WaterMirrorSpriteRenderer.sprite) {
                        if (WaterMirrorSpriteRenderer.sprite.texture) {
                            DestroyImmediate(WaterMirrorSpriteRenderer.sprite.texture);
                        }
                        DestroyImmediate(WaterMirrorSpriteRenderer.sprite);
                    }
                    if (MirrorTransform && IsWater && CYEWaterRender.Get().RenderToTexture && CYEWaterRender.Get().RenderTargetTexture) {
                        WaterMirrorSpriteRenderer = MirrorTransform.GetComponent<SpriteRenderer>();
                        // Screen rectangle of the tile's square shifted by the camera's local
                        // position: after the extra -1 on Y the corners sit at (-0.5, -0.5) and
                        // (0.5, 0.5) from the tile, then ScaleMult turns them into render-target
                        // pixels.
                        var lrc = Camera.main.WorldToScreenPoint(transform.position + new Vector3(-0.5f, 0.5f, 0) + Camera.main.transform.localPosition + new Vector3(0, -1.00f, 0));
                        var urc = Camera.main.WorldToScreenPoint(transform.position + new Vector3(0.5f, 1.5f, 0) + Camera.main.transform.localPosition + new Vector3(0, -1.00f, 0));
                        var x = Mathf.RoundToInt(lrc.x * CYEWaterRender.Get().ScaleMult.x);
                        var y = Mathf.RoundToInt(lrc.y * CYEWaterRender.Get().ScaleMult.y);
                        var w = Mathf.RoundToInt((urc.x - lrc.x) * CYEWaterRender.Get().ScaleMult.x);
                        var h = Mathf.RoundToInt((urc.y - lrc.y) * CYEWaterRender.Get().ScaleMult.y);
                        var realRect = new Rect(x, y, w, h);
                        // The sprite is made only when the rectangle lies fully inside the render
                        // target; otherwise the next visible frame tries again.
                        if (realRect.xMin >= 0f && realRect.yMin >= 0f &&
                            realRect.xMax <= CYEWaterRender.Get().RenderTargetTexture.width &&
                            realRect.yMax <= CYEWaterRender.Get().RenderTargetTexture.height) {
                            var image = Sprite.Create(CYEWaterRender.Get().RenderTargetTexture, realRect, new Vector2(0.5f, 0.5f));
                            WaterMirrorSpriteRenderer.sprite = image;
                        }
                    }
                }
            }
            // Shader inputs are refreshed every frame a mirror sprite exists; _UVOffset is the
            // screen offset from the tile to the mirror in target pixels, divided by the texture
            // size to give UV units.
            if (WaterMirrorSpriteRenderer && CYEWaterRender.Get() && WaterMirrorSpriteRenderer.sprite &&
                WaterMirrorSpriteRenderer.sprite.texture) {
                // Final texture offset calculating
                var resOffset = Camera.main.WorldToScreenPoint(WaterMirrorSpriteRenderer.transform.position) -
                    Camera.main.WorldToScreenPoint(transform.position);
                resOffset.x *= CYEWaterRender.Get().ScaleMult.x;
                resOffset.y *= CYEWaterRender.Get().ScaleMult.y;
                resOffset.x /= WaterMirrorSpriteRenderer.sprite.texture.width;
                resOffset.y /= WaterMirrorSpriteRenderer.sprite.texture.height;
                TextureOffset = resOffset;
                WaterMirrorSpriteRenderer.material.SetVector("_UVOffset", new Vector4(TextureOffset.x, TextureOffset.y, 0f, 0f));
                WaterMirrorSpriteRenderer.material.SetFloat("_UseFade", 1);
                WaterMirrorSpriteRenderer.material.SetInt("_MaxOpacity", 0);
                WaterMirrorSpriteRenderer.material.SetFloat("_BlurDistance", 0.0005f * CYEWorldController.Get().MainCamera.Multiplier);
                // Fade origin is the mirror position with X negated and Y lowered by 2, scaled by
                // ScaleMult and half the camera multiplier; the fade band limits use one pair of
                // factors at multiplier 2 and another pair otherwise.
                var newFadeAreaVec = WaterMirrorSpriteRenderer.transform.position;
                newFadeAreaVec.x *= -1f;
                newFadeAreaVec.y -= 2f;
                newFadeAreaVec.x *= CYEWaterRender.Get().ScaleMult.x * (CYEWorldController.Get().MainCamera.Multiplier / 2f);
                newFadeAreaVec.y *= CYEWaterRender.Get().ScaleMult.y * (CYEWorldController.Get().MainCamera.Multiplier / 2f);
                WaterMirrorSpriteRenderer.material.SetVector("_FadeOrigin", newFadeAreaVec);
                if (CYEWorldController.Get().MainCamera.Multiplier == 2f) {
                    WaterMirrorSpriteRenderer.material.SetFloat("_FadeAreaMin", 2f * CYEWaterRender.Get().ScaleMult.y *
                        (CYEWorldController.Get().MainCamera.Multiplier / 2f));
                    WaterMirrorSpriteRenderer.material.SetFloat("_FadeAreaMax", 2.4f * CYEWaterRender.Get().ScaleMult.y *
                        (CYEWorldController.Get().MainCamera.Multiplier / 2f));
                } else {
                    WaterMirrorSpriteRenderer.material.SetFloat("_FadeAreaMin", 1.92f * CYEWaterRender.Get().ScaleMult.y *
                        (CYEWorldController.Get().MainCamera.Multiplier / 2f));
                    WaterMirrorSpriteRenderer.material.SetFloat("_FadeAreaMax", 2.24f * CYEWaterRender.Get().ScaleMult.y *
                        (CYEWorldController.Get().MainCamera.Multiplier / 2f));
                }
                // Undoes the render-target scale, flips Y and shrinks with the camera multiplier;
                // at multiplier 2 the extra factor is 1.
                WaterMirrorSpriteRenderer.transform.localScale = new Vector3((1f / CYEWaterRender.Get().ScaleMult.x),
                    -(1f / CYEWaterRender.Get().ScaleMult.y), 1) * (2f / CYEWorldController.Get().MainCamera.Multiplier);
            }
        }
        // Reflects SpriteToMirror across the top edge of the water tile below: lower sprite at y 1
        // gives edge 1.5; this sprite at y 2 with rest offset 0.3 and no relative sinking sits 2.3
        // - 1.5 = 0.8 above it, so the reflection goes to 1.5 - 0.8 = 0.7.
        if (haveSpriteToMirror && SpriteToMirror && CYEWaterRender.Get() &&
            HaveLowerTile && LowerTile.IsWater) {
            var lowerEdge = LowerTile.TileSpriteObject.transform.position.y + 0.5f;
            var spriteEdgePos = TileSpriteRender.transform.position.y + DefaultSpriteToMirrorYPos - lowerEdge;
            var deltaPos = TileSpriteObject.transform.localPosition.y - LowerTile.TileSpriteObject.transform.localPosition.y;
            var realSpriteToMirrorPosY = lowerEdge - (spriteEdgePos - deltaPos);
            SpriteToMirror.transform.position = new Vector3(SpriteToMirror.transform.position.x, realSpriteToMirrorPosY, SpriteToMirror.transform.position.z);
            if (HaveTileSideSpriteRenderer) {
                // Drawn 150 orders below the tile's side face.
                SpriteToMirror.sortingOrder = TileSideSpriteRenderer.sortingOrder - 150;
            }
        }
        var isBuilding = false;
        var changed = false;
        // The first pass always refreshes grass.
        if (!WasFirstUpdateVisual) {
            DoUpdateGrass = true;
        }
        isBuilding = Building != null;
        // While a morph runs, the overlay takes the incoming player's sprite (its building variant
        // when a building stands here) and is blended in by MorphProgress while the tile sprite is
        // blended out; when the morph ends the overlay is hidden and the owner's sprite restored.
        if (IsMorphable) {
            if (DuringMorph) {
                if (MorphProgress > 0.01f && HaveMorphingRenderer && MorphingRenderer.enabled == false) {
                    MorphingRenderer.enabled = true;
                }
                DoUpdateGrass = true;
                Sprite morpherSprite = null;
                switch (MorphingPlayer) {
                    case CYE_PLAYER.PLAYER1:
                        morpherSprite = Player1Sprite;
                        break;
                    case CYE_PLAYER.PLAYER2:
                        morpherSprite = Player2Sprite;
                        break;
                    case CYE_PLAYER.NONE:
                        morpherSprite = NoneSprite;
                        break;
                    case CYE_PLAYER.NEUTRAL:
                        morpherSprite = NeutralSprite;
                        break;
                }
                // changed records a swap between plain and building variants, which forces the
                // grass refresh below.
                if (isBuilding) {
                    if (morpherSprite == Player1Sprite) {
                        changed = true;
                        morpherSprite = Player1BuildingSprite;
                    } else if (morpherSprite == Player2Sprite) {
                        changed = true;
                        morpherSprite = Player2BuildingSprite;
                    }
                } else {
                    if (morpherSprite == Player1BuildingSprite) {
                        changed = true;
                        morpherSprite = Player1Sprite;
                    } else if (morpherSprite == Player2BuildingSprite) {
                        changed = true;
                        morpherSprite = Player2Sprite;
                    }
                }
                if (HaveMorphingRenderer) {
                    CYEWorldController.Get().UpdateMorphSprite(MorphingRenderer, morpherSprite, MorphProgress, false);
                }
                if (!IsWater && IsRealEnterable && HaveTileSpriteRender) {
                    CYEWorldController.Get().UpdateMorphSprite(TileSpriteRender, CurrentTileSprite, MorphProgress, true, 0);
                }
            } else if (HaveMorphingRenderer && MorphingRenderer.enabled == true) {
                MorphingRenderer.enabled = false;
                UpdateTileSprite();
                DoUpdateGrass = true;
            }
        }
        // Swaps CurrentTileSprite between plain and building variants as buildings come and go.
        if (IsGrass) {
            if (isBuilding) {
                if (CurrentTileSprite == Player1Sprite) {
                    CurrentTileSprite = Player1BuildingSprite;
                    changed = true;
                } else if (CurrentTileSprite == Player2Sprite) {
                    CurrentTileSprite = Player2BuildingSprite;
                    changed = true;
                }
            } else {
                if (CurrentTileSprite == Player1BuildingSprite) {
                    CurrentTileSprite = Player1Sprite;
                    changed = true;
                } else if (CurrentTileSprite == Player2BuildingSprite) {
                    CurrentTileSprite = Player2Sprite;
                    changed = true;
                }
            }
            // Grass is refreshed when asked, when sprites changed, when the owner's full grass is
            // off with no progress, or when it is on while the first squad has inactive people.
            // Owners pair with sets as PLAYER1 with Barbarian, PLAYER2 with Generia and NONE with
            // None.
            if (DoUpdateGrass || changed || ((MorphProgress <= 0f) &&
                ((Player == CYE_PLAYER.PLAYER1 && BarbarianFullGrassRenderer && !BarbarianFullGrassRenderer.enabled) ||
                (Player == CYE_PLAYER.PLAYER2 && GeneriaFullGrassRenderer && !GeneriaFullGrassRenderer.enabled) ||
                (Player == CYE_PLAYER.NONE && NoneFullGrassRenderer && !NoneFullGrassRenderer.enabled)) ||
                (Squads.Count > 0 && Squads[0].InactivePeople.Count > 0 && (
                (Player == CYE_PLAYER.PLAYER1 && BarbarianFullGrassRenderer && BarbarianFullGrassRenderer.enabled) ||
                (Player == CYE_PLAYER.PLAYER2 && GeneriaFullGrassRenderer && GeneriaFullGrassRenderer.enabled) ||
                (Player == CYE_PLAYER.NONE && NoneFullGrassRenderer && NoneFullGrassRenderer.enabled))))) {
                // Objects tagged for a player are shown only for the owner, or for the morphing
                // player once progress passes 0.01; each switch also forces this frame's tint
                // pass.
                var count = GrassRenderers.Count;
                for (int i = 0; i < count; ++i) {
                    var enableForPlayer = EnableForSpecificPlayerInGrassRenderers[i];
                    if (enableForPlayer) {
                        if (enableForPlayer.EnableForPlayer != Player) {
                            if (MorphProgress <= 0.01f || enableForPlayer.EnableForPlayer != MorphingPlayer) {
                                if (enableForPlayer.gameObject.GetActive()) {
                                    enableForPlayer.gameObject.SetActive(false);
                                    DoUpdateGrass = true;
                                }
                                continue;
                            }
                        }
                        if (!enableForPlayer.gameObject.GetActive()) {
                            enableForPlayer.gameObject.SetActive(true);
                            DoUpdateGrass = true;
                        }
                    }
                }
                // When sprites changed, each renderer's parent CYEEnableForSpecificPlayer is set
                // to NONE under a building and to the owner otherwise.
                for (int i = 0; i < count; ++i) {
                    SpriteRenderer sr = GrassRenderers[i];
                    if (changed) {
                        var enableForPlayer = sr.transform.parent.GetComponent<CYEEnableForSpecificPlayer>();
                        if (enableForPlayer) {
                            if (isBuilding) {
                                if (enableForPlayer.Player != CYE_PLAYER.NONE) {
                                    enableForPlayer.SetPlayer(CYE_PLAYER.NONE);
                                }
                            } else if (enableForPlayer.Player != Player) {
                                enableForPlayer.SetPlayer(Player);
                            }
                        }
                    }
                }
                var countOfSquads = Squads.Count;
                if (countOfSquads > 0) {
                    TimeSinceLastSquadPresence = 0f;
                } else {
                    TimeSinceLastSquadPresence += Time.deltaTime;
                }
                // Grass shows full after more than one second without squads unless the resource
                // here is Wood, and always under a building; any landmine item here turns it off.
                var full = ((countOfSquads <= 0 && TimeSinceLastSquadPresence > 1f) &&
                    (!Resource || Resource.Type != "Wood")) || isBuilding;
                if (full && AllItems.Count > 0) {
                    for (int i = 0; i < AllItems.Count; ++i) {
                        if (AllItems[i].HelperLandmine) {
                            full = false;
                            break;
                        }
                    }
                }
                List<SpriteRenderer> currentGrassRenderers = null; 
                List<Sprite> currentDefaultGrassSprites = null;
                // k walks the Barbarian (0), Generia (1) and None (2) sets and is compared with
                // (int)Player and (int)MorphingPlayer to find the owner's set and the incoming
                // one.
                for (int k = 0; k <= 2; ++k) {
                    SpriteRenderer fullGrassSpriteRenderer = null;
                    Sprite fullDefaultGrassSprites = null ;
                    if (k == 0) {
                        fullGrassSpriteRenderer = BarbarianFullGrassRenderer;
                        fullDefaultGrassSprites = DefaultBarbarianFullGrassSprite;
                        currentGrassRenderers = BarbarianGrassRenderers;
                        currentDefaultGrassSprites = DefaultBarbarianGrassSprites;
                    } else if (k == 1) {
                        fullGrassSpriteRenderer = GeneriaFullGrassRenderer;
                        fullDefaultGrassSprites = DefaultGeneriaFullGrassSprite;
                        currentGrassRenderers = GeneriaGrassRenderers;
                        currentDefaultGrassSprites = DefaultGeneriaGrassSprites;
                    } else {
                        fullGrassSpriteRenderer = NoneFullGrassRenderer;
                        fullDefaultGrassSprites = DefaultNoneFullGrassSprite;
                        currentGrassRenderers = NoneGrassRenderers;
                        currentDefaultGrassSprites = DefaultNoneGrassSprites;
                    }
                    if (fullGrassSpriteRenderer) {
                        if (!full) {
                            fullGrassSpriteRenderer.enabled = false;
                        } else {
                            // During a morph the owner's full grass is blended out and the
                            // incoming player's blended in, with the progress shifted by +0.06
                            // when PLAYER1 morphs in and -0.06 otherwise.
                            if (DuringMorph && MorphProgress > 0.01f && fullDefaultGrassSprites && fullDefaultGrassSprites.texture) {
                                fullGrassSpriteRenderer.enabled = full;
                                var morphMGrassAdd = 0f;
                                if (MorphingPlayer == CYE_PLAYER.PLAYER1) {
                                    morphMGrassAdd = 0.06f;
                                } else {
                                    morphMGrassAdd = -0.06f;
                                }
                                if (k == (int)Player) {
                                    CYEWorldController.Get().UpdateMorphSprite(fullGrassSpriteRenderer, fullDefaultGrassSprites, MorphProgress + morphMGrassAdd, true);
                                } else if (k == (int)MorphingPlayer) {
                                    CYEWorldController.Get().UpdateMorphSprite(fullGrassSpriteRenderer, fullDefaultGrassSprites, MorphProgress + morphMGrassAdd, false);
                                }
                            } else {
                                if (k == (int)Player) {
                                    fullGrassSpriteRenderer.enabled = true;
                                } else {
                                    fullGrassSpriteRenderer.enabled = false;
                                }
                            }
                        }
                    }
                    if (currentGrassRenderers != null) {
                        var countOfAll = currentGrassRenderers.Count;
                        var sum = 0f;
                        // Partial tufts split the progress into equal sections, last renderer
                        // first: with four tufts each covers 0.25 of the range.
                        var section = 1f / countOfAll;
                        for (var i = countOfAll - 1; i >= 0; --i) {
                            var sr = currentGrassRenderers[i];
                            var srDef = currentDefaultGrassSprites[i];
                            if (sr) {
                                if (full == false) {
                                    sr.enabled = false;
                                } else {
                                    var reallyEnable = true;
                                    if (DuringMorph && MorphProgress > 0.01f) {
                                        // Before blending, the stored default is refreshed from
                                        // the renderer unless its current sprite carries the
                                        // excluded name.
                                        if (sr && sr.sprite.name != "MS") {
                                            srDef = currentDefaultGrassSprites[i] = sr.sprite;
                                        }
                                        if (srDef && srDef.texture) {
                                            var localMorhingProgress = 0f;
                                            var mDelta = 3f;
                                            // MorphProgress 0.5 gives (0.5 - 58/860) * 58/55 ≈
                                            // 0.456; for PLAYER1 it drops by 3/55 to about 0.402.
                                            // With four tufts the last gets clamp(0.402 / 0.25) =
                                            // 1, the next (0.402 - 0.25) / 0.25 ≈ 0.61, the other
                                            // two 0.
                                            var morphF = (MorphProgress - 58f / 860f) * 58f / (58 - mDelta);
                                            if (MorphingPlayer == CYE_PLAYER.PLAYER1) {
                                                morphF = Mathf.Clamp(morphF - mDelta / (58f - mDelta), 0f, 1f);
                                            } else {
                                                morphF = Mathf.Clamp(morphF + mDelta / (58f - mDelta), 0f, 1f);
                                            }
                                            localMorhingProgress = Mathf.Clamp((morphF - sum) / section, 0f, 1f);
                                            if (k == (int)Player) {
                                                CYEWorldController.Get().UpdateMorphSprite(sr, srDef, localMorhingProgress, true);
                                            } else if (k == (int)MorphingPlayer) {
                                                CYEWorldController.Get().UpdateMorphSprite(sr, srDef, localMorhingProgress, false);
                                                // An incoming tuft that the blend left disabled is
                                                // made fully transparent and kept from regaining
                                                // alpha below.
                                                if (sr.enabled == false) {
                                                    sr.color = new Color(1f, 1f, 1f, 0f);
                                                    reallyEnable = false;
                                                }
                                            }
                                            sr.enabled = true;
                                        }
                                    } else {
                                        if (k == (int)Player) {
                                            sr.enabled = true;
                                        } else {
                                            sr.enabled = false;
                                        }
                                    }
                                    // A re-enabled renderer that was faded to zero alpha gets full
                                    // opacity back.
                                    if (reallyEnable && sr.enabled) {
                                        if (Math.Abs(sr.color.a - 0f) < float.Epsilon) {
                                            sr.color = new Color(1f, 1f, 1f, 1f);
                                        }
                                    }
                                }
                                sum += section;
                            }
                        }
                    }
                }
            }
        }
        // On the story map the sorting orders are set only once.
        if (!CYEWorldController.IsStoryMap || !WasFirstUpdateSorters) {
            UpdateSorters();
            WasFirstUpdateSorters = true;
        }
        if (!CYEWorldController.IsStoryMap || !WasGetSpriteRenderersFromChildren) {
            // With squads, a building or any sinking, darkening eases at 10x toward the larger of
            // the request and (1 - (0.3 + 0.7 * clamp(1 + y)^3)) * FilterOverTileMultiply, where y
            // is the sprite's local Y: 0 at y 0, 1 - 0.3875 = 0.6125 at y -0.5. Otherwise it eases
            // at 8x toward the request.
            var sqCongested = 1f;
            if (isBuilding || SquadsList.Count > 0 ||
                WasSubsidenceBySquadPersons || WasSubsidenceByDistantAttack || SubsidenceByExplodeImpact != 0.0f) {
                sqCongested = (1f - (0.30f + 0.70f * Mathf.Pow(Mathf.Clamp(1f + TileSpriteObject.transform.localPosition.y, 0f, 1f), 3f))) * FilterOverTileMultiply;
                CurrentTileBlackout = Mathf.Lerp(CurrentTileBlackout, Mathf.Max(DestTileBlackout, sqCongested), Time.deltaTime * 10f);
            } else {
                CurrentTileBlackout = Mathf.Lerp(CurrentTileBlackout, DestTileBlackout, Time.deltaTime * 8f);
            }
            // The tint pass runs only when something may have changed: a grass refresh, non-zero
            // darkening, a tint not yet back to white, or the first pass.
            var haveUpdate = DoUpdateGrass || CurrentTileBlackout > 0f || LastBlackoutColor.r != 1.0f || !WasFirstUpdateVisual;
            if (haveUpdate) {
                // The tint keeps each renderer's own alpha; destroyed child renderers are dropped
                // from the cached list.
                LastBlackoutColor = new Color(1 - CurrentTileBlackout, 1 - CurrentTileBlackout, 1 - CurrentTileBlackout, TileSpriteRender.color.a);
                TileSpriteRender.color = LastBlackoutColor;
                if (!WasGetSpriteRenderersFromChildren) {
                    var renderers = TileSpriteRender.GetComponentsInChildren<SpriteRenderer>(true);
                    SpriteRenderersInChildren.Clear();
                    SpriteRenderersInChildren.AddRange(renderers);
                    WasGetSpriteRenderersFromChildren = true;
                }
                var count = SpriteRenderersInChildren.Count;
                if (count > 0) {
                    for (var i = count - 1; i >= 0; --i) {
                        var render = SpriteRenderersInChildren[i];
                        if (render == null) {
                            SpriteRenderersInChildren.RemoveAt(i);
                        } else if (render.enabled) {
                            LastBlackoutColor.a = render.color.a;
                            render.color = LastBlackoutColor;
                        }
                    }
                }
                // A requested darkening also passes to the people of the unselected squads here.
                if (DestTileBlackout > 0f && SquadsList.Count > 0) {
                    foreach (var squad in SquadsList) {
                        if (squad.IsSelected) {
                            continue;
                        }
                        foreach (var people in squad.People) {
                            if (people.AnimPersonRender) {
                                people.DestPersonBlackout = DestTileBlackout;
                            }
                        }
                        foreach (var people in squad.InactivePeople) {
                            if (people.AnimPersonRender) {
                                people.DestPersonBlackout = DestTileBlackout;
                            }
                        }
                    }
                }
                if (IsMorphable && HaveMorphingRenderer) {
                    LastBlackoutColor.a = MorphingRenderer.color.a;
                    MorphingRenderer.color = LastBlackoutColor;
                }
            }
            // The request lasts one frame.
            DestTileBlackout = 0f;
        }
        DoUpdateGrass = false;
        if (IsWater) {
            if (WaterVisAnimSpriteRender) {
                // A water tile with a VisAnim child pulses its sprite's alpha between 0 and 1;
                // advancing 1.1 per second through cos(t * pi) gives a period of about 1.8
                // seconds.
                WaterWaveAnimTime += Time.deltaTime * 1.1f;
                LastColor = new Color(LastColor.r, LastColor.g, LastColor.b, 0.5f + 0.5f * Mathf.Cos(WaterWaveAnimTime * Mathf.PI));
                TileSpriteRender.color = LastColor;
            }
            if (WaterEdge) {
                // The edge shows on the row right below the top margin, below a non-water tile
                // that stands more than one unit higher, or at the top of the map bounds.
                var turnOn = (CYEWorldController.Get().TopMarginTiles.Count > 0 &&
                    gameObject.transform.position.y == CYEWorldController.Get().TopMarginTiles[0].transform.position.y - 1f);
                if (!turnOn) {
                    turnOn = (HaveHigherTile && !HigherTile.IsWater && (HigherTile.TileSpriteObject.transform.position.y - TileSpriteRender.transform.position.y > 1f));
                }
                if (!turnOn) {
                    turnOn = (gameObject.transform.position.y >= CYEWorldController.Get().GlobalBounds.max.y - 0.5f);
                }
                if (turnOn) {
                    if (!WaterEdge.GetActive()) {
                        WaterEdge.SetActive(true);
                    }
                } else {
                    if (WaterEdge.GetActive()) {
                        WaterEdge.SetActive(false);
                    }
                }
                WaterEdgeSpriteRenderer.sortingOrder = TileSpriteRender.sortingOrder + 1;
                // Shades the higher tile's side by height difference: mult = 1 - (0.3 -
                // clamp(diff, 0, 0.3)), so a flush side is 0.7 and a difference of 0.3 or more
                // gives 1; the colour eases toward it over time.
                if (HaveHigherTile && !HigherTile.IsWater && HigherTile.IsTileSideObject && HigherTile.HaveTileSideSpriteRenderer) {
                    var tsing = HigherTile.TileSideSpriteRenderer;
                    var mult = 1f - (0.3f - Mathf.Clamp(HigherTile.TileSpriteObject.transform.localPosition.y -
                        TileSpriteRender.transform.localPosition.y, 0f, 0.3f));
                    var toColor = new Color(mult, mult, mult, 1f);
                    tsing.color = Color.Lerp(tsing.color, toColor, Time.deltaTime);
                }
            }
        }
        // Side faces are recomputed only when this or the lower sprite moved, or on the first
        // pass; the higher tile's side depends on this sprite, so it is refreshed too.
        if (IsTileSideObject && HaveTileSpriteObject) {
            if ((WasSpritePositionChanged || !WasFirstUpdateVisual || (HaveLowerTile && LowerTile.WasSpritePositionChanged))) {
                UpdateSideObjectVisibility();
                if (HaveHigherTile) {
                    HigherTile.UpdateSideObjectVisibility();
                }
                UpdateSideObjectSorting();
            }
        }
        WasFirstUpdateVisual = true;
    }
    /// <summary>
    /// Orders the tile sprite by row, column and sinking: a lower row draws in front, a larger X or
    /// deeper sinking behind. At y 2, x 3, local y 0: -(int)(2.5 * 1000) - 1000000 - 3 = -1002503,
    /// and owned tiles add 2. Overlay, full grass and mirror then sit 1, 21 and 1 orders above.
    /// </summary>
    public void UpdateSorters()
    {
        var pos = transform.position;
        TileSpriteRender.sortingOrder = -(int)((pos.y + 0.5f - TileSpriteObject.transform.localPosition.y) * 1000f) - 1000000;
        TileSpriteRender.sortingOrder += -(int)pos.x;
        if (IsRealEnterable) {
            if (CurrentTileSprite == Player1Sprite || CurrentTileSprite == Player2Sprite
                || CurrentTileSprite == Player1BuildingSprite || CurrentTileSprite == Player2BuildingSprite) {
                TileSpriteRender.sortingOrder += 2;
            }
        }
        if (IsMorphable && HaveMorphingRenderer) {
            MorphingRenderer.sortingOrder = TileSpriteRender.sortingOrder + 1;
        }
        if (IsGrass) {
            if (BarbarianFullGrassRenderer) {
                BarbarianFullGrassRenderer.sortingOrder = TileSpriteRender.sortingOrder + 21;
            }
            if (GeneriaFullGrassRenderer) {
                GeneriaFullGrassRenderer.sortingOrder = TileSpriteRender.sortingOrder + 21;
            }
            if (NoneFullGrassRenderer) {
                NoneFullGrassRenderer.sortingOrder = TileSpriteRender.sortingOrder + 21;
            }
        }
        if (IsWater && WaterMirrorSpriteRenderer) {
            WaterMirrorSpriteRenderer.sortingOrder = TileSpriteRender.sortingOrder + 1;
        }
    }
    /// <summary>
    /// Puts side faces just behind what covers them: this tile's side one below the lower tile's
    /// sprite (or its own without a lower tile), the higher tile's side one below this sprite, and
    /// the VisAnim sprite one below this sprite.
    /// </summary>
    public void UpdateSideObjectSorting()
    {
        if (HaveTileSideSpriteRenderer) {
            if (HaveLowerTile && LowerTile.HaveTileSpriteRender) {
                TileSideSpriteRenderer.sortingOrder = LowerTile.TileSpriteRender.sortingOrder - 1;
            } else {
                TileSideSpriteRenderer.sortingOrder = TileSpriteRender.sortingOrder - 1;
            }
        }
        if (HaveHigherTile && HigherTile.HaveTileSideSpriteRenderer) {
            HigherTile.TileSideSpriteRenderer.sortingOrder = TileSpriteRender.sortingOrder - 1;
        }
        if (WaterVisAnimSpriteRender) {
            WaterVisAnimSpriteRender.sortingOrder = TileSpriteRender.sortingOrder - 1;
        }
    }
    /// <summary>
    /// The side face is hidden when this sprite stands at most one unit above the lower tile's
    /// sprite and shown otherwise; without a lower tile or the needed renderers nothing changes.
    /// </summary>
    public void UpdateSideObjectVisibility()
    {
        if(HaveTileSpriteRender && HaveTileSideSpriteRenderer && HaveLowerTile) {
            if (LowerTile.TileSpriteRender && TileSpriteRender.transform.position.y - LowerTile.TileSpriteRender.transform.position.y <= 1f) { // Normally Below
                if (TileSideSpriteRenderer.gameObject.GetActive()) {
                    TileSideSpriteRenderer.gameObject.SetActive(false);
                }
            } else if (!TileSideSpriteRenderer.gameObject.GetActive()) {
                TileSideSpriteRenderer.gameObject.SetActive(true);
            }
        }
    }
    public void AddApproachingSquad(CYESquadController controller)
    {
        ApproachingSquads.Add(controller);
    }
    public void RemoveApproachingSquad(CYESquadController controller)
    {
        ApproachingSquads.Remove(controller);
    }
    /// <summary>
    /// The setter refreshes the sprite through UpdateVisInEditor only on a change; unlike
    /// ChangePlayer it raises no event and leaves the morph state alone.
    /// </summary>
    public CYE_PLAYER PlayerProperty
    {
        get { return Player; }
        set
        {
            var changed = (value != Player);
            Player = value;
            if (changed) {
                UpdateVisInEditor();
            }
        }
    }
    /// <summary>
    /// False from NotifyIsUnachievable until two LateUpdateTile calls have passed.
    /// </summary>
    [UsedImplicitly]
    public bool IsAchievable
    {
        get { return AchievableState <= 0; }
    }
    [UsedImplicitly]
    public void NotifyIsUnachievable()
    {
        AchievableState = 2;
    }
    [UsedImplicitly]
    public bool IsClicked
    {
        get { return ClickedState > 0; }
    }
    [UsedImplicitly]
    public void NotifyIsClicked()
    {
        ClickedState = 2;
    }
    [UsedImplicitly]
    public bool IsClickedWhenUnachievable
    {
        get { return ClickedWhenUnachievableState > 0; }
    }
    [UsedImplicitly]
    public void NotifyIsClickedWhenUnachievable()
    {
        ClickedWhenUnachievableState = 2;
    }
    [UsedImplicitly]
    public bool IsSendingPeople
    {
        get { return SendingPeopleState > 0; }
    }
    [UsedImplicitly]
    public void NotifyIsSendingPeople()
    {
        SendingPeopleState = 2;
    }
    [UsedImplicitly]
    [HideInInspector]
    public List<CYESquadController> ApproachingSquadsList
    {
        get { return ApproachingSquads; }
    }
    /// <summary>
    /// Returns the internal list itself, so changes made through it change the tile's state.
    /// </summary>
    [UsedImplicitly]
    [HideInInspector]
    public List<CYESquadController> SquadsList
    {
        get { return Squads; }
    }
    /// <summary>
    /// Returns the first non-null squad in Squads whose player differs from the argument, or null
    /// when there is none.
    /// </summary>
    public CYESquadController GetFirstSquadByPlayerOtherThen(CYE_PLAYER other_then_player)
    {
        foreach (var squad in SquadsList) {
            if (squad && squad.Player != other_then_player) {
                return squad;
            }
        }
        return null;
    }
    /// <summary>
    /// Returns the first non-null squad in Squads of the given player, or null.
    /// </summary>
    public CYESquadController GetFirstSquadByPlayer(CYE_PLAYER player)
    {
        foreach (var squad in SquadsList) {
            if (squad && squad.Player == player) {
                return squad;
            }
        }
        return null;
    }
    [UsedImplicitly]
    [HideInInspector]
    public List<CYEItem> AllItemsList
    {
        get { return AllItems; }
    }
    [UsedImplicitly]
    [HideInInspector]
    public List<CYESquadController> AnimalSquadsList
    {
        get { return AnimalSquads; }
    }
    [UsedImplicitly]
    [HideInInspector]
    public List<CYESquadController> AllSquadsList
    {
        get { return AllSquads; }
    }
    [UsedImplicitly]
    [HideInInspector]
    public CYEBuildingController BuildingOnTile
    {
        get { return Building; }
    }
    [UsedImplicitly]
    [HideInInspector]
    public CYESetupSlotController SetupSlotOnTile
    {
        get { return SetupSlot; }
    }
    [UsedImplicitly]
    [HideInInspector]
    public CYEResourceController ResourceOnTile
    {
        get { return Resource; }
    }
    [UsedImplicitly]
    [HideInInspector]
    public CYEStoryMapBattleController StoryBattleOnTile
    {
        get { return StoryBattle; }
    }
    [UsedImplicitly]
    [HideInInspector]
    public List<CYESquadController> SquadsWithDistantAttackList
    {
        get { return SquadsWithDistantAttack; }
    }
    [UsedImplicitly]
    [HideInInspector]
    public List<CYESquadController> SquadsBoostersList
    {
        get { return SquadsBoosters; }
    }
    public CYEFadeOutTile FadeOutTile
    {
        get { return MyFadeOutTile; }
        set { MyFadeOutTile = value; }
    }

    #region Internal classes
    /// <summary>
    /// Argument and result holder for HasNeighbourTileBelongingToPlayer: the caller sets Player and
    /// reads Ret after the call.
    /// </summary>
    public class HasNeighbourTileBelongingToPlayerData
    {
        public CYE_PLAYER Player;
        public bool Ret;
    }
    public class BuildingEvent : EventArgs
    {
        public CYEBuildingController Building;
        public BuildingEvent(CYEBuildingController building)
        {
            Building = building;
        }
    }
    public class TilePlayerChangeEvent : EventArgs
    {
        /// <summary>
        /// MAX is only the field default; the constructor always overwrites it.
        /// </summary>
        public CYE_PLAYER NewPlayer = CYE_PLAYER.MAX;
        public TilePlayerChangeEvent(CYE_PLAYER player)
        {
            NewPlayer = player;
        }
    }
    #endregion
}
