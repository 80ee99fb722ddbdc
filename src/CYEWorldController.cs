/*
 * Coordinates one tile-based scene, which is either a battle or the campaign map. Awake resolves
 * the current campaign, resets other scene controllers and builds a grid of tiles with world
 * bounds; Start turns that grid into a walking graph and loads this battle's saved state; a static
 * Get() hands the single instance to everything else. Public lists of squads, buildings, tribute
 * icons and other scene objects are read each frame by Update and LateUpdate. Update keeps timers,
 * UI scale and tribute icons current. LateUpdate resolves batched distant damage, completes
 * mission goals and decides win, loss or draw until FinishedGame is set. Other helpers map world
 * points to tile indices, snap drag targets to tiles and to eight directions, find squads,
 * buildings and items, spawn and collect beer tributes, keep kill statistics per player, and swap
 * sprite slices and materials.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Awake requires child objects named Tiles, Squads and Buildings and a CYEWaterRender on this
/// object; Resources and Items children are created when they are missing.
/// </summary>
public class CYEWorldController : MonoBehaviour
{
    /// <summary>
    /// Cached instance returned by Get(); Awake sets it to this object before doing anything else.
    /// </summary>
    private static CYEWorldController m_Instance;
    /// <summary>
    /// Set on application quit so Get() stops searching the scene during shutdown; the next
    /// controller's Awake clears it.
    /// </summary>
    private static bool WasQuit = false;

    /// <summary>
    /// Unscaled seconds of actual play, advanced in Update only while time runs and the game is not
    /// finished, with each frame's step capped.
    /// </summary>
    [HideInInspector]
    public float TimeOfGameplay = 0;

    /// <summary>
    /// Scaled seconds since Awake with each frame's step capped; Awake and OnDestroy reset it to
    /// zero.
    /// </summary>
    [HideInInspector]
    public float TimeSinceAwake = 0;
    [HideInInspector]
    public float UnscaledTimeSinceAwake = 0;
    [HideInInspector]
    public bool WasDestroy = false;

    public GameObject ShopPrefab;

    public float CurrentPersonCorpsesOnSceneCount = 0;

    /// <summary>
    /// Turned false after a failed search, so later Get() calls return null without calling
    /// FindObjectOfType again, until ResetInstance, Awake, OnDestroy or OnApplicationQuit turns it
    /// back on.
    /// </summary>
    public static bool CanFindInstance = true;
    /// <summary>
    /// Returns the cached instance. It searches the scene only when the cache is null, the
    /// application has not quit and no earlier search has failed. Unity's overloaded == makes a
    /// destroyed instance compare as null, so after destruction the next call searches again. After
    /// quit, it returns whatever is cached without searching.
    /// </summary>
    public static CYEWorldController Get()
    {
        if (CanFindInstance && !WasQuit && m_Instance == null)
        {
            m_Instance = (CYEWorldController)FindObjectOfType(typeof(CYEWorldController));
            if (!m_Instance)
            {
                CanFindInstance = false;
            }
        }

        return m_Instance;
    }

    /// <summary>
    /// Forgets the cached instance and re-enables searching, so the next Get() looks the controller
    /// up again.
    /// </summary>
    public static void ResetInstance()
    {
        m_Instance = null;
        CYEWorldController.CanFindInstance = true;
    }

    /// <summary>
    /// Clears the timers and re-enables searching but keeps m_Instance; because the destroyed
    /// object compares as null, the next Get() searches the scene.
    /// </summary>
    void OnDestroy()
    {
        WasDestroy = true;
        TimeSinceAwake = 0;
        UnscaledTimeSinceAwake = 0;
        CanFindInstance = true;
    }

    void OnApplicationQuit()
    {
        WasQuit = true;
        CanFindInstance = true;
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if (!focusStatus)
        {
            if (Application.isMobilePlatform)
            {
            }
        }
    }

    /// <summary>
    /// Only acts when the app is being paused; resuming does nothing here.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // && binds tighter than ||, so this returns early either when a premium summary
            // message exists but its object is inactive, or on its own when the platform reports
            // an ad on screen.
            if (CYEPremiumSummaryMessage.Get() &&
                !CYEPremiumSummaryMessage.Get().gameObject.GetActive() ||
                CYEPlatformController.IsAdShowing())
            {
                return;
            }

            // IF MULTIPLAYER FIN GAME => LEAVE THE GAME!
            if (CYEIngameUI.Get() && CYENetArmyController.Get())
            {
                // In a networked battle (both the in-game UI and a network army controller exist),
                // pausing the app disconnects from Photon and sends the in-game UI back to the
                // campaign map instead of opening a pause menu.
                PhotonNetwork.Disconnect();
                CYEIngameUI.Get().OnContinue("campaign_map"); // Upon leave the room return to the map!
            }
            else
            {
                TryPauseGame();
            }
        }
    }

    /// <summary>
    /// Opens the pause menu of whichever UI is present. An open UI locker or message box, a
    /// finished game or an active dialogue panel blocks it. When an in-game UI exists, the
    /// story-map branch is never reached, even if the battle could not be paused.
    /// </summary>
    private void TryPauseGame()
    {
        if (CYEGenericUILocker.GetCurrentUILocker() ||
            CYEGenericMessageBox.GetCurrentMessageBox() ||
            FinishedGame ||
            CYEDialogueUI.Get().IsDialoguePanelActive())
        {
            return;
        }

        CYEIngameUI ingameUI = CYEIngameUI.Get();
        if (ingameUI)
        {
            // A battle can be paused only while its main game panel is up, no success, failure or
            // prepare splash is showing, and the setup phase reports the game as started.
            bool canPauseBattle = ingameUI.IsGamePanelActive() &&
                !ingameUI.IsSuccessSplashActive() &&
                !ingameUI.IsFailureSplashPanelActive() &&
                !ingameUI.IsPrepareSplashPanelActive() &&
                CYEMainSetupPhaseController.Get().IsGameStarted;

            if (canPauseBattle)
            {
                ingameUI.SetGamePanelActive(false);
                ingameUI.OnIngameMenuShow();
                ingameUI.SetPausePanelActive(true);
            }
            return;
        }

        CYEStoryMapUI storyMapUI = CYEStoryMapUI.Get();
        // On the story map the pause menu opens only from the map's own game panel, not while its
        // battle panel is open.
        if (storyMapUI && !storyMapUI.IsBattlePanelActive() && storyMapUI.IsGamePanelActive())
        {
            storyMapUI.SetGamePanelActive(false);
            storyMapUI.OnInStoryMapMenuShow();
            storyMapUI.SetPausePanelActive(true);
        }
    }

    [HideInInspector]
    public CYEStoryMapController StoryMapController = null;

    /// <summary>
    /// Static, so it keeps the value from the last Awake until the next scene's controller wakes;
    /// true when this object also carries a CYEStoryMapController.
    /// </summary>
    public static bool IsStoryMap = false;
    public const CYE_PLAYER GAME_SITE_PLAYER = CYE_PLAYER.PLAYER1;

    /// <summary>
    /// World box covering every tile, built in IniTiles. Its depth is stretched to 100 units, so
    /// the Contains probes in SnapToTile pass for any z within 50 units of the tile plane.
    /// </summary>
    [HideInInspector]
    public Bounds GlobalBounds;
    /// <summary>
    /// Copies of GlobalBounds.min and max taken in IniTiles and used by the snapping and index
    /// helpers; the min z is -50 because of the stretched depth.
    /// </summary>
    private Vector3 GlobalBoundsMin;
    private Vector3 GlobalBoundsMax;

    // Distant combat
    private int TickSinceLastDistantDamagesAdd = 0;

    /// <summary>
    /// Pending hits added by RegisterDistantCombatDamage, boxed in the ArrayList; TickDistantCombat
    /// applies them as one batch and then clears the list.
    /// </summary>
    public ArrayList DistantDamages = new ArrayList();

    /// <summary>
    /// Phase value that Update advances by frame time and wraps back into 0..1 whenever it passes
    /// 1.
    /// </summary>
    [HideInInspector]
    public float FlagsSwingDelta = 0;

    [HideInInspector]
    public bool ShowDragPathInBattle = true;

    public bool CanDragSquadInBattle = true;

    /// <summary>
    /// Margin generator from this object, kept only when it is active and enabled; LateUpdate waits
    /// for its WasBuild flag before recombining tiles.
    /// </summary>
    private CYEMarginGenerator MyMarginGen = null;

    /// <summary>
    /// The order of steps matters. The singleton is claimed first, so Get() calls below, including
    /// the one for MyMarginGen, return this object. The campaign is resolved before any campaign
    /// data is read. IniTiles must run before the camera is centred on GlobalBounds and before
    /// Start builds the walking graph. If no campaign can be resolved, the main menu is loaded and
    /// the rest of Awake is skipped, which leaves WasAwake false.
    /// </summary>
    private void Awake()
    {
        m_Instance = this;
        CanFindInstance = true;

        // Calls ResetInstance on the other scene-level controllers before anything below uses
        // their Get().
        CYEMainSetupPhaseController.ResetInstance();
        CYEIngameUI.ResetInstance();
        CYEStoryMapUI.ResetInstance();
        CYEDialogueUI.ResetInstance();
        CYEMainMenuUI.ResetInstance();
        CYENetArmyController.ResetInstance();

        // The static WasQuit is cleared here too, so Get() can search again in this scene.
        WasDestroy = false;
        WasQuit = false;
        TimeSinceAwake = 0;
        UnscaledTimeSinceAwake = 0;

        // Keeps the water renderer only when its component is enabled; a disabled one is stored as
        // null.
        WaterRender = GetComponent<CYEWaterRender>();
        if (!WaterRender.enabled)
        {
            WaterRender = null;
        }

        // A CYEStoryMapController on this object marks the scene as the campaign map: the game
        // state records that play started from the map and IsStoryMap is set. Any other scene is
        // treated as a battle.
        StoryMapController = this.gameObject.GetComponent<CYEStoryMapController>();
        if (StoryMapController)
        {
            CYEGameStateController.Get().GameState.IsStartFromMap = true;
            IsStoryMap = true;
        }
        else
        {
            IsStoryMap = false;
        }

        DayNightController = FindObjectOfType<CYEDayNightController>();

        // The story map passes an empty name and a battle passes the last active map name. A
        // failed update or a null CurrentCampaign aborts the scene.
        if (!CYEGameStateController.Get().UpdateCurrentCampaign(IsStoryMap ? string.Empty : CYEGameStateController.Get().LastActiveCampaignMapNameID) || CYEGameStateController.Get().CurrentCampaign == null)
        {
            Debug.LogError("NO CurrentCampaign!");
            Application.LoadLevel(CYEMainConfig.Get().MainMenuSceneName);
            return;
        }

        if (CYEGameStateController.Get().CurrentCampaign != null)
        {
            if (IsStoryMap)
            {
                // Only the story map records its campaign name here; battle scenes pass that name
                // back on their next Awake.
                CYEGameStateController.Get().LastActiveCampaignMapNameID = CYEGameStateController.Get().CurrentCampaign.NameID;
            }

            Debug.Log("CurrentCampaign = " + CYEGameStateController.Get().CurrentCampaign.NameID);
        }

        MyMarginGen = CYEWorldController.Get().GetComponent<CYEMarginGenerator>();
        if (MyMarginGen && !MyMarginGen.isActiveAndEnabled)
        {
            MyMarginGen = null;
        }

        if (!StoryMapController)
        {
            BattleDescription = FindObjectOfType<CYEBattleDescription>();
            // In a battle with no current battle name, the name of the CYEBattleDescription's
            // GameObject is used; if there is still none, only an error is logged and loading goes
            // on.
            if (CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID == null ||
                CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID == string.Empty)
            {
                if (BattleDescription)
                {
                    CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID = BattleDescription.gameObject.name;
                }
            }
            if (CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID == null ||
                CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID == string.Empty)
            {
                Debug.LogError("No Battle Name ID!");
            }
        }

        // Creates the shop from its prefab only when none exists yet, then calls Ini on it through
        // its own Get().
        if (ShopPrefab && CYEShopController.Get() == null)
        {
            Instantiate(ShopPrefab);
            CYEShopController.Get().Ini();
        }

        // UIScaleFactor copies the camera's Multiplier here and again in every Update.
        MainCamera = FindObjectOfType<CYECameraController>();
        if (MainCamera)
        {
            UIScaleFactor = MainCamera.Multiplier;
        }

        // FindChild gives null for a missing child, so these three children must exist; the
        // Resources and Items children below are created on demand and parented to this object.
        TilesContainer = gameObject.transform.FindChild("Tiles").gameObject;
        SquadsContainer = gameObject.transform.FindChild("Squads").gameObject;
        BuildingsContainer = gameObject.transform.FindChild("Buildings").gameObject;

        Transform resourcesContainer = gameObject.transform.FindChild("Resources");
        if (!resourcesContainer)
        {
            GameObject go = new GameObject("Resources");
            resourcesContainer = go.transform;
            resourcesContainer.parent = gameObject.transform;
        }
        ResourcesContainer = resourcesContainer.gameObject;

        Transform itemsContainer = gameObject.transform.FindChild("Items");
        if (!itemsContainer)
        {
            GameObject go = new GameObject("Items");
            itemsContainer = go.transform;
            itemsContainer.parent = gameObject.transform;
        }
        ItemsContainer = itemsContainer.gameObject;

        // From here on TileCountX, TileCountY, Tiles and GlobalBounds are valid; both counts are
        // -1 before this call.
        IniTiles();
        Debug.Log("TileCountX: " + TileCountX);
        Debug.Log("TileCountY: " + TileCountY);

        // Eight unit steps, starting east and going clockwise with y up: east, south-east, south,
        // south-west, west, north-west, north, north-east. SnapToPossibleDir chooses among them.
        PossibleDirections[0] = new Vector3(1, 0, 0);
        PossibleDirections[1] = new Vector3(1, -1, 0);
        PossibleDirections[2] = new Vector3(0, -1, 0);
        PossibleDirections[3] = new Vector3(-1, -1, 0);
        PossibleDirections[4] = new Vector3(-1, 0, 0);
        PossibleDirections[5] = new Vector3(-1, 1, 0);
        PossibleDirections[6] = new Vector3(0, 1, 0);
        PossibleDirections[7] = new Vector3(1, 1, 0);

        if (MainCamera)
        {
            // Centres the camera on the map in x and y, keeps its z, then lifts it 0.22 units.
            MainCamera.transform.position = new Vector3(GlobalBounds.center.x, GlobalBounds.center.y, MainCamera.transform.position.z);

            Vector3 vec = new Vector3(0, 0.22f, 0);
            MainCamera.transform.position += vec;
        }

        // HumanArmyControllers is filled only here, from components on this object;
        // UpdateArmyControllersExisting later re-reads ArmyControllers but not this list.
        HumanArmyControllers.Clear();
        HumanArmyControllers.AddRange(GetComponents<CYEHumanArmyController>());

        UpdateArmyControllersExisting();

        CYESoundManager.Get(); // Ini!

        WasAwake = true;
    }

    [HideInInspector]
    public bool WasAwake = false;
    [HideInInspector]
    public bool WasStart = false;

    /// <summary>
    /// Vector that CalculateIndexOfPositon writes into; only x and y are ever written, so returned
    /// indices carry z 0.
    /// </summary>
    private Vector3 IndexOfPositon2Return = Vector3.zero;

    /// <summary>
    /// Collects every tile in the scene, snaps each to the half-unit grid and grows GlobalBounds
    /// around a 1x1 box at each. It then derives tile counts from the bounds size and stores each
    /// tile in Tiles by its offset from the minimum corner, writing that index back into the tile.
    /// The starting bounds is a zero-size box at the origin, so the origin always lies inside
    /// GlobalBounds. Example: tiles at x 0.5, 1.5 and 2.5 give min.x 0, size.x 3, TileCountX 3 and
    /// columns 0, 1 and 2.
    /// </summary>
    public void IniTiles()
    {
        AllTiles = FindObjectsOfType<CYETileController>();
        GlobalBounds = new Bounds();

        foreach (CYETileController controller in AllTiles)
        {
            // Rounding twice the coordinate and halving it snaps to multiples of 0.5, e.g. 1.37
            // becomes round(2.74) = 3, then 1.5; z is forced to 0.
            controller.transform.position = new Vector3(Mathf.Round(controller.transform.position.x*2)*0.5f, Mathf.Round(controller.transform.position.y*2)*0.5f, 0);

            Bounds bounds = new Bounds(controller.transform.position, new Vector3(1, 1, 1));
            GlobalBounds.Encapsulate(bounds);
        }

        // Adds a zero-width, 100-deep box at the current centre, so GlobalBounds spans z -50 to 50
        // without changing its x and y extent.
        Bounds bstar = new Bounds(GlobalBounds.center, new Vector3(0, 0, 100));
        GlobalBounds.Encapsulate(bstar);

        TileCountX = Mathf.RoundToInt(GlobalBounds.size.x);
        TileCountY = Mathf.RoundToInt(GlobalBounds.size.y);
        Tiles = new CYETileController[TileCountX, TileCountY];

        GlobalBoundsMin = GlobalBounds.min;
        GlobalBoundsMax = GlobalBounds.max;

        foreach (CYETileController controller in AllTiles)
        {
            if (!controller)
            {
                continue;
            }

            // Truncating the offset picks the cell: a tile at x 2.5 with min.x 0 gives an offset
            // of 2.5 and is stored in column 2.
            int i = (int)(controller.transform.position.x - GlobalBounds.min.x);
            int j = (int)(controller.transform.position.y - GlobalBounds.min.y);
            Tiles[i, j] = controller;
            controller.TileIndex.x = i;
            controller.TileIndex.y = j;
        }
    }

    /// <summary>
    /// Runs after the scene's Awake calls, so the grid from IniTiles exists. It builds WalkingGraph
    /// from that grid, sets the game speed, loads or creates this battle's saved state and counts
    /// the visit, and may stop time at once to show intro stuff. Squad flags and building banners
    /// are refreshed last.
    /// </summary>
    void Start()
    {
        CYEGameStateController.Get().ForceSaveInCloud = true;
        CYEPlatformController.LastSceneWhereAdsWasDisplayed = -1;

        CurrentCameraPosition = Camera.main.transform.position;

        UpdateArmyControllersExisting();

        // With no network army controller in the scene, any open Photon connection is closed and
        // Photon runs in offline mode.
        if (FindObjectOfType<CYENetArmyController>() == null)
        {
            if (PhotonNetwork.connected)
            {
                PhotonNetwork.Disconnect();
            }

            PhotonNetwork.offlineMode = true;
        }

        // Ini Walking Graph
        BuildWalkingGraph(WalkingGraph);

        // Game speed comes from config; code elsewhere in this class treats a time scale of 0 as
        // paused.
        Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;

        if (!StoryMapController)
        {
            // Battle state is keyed by the loaded scene name and created if missing; its WasWon
            // value is kept in PrevBattleStateWon before this visit can change it.
            BattleState = GetBattleStateFromSave(Application.loadedLevelName, true);
            if (BattleState != null)
            {
                PrevBattleStateWon = BattleState.WasWon;
            }

            // Each load of a battle scene raises both the battle's and the global visit counters
            // and saves right away.
            if (BattleState != null && BattleState.Statistics != null)
            {
                BattleState.Statistics.Visits++;

                CYEGameStateController.Get().GameState.GlobalStatistics.Visits++;
                CYEGameStateController.Get().SaveState();
            }
        }

        // The before-win stuff is shown only while the battle is not yet won. Time stops first; if
        // ShowUIStuff reports that nothing was shown, the configured speed is restored so play is
        // not left frozen.
        if (StuffToShowBeforeMainWin && (BattleState != null && !BattleState.WasWon))
        {
            Time.timeScale = 0; // Stop the game while the UIStuff is not confirmed!
            if (!Get().ShowUIStuff(StuffToShowBeforeMainWin))
            {
                Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;
            }
        }
                
        // Squads without a flag are skipped; the others get FlagLifeTime set to 1 before their
        // flag graphics and text are refreshed.
        foreach (CYESquadController squad in AllSquads)
        {
            if (!squad || !squad.SquadFlag)
            {
                continue;
            }

            squad.FlagLifeTime = 1;
            squad.UpdateFlagGraphics();
            squad.UpdateFlagText();
        }

        foreach (CYEBuildingController building in AllBuildings)
        {
            if (!building)
            {
                continue;
            }

            // Each building's Start is called directly here; then its banner children receive
            // SetPlayer with the owner, and DontRequireReceiver lets children without that method
            // ignore it.
            building.Start();

            CYEBannerController bannerController = building.GetBannerController();
            if (bannerController)
            {
                bannerController.BroadcastMessage("SetPlayer", building.OwnerPlayer, SendMessageOptions.DontRequireReceiver);
            }
        }

        WasStart = true;
    }

    [HideInInspector]
    public CYEBattleDescription BattleDescription = null;
    /// <summary>
    /// Saved state of the current battle, set in Start for battle scenes only, so it stays null on
    /// the story map.
    /// </summary>
    [HideInInspector]
    public CYEBattleState BattleState = null;
    [HideInInspector]
    public bool PrevBattleStateWon = false;

    /// <summary>
    /// Items queued by QueueStuffToShow; Update takes at most one per frame while time runs.
    /// </summary>
    private Queue<CYEStuffToShow> StuffToShowQueue = new Queue<CYEStuffToShow>();

    /// <summary>
    /// Shows at most one queued item per frame, and only while the time scale is above zero; an
    /// item that ShowUIStuff fails to show is dropped, not queued again.
    /// </summary>
    private void CheckQueueAndShowNextStuff()
    {
        if (Time.timeScale > 0 && StuffToShowQueue.Count > 0)
        {
            CYEStuffToShow stuff = StuffToShowQueue.Dequeue();
            if (stuff)
            {
                CYEWorldController.Get().ShowUIStuff(stuff);
            }
        }
    }

    /// <summary>
    /// Linear search by exact name, in the campaign's ShownStuff list by default or only in the
    /// game-wide ShownGlobalStuff list when onlyGlobals is true.
    /// </summary>
    public bool CheckWasShown(string stuff_name, bool onlyGlobals = false)
    {
        if (onlyGlobals)
        {
            foreach (string stuff in CYEGameStateController.Get().GameState.ShownGlobalStuff)
            {
                if (stuff == stuff_name)
                {
                    return true;
                }
            }
        }
        else
        {
            foreach (string stuff in CYEGameStateController.Get().CurrentCampaign.ShownStuff)
            {
                if (stuff == stuff_name)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true only when something is now on screen. Null stuff or a missing dialogue UI gives
    /// false. Stuff whose GameObject has a CYEDialogueSet is added to the dialogue UI and shown by
    /// name; one with a CYETutorialSet goes to the tutorial UI if that UI exists; anything else
    /// gives false.
    /// </summary>
    public bool ShowUIStuff(CYEStuffToShow stuffToShow)
    {
        if (!stuffToShow || !CYEDialogueUI.Get())
        {
            return false;
        }

        // If this stuff is already the current dialogue set, nothing new starts. The result is
        // true only while its panel is open, time is stopped and the current chunk index is still
        // below the content count, that is, while it is part-way through and holding play.
        if (CYEDialogueUI.Get().CurrentDialogueSet && CYEDialogueUI.Get().CurrentDialogueSet.DialogueSetID == stuffToShow.name)
        {
            if (!CYEDialogueUI.Get().IsDialoguePanelActive() || (Time.timeScale > 0 || CYEDialogueUI.Get().CurrentDialogueChunkId >= CYEDialogueUI.Get().CurrentDialogueSet.Content.Count))
            {
                return false;
            }

            return true;
        }

        if (stuffToShow.gameObject.GetComponent<CYEDialogueSet>())
        {
            // ShowNewDialogue is reached only when AddNewDialogue accepted the set; a refused set
            // falls through to false.
            bool result = CYEDialogueUI.Get().AddNewDialogue(stuffToShow.gameObject.GetComponent<CYEDialogueSet>());

            if (result)
            {
                return CYEDialogueUI.Get().ShowNewDialogue(stuffToShow.name);
            }
        }
        else if (CYETutorialUI.Get() && stuffToShow.gameObject.GetComponent<CYETutorialSet>())
        {
            return CYETutorialUI.Get().ShowNewTutorial(stuffToShow.name);
        }

        return false;
    }

    /// <summary>
    /// Optional stuff set in the scene. The before-win item is shown from Start; the after-lose
    /// item makes LateUpdate reopen the victory screen after the game has finished.
    /// </summary>
    public CYEStuffToShow StuffToShowBeforeMainWin = null;
    public CYEStuffToShow StuffToShowAfterMainWin = null;
    public CYEStuffToShow StuffToShowAfterMainLose = null;

    /// <summary>
    /// Finds the state whose NameID equals battleName in the current campaign's VisitedBattles; if
    /// names repeat, the first match wins. With addIfNotExist, an unknown name gets a new state
    /// appended. Any state returned has non-null Statistics. A null or empty name returns null
    /// without touching the list.
    /// </summary>
    public CYEBattleState GetBattleStateFromSave(string battleName, bool addIfNotExist = true)
    {
        CYEBattleState bstateResult = null;
        if (battleName != null && battleName != string.Empty)
        {
            List<CYEBattleState> vbs = CYEGameStateController.Get().CurrentCampaign.VisitedBattles;
            foreach (CYEBattleState bs in vbs)
            {
                if (bs.NameID != null && bs.NameID != string.Empty && bs.NameID == battleName)
                {
                    bstateResult = bs;
                    break;
                }
            }

            if (addIfNotExist && bstateResult == null)
            {
                bstateResult = new CYEBattleState();
                bstateResult.NameID = battleName;
                CYEGameStateController.Get().CurrentCampaign.VisitedBattles.Add(bstateResult);
            }

            if (bstateResult != null && bstateResult.Statistics == null)
            {
                bstateResult.Statistics = new CYEGameplayStatistics();
            }
        }

        return bstateResult;
    }

    /// <summary>
    /// Replaces the renderer's sprite with a horizontal band of defaultSprite whose height is delta
    /// times the full height: the bottom band normally, or the top band of height 1 - delta when
    /// inverse is set. A new sprite is built only when the texture or rect differs from the current
    /// sprite, so repeated calls with the same delta return false. The pivot is rescaled to stay on
    /// the same texture pixel, shifted by yPivotOffset in fractions of the full height.
    /// </summary>
    public bool UpdateMorphSprite(SpriteRenderer spriteRenderer2Update, Sprite defaultSprite, float delta, bool inverse = false, float yPivotOffset = 0)
    {
        if (!spriteRenderer2Update || !defaultSprite)
        {
            return false;
        }

        // delta is clamped to 0..1 and flipped here for inverse, so every step below uses the
        // flipped value.
        delta = Mathf.Clamp(delta, 0, 1);
        if (inverse)
        {
            delta = 1 - delta;
        }

        // Rect in texture pixels: x and width copy the default sprite, y starts at its bottom and
        // moves up past the dropped rows when inverse, and height is rounded to whole pixels.
        // Example with height 100: delta 0.4 keeps rows 0 to 40; inverse with delta 0.4 flips it
        // to 0.6, starts 40 rows up and keeps 60 rows.
        Rect update_rect = new Rect(Mathf.RoundToInt(defaultSprite.textureRect.xMin), Mathf.RoundToInt(defaultSprite.textureRect.yMin + (inverse ? defaultSprite.rect.height * (1 - delta) : 0)), Mathf.RoundToInt(defaultSprite.rect.width), (float)Mathf.RoundToInt(defaultSprite.rect.height * delta));
        // A current sprite from another texture, or with different rect corners, forces a rebuild;
        // a matching one is left in place.
        if (!spriteRenderer2Update.sprite || spriteRenderer2Update.sprite.texture != defaultSprite.texture ||
            (spriteRenderer2Update.sprite.rect.min != update_rect.min || spriteRenderer2Update.sprite.rect.max != update_rect.max)
            )
        {
            Vector2 myPivot = defaultSprite.pivot; // final sprite need to have pivot of default sprite.
            // The pixel pivot becomes a 0..1 fraction of the full default sprite.
            myPivot.x /= defaultSprite.rect.width;
            myPivot.y /= defaultSprite.rect.height;

            myPivot.y += yPivotOffset;

            // Ratio of the rounded band height to the full height. Dividing the fractional pivot
            // by it re-expresses the same pixel in the band's 0..1 space: a pivot at 20 px of 100
            // with a 40 px band gives 0.2 / 0.4 = 0.5, which is 20 px of 40.
            float multiplierXY = Mathf.RoundToInt(defaultSprite.rect.height * delta) / defaultSprite.rect.height;
            // With inverse, the pivot is measured from the top before scaling and flipped back
            // afterwards, because the band keeps the top rows. Example: pivot at 20 px, top 40 px
            // kept, so 1 - 0.2 = 0.8, then 0.8 / 0.4 = 2, then 1 - 2 = -1, which is 40 px below
            // the band's bottom edge at row 60.
            if (inverse)
            {
                myPivot.y = 1 - myPivot.y;
            }
            // Skipped when the band rounds to zero pixels, where the ratio is 0.
            if (multiplierXY != 0f)
            {
                myPivot.y = (myPivot.y) / multiplierXY; // FIX ISSUES WITH PIVOT WHEN ROUNDING!!!
            }
            if (inverse)
            {
                myPivot.y = 1 - myPivot.y;
            }

            // Built with a FullRect mesh and no extrude, named MS and assigned straight to the
            // renderer.
            Sprite newSprite = Sprite.Create(defaultSprite.texture, update_rect, myPivot, defaultSprite.pixelsPerUnit, 0, SpriteMeshType.FullRect);
            newSprite.name = "MS";
            spriteRenderer2Update.sprite = newSprite;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Assigns dst to the renderer's material unless the current material's name already contains
    /// dst's name, and returns true when it assigned. A null dst always counts as a change. Before
    /// assigning, a current material whose name contains (Instance), the suffix Unity gives
    /// per-renderer copies, is destroyed. In Unity, reading src.material itself creates such a
    /// copy.
    /// </summary>
    public bool SetNewMaterial(SpriteRenderer src, Material dst)
    {
        if (!src)
        {
            return false;
        }

        if ((src.material == null && dst != null) ||
            (dst == null || !src.material.name.Contains(dst.name)))
        {
            if (src.material && src.material.name.Contains("(Instance)"))
            {
                Destroy(src.material);
            }

            src.material = dst;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same rule as SetNewMaterial applied to sharedMaterial, which Unity does not copy on read; a
    /// shared material whose name holds (Instance) is destroyed before it is replaced.
    /// </summary>
    public bool SetNewSharedMaterial(SpriteRenderer src, Material dst)
    {
        if (!src)
        {
            return false;
        }

        if ((src.sharedMaterial == null && dst != null) ||
            (dst == null || !src.sharedMaterial.name.Contains(dst.name)))
        {
            if (src.sharedMaterial && src.sharedMaterial.name.Contains("(Instance)"))
            {
                Destroy(src.sharedMaterial);
            }

            src.sharedMaterial = dst;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds ArmyControllers from this object's components. It recomputes which players have an
    /// active and enabled army controller, and separately which have an active human controller
    /// from the list filled in Awake. Controllers for players other than PLAYER1 and PLAYER2 set no
    /// flag. It runs in Awake, Start and every Update, so enabling or disabling a controller takes
    /// effect on the next Update.
    /// </summary>
    void UpdateArmyControllersExisting()
    {
        ArmyControllers.Clear();
        CYEArmyController[] allAC = GetComponents<CYEArmyController>();
        if (allAC.Length > 0)
        {
            ArmyControllers.AddRange(allAC);
        }

        IsArmyControllerForPlayer1 = false;
        IsArmyControllerForPlayer2 = false;
        foreach (CYEArmyController acon in ArmyControllers)
        {
            if (!acon.isActiveAndEnabled)
            {
                continue;
            }

            if (acon.Player == CYE_PLAYER.PLAYER1)
            {
                IsArmyControllerForPlayer1 = true;
            }
            else if (acon.Player == CYE_PLAYER.PLAYER2)
            {
                IsArmyControllerForPlayer2 = true;
            }
        }

        IsHumanArmyControllerForPlayer1 = false;
        IsHumanArmyControllerForPlayer2 = false;
        foreach (CYEHumanArmyController hacon in HumanArmyControllers)
        {
            if (!hacon.isActiveAndEnabled)
            {
                continue;
            }

            if (hacon.Player == CYE_PLAYER.PLAYER1)
            {
                IsHumanArmyControllerForPlayer1 = true;
            }
            else if (hacon.Player == CYE_PLAYER.PLAYER2)
            {
                IsHumanArmyControllerForPlayer2 = true;
            }
        }
    }

    /// <summary>
    /// Local multiplayer means both PLAYER1 and PLAYER2 have an enabled human army controller on
    /// this object.
    /// </summary>
    public bool IsLocalMultiplayer()
    {
        return IsHumanArmyControllerForPlayer1 && IsHumanArmyControllerForPlayer2;
    }

    /// <summary>
    /// True for networked play (a network army controller exists) or for local two-human play.
    /// </summary>
    public bool IsMultiplayer()
    {
        return CYENetArmyController.Get() || IsLocalMultiplayer();
    }

    /// <summary>
    /// Only PLAYER1 and PLAYER2 can be human here; any other value gives false.
    /// </summary>
    public bool IsHumanPlayer(CYE_PLAYER player)
    {
        if (player == CYE_PLAYER.PLAYER1)
        {
            return IsHumanArmyControllerForPlayer1;
        }
        else if (player == CYE_PLAYER.PLAYER2)
        {
            return IsHumanArmyControllerForPlayer2;
        }

        return false;
    }

    /// <summary>
    /// Returns the first human controller for the player, whether enabled or not, or null when
    /// there is none.
    /// </summary>
    public CYEHumanArmyController GetHumanArmyController(CYE_PLAYER player)
    {
        for (int i = 0; i < HumanArmyControllers.Count; i++)
        {
            if (HumanArmyControllers[i].Player == player)
            {
                return HumanArmyControllers[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Per-frame upkeep: picks the canvas, advances the capped timers, refreshes army flags, camera
    /// scale and PixelSize, lets the mission controller show its goals once time runs, shows one
    /// queued item, updates tile lockers and tribute icons, and advances the flag swing phase.
    /// Game-ending logic runs later in LateUpdate.
    /// </summary>
    void Update()
    {
        // In a story-map scene the map UI's canvas is preferred; otherwise the in-game UI's canvas
        // is used; if neither UI exists, MainCanvas keeps its old value.
        if (StoryMapController && CYEStoryMapUI.Get())
        {
            MainCanvas = CYEStoryMapUI.Get().GetComponent<Canvas>();
        }
        else if (CYEIngameUI.Get())
        {
            MainCanvas = CYEIngameUI.Get().GetComponent<Canvas>();
        }

        if (WasFirstUpdate)
        {
            // Each frame's step is capped at 0.035714285 s, which is 1/28 s, so a 2 s stall adds
            // only about 0.036 s. WasFirstUpdate starts true, so this already runs on the first
            // frame.
            TimeSinceAwake += Mathf.Clamp(Time.deltaTime, 0, 0.035714285f);
            UnscaledTimeSinceAwake += Mathf.Clamp(Time.unscaledDeltaTime, 0, 0.035714285f);
            if (Time.timeScale > 0 && !FinishedGame)
            {
                // Play time counts unscaled frame time, capped at 1/18 s per frame, only while
                // time runs and the game is not finished, so a higher game speed does not inflate
                // it.
                TimeOfGameplay += Mathf.Clamp(Time.unscaledDeltaTime, 0, 0.0555555556f);
            }
        }

        UpdateArmyControllersExisting();

        if (MainCamera)
        {
            UIScaleFactor = MainCamera.Multiplier;
        }

        // World-space x difference between screen pixel columns 0 and 1 of the main camera,
        // recomputed every frame so camera zoom is reflected.
        PixelSize = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x - Camera.main.ScreenToWorldPoint(new Vector3(1, 0, 0)).x;

        // Update MissionPanel
        if (CYEIngameUI.Get())
        {
            // Goals are shown only in battle scenes, never while a dialogue panel is open or time
            // is stopped. When goals must not show on start, or play began from the map, the
            // mission controller is marked as already displayed before FirstDisplayGoals runs.
            if (!CYEDialogueUI.Get() || !CYEDialogueUI.Get().IsDialoguePanelActive())
            {
                if (Time.timeScale > 0 && CYEMissionController.Get())
                {
                    if (CYEMissionController.Get())
                    {
                        if (CYEGameStateController.Get().GameState.CanShowGoalsOnStart == false
                            || CYEGameStateController.Get().GameState.IsStartFromMap)
                        {
                            CYEMissionController.Get().WasFirstDisplay = true;
                        }
                    }

                    CYEMissionController.Get().FirstDisplayGoals();
                }
            }
        }

        CheckQueueAndShowNextStuff();

        foreach (CYETileLocker locker in AllTileLockers)
        {
            locker.UpdateState();
        }

        // TributeStartDelay counts down from 1 s; until it reaches zero only icons without
        // animation are active. An icon that becomes active in this frame has its parabolic move
        // restarted with Ini.
        TributeStartDelay -= Time.deltaTime;
        bool tributeDelayPast = (TributeStartDelay <= 0);
        foreach (CYETributeIcon icon in AllTributeIcons)
        {
            bool showMe = !icon.WithAnimation || tributeDelayPast;

            bool firstActive = false;
            if (showMe && !icon.gameObject.GetActive())
            {
                firstActive = true;
            }

            icon.gameObject.SetActive(showMe);

            if (firstActive)
            {
                CYEParabolicMove pm = icon.GetComponent<CYEParabolicMove>();
                if (pm)
                {
                    pm.Ini();
                }
            }
        }

        // Keeps the phase in 0..1, e.g. 0.98 + 0.05 = 1.03 wraps to 0.03.
        FlagsSwingDelta += Time.deltaTime;
        if (FlagsSwingDelta > 1)
        {
            FlagsSwingDelta -= 1;
        }

        WasFirstUpdate = true;
    }

    /// <summary>
    /// Queued items are shown one per frame by CheckQueueAndShowNextStuff; the same item can be
    /// queued more than once.
    /// </summary>
    public void QueueStuffToShow(CYEStuffToShow stuff)
    {
        StuffToShowQueue.Enqueue(stuff);
    }

    [HideInInspector]
    public CYEWaterRender WaterRender = null;

    /// <summary>
    /// Set once LateUpdate has recombined the tiles; the pass does not run again for this
    /// controller.
    /// </summary>
    private bool WasTilesRecombine = false;

    /// <summary>
    /// Runs the end-of-battle logic each frame after all Updates. It first recombines tiles once,
    /// then returns early while a single-player goal was just completed, while time is stopped, or
    /// while the victory-screen countdown runs. Until FinishedGame is set, it resolves distant
    /// combat, counts living squads per side, completes mission goals, picks the result, updates
    /// skull markers on capture tiles and, once finished, shows the victory screen and saves.
    /// </summary>
    void LateUpdate()
    {
        // Tile combining waits until the margin generator, if there is one, reports WasBuild;
        // without a generator it runs on the first LateUpdate.
        if (!WasTilesRecombine && WasFirstUpdate)
        {
            if (!MyMarginGen || MyMarginGen.WasBuild) // Wait for Margins!
            {
                foreach (CYETileCombine tileOctm in FindObjectsOfType<CYETileCombine>())
                {
                    tileOctm.Recombine();
                }
                WasTilesRecombine = true;
            }
        }

        // In single-player, a goal reported as just completed ends LateUpdate here on every frame
        // for as long as the mission controller keeps reporting it.
        if (!IsMultiplayer() && CYEMissionController.Get() && CYEMissionController.Get().CheckIsSomeGoalCompleted())
        {
            return;
        }
        if (Time.timeScale <= 0)
        {
            return;
        }

        // A victory-screen countdown that has started but not yet run out holds back the rest of
        // LateUpdate.
        if (CYEIngameUI.Get() && CYEIngameUI.Get().CurrentTimeToShowVictoryScreen > 0 && CYEIngameUI.Get().CurrentTimeToShowVictoryScreen < CYEIngameUI.Get().TimeToShowVictoryScreen)
        {
            return;
        }

        if (!FinishedGame)
        {
            // Mech description:  Call one function on all squads that aim at distant squad to cause damage!
            TickDistantCombat();

            // Win and loss checks run only in battle scenes that have the in-game UI; the story
            // map only ticks distant combat.
            if (!StoryMapController && CYEIngameUI.Get())
            {
                // Economy achievement, skipped once unlocked. It needs every building on a Food
                // resource tile to be complete and owned by the leading player, and the opponent's
                // Food to be zero or less; the battle named resources_true_intro never unlocks it.
                ATAchievements.Achievement trophy = AchieveThat.Get().Achievements.GetAchievementSavedState("HITEM_WITH_ECONOMY");
                if (trophy == null ||
                    trophy.State != ATAchievements.Achievement.STATE.UNLOCKED)
                {
                    int totalFoodBuildingsCount = 0;
                    int totalPlayerFoodBuildingsCount = 0;
                    foreach (CYEBuildingController building in CYEWorldController.Get().AllBuildings)
                    {
                        if (building &&
                        building.Tile &&
                        building.Tile.ResourceOnTile &&
                        building.Tile.ResourceOnTile.Type == ("Food"))
                        {
                            totalFoodBuildingsCount++;

                            if (!building.Incomplete
                                && building.OwnerPlayer == CYEWorldController.Get().GetLeadingPlayer())
                            {
                                totalPlayerFoodBuildingsCount++;
                            }
                            else
                            {
                                // The loop stops at the first food building that is incomplete or
                                // not owned by the leading player, leaving the player's count
                                // below the total, so the check below does not pass.
                                break;
                            }
                        }
                    }

                    if (totalFoodBuildingsCount > 0)
                    {
                        if (totalPlayerFoodBuildingsCount >= totalFoodBuildingsCount)
                        {
                            float enemyFoodAmount = CYEMainResourcesController.Get().GetResourceQuantity(CYEWorldController.Get().GetOpponentPlayer(), "Food");
                            if (enemyFoodAmount <= 0)
                            {
                                if (BattleDescription && BattleDescription.name != "resources_true_intro")
                                {
                                    AchieveThat.Get().Achievements.Unlock("HITEM_WITH_ECONOMY");
                                }
                            }
                        }
                    }
                }

                // A squad counts as alive while its active plus inactive people HP sum is above
                // zero; squads of players other than PLAYER1 and PLAYER2 are not counted.
                int p1SquadCount = 0;
                int p2SquadCount = 0;
                foreach (CYESquadController squad in CYEWorldController.Get().AllSquads)
                {
                    if (squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue > 0)
                    {
                        switch (squad.Player)
                        {
                            case CYE_PLAYER.PLAYER1:
                                p1SquadCount++;
                                break;
                            case CYE_PLAYER.PLAYER2:
                                p2SquadCount++;
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Network handshake: when either side has no living squads, this client calls
                // OnReadyToSummary once, guarded by IsReadyToSummary, then returns every frame
                // until OpponentIsReadyToSummary is true, so the result below waits for the
                // opponent's flag.
                if (!FinishedGame && CYENetArmyController.Get())
                {
                    if (p1SquadCount == 0 || p2SquadCount == 0)
                    {
                        if (!IsReadyToSummary)
                        {
                            // Notify opponent about thaf we win/lose:
                            CYENetArmyController.Get().OnReadyToSummary();

                            IsReadyToSummary = true;
                        }

                        if (!OpponentIsReadyToSummary)
                        {
                            return;
                        }
                    }
                }

                // Chooses the end title: the failure title while PLAYER1 still has squads, the
                // crush title once it has none. Each side's last-death tile list is cleared while
                // that side still has squads.
                if (p1SquadCount > 0)
                {
                    LastPlayer1DeathsOnTiles.Clear();
                    if (CYEIngameUI.Get())
                    {
                        CYEIngameUI.Get().FS_Title_General_Crush.gameObject.SetActive(false);
                        CYEIngameUI.Get().FS_Title_General_Failure.gameObject.SetActive(true);
                    }
                }
                else if (CYEIngameUI.Get())
                {

                    CYEIngameUI.Get().FS_Title_General_Crush.gameObject.SetActive(true);
                    CYEIngameUI.Get().FS_Title_General_Failure.gameObject.SetActive(false);
                }

                if (p2SquadCount > 0)
                {
                    LastPlayer2DeathsOnTiles.Clear();
                }

                // Multiplayer result: both sides empty is a draw, otherwise the side that still
                // has squads wins; nothing is decided while both sides have squads.
                if (IsMultiplayer())
                {
                    if (!FinishedGame)
                    {
                        if (p1SquadCount == 0 || p2SquadCount == 0)
                        {
                            // Determine winner and draw:
                            if (p1SquadCount == 0 && p2SquadCount == 0)
                            {
                                SetFinishedGame(CYE_GAMERESULTTYPE.DRAW);
                            }
                            else if (p2SquadCount == 0)
                            {
                                SetFinishedGame(CYE_GAMERESULTTYPE.PLAYER1WINS);
                            }
                            else if (p1SquadCount == 0)
                            {
                                SetFinishedGame(CYE_GAMERESULTTYPE.PLAYER2WINS);
                            }
                        }
                    }
                }
                else if (!IsMultiplayer())
                {
                    // Single-player path: mission goals decide the outcome, with squad counts as
                    // the fallback. hasGoalToRecord notes whether any goal or the battle state
                    // changed, so the game is saved once further down.
                    bool hasGoalToRecord = false; // For Achievement: "More than that"
                    if (CYEMissionController.Get())
                    {
                        bool areUncompletedOnlyNullTimeGoals = true;
                        bool isAnyGoalDemandTime = false;
                        // First pass over goals still in play (enabled, not completed and still
                        // possible). With no enemy squads left it refreshes any started
                        // capture-building goal. It also records whether some achievable goal
                        // lacks CompleteAfterInTime, and whether every achievable goal has
                        // CompleteAfterInTime with InTime at or below zero.
                        foreach (CYEMissionGoal goal in CYEMissionController.Get().Goals)
                        {
                            if (!goal.isActiveAndEnabled || goal.IsCompleted || !goal.PermanentlyCanBeAchieved)
                            {
                                continue;
                            }

                            // capture building goal will not let finish game when p2 have any buildings!
                            if (p2SquadCount <= 0)
                            {
                                if (goal.TypeHash == CYECaptureBuildingGoal.GetMyHashType())
                                {
                                    if (((CYECaptureBuildingGoal)goal).WasStart)
                                    {
                                        ((CYECaptureBuildingGoal)goal).UpdateGameState(((CYECaptureBuildingGoal)goal).CheckCanBeCompleted(true));
                                    }
                                }
                            }

                            if (goal.CanBeAchieved)
                            {
                                if (!goal.CompleteAfterInTime)
                                {
                                    isAnyGoalDemandTime = true;
                                }

                                if (!goal.CompleteAfterInTime || goal.InTime > 0)
                                {
                                    areUncompletedOnlyNullTimeGoals = false;
                                }
                            }
                        }

                        // When PLAYER1 is alive, the enemy is wiped and an achievable goal without
                        // CompleteAfterInTime is still open, the frame ends here and play goes on.
                        if (p1SquadCount > 0 && p2SquadCount <= 0 && isAnyGoalDemandTime)
                        {
                            return;
                        }

                        // Once the enemy is wiped, or only zero-time goals remain, started
                        // time-survival and crush-enemies goals are completed, and started
                        // protect-the-building goals too when the enemy is wiped. A goal is
                        // completed only if it is still open and achievable and SetIsCompleted
                        // succeeds; then its stuff may be shown.
                        if (p2SquadCount <= 0 || areUncompletedOnlyNullTimeGoals)
                        {
                            foreach (CYEMissionGoal goal in CYEMissionController.Get().Goals)
                            {
                                if (goal && goal.isActiveAndEnabled)
                                {
                                    if (goal.TypeHash == CYETimeSurvivalGoal.GetMyHashType() && ((CYETimeSurvivalGoal)goal).WasStart ||
                                        (goal.TypeHash == CYEProtectTheBuildingGoal.GetMyHashType() && ((CYEProtectTheBuildingGoal)goal).WasStart && p2SquadCount <= 0) ||
                                        (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType() && ((CYECrushYourEnemiesGoal)goal).WasStart)
                                        )
                                    {
                                        if (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType())
                                        {
                                            ((CYECrushYourEnemiesGoal)goal).CheckCanBeCompleted();
                                        }

                                        if (goal.TypeHash == CYECaptureBuildingGoal.GetMyHashType() && !goal.IsCompleted)
                                        {
                                            goal.SetPermanentlyCantBeAchieved();
                                            hasGoalToRecord = true;
                                        }

                                        if (!goal.IsCompleted && goal.CanBeAchieved && goal.PermanentlyCanBeAchieved && goal.SetIsCompleted())
                                        {
                                            goal.CheckCanShowStuff();

                                            hasGoalToRecord = true;

                                            Debug.Log(goal);
                                        }
                                    }
                                }
                            }

                            if (hasGoalToRecord && areUncompletedOnlyNullTimeGoals)
                            {
                                Debug.Log("areUncompletedOnlyNullTimeGoals");
                            }
                        }
                    }

                    // With no PLAYER1 squads left, started let-the-enemies-crush-you goals that
                    // are open and achievable are completed in the same way.
                    if (p1SquadCount <= 0 && CYEMissionController.Get())
                    {
                        foreach (CYEMissionGoal goal in CYEMissionController.Get().Goals)
                        {
                            if (goal && 
                                goal.TypeHash == CYELetTheEnemiesCrushYouGoal.GetMyHashType() &&
                                ((CYELetTheEnemiesCrushYouGoal)goal).WasStart && goal.isActiveAndEnabled &&
                                !goal.IsCompleted &&
                                goal.CanBeAchieved &&
                                goal.PermanentlyCanBeAchieved &&
                                goal.SetIsCompleted())
                            {
                                goal.CheckCanShowStuff();
                                hasGoalToRecord = true;
                            }
                        }
                    }

                    // When all main goals are done, the battle state is marked won; WasWon is
                    // tested first, so this happens once per state.
                    if (CYEMissionController.Get() && CYEMissionController.Get().CheckThatAllMainGoalsAreCompleted())
                    {
                        if (BattleState != null && !BattleState.WasWon)
                        {
                            BattleState.SetWon();
                            hasGoalToRecord = true;
                        }
                    }

                    // Goal states are refreshed and the game is saved only when something above
                    // changed.
                    if (hasGoalToRecord)
                    {
                        CYEMissionController.Get().UpdateMissionGoalsState();
                        CYEGameStateController.Get().SaveState();
                    }

                    // The winner is decided only while time runs. A goal completed this frame ends
                    // the frame; all goals completed means PLAYER1 wins; otherwise a wiped side
                    // decides.
                    if (Time.timeScale <= 0)
                    {
                        return;
                    }

                    // DETERMINE up winner!
                    if (CYEMissionController.Get() && CYEMissionController.Get().CheckIsSomeGoalCompleted())
                    {
                        return; // We need do something -> Check every available goals, complete all of them and than recalculate everything to validate goals!
                    }
                    else if (CYEMissionController.Get() && CYEMissionController.Get().CheckThatAllGoalsAreCompleted())
                    {
                        SetFinishedGame(CYE_GAMERESULTTYPE.PLAYER1WINS); // Player 1 wins if all goals are achieved
                    }
                    else if (!FinishedGame)
                    {
                        if (p1SquadCount == 0 || p2SquadCount == 0)
                        {
                            // Determine winner and draw:
                            if (p1SquadCount == 0 && p2SquadCount == 0)
                            {
                                SetFinishedGame(CYE_GAMERESULTTYPE.DRAW);
                            }
                            else
                            {
                                // With one side wiped: if goals exist and no started, enabled,
                                // open, achievable crush-enemies goal remains, PLAYER2WINS is set
                                // whichever side was wiped. Only when such a goal remains, or
                                // there are no goals, does the wiped side decide: no enemy squads
                                // gives PLAYER1WINS, no own squads gives PLAYER2WINS.
                                bool havePossibleWinAfterCaptureBuildingGoal = false;
                                foreach (CYEMissionGoal goal in CYEMissionController.Get().Goals)
                                {
                                    if (goal && goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType() && 
                                        ((CYECrushYourEnemiesGoal)goal).WasStart && 
                                        goal.isActiveAndEnabled &&
                                        !goal.IsCompleted &&
                                        goal.CanBeAchieved &&
                                        goal.PermanentlyCanBeAchieved)
                                    {
                                        havePossibleWinAfterCaptureBuildingGoal = true;
                                        break;
                                    }
                                }

                                if (CYEMissionController.Get().Goals.Count > 0 && !havePossibleWinAfterCaptureBuildingGoal)
                                {
                                    SetFinishedGame(CYE_GAMERESULTTYPE.PLAYER2WINS);
                                }
                                else if (p2SquadCount == 0)
                                {
                                    SetFinishedGame(CYE_GAMERESULTTYPE.PLAYER1WINS);
                                }
                                else if (p1SquadCount == 0)
                                {
                                    SetFinishedGame(CYE_GAMERESULTTYPE.PLAYER2WINS);
                                }
                            }
                        }
                    }
                }

                // While the game is still running, the in-game UI checks whether its success
                // splash should appear.
                if (!FinishedGame && CYEIngameUI.Get())
                {
                    CYEIngameUI.Get().CheckCanShowSuccessSplash();
                }

                if (!IsMultiplayer())
                {
                    // Iterate all tiles:

                    List<CYETileController> tilesToMakeClear = new List<CYETileController>();
                    // Skull markers on capture-goal tiles, single-player only. A tile gets a skull
                    // while its goal is open and possible and its building must be rebuilt or
                    // belongs to someone other than the goal's player; every other tile of a
                    // started capture goal is cleared. A skull from any goal wins over a clear
                    // from another goal.
                    List<CYETileController> tilesToMakeSkull = new List<CYETileController>();

                    if (CYEMissionController.Get())
                    {
                        foreach (CYEMissionGoal goal in CYEMissionController.Get().Goals)
                        {
                            if ((goal && goal.isActiveAndEnabled) && goal.TypeHash == CYECaptureBuildingGoal.GetMyHashType() && ((CYECaptureBuildingGoal)goal).WasStart)
                            {
                                // Capture goal buildings processing
                                foreach (CYETileController captureTile in ((CYECaptureBuildingGoal)goal).AllBuildingTileObjects)
                                {
                                    if (captureTile)
                                    {
                                        // check rebuild
                                        if (!goal.IsCompleted && goal.PermanentlyCanBeAchieved && captureTile.BuildingOnTile)
                                        {
                                            if ((((CYECaptureBuildingGoal)goal).MustRebuildOwnBuilding && captureTile.BuildingOnTile.Incomplete) // Check Rebuild!
                                            || (captureTile.BuildingOnTile.OwnerPlayer != goal.MyPlayer)) // Check player's buildings!
                                            {
                                                if (!tilesToMakeSkull.Contains(captureTile))
                                                {
                                                    tilesToMakeSkull.Add(captureTile);
                                                }
                                                continue;
                                            }
                                            else
                                            {
                                                if (!tilesToMakeClear.Contains(captureTile))
                                                {
                                                    tilesToMakeClear.Add(captureTile);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (!tilesToMakeClear.Contains(captureTile))
                                            {
                                                tilesToMakeClear.Add(captureTile);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    foreach (CYETileController tileToMakeSkull in tilesToMakeSkull)
                    {
                        tilesToMakeClear.Remove(tileToMakeSkull);

                        // make skull
                        bool alreadyHaveSkullOnTileCOntroller = false;
                        foreach (Transform tileChild in tileToMakeSkull.transform)
                        {
                            // A skull is recognised by a child name that contains the prefab's
                            // name, which instantiated clones keep, so a tile never gets a second
                            // skull.
                            if (tileChild.name.Contains(CYEMainConfig.Get().GraphicsSettings.BuildingSkullPrefab.name))
                            {
                                alreadyHaveSkullOnTileCOntroller = true;
                                break;
                            }
                        }
                        if (!alreadyHaveSkullOnTileCOntroller)
                        {
                            GameObject skull_go = Instantiate(CYEMainConfig.Get().GraphicsSettings.BuildingSkullPrefab, tileToMakeSkull.transform.position, Quaternion.identity) as GameObject;
                            skull_go.transform.parent = tileToMakeSkull.transform;
                        }
                    }

                    foreach (CYETileController tileToMakeClear in tilesToMakeClear)
                    {
                        // make clear
                        foreach (Transform known_tileChild in tileToMakeClear.transform)
                        {
                            // Only the first matching skull child is destroyed per tile in each
                            // frame.
                            if (known_tileChild.name.Contains(CYEMainConfig.Get().GraphicsSettings.BuildingSkullPrefab.name))
                            {
                                GameObject.Destroy(known_tileChild.gameObject);
                                break;
                            }
                        }
                    }
                }

                // After a single-player game finishes, the result is adjusted from goal state:
                // enemy squads left and no goal achieved, either now or earlier, gives
                // PLAYER2WINS; any achieved goal gives PLAYER1WINS; otherwise the result set above
                // stays.
                if (!IsMultiplayer() && FinishedGame && CYEMissionController.Get())
                {
                    CYEMissionController.Get().UpdateMissionGoalsState();

                    if (p2SquadCount > 0 && CYEMissionController.Get() && !CYEMissionController.Get().IsJustAchievedSomeGoal
                        && !CYEMissionController.Get().IsEvenOneGoalAchieved)
                    {
                        GameResult = CYE_GAMERESULTTYPE.PLAYER2WINS;
                    }
                    else if (CYEMissionController.Get().IsEvenOneGoalAchieved)
                    {
                        GameResult = CYE_GAMERESULTTYPE.PLAYER1WINS;
                    }
                }

                // Also runs in the same frame that SetFinishedGame was called above: shows the
                // victory screen for GameResult and saves.
                if (FinishedGame)
                {
                    CYEIngameUI.Get().ShowVictoryScreen(GameResult, true);
                    CYEGameStateController.Get().SaveState();
                }
            }
        }
        else
        {
            // After the game has finished, a scene with after-lose stuff reopens the victory
            // screen whenever time runs and no countdown is in progress.
            if (StuffToShowAfterMainLose && Time.timeScale > 0)
            {
                if (CYEIngameUI.Get().CurrentTimeToShowVictoryScreen <= 0 || CYEIngameUI.Get().CurrentTimeToShowVictoryScreen >= CYEIngameUI.Get().TimeToShowVictoryScreen)
                {
                    CYEIngameUI.Get().ShowVictoryScreen(Get().GameResult, true);
                }
            }
        }
    }

    /// <summary>
    /// Sets the finished flag and result; once FinishedGame is true, LateUpdate no longer runs the
    /// battle checks and TryPauseGame refuses to pause.
    /// </summary>
    public void SetFinishedGame(CYE_GAMERESULTTYPE result)
    {
        Debug.Log("SetFinishedGame: " + result);
        FinishedGame = true;
        GameResult = result;
    }

    /// <summary>
    /// Spawns beer tribute icons at position, splitting count into icons of at most
    /// MaxBeerTributeCountPerIcon each: a count of 7 with a maximum of 3 gives icons of 3, 3 and 1,
    /// and a count of 0 or less spawns nothing. Unity's global random seed is first reset from time
    /// and position; after 2 s of unscaled time it is also offset by each icon's instance ID. With
    /// with_animation false, each icon is moved straight to its destination, its parabolic mover
    /// removed and its sprite shown.
    /// </summary>
    public void SpawnNewBeer(Vector3 position, int count, Transform parent = null, bool with_animation = true)
    {
        int our_count = count;

        Debug.Log("SpawnNewBeer with anim " + with_animation);

        // Make Random!!!
        UnityEngine.Random.seed = (int)(Time.time * 10000 + position.x + position.y);

        if (our_count > 0 && with_animation)
        {
            CYESoundManager.Get().SpawnRandomSound(CYEMainConfig.Get().AudioSettings.BeerTributeDropSounds, position, 1);
        }

        while (our_count > 0)
        {
            int currentTributeIconCount = Mathf.Min(our_count, CYEMainConfig.Get().GameplaySettings.MaxBeerTributeCountPerIcon);
            our_count -= currentTributeIconCount;

            GameObject go = Instantiate(CYEMainConfig.Get().GameplaySettings.BeerTributeIconPrefab, position, Quaternion.Euler(0, 0, 0)) as GameObject;
            if (parent)
            {
                go.transform.parent = parent;
            }

            if (go)
            {
                CYETributeIcon tributeIcon = go.GetComponent<CYETributeIcon>();
                if (tributeIcon)
                {
                    tributeIcon.TributeCount = currentTributeIconCount;
                }

                CYEParabolicMove parabolicMove = go.GetComponent<CYEParabolicMove>();
                if (parabolicMove)
                {
                    if (Get().UnscaledTimeSinceAwake > 2)
                    {
                        UnityEngine.Random.seed += go.GetInstanceID();
                    }

                    // Each icon's min and max destinations fall within 1.5 to 2.5 units left or
                    // right of position and half that up or down, with y kept 0.28 units above the
                    // bottom and 0.25 units below the top of GlobalBounds.
                    float directDistance = UnityEngine.Random.Range(1.5f, 2.5f);
                    parabolicMove.MinDestinationPlace = new Vector2(position.x + UnityEngine.Random.Range(-directDistance, directDistance), position.y + 0.5f * UnityEngine.Random.Range(-directDistance, directDistance));
                    parabolicMove.MaxDestinationPlace = new Vector2(position.x + UnityEngine.Random.Range(-directDistance, directDistance), position.y + 0.5f * UnityEngine.Random.Range(-directDistance, directDistance));
                    parabolicMove.MinDestinationPlace.y = Mathf.Clamp(parabolicMove.MinDestinationPlace.y, Get().GlobalBounds.min.y + 0.28f, Get().GlobalBounds.max.y - 0.25f);
                    parabolicMove.MaxDestinationPlace.y = Mathf.Clamp(parabolicMove.MaxDestinationPlace.y, Get().GlobalBounds.min.y + 0.28f, Get().GlobalBounds.max.y - 0.25f);
                    parabolicMove.Ini();
                }

                if (!with_animation)
                {
                    if (parabolicMove)
                    {
                        go.transform.position = parabolicMove.DestinationPlace;
                        Destroy(parabolicMove);
                    }

                    if (tributeIcon)
                    {
                        tributeIcon.WithAnimation = false;
                        tributeIcon.MySpriteRenderer.enabled = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects every beer icon whose 2D collider contains position, scanning AllTributeIcons from
    /// last to first. For an icon under a story-map village, the village's battle state (matched by
    /// name) moves the icon's count into the campaign BeerCount while BeersToEarn is above zero,
    /// updates the village text and hides its tribute object when nothing is left. Each hit icon
    /// gets EarnThis with its order among hits, starting at 0. Returns true only if some count was
    /// credited, and then refreshes the statistics panel and asks for a save.
    /// </summary>
    public bool EarnTributeAt(Vector3 position)
    {
        bool earnedCompletely = false;
        CYETributeIcon toDestroy = null;

        int oddStat = 0;
        int allStat = 0;
        if (CYEWorldController.Get().AllTributeIcons.Count > 0)
        {
            for (int i = CYEWorldController.Get().AllTributeIcons.Count - 1; i >= 0; i--)
            {
                CYETributeIcon icon = CYEWorldController.Get().AllTributeIcons[i];

                toDestroy = null;
                if (icon.GetComponent<Collider2D>().OverlapPoint(position))
                {
                    // Icons of any other TributeType are ignored even when the point hits them.
                    if (icon.TributeType == "Beer")
                    {
                        toDestroy = icon;
                    }

                    if (toDestroy)
                    {
                        CYEStoryMapVillage parentVillage = null;
                        if (toDestroy.transform.parent)
                        {
                            parentVillage = toDestroy.transform.parent.GetComponent<CYEStoryMapVillage>();
                        }

                        if (parentVillage && CYEGameStateController.Get().CurrentCampaign.VisitedBattles != null)
                        {
                            foreach (CYEBattleState bs in CYEGameStateController.Get().CurrentCampaign.VisitedBattles)
                            {
                                if (parentVillage.gameObject.name == bs.NameID)
                                {
                                    if (bs.BeersToEarn > 0)
                                    {
                                        bs.TotalEarnedBeers += toDestroy.TributeCount;
                                        // FIRST_BEER unlocks when the campaign had no beer before
                                        // this icon's count is added.
                                        if (AchieveThat.Get() && CYEGameStateController.Get().CurrentCampaign.BeerCount <= 0)
                                        {
                                            ATAchievements.Achievement trophy = AchieveThat.Get().Achievements.GetAchievementSavedState("FIRST_BEER");
                                            if (trophy == null ||
                                                trophy.ID == string.Empty ||
                                                trophy.State != ATAchievements.Achievement.STATE.UNLOCKED)
                                            {
                                                AchieveThat.Get().Achievements.Unlock("FIRST_BEER");
                                            }
                                        }
                                        CYEGameStateController.Get().CurrentCampaign.BeerCount += toDestroy.TributeCount;
                                        oddStat += toDestroy.TributeCount;
                                        bs.BeersToEarn -= toDestroy.TributeCount;

                                        parentVillage.UpdateTexts(bs.BeersToEarn.ToString());

                                        earnedCompletely = true;
                                    }

                                    if (bs.BeersToEarn <= 0)
                                    {
                                        parentVillage.BeerTributeObject.SetActive(false);
                                    }

                                    break;
                                }
                            }
                        }

                        toDestroy.EarnThis(allStat);
                        allStat++;
                    }
                }
            }
        }

        if (earnedCompletely)
        {
            CYEStoryMapUI.Get().UpdateStatisticsPanel();
            CYEGameStateController.Get().NotifySaveState(3);
        }
        return earnedCompletely;
    }

    /// <summary>
    /// For each won battle in the campaign, finds the village object with the same name, spawns its
    /// BeerTributeQuantity as icons under it and adds that amount to the battle's BeersToEarn, so
    /// each call adds more beer. Icons animate when with_animation is set or the battle was just
    /// won.
    /// </summary>
    public void MakeNewBeerTributes(bool with_animation = false)
    {
        CYEStoryMapVillage[] allVillages = FindObjectsOfType<CYEStoryMapVillage>();

        if (CYEGameStateController.Get().CurrentCampaign.VisitedBattles != null)
        {
            foreach (CYEBattleState bs in CYEGameStateController.Get().CurrentCampaign.VisitedBattles)
            {
                if (bs.WasWon)
                {
                    foreach (CYEStoryMapVillage village in allVillages)
                    {
                        if (village.name == bs.NameID)
                        {
                            if (bs.WasWon)
                            {
                                Get().SpawnNewBeer(village.transform.position, village.BeerTributeQuantity, village.transform, with_animation || bs.IsJustWon);
                                bs.BeersToEarn += village.BeerTributeQuantity;
                                village.UpdateTexts(bs.BeersToEarn.ToString());
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Grid width in tiles; -1 until IniTiles has run.
    /// </summary>
    public int SizeX
    {
        get
        {
            return TileCountX;
        }
    }

    public int SizeY
    {
        get
        {
            return TileCountY;
        }
    }

    /// <summary>
    /// Snaps position to a tile centre, then limits the move from startPos to a straight or
    /// 45-degree line. The axis with the larger offset is kept; the smaller one is dropped when it
    /// is under half the larger, or set equal to it (diagonal) when the z probe from startPos stays
    /// inside GlobalBounds. Example with the min corner at 0 and start (0.5, 0.5): a click at (3.2,
    /// 1.1) gives centre (3.5, 1.5), offset (3, 1), and since 1 &lt; 1.5 the result is (3.5, 0.5);
    /// a click at (3.2, 2.3) gives offset (3, 2) and the diagonal (3.5, 3.5).
    /// </summary>
    public Vector3 SnapToTile(Vector3 startPos, Vector3 position)
    {
        Vector3 p;

        p = position;

        p.x = Mathf.Clamp(p.x, GlobalBoundsMin.x, GlobalBoundsMax.x);
        p.y = Mathf.Clamp(p.y, GlobalBoundsMin.y, GlobalBoundsMax.y);

        p -= GlobalBoundsMin;

        // Clamping to GlobalBoundsMax can give an offset equal to the grid size, so Min caps the
        // floored index at the last tile.
        p.x = Mathf.Min(Mathf.FloorToInt(p.x), TileCountX - 1);
        p.y = Mathf.Min(Mathf.FloorToInt(p.y), TileCountY - 1);

        p += GlobalBoundsMin;

        p += new Vector3(0.5f, 0.5f, 0.5f);

        Vector3 target;
        target = new Vector3();
        target = p - startPos;

        Vector3 target2;
        target2 = new Vector3();
        target2.x = Mathf.Abs(target.x);
        target2.y = Mathf.Abs(target.y);
        if (target2.x > target2.y)
        {
            if ((target2.y < 0.5f * target2.x) || !GlobalBounds.Contains(startPos + new Vector3(0, 0, target2.x * ((target.y < 0) ? -1 : 1))))
            {
                target2.y = 0;
            }
            else
            {
                target2.y = target2.x;
            }
        }
        else
        {
            if ((target2.x < 0.5f * target2.y) || !GlobalBounds.Contains(startPos + new Vector3(target2.y * ((target.x < 0) ? -1 : 1), 0, 0)))
            {
                target2.x = 0;
            }
            else
            {
                target2.x = target2.y; // Inverted!
            }
        }

        if (target.x < 0)
        {
            target2.x *= -1;
        }
        if (target.y < 0)
        {
            target2.y *= -1;
        }

        // The result is built from startPos, so it is a tile centre only when startPos is one; its
        // z is then taken from position.
        p = target2 + startPos;

        p.z = position.z;

        return p;
    }

    /// <summary>
    /// Centre of the tile under position, clamped into the grid, with no direction limit; z is
    /// zeroed first and ends at 0.5 after the centring offset.
    /// </summary>
    public Vector3 SnapToEveryTile(Vector3 position)
    {
        Vector3 p;

        p = position;

        p.z = 0;
        p.x = Mathf.Clamp(p.x, GlobalBoundsMin.x, GlobalBoundsMax.x);
        p.y = Mathf.Clamp(p.y, GlobalBoundsMin.y, GlobalBoundsMax.y);

        p -= GlobalBoundsMin;

        p.x = Mathf.Min(Mathf.FloorToInt(p.x), TileCountX - 1);
        p.y = Mathf.Min(Mathf.FloorToInt(p.y), TileCountY - 1);

        p += GlobalBoundsMin;

        p += new Vector3(0.5f, 0.5f, 0.5f);

        return p;
    }

    /// <summary>
    /// Centre of the grid cell containing position, with z 0; unlike SnapToEveryTile it does not
    /// clamp, so a point outside the map gives a cell centre outside it.
    /// </summary>
    public Vector3 SnapToTileGrid(Vector3 position)
    {
        Vector3 p;

        p = position;

        p -= GlobalBoundsMin;

        p.x = Mathf.FloorToInt(p.x);
        p.y = Mathf.FloorToInt(p.y);

        p += GlobalBoundsMin;

        p += new Vector3(0.5f, 0.5f, 0);

        p.z = 0;
        
        return p;
    }

    /// <summary>
    /// Projects the x/y offset from startPos onto the closest of the eight PossibleDirections, the
    /// one with the highest dot product; on a tie the later direction wins. Example: offset (2, 1)
    /// is closest to north-east with a dot of about 0.949, so the result is startPos + (1.5, 1.5,
    /// 0). Offsets shorter than 0.00001 return startPos.
    /// </summary>
    public Vector3 SnapToPossibleDir(Vector3 startPos, Vector3 position)
    {
        Vector3 target;
        target = new Vector3();

        int the_best_index = -1;
        float dot = -1;

        Vector3 direction_target = position - startPos;
        direction_target.z = 0;

        if (direction_target.magnitude <= 0.00001f)
        {
            target = startPos;
        }
        else
        {
            Vector3 direction_norm = direction_target.normalized;

            // Check all possible dirs
            for (int i = 0; i < PossibleDirections.Length; ++i)
            {
                float new_dot = Vector3.Dot(PossibleDirections[i].normalized, direction_norm);

                if (new_dot >= dot)
                {
                    dot = new_dot;
                    the_best_index = i;
                }
            }

            target = startPos + PossibleDirections[the_best_index].normalized * direction_target.magnitude * dot;

        }

        return target;
    }

    /// <summary>
    /// Uses the tile's SquadsList, or AllSquadsList when AnimalsToo is set; gives null for a
    /// position off the map.
    /// </summary>
    public List<CYESquadController> GetSquadAt(Vector3 position, bool AnimalsToo = false)
    {
        List<CYESquadController> result = null;

        CYETileController controller = GetTileControllerAt(position);
        if (controller)
        {
            if (!AnimalsToo)
            {
                result = controller.SquadsList;
            }
            else
            {
                result = controller.AllSquadsList;
            }
        }

        return result;
    }

    /// <summary>
    /// Tests every squad in AllSquads against the 2D collider on its ClickableMesh; the result can
    /// hold several overlapping squads or be empty.
    /// </summary>
    public List<CYESquadController> GetClickableSquadAt(Vector3 position)
    {
        List<CYESquadController> result = new List<CYESquadController>();

        LinkedList<CYESquadController>.Enumerator enumerator = AllSquads.GetEnumerator();
        Vector2 realPos2D = new Vector2(position.x, position.y);
        while (enumerator.MoveNext())
        {
            CYESquadController s = enumerator.Current;
            if (s)
            {
                Collider2D col = s.ClickableMesh.GetComponent<Collider2D>();
                if (col && col.OverlapPoint(realPos2D))
                {
                    result.Add(s);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Runs a physics point query and keeps colliders tagged SquadClickable whose parent carries a
    /// squad. It tracks the nearest squad seen so far, and a player's slot changes only when that
    /// player's squad is the nearest at the moment it is seen. The result holds the PLAYER1 entry,
    /// then the PLAYER2 entry; if neither is set it holds the overall nearest, which is null when
    /// nothing was hit.
    /// </summary>
    public List<CYESquadController> GetClosestClickableSquadAt(Vector3 position)
    {
        List<CYESquadController> result = new List<CYESquadController>();

        // Distances are squared, so hits farther than about 316 units from position are never
        // chosen.
        float minDistance = 99999;
        CYESquadController closestSquad = null;
        CYESquadController closestSquadPlayer1 = null;
        CYESquadController closestSquadPlayer2 = null;

        Collider2D[] hits = Physics2D.OverlapPointAll(new Vector2(position.x, position.y));
        foreach (Collider2D hit in hits)
        {
            if (hit.gameObject.tag.Equals("SquadClickable"))
            {
                CYESquadController sc = hit.gameObject.transform.parent.GetComponent<CYESquadController>();
                if (sc)
                {
                    Vector2 scPos = new Vector2(sc.transform.position.x, sc.transform.position.y);
                    float dist = (scPos - new Vector2(position.x, position.y)).SqrMagnitude();
                    if (dist < minDistance)
                    {
                        closestSquad = sc;
                        if (sc.Player == CYE_PLAYER.PLAYER1)
                        {
                            closestSquadPlayer1 = closestSquad;
                        }
                        if (sc.Player == CYE_PLAYER.PLAYER2)
                        {
                            closestSquadPlayer2 = closestSquad;
                        }

                        minDistance = dist;
                    }
                }
            }
        }

        if (closestSquadPlayer1)
        {
            result.Add(closestSquadPlayer1);
        }
        if (closestSquadPlayer2)
        {
            result.Add(closestSquadPlayer2);
        }

        if (result.Count <= 0)
        {
            result.Add(closestSquad);
        }

        return result;
    }

    /// <summary>
    /// position holds grid indices, not world coordinates: index (3, 2) maps to world (min.x + 3.5,
    /// min.y + 2.5), the centre of that tile.
    /// </summary>
    public List<CYESquadController> GetSquadAtIndex(Vector3 position, bool AnimalsToo = false)
    {
        Vector3 realPos;
        realPos = new Vector3();

        realPos.x = GlobalBoundsMin.x + position.x + 0.5f;
        realPos.y = GlobalBoundsMin.y + position.y + 0.5f;

        return GetSquadAt(realPos, AnimalsToo);
    }

    /// <summary>
    /// Converts the world position to indices with CalculateIndexOfPositon and looks the tile up;
    /// positions off the map give null.
    /// </summary>
    public CYETileController GetTileControllerAt(Vector3 position)
    {
        Vector3 index = CalculateIndexOfPositon(position);
        return GetTileAtIndex((int)index.x, (int)index.y);
    }

    /// <summary>
    /// Same lookup as GetTileControllerAt.
    /// </summary>
    public CYETileController GetTileAt(Vector3 position)
    {
        Vector3 index = CalculateIndexOfPositon(position);
        return GetTileAtIndex((int)index.x, (int)index.y);
    }

    /// <summary>
    /// Null when the grid is not built yet or the indices fall outside it.
    /// </summary>
    public CYETileController GetTileAtIndex(int x, int y)
    {
        if (Tiles == null || x < 0 || x >= Tiles.GetLength(0) || y < 0 || y >= Tiles.GetLength(1))
        {
            return null;
        }

        return Tiles[x, y];
    }

    /// <summary>
    /// Floors the offset from the grid's minimum corner: with min.x 0, x 2.99 gives 2 and x -0.1
    /// gives -1, which is off the map.
    /// </summary>
    public Vector3 CalculateIndexOfPositon(Vector3 pos)
    {
        IndexOfPositon2Return.x = Mathf.Floor(pos.x - GlobalBoundsMin.x);
        IndexOfPositon2Return.y = Mathf.Floor(pos.y - GlobalBoundsMin.y);

        return IndexOfPositon2Return;
    }

    public CYEBuildingController GetBuildingAt(Vector3 position)
    {
        CYETileController controller = GetTileControllerAt(position);
        if (controller)
        {
            return controller.BuildingOnTile;
        }

        return null;
    }

    public CYESetupSlotController GetSetupSlotAt(Vector3 position)
    {
        CYETileController controller = GetTileControllerAt(position);
        if (controller)
        {
            return controller.SetupSlotOnTile;
        }

        return null;
    }

    public CYEResourceController GetResourceAt(Vector3 position)
    {
        CYETileController controller = GetTileControllerAt(position);
        if (controller)
        {
            return controller.ResourceOnTile;
        }

        return null;
    }

    public List<CYEItem> GetItemsAt(Vector3 position)
    {
        CYETileController controller = GetTileControllerAt(position);
        if (controller)
        {
            return controller.AllItemsList;
        }

        return null;
    }

    /// <summary>
    /// Compares MyItemType with item_type by exact Type equality, so derived types do not match,
    /// and returns the first match in the tile's item list.
    /// </summary>
    public CYEItem GetItemByTypeAt(Vector3 position, Type item_type)
    {
        CYETileController controller = GetTileControllerAt(position);
        if (controller)
        {
            foreach (CYEItem item in controller.AllItemsList)
            {
                if (item && item.MyItemType == item_type)
                {
                    return item;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Each enabled distant-attack squad ticks first and may register damage. The batch in
    /// DistantDamages is applied only after two consecutive calls pass with no new registration,
    /// because RegisterDistantCombatDamage resets the counter to 0 and the check below needs it
    /// above 1. Example: a hit is registered, the next call raises the counter to 1 and waits, and
    /// the call after raises it to 2 and applies every queued hit.
    /// </summary>
    private void TickDistantCombat()
    {
        // Update all attacks first, add damages to the list
        foreach (CYESquadDistantAttacks squad in AllDistantAttackSquads)
        {
            if (!squad || !squad.isActiveAndEnabled)
            {
                continue;
            }

            squad.TickDistantAttacks();
        }

        TickSinceLastDistantDamagesAdd++;

        if (TickSinceLastDistantDamagesAdd <= 1)
        {
            return;
        }

        // Than resolve it all: kill, if possible
        for (int i = 0; i < DistantDamages.Count; ++i)
        {
            if (DistantDamages[i] == null)
            {
                continue;
            }

            DamageSquad((DistantCombatDamage)DistantDamages[i]);
        }

        DistantDamages.Clear();
    }

    /// <summary>
    /// Kill tally for one killer squad type of one player; DistantKillsCount is the part of
    /// KillsCount that came from distant attacks.
    /// </summary>
    [Serializable]
    public class KillStatistics
    {
        public float KillsCount = 0;
        public float DistantKillsCount = 0;
        public string KillerSquadType = string.Empty;
    }

    /// <summary>
    /// One queued distant hit. As a struct it is copied when boxed into DistantDamages and when
    /// passed to DamageSquad, so changes made there do not reach the queued value.
    /// </summary>
    public struct DistantCombatDamage
    {
        public float KillCount;
        public float KillForce;
        public CYESquadController SquadToDamage;
        public int SquadToDamageNetID;
        public CYESquadDistantAttacks DamagerDistantAttacksSquad;
        public Vector2 AttackFromSide;

        public CYE_PLAYER KillerPlayer;
        public string KillerSquadType;
    };

    /// <summary>
    /// Applies one distant hit. It notifies the target, and records kill statistics when the target
    /// belongs to a player other than the killer and not to NONE. The kill itself runs only
    /// offline, on the Photon master, or with forceNetKill. In a network game the kill is done
    /// locally and broadcast when the target belongs to the leading player, or to NONE on the
    /// master; otherwise the owning side is asked to do it through PleaseKillPeopleComplex.
    /// </summary>
    public void DamageSquad(DistantCombatDamage damage, bool forceNetKill = false)
    {
        if (damage.DamagerDistantAttacksSquad && damage.SquadToDamage)
        {
            damage.SquadToDamage.NotifyUnderDistantAttack(damage.DamagerDistantAttacksSquad);
        }

        if (damage.SquadToDamage)
        {
            if (damage.KillCount > 0)
            {
                if (damage.SquadToDamage.Player != damage.KillerPlayer &&
                    damage.SquadToDamage.Player != CYE_PLAYER.NONE)
                {
                    CYEWorldController.Get().UpdateKillStatistics(damage.KillerPlayer, damage.KillerSquadType, damage.KillCount, damage.SquadToDamage.SquadTile, true);
                }
            }

            // DO IT DISTANTLY NO MATTER ARE WE ARE MASTER
            if (!CYENetArmyController.Get() || PhotonNetwork.isMasterClient || forceNetKill)
            {
                bool iWillKillThisSquad = true;

                // Fix roundings:
                // Note: when beserks kill squad, we need care that PlayerSquad is not a float!
                if (CYENetArmyController.Get())
                {
                    iWillKillThisSquad =
                    (damage.SquadToDamage.Player == CYEWorldController.Get().GetLeadingPlayer()) ||
                    (damage.SquadToDamage.Player == CYE_PLAYER.NONE && PhotonNetwork.isMasterClient);

                    // When the hit covers all remaining HP, the count is rounded up, e.g. 4.3
                    // becomes 5; this changes only this call's copy of damage.
                    if (damage.KillCount >= (damage.SquadToDamage.PeopleHPSumValue + damage.SquadToDamage.InactivePeopleHPSumValue))
                    {
                        damage.KillCount = Mathf.Ceil(damage.KillCount);
                    }

                    if (!iWillKillThisSquad)
                    {
                        CYENetArmyController.Get().PleaseKillPeopleComplex(damage.SquadToDamageNetID, damage.KillCount, damage.KillForce, true, true,
                            damage.AttackFromSide.x, damage.AttackFromSide.y, false);
                    }
                    else
                    {
                        CYENetArmyController.Get().KillPeopleComplex(damage.SquadToDamageNetID, damage.KillCount, damage.KillForce, true, true,
                            damage.AttackFromSide.x, damage.AttackFromSide.y, false);
                    }
                }

                if (iWillKillThisSquad)
                {
                    damage.SquadToDamage.KillPeople(damage.KillCount, damage.KillForce, true, true, damage.AttackFromSide.x, damage.AttackFromSide.y);
                }
            }
        }
    }

    /// <summary>
    /// Queues the hit and resets the quiet-tick counter, which postpones resolution in
    /// TickDistantCombat by at least two more calls.
    /// </summary>
    public void RegisterDistantCombatDamage(DistantCombatDamage damage)
    {
        DistantDamages.Add(damage);
        TickSinceLastDistantDamagesAdd = 0; // Reset tick if we have damage to account
    }

    /// <summary>
    /// Registers every grid cell with the graph, null for gaps, then adds an edge from each
    /// enterable tile to each of its up to eight enterable neighbours. Each pair is visited from
    /// both ends, so AddEdge is called once per direction. Edge speed is the mean of the two tiles'
    /// MovementSpeedMultiplier, times 1.1 for diagonals: 1.0 and 0.6 give 0.8, or 0.88 diagonally.
    /// </summary>
    private void BuildWalkingGraph(CYEWalkingGraph walkingGraph)
    {
        walkingGraph.Init(GetComponent<CYEWorldController>().SizeX, GetComponent<CYEWorldController>().SizeY);

        for (int i = 0; i < TileCountX; ++i)
        {
            for (int j = 0; j < TileCountY; ++j)
            {
                CYETileController tc = GetTileAtIndex(i, j);

                walkingGraph.SetTile(new Vector2(i, j), tc);
            }
        }

        for (int i = 0; i < TileCountX; ++i)
        {
            for (int j = 0; j < TileCountY; ++j)
            {
                CYETileController tc = GetTileAtIndex(i, j);

                if (!tc || !tc.Enterable)
                {
                    continue;
                }

                for (int xOffset = -1; xOffset <= 1; ++xOffset)
                {
                    for (int yOffset = -1; yOffset <= 1; ++yOffset)
                    {
                        if (xOffset == 0 && yOffset == 0)
                        {
                            continue;
                        }

                        CYETileController tcNext = GetTileAtIndex(i + xOffset, j + yOffset);
                        if (tcNext)
                        {
                            if (!tcNext.Enterable)
                            {
                                continue;
                            }

                            float speed = tc.MovementSpeedMultiplier * 0.5f + tcNext.MovementSpeedMultiplier * 0.5f;

                            if (xOffset * yOffset != 0) // is diagonal!
                            {
                                speed *= 1.1f;
                            }

                            walkingGraph.AddEdge(new Vector2(i, j), new Vector2(i + xOffset, j + yOffset), speed);
                        }
                    }
                }
            }
        }
    }

    [HideInInspector]
    public CYEWalkingGraph WalkingGraph = new CYEWalkingGraph();

    /// <summary>
    /// Rotates the offset from pivot by angle and adds the pivot back.
    /// </summary>
    public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion angle)
    {
        return angle * (point - pivot) + pivot;
    }

    /// <summary>
    /// angle goes to Quaternion.EulerAngles as a rotation about z, and that call takes radians.
    /// </summary>
    public static Vector3 Rotate2DPointAroundPivot(Vector3 point, Vector3 pivot, float angle)
    {
        Quaternion quat = Quaternion.EulerAngles(new Vector3(0, 0, angle));

        return quat * (point - pivot) + pivot;
    }

    /// <summary>
    /// Starting value until the first Update recomputes it from the camera.
    /// </summary>
    [HideInInspector]
    public float PixelSize = 0.02f;

    /// <summary>
    /// Grid size in tiles, -1 until IniTiles; Tiles is allocated with these dimensions.
    /// </summary>
    private int TileCountX = -1;
    private int TileCountY = -1;

    [HideInInspector]
    public List<GameObject> AllObjectsWithTileTag = new List<GameObject>();

    [HideInInspector]
    public List<CYEMarginTile> TopMarginTiles = new List<CYEMarginTile>();

    [HideInInspector]
    public List<CYETileLocker> AllTileLockers = new List<CYETileLocker>();

    [HideInInspector]
    public List<CYECountLocker> AllCountLockers = new List<CYECountLocker>();

    /// <summary>
    /// Squads in the scene; Start, LateUpdate and GetClickableSquadAt walk this list.
    /// </summary>
    [HideInInspector]
    public LinkedList<CYESquadController> AllSquads = new LinkedList<CYESquadController>();

    [HideInInspector]
    public List<CYEFlagController> AllFlags = new List<CYEFlagController>();

    [HideInInspector]
    public List<CYESquadDistantAttacks> AllDistantAttackSquads = new List<CYESquadDistantAttacks>();

    [HideInInspector]
    public List<CYESquadController> AllAnimalSquads = new List<CYESquadController>();

    [HideInInspector]
    public List<CYESquadBooster> AllBoosters = new List<CYESquadBooster>();

    [HideInInspector]
    public List<CYESquadPersonController> AllPersons = new List<CYESquadPersonController>();

    [HideInInspector]
    public List<CYEBuildingController> AllBuildings = new List<CYEBuildingController>();

    [HideInInspector]
    public List<CYEItem> AllItems = new List<CYEItem>();

    [HideInInspector]
    public List<CYEParabolicMove> AllParabolicMoves = new List<CYEParabolicMove>();

    [HideInInspector]
    public List<CYETributeIcon> AllTributeIcons = new List<CYETributeIcon>();

    /// <summary>
    /// Seconds before animated tribute icons may appear; Update counts it down from 1 and nothing
    /// here sets it back.
    /// </summary>
    private float TributeStartDelay = 1;

    [HideInInspector]
    public List<CYESetupSlotController> AllSetupSlots = new List<CYESetupSlotController>();

    [HideInInspector]
    public CYESquadController FinalStrikeSquadForPlayer1;
    [HideInInspector]
    public CYESquadController FinalStrikeSquadForPlayer2;

    [HideInInspector]
    public List<CYESquadSmoothCountController> AllSquadSmoothCountControllers = new List<CYESquadSmoothCountController>();

    [HideInInspector]
    public CYESquadSmoothCountController SquadSmoothCountControllerForPlayer1;

    [HideInInspector]
    public CYESquadSmoothCountController SquadSmoothCountControllerForPlayer2;

    [HideInInspector]
    public List<CYEInputController> AllInputControllers = new List<CYEInputController>();

    [HideInInspector]
    public bool IsHumanArmyControllerForPlayer1 = false;

    [HideInInspector]
    public bool IsHumanArmyControllerForPlayer2 = false;

    [HideInInspector]
    public bool IsArmyControllerForPlayer1 = false;

    [HideInInspector]
    public bool IsArmyControllerForPlayer2 = false;

    /// <summary>
    /// Network end-of-battle flags: IsReadyToSummary is set once this client has called
    /// OnReadyToSummary, and LateUpdate waits for OpponentIsReadyToSummary before deciding the
    /// result.
    /// </summary>
    [HideInInspector]
    public bool IsReadyToSummary = false;

    [HideInInspector]
    public bool OpponentIsReadyToSummary = false;

    /// <summary>
    /// Backing value for GameResult; NONE until a result is set.
    /// </summary>
    private CYE_GAMERESULTTYPE CurrentGameResult = CYE_GAMERESULTTYPE.NONE;

    /// <summary>
    /// Once true, LateUpdate skips the battle checks, TryPauseGame refuses to pause and play time
    /// stops counting.
    /// </summary>
    [HideInInspector]
    public bool FinishedGame = false;

    private bool GamePaused = false;

    [HideInInspector]
    public float UIScaleFactor = 1.0f;

    [HideInInspector]
    public Canvas MainCanvas = null;

    /// <summary>
    /// Filled in Awake with the eight neighbour steps that SnapToPossibleDir uses.
    /// </summary>
    private Vector3[] PossibleDirections = new Vector3[8];

    [HideInInspector]
    public List<CYEInterruptActionConditionSet> AllInterruptActionConditions = new List<CYEInterruptActionConditionSet>();

    /// <summary>
    /// Kill tallies per killer squad type, with separate lists for PLAYER1, PLAYER2 and all other
    /// players.
    /// </summary>
    [HideInInspector]
    public List<KillStatistics> KillStatisticsForPlayer1 = new List<KillStatistics>();

    [HideInInspector]
    public List<KillStatistics> KillStatisticsForPlayer2 = new List<KillStatistics>();

    [HideInInspector]
    public List<KillStatistics> KillStatisticsForOtherPlayers = new List<KillStatistics>();

    [HideInInspector]
    public List<CYETileController> LastPlayer1DeathsOnTiles = new List<CYETileController>();

    [HideInInspector]
    public List<CYETileController> LastPlayer2DeathsOnTiles = new List<CYETileController>();

    [HideInInspector]
    public CYECameraController MainCamera;

    [HideInInspector]
    public CYESquadController[] CurrentControlledSquadForPlayer = new CYESquadController[4];

    private GameObject TilesContainer;
    private GameObject SquadsContainer;
    private GameObject BuildingsContainer;
    private GameObject ResourcesContainer;
    private GameObject ItemsContainer;

    /// <summary>
    /// Grid indexed [x, y] from the minimum corner; cells without a tile hold null.
    /// </summary>
    private CYETileController[,] Tiles;

    [HideInInspector]
    public CYETileController[] AllTiles;

    [HideInInspector]
    public List<CYEHumanArmyController> HumanArmyControllers = new List<CYEHumanArmyController>();

    [HideInInspector]
    public Vector3 CurrentCameraPosition = Vector3.zero;

    [HideInInspector]
    public List<CYEArmyController> ArmyControllers = new List<CYEArmyController>();

    /// <summary>
    /// Starts true, so the Update timers and the LateUpdate tile combine are not held back for a
    /// first frame.
    /// </summary>
    private bool WasFirstUpdate = true;

    public GameObject TilesContainerObject
    {
        get
        {
            return TilesContainer;
        }
    }

    public GameObject SquadsContainerObject
    {
        get
        {
            return SquadsContainer;
        }
    }

    public GameObject BuildingsContainerObject
    {
        get
        {
            return BuildingsContainer;
        }
    }

    public GameObject ResourcesContainerObject
    {
        get
        {
            return ResourcesContainer;
        }
    }

    /// <summary>
    /// The only container with a setter; the other containers are fixed in Awake.
    /// </summary>
    public GameObject ItemsContainerObject
    {
        get
        {
            return ItemsContainer;
        }
        set
        {
            ItemsContainer = value;
        }
    }

    /// <summary>
    /// Picks the list for the killer player, then returns the first entry whose KillerSquadType is
    /// a substring of killerSquadType, so a stored empty type matches any non-empty query. An empty
    /// query never matches and gives null.
    /// </summary>
    public KillStatistics GetKillStatistics(CYE_PLAYER killer_player, string killerSquadType)
    {
        List<KillStatistics> killStatisticsForThatPlayer = null;
        if (killer_player == CYE_PLAYER.PLAYER1)
        {
            killStatisticsForThatPlayer = KillStatisticsForPlayer1;
        }
        else if (killer_player == CYE_PLAYER.PLAYER2)
        {
            killStatisticsForThatPlayer = KillStatisticsForPlayer2;
        }
        else
        {
            killStatisticsForThatPlayer = KillStatisticsForOtherPlayers;
        }

        if (killStatisticsForThatPlayer != null &&  killStatisticsForThatPlayer.Count > 0)
        {
            for (int i = 0; i < killStatisticsForThatPlayer.Count; ++i)
            {
                KillStatistics ks = killStatisticsForThatPlayer[i];

                if (killerSquadType != string.Empty && killerSquadType.Contains(ks.KillerSquadType))
                {
                    return ks;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Sums KillsCount, or DistantKillsCount when onlyDistantKilling is set, over every squad type
    /// of the chosen player; a player with no entries gives 0.
    /// </summary>
    public float GetTotalKillsCount(CYE_PLAYER killer_player, bool onlyDistantKilling = false)
    {
        List<KillStatistics> killStatisticsForThatPlayer = null;
        if (killer_player == CYE_PLAYER.PLAYER1)
        {
            killStatisticsForThatPlayer = KillStatisticsForPlayer1;
        }
        else if (killer_player == CYE_PLAYER.PLAYER2)
        {
            killStatisticsForThatPlayer = KillStatisticsForPlayer2;
        }
        else
        {
            killStatisticsForThatPlayer = KillStatisticsForOtherPlayers;
        }

        float sum = 0;
        if (killStatisticsForThatPlayer != null && killStatisticsForThatPlayer.Count > 0)
        {
            for (int i = 0; i < killStatisticsForThatPlayer.Count; ++i)
            {
                KillStatistics ks = killStatisticsForThatPlayer[i];

                if (onlyDistantKilling)
                {
                    sum += ks.DistantKillsCount;
                }
                else
                {
                    sum += ks.KillsCount;
                }
            }
        }

        return sum;
    }

    /// <summary>
    /// Adds count to the matching tally or creates a new one. Since an empty squad type never
    /// matches in GetKillStatistics, each call with an empty type adds a new entry. Positive kills
    /// by the leading player also add to the battle and global single-player totals, or to the
    /// multiplayer totals when a network army controller exists. It always returns false.
    /// </summary>
    public bool UpdateKillStatistics(CYE_PLAYER killer_player, string killerSquadType, float count, CYETileController kill_on_tile, bool isDistantKilling = false)
    {
        KillStatistics ks = GetKillStatistics(killer_player, killerSquadType);
        if (ks == null)
        {
            List<KillStatistics> killStatisticsForThatPlayer = null;
            if (killer_player == CYE_PLAYER.PLAYER1)
            {
                killStatisticsForThatPlayer = KillStatisticsForPlayer1;
            }
            else if (killer_player == CYE_PLAYER.PLAYER2)
            {
                killStatisticsForThatPlayer = KillStatisticsForPlayer2;
            }
            else
            {
                killStatisticsForThatPlayer = KillStatisticsForOtherPlayers;
            }

            if (killStatisticsForThatPlayer != null)
            {
                ks = new KillStatistics();
                ks.KillerSquadType = killerSquadType;
                ks.KillsCount = count;
                if (isDistantKilling)
                {
                    ks.DistantKillsCount = count;
                }
                else
                {
                    ks.DistantKillsCount = 0;
                }

                killStatisticsForThatPlayer.Add(ks);
            }
        }
        else
        {
            ks.KillsCount += count;
            if (isDistantKilling)
            {
                ks.DistantKillsCount += count;
            }
        }

        if (count > 0 && killer_player == CYEWorldController.Get().GetLeadingPlayer())
        {
            if (!CYENetArmyController.Get())
            {
                if (BattleState != null)
                {
                    BattleState.Statistics.TotalSingleKills += count;
                }

                CYEGameStateController.Get().GameState.GlobalStatistics.TotalSingleKills += count;
            }
            else
            {
                if (BattleState != null)
                {
                    BattleState.Statistics.TotalMultiKills += count;
                }
                
                CYEGameStateController.Get().GameState.GlobalStatistics.TotalMultiKills += count;
            }
        }

        return false;
    }

    /// <summary>
    /// Every assignment is logged with the old and the new value.
    /// </summary>
    public CYE_GAMERESULTTYPE GameResult
    {
        get
        {
            return CurrentGameResult;
        }
        set
        {
            Debug.Log("Set CurrentGameResult (" + CurrentGameResult + ") to " + value);
            CurrentGameResult = value;
        }
    }

    /// <summary>
    /// The player treated as the local side, PLAYER1 by default; economy checks, kill totals and
    /// network kill ownership all compare against it.
    /// </summary>
    private CYE_PLAYER LeadingPlayer = CYE_PLAYER.PLAYER1;

    public void SetLeadingPlayer(CYE_PLAYER player)
    {
        LeadingPlayer = player;
    }

    public CYE_PLAYER GetLeadingPlayer()
    {
        return LeadingPlayer;
    }

    /// <summary>
    /// Any leading player other than PLAYER1, NONE included, gives PLAYER1 as the opponent.
    /// </summary>
    public CYE_PLAYER GetOpponentPlayer()
    {
        return LeadingPlayer == CYE_PLAYER.PLAYER1 ? CYE_PLAYER.PLAYER2 : CYE_PLAYER.PLAYER1;
    }

    [HideInInspector]
    public CYEDayNightController DayNightController = null;
}
