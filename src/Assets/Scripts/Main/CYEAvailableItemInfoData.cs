using UnityEngine;

// An item that may be used in the battle: how many are at hand at the beginning and the most allowed.
[System.Serializable]
public class CYEAvailableItemInfoData
{
    public GameObject ItemPrefab;
    public int BeginQuantity = 0;
    public int MaxQuantity = 99;
}
