/*
 * Decides whether a squad attacking a tile held by an enemy whose distant attacks block targets
 * should split into two FIGHT moves, and issues them. CanBeApplied counts free, enterable
 * neighbours of the squad's tile that also lie within one tile of the target, and needs at least
 * two. Apply walks the same neighbours in the same order and, for each of the first two it finds,
 * sends one move toward destCell.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYEAIVSArcherDivideTactic : CYEAITactic {

	public CYEAIVSArcherDivideTactic(CYEAIArmyController controller) : base (controller)
	{
	}

	public override bool CanBeApplied(CYESquadController squad, CYETileController destCell)
	{
		if (squad.CanBounceDistantAttacks)
		{ // do not divide if can use distant attack
			return false;
		}

		if (squad.InactivePeopleHPSumValue > 0.0f)
		{ // workaround for Bug008a ... when squad is merging it is not possible to move it dozen of time at the same time because merging will be broken - so dsiable this for merging squads
			return false;
		}

		bool found = false;
		
		List<CYESquadController> l = destCell.SquadsList;
		foreach(CYESquadController s in l)
		{
				// Only an enemy squad with blocking distant attacks qualifies; an enemy without
				// HelperDistantAttacks is ignored.
				if (s && s.Player == MyController.HisPlayer)
				{
					CYESquadDistantAttacks dd = s.HelperDistantAttacks;
					if (dd != null && dd.BlockDistantAttackTarget == true)
					{
						found = true;
						break;
					}
				}
		}
		
		if (found == false)
		{
			return false;
		}

		int goodDiv = 0;
		
		for(int vx = -1; vx <= 1; vx++)
		{
				for(int vy = -1; vy <= 1; vy++)
				{
					if (vx == 0 && vy == 0)
					{
						continue;
					}
					
					int tx = (int)squad.SquadTile.TileIndex.x + vx;
					int ty = (int)squad.SquadTile.TileIndex.y + vy;
					
					int deltaX = tx - (int)destCell.TileIndex.x;
					int deltaY = ty - (int)destCell.TileIndex.y;
					// A squad at (2,2) against (3,3) leaves only (2,3), (3,2) and (3,3) as
					// candidates.
					if (Mathf.Abs(deltaX) > 1 || Mathf.Abs(deltaY) > 1)
				{
						continue; // fast check for one tile distance
				}
					
					List<CYESquadController> takenBarray = CYEWorldController.Get().GetSquadAtIndex(new Vector2((float)tx, (float)ty), false);
					
					if (takenBarray != null && takenBarray.Count > 0)
				{
						continue;
					}
					
					CYETileController b = CYEWorldController.Get().GetTileAtIndex(tx, ty);
					if (b != null)
				{
						if (squad.CanEnterTile(squad.SquadTile, b, false))
						{
							goodDiv++;
						}
					}
				}
		}

		// Fewer than two usable tiles means no split, matching the two moves Apply makes.
		if (goodDiv < 2)
		{
			return false;
		}

		return true;
	}
	
	public override void Apply(CYESquadController squad, CYETileController destCell)
	{
		int goodDiv = 0;
		float rest = squad.PeopleHPSumValue;
		
		for(int vx = -1; vx <= 1; vx++)
		{
				for(int vy = -1; vy <= 1; vy++)
				{
					if (vx == 0 && vy == 0)
					{
						continue;
					}
					
					int tx = (int)squad.SquadTile.TileIndex.x + vx;
					int ty = (int)squad.SquadTile.TileIndex.y + vy;
					
					int deltaX = tx - (int)destCell.TileIndex.x;
					int deltaY = ty - (int)destCell.TileIndex.y;
					if (Mathf.Abs(deltaX) > 1 || Mathf.Abs(deltaY) > 1)
				{
						continue; // fast check for one tile distance
				}
					
					List<CYESquadController> takenBarray = CYEWorldController.Get().GetSquadAtIndex(new Vector2((float)tx, (float)ty), false);
					
					if (takenBarray != null && takenBarray.Count > 0)
				{
						continue;
					}
					
					CYETileController b = CYEWorldController.Get().GetTileAtIndex(tx, ty);
					if (b != null)
				{
						if (squad.CanEnterTile(squad.SquadTile, b, false))
					{					
							if (goodDiv == 0)
						{
								// A rest of 31 HP splits into Floor(15.5) = 15 for the first move
								// and 16 for the second.
								MyController.Move(squad, destCell, Mathf.Floor(rest * 0.50f), CYEAISquadHelper.TASK.FIGHT, 0.0f, true);
								rest = rest - (Mathf.Floor(rest * 0.50f));
						}
						else
						{
								MyController.Move(squad, destCell, rest, CYEAISquadHelper.TASK.FIGHT, 0.0f, true);
							}
							
							goodDiv++;
							
							if (goodDiv == 2)
						{
								return;
							}
						}
					}
				}
		}
		
		
	}
}
