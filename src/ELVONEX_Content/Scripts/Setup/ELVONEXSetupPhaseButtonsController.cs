using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ELVONEXSetupPhaseButtonsController : MonoBehaviour
{
    public ELVONEX_PLAYER Player = ELVONEX_PLAYER.NONE;

    [HideInInspector]
    public ELVONEXMainSetupPhaseController.ELVONEXSetupPhaseItemData AssignedSetupPhaseItemData = null;
    [HideInInspector]
    public ELVONEXSetupSlotController ConnectedSetupSlotControllerFromMap = null;
    [HideInInspector]
    public ELVONEXInventoryItemController MyInventoryItemController = null;

    bool IsVisible = false;
    int Quantity = 0;
    GameObject AssignedPrefab = null;
    bool IsFree = true;
    Button MyButton = null;

    void Awake()
    {
        MyInventoryItemController = GetComponent<ELVONEXInventoryItemController>();
        MyButton = GetComponent<Button>();
        SetVisibleChildrens(false);
    }
    
	void Start ()
    {
        if(MyInventoryItemController && MyInventoryItemController.MyItemsController)
        {
            Player = MyInventoryItemController.MyItemsController.OwnerPlayer;
        }

        if (ELVONEXMainSetupPhaseController.Get() && ELVONEXMainSetupPhaseController.Get().SetupPhasePanel.GetActive() && MyInventoryItemController)
        {
            SetName(MyInventoryItemController.GetItemName());
            AssignNewPrefab(MyInventoryItemController.ItemPrefab);
            if (MyInventoryItemController.ItemPrefab && MyInventoryItemController.ItemPrefab.GetComponent<ELVONEXItem>())
            {
                MyInventoryItemController.MaxAvailableCount = Mathf.Max(MyInventoryItemController.MaxAvailableCount, MyInventoryItemController.ItemPrefab.GetComponent<ELVONEXItem>().MaxQuantityToUsePerBattle);
            }
            if (MyInventoryItemController.MyItemsController)
            {
                foreach (ELVONEXAvailableItemInfoData AvailableItemInfo in MyInventoryItemController.MyItemsController.AvailableItemsInBattle)
                {
                    if(AvailableItemInfo != null && AvailableItemInfo.ItemPrefab == MyInventoryItemController.ItemPrefab)
                    {
                        MyInventoryItemController.AvailableCount = Mathf.Min(MyInventoryItemController.AvailableCount, AvailableItemInfo.MaxQuantity);
                        MyInventoryItemController.MaxAvailableCount = Mathf.Min(MyInventoryItemController.MaxAvailableCount, AvailableItemInfo.MaxQuantity);
                        break;
                    }
                }
            }
            if (MyInventoryItemController.ItemPrefab && MyInventoryItemController.ItemPrefab.GetComponent<ELVONEXItem>())
            {
                MyInventoryItemController.AvailableCount = Mathf.Min(MyInventoryItemController.AvailableCount, MyInventoryItemController.ItemPrefab.GetComponent<ELVONEXItem>().MaxQuantityToUsePerBattle);
            }
            SetQuantity(MyInventoryItemController.AvailableCount);
            ELVONEXMainSetupPhaseController.Get().CurrentSelectedSlot = this;
            ELVONEXMainSetupPhaseController.Get().SetupSelectedSlot(MyInventoryItemController.ItemPrefab, 0);
            ELVONEXMainSetupPhaseController.Get().CurrentSelectedSlot = null;
        }

        SetVisibleChildrens(false);
    }

    public void OnReadyClick()
    {
        ELVONEXMainSetupPhaseController.Get().ReadyAndStart(true);
    }

    public void OnUISlotClick()
    {
        if(Player != ELVONEXMainSetupPhaseController.Get().CurrentPlayer)
        {
            return;
        }
        IsVisible = !IsVisible;

        bool already_selected = false;
        if(ELVONEXMainSetupPhaseController.Get().CurrentSelectedSlot == this)
        {
            already_selected = true;
            IsVisible = false;
        }

        ELVONEXMainSetupPhaseController.Get().ClearCurrentSelection();

        if (SetVisibleChildrens(IsVisible) && !already_selected)
        {
            ELVONEXMainSetupPhaseController.Get().CurrentSelectedSlot = this;
            if(AssignedSetupPhaseItemData != null && AssignedSetupPhaseItemData.ShopItemLink != null)
            {
                ELVONEXMainSetupPhaseController.Get().ShowChoiceBox(ELVONEXMainSetupPhaseController.Get().GetCategoryByObject(GetAssignedPrefab()));
            }
        }
    }

    void LateUpdate()
    {
        if (IsVisible && ELVONEXMainSetupPhaseController.Get().CurrentSelectedSlot != this)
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

        IsFree = Quantity <= 0 && MyInventoryItemController == null;

        if (IsFree)
        {
            AssignedPrefab = null;
            AssignedSetupPhaseItemData = null;
        }

        if (ConnectedSetupSlotControllerFromMap && EventSystem.current.currentSelectedGameObject == this.gameObject && ELVONEXWorldController.Get().GetComponent<ELVONEXPadController>())
        {
            ConnectedSetupSlotControllerFromMap.isHover = true;
        }
        bool IsPositionActive = true;
        if(!MyInventoryItemController && MyButton)
        {
            IsPositionActive = ConnectedSetupSlotControllerFromMap && ConnectedSetupSlotControllerFromMap.gameObject.activeInHierarchy;
        }

        if (MyButton)
        {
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

        bool buildings_section = false;
        bool squads_section = false;
        bool items_section = false;
        int max_items_in_bar = 0;        
        ELVONEXItemsController MyItemsController = ELVONEXIngameUI.Get().GetItemsControllerForPlayer(Player);
        if(MyItemsController)
        {
            max_items_in_bar = MyItemsController.MaxItemsInBar;
        }
        if(ELVONEXMainSetupPhaseController.Get())
        {
            ELVONEXMainSetupPhaseController.ELVONEXSetupPhaseInventory MyInventory = ELVONEXMainSetupPhaseController.Get().GetInventoryForPlayer(Player);
            if(MyInventory != null)
            {
                buildings_section = MyInventory.GetItemsByCategory("buildings_category") != null;
                squads_section = MyInventory.GetItemsByCategory("squads_category") != null;
                var current_list = MyInventory.GetItemsByCategory("items_category");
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
            if(ChildTransform != transform && ChildTransform.parent == transform && ChildTransform.GetComponent<ELVONEXSetupPhaseUISlot>())
            {
                if((!buildings_section && ChildTransform.name.Contains("Buildings")) || (!squads_section && ChildTransform.name.Contains("Squads")) || (!items_section && ChildTransform.name.Contains("Items")))
                {
                    ChildTransform.gameObject.SetActive(false);
                    continue;
                }
                ChildTransform.gameObject.SetActive(value);
                if (value)
                {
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

        if (available_slots == 1)
        {
            ELVONEXSetupPhaseUISlot MySetupPhaseUISlot = first_available_slot.GetComponent<ELVONEXSetupPhaseUISlot>();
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

        if (new_prefab && MyInventoryItemController && new_prefab.GetComponent<ELVONEXItem>() && new_prefab != MyInventoryItemController.ItemPrefab)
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
