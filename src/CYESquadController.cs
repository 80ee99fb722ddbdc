/*
 * Runs one squad of person objects on a tile map. Awake fills empty sound arrays from the default
 * squad in the main config, spawns the starting people, and takes a clickable mesh and a flag from
 * the pool. OnEnable then adds the squad to one of the world controller's squad lists and
 * registers it with its tile, and Start adds a pooled path line drawer and puts the squad under
 * the world's container. DestroySquad gives the pooled objects back and destroys the GameObject.
 * That destruction runs OnDisable, which takes the squad off its tile and out of the world lists.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof( AudioSource ) )]
public partial class CYESquadController : MonoBehaviour
{
    CYE_PLAYER LastPlayerForUpgradeData = CYE_PLAYER.MAX;
    string LastSquadTypeForUpgradeData = String.Empty;
    [HideInInspector]
    protected ArrayList Path = new ArrayList();
    [HideInInspector]
    public Vector2 LookAtDir = new Vector2(0f, 0f);
    CYEUpgradeData MyUpgradeData;
    /// <summary>
    /// Read once by Awake through IniPersonsByCount and then set to zero, so changing it later
    /// spawns no one.
    /// </summary>
    public int InitialPersonCount = 1;
    public bool CanBeReqruited = true;
    public bool CanBeControlled = true;
    /// <summary>
    /// With Player NONE, the value "Peasant" sets IsNoneSimpleton at the end of Awake.
    /// </summary>
    public string SquadType = "Peasant";
    [HideInInspector]
    public string PreviousSquadType = "Peasant";
    public bool CanBeRetyped = true;
    public bool CanBuilding = true;
    [HideInInspector]
    public float DefaultAttackMult = 1f;
    public float AttackMult = 1f;
    [HideInInspector]
    public float AttackMultByBoozeItem = 1f;
    [HideInInspector]
    public float AttackBoostMultByNeighbors = 1f;
    public float MyDefenseAgainstMelee = 1f;
    [HideInInspector]
    public float DefaultMyDefenseAgainstMelee = 1f;
    public float MyDefenseAgainstDistantAttack = 1f;
    [HideInInspector]
    public float DefaultMyDefenseAgainstDistantAttack = 1f;
    public float RequiredFoodToSpawn = 0.1f;
    public float ResourceExtractingTime = 1f;
    public float MorphingSpeedMult = 1f;
    [HideInInspector]
    public float RealTileMorphingSpeed = 0.1f;
    public float MoveSpeedMult = 1f;
    private float CurrentMoveSpeedMult = 1f;
    public bool CanBeBlockedByDistantAttack = true;
    public bool ProvokeDistantAttacks = false;
    public bool AlwaysCanMoveOnAllTiles = false;
    public float BounceDistantAttacksMult = 1f;
    public bool CanBounceDistantAttacks = false;
    private CYESquadDistantAttacks AdditionalDistantAttack;
    private CYESquadDistantAttacks SourceDistantAttack;
    private CYESquadController CurrentDistantTargetSquad;
    private CYESquadController ForcedDistantTargetSquad;
    private bool DistantAttackingForcedTargetSquadJustFinished;

    public GameObject PersonPrefab;
    public List<GameObject> AdditionalPersonPrefabs = new List<GameObject>();
    [HideInInspector]
    public Vector3 AvargePeoplePosition;
    [HideInInspector]
    public Vector3 PreviousAvargePeoplePosition;
    [HideInInspector]
    public Vector3 AvargeSpritePeoplePosition;
    [HideInInspector]
    public Vector3 AvargeActivePeoplePosition;
    [HideInInspector]
    public Vector3 AvargeInactivePeoplePosition;
    private int LastPeopleCountForAvargeCalculation = 0;
    [HideInInspector]
    public LinkedList<CYESquadPersonController> People = new LinkedList<CYESquadPersonController>();
    private float LastPeopleHPSum = -1f;
    private float LastPeopleCount = -1f;
    /// <summary>
    /// Sum of the HPFracture values of the people spawned into People. Awake sets it to zero before
    /// the first spawn, so the starting value equals InitialPersonCount. For example, 2.5 gives
    /// 2.5.
    /// </summary>
    private float PeopleHPSum = 0f;
    private float HPSumFractureBeforeRound = 0f;
    [HideInInspector]
    public LinkedList<CYESquadPersonController> InactivePeople = new LinkedList<CYESquadPersonController>();
    private float LastInactivePeopleHPSum = -1f;
    private float LastInactivePeopleCount = -1f;
    private float InactivePeopleHPSum = 0f;
    [HideInInspector]
    public SQUAD_STATE CurrentSquadState = SQUAD_STATE.IDLE;
    [HideInInspector]
    public bool WaitForTileSeizure = false;
    private bool DuringCombat;
    [HideInInspector]
    public bool IsThisRealCombat;
    private bool Killed;
    [HideInInspector]
    public float LastKilledPeopleCount = 0f;
    [HideInInspector]
    public float LastEnemyKillingForce = 0f;
    [HideInInspector]
    public bool IsBlockedByDistantAttack;
    [HideInInspector]
    public bool IsBlocked;
    [HideInInspector]
    public bool IsAttackBlocked;
    private bool IsInWatchTower;
    private CYESquadDistantAttacks MainDistantAttacks;
    private bool IsAttackedFromDistant = false;
    private int TicksSinceLastIsAttackedFromDistant = 10;
    private bool IsAttackedFromActiveDistant = false;
    [HideInInspector]
    public List<CYESquadDistantAttacks> AttackingDistantAttackSquads = new List<CYESquadDistantAttacks>();
    [HideInInspector]
    public List<CYESquadBooster> BoostingSquads = new List<CYESquadBooster>();
    private int TicksSinceLastIsAttackedFromActiveDistant = 10;
    private int TicksSinceLastBlockingDistantAttack = 10;
    private int TicksSinceLastBlocking = 10;
    private int TicksSinceLastAttackBlocking = 10;
    private bool WaitForSquad = false;
    private bool WaitForSquadCount = false;
    private int TicksSinceLastWaitForSquad = 10;
    private float LifeTakingByTileTimer = 0;
    public Sprite SquadSymbol;
    public Sprite SquadBigSymbol;
    public SpriteRenderer SquadMorphEffect;
    public TextMesh SquadOverSizeEffect;
    private bool SquadOverSizeEffectForRecruiting = false;
    [HideInInspector]
    public CYEFlagController SquadFlag;
    private int LastFlagId = -1;
    [HideInInspector]
    public bool CanOffsetFlagBecauseTimeSinceReachTile;
    [HideInInspector]
    public CYEFlagController MovementTargetSquadFlag;
    private float TimeOfMove;
    [HideInInspector]
    public float FlagLifeTime = 0f;
    private bool WasResetFlagOpacity;
    public bool CanPlayFunnyIdleAnimation = true;
    private float FunnyIdleInterval = -1f;
    [HideInInspector]
    public Vector3 FlagPosOffset;
    private int PrevShouldFlagBeOver = -1;
    [HideInInspector]
    public bool IsDuringControll;
    [HideInInspector]
    public CYEInputModeGame CurrentInput;
    [HideInInspector]
    public bool IsSelected = false;
    private bool PrevIsSelected = false;
    [HideInInspector]
    public bool IsJustSelected = false;
    [HideInInspector]
    public bool NextIsSelected = false;
    [HideInInspector]
    GameObject SelectionObject;
    [HideInInspector]
    public GameObject TargetSelectionObject;
    [HideInInspector]
    private Quaternion SelectionObjectStartRot = Quaternion.identity;
    [HideInInspector]
    public float BlinkingDelta = 0f;
    private bool ShowTargetFlag = true;
    private float FlagAnimHeightPos = 0f;
    bool JustCreatetNewTargetFlag = false;
    [HideInInspector]
    public CYEPortalItemController LastVisitedPortal = null;
    [HideInInspector]
    public bool MovedOnSide;
    private float LastMinX = -0.4f;
    private float LastMaxX = 0.4f;
    private bool ReorganizeSquad = false;
    private bool ReorganizeByFight = false;
    [HideInInspector]
    public CYESquadTalkCloud TalkCloud;

    public float VoiceVolumeMultiply = 1f;
    bool WasBeginMeleeAttackVoiceStart = false;
    bool WasDistantAttackVoiceStart = false;
    bool WasWorkingVoiceStart = false;
    public bool UseVOFromDefaultSquad = false;
    public bool UseOnlyBarbarianVO = false;

    [Serializable]
    public struct VoiceClipsSet
    {
        public AudioClip[] BoostingVOs;
        public AudioClip[] TileMorphingVOs;
        public AudioClip[] HagglingVOs;
        public AudioClip[] WorkingVOs;
        public AudioClip[] MeleeAttackVOs;
        public AudioClip[] DistantAttackVOs;
        public AudioClip[] BeginCooldownVOs;
        public AudioClip[] CooldownVOs;

        /// <summary>
        /// Fills each clip array that is null or has no clips with a Clone of the matching array
        /// from `from`, and leaves arrays that already have clips alone. Clone copies the array but
        /// not the clips, so both sets refer to the same AudioClip objects while later swaps inside
        /// one array do not touch the other. An array that needs filling must not be null in
        /// `from`, or the Clone call throws. On a struct field, the call changes that field in
        /// place.
        /// </summary>
        public void OverwriteAllEmpty(VoiceClipsSet from)
        {
            if(BoostingVOs==null || BoostingVOs.Length<1)
            {
                BoostingVOs = (AudioClip[])from.BoostingVOs.Clone();
            }
            if (TileMorphingVOs == null || TileMorphingVOs.Length<1)
            {
                TileMorphingVOs = (AudioClip[])from.TileMorphingVOs.Clone();
            }
            if (HagglingVOs == null || HagglingVOs.Length<1)
            {
                HagglingVOs = (AudioClip[])from.HagglingVOs.Clone();
            }
            if (WorkingVOs == null || WorkingVOs.Length < 1)
            {
                WorkingVOs = (AudioClip[]) from.WorkingVOs.Clone();
            }
            if (MeleeAttackVOs == null || MeleeAttackVOs.Length < 1)
            {
                MeleeAttackVOs = (AudioClip[]) from.MeleeAttackVOs.Clone();
            }
            if (DistantAttackVOs == null || DistantAttackVOs.Length < 1)
            {
                DistantAttackVOs = (AudioClip[])from.DistantAttackVOs.Clone();
            }
            if (BeginCooldownVOs == null || BeginCooldownVOs.Length < 1)
            {
                BeginCooldownVOs = (AudioClip[]) from.BeginCooldownVOs.Clone();
            }
            if (CooldownVOs == null || CooldownVOs.Length < 1)
            {
                CooldownVOs =(AudioClip[]) from.CooldownVOs.Clone();
            }
            
        }
    }
    public VoiceSet BarbarianVoiceSet;
    public VoiceSet GeneriaVoiceSet;


    CYESoundObject BoostingVO;
    CYESoundObject TileMorphingVO;
    CYESoundObject HagglingVO;
    CYESoundObject WorkingVO;
    CYESoundObject MeleeAttackVO;
    CYESoundObject DistantAttackVO;
    CYESoundObject BeginCooldownVO;
    CYESoundObject CooldownVO;

    public float TimeToNextPlayMeleeAttackVO;
    float TimerToNextPlayMeleeAttackVO;
    public float TimeToNextPlayHagglingVO;
    float TimerToNextPlayHagglingVO;
    [Header("Sounds:")]
    public AudioClip[] MoveOrderSounds = new AudioClip[ 0 ];
    public AudioClip[] MorphToSounds = new AudioClip[ 0 ];
    public AudioClip[] FocusSounds = new AudioClip[ 0 ];
    public AudioClip[] AttackOrderSounds = new AudioClip[ 0 ];
    private bool WasInThisFramePlayedDieSound;
    private int WasInThisFramePlayedDieSoundTicks = 2;
    public AudioClip[] MeleeAttackSounds = new AudioClip[ 0 ];
    private AudioClip LastMeleeAttackSound;
    private float MeleeAttackSoundTimer = 0;
    private GameObject MeleeAttackSoundObject;
    public float VolumeMultiplyForMeleeAttackSound = 1f;
    public AudioClip[] MovementSounds = new AudioClip[ 0 ];
    public float VolumeMultiplyForMovementSound = 1f;
    public float InfluenceOfTheCountOnVolume = 0.3f;
    
	public float MinDelayForAdditionalMovementSound;
	public float MaxDelayForAdditionalMovementSound;
	private float DelayForAdditionalMovementSound = 0f;
	public float MinVolumeMultiplyForAdditionalMovementSound;
	public float MaxVolumeMultiplyForAdditionalMovementSound;
	private float VolumeMultiplyForAdditionalMovementSound = 0f;
	public float MovementSoundSpeedMultiply = 1f;
    public GameObject MovementSoundObjectPrefab;
    private GameObject MovementSoundObject;
    private float LastTimeIntervalForMovementSound = 0f;
    private float TimeSinceLastMovementSound = 0f;
    private int CurrentMovementSoundSampleID = 0;
    private int PrevMovementSoundSampleID = 0;

    private int TicksSinceLastGoOnSide = 2;
    [HideInInspector]
    public bool IsGoOnSide = true;

    private bool ShouldExtractResources = false;
    [HideInInspector]
    public bool IsResourcesExtracting = false;
    private int TicksSinceLastResourcesExtracting = 2;
    
    [HideInInspector]
    public GameObject SpawnPointObject;
    [HideInInspector]
    public GameObject ClickableMesh;
    private GameObject CameraObject;
    private List<Text> FlagTextElements = new List<Text>();
    private List<TextMesh> FlagTextMeshElements = new List<TextMesh>();
    private List<Text> TargetFlagTextElements = new List<Text>();
    private List<TextMesh> TargetFlagTextMeshElements = new List<TextMesh>();
    [HideInInspector]
    public CYETileController PreviousTile;
    private CYETileController MyTile;
    private float GlobalMovementCooldown = 1f;
    [HideInInspector]
    public CYESquadDragonBoss ThisDragon;
    [HideInInspector]
    public bool ThisIsDragon;
    private bool OtherIsMyDragon;
    [HideInInspector]
    public bool EnemyIsDragon;
    private CYESquadDragonBoss OtherMyDragon;
    private CYESquadDragonBoss EnemyDragon;
    private bool IsNoneSimpleton;
    [HideInInspector]
    public CYEDummyItemController ThisDummy;
    GameObject MoveEffect;
    [HideInInspector]
    public CYEBoostingEffect SparksFromBoostingEffect;
    private int CurrentMoveEffectID = -1;
    [HideInInspector]
    public CYEAISquadHelper AIHelper;
    [HideInInspector]
    public int NetID = 0;
    public bool WaitForNetMovement;
    TextMesh DebugTextMesh;
    TextMesh DebugTextMeshShadow;
    [HideInInspector]
    public CYESquadDistantAttacks WatchTowerDistantAttacks;
    [HideInInspector]
    public CYESquadDistantAttacks HelperDistantAttacks;
    [HideInInspector]
    public CYESquadBooster HelperBooster;
    bool WasStart = false;

    /// <summary>
    /// Squads with CanMeleeWithHis set go into AllAnimalSquads, with no check for duplicates. All
    /// other squads go into AllSquads, and only if they are not already in it. Registration with
    /// the tile comes last.
    /// </summary>
    void OnEnable()
    {
        if ( !CanMeleeWithHis )
        {
            if ( !CYEWorldController.Get().AllSquads.Contains( this ) )
            {
                CYEWorldController.Get().AllSquads.AddLast( this );
            }
        }
        else
        {
            CYEWorldController.Get().AllAnimalSquads.Add( this );
        }
        OnEnterTile();
    }

    /// <summary>
    /// Looks up the tile only when none is cached, so after a re-enable the squad registers with
    /// the tile it last had. It snaps CurrentPosition to that tile's center and tells the tile. It
    /// then sends EnterTile to the other components on this GameObject; DontRequireReceiver keeps
    /// Unity from reporting an error when none of them handles it.
    /// </summary>
    void OnEnterTile()
    {
        if ( !MyTile )
        {
            MyTile = CYEWorldController.Get().GetTileControllerAt( gameObject.transform.position );
        }
        if ( MyTile )
        {
            CurrentPosition = MyTile.transform.position;
            MyTile.OnSquadEnter( this );
            SendMessage( "EnterTile", MyTile, SendMessageOptions.DontRequireReceiver );
        }
    }

    /// <summary>
    /// Leaves the tile first, then removes itself from both world lists. A squad is in only one of
    /// them, and Remove on a missing item just returns false. The removal is skipped when
    /// CYEWorldController.Get() yields nothing.
    /// </summary>
    void OnDisable()
    {
        OnExitTile();
        if ( CYEWorldController.Get() )
        {
            CYEWorldController.Get().AllSquads.Remove( this );
            CYEWorldController.Get().AllAnimalSquads.Remove( this );
        }
    }

    /// <summary>
    /// Keeps MyTile after leaving, which is what lets OnEnterTile reuse it on the next enable.
    /// </summary>
    void OnExitTile()
    {
        if ( MyTile )
        {
            MyTile.OnSquadExit( this );
            SendMessage( "ExitTile", MyTile, SendMessageOptions.DontRequireReceiver );
        }
    }

    /// <summary>
    /// Unity runs this before OnEnable and Start, so people, flag and clickable mesh all exist
    /// before the squad registers with its tile.
    /// </summary>
    void Awake()
    {
        // The squad's own renderer is hidden; only the spawned people, the flag and the other
        // children are drawn.
        Renderer r = gameObject.GetComponent<Renderer>( );
        if ( r )
        {
            r.enabled = false;
        }

        // Each sound array left empty in the inspector is filled with a clone of the default
        // squad's array. The copy keeps later changes to this squad's arrays out of the shared
        // config.
        if ( CYEMainConfig.Get().GameplaySettings.DefaultSquad )
        {
            if ( MoveOrderSounds.Length <= 0 )
            {
                MoveOrderSounds = (AudioClip[]) CYEMainConfig.Get().GameplaySettings.DefaultSquad.MoveOrderSounds.Clone( );
            }
            if ( MorphToSounds.Length <= 0 )
            {
                MorphToSounds = (AudioClip[]) CYEMainConfig.Get().GameplaySettings.DefaultSquad.MorphToSounds.Clone( );
            }
            if ( FocusSounds.Length <= 0 )
            {
                FocusSounds = (AudioClip[]) CYEMainConfig.Get().GameplaySettings.DefaultSquad.FocusSounds.Clone( );
            }
            if ( AttackOrderSounds.Length <= 0 )
            {
                AttackOrderSounds = (AudioClip[]) CYEMainConfig.Get().GameplaySettings.DefaultSquad.AttackOrderSounds.Clone( );
            }
            if ( MeleeAttackSounds.Length <= 0 )
            {
                MeleeAttackSounds = (AudioClip[]) CYEMainConfig.Get().GameplaySettings.DefaultSquad.MeleeAttackSounds.Clone( );
            }
            if ( MovementSounds.Length <= 0 )
            {
                MovementSounds = (AudioClip[]) CYEMainConfig.Get().GameplaySettings.DefaultSquad.MovementSounds.Clone( );
            }
            if ( !MovementSoundObjectPrefab )
            {
                MovementSoundObjectPrefab = CYEMainConfig.Get().GameplaySettings.DefaultSquad.MovementSoundObjectPrefab;
            }

            // Voice sets are filled from the default squad only when UseVOFromDefaultSquad is set,
            // and only in slots that are empty.
            if (UseVOFromDefaultSquad)
            {
                BarbarianVoiceSet.OverwriteAllEmpty(CYEMainConfig.Get().GameplaySettings.DefaultSquad.BarbarianVoiceSet);
                GeneriaVoiceSet.OverwriteAllEmpty(CYEMainConfig.Get().GameplaySettings.DefaultSquad.GeneriaVoiceSet);
            }
        }

        AIHelper = GetComponent<CYEAISquadHelper>();
        HelperBooster = GetComponent<CYESquadBooster>();

        // The SpawnPoint child is optional. When it exists, IniPersonsByCount puts every new
        // person on it instead of the squad's position.
        Transform st = transform.FindChild( "SpawnPoint" );
        if ( st )
            SpawnPointObject = st.gameObject;

        // Snaps the squad onto the tile grid before anything reads its position.
        gameObject.transform.position = CYEWorldController.Get().SnapToEveryTile( gameObject.transform.position );
        DefaultAttackMult = AttackMult;
        DefaultMyDefenseAgainstMelee = MyDefenseAgainstMelee;
        DefaultMyDefenseAgainstDistantAttack = MyDefenseAgainstDistantAttack;
        // Both HP sums restart at zero, so IniPersonsByCount builds PeopleHPSum from nothing.
        PeopleHPSum = InactivePeopleHPSum = 0f;
        UnityEngine.Random.seed = (int) Time.time;
        IniPersonsByCount( InitialPersonCount );
        InitialPersonCount = 0;

        // Only squads without CanMeleeWithHis get a flag. The flag is moved under this squad, as
        // its last child, if it is not there already.
        if ( !CanMeleeWithHis )
        {
            SquadFlag = SpawnSquadFlag( );
        }
        if ( SquadFlag && SquadFlag.transform.parent != gameObject.transform )
        {
            SquadFlag.transform.parent = gameObject.transform;
            SquadFlag.transform.SetAsLastSibling( );
        }
        FlagLifeTime = 0f;

        // The clickable mesh is taken from the pool with CYE_PLAYER.MAX as the player and placed
        // at the squad's local origin.
        if ( CanBeControlled && CYEPoolManager.Get() )
        {
            ClickableMesh = CYEPoolManager.Get().Pull( CYEPoolManager.ObjectType.SQUAD_CLICKABLE_MESH, CYE_PLAYER.MAX );
        }

        if ( ClickableMesh )
        {
            ClickableMesh.transform.parent = gameObject.transform;
            ClickableMesh.transform.localPosition = Vector3.zero;
        }

        // All five average positions start at the squad's position, so none of them is left at the
        // world origin before CalculateAvargePeoplePosition first runs.
        AvargePeoplePosition = PreviousAvargePeoplePosition = AvargeSpritePeoplePosition = AvargeActivePeoplePosition = AvargeInactivePeoplePosition = transform.position;
        CalculateAvargePeoplePosition( true );
        
        // On the story map the clickable mesh keeps its local-origin position. In both cases the
        // flag is set 0.06 units below the mesh.
        if ( ClickableMesh )
        {
            if ( !CYEWorldController.Get().StoryMapController )
            {
                ClickableMesh.transform.position = AvargePeoplePosition;
            }

            if ( SquadFlag )
            {
                SquadFlag.transform.position = ClickableMesh.transform.position + new Vector3( 0f, -0.06f, 0f );
            }
        }

        // When the world controller has no main camera, the squad falls back to searching for a
        // GameObject named "Main Camera".
        if ( CYEWorldController.Get().MainCamera )
        {
            CameraObject = CYEWorldController.Get().MainCamera.gameObject;
        }
        else
        {
            CameraObject = GameObject.Find( "Main Camera" );
        }

        // Snapped to the grid in the same way as the squad's own position above.
        PreviousPosition = CYEWorldController.Get().SnapToEveryTile( transform.position );
        MainDistantAttacks = GetComponent<CYESquadDistantAttacks>();
        // The helper for distant attacks starts as the squad's own CYESquadDistantAttacks
        // component, which may be null.
        HelperDistantAttacks = MainDistantAttacks;
        
        UpdateHPSum( );
        UpdateFlagText( false );
        UpdateTargetFlagText();

        ThisDragon = GetComponent<CYESquadDragonBoss>();
        if(ThisDragon)
        {
            ThisIsDragon = true;
        }

        // The spawner prefab must carry a CYESquadSpawner, or GetComponent returns null and
        // reading SquadPrefab throws.
        if ( SquadSpawnerPrefab )
        {
            SquadPrefab = SquadSpawnerPrefab.GetComponent<CYESquadSpawner>().SquadPrefab;
        }

        // The interval is drawn once, between the config's min and max. It stays -1 when funny
        // idles are turned off.
        if ( CanPlayFunnyIdleAnimation )
        {
            FunnyIdleInterval = UnityEngine.Random.Range( CYEMainConfig.Get().GraphicsSettings.MinFunnyIdleInterval, CYEMainConfig.Get().GraphicsSettings.MaxFunnyIdleInterval );
        }

        // Debug text is added only for squads that are not under a dummy item, when the config
        // asks for it and the net army controller exists.
        ThisDummy = GetComponentInParent<CYEDummyItemController>();
        if (!ThisDummy && CYEMainConfig.Get().DebugSettings.ShowSquadDebugText && CYENetArmyController.Get())
        {
            //net debug
            GameObject debugText = new GameObject( "DebugText" );
            debugText.transform.parent = transform;
            debugText.transform.localPosition = new Vector3( -0.5f, -0.15f, 0f );
            debugText.transform.localScale = Vector3.one*0.1f;
            DebugTextMesh = debugText.AddComponent<TextMesh>();
            DebugTextMesh.fontStyle = FontStyle.Bold;
            DebugTextMesh.text = "DebugText";

            // The shadow is a copy of the debug text moved 0.015 right and 0.015 down, colored
            // black and given sorting order -1, so it draws behind the main text as a drop shadow.
            GameObject debugTextShadow = GameObject.Instantiate( debugText );
            debugTextShadow.transform.parent = transform;
            debugTextShadow.transform.localPosition = debugText.transform.localPosition + new Vector3( 0.015f, -0.015f, 0f );
            debugTextShadow.transform.localScale = debugText.transform.localScale;
            DebugTextMeshShadow = debugTextShadow.GetComponent<TextMesh>();
            DebugTextMeshShadow.color = Color.black;
            MeshRenderer mr = DebugTextMeshShadow.GetComponent<MeshRenderer>();
            mr.sortingOrder = -1;
        }
        IsNoneSimpleton = Player == CYE_PLAYER.NONE && SquadType == "Peasant";
    }

    public GameObject SquadSpawnerPrefab;
    GameObject SquadPrefab;
    public bool CanMeleeWithHis = false;

    public CYE_PLAYER Player = CYE_PLAYER.NONE;

    public string ExcludedItems;

    [HideInInspector]
    public bool IsDuringBuilding;
    [HideInInspector]
    public bool IsDuringBuildingIncomplete;
    [HideInInspector]
    public GameObject BoostEffect;

    /// <summary>
    /// Spawns people until newCount is used up, and each person takes away its HPFracture. The last
    /// person gets only what remains. If every person's HPFracture is 1, a count of 2.5 gives three
    /// people with 1, 1 and 0.5, and PeopleHPSum grows by 2.5. The loop needs each spawned person
    /// to have a positive HPFracture, and it stops at once if PersonPrefab is missing.
    /// </summary>
    public void IniPersonsByCount( float newCount )
    {
        float currentCount = newCount;

        // Picks prefabs in turn. addInd starts at -2, so the first person uses PersonPrefab. Then
        // come the additional prefabs by index, and when addInd passes the end it resets to -1 and
        // PersonPrefab is used again. With two extras the order is main, A0, A1, main, A0, and so
        // on. A null entry in the list falls back to PersonPrefab for its turn.
        int addInd = -2;
        while ( currentCount > 0 && PersonPrefab )
        {
            GameObject newPerson = null;
            GameObject curPrefab = PersonPrefab;
            ++addInd;
            if ( AdditionalPersonPrefabs.Count > 0 && addInd >= 0 )
            {
                if ( addInd >= AdditionalPersonPrefabs.Count )
                {
                    addInd = -1;
                }
                else if ( addInd >= 0 && addInd < AdditionalPersonPrefabs.Count && AdditionalPersonPrefabs[ addInd ] )
                {
                    curPrefab = AdditionalPersonPrefabs[ addInd ];
                }
            }

            newPerson = InstantiateNewPerson( gameObject.transform.position, PersonPrefab.transform.rotation, curPrefab );

            CYESquadPersonController newPersonContr = newPerson.GetComponent<CYESquadPersonController>();
            newPersonContr.IsActive = true;
            newPersonContr.MySquad = this;
            newPersonContr.BornTime = newPersonContr.MaxBornTime;
            People.AddLast( newPersonContr.LLNode );

            // When less HP remains than a full person holds, the person is cut down to that
            // remainder, so the total HP matches newCount exactly.
            if ( currentCount >= newPersonContr.HPFracture )
            {
                PeopleHPSum += newPersonContr.HPFracture;
            }
            else
            {
                PeopleHPSum += currentCount;
                newPersonContr.HPFracture = currentCount;
            }
            currentCount -= newPersonContr.HPFracture;

            newPersonContr.SetPlayer( Player );

            // When SpawnPoint exists, the transform, StartPos and CurrentPos all start there.
            if ( SpawnPointObject )
            {
                newPersonContr.transform.position = newPersonContr.StartPos = newPersonContr.CurrentPos = SpawnPointObject.transform.position;
            }

            newPersonContr.UpdateMyPosition( 0f, 0f, 0f, 0f );
        }
        InitialPersonCount = 0;
    }

    /// <summary>
    /// Uses newPrefab when it is given, otherwise PersonPrefab, and returns null when neither is
    /// set. The new object is placed at this squad's position with the chosen prefab's rotation.
    /// Callers read CYESquadPersonController from the result, so the prefabs must carry that
    /// component.
    /// </summary>
    public GameObject InstantiateNewPerson( Vector3 position, Quaternion rotation, GameObject newPrefab = null )
    {
        if ( newPrefab )
        {
            return Instantiate( newPrefab, gameObject.transform.position, newPrefab.transform.rotation ) as GameObject;
        }
        else if ( PersonPrefab )
        {
            return Instantiate( PersonPrefab, gameObject.transform.position, PersonPrefab.transform.rotation ) as GameObject;
        }
        return null;
    }

    /// <summary>
    /// Returns null when PersonPrefab is not set; otherwise spawns one person from PersonPrefab.
    /// </summary>
    public GameObject InstantiateNewPerson()
    {
        if ( PersonPrefab )
        {
            return InstantiateNewPerson( transform.position, PersonPrefab.transform.rotation, PersonPrefab );
        }
        return null;
    }
    
    CYELineDrawer LineDrawer;
    private float SquadMoveTimer;
    [HideInInspector]
    public float PeopleToSend;
    private float SendedPeople;
    private bool DuringMovement;
    [HideInInspector]
    public bool PathByPathFinding;
    [HideInInspector]
    public Vector3 PreviousPosition;
    [HideInInspector]
    public Vector3 CurrentPosition;
    private CYETileController DestinationTile;
    [HideInInspector]
    public CYESquadController DestinationSquad;
    [HideInInspector]
    public bool IsJustReachTile;
    private int IsJustReachTileCount;
    [HideInInspector]
    public float TimeSinceReachTile;
    [HideInInspector]
    public CYESquadController FromSquad;

    /// <summary>
    /// A line drawer is pulled from the pool for a player, and the check below treats PLAYER2 as a
    /// different kind from every other player. When the player changes across that line, the
    /// current drawer gets the current path and goes back to the pool, or is destroyed when there
    /// is no pool. Then a new one is pulled for the given player. On the story map a drawer is
    /// pulled only if the input settings allow squad paths there.
    /// </summary>
    void UpdateLineDrawer( CYE_PLAYER player )
    {
        if ( LineDrawer )
        {
            if ( ( LineDrawer.Player != CYE_PLAYER.PLAYER2 && player == CYE_PLAYER.PLAYER2 ) || ( LineDrawer.Player == CYE_PLAYER.PLAYER2 && player != CYE_PLAYER.PLAYER2 ) )
            {
                if ( CYEPoolManager.Get() )
                {
                    LineDrawer.SetPath( Path );
                    CYEPoolManager.Get().Push( LineDrawer.gameObject, CYEPoolManager.ObjectType.SQUAD_LINE_DRAWER );
                    LineDrawer = null;
                }
                else
                {
                    Destroy( LineDrawer );
                    LineDrawer = null;
                }
            }
        }
        if ( !LineDrawer )
        {
            if ( !CYEWorldController.Get().StoryMapController || CYEMainConfig.Get().InputSettings.ShowSquadPathInStoryMap )
            {
                // Only squads of a human player that are not dummies get a drawer. This check uses
                // the Player field, while the pull uses the player argument.
                if ( CYEPoolManager.Get() && CYEWorldController.Get().IsHumanPlayer( Player ) && !ThisDummy )
                {
                    GameObject lineDrawerObj = CYEPoolManager.Get().Pull( CYEPoolManager.ObjectType.SQUAD_LINE_DRAWER, player );
                    if ( lineDrawerObj )
                    {
                        LineDrawer = lineDrawerObj.GetComponent<CYELineDrawer>();
                    }
                }
                if ( LineDrawer )
                {
                    LineDrawer.transform.parent = transform;
                }
            }
        }
    }

    ArrayList DrawPath = new ArrayList();
    void Start()
    {
        // Start runs after Awake and OnEnable, so the flag, the clickable mesh and the tile
        // registration already exist here.
        UpdateLineDrawer( Player );

        // Used only when OnEnable found no tile. This lookup caches the tile and its center but
        // does not call OnSquadEnter or send EnterTile.
        if ( !MyTile )
        {
            MyTile = CYEWorldController.Get().GetTileControllerAt( gameObject.transform.position );
            if ( MyTile )
            {
                CurrentPosition = MyTile.transform.position;
            }
        }

        // A squad with no parent is put under the world's squads container.
        if ( !transform.parent )
        {
            transform.parent = CYEWorldController.Get().SquadsContainerObject.transform;
        }

        UpdateFlagGraphics( );

        UpdateTileUnderPerson( );

         WasStart = true;
    }

    /// <summary>
    /// A squad whose CYEResourceController regenerates a positive amount per interval is never
    /// destroyed here; it only ends any combat in progress and returns. Any other squad gives its
    /// clickable mesh, flag, target flag and line drawer back to the pool, or destroys them when
    /// there is no pool. Then it destroys its GameObject, whose OnDisable takes it off its tile and
    /// out of the world lists.
    /// </summary>
    public void DestroySquad()
    {
        CYEResourceController resCont = GetComponent<CYEResourceController>();
        if ( resCont && resCont.RegeneratedQuantityPerInterval > 0f )
        {
            if ( DuringCombat )
            {
                OnFinishCombat();
            }
            return;
        }
        if ( ClickableMesh )
        {
            if ( CYEPoolManager.Get() )
            {
                CYEPoolManager.Get().Push( ClickableMesh, CYEPoolManager.ObjectType.SQUAD_CLICKABLE_MESH );
            }
            else
            {
                Destroy( ClickableMesh );
            }
            ClickableMesh = null;
        }

        if ( SquadFlag )
        {
            if ( CYEPoolManager.Get() )
            {
                CYEPoolManager.Get().Push( SquadFlag.gameObject, CYEPoolManager.ObjectType.SQUAD_FLAG );
                SquadFlag = null;
            }
            else
            {
                Destroy( SquadFlag );
            }
        }

        if ( MovementTargetSquadFlag )
        {
            RemoveTargetFlag();
        }

        // The path is cleared before the drawer gets it, so the pooled drawer holds no route when
        // it is reused.
        Path.Clear();
        if ( LineDrawer )
        {
            if ( CYEPoolManager.Get() )
            {
                LineDrawer.SetPath( Path );
                CYEPoolManager.Get().Push( LineDrawer.gameObject, CYEPoolManager.ObjectType.SQUAD_LINE_DRAWER );
                LineDrawer = null;
            }
            else
            {
                Destroy( LineDrawer );
            }
        }

        // Sets the boosting sparks to zero before the squad's objects are destroyed.
        if ( SparksFromBoostingEffect )
        {
            SparksFromBoostingEffect.SetSparksCount( 0 );
        }

        RemoveTargetFlag();

        Destroy( gameObject );
    }

    private List<CYESquadController> SquadsAtTile = new List<CYESquadController>();

    float PrevInactivePeopleHPSumValueForMovement = -1f;
}
