/*
 * Supplies the AI pathfinder's rules. IsEdgePossible blocks tiles holding an item whose AIHelper
 * forbids entry. CalculateEdgeCost multiplies a base of 1 by factors for items, squads, enemy
 * ranged attackers, own morph buildings and enemy resource tiles. Init must supply the army
 * controller before costs are computed.
 */
using UnityEngine;

public class CYEAIPathCostEvaluator : CYEFindPathCostEvaluator {

	CYESquadController MovingSquad;
	CYEAIArmyController ArmyController;

	public void Init(CYEAIArmyController armyController)
	{
		ArmyController = armyController;
	}

	public void Configure(CYESquadController squad)
	{
		MovingSquad = squad;
	}

	public override bool IsEdgePossible(CYEWalkingEdge edge, CYEWalkingVertex from, CYEWalkingVertex to)
	{
		CYETileController dest = edge.ConnectTo.Tile;
		
		foreach(CYEItem item in dest.AllItemsList)
		{
			if (item && item.AIHelper && item.AIHelper.CanEnter == false)
			{
				return false;
			}
		}

		return true;
	}

	public override float CalculateEdgeCost(CYEWalkingEdge edge, CYEWalkingVertex from, CYEWalkingVertex to)
	{
		float ret = 1.00f;
		CYETileController dest = edge.ConnectTo.Tile;

		// calculate item enter cost multiplier
		foreach(CYEItem item in dest.AllItemsList)
		{
			if (item && item.AIHelper)
			{
				ret *= item.AIHelper.EnterCostMultiplier;
			}
		}

		if (to.Tile == dest)
		{
			return ret; // do no increase cost in this case - it's ok to enter the tile with enemy if it is my destination
		}

		// Each squad on the tile multiplies again, so two enemy squads apply
		// PathCostMultForEnemySquad twice.
		foreach(CYESquadController s in dest.SquadsList)
		{
			if (s.Player == ArmyController.HisPlayer)
			{
				ret *= ArmyController.PathCostMultForEnemySquad;
			}
			else if (s.Player == ArmyController.Player)
			{
				ret *= ArmyController.PathCostMultForMySquad;
			}
		}

		foreach(CYESquadController sda in dest.SquadsWithDistantAttackList)
		{
			// Ranged enemies not standing on the target tile raise the cost when they block
			// targets, or in every case if AvoidNonBlockingDistantAttacks is set.
			if (sda.Player == ArmyController.HisPlayer && sda.SquadTile != to.Tile)
			{
				if (ArmyController.AvoidNonBlockingDistantAttacks || sda.HelperDistantAttacks.BlockDistantAttackTarget)
				{
					ret *= ArmyController.PathCostMultForEnemySquadDistanceAttack;
				}
			}
		}

		if (dest.Player == ArmyController.Player && dest.BuildingOnTile != null && dest.BuildingOnTile.HelperSquadMorph != null)
		{
			ret *= ArmyController.PathCostMultForMyMorphTile;
		}

		// give small cost reduction (0.5f) if walk on enemy resource tile
		if (dest.Player != ArmyController.Player && dest.ResourceOnTile)
		{
			ret *= 0.50f;
		}

		// A negative product is clamped to zero cost.
		if (ret < 0.00f) { ret = 0.00f; }

		return ret;
	}

	
}
