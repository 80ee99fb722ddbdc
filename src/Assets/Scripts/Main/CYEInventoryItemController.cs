/*
 * Holds one inventory slot's state and shows it. Ini binds an item prefab, reads its CYEItem
 * component and sets the sprite, name and count. The placement properties then read their rules
 * from that component. Each Update rewrites the shown count from AvailableCount unless this slot
 * is the controller's current selection. OnClick either hands the click to the setup-phase slot
 * logic or toggles selection and input mode on the CYEItemsController set through
 * SetItemsController, which must be set first or clicks are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

// One item button of a player's inventory bar: which item prefab it holds, how many are left,
// and its texts and images. A click selects the item in the owning CYEItemsController.
public class CYEInventoryItemController : MonoBehaviour
{
    public Image ItemImageElement;
    public Image PadButtonImage;
    public GameObject PadButtonImageContainer;

    [HideInInspector]
    public GameObject ItemPrefab;
    [HideInInspector]
    public int AvailableCount = 0;
    [HideInInspector]
    public int MaxAvailableCount = 0;

    private CYEItemsController ItemsController;
    private CYEItem MyItem;
    private Text ItemCountText;
    private Text ItemAllCountText;
    private Text ItemNameText;

    public CYEItemsController MyItemsController
    {
        get { return ItemsController; }
    }

    // Placement rules, from the item prefab
    public bool CanBePlacedOnTile { get { return MyItem && MyItem.CanBePlacedOnTile; } }
    public bool CanBePlacedOnSquad { get { return MyItem && MyItem.CanBePlacedOnSquad; } }
    public bool CanBePlacedOnMySquad { get { return MyItem && MyItem.CanBePlacedOnMySquad; } }
    public bool CanBePlacedOnBuilding { get { return MyItem && MyItem.CanBePlacedOnBuilding; } }
    public bool CanBePlacedOnResources { get { return MyItem && MyItem.CanBePlacedOnResources; } }
    public bool CanBePlacedOnExist { get { return MyItem && MyItem.CanBePlacedOnExist; } }
    public bool OnlyForBuildings { get { return MyItem && MyItem.OnlyForBuildings; } }
    /// <summary>
    /// Never returns null: if there is no item, or it has no type, this gives an empty string.
    /// </summary>
    public string BuildingsType { get { return (MyItem && MyItem.BuildingsType != null) ? MyItem.BuildingsType : string.Empty; } }
    public bool OnlyOnMyTiles { get { return MyItem && MyItem.OnlyOnMyTiles; } }
    public bool OnlyOnMySquad { get { return MyItem && MyItem.OnlyOnMySquad; } }
    public bool OnlyOnMyTilesOrSquad { get { return MyItem && MyItem.OnlyOnMyTilesOrSquad; } }

    /// <summary>
    /// Finds the count, total-count and name texts among all children, inactive ones included, by
    /// their exact object names. Images and the container are looked up only when the inspector
    /// left them empty.
    /// </summary>
    void Awake()
    {
        foreach (Text text in GetComponentsInChildren<Text>(true))
        {
            if (text.name == "ItemCount")
            {
                ItemCountText = text;
            }
            else if (text.name == "ItemAllCount")
            {
                ItemAllCountText = text;
            }
            else if (text.name == "ItemName")
            {
                ItemNameText = text;
            }
        }

        if (!ItemImageElement || !PadButtonImage)
        {
            foreach (Image image in GetComponentsInChildren<Image>(true))
            {
                if (!ItemImageElement && image.name == "ItemImage")
                {
                    ItemImageElement = image;
                }
                else if (!PadButtonImage && image.name == "PadButtonImage")
                {
                    PadButtonImage = image;
                }
            }
        }

        if (!PadButtonImageContainer)
        {
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
            {
                if (child.name == "PadButtonImageContainer")
                {
                    PadButtonImageContainer = child.gameObject;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The selected slot is skipped, so a visible count set from elsewhere while it is selected
    /// stays on screen. Once another item is selected, the display goes back to AvailableCount.
    /// </summary>
    void Update()
    {
        if (ItemsController && ItemsController.CurrentSelectedItem != this)
        {
            SetVisibleCount(AvailableCount);
        }
    }

    public void SetItemsController(CYEItemsController itemsController)
    {
        ItemsController = itemsController;
    }

    /// <summary>
    /// If no sprite is passed, the item's own ItemSprite is used, and if there is none the image is
    /// left unchanged. The starting count also becomes MaxAvailableCount, and it goes through
    /// SetCount, so a negative count shows as 0.
    /// </summary>
    public void Ini(GameObject itemPrefab, Sprite itemSprite, int count)
    {
        ItemPrefab = itemPrefab;
        MyItem = itemPrefab ? itemPrefab.GetComponent<CYEItem>() : null;

        if (!itemSprite && MyItem)
        {
            itemSprite = MyItem.ItemSprite;
        }
        if (itemSprite)
        {
            SetItemSprite(itemSprite);
        }

        MaxAvailableCount = count;
        SetCount(count);
        SetName(GetItemName());
    }

    public void OnClick()
    {
        if (!ItemsController)
        {
            return;
        }

        // During the setup phase, before the game starts, the click goes only to a
        // CYESetupPhaseButtonsController on the same object and never changes selection.
        if (CYEMainSetupPhaseController.Get() && !CYEMainSetupPhaseController.Get().IsGameStarted)
        {
            CYESetupPhaseButtonsController setupButton = GetComponent<CYESetupPhaseButtonsController>();
            if (setupButton)
            {
                setupButton.OnUISlotClick();
            }
            return;
        }

        // Clicking the selected slot again turns input mode off. Another slot is selected only
        // when it has at least one item left, so clicks on empty slots do nothing.
        if (ItemsController.CurrentSelectedItem == this)
        {
            ItemsController.DisableInputMode();
        }
        else if (AvailableCount > 0)
        {
            ItemsController.CurrentSelectedItem = this;
            ItemsController.EnableInputMode();
        }
    }

    public string GetItemType()
    {
        if (MyItem && MyItem.NameID != null)
        {
            return MyItem.NameID;
        }
        return string.Empty;
    }

    public string GetItemName()
    {
        if (ItemPrefab)
        {
            return ItemPrefab.name;
        }
        return string.Empty;
    }

    /// <summary>
    /// Tries the shop's big icon for this prefab first, then the item's sprite, then whatever the
    /// slot's image shows now. It returns null only when all three are missing.
    /// </summary>
    public Sprite GetItemBigSprite()
    {
        if (CYEShopController.Get())
        {
            CYEShopItem shopItem = CYEShopController.Get().GetShopItemByPrefab(ItemPrefab);
            if (shopItem && shopItem.IconBig)
            {
                return shopItem.IconBig;
            }
        }
        if (MyItem)
        {
            return MyItem.ItemSprite;
        }
        return ItemImageElement ? ItemImageElement.sprite : null;
    }

    public void SetItemSprite(Sprite sprite)
    {
        if (ItemImageElement)
        {
            ItemImageElement.sprite = sprite;
        }
    }

    public void SetName(string newName)
    {
        if (ItemNameText)
        {
            ItemNameText.text = newName;
        }
    }

    /// <summary>
    /// Clamps the stored count at zero, so SetCount(-3) stores and shows 0.
    /// </summary>
    public void SetCount(int count)
    {
        AvailableCount = Mathf.Max(count, 0);
        SetVisibleCount(AvailableCount);
    }

    public void SetVisibleCount(int count)
    {
        if (ItemCountText)
        {
            ItemCountText.text = Mathf.Max(count, 0).ToString();
        }
    }

    public void SetVisibleAllCount(int count)
    {
        if (ItemAllCountText)
        {
            ItemAllCountText.text = Mathf.Max(count, 0).ToString();
        }
    }
}
