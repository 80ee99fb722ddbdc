/*
 * Controls one player's setup slot button, which opens a row of child CYESetupPhaseUISlot category
 * buttons. It mirrors its prefab, quantity, name and sprite onto a linked map
 * CYESetupSlotController or onto a CYEInventoryItemController on the same object. On Start, an
 * inventory-backed slot works out its allowed count and registers it by briefly becoming
 * CYEMainSetupPhaseController's CurrentSelectedSlot. A click toggles the row and makes this slot
 * current. LateUpdate hides the row once another slot is current, pins the button over its map
 * slot and keeps pad navigation in step with interactability.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CYESetupPhaseButtonsController : MonoBehaviour
{
    /// <summary>
    /// Overwritten in Start with the items controller's OwnerPlayer when one is found; clicks from
    /// any other player are ignored.
    /// </summary>
    public CYE_PLAYER Player = CYE_PLAYER.NONE;

    [HideInInspector]
    public CYEMainSetupPhaseController.CYESetupPhaseItemData AssignedSetupPhaseItemData = null;
    [HideInInspector]
    public CYESetupSlotController ConnectedSetupSlotControllerFromMap = null;
    [HideInInspector]
    public CYEInventoryItemController MyInventoryItemController = null;

    bool IsVisible = false;
    /// <summary>
    /// Kept in 0..999; without an inventory controller, a quantity of 0 frees the slot in
    /// LateUpdate.
    /// </summary>
    int Quantity = 0;
    GameObject AssignedPrefab = null;
    bool IsFree = true;
    Button MyButton = null;

    void Awake()
    {
        MyInventoryItemController = GetComponent<CYEInventoryItemController>();
        MyButton = GetComponent<Button>();
        SetVisibleChildrens(false);
    }
    
	void Start ()
    {
        if(MyInventoryItemController && MyInventoryItemController.MyItemsController)
        {
            Player = MyInventoryItemController.MyItemsController.OwnerPlayer;
        }

        // Runs only for inventory-backed slots while the setup phase panel is active.
        if (CYEMainSetupPhaseController.Get() && CYEMainSetupPhaseController.Get().SetupPhasePanel.GetActive() && MyInventoryItemController)
        {
            SetName(MyInventoryItemController.GetItemName());
            AssignNewPrefab(MyInventoryItemController.ItemPrefab);
            if (MyInventoryItemController.ItemPrefab && MyInventoryItemController.ItemPrefab.GetComponent<CYEItem>())
            {
                // First the max is raised to the item's per-battle limit, then both counts are
                // capped by the battle allowance, then AvailableCount is capped by the per-battle
                // limit. E.g. max 2, per-battle 5, allowance 3, AvailableCount 4: the max becomes
                // 5, then both become 3.
                MyInventoryItemController.MaxAvailableCount = Mathf.Max(MyInventoryItemController.MaxAvailableCount, MyInventoryItemController.ItemPrefab.GetComponent<CYEItem>().MaxQuantityToUsePerBattle);
            }
            if (MyInventoryItemController.MyItemsController)
            {
                foreach (CYEAvailableItemInfoData AvailableItemInfo in MyInventoryItemController.MyItemsController.AvailableItemsInBattle)
                {
                    // Only the first matching entry in AvailableItemsInBattle applies.
                    if(AvailableItemInfo != null && AvailableItemInfo.ItemPrefab == MyInventoryItemController.ItemPrefab)
                    {
                        MyInventoryItemController.AvailableCount = Mathf.Min(MyInventoryItemController.AvailableCount, AvailableItemInfo.MaxQuantity);
                        MyInventoryItemController.MaxAvailableCount = Mathf.Min(MyInventoryItemController.MaxAvailableCount, AvailableItemInfo.MaxQuantity);
                        break;
                    }
                }
            }
            if (MyInventoryItemController.ItemPrefab && MyInventoryItemController.ItemPrefab.GetComponent<CYEItem>())
            {
                MyInventoryItemController.AvailableCount = Mathf.Min(MyInventoryItemController.AvailableCount, MyInventoryItemController.ItemPrefab.GetComponent<CYEItem>().MaxQuantityToUsePerBattle);
            }
            SetQuantity(MyInventoryItemController.AvailableCount);
            // SetupSelectedSlot acts on CurrentSelectedSlot, so this slot is made current just for
            // the call and the selection is cleared afterwards.
            CYEMainSetupPhaseController.Get().CurrentSelectedSlot = this;
            CYEMainSetupPhaseController.Get().SetupSelectedSlot(MyInventoryItemController.ItemPrefab, 0);
            CYEMainSetupPhaseController.Get().CurrentSelectedSlot = null;
        }

        SetVisibleChildrens(false);
    }

    public void OnReadyClick()
    {
        CYEMainSetupPhaseController.Get().ReadyAndStart(true);
    }

    public void OnUISlotClick()
    {
        if(Player != CYEMainSetupPhaseController.Get().CurrentPlayer)
        {
            return;
        }
        IsVisible = !IsVisible;

        bool already_selected = false;
        // Clicking the slot that is already current always closes its row and leaves nothing
        // selected.
        if(CYEMainSetupPhaseController.Get().CurrentSelectedSlot == this)
        {
            already_selected = true;
            IsVisible = false;
        }

        // The selection is cleared before the row is shown, so only this slot can become current
        // below.
        CYEMainSetupPhaseController.Get().ClearCurrentSelection();

        // SetVisibleChildrens returns true only when it shows at least one button, so closing the
        // row never selects this slot.
        if (SetVisibleChildrens(IsVisible) && !already_selected)
        {
            CYEMainSetupPhaseController.Get().CurrentSelectedSlot = this;
            // A slot that already holds a shop item opens the choice box straight at that prefab's
            // category.
            if(AssignedSetupPhaseItemData != null && AssignedSetupPhaseItemData.ShopItemLink != null)
            {
                CYEMainSetupPhaseController.Get().ShowChoiceBox(CYEMainSetupPhaseController.Get().GetCategoryByObject(GetAssignedPrefab()));
            }
        }
    }

    void LateUpdate()
    {
        if (IsVisible && CYEMainSetupPhaseController.Get().CurrentSelectedSlot != this)
        {
            SetVisibleChildrens(false);
            return;
        }

        if (ConnectedSetupSlotControllerFromMap)
        {
            //Take map slot position send it to screen space position (so if camera moved, this slot will be in same location)
            Vector3 new_position = Camera.main.WorldToScreenPoint(ConnectedSetupSlotControllerFromMap.transform.position);
            new_position.z = this.transform.position.z; //Keep this slot order
            this.transform.position = new_position;
        }

        // Inventory-backed slots are never free; map-linked slots become free at quantity 0, which
        // drops their prefab and item data.
        IsFree = Quantity <= 0 && MyInventoryItemController == null;

        if (IsFree)
        {
            AssignedPrefab = null;
            AssignedSetupPhaseItemData = null;
        }

        // Marks the map slot as hovered while a pad controller exists and this button holds the
        // EventSystem selection.
        if (ConnectedSetupSlotControllerFromMap && EventSystem.current.currentSelectedGameObject == this.gameObject && CYEWorldController.Get().GetComponent<CYEPadController>())
        {
            ConnectedSetupSlotControllerFromMap.isHover = true;
        }
        bool IsPositionActive = true;
        // A map-linked button without an inventory controller is also navigable only while its map
        // slot is active in the hierarchy.
        if(!MyInventoryItemController && MyButton)
        {
            IsPositionActive = ConnectedSetupSlotControllerFromMap && ConnectedSetupSlotControllerFromMap.gameObject.activeInHierarchy;
        }

        if (MyButton)
        {
            // Navigation mode None stops pad navigation from landing on a button that can't be
            // used.
            if (MyButton.interactable && IsPositionActive)
            {
                Navigation MyNavigation = MyButton.navigation;
                MyNavigation.mode = Navigation.Mode.Automatic;
                MyButton.navigation = MyNavigation;
            }
            else
            {
                Navigation MyNavigation = MyButton.navigation;
                MyNavigation.mode = Navigation.Mode.None;
                MyButton.navigation = MyNavigation;
            }
        }
    }

    bool SetVisibleChildrens(bool value)
    {
        IsVisible = value;

        // Buildings and squads buttons show only when the player's inventory has a non-null list
        // for that category.
        bool buildings_section = false;
        bool squads_section = false;
        bool items_section = false;
        int max_items_in_bar = 0;        
        CYEItemsController MyItemsController = CYEIngameUI.Get().GetItemsControllerForPlayer(Player);
        if(MyItemsController)
        {
            max_items_in_bar = MyItemsController.MaxItemsInBar;
        }
        if(CYEMainSetupPhaseController.Get())
        {
            CYEMainSetupPhaseController.CYESetupPhaseInventory MyInventory = CYEMainSetupPhaseController.Get().GetInventoryForPlayer(Player);
            if(MyInventory != null)
            {
                buildings_section = MyInventory.GetItemsByCategory("buildings_category") != null;
                squads_section = MyInventory.GetItemsByCategory("squads_category") != null;
                var current_list = MyInventory.GetItemsByCategory("items_category");
                // The items button needs more items with TotalAvailableQuantity above 0 than fit
                // in the bar. E.g. with MaxItemsInBar 4 and 6 listed items, 5 available turns it
                // on and 4 leaves it off.
                if (current_list != null && current_list.Count > max_items_in_bar)
                {
                    int av_items_num = 0;
                    foreach(var item in current_list)
                    {
                        if(item != null && item.TotalAvailableQuantity > 0)
                        {
                            av_items_num++;
                        }
                    }
                    if(av_items_num > max_items_in_bar)
                    {
                        items_section = true;
                    }
                }                
            }
        }

        int available_slots = 0;
        GameObject first_available_slot = null;
        Transform[] ChildrintArray = gameObject.GetComponentsInChildren<Transform>(true);
        foreach (Transform ChildTransform in ChildrintArray)
        {
            // Only direct children carrying CYESetupPhaseUISlot count, and they are matched to
            // sections by the name substrings "Buildings", "Squads" and "Items".
            if(ChildTransform != transform && ChildTransform.parent == transform && ChildTransform.GetComponent<CYESetupPhaseUISlot>())
            {
                if((!buildings_section && ChildTransform.name.Contains("Buildings")) || (!squads_section && ChildTransform.name.Contains("Squads")) || (!items_section && ChildTransform.name.Contains("Items")))
                {
                    ChildTransform.gameObject.SetActive(false);
                    continue;
                }
                ChildTransform.gameObject.SetActive(value);
                if (value)
                {
                    // The first shown button gets the EventSystem selection; first_available_slot
                    // is overwritten on each pass, so afterwards it holds the last shown button.
                    if(first_available_slot == null)
                    {                        
                        Selectable MySelectable = ChildTransform.gameObject.GetComponent<Selectable>();
                        if (MySelectable)
                        {
                            MySelectable.Select();
                        }
                    }
                    first_available_slot = ChildTransform.gameObject;
                    available_slots++;
                }
            }
        }

        // With exactly one category available, its choice box opens at once without a second
        // click.
        if (available_slots == 1)
        {
            CYESetupPhaseUISlot MySetupPhaseUISlot = first_available_slot.GetComponent<CYESetupPhaseUISlot>();
            if (MySetupPhaseUISlot)
            {
                MySetupPhaseUISlot.OnClick();
            }
        }

        if(first_available_slot)
        {
            return true;
        }
        return false;
    }

    public void AssignNewPrefab(GameObject new_prefab)
    {
        AssignedPrefab = new_prefab;
        if (ConnectedSetupSlotControllerFromMap)
        {
            ConnectedSetupSlotControllerFromMap.AssignNewPrefab(new_prefab);
        }

        // An inventory-backed slot given a different CYEItem prefab re-initialises its inventory
        // controller with the current Quantity.
        if (new_prefab && MyInventoryItemController && new_prefab.GetComponent<CYEItem>() && new_prefab != MyInventoryItemController.ItemPrefab)
        {
            MyInventoryItemController.Ini(new_prefab, null, Quantity);
        }
    }

    public GameObject GetAssignedPrefab()
    {
        return AssignedPrefab;
    }

    public void SetQuantity(int new_count)
    {
        // Only the local copy is clamped here; the map slot clamps to the same 0..999 itself, and
        // the inventory controller gets new_count unchanged.
        Quantity = Mathf.Clamp(new_count, 0, 999);
        if (ConnectedSetupSlotControllerFromMap)
        {
            ConnectedSetupSlotControllerFromMap.SetQuantity(new_count);
        }
        if(MyInventoryItemController)
        {
            MyInventoryItemController.SetCount(new_count);
        }
    }

    public int GetQuantity()
    {
        return Quantity;
    }

    /// <summary>
    /// The name and sprite are not stored here; they only reach the map slot.
    /// </summary>
    public void SetName(string new_name)
    {
        if (ConnectedSetupSlotControllerFromMap)
        {
            ConnectedSetupSlotControllerFromMap.SetName(new_name);
        }
    }

    public void SetNewSprite(Sprite new_sprite)
    {
        if (ConnectedSetupSlotControllerFromMap)
        {
            ConnectedSetupSlotControllerFromMap.SetNewSprite(new_sprite);
        }
    }
}
