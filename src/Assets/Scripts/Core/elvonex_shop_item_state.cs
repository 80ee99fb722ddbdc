/*
 * Holds one shop item's available quantity and fresh-delivery flag. It merges a record with the
 * same NameID by keeping the larger quantity and ORing the flag.
 */
using UnityEngine;

/// <summary>
/// 商店物品的状态
/// </summary>
[System.Serializable]
public class CYEShopItemState {

	//==========================================================================================================================================

	/// <summary>
	/// 物品名称编号
	/// </summary>
	public string NameID;

	/// <summary>
	/// 可购买的数量
	/// </summary>
	public int AvailableQuantity = 0;

	/// <summary>
	/// 是新鲜交付
	/// </summary>
	public bool IsFreshDelivery = false;

	//==========================================================================================================================================

	/// <summary>
	/// 合并
	/// </summary>
	/// <param name="item">Item.</param>
	public bool Merge(CYEShopItemState item)
	{
		#region Can't Process

		// A null input or a different NameID returns false and leaves the item unchanged.
		if (item == null) {
			return false;
		}

		if (item.NameID != NameID) {
			return false;
		}

		#endregion

		#region Operations

		AvailableQuantity = Mathf.Max(AvailableQuantity, item.AvailableQuantity);
		// The item stays marked as a fresh delivery if either record has the flag set.
		IsFreshDelivery = IsFreshDelivery || item.IsFreshDelivery;

		#endregion

		return true;
	}
}
