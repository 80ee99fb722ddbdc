using UnityEngine;

/// <summary>
/// 评估移动到指定瓷砖的代价
/// </summary>
public class CYEFindPathCostEvaluator {

	//==========================================================================================================================================

	/// <summary>
	/// 边是否是可能的
	/// </summary>
	/// <param name="edge">边</param>
	/// <param name="from">从顶点</param>
	/// <param name="to">到顶点</param>
	/// <returns>返回边是否是可能的,比如为true则表示是可能的,为false则表示是不可能的</returns>
	public virtual bool IsEdgePossible (CYEWalkingEdge edge, CYEWalkingVertex from, CYEWalkingVertex to)
	{
		// By default every edge may be used.
		return true;
	}

	/// <summary>
	/// 计算边的开销
	/// </summary>
	/// <param name="edge">边</param>
	/// <param name="from">从顶点</param>
	/// <param name="to">到顶点</param>
	/// <returns>边的开销</returns>
	public virtual float CalculateEdgeCost (CYEWalkingEdge edge, CYEWalkingVertex from, CYEWalkingVertex to)
	{
		// A uniform cost of 1 makes the cheapest path the one with the fewest edges.
		return 1.0f;
	}
}
