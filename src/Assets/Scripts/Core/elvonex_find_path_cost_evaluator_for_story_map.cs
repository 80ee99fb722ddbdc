using UnityEngine;

/// <summary>
/// 评估移动到指定瓷砖的代价(用于剧情地图)
/// </summary>
public class CYEFindPathCostEvaluatorForStoryMap : CYEFindPathCostEvaluator {

	//==========================================================================================================================================

	/// <summary>
	/// 士兵(可以为空)
	/// </summary>
	public CYESquadController Squad;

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
        // The start tile always passes. Outside story maps the target tile also always passes.
        if (edge.ConnectTo.Tile == from.Tile || (!CYEWorldController.IsStoryMap && edge.ConnectTo.Tile == to.Tile)) { //世界地图中目标瓷砖总是可以进入
            return true;
        }

        // On story maps the story map controller decides; without a squad or controller every edge
        // is allowed.
        if (Squad && CYEWorldController.IsStoryMap && CYEWorldController.Get().StoryMapController && (!CYEWorldController.Get().StoryMapController.CanEnterTile(edge.ConnectFrom.Tile, edge.ConnectTo.Tile, Squad))) {
            return false;
        }

        return true;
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
		#region Variables

		float ret = 1.0f;

		#endregion

		#region Basic Cost

		// Edges into the target cost a flat 1, with no distance or discounts added.
		if (edge.ConnectTo.Tile == to.Tile) {
			//经常改变，以便到达目标
			return ret;
		}

		// Adds the straight distance between the from and to vertices, not between the two ends of
		// this edge.
		ret += (from.Position - to.Position).magnitude;

		#region Tiles Speed

		if (Squad) {

			#region To Boundary

            if (edge.ConnectTo.Tile.Player != Squad.Player && (!CYEWorldController.IsStoryMap)) { //e.g. To Boundary in Worldmap
				// On the world map, stepping onto a tile the squad does not own costs 1 more.
				ret++;
			}

            #endregion

            #region Story Battle Cost

            if (edge.ConnectTo.Tile.StoryBattleOnTile) { //e.g. Battleicon on tile (can be enemy or friendly) //NOT in use at the moment!, additional costs are makeing it hard for the path findig 

			}

			#endregion

			#region Drawn Path By Story Map Editor

			if (edge.ConnectTo.Tile.StoryMapPathController) {
				// Tiles on a path drawn in the story map editor cost 0.25 less, so routes prefer
				// them.
				ret -= 0.25f;
			}

			#endregion

		}

		#endregion

		#region Clean And Sanity Of And Result

		// Costs are floored at zero so the discount cannot make an edge negative.
		if (ret < 0.0f) {
			ret = 0.0f;
		}

		#endregion

		#endregion

		return ret;
	}

}
