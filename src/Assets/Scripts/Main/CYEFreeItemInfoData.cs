using UnityEngine;

// An item given for free in a battle (set in the inspector of CYEFreeItemsGiver / CYEItemsController).
[System.Serializable]
public class CYEFreeItemInfoData
{
    public GameObject ItemPrefab;
    public int QuantityToAdd = 1;
}
