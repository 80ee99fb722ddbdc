/*
 * Runs one player's in-battle item bar. It gathers usable item counts from the campaign save and
 * from free items granted before or during battle, and folds them into AvailableItemsInBattle
 * under per-item caps. From that list it builds the bar's buttons, then handles choosing an item,
 * a cursor icon that follows the pointer, tile checks and spawning on click. Start and
 * AddNewFreeItemsDuringBattle both run the same chain: AddFreeItemsToList, then
 * UpdateItemsQuantity, then RebuildItemButtons. OnClickMove must run before OnClickBegin, because
 * it sets CanBePlaced and creates MouseHandledItem, and OnClickBegin needs both.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CYEItemsController : MonoBehaviour {

    /// <summary>
    /// Update sets ignoreLayout whenever the bar has no child objects, so an empty bar is left out
    /// of its parent layout.
    /// </summary>
    private UnityEngine.UI.LayoutElement MyLayoutElement;

    /// <summary>
    /// Also picks which divider RebuildItemButtons uses: DividerBeforeRightItems when true,
    /// DividerAfterLeftItems when false.
    /// </summary>
    public bool OnRightSide = true; // Справа (Если слева, работает отзеркаливание на X)
    /// <summary>
    /// RebuildItemButtons stops at the first qualifying entry past this count. With 3, a fourth
    /// entry that has a positive quantity ends the loop, so it and any later entries get no button.
    /// </summary>
    public int MaxItemsInBar = 3; // Максимальное количество элементов на панели
    /// <summary>
    /// Screen-space point from Camera.main.WorldToScreenPoint in OnClickMove; the floating icon is
    /// moved to it.
    /// </summary>
    private UnityEngine.Vector3 MousePos;
    /// <summary>
    /// Always stored with z forced to 0 before tile snapping.
    /// </summary>
    private UnityEngine.Vector3 WorldPos;
    /// <summary>
    /// Recomputed on every OnClickMove and read by OnClickBegin, so a click only places an item if
    /// the last move found a valid tile.
    /// </summary>
    [HideInInspector] public bool CanBePlaced; // Можно ли поставить шашку на плитку
    /// <summary>
    /// Not assigned in this class. While true, OnClickMove skips the tile check and OnClickBegin
    /// places nothing.
    /// </summary>
    [HideInInspector] public bool IsPointerOverGameObject;
    private GameObject DividerNearItems;
    /// <summary>
    /// Instantiated both for each bar button and for the floating cursor icon.
    /// </summary>
    public GameObject InventoryItemPrefab;
    /// <summary>
    /// Parent for every spawned item. Start finds it by name or creates it.
    /// </summary>
    private GameObject ItemsRoot;
    public CYE_PLAYER OwnerPlayer;
    /// <summary>
    /// When set, Start makes sure the campaign has an item state for each shop item that appears in
    /// AvailableItemsInBattle.
    /// </summary>
    public bool TestMode;
    public Sprite[] PadButtonImages;
    /// <summary>
    /// True only during AddNewFreeItemsDuringBattle calls that ask for it. It makes
    /// AddItemToItemsQuantityForPlayer set quantities to a target instead of adding to them.
    /// </summary>
    private bool FillToThisQuantities;

    /// <summary>
    /// The bar button now chosen. DisableInputMode clears it, Update clears it once its count
    /// reaches zero, and OnClickBegin clears it after a placement unless Left Ctrl is held.
    /// </summary>
    [HideInInspector] public CYEInventoryItemController CurrentSelectedItem;
    /// <summary>
    /// Refilled after rebuilds in AddNewFreeItemsDuringBattle, and lazily in Update whenever it is
    /// null or empty.
    /// </summary>
    [HideInInspector] public CYEInventoryItemController[] AllInventoryItemControllers;
    /// <summary>
    /// Can hold several entries for one prefab: save entries with IsItemFromSave true and free-item
    /// entries with it false. Every reader sums State.Quantity across the matching entries.
    /// </summary>
    private List<CYEItemInfoData> ItemsQuantityForPlayer = new List<CYEItemInfoData> (); // Предметы которые мы можем использовать (Сюда входят Item и с рюкзака)
    /// <summary>
    /// BeginQuantity is the count still usable this battle. Awake zeroes it, UpdateItemsQuantity
    /// raises it, RebuildItemButtons clamps it, and OnClickBegin decrements it on each placement.
    /// </summary>
    public List<CYEAvailableItemInfoData> AvailableItemsInBattle;
    /// <summary>
    /// Pending free grants. AddFreeItemsToList consumes them and clears the list.
    /// </summary>
    public List<CYEFreeItemInfoData> FreeItemsInBattle = new List<CYEFreeItemInfoData> ();
    /// <summary>
    /// Holds the bar button that was selected when SpawnItem ran, not the spawned object.
    /// </summary>
    [HideInInspector] public CYEInventoryItemController LastSpawnedItem; // Последний созданный таким образомм предмет
    /// <summary>
    /// Buttons made by RebuildItemButtons. Each rebuild destroys them, and UpdateGamePadIcons walks
    /// them.
    /// </summary>
    [HideInInspector] public List<GameObject> ItemsButtons = new List<GameObject> ();
    /// <summary>
    /// Copy of the inventory prefab that follows the pointer while an item is selected. OnClickMove
    /// creates it and Update destroys it once nothing is selected.
    /// </summary>
    private GameObject MouseHandledItem;
    private CYEInputModeItems InputMode;
    /// <summary>
    /// False until the end of Start. After that, UpdateItemsQuantity no longer loads save entries
    /// or counts them, and RebuildItemButtons keeps the BeginQuantity already reached.
    /// </summary>
    private bool WasReadingFromSave;

    /// <summary>
    /// Zeroes every BeginQuantity so the counts are built only from save and free items in Start,
    /// and ensures a LayoutElement exists for Update to toggle.
    /// </summary>
    void Awake () {

        foreach (CYEAvailableItemInfoData Data in AvailableItemsInBattle) {
            Data.BeginQuantity = 0;
        }

        if (!MyLayoutElement) {
            MyLayoutElement = GetComponent<UnityEngine.UI.LayoutElement> ();
            if (!MyLayoutElement) {
                MyLayoutElement = gameObject.AddComponent<UnityEngine.UI.LayoutElement> ();
            }
        }
    }

    void Start () {
        // Spawned items need a shared parent. An existing object named Items is reused; otherwise
        // one is created under the world controller and registered as its items container.
        if (!ItemsRoot) {
            ItemsRoot = GameObject.Find ("Items");
        }
        if (!ItemsRoot) {
            ItemsRoot = new GameObject ("Items");
            ItemsRoot.transform.parent = CYEWorldController.Get ().transform;
            CYEWorldController.Get ().ItemsContainerObject = ItemsRoot;
        }

        // Passing true includes inactive children. Only direct children other than this object are
        // destroyed, so buttons left in the scene do not mix with the ones RebuildItemButtons
        // creates. The loop runs backwards over a snapshot array.
        CYEInventoryItemController[] AllInventoryItemsControllers = gameObject.GetComponentsInChildren<CYEInventoryItemController> (true);
        for (int i = AllInventoryItemsControllers.Length - 1; i >= 0; i--) {
            if (AllInventoryItemsControllers [i].gameObject != gameObject) {
                if (AllInventoryItemsControllers [i].transform.parent == transform) {
                    Destroy (AllInventoryItemsControllers [i].gameObject);
                }
            }
        }

        // Start rebuilds the player list from nothing, so leftover entries cannot be counted
        // twice.
        ItemsQuantityForPlayer.Clear ();

        if (TestMode) {
            // Only shop items whose prefab carries a CYEItem and that match an
            // AvailableItemsInBattle entry by reference are considered. Entries are searched from
            // the end.
            foreach (CYEShopItem ShopItem in CYEShopController.Get ().AllShopItems) {
                if (ShopItem.ObjectPrefab && ShopItem.ObjectPrefab.GetComponent<CYEItem> ()) {
                    for (int i = AvailableItemsInBattle.Count - 1; i >= 0; i--) {
                        if (AvailableItemsInBattle [i] != null && AvailableItemsInBattle [i].ItemPrefab == ShopItem.ObjectPrefab) {

                            bool AlreadyContainsItemByName = false;
                            CYEMyItemState CurrentItemState = null;
                            foreach (CYEMyItemState MyItem in CYEGameStateController.Get ().CurrentCampaign.MyItems) {
                                if (ShopItem.NameID == MyItem.NameID) {
                                    CurrentItemState = MyItem;
                                    AlreadyContainsItemByName = true;
                                    break;
                                }
                            }

                            if (AlreadyContainsItemByName) {
                                // An existing state only ever grows: it takes BeginQuantity when
                                // that is larger and otherwise keeps its own count.
                                if (AvailableItemsInBattle [i].BeginQuantity > CurrentItemState.Quantity) {
                                    CurrentItemState.Quantity = AvailableItemsInBattle [i].BeginQuantity;
                                }
                            } else {
                                CurrentItemState = new CYEMyItemState ();
                                CurrentItemState.NameID = ShopItem.NameID;
                                CurrentItemState.Quantity = AvailableItemsInBattle [i].BeginQuantity;
                                CYEGameStateController.Get ().CurrentCampaign.MyItems.Add (CurrentItemState);
                            }
                            // Stops after the first matching entry from the end, so a prefab
                            // listed twice is handled once.
                            break;
                        }
                    }
                }
            }
        }
        // Order matters. Free items enter the list first. UpdateItemsQuantity then loads save
        // entries while WasReadingFromSave is still false and sums both kinds. Buttons are built
        // last. Setting the flag afterwards makes later runs count only new grants.
        AddFreeItemsToList ();
        UpdateItemsQuantity ();
        RebuildItemButtons ();
        WasReadingFromSave = true;

        // Outside a network game, the player 2 bar and the left divider are hidden when player 2
        // is not human-controlled.
        if (!CYENetArmyController.Get ()) {
            if (OwnerPlayer == CYE_PLAYER.PLAYER2 && !CYEWorldController.Get ().IsHumanArmyControllerForPlayer2) {
                gameObject.SetActive (false);
                CYEIngameUI.Get ().DividerAfterLeftItems.SetActive (false);
            }
        } else {
            // В сетевой игре разделители отключается во RebuildItemButtons
            CYEIngameUI.Get ().DividerAfterLeftItems.SetActive (false);
        }
    }

    /// <summary>
    /// Scans from the last entry and returns the BeginQuantity of the last non-null entry whose
    /// prefab matches by reference. Returns -1 when none matches, so absent and zero stay distinct.
    /// </summary>
    public int GetAvailableItemsCountByPrefab (GameObject prefab) {
        if (AvailableItemsInBattle.Count > 0) {
            for (int i = AvailableItemsInBattle.Count - 1; i >= 0; i--) {
                if (AvailableItemsInBattle [i] != null && AvailableItemsInBattle [i].ItemPrefab == prefab) {
                    return AvailableItemsInBattle [i].BeginQuantity;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Same search as GetAvailableItemsCountByPrefab, but matches any entry whose prefab has a
    /// component of the given type. Entries without a prefab are skipped.
    /// </summary>
    public int GetAvailableItemsCountByType (Type type) { // Принимает Тип компонента CYEItem
        if (AvailableItemsInBattle.Count > 0) {
            for (int i = AvailableItemsInBattle.Count - 1; i >= 0; i--) {
                if (AvailableItemsInBattle [i] != null && AvailableItemsInBattle [i].ItemPrefab && AvailableItemsInBattle [i].ItemPrefab.GetComponent (type)) {
                    return AvailableItemsInBattle [i].BeginQuantity;
                }
            }
        }
        return -1;
    }

    // Вспомогательная функция для добавления элемента в inventory из текущего сохранения
    private void AddItemToItemsQuantityForPlayer (List<CYEItemInfoData> itemsQuantityList, bool isFreeItem, string nameID, CYEFreeItemInfoData newItemData) {
        // Merges one free or saved grant into the given list. Null lists, null data and null
        // prefabs are ignored. It first looks for an entry with the same prefab; for a free grant,
        // only non-save entries can match, so free amounts never merge into a save entry's state.
        if (itemsQuantityList == null || newItemData == null || newItemData.ItemPrefab == null) {
            return;
        }
        CYEItemInfoData index = null;
        CYEMyItemState itemState = null;

        // Takes the first matching entry, and reuses its State if it has one.
        foreach (CYEItemInfoData item in itemsQuantityList) {
            if (item != null && item.ItemPrefab == newItemData.ItemPrefab) {
                // Отделяем бесплатные предметы от тех, которые уже существуют
                if (!isFreeItem || !item.IsItemFromSave) {
                    index = item;
                    if (item.State != null) {
                        itemState = item.State;
                    }
                    break;
                }
            }
        }

        // Суммируем количество предметов
        if (itemState == null) {
            itemState = new CYEMyItemState ();
            itemState.NameID = nameID;
            itemState.Quantity = newItemData.QuantityToAdd;
        } else {
            // Fill mode treats QuantityToAdd as the target total for the battle, not an increment.
            if (FillToThisQuantities) {
                bool itemFound = false;
                foreach (CYEAvailableItemInfoData item in AvailableItemsInBattle) {
                    if (item.ItemPrefab) {
                        CYEItem ItemTempPref = item.ItemPrefab.GetComponent<CYEItem> ();
                        if (ItemTempPref && ItemTempPref.NameID == nameID) {
                            itemState.Quantity = Mathf.Max (itemState.Quantity, newItemData.QuantityToAdd);
                            // The stored amount becomes the gap between target and current battle
                            // count. Example: target 5 with BeginQuantity 2 gives 3, and
                            // UpdateItemsQuantity then adds 3 to reach 5. With BeginQuantity 7,
                            // the result is clamped to 0.
                            itemState.Quantity = newItemData.QuantityToAdd - item.BeginQuantity;
                            itemState.Quantity = Mathf.Max (itemState.Quantity, 0);
                            itemFound = true;
                            break;
                        }
                    }
                }
                // Without a matching available entry, the state is raised to the target and never
                // lowered.
                if (!itemFound) {
                    itemState.Quantity = Mathf.Max (itemState.Quantity, newItemData.QuantityToAdd);
                }
            } else {
                // Outside fill mode, grants simply accumulate.
                itemState.Quantity += newItemData.QuantityToAdd;
            }
        }

        // Only when no entry matched is a new one added. Free grants are marked as not from save;
        // other grants keep the class default.
        if (index == null) {
            index = new CYEItemInfoData ();
            if (isFreeItem) {
                index.IsItemFromSave = false;
            }
            index.ItemPrefab = newItemData.ItemPrefab;
            index.NameID = itemState.NameID;
            index.State = itemState;
            itemsQuantityList.Add (index);
        }
    }

    /// <summary>
    /// Ignored for any player but OwnerPlayer. It reruns Start's chain on the new grants, refreshes
    /// the controller array for the rebuilt buttons, and updates gamepad icons. The fill flag is
    /// reset so it applies to this call only.
    /// </summary>
    public void AddNewFreeItemsDuringBattle (CYE_PLAYER forPlayer, List<CYEFreeItemInfoData> newFreeItemsList, bool fillToThisQuantities = false) {
        if (forPlayer == OwnerPlayer) {
            FillToThisQuantities = fillToThisQuantities;
            FreeItemsInBattle.AddRange (newFreeItemsList);
            AddFreeItemsToList ();
            UpdateItemsQuantity ();
            RebuildItemButtons ();
            // Unity defers Destroy to the end of the frame, so this array can still hold old
            // buttons. Update skips entries that have since become null.
            AllInventoryItemControllers = gameObject.GetComponentsInChildren<CYEInventoryItemController> ();
            UpdateGamePadIcons (CYEMainSetupPhaseController.Get().IsGameStarted);
            FillToThisQuantities = false;
        }
    }

    private void AddFreeItemsToList () {
        // List.Remove returns true while it finds a null, so this loop strips every null entry.
        while (FreeItemsInBattle.Remove (null)) {
        }

        if (FreeItemsInBattle.Count > 0) {
            // Grants are processed in shop order. A grant whose prefab matches no shop item that
            // carries a CYEItem is dropped by the Clear below.
            foreach (CYEShopItem item in CYEShopController.Get().AllShopItems) {
                if (item.ObjectPrefab && item.ObjectPrefab.GetComponent<CYEItem>()) {
                    for (int i = FreeItemsInBattle.Count - 1; i >= 0; i--) {
                        if (FreeItemsInBattle [i] != null && FreeItemsInBattle [i].ItemPrefab != null) {
                            if (FreeItemsInBattle [i].ItemPrefab == item.ObjectPrefab) {
                                AddItemToItemsQuantityForPlayer (ItemsQuantityForPlayer, true, item.NameID, FreeItemsInBattle [i]);
                            }
                        }
                    }
                }
            }
            // Clearing prevents the same grants from being merged again on the next call.
            FreeItemsInBattle.Clear ();
        }
    }

    private void UpdateItemsQuantity () { // Обновить количество для всех предметов
        // Phase one runs only before Start finishes, and only for the leading player. Each
        // campaign item with Quantity above 0 and a matching shop item that carries a CYEItem
        // becomes a save entry. That entry shares the campaign state object instead of copying it.
        if (!WasReadingFromSave) {
            if (OwnerPlayer == CYEWorldController.Get().GetLeadingPlayer()) {
                foreach (CYEMyItemState item in CYEGameStateController.Get().CurrentCampaign.MyItems) {
                    if (item != null) {
                        foreach (CYEShopItem ShopItem in CYEShopController.Get().AllShopItems) {
                            if (item.NameID == ShopItem.NameID) {
                                if (ShopItem.ObjectPrefab && ShopItem.ObjectPrefab.GetComponent<CYEItem> ()) {
                                    // Создаем данные о новом предмете
                                    CYEItemInfoData newItem = new CYEItemInfoData ();
                                    newItem.ItemPrefab = ShopItem.ObjectPrefab;
                                    newItem.NameID = item.NameID;
                                    newItem.State = item;
                                    newItem.IsItemFromSave = true;
                                    if (item.Quantity > 0) {
                                        ItemsQuantityForPlayer.Add (newItem);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Обновляем количество появления предметов
        foreach (CYEShopItem ShopItem in CYEShopController.Get().AllShopItems) {
            if (ShopItem != null && ShopItem.ObjectPrefab != null) {
                int TempQuantityCount = 0;
                foreach (CYEItemInfoData ItemInfoData in ItemsQuantityForPlayer) {
                    if (ItemInfoData.ItemPrefab == ShopItem.ObjectPrefab && ItemInfoData.State != null) {
                        // After the first run, save entries are skipped because their amounts
                        // already went into BeginQuantity once. Only new free amounts are added.
                        if (!ItemInfoData.IsItemFromSave || !WasReadingFromSave) {
                            TempQuantityCount += ItemInfoData.State.Quantity;
                        }
                    }
                }

                bool AddOrIncrementItem = false;
                if (AvailableItemsInBattle.Count > 0) {
                    for (int i = AvailableItemsInBattle.Count - 1; i >= 0; i--) {
                        if (AvailableItemsInBattle [i] != null && AvailableItemsInBattle [i].ItemPrefab == ShopItem.ObjectPrefab) {
                            AddOrIncrementItem = true;
                            // The last matching entry grows by the sum, capped first by the
                            // prefab's per-battle limit and then by the entry's MaxQuantity.
                            // Example: BeginQuantity 1, sum 4, per-battle limit 3 and MaxQuantity
                            // 10 give min(5,3)=3, then min(3,10)=3.
                            AvailableItemsInBattle [i].BeginQuantity = Mathf.Min (AvailableItemsInBattle [i].BeginQuantity + TempQuantityCount, ShopItem.ObjectPrefab.GetComponent<CYEItem> ().MaxQuantityToUsePerBattle);
                            AvailableItemsInBattle [i].BeginQuantity = Mathf.Min (AvailableItemsInBattle [i].BeginQuantity, AvailableItemsInBattle [i].MaxQuantity);
                            break;
                        }
                    }
                }
                // Если предмет не найден добавляем его
                if (!AddOrIncrementItem && TempQuantityCount > 0) {
                    CYEAvailableItemInfoData newAvailableItem = new CYEAvailableItemInfoData ();
                    newAvailableItem.ItemPrefab = ShopItem.ObjectPrefab;
                    if (ShopItem.ObjectPrefab.GetComponent<CYEItem>()) {
                        newAvailableItem.BeginQuantity = Mathf.Min (TempQuantityCount, ShopItem.ObjectPrefab.GetComponent<CYEItem> ().MaxQuantityToUsePerBattle);
                    }
                    AvailableItemsInBattle.Add (newAvailableItem);
                }
            }
        }
    }

    /// <summary>
    /// Destroys the old buttons and creates one per usable entry, in list order. Entries without a
    /// prefab are logged and skipped, as are entries with BeginQuantity of 0 or less. After the
    /// loop, free-entry quantities are zeroed.
    /// </summary>
    private void RebuildItemButtons () { // Пересоздать кнопки предметов
        if (OnRightSide) {
            DividerNearItems = CYEIngameUI.Get ().DividerBeforeRightItems;
        } else {
            DividerNearItems = CYEIngameUI.Get ().DividerAfterLeftItems;
        }
        // The divider starts hidden and is shown again only once a button is created.
        if (DividerNearItems) {
            DividerNearItems.SetActive (false);
        }
        foreach (GameObject obj in ItemsButtons) {
            Destroy (obj);
        }
        ItemsButtons.Clear ();
        if (AvailableItemsInBattle.Count > 0) {
            int ItemsCountInBar = 0;
            for (int i = 0; i < AvailableItemsInBattle.Count; i++) {
                if (AvailableItemsInBattle [i].ItemPrefab == null) {
                    Debug.LogError ("No AvailableItemsInBattle Prefab on Element " + i);
                    continue;
                }

                if (AvailableItemsInBattle [i].BeginQuantity <= 0) {
                    continue;
                }
                int ItemQuantity = 0;
                int MaxQuantityToUsePerBattle = -1;
                Sprite TempImageSprite = null;
                // Sums save and free amounts for this prefab. The count shown on the button is
                // clamped to this sum below.
                foreach (CYEItemInfoData item in ItemsQuantityForPlayer) {
                    if (item.ItemPrefab == AvailableItemsInBattle [i].ItemPrefab) {
                        ItemQuantity += item.State.Quantity;
                    }
                }
                if (AvailableItemsInBattle [i].ItemPrefab && AvailableItemsInBattle [i].ItemPrefab.GetComponent<CYEItem> ()) {
                    var ItemComp = AvailableItemsInBattle [i].ItemPrefab.GetComponent<CYEItem> ();
                    TempImageSprite = ItemComp.ItemSprite;
                    if (MaxQuantityToUsePerBattle < 0) {
                        MaxQuantityToUsePerBattle = 0;
                    }
                    MaxQuantityToUsePerBattle = ItemComp.MaxQuantityToUsePerBattle;
                }
                // After Start, free entries hold only the newest grants, so their sum can fall
                // below the count already reached. Example: an earlier grant of 2 plus a new grant
                // of 1 gives BeginQuantity 3 but a sum of 1. max(1,3)=3 keeps the clamp below from
                // dropping the count to 1.
                if (WasReadingFromSave) {
                    ItemQuantity = Mathf.Max (ItemQuantity, AvailableItemsInBattle [i].BeginQuantity);
                }
                if (ItemQuantity <= 0) {
                    continue;
                }
                // The check comes after the skips, so only entries that would get a button count
                // toward MaxItemsInBar.
                ItemsCountInBar++;
                if (ItemsCountInBar > MaxItemsInBar) {
                    break;
                }

                GameObject Temp = Instantiate (InventoryItemPrefab) as GameObject;

                // The divider is shown only while this bar's object is active, so a hidden player
                // 2 bar does not bring its divider back.
                if (GameObjectExtensions.GetActive(gameObject)) {
                    DividerNearItems.SetActive (true);
                }

                if (Temp) {
                    ItemsButtons.Add (Temp);

                    Temp.transform.SetParent (transform, false);
                    // Each new button goes before the earlier ones, so the hierarchy order is the
                    // reverse of list order. UpdateGamePadIcons and the number-key hotkeys both
                    // follow this order.
                    Temp.transform.SetAsFirstSibling ();

                    if (!OnRightSide) {
                        // Справа на лево наьравленый (Пример: x = 629,2 > x = -629,2)
                        ((RectTransform)Temp.transform).anchorMin = new Vector2(0, ((RectTransform)Temp.transform).anchorMin.y);
                        ((RectTransform)Temp.transform).anchorMax = new Vector2(0, ((RectTransform)Temp.transform).anchorMax.y);
                        ((RectTransform)Temp.transform).anchoredPosition = new Vector2(-((RectTransform)Temp.transform).anchoredPosition.x, ((RectTransform)Temp.transform).anchoredPosition.y);
                    }

                    CYEInventoryItemController TempController = Temp.GetComponent<CYEInventoryItemController> ();
                    if (TempController) {
                        TempController.SetItemsController (this);
                        // The battle count is cut to the player's total and then to the per-battle
                        // limit. The button is then set up with that final count.
                        AvailableItemsInBattle [i].BeginQuantity = Mathf.Min (AvailableItemsInBattle [i].BeginQuantity, ItemQuantity);
                        if (MaxQuantityToUsePerBattle >= 0) {
                            AvailableItemsInBattle [i].BeginQuantity = Mathf.Min (AvailableItemsInBattle [i].BeginQuantity, MaxQuantityToUsePerBattle);
                        }

                        TempController.Ini (AvailableItemsInBattle [i].ItemPrefab, TempImageSprite, AvailableItemsInBattle [i].BeginQuantity);
                    }
                    // In a network game, buttons on a bar that does not belong to the leading
                    // player are hidden.
                    if (CYENetArmyController.Get ()) {
                        if (OwnerPlayer != CYEWorldController.Get ().GetLeadingPlayer ()) {
                            TempController.gameObject.SetActive (false);
                        }
                    }

                    // Bars for any player other than GAME_SITE_PLAYER get the blue button sprite
                    // and sprite states.
                    if (OwnerPlayer != CYEWorldController.GAME_SITE_PLAYER) {
                        Image TempImage = Temp.GetComponent<Image> ();
                        if (TempImage) {
                            TempImage.sprite = CYEIngameUI.Get ().BlueItemInventoryButtonSprite;
                        }

                        Button TempButton = Temp.GetComponent<Button> ();
                        if (TempButton) {
                            TempButton.spriteState = CYEIngameUI.Get ().BlueItemInventoryButtonSpriteState;
                        }
                    }
                }
            }

            // Free amounts have now gone into BeginQuantity, so zeroing them keeps
            // UpdateItemsQuantity from adding them again on the next rebuild. Save entries keep
            // their campaign quantity.
            foreach (CYEItemInfoData item in ItemsQuantityForPlayer) {
                if (!item.IsItemFromSave) {
                    item.State.Quantity = 0;
                }
            }
        }

        // В сетевой игре разделители отключается во Start
        if (CYENetArmyController.Get () && CYEIngameUI.Get().DividerAfterLeftItems) {
            CYEIngameUI.Get ().DividerAfterLeftItems.SetActive (false);
        }
    }

    public void SetItemData () {
    }

    /// <summary>
    /// Places the selected item on a click. Nothing happens while time is paused, after the game
    /// ends or without the game panel. Placement also needs a selection with stock, the floating
    /// icon, a tile at the snapped position, CanBePlaced from the last move, and a pointer that is
    /// not over UI.
    /// </summary>
    public void OnClickBegin (Vector3 worldPos) { // Клик по экрану
        if (Time.timeScale <= 0) {
            return;
        }

        if (CYEWorldController.Get() && CYEWorldController.Get().FinishedGame) { // Если игра окончена
            return;
        }

        if (!CYEIngameUI.Get() || !CYEIngameUI.Get().IsGamePanelActive()) { // В редакторе с темальными уровнями
            return;
        }

        WorldPos = worldPos;
        WorldPos.z = 0;

        if (CurrentSelectedItem && MouseHandledItem && CurrentSelectedItem.AvailableCount > 0) {
            Vector3 SourceTilePos = CYEWorldController.Get().SnapToEveryTile(WorldPos);
            CYETileController TileController = CYEWorldController.Get().GetTileControllerAt(SourceTilePos);

            if (TileController && CanBePlaced && !IsPointerOverGameObject) {
                GameObject ItemPrefabTemp = null;
                foreach (CYEAvailableItemInfoData SupportedItem in AvailableItemsInBattle) {
                    if (SupportedItem.ItemPrefab) {
                        // An entry matches the selection by prefab reference or by prefab name. A
                        // missing prefab here is logged as an error instead of spawning.
                        if (SupportedItem.ItemPrefab == CurrentSelectedItem.ItemPrefab || SupportedItem.ItemPrefab.name.Equals(CurrentSelectedItem.GetItemName())) {
                            ItemPrefabTemp = SupportedItem.ItemPrefab;
                            break;
                        }
                    }
                }

                if (ItemPrefabTemp) {
                    bool ItemPassed = false;
                    bool AnotherInventoryItemCanBePassed = false;
                    foreach (CYEAvailableItemInfoData item in AvailableItemsInBattle) {
                        if (item != null && item.ItemPrefab && item.ItemPrefab == CurrentSelectedItem.ItemPrefab) {
                            // ItemPassed limits each click to a single spawn, even when several
                            // entries share the prefab.
                            if (!ItemPassed && item.BeginQuantity > 0) {
                                // Stays 0 offline. Online, the next network id for this player is
                                // taken before spawning, so the local object and the sent command
                                // share it.
                                int tempNetIdForItem = 0;

                                if (CYENetArmyController.Get()) {
                                    tempNetIdForItem = CYENetArmyController.Get().GetNextItemNetId(OwnerPlayer);
                                }

                                GameObject SpawnedObject = SpawnItem(item.ItemPrefab.name, TileController, OwnerPlayer, tempNetIdForItem);

                                if (SpawnedObject) {
                                    CYEItem ItemSpawned = SpawnedObject.GetComponent<CYEItem>();
                                    if (ItemSpawned) {
                                        ItemSpawned.StartPos = WorldPos;
                                    }
                                }

                                if (CYENetArmyController.Get()) {

                                    CYEDummyItemController DummyCont = SpawnedObject.GetComponent<CYEDummyItemController>();
                                    // -2 is sent when the spawned object has no dummy controller
                                    // with a squad. Otherwise one new squad id is written to the
                                    // squad, the dummy, and the network message.
                                    int squadNetId = -2;
                                    if (DummyCont && DummyCont.GetMySquad()) {
                                        squadNetId = DummyCont.MySquad.NetID = DummyCont.MySquadNetId = CYENetArmyController.Get().GetNextSquadNetId(OwnerPlayer);
                                    }
                                    CYENetArmyController.Get().UseItem(item.ItemPrefab.name, TileController, OwnerPlayer, WorldPos, tempNetIdForItem, squadNetId);
                                }

                                bool decrementCurrentSelectedItemCount = true;

                                // A portal consumes stock only once it finds a pair. The first
                                // portal of a pair is placed without reducing any count, and the
                                // selection stays active.
                                CYEPortalItemController PortalController = SpawnedObject.GetComponent<CYEPortalItemController>();
                                if (PortalController) {
                                    PortalController.HandledItem = MouseHandledItem.gameObject;
                                    PortalController.UpdatePair();
                                    decrementCurrentSelectedItemCount = false;
                                    if (PortalController.PairedPortal) {
                                        decrementCurrentSelectedItemCount = true;
                                    }
                                }

                                // The button count and the battle count drop together, so both
                                // stay in step.
                                if (decrementCurrentSelectedItemCount) {
                                    CurrentSelectedItem.AvailableCount--;
                                    item.BeginQuantity--;

                                    ItemPassed = true;
                                    if (item.BeginQuantity > 0) {
                                        AnotherInventoryItemCanBePassed = true;
                                    }
                                }
                            }
                        }
                    }
                    if (ItemPassed) {
                        CurrentSelectedItem.SetCount(CurrentSelectedItem.AvailableCount);
                        // The selection is kept for another placement only if stock remains and
                        // Left Ctrl is held. Otherwise it is cleared and the player goes back to
                        // game input.
                        if (!AnotherInventoryItemCanBePassed || !Input.GetKey (KeyCode.LeftControl)) {
                            CurrentSelectedItem = null;
                            DisableInputMode ();
                        }
                    }

                } else {
                    Debug.LogError(OwnerPlayer + " :: No Item Prefab for " + CurrentSelectedItem.GetItemType() + " (" + CurrentSelectedItem.GetItemName() + ")");
                }
            }
        }
    }

    /// <summary>
    /// Takes the first available entry whose prefab name equals itemName, and creates it at the
    /// tile's position with the prefab's rotation under ItemsRoot. Owner and network id are set on
    /// its CYEItem. The player parameter can differ from OwnerPlayer, since it is written straight
    /// to the item.
    /// </summary>
    public GameObject SpawnItem(string itemName, CYETileController destTile, CYE_PLAYER player, int netId = 0) {
        GameObject ItemPrefab = null;
        foreach (CYEAvailableItemInfoData supportedItem in AvailableItemsInBattle) {
            if (supportedItem.ItemPrefab && supportedItem.ItemPrefab.name.Equals(itemName)) {
                ItemPrefab = supportedItem.ItemPrefab;
                break;
            }
        }

        GameObject Temp = Instantiate (ItemPrefab, destTile.transform.position, ItemPrefab.transform.rotation) as GameObject;

        Temp.transform.SetParent (ItemsRoot.transform);
        LastSpawnedItem = CurrentSelectedItem;
        CYEItem CurrentItem = Temp.GetComponent<CYEItem> ();
        CurrentItem.OwnerPlayer = player;
        CurrentItem.NetID = netId;
        
        // Achievement counters move only for the leading player's helper items, and only when the
        // achievement system exists.
        if (AchieveThat.Get() && player == CYEWorldController.Get().GetLeadingPlayer()) {
            if (CurrentItem.HelperDummy) {
                AchieveThat.Get ().Achievements.Increment ("PLAYING_DIRTY", 1);
            }
            if (CurrentItem.HelperBooze) {
                AchieveThat.Get ().Achievements.Increment ("CHARLIE_SHEEN", 1);
            }
        }
        return Temp;
    }

    /// <summary>
    /// Decides whether the selected item may go on the tile. It reads CurrentSelectedItem before
    /// checking it for null, so callers must have a selection; OnClickMove and LateUpdate both
    /// check first. The later rules below can only turn a true result false.
    /// </summary>
    private bool ChackCanPutOnTile(CYETileController tile) {
        bool TempCanBePlaced = false;

        bool HasMyHostileSquad = false;
        bool HasMySquad = false;
        // The squad scan runs only for items tied to squads. Squads whose active plus inactive HP
        // sum is 0 or less are ignored, so a squad at 0 and 0 counts as neither own nor hostile.
        if (CurrentSelectedItem.OnlyOnMySquad || CurrentSelectedItem.OnlyOnMyTilesOrSquad) {
            foreach (CYESquadController squad in tile.SquadsList) {
                if (squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue <= 0) {
                    continue;
                } else if (squad.Player == OwnerPlayer) {
                    HasMySquad = true;
                } else if (squad.Player != OwnerPlayer) {
                    HasMyHostileSquad = true;
                }
            }
        }

        if (CurrentSelectedItem && tile) {
            // Ownership passes if the item has no own-tile rule, if the tile belongs to the owner,
            // or if the item allows own tiles or squads and a living own squad stands there.
            if (!CurrentSelectedItem.OnlyOnMyTiles || tile.Player == OwnerPlayer || (CurrentSelectedItem.OnlyOnMyTilesOrSquad && HasMySquad)) {
                bool HasAnySquad = false;
                CYEBuildingController Building = tile.BuildingOnTile;
                if (CurrentSelectedItem.CanBePlacedOnBuilding || !Building) {
                    // Building-only items need a building whose name contains BuildingsType. An
                    // empty BuildingsType accepts any building.
                    if (CurrentSelectedItem.OnlyForBuildings && CurrentSelectedItem.CanBePlacedOnBuilding) {
                        if (Building) {
                            if (CurrentSelectedItem.BuildingsType.Length <= 0 || Building.name.Contains(CurrentSelectedItem.BuildingsType)) {
                                TempCanBePlaced = true;
                            }
                        }
                    } else {
                        List<CYESquadController> squadList = tile.SquadsList;
                        HasAnySquad = squadList.Count > 0;
                        // Other items need an enterable tile, plus either permission to sit on a
                        // bare tile or any squad present. At this step, squads count regardless of
                        // HP.
                        TempCanBePlaced = tile.Enterable && (CurrentSelectedItem.CanBePlacedOnTile || HasAnySquad);
                    }
                    // Items allowed on bare tiles but not on squads are blocked by any squad.
                    if (HasAnySquad && !CurrentSelectedItem.CanBePlacedOnSquad && CurrentSelectedItem.CanBePlacedOnTile) {
                        TempCanBePlaced = false;
                    }
                    if (!CurrentSelectedItem.CanBePlacedOnResources && tile.ResourceOnTile) {
                        TempCanBePlaced = false;
                    }
                    if (CurrentSelectedItem.CanBePlacedOnSquad) {
                        foreach (CYESquadController squad in tile.SquadsList) {
                            // Squad-targeting items are blocked by any neutral squad. They are
                            // also blocked by an own squad unless CanBePlacedOnMySquad is set.
                            if (squad.Player == CYE_PLAYER.NONE || (!CurrentSelectedItem.CanBePlacedOnMySquad && squad.Player == OwnerPlayer)) {
                                TempCanBePlaced = false;
                                break;
                            }
                        }
                    }
                }
            }
        }

        // OnlyOnMySquad needs a living own squad found by the scan above.
        if (TempCanBePlaced && CurrentSelectedItem.OnlyOnMySquad && !HasMySquad) {
            TempCanBePlaced = false;
        }

        // Unless stacking is allowed, an item of the same type already placed there by the same
        // owner blocks the tile.
        if (TempCanBePlaced && !CurrentSelectedItem.CanBePlacedOnExist) {
            List<CYEItem> temp = CYEWorldController.Get().GetItemsAt(tile.transform.position);
            if (temp != null && temp.Count > 0) {
                foreach (CYEItem item in temp) {
                    if (item && item.OwnerPlayer == OwnerPlayer && item.NameID == CurrentSelectedItem.GetItemType()) {
                        TempCanBePlaced = false;
                        break;
                    }
                }
            }
        }

        // Any squad on the tile that lists this item type in ExcludedItems rejects it. An empty
        // item type skips this check.
        if (TempCanBePlaced && CurrentSelectedItem.GetItemType() != string.Empty) {
            List<CYESquadController> squadList = tile.SquadsList;
            foreach (CYESquadController squad in squadList) {
                if (squad.ExcludedItems.Length > 0 && squad.ExcludedItems.Contains(CurrentSelectedItem.GetItemType())) {
                    TempCanBePlaced = false;
                    break;
                }
            }
        }

        return TempCanBePlaced;
    }

    /// <summary>
    /// Updates the placement check and the floating icon on every pointer move. CanBePlaced is
    /// reset first, so it becomes true only when the pointer is not over UI, a tile exists at the
    /// snapped position and WorldPos lies inside GlobalBounds.
    /// </summary>
    public void OnClickMove(Vector3 worldPos) {
        MousePos = Camera.main.WorldToScreenPoint(worldPos);
        WorldPos = worldPos;
        WorldPos.z = 0;
        CanBePlaced = false;

        if (IsPointerOverGameObject) {
            CanBePlaced = false;
        }

        if (CurrentSelectedItem && MouseHandledItem && CurrentSelectedItem.AvailableCount > 0) {
            if (!IsPointerOverGameObject) {
                Vector3 Temp = CYEWorldController.Get().SnapToEveryTile(WorldPos);
                CYETileController TileController = CYEWorldController.Get().GetTileControllerAt (Temp);

                if (TileController && CYEWorldController.Get().GlobalBounds.Contains(WorldPos)) {
                    CanBePlaced = ChackCanPutOnTile(TileController);
                }
            }

            Button TempButton = MouseHandledItem.gameObject.GetComponent<Button>();
            ColorBlock TempColor = TempButton.colors;
            CYEInventoryItemController TempController = MouseHandledItem.GetComponent<CYEInventoryItemController> ();
            // A valid tile shows the icon opaque white and makes the button non-interactable. An
            // invalid one tints the icon to half-transparent red and makes it interactable again.
            if (CanBePlaced) {
                TempColor.disabledColor = new Color(1f, 1f, 1f, 1f);
                TempController.ItemImageElement.color = TempColor.disabledColor;
                Selectable TempSelectable = MouseHandledItem.gameObject.GetComponent<Selectable>();
                TempSelectable.interactable = false;
            } else {
                TempColor.disabledColor = new Color(1f, 0.5f, 0.5f, 0.5f);
                TempController.ItemImageElement.color = TempColor.disabledColor;
                Selectable TempSelectable = MouseHandledItem.gameObject.GetComponent<Selectable>();
                TempSelectable.interactable = true;
            }
            TempButton.colors = TempColor;
        }

        // The icon is created the first time the pointer moves with a selection. It goes under the
        // top bar, set up with count 1 and the large sprite, with its button background hidden.
        // Its count texts are destroyed and AvailableCount set to 0, so it shows only the picture.
        if (CurrentSelectedItem && !MouseHandledItem && InventoryItemPrefab) {
            MouseHandledItem = Instantiate (InventoryItemPrefab, MousePos, InventoryItemPrefab.transform.rotation) as GameObject;

            if (MouseHandledItem) {
                MouseHandledItem.transform.SetParent (CYEIngameUI.Get ().TopBar.transform, false);
                CYEInventoryItemController TempController = MouseHandledItem.GetComponent<CYEInventoryItemController> ();
                TempController.SetItemsController (this);
                TempController.Ini (CurrentSelectedItem.ItemPrefab, null, 1);
                TempController.SetItemSprite (CurrentSelectedItem.GetItemBigSprite ());
                Button TempButton = MouseHandledItem.gameObject.GetComponent<Button>();
                TempButton.image.enabled = false;

                MouseHandledItem.AddComponent<CYEGraphicIgnoreRaycast> ();
                // destroy txt of items
                Text[] allText = MouseHandledItem.GetComponentsInChildren<Text> ();
                foreach (Text txt in allText) {
                    if (txt.name == "ItemCount" || txt.name == "ItemAllCount") {
                        Destroy (txt);
                    }
                }
                MouseHandledItem.GetComponent<CYEInventoryItemController>().AvailableCount = 0;
            }
        }

        if (MouseHandledItem) {
            CYEInventoryItemController TempController = MouseHandledItem.GetComponent<CYEInventoryItemController>();
            // If the selection changed to another item type while the icon exists, it takes the
            // new sprite and name instead of being recreated.
            if (TempController && CurrentSelectedItem && MouseHandledItem && !TempController.GetItemType().Equals(CurrentSelectedItem.GetItemType())) {
                TempController.SetItemSprite(CurrentSelectedItem.GetItemBigSprite());
                TempController.SetName(CurrentSelectedItem.GetItemName());
            }
            MouseHandledItem.transform.position = MousePos;
        }
    }

    /// <summary>
    /// Walks the buttons from last created to first, which is hierarchy order, so
    /// PadButtonImages[0] goes to the first button in the bar, the same one number key 1 picks.
    /// Buttons without a prefab are skipped without using an index. Containers are only ever
    /// switched on here, never off.
    /// </summary>
    public void UpdateGamePadIcons(bool canShowIconContainers) {
        int k = 0; // Не сбрасывать, так как элемент может быть неактивным
        for (int i = ItemsButtons.Count - 1 ; i >= 0 ; i--) {
            GameObject ButtonObj = ItemsButtons [i];
            if(ButtonObj) {
                CYEInventoryItemController ContScript = ButtonObj.GetComponent<CYEInventoryItemController>();
                if (ContScript) {
                    if(ContScript.ItemPrefab) {
                        if (ContScript.PadButtonImage && k >= 0 && PadButtonImages != null && k < PadButtonImages.Length && PadButtonImages.Length > 0 && PadButtonImages[k]) {
                            ContScript.PadButtonImage.sprite = PadButtonImages [k];
                        }
                        if (canShowIconContainers && ContScript.PadButtonImageContainer) {
                            if (!ContScript.PadButtonImageContainer.GetActive()) {
                                ContScript.PadButtonImageContainer.SetActive(true);
                            }
                        }
                        k++;
                    }
                }
            }
        }
    }

    void Update () {

        int IndexInventoryItemController = -1;

        // Keys 1 to 3 map to indexes 0 to 2, and only the first key found down in a frame counts.
        if (Input.GetKeyDown(KeyCode.Alpha1)) {
            IndexInventoryItemController = 0;
        } else if (Input.GetKeyDown(KeyCode.Alpha2)) {
            IndexInventoryItemController = 1;
        } else if (Input.GetKeyDown(KeyCode.Alpha3)) {
            IndexInventoryItemController = 2;
        }

        // Hotkeys work only for the leading player, outside story maps, while unpaused and with
        // the game panel active. The index selects among the active child controllers of that
        // player's bar, in hierarchy order.
        if (IndexInventoryItemController >= 0 && OwnerPlayer == CYEWorldController.Get().GetLeadingPlayer() && !CYEWorldController.IsStoryMap && Time.timeScale > 0 && CYEIngameUI.Get() && CYEIngameUI.Get().IsGamePanelActive()) {
            CYEItemsController ItemsContLeft = CYEIngameUI.Get().GetItemsControllerForPlayer(OwnerPlayer);
            if (ItemsContLeft && ItemsContLeft.isActiveAndEnabled) { 
                CYEInventoryItemController[] Controllers = ItemsContLeft.GetComponentsInChildren<CYEInventoryItemController>();
                if (Controllers != null && IndexInventoryItemController < Controllers.Length) {
                    Controllers[IndexInventoryItemController].OnClick();
                }
            }
        } else if (CurrentSelectedItem) { 
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1)) {
                CurrentSelectedItem.OnClick();
            }
        }

        if (MyLayoutElement) {
            if (transform.childCount <= 0) {
                if (!MyLayoutElement.ignoreLayout) {
                    MyLayoutElement.ignoreLayout = true;
                }
            } else {
                if (MyLayoutElement.ignoreLayout) {
                    MyLayoutElement.ignoreLayout = false;
                }
            }
        }

        // Stock used up clears the selection automatically.
        if (CurrentSelectedItem && CurrentSelectedItem.AvailableCount <= 0) {
            CurrentSelectedItem = null;
        }

        // Runs on every frame with no selection, so the icon is removed and item input mode is
        // left even when the selection was cleared elsewhere.
        if (CurrentSelectedItem == null) {
            if (MouseHandledItem) {
                Destroy(MouseHandledItem);
                MouseHandledItem = null;
            }
            DisableInputMode();
        }

        if (AllInventoryItemControllers == null || AllInventoryItemControllers.Length <= 0) {
            AllInventoryItemControllers = gameObject.GetComponentsInChildren<CYEInventoryItemController> ();
        }

        if (AllInventoryItemControllers != null) {
            foreach (CYEInventoryItemController InventoryItemController in AllInventoryItemControllers) {
                if (!InventoryItemController) {
                    continue;
                }
                // -1 marks that no entry matched. Only buttons with at least one entry whose
                // NameID matches get a total. Example: matching amounts 0 and 2 show 2, while no
                // match leaves the display unchanged.
                int AllItemsQuantity = -1;
                foreach (CYEItemInfoData ItemInfoData in ItemsQuantityForPlayer) {
                    if (ItemInfoData != null && ItemInfoData.NameID == InventoryItemController.GetItemType()) {
                        if (AllItemsQuantity == -1) {
                            AllItemsQuantity = 0;
                        }
                        AllItemsQuantity += ItemInfoData.State.Quantity;
                    }
                }
                if (AllItemsQuantity >= 0) {
                    InventoryItemController.SetVisibleAllCount(AllItemsQuantity);
                }
            }
        }
    }

    /// <summary>
    /// While an item is selected, every enterable tile it cannot go on gets the unreachable
    /// darkening value. For mouse-and-keyboard input, the cursor is also told an item is being
    /// held.
    /// </summary>
    void LateUpdate () {
        if (CurrentSelectedItem) {
            foreach (CYETileController TileController in CYEWorldController.Get().AllTiles) {
                if (!ChackCanPutOnTile(TileController)) {
                    if (TileController.Enterable) {
                        TileController.DestTileBlackout = CYETileSubsidenceController.Get().UnachievableTileDarkening; // Потемнение ячейки, если шашку нельзя на нее положить
                    }
                }
            }

            if (InputMode != null) {
                if (InputMode.OwnerController != null) {
                    if (InputMode.OwnerController.GetType() == typeof(CYEMouseKeyboardInputController)) {
                        CYEMainConfig.Get().NotifyCursorHolding();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows one less than the real count, since one unit is in hand. For example, 3 available
    /// shows 2.
    /// </summary>
    void FixedUpdate () {
        if (CurrentSelectedItem) {
            CurrentSelectedItem.SetVisibleCount(CurrentSelectedItem.AvailableCount - 1);
        }
    }

    public void SetInputMode(CYEInputModeItems inputMode) {
        InputMode = inputMode;
    }

    /// <summary>
    /// All of the player's input controllers are set to NONE first, then only the owning controller
    /// enters ITEMS. Without an input mode, all of them stay in NONE.
    /// </summary>
    public void EnableInputMode() {
        CYEInputController.EnterModeForAllByPlayer(CYEINPUTMODE.NONE, OwnerPlayer);
        if (InputMode != null) {
            InputMode.OwnerController.EnterMode(CYEINPUTMODE.ITEMS);
        }
    }

    /// <summary>
    /// Update calls this on every frame with no selection, so GAME mode is entered only when the
    /// owning controller is in ITEMS, not over other modes.
    /// </summary>
    public void DisableInputMode() {
        CurrentSelectedItem = null;
        if (InputMode != null && InputMode.OwnerController.GetCurrentMode() == CYEINPUTMODE.ITEMS) {
            CYEInputController.EnterModeForAllByPlayer(CYEINPUTMODE.GAME, OwnerPlayer);
        }
    }

    /// <summary>
    /// Returns the live list, so changes by callers affect the counts this bar uses.
    /// </summary>
    public List<CYEItemInfoData> GetItemsQuantityForPlayer() {
        return ItemsQuantityForPlayer;
    }
}
