/*
 * Drives the pre-battle setup with the world paused: every frame Update picks the player in turn,
 * keeps a panel button for each map setup slot of the world, opens a category choice asked for
 * earlier, and handles Escape. Each player's stock is built once from the shop categories into a
 * CYESetupPhaseInventory, and SetupSelectedSlot moves quantities between that stock and the
 * selected slot button. Local play hands the turn from one human player to the next through
 * ReadyPlayers, while online play waits for both LocalReady and OpponentReady. StartGame runs
 * once: it spawns what the slots hold, hides the slots, writes the remaining counts into the
 * inventory bars and restores the game speed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// The setup phase before a battle: each human player in turn fills the setup slots (on the map and in
// the inventory bar) with squads, buildings and items from the shop categories; when all are ready the
// slots are spawned on the map, the inventory bars are set and the battle starts.
public class CYEMainSetupPhaseController : MonoBehaviour
{
    /// <summary>
    /// One shop item a player may place. AvailableQuantity is the part not yet put in a slot;
    /// SetupSelectedSlot lowers it and gives it back when a slot switches to another item.
    /// TotalAvailableQuantity keeps the amount from BuildInventory and decides whether a choice box
    /// is interactable.
    /// </summary>
    public class CYESetupPhaseItemData
    {
        public CYEShopItem ShopItemLink;
        public string CategoryNameID = string.Empty;
        public int AvailableQuantity = 0;
        public int TotalAvailableQuantity = 0;
    }

    /// <summary>
    /// A player's stock grouped by shop category NameID. Items keep the order in which they were
    /// added, and ShowChoiceBox lists them in that order.
    /// </summary>
    public class CYESetupPhaseInventory
    {
        public CYE_PLAYER Player = CYE_PLAYER.NONE;
        private Dictionary<string, List<CYESetupPhaseItemData>> ItemsByCategory = new Dictionary<string, List<CYESetupPhaseItemData>>();

        public CYESetupPhaseInventory(CYE_PLAYER player)
        {
            Player = player;
        }

        public void AddItem(CYESetupPhaseItemData item)
        {
            List<CYESetupPhaseItemData> list;
            // A category's list is created when its first item arrives.
            if (!ItemsByCategory.TryGetValue(item.CategoryNameID, out list))
            {
                list = new List<CYESetupPhaseItemData>();
                ItemsByCategory.Add(item.CategoryNameID, list);
            }
            list.Add(item);
        }

        public List<CYESetupPhaseItemData> GetItemsByCategory(string category)
        {
            List<CYESetupPhaseItemData> list;
            // A null key would make the Dictionary lookup throw, so it is tested first. An empty
            // list is reported as null, so callers only need to test for null.
            if (category != null && ItemsByCategory.TryGetValue(category, out list) && list.Count > 0)
            {
                return list;
            }
            return null;
        }

        /// <summary>
        /// Searches every category in turn and returns the first match. BuildInventory relies on
        /// this to keep a single entry for a prefab that several categories hold.
        /// </summary>
        public CYESetupPhaseItemData GetItemByPrefab(GameObject prefab)
        {
            foreach (List<CYESetupPhaseItemData> list in ItemsByCategory.Values)
            {
                foreach (CYESetupPhaseItemData item in list)
                {
                    if (item.ShopItemLink && item.ShopItemLink.ObjectPrefab == prefab)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True as soon as any item still has some quantity left to place.
        /// </summary>
        public bool IsSomeItemAvailable()
        {
            foreach (List<CYESetupPhaseItemData> list in ItemsByCategory.Values)
            {
                foreach (CYESetupPhaseItemData item in list)
                {
                    if (item.AvailableQuantity > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Cached instance for Get. When a scene search fails, CanFindInstance becomes false and later
    /// calls return null without searching again, until Awake, OnDestroy, OnApplicationQuit or
    /// ResetInstance sets it back to true.
    /// </summary>
    static CYEMainSetupPhaseController m_Instance;
    public static bool CanFindInstance = true;

    public GameObject SetupPhasePanel;
    public GameObject SetupSlotButtonPrefab;
    public Button ReadyButton;

    // Choice box: the squads, buildings or items of one category the current slot may take
    public GameObject ChoiceBoxPanel;
    public GameObject CB_ItemBoxPrefab;
    public Transform CB_Content;

    // Item box details: name and number of the chosen squad, building or item
    public Text IB_ChoosenName;
    public Text IB_ChoosenNumber;

    [HideInInspector]
    public CYE_PLAYER CurrentPlayer = CYE_PLAYER.NONE;
    [HideInInspector]
    public CYESetupPhaseButtonsController CurrentSelectedSlot = null;
    [HideInInspector]
    public CYEMySetupController CurrentSelectedItemBox = null;

    /// <summary>
    /// Once GameStarted is true, Update and every pointer handler return at once. LocalReady and
    /// OpponentReady are used in online play; ReadyPlayers records the human players who finished
    /// their turn in local play.
    /// </summary>
    private bool GameStarted = false;
    private bool LocalReady = false;
    private bool OpponentReady = false;
    private List<CYE_PLAYER> ReadyPlayers = new List<CYE_PLAYER>();
    private CYESetupPhaseInventory InventoryForPlayer1 = null;
    private CYESetupPhaseInventory InventoryForPlayer2 = null;
    /// <summary>
    /// Exactly one panel button per map slot. UpdateMapSlotButtons fills it and StartGame empties
    /// it.
    /// </summary>
    private Dictionary<CYESetupSlotController, CYESetupPhaseButtonsController> MapSlotButtons = new Dictionary<CYESetupSlotController, CYESetupPhaseButtonsController>();
    private List<GameObject> ChoiceBoxItems = new List<GameObject>();
    /// <summary>
    /// UpdateInputControllers calls AfterInit on a setup input mode for as long as that mode is
    /// missing from this list.
    /// </summary>
    private List<CYEInputModeSetupPhase> InputModes = new List<CYEInputModeSetupPhase>();
    /// <summary>
    /// Pointer state shared by OnClickBegin, OnClickMove and OnClickEnd. Both fields hold only
    /// slots of the current player.
    /// </summary>
    private CYESetupSlotController PressedSlot = null;
    private CYESetupSlotController HoverSlot = null;
    /// <summary>
    /// A category asked for while no slot was selected. Update opens it on a later frame if a slot
    /// is selected by then.
    /// </summary>
    private string PendingChoiceCategory = null;

    public static CYEMainSetupPhaseController Get()
    {
        // Unity's equality treats a destroyed instance as null, so the scene is searched again
        // after the instance is gone, as long as searching is still allowed.
        if (CanFindInstance && m_Instance == null)
        {
            m_Instance = (CYEMainSetupPhaseController)FindObjectOfType(typeof(CYEMainSetupPhaseController));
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

    public bool IsGameStarted
    {
        get { return GameStarted; }
    }

    public bool IsSomeItemToSetupForPlayer1
    {
        get { return IsSomeItemToSetupForPlayer(CYE_PLAYER.PLAYER1); }
    }

    public bool IsSomeItemToSetupForPlayer2
    {
        get { return IsSomeItemToSetupForPlayer(CYE_PLAYER.PLAYER2); }
    }

    /// <summary>
    /// True when the current player has a slot button whose quantity is zero or less. Buttons of
    /// the other player are ignored.
    /// </summary>
    public bool IsSomeSlotToSetup
    {
        get
        {
            foreach (CYESetupPhaseButtonsController button in MapSlotButtons.Values)
            {
                if (button && button.Player == CurrentPlayer && button.GetQuantity() <= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    void Awake()
    {
        // The awaking instance replaces any cached one and allows later searches again.
        m_Instance = this;
        CanFindInstance = true;

        // The panel must be active because the slot buttons are parented to it. The choice box
        // stays hidden until a slot asks for it.
        if (SetupPhasePanel && !SetupPhasePanel.GetActive())
        {
            SetupPhasePanel.SetActive(true);
        }
        if (ChoiceBoxPanel)
        {
            ChoiceBoxPanel.SetActive(false);
        }
    }

    void OnDestroy()
    {
        // The cached reference is left as it is; Get will see it as null once it is destroyed and
        // search again.
        CanFindInstance = true;
    }

    void OnApplicationQuit()
    {
        CanFindInstance = true;
    }

    void Update()
    {
        if (GameStarted)
        {
            return;
        }

        // Set on every frame before the battle so the world stays paused; StartGame replaces it
        // with the configured game speed.
        Time.timeScale = 0;

        // No player is in turn on the first frame. If no player is found to set up, the battle
        // starts at once.
        if (CurrentPlayer == CYE_PLAYER.NONE)
        {
            BeginSetupForPlayer(GetFirstPlayerToSetup());
            if (CurrentPlayer == CYE_PLAYER.NONE)
            {
                StartGame();
                return;
            }
        }
        else if (CYENetArmyController.Get() && !LocalReady && CYEWorldController.Get() && CurrentPlayer != CYEWorldController.Get().GetLeadingPlayer())
        {
            // In online play the local side always sets up the leading player, so until it is
            // ready it switches back to that player whenever another one is current.
            BeginSetupForPlayer(CYEWorldController.Get().GetLeadingPlayer());
        }

        // Both run every frame: input controllers can change mode, and the world may add setup
        // slots that still need a button.
        UpdateInputControllers();
        UpdateMapSlotButtons();

        if (PendingChoiceCategory != null)
        {
            // The request is cleared before use, so it opens at most once. It is dropped if no
            // slot is selected on this frame.
            string category = PendingChoiceCategory;
            PendingChoiceCategory = null;
            if (CurrentSelectedSlot)
            {
                ShowChoiceBox(category);
            }
        }

        // Escape only acts when no message box, UI locker, dialogue, prepare splash or pause panel
        // is showing. It steps back one level: first it drops the selection, then it presses a
        // visible exit button, and otherwise it counts as Ready.
        if (Input.GetKeyDown(KeyCode.Escape) && !CYEGenericMessageBox.GetCurrentMessageBox() && !CYEGenericUILocker.GetCurrentUILocker() &&
            (!CYEDialogueUI.Get() || !CYEDialogueUI.Get().IsDialoguePanelActive()) &&
            CYEIngameUI.Get() && !CYEIngameUI.Get().IsPrepareSplashPanelActive() && !CYEIngameUI.Get().IsPausePanelActive())
        {
            if (CurrentSelectedSlot)
            {
                ClearCurrentSelection();
            }
            else if (CYEIngameUI.Get().ExitButton && CYEIngameUI.Get().ExitButton.activeInHierarchy && CYEIngameUI.Get().ExitButton.GetComponent<Button>())
            {
                CYEIngameUI.Get().ExitButton.GetComponent<Button>().onClick.Invoke();
            }
            else
            {
                OnReadyButtonClick();
            }
        }

        // The hover and selection highlights are pushed onto every map slot each frame from the
        // pointer and selection state.
        foreach (KeyValuePair<CYESetupSlotController, CYESetupPhaseButtonsController> pair in MapSlotButtons)
        {
            if (pair.Key)
            {
                pair.Key.isHover = (pair.Key == HoverSlot);
                pair.Key.isSelected = CurrentSelectedSlot && pair.Value == CurrentSelectedSlot;
            }
        }

        if (IB_ChoosenName && CurrentSelectedItemBox)
        {
            // The name is taken from the shop item of the selected choice box.
            CYEShopItem shopItem = CYEShopController.Get() ? CYEShopController.Get().GetShopItemByPrefab(CurrentSelectedItemBox.MySetupPrefab) : null;
            if (shopItem)
            {
                IB_ChoosenName.text = shopItem.GetCompiledName();
            }
        }

        if (ReadyButton)
        {
            // In local play LocalReady is only set just before StartGame, so the button stays
            // usable while the turn passes between players.
            ReadyButton.interactable = !LocalReady;
        }
    }

    /// <summary>
    /// In online play this is the leading player, without a human check. In local play it is the
    /// leading player if that player is human, else the first human who is not yet ready. It
    /// returns NONE when there is no world or no such player.
    /// </summary>
    private CYE_PLAYER GetFirstPlayerToSetup()
    {
        CYEWorldController world = CYEWorldController.Get();
        if (!world)
        {
            return CYE_PLAYER.NONE;
        }
        if (CYENetArmyController.Get())
        {
            return world.GetLeadingPlayer();
        }
        if (world.IsHumanPlayer(world.GetLeadingPlayer()))
        {
            return world.GetLeadingPlayer();
        }
        return GetNextPlayerToSetup();
    }

    /// <summary>
    /// Online play has no local turns, so this returns NONE there. Example: PLAYER1 is not human
    /// and PLAYER2 is, so PLAYER2 is returned; once PLAYER2 is in ReadyPlayers it returns NONE and
    /// ReadyAndStart starts the battle.
    /// </summary>
    private CYE_PLAYER GetNextPlayerToSetup()
    {
        CYEWorldController world = CYEWorldController.Get();
        if (!world || CYENetArmyController.Get())
        {
            return CYE_PLAYER.NONE;
        }
        CYE_PLAYER[] players = { CYE_PLAYER.PLAYER1, CYE_PLAYER.PLAYER2 };
        foreach (CYE_PLAYER player in players)
        {
            if (world.IsHumanPlayer(player) && !ReadyPlayers.Contains(player))
            {
                return player;
            }
        }
        return CYE_PLAYER.NONE;
    }

    private void BeginSetupForPlayer(CYE_PLAYER player)
    {
        // The selection is cleared first, so a slot of the previous player does not stay open.
        // Only the new player's slot buttons stay visible.
        ClearCurrentSelection();
        CurrentPlayer = player;
        foreach (CYESetupPhaseButtonsController button in MapSlotButtons.Values)
        {
            if (button)
            {
                button.gameObject.SetActive(button.Player == CurrentPlayer);
            }
        }
        UpdateInputControllers();
    }

    // The input controllers of the player in turn take the setup mode, the others wait.
    private void UpdateInputControllers()
    {
        if (!CYEWorldController.Get())
        {
            return;
        }
        // Only input controllers on the world object are handled. Those owned by the player in
        // turn enter the setup mode; all others go idle, so the waiting player cannot act. A mode
        // is entered only when it differs, so modes are not re-entered every frame.
        foreach (CYEInputController inputController in CYEWorldController.Get().GetComponents<CYEInputController>())
        {
            if (inputController.OwningPlayer == CurrentPlayer)
            {
                CYEInputModeSetupPhase mode = inputController.GetInputMode(CYEINPUTMODE.SETUPPHASE) as CYEInputModeSetupPhase;
                if (mode != null && !InputModes.Contains(mode))
                {
                    mode.AfterInit();
                }
                if (inputController.GetCurrentMode() != CYEINPUTMODE.SETUPPHASE)
                {
                    inputController.EnterMode(CYEINPUTMODE.SETUPPHASE);
                }
            }
            else if (inputController.GetCurrentMode() != CYEINPUTMODE.NONE)
            {
                inputController.EnterMode(CYEINPUTMODE.NONE);
            }
        }
    }

    // Each setup slot on the map gets a button on the setup panel.
    private void UpdateMapSlotButtons()
    {
        if (!CYEWorldController.Get() || !SetupSlotButtonPrefab)
        {
            return;
        }
        // A slot without a tile is skipped because the button's player comes from the tile. The
        // ContainsKey test lets this run every frame without making a second button.
        foreach (CYESetupSlotController slot in CYEWorldController.Get().AllSetupSlots)
        {
            if (!slot || !slot.Tile || MapSlotButtons.ContainsKey(slot))
            {
                continue;
            }
            GameObject buttonObject = Instantiate(SetupSlotButtonPrefab) as GameObject;
            if (SetupPhasePanel)
            {
                // Passing false keeps the prefab's local layout inside the panel instead of its
                // world position.
                buttonObject.transform.SetParent(SetupPhasePanel.transform, false);
            }
            CYESetupPhaseButtonsController button = buttonObject.GetComponent<CYESetupPhaseButtonsController>();
            if (!button)
            {
                button = buttonObject.AddComponent<CYESetupPhaseButtonsController>();
            }
            button.ConnectedSetupSlotControllerFromMap = slot;
            button.Player = slot.Tile.Player;
            buttonObject.SetActive(button.Player == CurrentPlayer);
            MapSlotButtons.Add(slot, button);
        }
    }

    public void SetInputMode(CYEInputModeSetupPhase inputMode)
    {
        if (inputMode != null && !InputModes.Contains(inputMode))
        {
            InputModes.Add(inputMode);
        }
    }

    public void DisableInputMode()
    {
        // Pointer state and selection are dropped together, so nothing stays pressed, hovered or
        // open.
        PressedSlot = null;
        HoverSlot = null;
        ClearCurrentSelection();
    }

    public void OnClickBegin(Vector3 worldPos)
    {
        PressedSlot = null;
        // A press over UI is ignored, so clicks on the setup panel do not also select a map slot
        // behind it.
        if (GameStarted || (EventSystem.current && EventSystem.current.IsPointerOverGameObject()))
        {
            return;
        }
        PressedSlot = GetMySlotAt(worldPos);
        HoverSlot = PressedSlot;
    }

    public void OnClickMove(Vector3 worldPos)
    {
        if (GameStarted)
        {
            return;
        }
        HoverSlot = GetMySlotAt(worldPos);
    }

    public void OnClickEnd(Vector3 worldPos)
    {
        HoverSlot = null;
        if (GameStarted || (EventSystem.current && EventSystem.current.IsPointerOverGameObject()))
        {
            PressedSlot = null;
            return;
        }
        // A click only counts when the press and the release land on the same slot of the current
        // player; that slot's button then handles it. A press and release both on empty ground
        // clear the selection. A drag between a slot and the ground, or between two slots, does
        // nothing.
        CYESetupSlotController slot = GetMySlotAt(worldPos);
        if (slot && slot == PressedSlot)
        {
            CYESetupPhaseButtonsController button;
            if (MapSlotButtons.TryGetValue(slot, out button) && button)
            {
                button.OnUISlotClick();
            }
        }
        else if (!slot && !PressedSlot)
        {
            ClearCurrentSelection();
        }
        PressedSlot = null;
    }

    private CYESetupSlotController GetMySlotAt(Vector3 worldPos)
    {
        if (!CYEWorldController.Get())
        {
            return null;
        }
        CYESetupSlotController slot = CYEWorldController.Get().GetSetupSlotAt(worldPos);
        // Slots of the other player are treated as no slot at all.
        if (slot && slot.Tile && slot.Tile.Player == CurrentPlayer)
        {
            return slot;
        }
        return null;
    }

    /// <summary>
    /// Each inventory is built on its first request and kept for the whole phase, so the quantities
    /// moved into slots persist. Any player other than PLAYER1 or PLAYER2 gets null.
    /// </summary>
    public CYESetupPhaseInventory GetInventoryForPlayer(CYE_PLAYER player)
    {
        if (player == CYE_PLAYER.PLAYER1)
        {
            if (InventoryForPlayer1 == null)
            {
                InventoryForPlayer1 = BuildInventory(player);
            }
            return InventoryForPlayer1;
        }
        if (player == CYE_PLAYER.PLAYER2)
        {
            if (InventoryForPlayer2 == null)
            {
                InventoryForPlayer2 = BuildInventory(player);
            }
            return InventoryForPlayer2;
        }
        return null;
    }

    // Squads and buildings come from the campaign's stock (only for the player whose save it is),
    // items from the player's inventory bar controller.
    private CYESetupPhaseInventory BuildInventory(CYE_PLAYER player)
    {
        // With no shop controller the inventory stays empty. Only shop items with a quantity above
        // zero are added.
        CYESetupPhaseInventory inventory = new CYESetupPhaseInventory(player);
        if (!CYEShopController.Get())
        {
            return inventory;
        }

        CYEItemsController itemsController = CYEIngameUI.Get() ? CYEIngameUI.Get().GetItemsControllerForPlayer(player) : null;
        // Squads and buildings come only from the save of the leading player.
        bool isSavePlayer = CYEWorldController.Get() && CYEWorldController.Get().GetLeadingPlayer() == player;

        foreach (CYEShopController.ItemsByCategory itemsByCategory in CYEShopController.Get().ShopItemsByCategory)
        {
            if (!itemsByCategory.ShopCategory)
            {
                continue;
            }
            foreach (CYEShopItem shopItem in itemsByCategory.ShopItems)
            {
                // A prefab already taken from an earlier category is skipped.
                if (!shopItem || !shopItem.ObjectPrefab || inventory.GetItemByPrefab(shopItem.ObjectPrefab) != null)
                {
                    continue;
                }

                int quantity = 0;
                CYEItem item = shopItem.ObjectPrefab.GetComponent<CYEItem>();
                if (item)
                {
                    if (itemsController)
                    {
                        foreach (CYEAvailableItemInfoData available in itemsController.AvailableItemsInBattle)
                        {
                            if (available != null && available.ItemPrefab == shopItem.ObjectPrefab)
                            {
                                // Smallest of the item's begin quantity, its bar maximum and its
                                // per-battle limit. Example: BeginQuantity 5, MaxQuantity 3 and
                                // MaxQuantityToUsePerBattle 2 give 2. An item that is missing from
                                // the bar, or a player with no bar, gets 0 and is left out.
                                quantity = Mathf.Min(available.BeginQuantity, Mathf.Min(available.MaxQuantity, item.MaxQuantityToUsePerBattle));
                                break;
                            }
                        }
                    }
                }
                else if (isSavePlayer)
                {
                    CYEMyItemState state = CYEShopController.Get().GetItemFromMyAssortment(shopItem.NameID);
                    if (state != null)
                    {
                        quantity = state.Quantity;
                    }
                }

                if (quantity > 0)
                {
                    CYESetupPhaseItemData data = new CYESetupPhaseItemData();
                    data.ShopItemLink = shopItem;
                    data.CategoryNameID = itemsByCategory.ShopCategory.NameID;
                    data.AvailableQuantity = data.TotalAvailableQuantity = quantity;
                    inventory.AddItem(data);
                }
            }
        }
        return inventory;
    }

    private bool IsSomeItemToSetupForPlayer(CYE_PLAYER player)
    {
        CYESetupPhaseInventory inventory = GetInventoryForPlayer(player);
        return inventory != null && inventory.IsSomeItemAvailable();
    }

    public string GetCategoryByObject(GameObject prefab)
    {
        if (prefab && CYEShopController.Get())
        {
            CYEShopCategory category = CYEShopController.Get().GetShopCategoryFromItem(CYEShopController.Get().GetShopItemByPrefab(prefab));
            if (category)
            {
                return category.NameID;
            }
        }
        // Empty when the prefab or its shop category cannot be found.
        return string.Empty;
    }

    public void ShowChoiceBox(string category)
    {
        if (GameStarted)
        {
            return;
        }
        // When no slot is selected yet, the request is kept and retried by Update on a later
        // frame.
        if (!CurrentSelectedSlot)
        {
            // A slot button with one category opens it before it becomes the selected slot
            PendingChoiceCategory = category;
            return;
        }

        // The old boxes are destroyed and the list is rebuilt, so choosing another category never
        // shows boxes twice.
        foreach (GameObject box in ChoiceBoxItems)
        {
            if (box)
            {
                Destroy(box);
            }
        }
        ChoiceBoxItems.Clear();
        CurrentSelectedItemBox = null;

        if (ChoiceBoxPanel)
        {
            // The panel opens even when the category has no items, and it then stays empty.
            CYEActivationAnimation.SetObjectActive(ChoiceBoxPanel, true);
        }

        CYESetupPhaseInventory inventory = GetInventoryForPlayer(CurrentSelectedSlot.Player);
        List<CYESetupPhaseItemData> items = inventory != null ? inventory.GetItemsByCategory(category) : null;
        if (items == null || !CB_ItemBoxPrefab)
        {
            return;
        }

        // The content parent falls back to the choice box panel, then to this object.
        Transform content = CB_Content ? CB_Content : (ChoiceBoxPanel ? ChoiceBoxPanel.transform : transform);
        GameObject firstBox = null;
        foreach (CYESetupPhaseItemData data in items)
        {
            GameObject boxObject = Instantiate(CB_ItemBoxPrefab) as GameObject;
            boxObject.transform.SetParent(content, false);
            boxObject.name = data.ShopItemLink.NameID;
            ChoiceBoxItems.Add(boxObject);

            CYEMySetupController box = boxObject.GetComponent<CYEMySetupController>();
            if (!box)
            {
                continue;
            }
            box.MySetupPrefab = data.ShopItemLink.ObjectPrefab;
            box.Ini(data.ShopItemLink.GetCompiledName(), data.AvailableQuantity);
            if (box.SetupImage)
            {
                box.SetupImage.sprite = data.ShopItemLink.IconBig ? data.ShopItemLink.IconBig : data.ShopItemLink.IconSmall;
            }
            Selectable selectable = boxObject.GetComponent<Selectable>();
            if (selectable)
            {
                selectable.interactable = data.TotalAvailableQuantity > 0;
            }
            // The box of the prefab the slot already holds becomes the current one, so reopening a
            // slot shows its choice.
            if (box.MySetupPrefab == CurrentSelectedSlot.GetAssignedPrefab())
            {
                CurrentSelectedItemBox = box;
            }
            if (!firstBox)
            {
                firstBox = boxObject;
            }
        }

        UpdateChoosenNumber(CurrentSelectedSlot.GetQuantity());
        if (EventSystem.current)
        {
            // Focus goes to the current box, else to the first one, so gamepad and keyboard
            // navigation start inside the list.
            EventSystem.current.SetSelectedGameObject(CurrentSelectedItemBox ? CurrentSelectedItemBox.gameObject : firstBox);
        }
    }

    public void ClearCurrentSelection()
    {
        CurrentSelectedSlot = null;
        CurrentSelectedItemBox = null;
        if (ChoiceBoxPanel)
        {
            CYEActivationAnimation.SetObjectActive(ChoiceBoxPanel, false);
        }
        if (IB_ChoosenName)
        {
            IB_ChoosenName.text = string.Empty;
        }
        if (IB_ChoosenNumber)
        {
            IB_ChoosenNumber.text = string.Empty;
        }
    }

    public void UpdateChoosenNumber(int number)
    {
        if (IB_ChoosenNumber)
        {
            // A negative count is shown as 0.
            IB_ChoosenNumber.text = Mathf.Max(number, 0).ToString();
        }
    }

    // Puts the prefab into the selected slot and moves up to "quantity" more of it from the inventory
    // into the slot. Returns how many are left in the inventory, or -1 when nothing could be assigned.
    public int SetupSelectedSlot(GameObject prefab, int quantity)
    {
        // Returns -1 when there is no selected slot or prefab, or when the prefab is not in the
        // stock of the slot's player.
        CYESetupPhaseButtonsController slot = CurrentSelectedSlot;
        if (!slot || !prefab)
        {
            return -1;
        }
        CYESetupPhaseInventory inventory = GetInventoryForPlayer(slot.Player);
        CYESetupPhaseItemData data = inventory != null ? inventory.GetItemByPrefab(prefab) : null;
        if (data == null)
        {
            return -1;
        }

        if (slot.AssignedSetupPhaseItemData != data)
        {
            // When the slot switches item, the previous item gets back what the slot held and the
            // slot is emptied.
            if (slot.AssignedSetupPhaseItemData != null)
            {
                slot.AssignedSetupPhaseItemData.AvailableQuantity += slot.GetQuantity();
                slot.SetQuantity(0);
            }
            slot.AssignedSetupPhaseItemData = data;
            slot.AssignNewPrefab(prefab);
            slot.SetName(data.ShopItemLink.GetCompiledName());
            slot.SetNewSprite(data.ShopItemLink.IconSmall ? data.ShopItemLink.IconSmall : data.ShopItemLink.IconBig);

            // A slot that had no item but already shows a quantity takes it from the new item's
            // stock, up to what is left. Example: the slot shows 3 and 2 are available, so it
            // keeps 2 and none are left.
            int alreadyHeld = Mathf.Min(slot.GetQuantity(), data.AvailableQuantity);
            data.AvailableQuantity -= alreadyHeld;
            if (slot.GetQuantity() > alreadyHeld)
            {
                slot.SetQuantity(alreadyHeld);
            }
        }

        // room can be zero or negative; toAdd is then not positive and nothing moves. Example: a
        // building has limit 1, the slot holds 0, 4 are available and 5 are asked for, so 1 is
        // added and 3 is returned.
        int room = GetSlotLimit(slot, prefab) - slot.GetQuantity();
        int toAdd = Mathf.Min(Mathf.Max(quantity, 0), Mathf.Min(room, data.AvailableQuantity));
        if (toAdd > 0)
        {
            data.AvailableQuantity -= toAdd;
            slot.SetQuantity(slot.GetQuantity() + toAdd);
        }
        UpdateChoosenNumber(slot.GetQuantity());
        return data.AvailableQuantity;
    }

    /// <summary>
    /// An item's limit is its per-battle maximum, lowered by the MaxQuantity of its entry in the
    /// slot's item bar. A building takes one per slot; anything else takes up to 999.
    /// </summary>
    private int GetSlotLimit(CYESetupPhaseButtonsController slot, GameObject prefab)
    {
        CYEItem item = prefab.GetComponent<CYEItem>();
        if (item)
        {
            int limit = item.MaxQuantityToUsePerBattle;
            if (slot.MyInventoryItemController && slot.MyInventoryItemController.MyItemsController)
            {
                foreach (CYEAvailableItemInfoData available in slot.MyInventoryItemController.MyItemsController.AvailableItemsInBattle)
                {
                    if (available != null && available.ItemPrefab == prefab)
                    {
                        limit = Mathf.Min(limit, available.MaxQuantity);
                        break;
                    }
                }
            }
            return limit;
        }
        if (prefab.GetComponent<CYEBuildingController>())
        {
            return 1;
        }
        return 999;
    }

    public void OnReadyButtonClick()
    {
        ReadyAndStart(true);
    }

    // The player in turn is ready (or takes it back in an online battle while the opponent is not).
    // The next human player sets up, or the battle starts once everyone is ready.
    public void ReadyAndStart(bool isReady)
    {
        // Online, LocalReady follows isReady, and false only takes the readiness back. True clears
        // the selection, tells the network controller, and starts at once only if the opponent is
        // already ready. Otherwise SetupPhaseOpponentIsReady starts the battle later. In local
        // play false is ignored.
        if (GameStarted)
        {
            return;
        }

        if (CYENetArmyController.Get())
        {
            LocalReady = isReady;
            if (!isReady)
            {
                return;
            }
            ClearCurrentSelection();
            CYENetArmyController.Get().OnSetupPhaseOpponentIsReady();
            if (OpponentReady)
            {
                StartGame();
            }
            return;
        }

        if (!isReady)
        {
            return;
        }

        // The Contains test keeps the player from being listed twice when Ready is pressed again.
        if (!ReadyPlayers.Contains(CurrentPlayer))
        {
            ReadyPlayers.Add(CurrentPlayer);
        }
        CYE_PLAYER nextPlayer = GetNextPlayerToSetup();
        if (nextPlayer != CYE_PLAYER.NONE)
        {
            BeginSetupForPlayer(nextPlayer);
            return;
        }
        LocalReady = true;
        StartGame();
    }

    public void SetupPhaseOpponentIsReady()
    {
        // Whichever ready signal arrives second, local or opponent, starts the battle.
        OpponentReady = true;
        if (LocalReady && !GameStarted)
        {
            StartGame();
        }
    }

    private void StartGame()
    {
        if (GameStarted)
        {
            return;
        }
        // Set before anything else, so Update and the pointer handlers stop and a second call
        // returns at once.
        GameStarted = true;
        ClearCurrentSelection();

        CYEWorldController world = CYEWorldController.Get();

        // What was put in the map slots comes into the battle
        foreach (KeyValuePair<CYESetupSlotController, CYESetupPhaseButtonsController> pair in MapSlotButtons)
        {
            CYESetupPhaseButtonsController button = pair.Value;
            // Only slots holding a prefab and a positive quantity spawn anything, but every button
            // is destroyed.
            if (button && pair.Key && pair.Key.Tile && button.GetAssignedPrefab() && button.GetQuantity() > 0)
            {
                SpawnFromSlot(button.GetAssignedPrefab(), button.GetQuantity(), pair.Key.Tile, button.Player);
            }
            if (button)
            {
                Destroy(button.gameObject);
            }
        }
        // The map slots and the world's setup slots are all hidden; a slot that appears in both
        // lists is simply hidden twice.
        List<CYESetupSlotController> slots = new List<CYESetupSlotController>(MapSlotButtons.Keys);
        if (world)
        {
            slots.AddRange(world.AllSetupSlots);
        }
        foreach (CYESetupSlotController slot in slots)
        {
            if (slot)
            {
                slot.gameObject.SetActive(false);
            }
        }
        MapSlotButtons.Clear();

        // The inventory bars take what was chosen for them
        if (CYEIngameUI.Get())
        {
            // The counts left in the slot buttons of both bars become their begin quantities.
            ApplyInventory(CYEIngameUI.Get().ItemsControllerForPlayer1);
            ApplyInventory(CYEIngameUI.Get().ItemsControllerForPlayer2);
            CYEIngameUI.Get().SetGamePanelActive(true);
        }

        if (SetupPhasePanel)
        {
            CYEActivationAnimation.SetObjectActive(SetupPhasePanel, false);
        }

        if (world)
        {
            foreach (CYEInputController inputController in world.GetComponents<CYEInputController>())
            {
                CYEINPUTMODE mode = inputController.GetCurrentMode();
                // Controllers in setup, idle or MAX mode enter game mode; any other mode is kept.
                if (mode == CYEINPUTMODE.SETUPPHASE || mode == CYEINPUTMODE.NONE || mode == CYEINPUTMODE.MAX)
                {
                    inputController.EnterMode(CYEINPUTMODE.GAME);
                }
            }
        }

        Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;
    }

    private void SpawnFromSlot(GameObject prefab, int quantity, CYETileController tile, CYE_PLAYER player)
    {
        CYEWorldController world = CYEWorldController.Get();
        // Everything is spawned at the tile's position with the prefab's own rotation.
        Vector3 position = tile.transform.position;

        CYESquadController squadPrefab = prefab.GetComponent<CYESquadController>();
        if (squadPrefab)
        {
            GameObject squadObject = Instantiate(prefab, position, prefab.transform.rotation) as GameObject;
            if (world && world.SquadsContainerObject)
            {
                squadObject.transform.SetParent(world.SquadsContainerObject.transform);
            }
            CYESquadController squad = squadObject.GetComponent<CYESquadController>();
            // The quantity is the squad's total head count. Example: 7 in the slot with
            // InitialPersonCount 4 adds 3 people. A quantity at or below the initial count keeps
            // the prefab's own people.
            int morePeople = quantity - squadPrefab.InitialPersonCount;
            if (morePeople > 0)
            {
                squad.IniPersonsByCount(morePeople);
            }
            squad.SetPlayer(player);
            if (CYENetArmyController.Get())
            {
                // Online, each squad gets the next network id of its player.
                squad.NetID = CYENetArmyController.Get().GetNextSquadNetId(player);
            }
            return;
        }

        // A building spawns once, whatever the quantity.
        if (prefab.GetComponent<CYEBuildingController>())
        {
            GameObject buildingObject = Instantiate(prefab, position, prefab.transform.rotation) as GameObject;
            if (world && world.BuildingsContainerObject)
            {
                buildingObject.transform.SetParent(world.BuildingsContainerObject.transform);
            }
            return;
        }

        // An item also spawns once and is given to the slot's player.
        if (prefab.GetComponent<CYEItem>())
        {
            GameObject itemObject = Instantiate(prefab, position, prefab.transform.rotation) as GameObject;
            if (world && world.ItemsContainerObject)
            {
                itemObject.transform.SetParent(world.ItemsContainerObject.transform);
            }
            itemObject.GetComponent<CYEItem>().OwnerPlayer = player;
        }
    }

    private void ApplyInventory(CYEItemsController itemsController)
    {
        if (!itemsController)
        {
            return;
        }
        // Only buttons with an inventory item controller and a prefab are handled.
        foreach (GameObject buttonObject in itemsController.ItemsButtons)
        {
            CYEInventoryItemController inventoryItem = buttonObject ? buttonObject.GetComponent<CYEInventoryItemController>() : null;
            if (!inventoryItem || !inventoryItem.ItemPrefab)
            {
                continue;
            }
            CYEAvailableItemInfoData available = null;
            foreach (CYEAvailableItemInfoData data in itemsController.AvailableItemsInBattle)
            {
                if (data != null && data.ItemPrefab == inventoryItem.ItemPrefab)
                {
                    available = data;
                    break;
                }
            }
            // An item missing from the bar's list gets a new entry, which keeps the class's
            // default MaxQuantity.
            if (available == null)
            {
                available = new CYEAvailableItemInfoData();
                available.ItemPrefab = inventoryItem.ItemPrefab;
                itemsController.AvailableItemsInBattle.Add(available);
            }
            available.BeginQuantity = inventoryItem.AvailableCount;
        }
        // The gamepad icons are refreshed after the counts change.
        itemsController.UpdateGamePadIcons(true);
    }
}
