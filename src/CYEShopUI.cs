/*
 * Each frame, Update shows or hides the shop button and its exclamation mark from the shop
 * controller's state. While the story map's shop panel is open, it rebuilds the panel once, and
 * again only after something clears WasRebuildContent. ShowShop and OnBuyClick change the
 * selection or the stock and clear that flag, so the next Update redraws. Rebuild settles on a
 * category and item that can still be bought, clears the fresh mark of the shown item, recomputes
 * every fresh flag, and then fills the buttons and the detail panel. A purchase takes beer from
 * the current campaign, moves one unit into the player's own assortment and saves the game state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The shop window of the story map: the shop's assortment (CYEShopController) by category, the chosen item,
/// and buying it with the campaign's beer. Category and item buttons are made from the prefabs, named after
/// the category / item NameID, and open it through CYEShopButton.
/// Prefab children used: "Text" (category name), "Icon", "Price", "Quantity", "ExclamationMark".
/// </summary>
public class CYEShopUI : MonoBehaviour
{
    public GameObject ShopButton;
    public GameObject ShopExclamationMark;
    public GameObject CategoryContainer;
    public GameObject CategoryButtonPrefab;
    public GameObject ItemsContainer;
    public GameObject ItemButtonPrefab;
    public Text ItemNameText;
    public Text ItemDescriptionText;
    public Image ItemIconImage;
    public Text ItemPriceText;
    public Text ItemQuantityText;
    public Text ItemOwnedText;
    public Button BuyButton;

    [HideInInspector]
    public bool JustBuyedSomeStuff = false;

    CYEShopController.ItemsByCategory CurrentCategory;
    CYEShopItem CurrentItem;
    /// <summary>
    /// True once the panel content matches the current state. Update rebuilds while it is false and
    /// the panel is open, and closing the panel clears it, so every opening redraws.
    /// </summary>
    bool WasRebuildContent = false;

    static CYEShopUI m_Instance = null;
    /// <summary>
    /// Falls back to a scene search when called before Awake has stored the instance.
    /// </summary>
    public static CYEShopUI Get()
    {
        if (m_Instance == null)
        {
            m_Instance = (CYEShopUI)FindObjectOfType(typeof(CYEShopUI));
        }

        return m_Instance;
    }

    void Awake()
    {
        m_Instance = this;

        // The templates may sit inside the containers; they stay hidden, ClearContainer spares
        // them, and MakeButton activates only the clones.
        if (CategoryButtonPrefab)
            CategoryButtonPrefab.SetActive(false);
        if (ItemButtonPrefab)
            ItemButtonPrefab.SetActive(false);
        if (BuyButton)
            BuyButton.onClick.AddListener(OnBuyClick);
    }

    void Update()
    {
        CYEShopController shop = CYEShopController.Get();

        if (ShopButton)
        {
            // This asks the controller to recount its buyable items every frame, and the count
            // decides whether the button shows. With no controller, the button hides.
            bool hasAssortment = shop && shop.UpdateAvailableItemsToBuy() > 0;
            // SetActive is only called when the state actually differs.
            if (ShopButton.GetActive() != hasAssortment)
                ShopButton.SetActive(hasAssortment);
        }

        if (ShopExclamationMark)
        {
            bool isFresh = shop && shop.IsSomeFreshDelivery;
            if (ShopExclamationMark.GetActive() != isFresh)
                ShopExclamationMark.SetActive(isFresh);
        }

        // The rebuild runs once per opening, not every frame.
        if (CYEStoryMapUI.Get() && CYEStoryMapUI.Get().IsShopPanelActive())
        {
            if (!WasRebuildContent)
                Rebuild();
        }
        else
        {
            WasRebuildContent = false;
        }
    }

    /// <summary>
    /// Shows the item or the category of the given NameID.
    /// </summary>
    public void ShowShop(string targetID)
    {
        CYEShopController shop = CYEShopController.Get();
        if (!shop || targetID == null || targetID.Length <= 0)
            return;

        // Items are searched before categories, so an ID that names both selects the item. The
        // first match wins.
        foreach (CYEShopController.ItemsByCategory category in shop.ShopItemsByCategory)
        {
            foreach (CYEShopItem item in category.ShopItems)
            {
                if (item && item.NameID == targetID)
                {
                    CurrentCategory = category;
                    CurrentItem = item;
                    // Rebuild may still replace this choice when the item has no stock left.
                    WasRebuildContent = false;
                    return;
                }
            }
        }

        // Only reached when no item has this NameID. An ID matching nothing leaves the selection
        // unchanged.
        foreach (CYEShopController.ItemsByCategory category in shop.ShopItemsByCategory)
        {
            if (category.ShopCategory && category.ShopCategory.NameID == targetID)
            {
                CurrentCategory = category;
                CurrentItem = null;
                WasRebuildContent = false;
                return;
            }
        }
    }

    public void OnBuyClick()
    {
        // For example, with 10 beer and a price of 4, the purchase leaves 6 beer and lowers the
        // stock from 3 to 2. With 3 beer the purchase is refused.
        if (CurrentItem && CanBuy(CurrentItem))
        {
            CYEGameStateController.Get().CurrentCampaign.BeerCount -= CurrentItem.Price;
            CurrentItem.ShopItemState.AvailableQuantity--;
            // Uses the same recount that Update uses for the shop button.
            CYEShopController.Get().AddItemToMyAssortment(CurrentItem.NameID, 1);
            CYEShopController.Get().UpdateAvailableItemsToBuy();
            JustBuyedSomeStuff = true;
            if (CYEStoryMapUI.Get())
                CYEStoryMapUI.Get().UpdateStatisticsPanel();
            // The state is saved right after the change, before the redraw forced below.
            CYEGameStateController.Get().SaveState();
            WasRebuildContent = false;
        }
    }

    bool IsInAssortment(CYEShopItem item)
    {
        // A null item, a missing state and zero stock all count as not buyable.
        return item && item.ShopItemState != null && item.ShopItemState.AvailableQuantity > 0;
    }

    bool CanBuy(CYEShopItem item)
    {
        return IsInAssortment(item) && CYEGameStateController.Get().CurrentCampaign.BeerCount >= item.Price;
    }

    void Rebuild()
    {
        CYEShopController shop = CYEShopController.Get();
        if (!shop)
            return;

        // Set before the work, so the panel is built only once per opening.
        WasRebuildContent = true;

        ClearContainer(CategoryContainer, CategoryButtonPrefab);
        ClearContainer(ItemsContainer, ItemButtonPrefab);

        // Categories with something to buy.
        List<CYEShopController.ItemsByCategory> categories = new List<CYEShopController.ItemsByCategory>();
        // A category is added once, at its first buyable item; categories with nothing to buy get
        // no button.
        foreach (CYEShopController.ItemsByCategory category in shop.ShopItemsByCategory)
        {
            foreach (CYEShopItem item in category.ShopItems)
            {
                if (IsInAssortment(item))
                {
                    categories.Add(category);
                    break;
                }
            }
        }

        // Falls back to the first listed category, or to null when nothing can be bought.
        if (CurrentCategory == null || !categories.Contains(CurrentCategory))
        {
            CurrentCategory = categories.Count > 0 ? categories[0] : null;
            CurrentItem = null;
        }

        // Keeps the current item only while it belongs to the current category and is in stock.
        // Otherwise the first in-stock item is chosen, for example after the last unit of the
        // shown item is bought.
        if (CurrentCategory != null && (!CurrentItem || !CurrentCategory.ShopItems.Contains(CurrentItem) || !IsInAssortment(CurrentItem)))
        {
            CurrentItem = null;
            foreach (CYEShopItem item in CurrentCategory.ShopItems)
            {
                if (IsInAssortment(item))
                {
                    CurrentItem = item;
                    break;
                }
            }
        }

        // The shown item is no longer a fresh delivery.
        if (CurrentItem && CurrentItem.ShopItemState != null)
            CurrentItem.ShopItemState.IsFreshDelivery = false;

        // The flags are rebuilt from scratch and count only in-stock items. The shown item was
        // just cleared, so opening it removes its mark, and the shop-wide flag drives
        // ShopExclamationMark in Update.
        shop.IsSomeFreshDelivery = false;
        foreach (CYEShopController.ItemsByCategory category in shop.ShopItemsByCategory)
        {
            bool isFresh = false;
            foreach (CYEShopItem item in category.ShopItems)
            {
                if (IsInAssortment(item) && item.ShopItemState.IsFreshDelivery)
                    isFresh = true;
            }
            if (category.ShopCategory)
                category.ShopCategory.IsSomeFreshDelivery = isFresh;
            shop.IsSomeFreshDelivery = shop.IsSomeFreshDelivery || isFresh;
        }

        // Categories without a ShopCategory get no button, although one of them can still be the
        // current category.
        foreach (CYEShopController.ItemsByCategory category in categories)
        {
            if (!category.ShopCategory)
                continue;

            GameObject button = MakeButton(CategoryButtonPrefab, CategoryContainer, category.ShopCategory.NameID);
            if (!button)
                continue;

            SetText(button, "Text", category.ShopCategory.Name);
            SetIcon(button, category.ShopCategory.IconSmall);
            SetChildActive(button, "ExclamationMark", category.ShopCategory.IsSomeFreshDelivery);
        }

        if (CurrentCategory != null)
        {
            foreach (CYEShopItem item in CurrentCategory.ShopItems)
            {
                if (!IsInAssortment(item))
                    continue;

                // The button is named after the item's NameID, which MakeButton also hands to
                // CYEShopButton as its target.
                GameObject button = MakeButton(ItemButtonPrefab, ItemsContainer, item.NameID);
                if (!button)
                    continue;

                SetText(button, "Price", item.Price.ToString());
                SetText(button, "Quantity", item.ShopItemState.AvailableQuantity.ToString());
                SetIcon(button, item.IconSmall);
                SetChildActive(button, "ExclamationMark", item.ShopItemState.IsFreshDelivery);
            }
        }

        // Stays 0 when there is no current item or the player owns none of it.
        int owned = 0;
        if (CurrentItem)
        {
            CYEMyItemState myItem = shop.GetItemFromMyAssortment(CurrentItem.NameID);
            if (myItem != null)
                owned = myItem.Quantity;
        }

        if (ItemNameText)
            ItemNameText.text = CurrentItem ? CurrentItem.Name : string.Empty;
        if (ItemDescriptionText)
            ItemDescriptionText.text = CurrentItem ? CurrentItem.Description : string.Empty;
        if (ItemIconImage)
            ItemIconImage.sprite = CurrentItem ? CurrentItem.IconBig : null;
        if (ItemPriceText)
            ItemPriceText.text = CurrentItem ? CurrentItem.Price.ToString() : string.Empty;
        if (ItemQuantityText)
            ItemQuantityText.text = CurrentItem ? CurrentItem.ShopItemState.AvailableQuantity.ToString() : string.Empty;
        if (ItemOwnedText)
            ItemOwnedText.text = owned.ToString();
        if (BuyButton)
            BuyButton.interactable = CurrentItem && CanBuy(CurrentItem);
    }

    /// <summary>
    /// Walks the children from last to first and destroys every one except the template. Unity's
    /// Destroy takes effect at the end of the frame.
    /// </summary>
    void ClearContainer(GameObject container, GameObject prefab)
    {
        if (!container)
            return;

        for (int i = container.transform.childCount - 1; i >= 0; i--)
        {
            GameObject child = container.transform.GetChild(i).gameObject;
            if (child != prefab)
                Destroy(child);
        }
    }

    /// <summary>
    /// Returns null when the prefab or the container is missing; callers then skip that entry.
    /// </summary>
    GameObject MakeButton(GameObject prefab, GameObject container, string nameID)
    {
        if (!prefab || !container)
            return null;

        GameObject button = (GameObject)Instantiate(prefab);
        button.name = nameID;
        button.transform.SetParent(container.transform);
        // SetParent keeps the world transform by default, which can change the local scale, so the
        // prefab's scale is restored.
        button.transform.localScale = prefab.transform.localScale;
        button.SetActive(true);

        CYEShopButton shopButton = button.GetComponent<CYEShopButton>();
        Button uiButton = button.GetComponent<Button>();
        // The click is wired only when both components exist; otherwise the button shows but does
        // nothing.
        if (shopButton && uiButton)
        {
            shopButton.TargetItemID = nameID;
            uiButton.onClick.AddListener(shopButton.OnClick);
        }

        return button;
    }

    void SetText(GameObject button, string childName, string text)
    {
        // Does nothing when the child or its Text is missing.
        Transform child = button.transform.FindChild(childName);
        if (child && child.GetComponent<Text>())
            child.GetComponent<Text>().text = text;
    }

    void SetIcon(GameObject button, Sprite sprite)
    {
        Transform child = button.transform.FindChild("Icon");
        if (child && child.GetComponent<Image>())
            child.GetComponent<Image>().sprite = sprite;
    }

    void SetChildActive(GameObject button, string childName, bool value)
    {
        Transform child = button.transform.FindChild(childName);
        if (child)
            child.gameObject.SetActive(value);
    }
}
