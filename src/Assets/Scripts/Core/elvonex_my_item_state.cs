/*
 * Holds how many of one named item the player owns, and merges another record of the same item by
 * keeping the larger count.
 */
using UnityEngine;

/// <summary>
/// 我的物品的状态
/// </summary>
[System.Serializable]
public class CYEMyItemState {

	//==========================================================================================================================================

	/// <summary>
	/// 物品名称编号
	/// </summary>
	public string NameID;

	/// <summary>
	/// 当前拥有的数量
	/// </summary>
	public int Quantity;

	//==========================================================================================================================================

	/// <summary>
	/// 合并
	/// </summary>
	/// <param name="item">Item.</param>
	public bool Merge(CYEMyItemState item)
	{
		#region Can't Process

		// A null input or a different NameID returns false and leaves the quantity unchanged.
		if (item == null) {
			return false;
		}

		if (item.NameID != NameID) {
			return false;
		}

		#endregion

		#region Operations

		// Larger count wins: 3 and 5 give 5.
		Quantity = Mathf.Max(Quantity, item.Quantity);

		#endregion

		return true;
	}
}
