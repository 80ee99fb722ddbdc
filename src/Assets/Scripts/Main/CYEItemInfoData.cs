using UnityEngine;

// One kind of item a player owns for the battle: the prefab, its shop NameID and the saved state
// holding the quantity. Filled by CYEItemsController from the save and from free items.
public class CYEItemInfoData
{
    public GameObject ItemPrefab;
    public string NameID = string.Empty;
    public CYEMyItemState State;
    public bool IsItemFromSave = true;
}
