using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The graph of the map's tiles on which squads walk: one vertex per tile, edges between enterable neighbours.
/// Paths are searched with Dijkstra, every step weighed by the cost evaluator the caller passes in.
/// </summary>
public class CYEWalkingGraph
{
	private int SizeX = 0;
	private int SizeY = 0;
	private CYEWalkingVertex[] Vertices = new CYEWalkingVertex[0];

	public void Init(int sizeX, int sizeY)
	{
		SizeX = Mathf.Max(0, sizeX);
		SizeY = Mathf.Max(0, sizeY);
		Vertices = new CYEWalkingVertex[SizeX * SizeY];

		for (int y = 0; y < SizeY; ++y)
		{
			for (int x = 0; x < SizeX; ++x)
			{
				CYEWalkingVertex vertex = new CYEWalkingVertex();
				vertex.Index = y * SizeX + x;
				vertex.Index2D = new Vector2(x, y);
				Vertices[vertex.Index] = vertex;
			}
		}
	}

	public void SetTile(Vector2 index, CYETileController tile)
	{
		CYEWalkingVertex vertex = GetVertexAt(index);
		if (vertex == null)
		{
			return;
		}

		vertex.Tile = tile;
		if (tile)
		{
			vertex.Position = tile.transform.position;
		}
	}

	public void AddEdge(Vector2 from, Vector2 to, float cost)
	{
		CYEWalkingVertex fromVertex = GetVertexAt(from);
		CYEWalkingVertex toVertex = GetVertexAt(to);
		if (fromVertex == null || toVertex == null || fromVertex == toVertex)
		{
			return;
		}

		CYEWalkingEdge edge = new CYEWalkingEdge();
		edge.ConnectFrom = fromVertex;
		edge.ConnectTo = toVertex;
		edge.Cost = cost;
		fromVertex.Edges.Add(edge);
	}

	public Vector2 GetSize()
	{
		return new Vector2(SizeX, SizeY);
	}

	public int GetVertsCount()
	{
		return Vertices.Length;
	}

	public CYEWalkingVertex GetVertexAt(Vector2 index)
	{
		return GetVertexAt(Mathf.RoundToInt(index.x), Mathf.RoundToInt(index.y));
	}

	public CYEWalkingVertex GetVertexAt(int x, int y)
	{
		if (x < 0 || y < 0 || x >= SizeX || y >= SizeY)
		{
			return null;
		}

		return Vertices[y * SizeX + x];
	}

	public CYEWalkingVertex GetVertexByIndex(int index)
	{
		if (index < 0 || index >= Vertices.Length)
		{
			return null;
		}

		return Vertices[index];
	}

	/// <summary>
	/// The cheapest path from one tile index to another, without the start vertex and ending at the target;
	/// distanceToStop (in tiles) ends the path that much before the target. Empty if the target can't be reached.
	/// </summary>
	public List<CYEPathVertex> FindPath(Vector2 from, Vector2 to, CYE_PLAYER player, float costMultForEnemyTiles, CYEFindPathCostEvaluator evaluator, float distanceToStop = 0.0f)
	{
		List<CYEPathVertex> path = new List<CYEPathVertex>();

		CYEWalkingVertex source = GetVertexAt(from);
		CYEWalkingVertex target = GetVertexAt(to);
		if (source == null || target == null || source == target)
		{
			return path;
		}

		float[] minDistance;
		int[] previous;
		FindPathInternal(source, target, player, out minDistance, out previous, costMultForEnemyTiles, evaluator, distanceToStop);

		if (previous[target.Index] < 0)
		{
			return path;
		}

		for (int i = target.Index; i != source.Index && i >= 0; i = previous[i])
		{
			path.Add(new CYEPathVertex(Vertices[i]));
		}
		path.Reverse();

		float toStop = distanceToStop;
		while (toStop > 0.0f && path.Count > 0)
		{
			Vector2 last = path[path.Count - 1].Vertex.Index2D;
			Vector2 before = (path.Count > 1) ? path[path.Count - 2].Vertex.Index2D : source.Index2D;
			float segment = (last - before).magnitude;
			if (toStop <= segment * 0.5f)
			{
				break;
			}

			path.RemoveAt(path.Count - 1);
			toStop -= segment;
		}

		return path;
	}

	/// <summary>
	/// Searches from source; minDistance[i] is the cost to vertex i (float.MaxValue if unreachable), previous[i] the
	/// index of the vertex before it (-1 for the source and unreachable ones). When target is the source the whole graph is searched.
	/// The path's end before the target (distanceToStop) is cut by FindPath; the search itself always runs to the target.
	/// </summary>
	public void FindPathInternal(CYEWalkingVertex source, CYEWalkingVertex target, CYE_PLAYER player, out float[] minDistance, out int[] previous, float costMultForEnemyTiles, CYEFindPathCostEvaluator evaluator, float distanceToStop)
	{
		minDistance = new float[Vertices.Length];
		previous = new int[Vertices.Length];
		Search(source, target, player, minDistance, previous, costMultForEnemyTiles, evaluator);
	}

	/// <summary>
	/// As FindPathInternal, filling arrays the caller keeps (made again when their size doesn't fit the graph).
	/// </summary>
	public void FindPathInternal2(CYEWalkingVertex source, CYEWalkingVertex target, CYE_PLAYER player, ref float[] minDistance, ref int[] previous, float costMultForEnemyTiles, CYEFindPathCostEvaluator evaluator)
	{
		if (minDistance == null || minDistance.Length != Vertices.Length)
		{
			minDistance = new float[Vertices.Length];
		}
		if (previous == null || previous.Length != Vertices.Length)
		{
			previous = new int[Vertices.Length];
		}

		Search(source, target, player, minDistance, previous, costMultForEnemyTiles, evaluator);
	}

	/// <summary>
	/// The cost of the cheapest way between two tile indexes, float.MaxValue if there is none.
	/// </summary>
	public void CalculateMovementCost(out float distance, Vector2 from, Vector2 to, CYE_PLAYER player, float costMultForEnemyTiles, CYEFindPathCostEvaluator evaluator)
	{
		distance = float.MaxValue;

		CYEWalkingVertex source = GetVertexAt(from);
		CYEWalkingVertex target = GetVertexAt(to);
		if (source == null || target == null)
		{
			return;
		}

		if (source == target)
		{
			distance = 0.0f;
			return;
		}

		float[] minDistance;
		int[] previous;
		FindPathInternal(source, target, player, out minDistance, out previous, costMultForEnemyTiles, evaluator, 0.0f);
		distance = minDistance[target.Index];
	}

	private void Search(CYEWalkingVertex source, CYEWalkingVertex target, CYE_PLAYER player, float[] minDistance, int[] previous, float costMultForEnemyTiles, CYEFindPathCostEvaluator evaluator)
	{
		for (int i = 0; i < Vertices.Length; ++i)
		{
			minDistance[i] = float.MaxValue;
			previous[i] = -1;
		}

		if (source == null || source.Index < 0 || source.Index >= Vertices.Length || Vertices[source.Index] != source)
		{
			return;
		}

		CYEWalkingVertex goal = (target != null) ? target : source;
		bool stopAtGoal = goal != source;

		PriorityQueue<int, float> queue = new PriorityQueue<int, float>();
		minDistance[source.Index] = 0.0f;
		queue.Enqueue(source.Index, 0.0f);

		int current;
		float currentDistance;
		while (queue.TryDequeue(out current, out currentDistance))
		{
			if (currentDistance > minDistance[current])
			{
				continue;
			}

			if (stopAtGoal && current == goal.Index)
			{
				break;
			}

			CYEWalkingVertex vertex = Vertices[current];
			for (int e = 0; e < vertex.Edges.Count; ++e)
			{
				CYEWalkingEdge edge = vertex.Edges[e];
				CYEWalkingVertex next = edge.ConnectTo;
				if (next == null || next == source)
				{
					continue;
				}

				if (evaluator != null && !evaluator.IsEdgePossible(edge, source, goal))
				{
					continue;
				}

				float cost = edge.Cost;
				if (evaluator != null)
				{
					cost *= evaluator.CalculateEdgeCost(edge, source, goal);
				}
				if (next.Tile && next.Tile.Player != player)
				{
					cost *= costMultForEnemyTiles;
				}
				if (cost < 0.0f)
				{
					cost = 0.0f;
				}

				float newDistance = currentDistance + cost;
				if (newDistance < minDistance[next.Index])
				{
					minDistance[next.Index] = newDistance;
					previous[next.Index] = current;
					queue.Enqueue(next.Index, newDistance);
				}
			}
		}
	}
}
