/*
 * Holds the game's tunable values as plain serializable classes, split into input, gameplay,
 * debug, combat, graphics and audio groups, so Unity can show and save them as nested fields in
 * the inspector. Field initializers give the starting values for a fresh instance, and values
 * saved in a scene or asset replace them. Most of the code is data; the only method is
 * GetDefaultFlagOffset. It reads the main camera's Multiplier through CYEWorldController.Get() and
 * returns a lowered copy of the default flag offset.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Marked serializable so its public fields are stored and edited as one nested block wherever an
/// instance is declared as a field.
/// </summary>
[System.Serializable]
public class CYEInputSettings
{
    public Texture2D HoldingCursorTexture32;
    public Texture2D HoldingCursorTexture64;
    /// <summary>
    /// HideInInspector removes the field from the inspector, but because it is public it is still
    /// serialized with the rest of the object.
    /// </summary>
    [HideInInspector]
    public float CurrentCursorAnimationTime;

    public bool ToggleGraphicCursor = true;
    /// <summary>
    /// Each entry pairs a texture with a float time, and the two lists below hold separate
    /// sequences of these entries.
    /// </summary>
    [Serializable]
    public class CursorTextures
    {
        public Texture2D CursorTexture;
        public float TimeToNextTexture;
    }
    public List<CursorTextures> CursorTextures32 = new List<CursorTextures>();
    public List<CursorTextures> CursorTextures64 = new List<CursorTextures>();


    /// <summary>
    /// Bundles the sprite used at rest with a UnityEngine.UI.SpriteState, which carries the
    /// highlighted, pressed, selected and disabled sprites of a sprite-swap transition, so three
    /// ready-made colour sets can be assigned.
    /// </summary>
    [System.Serializable]
    public class ButtonSpriteStateSet
    {
        public Sprite NormalSprite;
        public UnityEngine.UI.SpriteState Set;
    }
    public ButtonSpriteStateSet RedButtonSpriteState;
    public ButtonSpriteStateSet YellowButtonSpriteState;
    public ButtonSpriteStateSet GreyButtonSpriteState;

    public GameObject GenericMessageBox;
    public GameObject GenericMessageBoxNoHeader;

    public GameObject LineDrawerPrefab;
    public GameObject GeneriaLineDrawerPrefab;

    //StoryMap Settings
    public GameObject StoryMapLineDrawerPrefab;
    public GameObject StoryMapSquadTargetPrefab;

    public bool ShowSquadPathInStoryMap = false;

    public bool BlinkingSelectedSquad = true;

    public GameObject SquadCountButtonPrefab;
    public GameObject SquadSmoothCountButtonPrefab;
    public CYESquadSmoothCountController SquadSmoothCountPanelPlayer1Prefab;
    public CYESquadSmoothCountController SquadSmoothCountPanelPlayer2Prefab;

    public AudioClip AddingPathSound;
    public AudioClip DeletePathSound;

    public int MaxPathLenght = 10;

    public float StartMoveDelay = 1f;
    public float PersonMoveAcceleration = -0.01f;
    public float MinPersonMovePeriod = 0.01f;
    public float PersonMovePeriod = 0.1f;

    public float WrongPathTransparency = 0.5f;

    public bool RadialMenuForPeopleToSend = true;
    public bool RadialMenuSmoothNumberSetting = true;

    public bool RadialMenuTapTap = true;
    public bool RadialMenuTenHalfFull = true;

    public bool CancelOnlyAfterTapOnSquad = true;

    public bool CancelAfterSendingPeople = true;

    public bool AutomaticPath = true;

    public bool CanDragStoryMap = true;
    public bool CanSendOversizePeopleCount = true;

    public bool CanMoveTroughSameType = true;

    public bool ContinueSquadMovementPathAfterBlocking = true;
    /// <summary>
    /// Components are red, green, blue and alpha, so the default is fully opaque pure green.
    /// </summary>
    public Color ColorMixSelectedSquad = new Color(0f,1,0,1f);
}

[System.Serializable]
public class CYEGameplaySettings
{
    public float GameSpeed = 1f;
    public GameObject IngameUIPrefab;
    public GameObject StoryMapUIPrefab;
    public GameObject AlmanachPrefab;

    public GameObject SquadFlagPrefab;
    public Vector3 SquadMoveOrderFlagOffset = new Vector3(0,0,0);
    public GameObject BuildingBannerPrefab;
    public GameObject StoryMapBannerPrefab;

    public float PeopleCapPerSquad = 50f;
    /// <summary>
    /// Hidden from the inspector yet still serialized, and it starts at 1 on a fresh instance.
    /// </summary>
    [HideInInspector]
    public float VisiblePeopleRatio = 1f;

    public CYESquadController DefaultSquad;

    public float DefaultHPFracture = 1f;
    public float MinimumKillCountPerSquad = 0.1f;

    /**
	 * The rate at which nodes pass into field control if no enemy squads are in the vicinity.
   **/
    public float MinimumTileTakeOverSpeed = 0.1f;

    /**
     * Single person cost adding slowly, to be far from errors caused by double clicking.
     **/
    public float BuildingSinglePersonCostTimeInterval = 0.1f;

    public float TileMorphingProgressFalldownTimeMult = 0.05f;

    public bool MoveAndSeize = false; // false = must be at 100% "tile take over" before attempting to pass a node or attack an enemy squad,
    public bool CanMoveFromEnemyToEnemyTile = true;

    public Material TileMorphMaterial;
    public Material OurDefaultMaterial;

    public float NoMyTileMoveSpeedMultiply = 0.5f;

    public GameObject BarbarianSquadSelectionPrefab;
    public GameObject GeneriaSquadSelectionPrefab;

    public GameObject BeerTributeIconPrefab;

    public int MaxBeerTributeCountPerIcon = 10;

    public bool DefaultShowHints = true;
    public bool HideAdditionalGoalsBeforeMain = false;

    public bool ForceSetShowHintsToDefault = false;
}

[System.Serializable]
public class CYEDebugSettings
{
    /// <summary>
    /// These flags have no initializer, so a fresh instance starts with every one of them false
    /// except CeilingDisplayedSquadCount, which starts true.
    /// </summary>
    public bool ShowFPS;
    public bool ShowResourcesDebug;
    public bool ShowDebugBattleName;
    public bool ShowItemDebugText;
    public bool ShowSquadDebugText;
    public bool ShowMissionGoalsOnStart;
    public bool ShowResetGameButton;
    public bool ShowUnlockAllButton;

    public bool ShowUISelectionRectangle;

    public bool ShowFasterButtonInMulti;

    public bool EnableMultiplayerDebugMode;

    public bool CeilingDisplayedSquadCount = true;
}

/// <summary>
/// With the default CombatTickInterval of 0.1 seconds, each squad gets ten combat ticks per second.
/// </summary>
[System.Serializable]
public class CYECombatSettings
{
    /**
	 * Seconds between combat ticks for each squad.
   **/
    public float CombatTickInterval = 0.1f;
    /**
	 * Adjusts the power of a squad per combat tick.
   **/
    public float CombatTickPowerMultiplier = .2f;
    /**
	 * The constant for the mass effect to occur for a particular battle.
   **/
    public float MassEffectConst = .5f;
}

/// <summary>
/// Both fields are initialized, so a fresh container has an empty name and an empty, non-null
/// sprite list rather than nulls.
/// </summary>
[Serializable]
public class CYESpriteCombineContainer
{
	public string TypeName = string.Empty;
	public List<Sprite> SpritesContainer = new List<Sprite>();
}

[Serializable]
public class CYEGraphicsSettings
{
    public float PeopleScale = 1f;

    public float AnotherDieAnimationProbability = 0.5f;

    public float ExplodeDieAnimationProbability = 0.5f;

    public float ExplodeDieAnimAfterHitGroundProbability = 0.1f;

	/// <summary>
	/// Has no initializer, so it is zero on a fresh instance until a value is saved for it.
	/// </summary>
	public float TimeToDestroyPersonAfterDie;

    public float MaxPersonCorpsesOnScene = 100;

    public float TimeToExplodeAfterDie = 0.15f;

    public float MinKickbackDieDistance = 0.5f;
    public float MaxKickbackDieDistance = 1f;

    //Visual
    public float MinFunnyIdleInterval = 4f;
    public float MaxFunnyIdleInterval = 15f;

    //Banner blob light
	public GameObject BlobLightPrefab;

    public Vector3 DefaultFlagOffset = new Vector3(0.35f, -0.35f, 0f);

    public GameObject DuringBuildingEffectPrefab;
    public GameObject BuildingFinishEffectPrefab;

    public GameObject ExplosionPrefab;
    public GameObject ExplosionSmokeEffectPrefab;

    public GameObject BloodSplashPrefab;
    public GameObject BloodExplodeEffectPrefab;

    public GameObject BuildingSkullPrefab;

    public GameObject[] SquadFightEffectPrefabs;
    public GameObject[] SquadMoveEffectPrefabs;

	public GameObject TileTakeOverEffectPrefab;

	public GameObject WaterSplashEffectPrefab;
	public GameObject SwampSplashEffectPrefab;

	public GameObject SquadOverSizeEffectPrefab;

	public Sprite RespectAchievedSprite;
	public Sprite RespectUnachievedSprite;

	/// <summary>
	/// Starts as an empty list, so code iterating it needs no null check on a fresh instance.
	/// </summary>
	public List<CYESpriteCombineContainer> SpritesCombineContainers = new List<CYESpriteCombineContainer>();

    public List<CYEFontController.FontPreset> FontsPresets = new List<CYEFontController.FontPreset>();

    public CYESquadTalkCloud SquadTalkCloud;

    public bool SwitchLanguage;

    public Sprite InvertedWaterSprite;

    public CYERichTextPresets RichTextPresets;

    /// <summary>
    /// DefaultFlagOffset is a Vector3 struct, so the local variable is a copy and the serialized
    /// field is never changed. It must be called only when CYEWorldController.Get() returns a
    /// controller whose MainCamera is set, since the chain is dereferenced with no null checks.
    /// Example: with the default (0.35, -0.35, 0) and a Multiplier of 2.5, the result is (0.35,
    /// -0.365, 0).
    /// </summary>
    public Vector3 GetDefaultFlagOffset()
    {
        //Modify flag offset for different camera multipliers (changed with near clip plane)
        Vector3 flagOffset = DefaultFlagOffset;
        // The comparisons use exact float equality, so a Multiplier such as 1.75, or one that only
        // approximates 2.5, matches no branch and the offset comes back unchanged.
        if (CYEWorldController.Get().MainCamera.Multiplier == 1.5f)
        {
            // Multipliers 1.5 and 2 get the same 0.01 drop, so the default y of -0.35 becomes
            // -0.36 in both cases.
            flagOffset.y -= 0.01f;
        }
        else if (CYEWorldController.Get().MainCamera.Multiplier == 2f)
        {
            flagOffset.y -= 0.01f;
        }
        else if (CYEWorldController.Get().MainCamera.Multiplier == 2.5f)
        {
            // The largest handled multiplier gets the largest drop, 0.015.
            flagOffset.y -= 0.015f;
        }
        return flagOffset;
    }
}

/// <summary>
/// The default pitch bounds span 0.95 to 1.05, which is five percent either side of 1.
/// </summary>
[System.Serializable]
public class CYEAudioSettings
{
    public GameObject SpawnSoundObjectPrefab;
    public float MinSpawnSoundObjectPitch = 0.95f;
    public float MaxSpawnSoundObjectPitch = 1.05f;
    public float SpawnSoundObjectVolumeVar = 0.1f;

    public float DefaultMinDistance = 10f;

    public bool SameVolumeAndMinDistanceForAllSounds = false;

    public AudioClip BuildingSound;
	public AudioClip BuildingTakingOverSound;
	/// <summary>
	/// The array fields hold sets of clips rather than a single clip, and Unity serializes them as
	/// empty arrays when nothing is assigned.
	/// </summary>
	public AudioClip[] BuildingTakeOverFinishSounds;
	public AudioClip[] BuildingFinishedSounds;
	public AudioClip[] TileTakingOverSounds;
	public AudioClip[] MovementInSwampSounds;
	public AudioClip[] TileTakeOverFinishSounds;
	public AudioClip[] SquadDeathSounds;
	public AudioClip[] SquadPersonDeathSounds;
	public AudioClip WinSplashSound;
	public AudioClip WinMusic;
	public AudioClip LoseSplashSound;
	public AudioClip LoseMusic;
	public AudioClip[] BeerTributeDropSounds;
	public AudioClip[] BeerTributePickSounds;
}
