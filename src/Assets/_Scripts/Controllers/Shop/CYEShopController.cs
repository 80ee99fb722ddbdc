/*
 * Builds a catalogue of shop items from the scene hierarchy under this object and ties each item
 * to its saved stock state in the current campaign. Ini groups child CYEShopCategory objects with
 * their CYEShopItem children, links saved CYEShopItemState records to items by NameID, and then
 * recounts the items in stock. The other methods look up items by NameID or by prefab. They also
 * edit the campaign's ShopItems list (shop stock) and MyItems list (owned items), which are read
 * through CYEGameStateController.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using I2.Loc;
using ArabicSupport;

public class CYEShopController : MonoBehaviour {
    /// <summary>
    /// One group per category child, in hierarchy order, built by Ini.
    /// </summary>
    [HideInInspector] public List<ItemsByCategory> ShopItemsByCategory = new List<ItemsByCategory>();
    [HideInInspector] public List<CYEShopItem> AllShopItems = new List<CYEShopItem>();
    /// <summary>
    /// Number of saved shop states with AvailableQuantity above zero, set by
    /// UpdateAvailableItemsToBuy.
    /// </summary>
    [HideInInspector] public int AvailableItemsToBuy = 0;
    /// <summary>
    /// Set when any linked or restocked state is flagged as a fresh delivery; nothing in this class
    /// clears it.
    /// </summary>
    [HideInInspector] public bool IsSomeFreshDelivery = false;

    public class ItemsByCategory {
        public CYEShopCategory ShopCategory;
        public List<CYEShopItem> ShopItems = new List<CYEShopItem>();
    }

    private bool WasIni = false;

    private static CYEShopController m_Instance = null;
    /// <summary>
    /// Caches the first CYEShopController found in the scene on the first call, and returns null if
    /// none exists.
    /// </summary>
    public static CYEShopController Get() {
        if (m_Instance == null) { m_Instance = ((CYEShopController)GameObject.FindObjectOfType(typeof(CYEShopController))); }
        return m_Instance;
    }

    /// <summary>
    /// Awake and Start both call Ini, and the WasIni guard turns the second call into a no-op.
    /// Because Awake runs before any Start, the lists are filled before other objects' Start
    /// methods run.
    /// </summary>
    void Awake() {
        Ini();
    }

    public void Ini() {
        if (WasIni) { return; }

        // Only direct children are scanned. A category child contributes its own direct item
        // children, while an item placed directly under the controller is logged as an error and
        // skipped.
        foreach (Transform child in transform) {
            CYEShopCategory shopCategory = child.GetComponent<CYEShopCategory>();
            if (shopCategory) {
                ItemsByCategory itemsByCategory = new ItemsByCategory();
                ShopItemsByCategory.Add(itemsByCategory);

                foreach (Transform shopItemChild in child.transform) {
                    CYEShopItem shopItem = shopItemChild.GetComponent<CYEShopItem>();
                    if (shopItem) {
                        // ShopCategory is assigned only when the category has at least one item,
                        // so an empty category leaves a group with a null ShopCategory.
                        itemsByCategory.ShopCategory = shopCategory;
                        itemsByCategory.ShopItems.Add(shopItem);
                        AllShopItems.Add(shopItem);
                    }
                }
            }
            else {
                if (child.GetComponent<CYEShopItem>()) {
                    Debug.LogError("No categroy for shop item: " + child.GetComponent<CYEShopItem>().NameID);
                }
            }
        }

        // Each saved state is linked to the first item with the same NameID. States with no
        // matching item stay unlinked, and items with no saved state keep ShopItemState unset.
        foreach (CYEShopItemState g in CYEGameStateController.Get().CurrentCampaign.ShopItems) {
            foreach (CYEShopItem s in AllShopItems) {
                if (g.NameID == s.NameID) {
                    s.ShopItemState = g;
                    if (g.IsFreshDelivery) { IsSomeFreshDelivery = true; }
                    break;
                }
            }
        }

        // For campaigns whose NameID contains this text, every CYEShopItem in the scene is
        // restocked by 1. Items found this way but absent from AllShopItems are ignored by
        // AddNewItemToShopAssortment.
        if (CYEGameStateController.Get().CurrentCampaign.NameID.Contains("GUI_MapArchetype_Scene")) {
            Debug.LogError("CreateFakeShop");

            // every shop item gets a quantity of 1
            CYEShopItem[] shopItems = GameObject.FindObjectsOfType<CYEShopItem>();
            foreach (CYEShopItem shopItem in shopItems) {
                AddNewItemToShopAssortment(shopItem.NameID, 1);
            }
            
        }

        UpdateAvailableItemsToBuy();
        WasIni = true;
    }

    void Start() {
        Ini();
    }

    /// <summary>
    /// Counts distinct entries, not units: quantities of 3, 0 and 1 give 2.
    /// </summary>
    public int UpdateAvailableItemsToBuy() {
        AvailableItemsToBuy = 0;
        foreach (CYEShopItemState g in CYEGameStateController.Get().CurrentCampaign.ShopItems) {
            if (g.AvailableQuantity > 0) { AvailableItemsToBuy++; }
        }

        return AvailableItemsToBuy;
    }

    /// <summary>
    /// Acts on the first shop item matching the name, while empty names, unknown names and
    /// non-positive quantities change nothing. An existing state holding 3 units and restocked by 2
    /// ends at 5 and is marked fresh. Otherwise a new state is created, linked to the item and
    /// appended to the campaign's ShopItems. AvailableItemsToBuy is not recounted here.
    /// </summary>
    public void AddNewItemToShopAssortment(string itemNameID, int quantity) {
        if (itemNameID.Length <= 0 || quantity <= 0) { return; }

        foreach (CYEShopItem s in AllShopItems) {
            if (s.NameID != itemNameID) { continue; } 

            bool wasFoundExiting = false;
            foreach (CYEShopItemState g in CYEGameStateController.Get().CurrentCampaign.ShopItems) {
                if (g.NameID == s.NameID) {
                    g.AvailableQuantity += quantity;
                    g.IsFreshDelivery = true;
                    s.ShopItemState = g;
                    wasFoundExiting = true;
                    IsSomeFreshDelivery = true;
                    break;
                }
            }

            if (!wasFoundExiting) {
                CYEShopItemState sns = new CYEShopItemState();
                sns.NameID = s.NameID;
                sns.AvailableQuantity += quantity;
                sns.IsFreshDelivery = true; IsSomeFreshDelivery = true;
                s.ShopItemState = sns;
                CYEGameStateController.Get().CurrentCampaign.ShopItems.Add(sns);
            }

            break;
        }
    }

    /// <summary>
    /// Returns the first item whose ObjectPrefab is this exact prefab object, or null.
    /// </summary>
    public CYEShopItem GetShopItemByPrefab(GameObject prefab) {
        if (prefab == null) { return null; }

        foreach (CYEShopItem s in AllShopItems) {
            if (s.ObjectPrefab != prefab) { continue; }

            return s;
        }

        return null;
    }

    /// <summary>
    /// Same search as GetShopItemByPrefab, but yields the NameID, with an empty string for a null
    /// or unmatched prefab.
    /// </summary>
    public string GetItemNameIDByPrefab(GameObject prefab) {
        if (prefab == null) { return string.Empty; }

        foreach (CYEShopItem s in AllShopItems) {
            if (s.ObjectPrefab != prefab) { continue; }

            return s.NameID;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the owned record only when the name also belongs to a shop item, so an owned record
    /// whose name is unknown to the shop yields null.
    /// </summary>
    public CYEMyItemState GetItemFromMyAssortment(string itemNameID) {
        if (itemNameID.Length <= 0) { return null; }

        foreach (CYEShopItem s in AllShopItems) {
            if (s.NameID != itemNameID) { continue; }

            bool wasFoundExiting = false;
            foreach (CYEMyItemState g in CYEGameStateController.Get().CurrentCampaign.MyItems) {
                if (g.NameID == s.NameID) {
                    wasFoundExiting = true;
                    return g;
                }
            }
            break;
        }

        return null;
    }

    /// <summary>
    /// Returns the category of the first group holding an item with this NameID, or null.
    /// </summary>
    public CYEShopCategory GetShopCategoryFromItemNameID(string itemNameID) {
        if (itemNameID.Length <= 0) { return null; }

        foreach (ItemsByCategory ibc in ShopItemsByCategory) {
            foreach (CYEShopItem sItem in ibc.ShopItems) {
                if (sItem.NameID != itemNameID) { continue; }

                return ibc.ShopCategory;
            }
        }
        
        return null;
    }

    public CYEShopCategory GetShopCategoryFromItem(CYEShopItem item) {
        if (item != null) {
            return GetShopCategoryFromItemNameID(item.NameID);
        }

        return null;
    }

    /// <summary>
    /// Adds to the owned quantity and creates the record when it is missing: owning 2 and adding 3
    /// gives 5. Returns null for names not in the shop.
    /// </summary>
    public CYEMyItemState AddItemToMyAssortment(string itemNameID, int quantity) {
        if (itemNameID.Length <= 0 || quantity <= 0) { return null; }

        foreach (CYEShopItem s in AllShopItems) {
            if (s.NameID != itemNameID) { continue; }

            bool wasFoundExiting = false;
            foreach (CYEMyItemState g in CYEGameStateController.Get().CurrentCampaign.MyItems) {
                if (g.NameID == s.NameID) {
                    g.Quantity += quantity;
                    wasFoundExiting = true;
                    return g;
                }
            }

            if (!wasFoundExiting) {
                CYEMyItemState myItemState = new CYEMyItemState();
                myItemState.NameID = s.NameID;
                myItemState.Quantity = quantity;
                CYEGameStateController.Get().CurrentCampaign.MyItems.Add(myItemState);
                return myItemState;
            }

            break;
        }

        return null;
    }

    /// <summary>
    /// Raises the owned quantity to the given value but never lowers it: owning 5, setting 3 keeps
    /// 5 and setting 7 gives 7. Creates the record when it is missing, and returns null for unknown
    /// names or non-positive quantities.
    /// </summary>
    public CYEMyItemState SetItemInMyAssortment(string itemNameID, int quantity) {
        if (itemNameID.Length <= 0 || quantity <= 0) { return null; }

        foreach (CYEShopItem s in AllShopItems) {
            if (s.NameID != itemNameID) { continue; }

            bool wasFoundExiting = false;
            foreach (CYEMyItemState g in CYEGameStateController.Get().CurrentCampaign.MyItems) {
                if (g.NameID == s.NameID) {
                    if (quantity > g.Quantity) {
                        g.Quantity = quantity;
                    }
                    wasFoundExiting = true;
                    return g;
                }
            }

            if (!wasFoundExiting) {
                CYEMyItemState myItemState = new CYEMyItemState();
                myItemState.NameID = s.NameID;
                if (quantity > myItemState.Quantity) {
                    myItemState.Quantity = quantity;
                }

                CYEGameStateController.Get().CurrentCampaign.MyItems.Add(myItemState);
                return myItemState;
            }

            break;
        }

        return null;
    }

    void Update() {

    }
}
