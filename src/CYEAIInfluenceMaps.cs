/*
 * Builds a per-tile influence grid for one AI army. Init sizes the grid to the world and marks
 * which tiles fall inside the operational colliders. After that, every Update recomputes each
 * tile's friendly and hostile strength from squads, boosters, items, buildings and resources. Init
 * must run before the first Update, because CalculateInfluence reads Entries. Influence is
 * MyInfluence minus EnemyInfluence, so positive values mark tiles this army dominates, and
 * OnDrawGizmos can show any of the three values in the editor.
 */
using UnityEngine;
using System.Collections.Generic;

public struct CYEAIInfluenceMapEntry
{
	public CYETileController Tile;

	public float MyInfluence;
	public float EnemyInfluence;
	public float Influence;
	public bool Operational;

	/// <summary>
	/// Each holds the last squad of that side met in the tile's list during the latest pass, or
	/// null.
	/// </summary>
	public CYESquadController MySquad;
	public CYESquadController EnemySquad;
	public CYESquadController NeutralSquad;
	public float MyBoostersCount;

	/// <summary>
	/// Leaves a tile operational by default; Init clears the flag for tiles outside every
	/// operational collider. Squad references are not reset here.
	/// </summary>
	public void Clear()
	{
		Tile = null;
		MyInfluence = 0.00f;
		EnemyInfluence = 0.00f;
		Influence = 0.00f;
		Operational = true;
		MyBoostersCount = 0.00f;
	}
}

public class CYEAIInfluenceMaps : MonoBehaviour {

	public enum CYEINFLUENCEDEBUG
	{
		NONE,
		MYINFLUENCE,
		ENEMYINFLUENCE,
		INFLUENCE
	}

	[HideInInspector]
	public CYEAIInfluenceMapEntry[,] Entries;

	CYEWorldController WorldController;
	CYE_PLAYER MyPlayer;
	CYE_PLAYER EnemyPlayer = CYE_PLAYER.PLAYER2;
	
	CYEAIArmyController ArmyController;

	public CYEAIInfluenceMaps.CYEINFLUENCEDEBUG DebugMode;

	void Start () 
	{

	}

	// Update is called once per frame
	void Update () 
	{
		CalculateInfluence();
	}

	public void Init(CYE_PLAYER myPlayer, CYE_PLAYER enemyPlayer, BoxCollider[] operationalColliders, CYEAIArmyController armyController)
	{
		ArmyController = armyController;
		MyPlayer = myPlayer;
		EnemyPlayer = enemyPlayer;

		WorldController = CYEWorldController.Get();

		Entries = new CYEAIInfluenceMapEntry[WorldController.SizeX, WorldController.SizeY];

		for(int x = 0; x < WorldController.SizeX; x++)
		{
			for(int y = 0; y < WorldController.SizeY; y++)
			{
				Entries[x,y].Clear();
				Entries[x,y].Tile = WorldController.GetTileAtIndex(x, y);
				
				// With no colliders given every tile stays operational; otherwise a tile counts
				// only if a 1x1x1 box at its position intersects some collider's bounds.
				if (operationalColliders.Length > 0)
				{
					bool isOperational = false;
					for(int i=0;i<operationalColliders.Length;i++)
					{
						BoxCollider oc = operationalColliders[i];
						Bounds testBounds = new Bounds(Entries[x,y].Tile.transform.position, new Vector3(1.0f, 1.0f, 1.0f));
						if (oc.bounds.Intersects(testBounds) == true)
						{
							isOperational = true;
							break;
						}
					}

					if (isOperational == false)
					{
						Entries[x,y].Operational = false;
					}
				}
			}
		}
	}

	void CalculateInfluence()
	{
		// update data

		for(int x = 0; x < Entries.GetLength(0); x++)
		{
			for(int y = 0; y < Entries.GetLength(1); y++)
			{
				// Every value is reset each frame, so non-operational tiles, which the next loop
				// skips, read as zero with no squads.
				Entries[x,y].Influence = 0.00f;
				Entries[x,y].MyInfluence = 0.00f;
				Entries[x,y].EnemyInfluence = 0.00f;

				Entries[x,y].EnemySquad = null;
				Entries[x,y].MySquad = null;
				Entries[x,y].NeutralSquad = null;
				Entries[x,y].MyBoostersCount = 0.00f;
			}
		}

		for(int x = 0; x < Entries.GetLength(0); x++)
		{
			for(int y = 0; y < Entries.GetLength(1); y++)
			{
				if (!Entries[x,y].Operational)
				{
					continue;
				}

				List<CYESquadController> l = Entries[x,y].Tile.SquadsList;
				foreach(CYESquadController s in l)
				{
					// Squads without an AIHelper add nothing and are not recorded.
					if (!s.AIHelper)
					{
						continue;
					}

					if (s.Player == MyPlayer)
					{
						Entries[x,y].MySquad = s;
						// Squad influence scales with active plus inactive HP relative to the
						// per-squad cap; BasicInfluence 2, HP 30 + 10 and cap 40 give 2, which is
						// then multiplied by the army's factor.
						Entries[x,y].MyInfluence += (s.AIHelper.BasicInfluence * ((float)s.PeopleHPSumValue + (float)s.InactivePeopleHPSumValue) / CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad) * ArmyController.AdditionalInfluenceMultForMySquad;
					}
					else if (s.Player == EnemyPlayer)
					{
						Entries[x,y].EnemySquad = s;
						Entries[x,y].EnemyInfluence += (s.AIHelper.BasicInfluence * ((float)s.PeopleHPSumValue + (float)s.InactivePeopleHPSumValue) / CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad) * ArmyController.AdditionalInfluenceMultForEnemiesSquad;
					}
					else
					{
						Entries[x,y].NeutralSquad = s;
						// Squads of neither player count as hostile, weighted by
						// BaseInfluenceMultiplierForNones.
						Entries[x,y].EnemyInfluence += ArmyController.BaseInfluenceMultiplierForNones * (s.AIHelper.BasicInfluence * ((float)s.PeopleHPSumValue + (float)s.InactivePeopleHPSumValue) / CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad);
					}

				}

				{
					List<CYESquadController> lb = Entries[x,y].Tile.SquadsBoostersList;
					foreach(CYESquadController sb in lb)
					{
						// Only this army's boosters that are not moving count, summed by HP rather
						// than by number.
						if (sb.Player == MyPlayer && sb.IsDuringMovement == false)
						{
							Entries[x,y].MyBoostersCount += (float)sb.PeopleHPSumValue;
						}
					}
				}

				{
					List<CYEItem> il = Entries[x,y].Tile.AllItemsList;
					foreach(CYEItem item in il)
					{
						if (item && item.AIHelper)
						{
							// Item influence is always added to the hostile side.
							Entries[x,y].EnemyInfluence += item.AIHelper.BasicInfluence;
						}
					}
				}

				CYEBuildingController b = Entries[x,y].Tile.BuildingOnTile;
				CYEResourceController r = Entries[x,y].Tile.ResourceOnTile;

				// Buildings count only on tiles without a resource. Ownership follows the tile's
				// Player, and an incomplete building adds a fixed hostile amount even without an
				// AIHelper.
				if (b != null && r == null)
				{
					if (b.AIHelper != null)
					{
						if (Entries[x,y].Tile.Player == MyPlayer)
						{
							Entries[x,y].MyInfluence += (b.AIHelper.BasicInfluence * ArmyController.AdditionalInfluenceMultForMyBuilding);
						}
						else
						{
							Entries[x,y].EnemyInfluence += (b.AIHelper.BasicInfluence * ArmyController.AdditionalInfluenceMultForEnemiesBuilding);
						}
					}

					if (b.Incomplete)
					{
						Entries[x,y].EnemyInfluence += ArmyController.AdditionalInfluenceForIncompleteBuilding;
					}
				}

				// Resource tiles not owned by this army add a fixed hostile amount.
				if (r != null && Entries[x,y].Tile.Player != MyPlayer)
				{
					Entries[x,y].EnemyInfluence += ArmyController.AdditionalInfluenceForResources;
				}

				Entries[x,y].Influence = Entries[x,y].MyInfluence - Entries[x,y].EnemyInfluence;
			}
		}

	}

	void OnDrawGizmos()
	{
		// Nothing is drawn before Init has set the world controller.
		if (WorldController == null) { return; }

		float minInfl = 0.0f;
		float maxInfl = 10.0f;

		switch (DebugMode)
		{
			case CYEINFLUENCEDEBUG.MYINFLUENCE:

				for(int x = 0; x < Entries.GetLength(0); x++)
				{
					for(int y = 0; y < Entries.GetLength(1); y++)
					{
						// Values are scaled by 1/10 into a white intensity, so 5 draws mid grey.
						// The next line rebuilds the colour from r, g and b because multiplying
						// Color.white also scaled alpha.
						Gizmos.color = Color.white * (Entries[x,y].MyInfluence / (maxInfl - minInfl));
						Gizmos.color = new Color(Gizmos.color.r, Gizmos.color.g, Gizmos.color.b);
						Gizmos.DrawCube(Entries[x,y].Tile.transform.position, new Vector3(1.0f, 1.0f, 1.0f));
					}
				}

				break;


			case CYEINFLUENCEDEBUG.ENEMYINFLUENCE:

				for(int x = 0; x < Entries.GetLength(0); x++)
				{
					for(int y = 0; y < Entries.GetLength(1); y++)
					{
						Gizmos.color = Color.white * (Entries[x,y].EnemyInfluence / (maxInfl - minInfl));
						Gizmos.color = new Color(Gizmos.color.r, Gizmos.color.g, Gizmos.color.b);
						Gizmos.DrawCube(Entries[x,y].Tile.transform.position, new Vector3(1.0f, 1.0f, 1.0f));
					}
				}

				break;


			case CYEINFLUENCEDEBUG.INFLUENCE:

				for(int x = 0; x < Entries.GetLength(0); x++)
				{
					for(int y = 0; y < Entries.GetLength(1); y++)
					{
						Gizmos.color = Color.white * (Entries[x,y].Influence / (maxInfl - minInfl));
						Gizmos.color = new Color(Gizmos.color.r, Gizmos.color.g, Gizmos.color.b);
						Gizmos.DrawCube(Entries[x,y].Tile.transform.position, new Vector3(1.0f, 1.0f, 1.0f));
					}
				}

				break;

			default:
				break;
		}



	}

}
