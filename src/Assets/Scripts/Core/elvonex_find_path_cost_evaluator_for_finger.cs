/*
 * Path cost evaluator for a path drawn with a finger. It refuses every edge while no Finger is
 * set. Otherwise it defers to the optional input evaluator and also rejects any edge back onto a
 * tile already in the drawn path, except the first tile. Edge cost comes from the input evaluator,
 * or is a flat 1 when there is none.
 */
using UnityEngine;

/// <summary>
/// 评估移动到指定瓷砖的代价(用于手指输入)
/// </summary>
public class CYEFindPathCostEvaluatorForFinger : CYEFindPathCostEvaluator {

	//==========================================================================================================================================

	/// <summary>
	/// 士兵(可以为空)
	/// </summary>
	public CYESquadController Squad;

	/// <summary>
	/// 手指(可以为空)
	/// </summary>
	public CYEFingerDrawPath Finger;

	/// <summary>
	/// 手指输入评估器(可以为空)
	/// </summary>
	public CYEFindPathCostEvaluatorForInput CostEvaluatorForInput;

	//==========================================================================================================================================

	/// <summary>
	/// 边是否是可能的
	/// </summary>
	/// <param name="edge">边</param>
	/// <param name="from">从顶点</param>
	/// <param name="to">到顶点</param>
	/// <returns>返回边是否是可能的,比如为true则表示是可能的,为false则表示是不可能的</returns>
	public override bool IsEdgePossible (CYEWalkingEdge edge, CYEWalkingVertex from, CYEWalkingVertex to)
	{
		#region Can't Process

		if (!Finger) {
			// Without a drawn path no edge is possible, so a search using this evaluator finds no
			// route until Finger is assigned.
			return false;
		}

		#endregion

		// A missing input evaluator counts as allowing the edge, which leaves only the drawn-path
		// check below able to reject it.
		bool ret = CostEvaluatorForInput == null || CostEvaluatorForInput.IsEdgePossible(edge, from, to);
		if (ret) {

			#region Check For Already Pressed Tiles

			if (Finger) {
                foreach (CYETileController tile in Finger.TilesList) {
                    //已有的瓷砖之前不应该出现(除了第一个即是当前瓷砖）
                    if (edge.ConnectTo.Tile == tile && tile != Finger.TilesList[0]) {
                        return false;
                    }
                }
            }

			#endregion

		}

		return ret;
	}

	/// <summary>
	/// 计算边的开销
	/// </summary>
	/// <param name="edge">边</param>
	/// <param name="from">从顶点</param>
	/// <param name="to">到顶点</param>
	/// <returns>边的开销</returns>
	public override float CalculateEdgeCost (CYEWalkingEdge edge, CYEWalkingVertex from, CYEWalkingVertex to)
	{
		if (CostEvaluatorForInput == null) {
			return 1f;
		}
		return CostEvaluatorForInput.CalculateEdgeCost (edge, from, to);
	}
}
