/*
 * Represents one story-map battle node (a plain battle, a village or a bonus battle) standing on a
 * tile. It registers itself in the story map controller's battle list while enabled and snaps to
 * the tile grid on start. Start builds its visuals from the "VisualParts" child: a respect post, a
 * free-account lock marker and one "won" head per mission goal. Each Update watches the player's
 * squad on its tile to show pre-battle UI stuff, open the battle screen or mark an unguarded
 * village as won. When the saved state reports IsJustWon, it plays an explosion and then grants
 * rewards and saves. UpdateBattleState and UpdatePostObjects turn the saved state into area
 * unlocks and head animations, and LateUpdate moves the squad onward after a win.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CYEStoryMapBattleController : CYEStaticObjectController
{
	/// <summary>
	/// Child named "VisualParts". Start looks up BattlePost, BattleLocked and BattleWon beneath it,
	/// and LateUpdate copies the tile sprite's local height onto it every frame.
	/// </summary>
	private GameObject VisualPartsObject;

	/// <summary>
	/// Filled in Awake from children that are active at that moment, since includeInactive is
	/// false.
	/// </summary>
	[HideInInspector]
	public CYESpriteSorter[] AllSpriteSorters;

	/// <summary>
	/// Source of the CYEBattleDescription that decides free-account availability and of the
	/// CYEMissionGoal components whose count shapes the won heads. A missing prefab is logged as an
	/// error unless the node is an unguarded village.
	/// </summary>
	public GameObject BattleDataPrefab;

	/// <summary>
	/// Saved state for this battle, looked up by this GameObject's name through
	/// GetBattleStateFromSave. Awake clears it, so the first lookup in Update or UpdatePostObjects
	/// loads it.
	/// </summary>
	private CYEBattleState MyBattleState;
	
	
	/// <summary>
	/// Set in Awake from whether a CYEStoryMapVillage component is present on the same object.
	/// </summary>
	[HideInInspector]
	public bool IsVillage;
	
	/// <summary>
	/// Null unless IsVillage. Code reading IsGuarded or BeerTributeQuantity checks IsVillage first.
	/// </summary>
	[HideInInspector]
	public CYEStoryMapVillage Village;
	
	/// <summary>
	/// Set in Awake from whether a CYEStoryMapBonusBattleController component is present.
	/// </summary>
	[HideInInspector]
	public bool IsBonusBattle;
	
	[HideInInspector]
	public CYEStoryMapBonusBattleController BonusBattle;
	
	
	/// <summary>
	/// Area opened by winning this battle. Update reacts to an arriving squad only when this is set
	/// or the node is a village or a bonus battle.
	/// </summary>
	[HideInInspector]
	public CYEStoryMapAreaController StoryAreaToUnlock;
	
	/// <summary>
	/// Last seen IsUnlocked value of StoryAreaToUnlock. When the live value differs, Update
	/// refreshes the post objects.
	/// </summary>
	[HideInInspector]
	public bool PrevUnlockStateForArea;
	
	
	/// <summary>
	/// Comparing this with SquadOnTile detects a newly arrived squad, so arrival handling runs once
	/// per arrival rather than every frame. Both are cleared when the tile empties.
	/// </summary>
	private CYESquadController PreviousSquadOnTile;
	
	private CYESquadController SquadOnTile;
	
	[HideInInspector]
	public bool JustWinBattleOption;
	
	/// <summary>
	/// Copied from the saved state's AchievedGoals count in UpdatePostObjects.
	/// </summary>
	[HideInInspector]
	public int CompletedGoalsCount;
	
	/// <summary>
	/// Written by UpdateBattleState from the matching visited-battle save entry. When no
	/// StoryAreaToUnlock is set, a value above zero makes UpdatePostObjects treat the battle as
	/// achieved.
	/// </summary>
	[HideInInspector]
	public int ObtainedRespectPoints;
	
	
	/// <summary>
	/// Campaign respect needed to start the battle. It is shown on every non-name text mesh and
	/// hides the post when zero. UpdatePostObjects sets it to 0 for unguarded villages.
	/// </summary>
	public int RequairedRespectPoints;
	
	/// <summary>
	/// Shown on arrival while the battle is not yet won. StuffToShowBeforeOnlyOnFreeAccount
	/// replaces it on free accounts when that field is set.
	/// </summary>
	public CYEStuffToShow StuffToShowBefore;
	
	/// <summary>
	/// Shown after a win. StuffToShowAfterOnlyOnFreeAccount replaces it on free accounts when that
	/// field is set.
	/// </summary>
	public CYEStuffToShow StuffToShowAfter;
	
	public CYEStuffToShow StuffToShowBeforeOnlyOnFreeAccount;
	
	public CYEStuffToShow StuffToShowAfterOnlyOnFreeAccount;
	
	
	/// <summary>
	/// One entry passed to AddNewItemToShopAssortment with its quantity once the win is processed.
	/// </summary>
	[Serializable]
	public class NewShopAssortmentSet
	{
	    public string ItemNameID;
	    public int    QuantityToAdd;
	}
	
	/// <summary>
	/// Each entry is applied once per win, followed by a single UpdateAvailableItemsToBuy call.
	/// </summary>
	public List<NewShopAssortmentSet> NewShopAssortmentAfterWin = new List<NewShopAssortmentSet>();
	
	
	/// <summary>
	/// One entry passed to AddItemToMyAssortment with its quantity once the win is processed.
	/// </summary>
	[Serializable]
	public class NewMyItemSet
	{
	    public string ItemNameID;
	    public int    QuantityToAdd;
	}
	
	public List<NewMyItemSet> NewMyItemAfterWin = new List<NewMyItemSet>();
	
	
	/// <summary>
	/// Unlocked through AchieveThat after a win when its length is above zero.
	/// </summary>
	public string AchievementToUnlockAfterWin;
	
	
	/// <summary>
	/// Set once post-win handling gets past the UI stuff. Together with
	/// WasUpdateBattleStateAfterShowStuffAfter, it triggers a single UpdateBattleState once time
	/// runs again.
	/// </summary>
	private bool WasShowStuffAfter;
	
	private bool WasUpdateBattleStateAfterShowStuffAfter;
	
	/// <summary>
	/// Keeps the pre-battle stuff to one showing per arrival. It is reset whenever the squad
	/// leaves, is reselected, or a guarded village changes owner.
	/// </summary>
	private bool WasShowStuff;
	
	
	/// <summary>
	/// Set on arrival or when a visited-battle entry matches. LateUpdate destroys the exclamation
	/// mark once it is true.
	/// </summary>
	[HideInInspector]
	public bool WasVisited;
	
	[HideInInspector]
	public GameObject ExclamationMarkObject;

	private GameObject BattlePostObject;
	
	private GameObject BattleWonObject;
	
	/// <summary>
	/// Direct children of BattleWon in sibling order, skipping CYEInstantiateObject children. An
	/// index here matches a goal's index after sorting in UpdatePostObjects.
	/// </summary>
	private List<GameObject> BattleWonRespectObjects = new List<GameObject>();
	
	private GameObject BattleLockedObject;
	
	/// <summary>
	/// Forces the first head refresh even when the respect points have not changed since the last
	/// save.
	/// </summary>
	private bool WasFirstBattleWonRespectObjectsUpdate;
	
	private TextMesh BattleNameText;
	
	/// <summary>
	/// Marks that the squad was already moved off this tile after the first frames, so LateUpdate
	/// does not repeat it.
	/// </summary>
	private bool WasFirstMoveSquadOnBestFreeTile;
	
	private bool WasFirstUpdate;
	
	private bool WasFirstLateUpdate;
	
	/// <summary>
	/// True only in the frame the explosion starts. LateUpdate reads it in that same frame to move
	/// the squad on, and Update clears it at the start of every frame.
	/// </summary>
	private bool ShouldGoOnNextTile;
	
	private bool PrevWasWonState;
	
	/// <summary>
	/// WasExplosionStart, WasExplosionFinished and TimeAfterFinishedExplosion stage the win
	/// sequence across frames: start, wait for the explosion object to be destroyed, then wait 0.7
	/// s of unscaled time.
	/// </summary>
	private bool WasExplosionStart;
	
	private bool WasExplosionFinished;
	
	private float TimeAfterFinishedExplosion;
	
	private GameObject ExplosionObject;
	
	/// <summary>
	/// Owner seen last frame. For a guarded village, a change of owner resets arrival tracking so
	/// the squad on the tile is handled again.
	/// </summary>
	private CYE_PLAYER LastTilePlayer = CYE_PLAYER.NEUTRAL;

    /// <summary>
    /// A trigger to fire on an animator after a delay, counted down in Update.
    /// </summary>
    private class AnimationActivateData
    {
        public Animator AttachedAnimator;

        public string TriggerName = string.Empty;

        public float TimeToActivate;
    }

    /// <summary>
    /// Pending delayed "JustAchieved" triggers. Update drops entries whose animator is gone.
    /// </summary>
    private List<AnimationActivateData> RespectHeadAnimationActivators = new List<AnimationActivateData>();

    /// <summary>
    /// Rebuilt by UpdateTexts with every text mesh except the one named "BattleName".
    /// </summary>
    private List<TextMesh> TextMeshes = new List<TextMesh>();

    private float TimeToShowBattleScreen = 1f;

    public CYEBattleState BattleState
    {
        get
        {
            return this.MyBattleState;
        }
        set
        {
            this.MyBattleState = value;
        }
    }

    /// <summary>
    /// Caches components and derives the village and bonus flags before any Start runs.
    /// </summary>
    private void Awake()
    {
        this.AllSpriteSorters = base.GetComponentsInChildren<CYESpriteSorter>(false);

        this.Village = base.GetComponent<CYEStoryMapVillage>();
        this.IsVillage = (this.Village != null);

        this.BonusBattle = base.GetComponent<CYEStoryMapBonusBattleController>();
        this.IsBonusBattle = (this.BonusBattle != null);

        // Clearing the state makes the later save lookups run on first use.
        this.BattleState = null;
    }

    /// <summary>
    /// The Contains check prevents duplicate entries when the object is disabled and enabled again.
    /// </summary>
    private void OnEnable()
    {
        if (CYEWorldController.Get() && CYEWorldController.Get().StoryMapController)
        {
            if (!CYEWorldController.Get().StoryMapController.AllStoryMapBattles.Contains(this))
            {
                CYEWorldController.Get().StoryMapController.AllStoryMapBattles.Add(this);
            }
        }
    }

    private void OnDisable()
    {
        if (CYEWorldController.Get() && CYEWorldController.Get().StoryMapController)
        {
            CYEWorldController.Get().StoryMapController.AllStoryMapBattles.Remove(this);
        }
    }

    /// <summary>
    /// Rebuilds TextMeshes, including inactive ones. The mesh named "BattleName" gets the object
    /// name, prefixed by the zero-based sibling index for plain battles that have a parent; for
    /// example, the third child named Bridge shows "(2) Bridge". Every other mesh shows
    /// RequairedRespectPoints.
    /// </summary>
    public void UpdateTexts()
    {
        var allTextMeshes = this.gameObject.GetComponentsInChildren<TextMesh>(true);
        this.TextMeshes.Clear();
        if (allTextMeshes.Length > 0)
        {
            foreach (var textMesh in allTextMeshes)
            {
                if (textMesh.name == "BattleName")
                {
                    this.BattleNameText = textMesh;

                    var battleNumStr = string.Empty;
                    if (this.gameObject.transform.parent && !this.gameObject.GetComponent<CYEStoryMapBonusBattleController>() && !this.gameObject.GetComponent<CYEStoryMapVillage>())
                    {
                        battleNumStr = "(" + this.gameObject.transform.GetSiblingIndex() + ") ";
                    }

                    this.BattleNameText.text = battleNumStr + this.gameObject.name;
                }
                else
                {
                    this.TextMeshes.Add(textMesh);
                    textMesh.text = this.RequairedRespectPoints.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Leaves the current tile before moving, so the old tile no longer lists this battle. The
    /// position is snapped to the tile grid and ForceStart runs before MyTile is read again to
    /// enter the tile it refers to then.
    /// </summary>
    public void Reposition(Vector3 new_position)
    {
        if (this.MyTile)
        {
            this.MyTile.OnStoryBattleExit(this);
        }

        this.gameObject.transform.position = CYEWorldController.Get().SnapToTileGrid(new_position);
        this.ForceStart();

        if (this.MyTile)
        {
            this.MyTile.OnStoryBattleEnter(this);
        }
    }

    /// <summary>
    /// Repositioning runs first so tile membership exists before the visuals and texts are built.
    /// </summary>
    private void Start()
    {
        this.Reposition(this.gameObject.transform.position);

        var visParts = this.gameObject.transform.Find("VisualParts");
        if (visParts)
        {
            this.VisualPartsObject = visParts.gameObject;
        }

        this.UpdateTexts();

        var postTransform = this.VisualPartsObject.transform.FindChild("BattlePost");
        if (postTransform)
        {
            this.BattlePostObject = postTransform.gameObject;
            // The post is visible only when some respect is required.
            this.BattlePostObject.SetActive(this.RequairedRespectPoints > 0);
        }

        var lockedTransform = this.VisualPartsObject.transform.FindChild("BattleLocked");
        if (lockedTransform)
        {
            this.BattleLockedObject = lockedTransform.gameObject;

            // The lock marker is switched on for free accounts when the battle description says
            // the battle is unavailable to them. LateUpdate later keeps it in sync.
            if (CYEGameStateController.Get() && CYEGameStateController.Get().IsFreeAccount() && this.BattleDataPrefab)
            {
                var desc = BattleDataPrefab.GetComponent<CYEBattleDescription>();
                if (desc && !desc.AvailableOnFreeAccountStatus)
                {
                    this.BattleLockedObject.SetActive(true);
                }
            }
        }

        if (!this.BattleDataPrefab)
        {
            // Unguarded villages need no battle data, so only other nodes report a missing prefab.
            if (!this.IsVillage || this.Village.IsGuarded)
            {
                Debug.LogError("No BattleDataPrefab for battle " + this.gameObject.name);
            }
        }
        
        if (this.BattleDataPrefab)
        {
            var goals = this.BattleDataPrefab.GetComponents<CYEMissionGoal>();
            if (goals.Length > 0)
            {
                var wonTransform = this.VisualPartsObject.transform.FindChild("BattleWon");
                if (wonTransform)
                {
                    this.BattleWonObject = wonTransform.gameObject;

                    // BattleWon is laid out for three heads. With one goal, children 2 and then 0
                    // are destroyed, leaving the middle head. The order matters because
                    // DestroyImmediate shifts the indices at once: removing 0 first would leave no
                    // child at index 2.
                    if (goals.Length == 1)
                    {
                        UnityEngine.Object.DestroyImmediate(wonTransform.GetChild(2).gameObject);
                        UnityEngine.Object.DestroyImmediate(wonTransform.GetChild(0).gameObject);
                    }
                    else if (goals.Length == 2)
                    {
                        // With two goals, the third head is removed and both others shift by half
                        // their spacing. Heads at x -1 and 0 have a diff of 1 and become -0.5 and
                        // 0.5, centred where the trio was.
                        UnityEngine.Object.DestroyImmediate(wonTransform.GetChild(2).gameObject);

                        var diff = wonTransform.GetChild(1).position - wonTransform.GetChild(0).position;
                        wonTransform.GetChild(0).position += 0.5f * diff;
                        wonTransform.GetChild(1).position += 0.5f * diff;
                    }

                    Debug.Log(this.BattleNameText);

                    // Iterating a Transform visits its direct children. The checks only guard
                    // against destroyed or foreign entries.
                    foreach (Transform winRespectObject in wonTransform)
                    {
                        if (!winRespectObject)
                        {
                            continue;
                        }
                        else if (winRespectObject == wonTransform.transform)
                        {
                            continue;
                        }
                        else if (winRespectObject.parent != wonTransform.transform)
                        {
                            continue;
                        }

                        if (winRespectObject.GetComponent<CYEInstantiateObject>())
                        {
                            continue;
                        }

                        this.BattleWonRespectObjects.Add(winRespectObject.gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reports the lock marker's active state, which Start and LateUpdate derive from the account
    /// type and the battle description.
    /// </summary>
    public bool IsBattleLockedByFreeAccountStatus()
    {
        if (this.BattleLockedObject && this.BattleLockedObject.GetActive())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stops when the node has no tile or the story map is not initialized. Paused frames
    /// (timeScale 0) are also skipped, unless a dialogue is open while the campaign lacks the
    /// required respect.
    /// </summary>
    private void Update()
    {
        if (!this.MyTile
            ||
            Time.timeScale <= 0f && (!CYEDialogueUI.Get().IsDialoguePanelActive() || CYEGameStateController.Get().CurrentCampaign.RespectPoints >= this.RequairedRespectPoints)
            || !CYEWorldController.Get().StoryMapController.IsInitialized()
           )
        {
            return;
        }

        bool needSaveState = false;

        // On the first frame the current squad counts as already seen for everything but unguarded
        // villages. This keeps a squad standing here at load from being treated as arriving in
        // that frame.
        if (!this.WasFirstUpdate)
        {
            this.SquadOnTile = CYEWorldController.Get().StoryMapController.CurrentSquad;

            if (!this.IsVillage || this.Village.IsGuarded)
            {
                this.PreviousSquadOnTile = this.SquadOnTile;
            }

            this.UpdatePostObjects();
        }

        // The loop runs backwards so RemoveAt does not skip entries. Each step is capped at 1/60
        // s, so a 0.18 s delay takes at least about 11 frames even after a long frame.
        for (int i = RespectHeadAnimationActivators.Count - 1; i >= 0; i--)
        {
            var data = RespectHeadAnimationActivators[i];
            if (data == null || data.AttachedAnimator == null)
            {
                this.RespectHeadAnimationActivators.RemoveAt(i);
            }
            else
            {
                data.TimeToActivate -= Mathf.Min(Time.deltaTime, (1f / 60f));
                if (data.TimeToActivate <= 0f)
                {
                    data.AttachedAnimator.SetTrigger(data.TriggerName);
                    this.RespectHeadAnimationActivators.RemoveAt(i);
                }
            }
        }

        // A guarded village whose tile changed owner forgets its squads so arrival handling runs
        // again.
        if (this.Tile.Player != this.LastTilePlayer && this.IsVillage && this.Village.IsGuarded)
        {
            this.PreviousSquadOnTile = null;
            this.SquadOnTile = null;
            this.WasShowStuff = false;

            this.LastTilePlayer = this.Tile.Player;
        }

        // An empty tile, or a first squad that still has a path, means no one is standing here, so
        // arrival tracking resets.
        if (this.MyTile.SquadsList.Count <= 0 || this.MyTile.SquadsList[0].MovementPath.Count > 0)
        {
            this.PreviousSquadOnTile = null;
            this.SquadOnTile = null;
            this.WasShowStuff = false;

            this.TimeToShowBattleScreen = 0f;
        }
        else
        {
            // Only the first PLAYER1 squad is considered. A squad just selected but not under
            // control consumes its selection flag and resets tracking instead of becoming
            // SquadOnTile.
            foreach (var squad in this.MyTile.SquadsList)
            {
                if (squad.Player == CYE_PLAYER.PLAYER1)
                {
                    if (squad.IsJustSelected && !squad.IsDuringControll)
                    {
                        squad.IsJustSelected = false;

                        this.PreviousSquadOnTile = null;
                        this.SquadOnTile = null;
                        this.WasShowStuff = false;
                    }
                    else
                    {
                        this.SquadOnTile = squad;
                    }

                    break;
                }
            }

            bool isValidBattlePlace = true;

            // Arrival is handled only for a squad whose InactivePeopleHPSumValue is zero or less
            // and which has stopped moving with an empty path.
            if (isValidBattlePlace && this.SquadOnTile && this.SquadOnTile.InactivePeopleHPSumValue <= 0f && this.SquadOnTile.MovementPath.Count <= 0 && !this.SquadOnTile.IsDuringMovement)
            {
                if (!CYEStoryMapUI.Get() || !CYEStoryMapUI.Get().IsStoryMapBackgroundDown)
                {
                    // A new squad counts as an arrival. After the first frame, the same squad also
                    // re-triggers while neither the dialogue nor the battle panel is open.
                    if (this.SquadOnTile != this.PreviousSquadOnTile || (this.WasFirstUpdate && !CYEDialogueUI.Get().IsDialoguePanelActive() && !CYEStoryMapUI.Get().IsBattlePanelActive()))
                    {
                        // Plain battles without an area to unlock are skipped. This also
                        // guarantees StoryAreaToUnlock is set in the non-village, non-bonus branch
                        // below.
                        if (this.StoryAreaToUnlock || this.IsVillage || this.IsBonusBattle)
                        {
                            this.SquadOnTile.IsJustReachTile = true;

                            // A locked battle opens the premium screen and sends the squad to
                            // another free tile instead of entering.
                            if (this.IsBattleLockedByFreeAccountStatus())
                            {
                                var premiumScreen = CYEPremiumSummaryMessage.Get();
                                if (premiumScreen && !premiumScreen.gameObject.GetActive())
                                {
                                    premiumScreen.gameObject.SetActive(true);
                                }

                                CYEWorldController.Get().StoryMapController.MoveSquadOnBestFreeTile(false);
                            }
                            else
                            {
                                // Passing true here differs from the lookup at the end of Update.
                                // It runs again whenever the state is missing or has an empty
                                // NameID.
                                if (this.BattleState == null || this.BattleState.NameID == string.Empty)
                                {
                                    this.BattleState = CYEWorldController.Get().GetBattleStateFromSave(this.gameObject.name, true);
                                }

                                this.WasVisited = true;
                                if (this.BattleState != null && this.BattleState.NameID != string.Empty)
                                {
                                    this.PrevWasWonState = BattleState.WasWon;
                                }

                                var stuffToShow = this.StuffToShowBefore;

                                if (CYEGameStateController.Get().IsFreeAccount() && this.StuffToShowBeforeOnlyOnFreeAccount)
                                {
                                    stuffToShow = this.StuffToShowBeforeOnlyOnFreeAccount;
                                }

                                // Pre-battle stuff is shown only for battles not yet won.
                                // WasShowStuff is set even when respect is lacking, so it is not
                                // retried. Returning after ShowUIStuff leaves PreviousSquadOnTile
                                // unchanged, so the next frame processes the arrival again without
                                // the stuff.
                                if (!this.WasShowStuff && stuffToShow)
                                {
                                    if (this.BattleState == null
                                        || this.BattleState.NameID == string.Empty
                                        || !this.BattleState.WasWon)
                                    {
                                        this.WasShowStuff = true;

                                        if (CYEGameStateController.Get().CurrentCampaign.RespectPoints >= this.RequairedRespectPoints)
                                        {
                                            if (CYEWorldController.Get().ShowUIStuff(stuffToShow))
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }

                                CYEWorldController.Get().StoryMapController.CurrentSquad = this.SquadOnTile;

                                if (!this.IsVillage && !this.IsBonusBattle && !this.StoryAreaToUnlock.IsUnlocked)
                                {
                                    this.PrevUnlockStateForArea = this.StoryAreaToUnlock.IsUnlocked;
                                }

                                // The campaign records this battle as current only when the player
                                // has enough respect to fight it.
                                if (CYEGameStateController.Get().CurrentCampaign.RespectPoints >= this.RequairedRespectPoints)
                                {
                                    CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID = this.gameObject.name;
                                    CYEGameStateController.Get().CurrentCampaign.IsCurrentStoryBattle = !this.IsVillage && !this.IsBonusBattle;

                                    CYEGameStateController.Get().GameState.CanShowGoalsOnStart = false;
                                }

                                // An unguarded village on a PLAYER1 tile is won directly on
                                // arrival without a battle screen. Only the first win asks for a
                                // save.
                                if (this.IsVillage && !this.Village.IsGuarded)
                                {
                                    if (this.Tile.Player == CYE_PLAYER.PLAYER1)
                                    {
                                        if (this.BattleState == null)
                                        {
                                            this.BattleState = CYEWorldController.Get().GetBattleStateFromSave(this.gameObject.name, true);
                                        }

                                        if (BattleState != null)
                                        {
                                            if (BattleState.WasWon == false)
                                            {
                                                BattleState.SetWon();

                                                needSaveState = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Arriving again while the battle panel is open closes it;
                                    // otherwise the battle screen opens with the required respect.
                                    if (CYEStoryMapUI.Get().IsBattlePanelActive())
                                    {
                                        CYEStoryMapUI.Get().SetGamePanelActive(true);
                                        Debug.Log("HideBattlePanel() 1");
                                        CYEStoryMapUI.Get().HideBattlePanel();
                                    }
                                    else
                                    {
                                        CYEStoryMapUI.Get().ShowBattleScreen(this, this.RequairedRespectPoints);
                                    }
                                }
                            }

                            this.PreviousSquadOnTile = this.SquadOnTile;
                        }
                    }

                    // The battle panel is hidden while a dialogue plays for a battle the player
                    // cannot afford yet.
                    if (CYEDialogueUI.Get().IsDialoguePanelActive() && CYEStoryMapUI.Get().IsBattlePanelActive() && CYEGameStateController.Get().CurrentCampaign.RespectPoints < this.RequairedRespectPoints)
                    {
                        CYEStoryMapUI.Get().SetBattlePanelActive(false);
                    }
                    
                    // A change in the area's unlock state refreshes the post and heads. Bonus
                    // battles do not record the new state, so they refresh every frame while it
                    // differs.
                    if (this.SquadOnTile && this.StoryAreaToUnlock && this.PrevUnlockStateForArea != this.StoryAreaToUnlock.IsUnlocked)
                    {
                        if (!this.IsBonusBattle)
                        {
                            this.PrevUnlockStateForArea = this.StoryAreaToUnlock.IsUnlocked;
                        }

                        UpdatePostObjects();
                    }
                }
            }
        }

        // Nodes that never saw a squad still load their saved state here, without the extra flag
        // used on arrival.
        if (this.BattleState == null && CYEWorldController.Get().StoryMapController.IsInitialized())
        {
            this.BattleState = CYEWorldController.Get().GetBattleStateFromSave(this.gameObject.name);
        }
        
        ShouldGoOnNextTile = false;
        // IsJustWon drives the win sequence. The block below runs once per win because
        // WasExplosionStart stays set.
        if (BattleState != null && BattleState.NameID != string.Empty && this.BattleState.IsJustWon)
        {
            if (!this.WasExplosionStart)
            {
                this.WasExplosionStart = true;
                this.ShouldGoOnNextTile = true;

                Camera.main.SendMessage("Shake", SendMessageOptions.DontRequireReceiver);

                if (CYEMainConfig.Get().GraphicsSettings.ExplosionPrefab)
                {
                    this.ExplosionObject = UnityEngine.Object.Instantiate(CYEMainConfig.Get().GraphicsSettings.ExplosionPrefab, this.gameObject.transform.position, Quaternion.identity) as GameObject;
                }

                if (CYEMainConfig.Get().GraphicsSettings.ExplosionSmokeEffectPrefab)
                {
                    UnityEngine.Object.Instantiate(CYEMainConfig.Get().GraphicsSettings.ExplosionSmokeEffectPrefab, this.gameObject.transform.position, Quaternion.identity);
                }

                if (this.MyTile)
                {
                    this.MyTile.ChangePlayer(CYE_PLAYER.PLAYER1, false);
                }

                CYESoundManager.Get().PlaySoundType("checkbox_positive");

                if (this.VisualPartsObject)
                {
                    // Sending PLAYER2 before PLAYER1 makes receivers see a change of player, and
                    // they end on PLAYER1.
                    this.VisualPartsObject.BroadcastMessage("SetPlayer", CYE_PLAYER.PLAYER2, SendMessageOptions.DontRequireReceiver);

                    this.VisualPartsObject.BroadcastMessage("SetPlayer", CYE_PLAYER.PLAYER1, SendMessageOptions.DontRequireReceiver);
                }
            }

            // The explosion counts as finished once its instance is destroyed. With no explosion
            // prefab, ExplosionObject stays null and the sequence finishes at once.
            this.WasExplosionFinished = this.WasExplosionStart && this.ExplosionObject == null;
            if (this.WasExplosionFinished)
            {
                // For the first 0.7 s of unscaled time after the explosion, the current squad is
                // notified every frame. Each step is capped at 1/60 s.
                this.TimeAfterFinishedExplosion += Mathf.Min(Time.unscaledDeltaTime, (1f / 60f));

                if (this.TimeAfterFinishedExplosion <= 0.7f && CYEWorldController.Get().StoryMapController.CurrentSquad)
                {
                    CYEWorldController.Get().StoryMapController.CurrentSquad.NotifyUnderBlocking();
                }
            }
            
            // Unguarded villages continue as soon as the explosion ends. Other nodes wait until
            // 0.7 s have passed, or continue at once when no explosion prefab exists.
            if (this.WasExplosionFinished
                && 
                ((this.IsVillage && !this.Village.IsGuarded)
                 || ((!this.IsVillage || this.Village.IsGuarded) && (this.TimeAfterFinishedExplosion > 0.7f || !CYEMainConfig.Get().GraphicsSettings.ExplosionPrefab))
                ))
            {
                Debug.Log("BattleState.IsJustWon");
                this.PrevWasWonState = BattleState.WasWon;

                var stuffToShow = this.StuffToShowAfter;

                if (CYEGameStateController.Get().IsFreeAccount() && this.StuffToShowAfterOnlyOnFreeAccount)
                {
                    stuffToShow = this.StuffToShowAfterOnlyOnFreeAccount;
                }

                // If ShowUIStuff returns true, the rewards wait. IsJustWon stays set, so this
                // block runs again on a later frame.
                if (stuffToShow)
                {
                    if (CYEWorldController.Get().ShowUIStuff(stuffToShow))
                    {
                        return;
                    }
                }

                this.WasShowStuffAfter = true;
                
                // Plain battles make beer tributes; villages spawn their tribute at their own
                // position and add it to BeersToEarn.
                if (!this.IsVillage && !this.IsBonusBattle)
                {
                    CYEWorldController.Get().MakeNewBeerTributes(this.BattleState.IsJustWon);
                }
                else if (this.IsVillage)
                {
                    CYEWorldController.Get().SpawnNewBeer(this.gameObject.transform.position, this.Village.BeerTributeQuantity, this.gameObject.transform, this.BattleState.IsJustWon);
                    this.BattleState.BeersToEarn += this.Village.BeerTributeQuantity;
                }

                if (NewShopAssortmentAfterWin.Count > 0)
                {
                    Debug.Log("Make NewShopAssortment");
                    
                    foreach (var newItem in NewShopAssortmentAfterWin)
                    {
                        CYEShopController.Get().AddNewItemToShopAssortment(newItem.ItemNameID, newItem.QuantityToAdd);
                    }

                    CYEShopController.Get().UpdateAvailableItemsToBuy();
                }

                if (NewMyItemAfterWin.Count > 0)
                {
                    Debug.Log("Make NewMyItemAfterWin");

                    foreach (var newItem in NewMyItemAfterWin)
                    {
                        CYEShopController.Get().AddItemToMyAssortment(newItem.ItemNameID, newItem.QuantityToAdd);
                    }

                    CYEShopController.Get().UpdateAvailableItemsToBuy();
                }

                if (CYEIngameUI.Get())
                {
                    CYEIngameUI.Get().ShowFirstSuccessPanel = true;
                }

                if (AchieveThat.Get() && AchievementToUnlockAfterWin.Length > 0)
                {
                    AchieveThat.Get().Achievements.Unlock(AchievementToUnlockAfterWin);
                }

                // Clearing IsJustWon keeps the rewards from being granted twice.
                this.BattleState.IsJustWon = false;
                CYEStoryMapUI.Get().UpdateStatisticsPanel();

                // A new-campaign panel opens for the first campaign whose required win battle is
                // this one and has a saved state.
                if (CYEGameStateController.Get().CampaignsList)
                {
                    foreach (var newCampaign in CYEGameStateController.Get().CampaignsList.Campaigns)
                    {
                        if (newCampaign && newCampaign.RequiredWinBattleToUnlock && CYEWorldController.Get().GetBattleStateFromSave(newCampaign.RequiredWinBattleToUnlock.name) != null)
                        {
                            if (newCampaign.RequiredWinBattleToUnlock.name == this.gameObject.name)
                            {
                                CYEStoryMapUI.Get().ShowNewCampaignPanel(newCampaign);
                                break;
                            }
                        }
                    }
                }

                if (CYEGameStateController.Get().CurrentCampaign != null)
                {
                    CYEGameStateController.Get().UpdateCurrentCampaign(CYEGameStateController.Get().CurrentCampaign.NameID);
                }

                needSaveState = true;
            }
        }

        // Runs once, and only when time is not paused, so the battle state refresh happens after
        // the post-win UI closes.
        if (!this.WasUpdateBattleStateAfterShowStuffAfter && this.WasShowStuffAfter && Time.timeScale > 0f)
        {
            this.WasUpdateBattleStateAfterShowStuffAfter = true;
            
            CYEStoryMapUI.Get().UpdateStatisticsPanel();
            this.UpdateBattleState();

            if (this.IsVillage)
            {
                this.Village.UpdateVillageState();
            }

            needSaveState = true;
        }

        // All changes made in this frame share one SaveState call.
        if (needSaveState)
        {
            CYEGameStateController.Get().SaveState();
        }

        WasFirstUpdate = true;
    }

    /// <summary>
    /// Finds the visited-battle entry named after the battle registered on MyTile, copies its
    /// respect points, and on a win unlocks areas and switches the visuals to PLAYER1. It ends by
    /// refreshing the post objects whether or not an entry matched.
    /// </summary>
    public void UpdateBattleState()
    {
        if (!this.MyTile)
        {
            return;
        }

        if (CYEGameStateController.Get().CurrentCampaign.VisitedBattles != null)
        {
            foreach (var battleState in CYEGameStateController.Get().CurrentCampaign.VisitedBattles)
            {
                if (battleState.NameID == this.MyTile.StoryBattleOnTile.gameObject.name)
                {
                    this.WasVisited = true;
                    this.MyTile.StoryBattleOnTile.ObtainedRespectPoints = battleState.ObtainedRespectPoints;

                    if (battleState.WasWon)
                    {
                        if (this.MyTile.StoryBattleOnTile.StoryAreaToUnlock && !this.IsVillage && !this.IsBonusBattle)
                        {
                            // A just-won area becomes the controller's pending AreaToUnlock, and
                            // any previously pending area is unlocked at once. Older wins unlock
                            // their area directly.
                            if (battleState.IsJustWon)
                            {
                                if (CYEWorldController.Get().StoryMapController.AreaToUnlock)
                                {
                                    CYEWorldController.Get().StoryMapController.AreaToUnlock.SetIsUnlockedState(true, true);
                                }

                                CYEWorldController.Get().StoryMapController.AreaToUnlock = this.MyTile.StoryBattleOnTile.StoryAreaToUnlock;
                            }
                            else
                            {
                                this.MyTile.StoryBattleOnTile.StoryAreaToUnlock.SetIsUnlockedState(true, battleState.IsJustWon);
                            }
                            CYEWorldController.Get().StoryMapController.SetNewRebuildDrawPathTime();
                        }

                        this.MyTile.IsUnlockedStoryMapArea = true;

                        // The same PLAYER2-then-PLAYER1 broadcast as in Update, here sent over the
                        // whole node.
                        this.BroadcastMessage("SetPlayer", CYE_PLAYER.PLAYER2, SendMessageOptions.DontRequireReceiver);

                        this.BroadcastMessage("SetPlayer", CYE_PLAYER.PLAYER1, SendMessageOptions.DontRequireReceiver);
                    }

                    if (this.IsVillage)
                    {
                        this.Village.UpdateVillageState();
                    }

                    break;
                }
            }
        }

        this.UpdatePostObjects();
    }

    /// <summary>
    /// Achieved means the area is unlocked when StoryAreaToUnlock is set, otherwise respect above
    /// zero. A saved win also counts.
    /// </summary>
    public void UpdatePostObjects()
    {
        bool isAchieved = this.ObtainedRespectPoints > 0;

        if (this.StoryAreaToUnlock)
        {
            isAchieved = this.StoryAreaToUnlock.IsUnlocked;
        }

        if (this.BattleState == null || this.BattleState.NameID == string.Empty)
        {
            this.BattleState = CYEWorldController.Get().GetBattleStateFromSave(this.gameObject.name);
        }

        if (!isAchieved && this.BattleState != null && this.BattleState.WasWon)
        {
            isAchieved = true;
        }

        if (BattlePostObject && this.RequairedRespectPoints > 0)
        {
            // Unguarded villages never show a post and need no respect.
            if (this.IsVillage && !this.Village.IsGuarded)
            {
                this.BattlePostObject.SetActive(false);
                this.RequairedRespectPoints = 0;
            }
            else
            {
                this.BattlePostObject.SetActive(!isAchieved);
            }
        }

        if (this.BattleWonObject)
        {
            this.BattleWonObject.SetActive(isAchieved);
            if (isAchieved)
            {
                // Holds PrevRespectPoints, the number of goals already shown as achieved.
                var prevInactivePeopleHPSumValue = 0;
                List<int> achievedIndexList = new List<int>();
                List<int> justAchievedIndexList = new List<int>();

                if (this.BattleState != null && this.BattleState.NameID != string.Empty)
                {
                    prevInactivePeopleHPSumValue = this.BattleState.PrevRespectPoints;

                    if (this.SquadOnTile == null)
                    {
                        PrevWasWonState = BattleState.WasWon;
                    }

                    this.CompletedGoalsCount = this.BattleState.AchievedGoals.Count;

                    if (this.BattleDataPrefab)
                    {
                        var goals = this.BattleDataPrefab.GetComponents<CYEMissionGoal>();
                        if (goals.Length > 0)
                        {
                            // Each sorted goal's position in AchievedGoals decides its group:
                            // positions below PrevRespectPoints are old, the rest are new. For
                            // example, with PrevRespectPoints 1, AchievedGoals [A, C] and sorted
                            // goals [A, B, C], head 0 is old and head 2 is just achieved.
                            var compareMissionGoal = new CYEMissionController.CompareMissionGoal();
                            var allTempGoals = new List<CYEMissionGoal>();
                            allTempGoals.AddRange(goals);
                            allTempGoals.Sort(compareMissionGoal);

                            for (int goalI = 0; goalI < allTempGoals.Count; goalI++)
                            {
                                var goal = allTempGoals[goalI];

                                if (goal)
                                {
                                    int i = 0;
                                    foreach (var achievedTempGoal in this.BattleState.AchievedGoals)
                                    {
                                        if (achievedTempGoal.NameID == goal.NameID)
                                        {
                                            if (i < prevInactivePeopleHPSumValue)
                                            {
                                                achievedIndexList.Add(goalI);
                                            }
                                            else
                                            {
                                                justAchievedIndexList.Add(goalI);
                                            }
                                            break;
                                        }
                                        i++;
                                    }
                                }
                            }
                        }
                    }
                }

                // Heads update only when respect changed since the last refresh, or on the first
                // refresh.
                if ((this.BattleState != null && prevInactivePeopleHPSumValue != this.BattleState.ObtainedRespectPoints) || !WasFirstBattleWonRespectObjectsUpdate)
                {
                    WasFirstBattleWonRespectObjectsUpdate = true;

                    foreach (var achievedIndex in achievedIndexList)
                    {
                        if (achievedIndex >= 0 && achievedIndex < this.BattleWonRespectObjects.Count && this.BattleWonRespectObjects[achievedIndex])
                        {
                            var animator = this.BattleWonRespectObjects[achievedIndex].GetComponent<Animator>();
                            if (animator)
                            {
                                // A head still waiting for its delayed "JustAchieved" trigger is
                                // not snapped to "Achieved".
                                bool isJustStartAnimationActivate = false;
                                for (int i = 0; i < RespectHeadAnimationActivators.Count; i++)
                                {
                                    if (this.RespectHeadAnimationActivators[i].AttachedAnimator == animator)
                                    {
                                        isJustStartAnimationActivate = true;
                                        break;
                                    }
                                }

                                if (!isJustStartAnimationActivate)
                                {
                                    // An old achievement loses its BloodSplash child and jumps
                                    // straight to the "Achieved" state.
                                    var bloodTransform = this.BattleWonRespectObjects[achievedIndex].transform.FindChild("BloodSplash");
                                    if (bloodTransform)
                                    {
                                        UnityEngine.Object.Destroy(bloodTransform.gameObject);
                                    }

                                    animator.SetTrigger("Achieved");
                                }
                            }
                        }
                    }

                    var justAchievedIndex = 0;
                    foreach (var achievedIndex in justAchievedIndexList)
                    {
                        if (achievedIndex >= 0 && achievedIndex < this.BattleWonRespectObjects.Count && this.BattleWonRespectObjects[achievedIndex])
                        {
                            var animator = this.BattleWonRespectObjects[achievedIndex].GetComponent<Animator>();
                            if (animator)
                            {
                                AnimationActivateData data = new AnimationActivateData();
                                data.AttachedAnimator = animator;
                                data.TriggerName = "JustAchieved";
                                // New achievements are staggered by 0.18 s, firing at 0, 0.18 and
                                // 0.36 s for three heads.
                                data.TimeToActivate = 0.18f * justAchievedIndex;

                                this.RespectHeadAnimationActivators.Add(data);
                                justAchievedIndex++;
                            }
                        }
                    }

                    if (this.BattleState != null && this.BattleState.NameID != string.Empty)
                    {
                        // Recording the current points makes the next refresh treat these goals as
                        // old.
                        this.BattleState.PrevRespectPoints = this.BattleState.ObtainedRespectPoints;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs after every Update in the frame, so it sees the ShouldGoOnNextTile value set in that
    /// frame.
    /// </summary>
    private void LateUpdate()
    {
        if (this.Tile && this.VisualPartsObject && this.Tile.TileSpriteObject)
        {
            this.VisualPartsObject.transform.localPosition = new Vector3(0.0f, this.Tile.TileSpriteObject.transform.localPosition.y, 0.0f);
        }
        
        // The exclamation mark is destroyed once the battle is visited or won.
        if (this.WasVisited || (this.BattleState != null && this.BattleState.WasWon))
        {
            if (this.ExclamationMarkObject)
            {
                UnityEngine.Object.Destroy(this.ExclamationMarkObject);
            }
        }

        // The lock is recomputed every frame from the account type, so a change of account status
        // takes effect without a reload.
        if (BattleDataPrefab && this.BattleLockedObject)
        {
            var battleIsLocked = false;
            var battleDesc = BattleDataPrefab.GetComponent<CYEBattleDescription>();
            if (battleDesc && !battleDesc.AvailableOnFreeAccountStatus && CYEGameStateController.Get() && CYEGameStateController.Get().IsFreeAccount())
            {
                battleIsLocked = true;
            }

            if (this.BattleLockedObject.GetActive() != battleIsLocked)
            {
                this.BattleLockedObject.SetActive(battleIsLocked);
            }
        }

        // The exclamation mark is shown exactly while the lock marker is hidden.
        if (this.ExclamationMarkObject && this.BattleLockedObject && this.ExclamationMarkObject.GetActive() != !this.BattleLockedObject.GetActive())
        {
            this.ExclamationMarkObject.SetActive(!this.BattleLockedObject.GetActive());
        }

        if (CYEWorldController.Get().StoryMapController.CurrentSquad)
        {
            // Moves the squad once from the second LateUpdate on, and again in the frame a win's
            // explosion starts. This applies only when the squad stands on this tile and the node
            // is not an unguarded village.
            if ((this.WasFirstLateUpdate && !WasFirstMoveSquadOnBestFreeTile) || ShouldGoOnNextTile)
            {
                if (CYEWorldController.Get().StoryMapController.CurrentSquad.SquadTile == this.MyTile)
                {
                    if (!this.IsVillage || this.Village.IsGuarded)
                    {
                        CYEWorldController.Get().StoryMapController.MoveSquadOnBestFreeTile(true);

                        // The move counts as done only after Update has run, so an early call
                        // before the first Update can repeat.
                        if (WasFirstUpdate)
                        {
                            WasFirstMoveSquadOnBestFreeTile = true;
                        }
                    }
                }

                if (this.ShouldGoOnNextTile || this.WasFirstMoveSquadOnBestFreeTile)
                {
                    CYEWorldController.Get().StoryMapController.SetLastMoveDir(1f);
                }

                // Cleared here so the move happens in one frame only.
                ShouldGoOnNextTile = false;
            }
        }

        this.WasFirstLateUpdate = true;
    }

    /// <summary>
    /// Leaves the tile so it no longer keeps a reference to this battle after destruction.
    /// </summary>
    private void OnDestroy()
    {
        if (this.MyTile)
        {
            this.MyTile.OnStoryBattleExit(this);
        }
    }
}
