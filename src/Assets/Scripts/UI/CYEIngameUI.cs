/*
 * Runs the battle screen's UI. It switches between the game panel, the pause menu and the start
 * and end splashes, and fills the top bar with resources, goal challenges, notices and the people
 * count. Ending goes through shared state: ShowVictoryScreen or CheckCanShowSuccessSplash picks a
 * splash and starts a countdown. Update shows the splash once no dialogue panel is open, and the
 * splash's continue button either returns to the battle or opens the end menu. Leaving the battle
 * always passes through OnContinue, which first shows any queued stuff and can wait for it through
 * PendingContinueTarget before loading the next scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;

// The battle's UI: the game panel with the top bar, inventory bars, resources and goal challenges;
// the pause menu; the prepare splash at the start and the success / failure splash at the end;
// and the way out of the battle (back to the map, try again, main menu).
public class CYEIngameUI : MonoBehaviour
{
    static CYEIngameUI m_Instance;
    /// <summary>
    /// Becomes false after a search finds no instance, so Get stops calling FindObjectOfType each
    /// time. ResetInstance, Awake, OnDestroy and OnApplicationQuit set it back to true.
    /// </summary>
    public static bool CanFindInstance = true;

    public GameObject GamePanel;
    public GameObject TopBar;
    public GameObject PausePanel;
    public GameObject SimplePanelInPausePanel;
    public GameObject PP_PauseOnly;
    public GameObject PP_PauseAfterGoalWonOnly;
    public GameObject PP_WinOnly;
    public GameObject PP_LoseOnly;
    public GameObject CampaignMapButton;
    public GameObject TryAgainButton;
    public GameObject PrepareSplash;
    public GameObject SuccessSplash;
    public GameObject FailureSplash;
    public Text FS_Title_General_Crush;
    public Text FS_Title_General_Failure;
    public GameObject MissionGoalsPanel;
    public GameObject TimerPanelObject;
    public GameObject RespectObjectPrefab;
    public GameObject FasterButton;
    public GameObject ExitButton;

    // Inventory bars
    public CYEItemsController ItemsControllerForPlayer1;
    public CYEItemsController ItemsControllerForPlayer2;
    public GameObject DividerAfterLeftItems;
    public GameObject DividerBeforeRightItems;
    public Sprite BlueItemInventoryButtonSprite;
    public SpriteState BlueItemInventoryButtonSpriteState;

    // Resources of each player: one child slot (image and text) per resource type
    public GameObject ResourcesSlotsForPlayer1;
    public GameObject ResourcesSlotsForPlayer2;

    // Goal challenges on the top bar: one slot (icon and text) per goal
    public List<GameObject> ChallengeSlots = new List<GameObject>();
    public Sprite[] ChallengeTypeIcons;
    public Color ChallengeInProgressColor = Color.white;
    public Color ChallengeCompletedColor = Color.green;
    public Color ChallengeFailedColor = Color.red;
    public GameObject PeopleCountPanel;

    // Notifications
    public GameObject NotifyPrefab;
    public Transform NotifyContainer;
    public float NotifyTime = 3f;

    public float PrepareSplashTime = 2f;
    public float TimeToShowVictoryScreen = 2f;

    /// <summary>
    /// Counts down in unscaled seconds, so the prepare splash closes even while timeScale is 0.
    /// </summary>
    [HideInInspector]
    public float PrepareSplashTimer = 0f;
    /// <summary>
    /// Zero means no countdown. Values between zero and TimeToShowVictoryScreen mean one is
    /// running. Reaching TimeToShowVictoryScreen stops it and marks the splash as pending.
    /// </summary>
    [HideInInspector]
    public float CurrentTimeToShowVictoryScreen = 0f;
    [HideInInspector]
    public bool ShowFirstSuccessSplash = false;
    /// <summary>
    /// Either flag set from outside asks CheckCanShowSuccessSplash to show the first success
    /// splash. Both are cleared on that call.
    /// </summary>
    [HideInInspector]
    public bool ShowFirstSuccessPanel = false;
    [HideInInspector]
    public List<CYEStuffToShow> StuffsToShowAfterContinue = new List<CYEStuffToShow>();

    private bool VictoryScreenRequested = false;
    private bool WasFirstSuccessSplashShown = false;
    /// <summary>
    /// IsSplashFinal tells OnSplashContinue whether the battle is over or goes on. IsSplashWon
    /// picks the success or failure splash and the win or lose parts of the end menu.
    /// </summary>
    private bool IsSplashPending = false;
    private bool IsSplashFinal = false;
    private bool IsSplashWon = false;
    private CYE_GAMERESULTTYPE VictoryResult = CYE_GAMERESULTTYPE.NONE;
    /// <summary>
    /// A target held back while queued stuff is on screen. Update passes it to OnContinue again
    /// once no dialogue panel is active.
    /// </summary>
    private string PendingContinueTarget = null;
    private bool WasFirstUpdate = false;
    private float UnscaledTimer = 0f;
    /// <summary>
    /// Parallel lists: Notifies[i] is removed when NotifiesTimes[i] runs out. Both lists must
    /// always be changed together.
    /// </summary>
    private List<GameObject> Notifies = new List<GameObject>();
    private List<float> NotifiesTimes = new List<float>();
    private bool RematchOnRandomScene = false;
    private string RematchBattleName = string.Empty;

    public static CYEIngameUI Get()
    {
        if (CanFindInstance && m_Instance == null)
        {
            m_Instance = (CYEIngameUI)FindObjectOfType(typeof(CYEIngameUI));
            if (!m_Instance)
            {
                CanFindInstance = false;
            }
        }
        return m_Instance;
    }

    public static void ResetInstance()
    {
        m_Instance = null;
        CanFindInstance = true;
    }

    void OnDestroy()
    {
        CanFindInstance = true;
    }

    void OnApplicationQuit()
    {
        CanFindInstance = true;
    }

    /// <summary>
    /// Takes over the static instance. Player item controllers not set in the inspector are found
    /// among all children, inactive ones included, by their OwnerPlayer. The first one found for
    /// each player wins.
    /// </summary>
    void Awake()
    {
        m_Instance = this;
        CanFindInstance = true;

        if (!ItemsControllerForPlayer1 || !ItemsControllerForPlayer2)
        {
            foreach (CYEItemsController itemsController in GetComponentsInChildren<CYEItemsController>(true))
            {
                if (!ItemsControllerForPlayer1 && itemsController.OwnerPlayer == CYE_PLAYER.PLAYER1)
                {
                    ItemsControllerForPlayer1 = itemsController;
                }
                else if (!ItemsControllerForPlayer2 && itemsController.OwnerPlayer == CYE_PLAYER.PLAYER2)
                {
                    ItemsControllerForPlayer2 = itemsController;
                }
            }
        }
    }

    void Start()
    {
        CYEMainConfig.Get().SortUIChildren(gameObject, CYEMainConfig.Get().GameplaySettings.IngameUIPrefab);

        if (PausePanel)
        {
            PausePanel.SetActive(false);
        }
        if (SuccessSplash)
        {
            SuccessSplash.SetActive(false);
        }
        if (FailureSplash)
        {
            FailureSplash.SetActive(false);
        }
        if (PeopleCountPanel)
        {
            PeopleCountPanel.SetActive(false);
        }
        foreach (GameObject slot in ChallengeSlots)
        {
            if (slot)
            {
                slot.SetActive(false);
            }
        }
        SetGamePanelActive(true);

        if (PrepareSplash)
        {
            // The prepare splash shows only before the setup phase ends and only when
            // PrepareSplashTime is positive. Otherwise the timer is 0 and Update never hides it.
            bool duringSetup = CYEMainSetupPhaseController.Get() && !CYEMainSetupPhaseController.Get().IsGameStarted;
            SetPrepareSplashPanelActive(duringSetup && PrepareSplashTime > 0);
            PrepareSplashTimer = duringSetup ? PrepareSplashTime : 0f;
        }

        UpdateResourcesSlots(CYE_PLAYER.PLAYER1);
        UpdateResourcesSlots(CYE_PLAYER.PLAYER2);
    }

    void Update()
    {
        UnscaledTimer += Time.unscaledDeltaTime;

        // Fills the resource slots once more on the first frame, after Start has run for the
        // objects in the scene, so quantities set in their Start methods are shown.
        if (!WasFirstUpdate)
        {
            UpdateResourcesSlots(CYE_PLAYER.PLAYER1);
            UpdateResourcesSlots(CYE_PLAYER.PLAYER2);
            WasFirstUpdate = true;
        }

        if (PrepareSplashTimer > 0)
        {
            PrepareSplashTimer -= Time.unscaledDeltaTime;
            if (PrepareSplashTimer <= 0)
            {
                PrepareSplashTimer = 0;
                SetPrepareSplashPanelActive(false);
            }
        }

        // With TimeToShowVictoryScreen 2, a countdown that StartSplashCountdown began at 0.001
        // adds unscaled time each frame. When it reaches 2 it is clamped to 2, which fails the
        // upper test, so the splash is marked pending only once.
        if (CurrentTimeToShowVictoryScreen > 0 && CurrentTimeToShowVictoryScreen < TimeToShowVictoryScreen)
        {
            CurrentTimeToShowVictoryScreen += Time.unscaledDeltaTime;
            if (CurrentTimeToShowVictoryScreen >= TimeToShowVictoryScreen)
            {
                CurrentTimeToShowVictoryScreen = TimeToShowVictoryScreen;
                IsSplashPending = true;
            }
        }

        // A pending splash waits while a dialogue panel is open and appears on the first frame
        // after it closes.
        if (IsSplashPending && (!CYEDialogueUI.Get() || !CYEDialogueUI.Get().IsDialoguePanelActive()))
        {
            IsSplashPending = false;
            DoShowSplash();
        }

        if (PendingContinueTarget != null && (!CYEDialogueUI.Get() || !CYEDialogueUI.Get().IsDialoguePanelActive()))
        {
            string target = PendingContinueTarget;
            PendingContinueTarget = null;
            OnContinue(target);
        }

        // Walks backward so that RemoveAt does not skip the next entry. Notices already destroyed
        // elsewhere are dropped from both lists as well.
        for (int i = Notifies.Count - 1; i >= 0; i--)
        {
            NotifiesTimes[i] -= Time.unscaledDeltaTime;
            if (!Notifies[i] || NotifiesTimes[i] <= 0)
            {
                if (Notifies[i])
                {
                    Destroy(Notifies[i]);
                }
                Notifies.RemoveAt(i);
                NotifiesTimes.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Returns the first Button, in hierarchy order, that is interactable, active in the hierarchy
    /// and has navigation on. It returns null if there is none, and then SelectDefaultButton leaves
    /// the selection unchanged.
    /// </summary>
    public GameObject GetDefaultButton(GameObject panelObject)
    {
        if (panelObject)
        {
            foreach (Button button in panelObject.GetComponentsInChildren<Button>(true))
            {
                if (button && button.interactable && button.gameObject.activeInHierarchy)
                {
                    if (button.navigation.mode != Navigation.Mode.None)
                    {
                        return button.gameObject;
                    }
                }
            }
        }
        return null;
    }

    private void SelectDefaultButton(GameObject panelObject)
    {
        if (EventSystem.current)
        {
            GameObject button = GetDefaultButton(panelObject);
            if (button)
            {
                EventSystem.current.SetSelectedGameObject(button);
            }
        }
    }

    public bool IsGamePanelActive()
    {
        return CYEActivationAnimation.IsObjectActive(GamePanel);
    }

    public void SetGamePanelActive(bool value)
    {
        CYEActivationAnimation.SetObjectActive(GamePanel, value);
    }

    public bool IsPausePanelActive()
    {
        return CYEActivationAnimation.IsObjectActive(PausePanel);
    }

    public void SetPausePanelActive(bool value)
    {
        CYEActivationAnimation.SetObjectActive(PausePanel, value);
        if (value)
        {
            SelectDefaultButton(PausePanel);
        }
    }

    public bool IsPrepareSplashPanelActive()
    {
        return CYEActivationAnimation.IsObjectActive(PrepareSplash);
    }

    public void SetPrepareSplashPanelActive(bool value)
    {
        CYEActivationAnimation.SetObjectActive(PrepareSplash, value);
    }

    public bool IsSuccessSplashActive()
    {
        return CYEActivationAnimation.IsObjectActive(SuccessSplash);
    }

    public void SetSuccessSplashActive(bool value)
    {
        CYEActivationAnimation.SetObjectActive(SuccessSplash, value);
        if (value)
        {
            SelectDefaultButton(SuccessSplash);
        }
    }

    public bool IsFailureSplashPanelActive()
    {
        return CYEActivationAnimation.IsObjectActive(FailureSplash);
    }

    public void SetFailureSplashPanelActive(bool value)
    {
        CYEActivationAnimation.SetObjectActive(FailureSplash, value);
        if (value)
        {
            SelectDefaultButton(FailureSplash);
        }
    }

    public CYEItemsController GetItemsControllerForPlayer(CYE_PLAYER player)
    {
        if (player == CYE_PLAYER.PLAYER1)
        {
            return ItemsControllerForPlayer1;
        }
        if (player == CYE_PLAYER.PLAYER2)
        {
            return ItemsControllerForPlayer2;
        }
        return null;
    }

    public GameObject GetResourcesSlotsForPlayer(CYE_PLAYER player)
    {
        if (player == CYE_PLAYER.PLAYER1)
        {
            return ResourcesSlotsForPlayer1;
        }
        if (player == CYE_PLAYER.PLAYER2)
        {
            return ResourcesSlotsForPlayer2;
        }
        return null;
    }

    public GameObject GetCampaignMapButton()
    {
        return CampaignMapButton;
    }

    public GameObject GetTryAgainButton()
    {
        return TryAgainButton;
    }

    // Shows the player's resources: each resource type takes the next child slot of the player's panel.
    public void UpdateResourcesSlots(CYE_PLAYER player)
    {
        GameObject slots = GetResourcesSlotsForPlayer(player);
        CYEMainResourcesController resources = CYEMainResourcesController.Get();
        if (!slots || !resources)
        {
            return;
        }

        List<CYEResourcesInfoData> quantities = (player == CYE_PLAYER.PLAYER1) ? resources.ResourcesQuantityForPlayer1 : resources.ResourcesQuantityForPlayer2;
        int index = 0;
        foreach (Transform slot in slots.transform)
        {
            CYEResourcesInfoData data = null;
            while (index < quantities.Count && data == null)
            {
                if (quantities[index] != null && quantities[index].Type != null && quantities[index].Type.Length > 0)
                {
                    data = quantities[index];
                }
                index++;
            }

            if (data == null)
            {
                if (slot.gameObject.GetActive())
                {
                    slot.gameObject.SetActive(false);
                }
                continue;
            }

            if (!slot.gameObject.GetActive())
            {
                slot.gameObject.SetActive(true);
            }
            Text text = slot.GetComponentInChildren<Text>(true);
            if (text)
            {
                text.text = Mathf.FloorToInt(data.Quantity).ToString();
            }
            Sprite sprite = GetResourceSprite(resources, data.Type);
            if (sprite)
            {
                foreach (Image image in slot.GetComponentsInChildren<Image>(true))
                {
                    if (image.transform != slot)
                    {
                        image.sprite = sprite;
                        break;
                    }
                }
            }
        }
    }

    private Sprite GetResourceSprite(CYEMainResourcesController resources, string type)
    {
        foreach (CYEResourceController resource in resources.AllResourcesInScene)
        {
            if (resource && resource.Type == type && resource.SpriteUI)
            {
                return resource.SpriteUI;
            }
        }
        return null;
    }

    /// <summary>
    /// A negative challengeType hides the slot and stops there. For state, 1 means completed, 2
    /// means failed and any other value means in progress, and the icon and text both take that
    /// colour.
    /// </summary>
    public void SetChallengeState(int index, int challengeType, string challengeText, int state, bool jump)
    {
        if (index < 0 || index >= ChallengeSlots.Count || !ChallengeSlots[index])
        {
            return;
        }
        GameObject slot = ChallengeSlots[index];
        if (slot.GetActive() != (challengeType >= 0))
        {
            slot.SetActive(challengeType >= 0);
        }
        if (challengeType < 0)
        {
            return;
        }

        Color color = ChallengeInProgressColor;
        if (state == 1)
        {
            color = ChallengeCompletedColor;
        }
        else if (state == 2)
        {
            color = ChallengeFailedColor;
        }

        // Prefers a child Image named "Icon". Until one is found, the first Image met is kept, and
        // that can be the slot's own Image. The type's icon sprite is set only when
        // ChallengeTypeIcons has a non-null entry at that index.
        Image icon = null;
        foreach (Image image in slot.GetComponentsInChildren<Image>(true))
        {
            if (image.name == "Icon")
            {
                icon = image;
                break;
            }
            if (!icon)
            {
                icon = image;
            }
        }
        if (icon)
        {
            if (ChallengeTypeIcons != null && challengeType < ChallengeTypeIcons.Length && ChallengeTypeIcons[challengeType])
            {
                icon.sprite = ChallengeTypeIcons[challengeType];
            }
            icon.color = color;
        }

        Text text = slot.GetComponentInChildren<Text>(true);
        if (text)
        {
            // The text "none" and null both clear the label.
            text.text = (challengeText == null || challengeText == "none") ? string.Empty : challengeText;
            text.color = color;
        }

        // The jump scale follows |sin(pi * t)| of unscaled time, so calling this every frame
        // pulses it between 1 and 1.15 once per second. Without jump it is reset to 1.
        float scale = 1f;
        if (jump)
        {
            scale += 0.15f * Mathf.Abs(Mathf.Sin(UnscaledTimer * Mathf.PI));
        }
        slot.transform.localScale = new Vector3(scale, scale, 1f);
    }

    public void UpdatePeopleCountPanel(int peopleCount, string squadTypes)
    {
        if (!PeopleCountPanel)
        {
            return;
        }
        if (!PeopleCountPanel.GetActive())
        {
            PeopleCountPanel.SetActive(true);
        }
        // A text named "Type" gets the squad types, and one named "Count" gets the number. When
        // the panel has only one text and it is not named "Type", that text gets the number.
        Text[] texts = PeopleCountPanel.GetComponentsInChildren<Text>(true);
        foreach (Text text in texts)
        {
            if (text.name == "Type")
            {
                text.text = squadTypes;
            }
            else if (text.name == "Count" || texts.Length == 1)
            {
                text.text = peopleCount.ToString();
            }
        }
    }

    public void CreateNewNotify(string text)
    {
        Debug.Log("Notify: " + text);
        if (!NotifyPrefab)
        {
            return;
        }
        GameObject notify = Instantiate(NotifyPrefab) as GameObject;
        // Notices go under NotifyContainer, else under the top bar, else under this object, and
        // each lives NotifyTime unscaled seconds.
        Transform parent = NotifyContainer ? NotifyContainer : (TopBar ? TopBar.transform : transform);
        notify.transform.SetParent(parent, false);
        Text notifyText = notify.GetComponentInChildren<Text>(true);
        if (notifyText)
        {
            notifyText.text = text;
        }
        Notifies.Add(notify);
        NotifiesTimes.Add(NotifyTime);
    }

    // The first time the battle is won while goals are left, the success splash is shown and the battle goes on after it.
    public void CheckCanShowSuccessSplash()
    {
        // Does nothing unless one of the request flags is set. It then clears both flags, even if
        // the splash is not shown in the end.
        if (!ShowFirstSuccessSplash && !ShowFirstSuccessPanel)
        {
            return;
        }
        ShowFirstSuccessSplash = false;
        ShowFirstSuccessPanel = false;

        // Shown at most once per battle, never after the end result was requested, and only while
        // the mission controller reports the battle as just won. IsSplashFinal is false so that
        // continuing returns to the battle.
        if (WasFirstSuccessSplashShown || VictoryScreenRequested)
        {
            return;
        }
        if (!CYEMissionController.Get() || !CYEMissionController.Get().BattleIsJustWon)
        {
            return;
        }

        WasFirstSuccessSplashShown = true;
        IsSplashFinal = false;
        IsSplashWon = true;
        StartSplashCountdown(true);
    }

    // The battle is over: after a short while the success or the failure splash is shown.
    public void ShowVictoryScreen(CYE_GAMERESULTTYPE result, bool withDelay)
    {
        // Only the first result counts; later calls are ignored. A success splash still open from
        // the first win is closed so that the end splash replaces it.
        if (VictoryScreenRequested)
        {
            return;
        }
        VictoryScreenRequested = true;
        VictoryResult = result;
        IsSplashFinal = true;
        IsSplashWon = IsWinForLeadingPlayer(result);

        if (IsSuccessSplashActive())
        {
            SetSuccessSplashActive(false);
        }
        StartSplashCountdown(withDelay);
    }

    /// <summary>
    /// The leading player counts as PLAYER1 when there is no world controller. A result that names
    /// neither player's win gives false, so the failure splash is shown.
    /// </summary>
    private bool IsWinForLeadingPlayer(CYE_GAMERESULTTYPE result)
    {
        CYE_PLAYER leadingPlayer = CYEWorldController.Get() ? CYEWorldController.Get().GetLeadingPlayer() : CYE_PLAYER.PLAYER1;
        return (result == CYE_GAMERESULTTYPE.PLAYER1WINS && leadingPlayer == CYE_PLAYER.PLAYER1) ||
               (result == CYE_GAMERESULTTYPE.PLAYER2WINS && leadingPlayer == CYE_PLAYER.PLAYER2);
    }

    /// <summary>
    /// With a delay, the countdown starts at a tiny positive value so that Update's test starts
    /// counting (0.001 unless half of TimeToShowVictoryScreen is smaller). Without a delay, or with
    /// a zero time, the splash is marked pending at once.
    /// </summary>
    private void StartSplashCountdown(bool withDelay)
    {
        IsSplashPending = false;
        if (withDelay && TimeToShowVictoryScreen > 0)
        {
            CurrentTimeToShowVictoryScreen = Mathf.Min(0.001f, TimeToShowVictoryScreen * 0.5f);
        }
        else
        {
            CurrentTimeToShowVictoryScreen = TimeToShowVictoryScreen;
            IsSplashPending = true;
        }
    }

    /// <summary>
    /// Hides the pause and game panels and freezes time. OnSplashContinue or OnContinue set it
    /// going again.
    /// </summary>
    private void DoShowSplash()
    {
        SetPausePanelActive(false);
        SetGamePanelActive(false);
        if (IsSplashWon)
        {
            SetSuccessSplashActive(true);
        }
        else
        {
            SetFailureSplashPanelActive(true);
        }
        Time.timeScale = 0;
    }

    // The continue button of the success or failure splash: after the battle's end the summary follows,
    // after the first win with goals left the battle goes on.
    public void OnSplashContinue()
    {
        SetSuccessSplashActive(false);
        SetFailureSplashPanelActive(false);

        // After the first win, continuing shows the game panel again, and OnIngameMenuHide
        // restores the game speed.
        if (!IsSplashFinal)
        {
            SetGamePanelActive(true);
            OnIngameMenuHide();
            return;
        }

        // After the end, a mission summary takes over if the mission controller shows one.
        // Otherwise the pause panel opens as the end menu with only its win or lose part and no
        // back-to-battle button.
        if (CYEMissionController.Get() && CYEMissionController.Get().ShowMissionSummary())
        {
            return;
        }

        if (PP_PauseOnly)
        {
            PP_PauseOnly.SetActive(false);
        }
        if (PP_PauseAfterGoalWonOnly)
        {
            PP_PauseAfterGoalWonOnly.SetActive(false);
        }
        if (PP_WinOnly)
        {
            PP_WinOnly.SetActive(IsSplashWon);
        }
        if (PP_LoseOnly)
        {
            PP_LoseOnly.SetActive(!IsSplashWon);
        }
        SetBackToBattleButtonActive(false);
        SetGamePanelActive(false);
        OnIngameMenuShow();
        SetPausePanelActive(true);
    }

    public void OnSuccessSplashContinue()
    {
        OnSplashContinue();
    }

    public void OnFailureSplashContinue()
    {
        OnSplashContinue();
    }

    private void SetBackToBattleButtonActive(bool value)
    {
        if (SimplePanelInPausePanel)
        {
            Transform backToBattle = SimplePanelInPausePanel.transform.FindChild("BackToBattleButton");
            if (backToBattle)
            {
                backToBattle.gameObject.SetActive(value);
            }
        }
    }

    public void OnPauseButtonClick()
    {
        // Ignored while the game panel is hidden, which covers splashes and an open pause menu,
        // and after the game has finished.
        if (!IsGamePanelActive() || (CYEWorldController.Get() && CYEWorldController.Get().FinishedGame))
        {
            return;
        }

        // Once any goal is achieved, the pause panel shows its after-goal part in place of the
        // plain pause part.
        bool goalWon = CYEMissionController.Get() && CYEMissionController.Get().IsEvenOneGoalAchieved;
        if (PP_PauseOnly)
        {
            PP_PauseOnly.SetActive(!goalWon);
        }
        if (PP_PauseAfterGoalWonOnly)
        {
            PP_PauseAfterGoalWonOnly.SetActive(goalWon);
        }
        if (PP_WinOnly)
        {
            PP_WinOnly.SetActive(false);
        }
        if (PP_LoseOnly)
        {
            PP_LoseOnly.SetActive(false);
        }
        SetBackToBattleButtonActive(true);

        SetGamePanelActive(false);
        OnIngameMenuShow();
        SetPausePanelActive(true);
    }

    public void OnBackToBattle()
    {
        OnIngameMenuHide();
        SetPausePanelActive(false);
        SetGamePanelActive(true);
    }

    /// <summary>
    /// Time is stopped only when there is no network army controller, so a networked battle keeps
    /// running behind the menu.
    /// </summary>
    public void OnIngameMenuShow()
    {
        if (!CYENetArmyController.Get())
        {
            Time.timeScale = 0;
        }
    }

    /// <summary>
    /// Leaves time as it is during the setup phase and after the game has finished. Otherwise it
    /// restores the configured game speed.
    /// </summary>
    public void OnIngameMenuHide()
    {
        if (CYEMainSetupPhaseController.Get() && !CYEMainSetupPhaseController.Get().IsGameStarted)
        {
            return;
        }
        if (CYEWorldController.Get() && CYEWorldController.Get().FinishedGame)
        {
            return;
        }
        Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;
    }

    /// <summary>
    /// Works only while the game runs (timeScale of at least 1). It cycles the speed 1→2→3→4→5→1
    /// and stores it as the configured game speed, so menus restore it later. A speed that is not a
    /// whole step, such as 1.5, goes back to 1. The button shows "&gt;&gt;" at 1 and "&gt;&gt; xN"
    /// otherwise.
    /// </summary>
    public void FasterButtonOnClick()
    {
        if (Time.timeScale >= 1)
        {
            Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed =
                Time.timeScale == 1 ? 2 :
                Time.timeScale == 2 ? 3 :
                Time.timeScale == 3 ? 4 :
                Time.timeScale == 4 ? 5 : 1;
            if (FasterButton)
            {
                foreach (Text text in FasterButton.GetComponentsInChildren<Text>(true))
                {
                    if ((int)Time.timeScale != 1)
                    {
                        text.text = ">> x" + (int)Time.timeScale;
                    }
                    else
                    {
                        text.text = ">>";
                    }
                }
            }
        }
    }

    public void OnBackToMap()
    {
        OnContinue("campaign_map");
    }

    public void OnMainMenu()
    {
        OnContinue("main_menu");
    }

    public void OnTryAgain()
    {
        // In a networked battle, a rematch is requested instead and a waiting box is shown. That
        // box's button leads back through OnBackToMap.
        if (CYENetArmyController.Get())
        {
            CYENetArmyController.Get().OnRequestRematch(false, Application.loadedLevelName);
            CYEGenericMessageBox.Show(string.Empty, GetLocalized("GUI/multi_waiting"), CYEGenericMessageBox.ButtonsConfigEnum.CUSTOM, GetLocalized("GUI/cancel"), OnBackToMap);
            return;
        }
        OnContinue("try_again");
    }

    // Leaves the battle: "campaign_map" (back to the story map, or to the main menu when the battle
    // was not started from one), "main_menu" or "try_again". Stuff to show after continue comes first.
    public void OnContinue(string target)
    {
        // Queued stuff is taken from the front. Entries the world controller does not show are
        // dropped. The first one shown closes the pause panel and saves the target, and leaving
        // resumes in Update once no dialogue panel is open.
        while (StuffsToShowAfterContinue.Count > 0)
        {
            CYEStuffToShow stuff = StuffsToShowAfterContinue[0];
            StuffsToShowAfterContinue.RemoveAt(0);
            if (stuff && CYEWorldController.Get() && CYEWorldController.Get().ShowUIStuff(stuff))
            {
                SetPausePanelActive(false);
                PendingContinueTarget = target;
                return;
            }
        }

        // Restores the game speed before loading, because splashes and menus leave timeScale at 0.
        Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;

        if (target == "try_again")
        {
            LoadScene(Application.loadedLevelName);
            return;
        }

        CYEGameStateController gameState = CYEGameStateController.Get();
        // Goes to the campaign map only for "campaign_map" when the battle was started from the
        // map, a last map NameID is stored and the battle is not multiplayer. Every other case,
        // "main_menu" and unknown targets included, loads the main menu scene.
        bool toCampaignMap = target == "campaign_map" && gameState != null && gameState.GameState != null &&
            gameState.GameState.IsStartFromMap && gameState.LastActiveCampaignMapNameID != null &&
            gameState.LastActiveCampaignMapNameID.Length > 0 &&
            !(CYEWorldController.Get() && CYEWorldController.Get().IsMultiplayer());

        if (toCampaignMap)
        {
            gameState.LoadCampaign(gameState.LastActiveCampaignMapNameID);
        }
        else
        {
            LoadScene(CYEMainConfig.Get().MainMenuSceneName);
        }
    }

    /// <summary>
    /// Uses the loading screen's transition when one exists, else loads the scene directly.
    /// </summary>
    private void LoadScene(string sceneName)
    {
        if (CYELoadingScreenUI.Get())
        {
            CYELoadingScreenUI.Get().FateToScene(sceneName, false);
        }
        else
        {
            Application.LoadLevel(sceneName);
        }
    }

    public void ShowOnContinueQuestionBoxWithText(string textTerm)
    {
        CYEGenericMessageBox.Show(string.Empty, GetLocalized(textTerm), CYEGenericMessageBox.ButtonsConfigEnum.YES_NO, string.Empty, null, OnBackToMap);
    }

    /// <summary>
    /// The received rematch settings are kept in fields, so that OnAcceptRematch can pass them on
    /// if the question box calls it.
    /// </summary>
    public void OnReceiveRematchData(bool onRandomScene, string battleName)
    {
        RematchOnRandomScene = onRandomScene;
        RematchBattleName = battleName;
        CYEGenericMessageBox.Show(string.Empty, GetLocalized("GUI/multi_rematch_question"), CYEGenericMessageBox.ButtonsConfigEnum.YES_NO, string.Empty, null, OnAcceptRematch);
    }

    private void OnAcceptRematch()
    {
        if (CYENetArmyController.Get())
        {
            CYENetArmyController.Get().OnAcceptRematch(RematchOnRandomScene, RematchBattleName);
        }
    }

    /// <summary>
    /// Falls back to the term itself when the localization gives null or an empty string, so a
    /// missing translation shows its key.
    /// </summary>
    private string GetLocalized(string term)
    {
        string text = ScriptLocalization.Get(term);
        if (text == null || text.Length <= 0)
        {
            return term;
        }
        return text;
    }
}
