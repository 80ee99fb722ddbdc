using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A vertex of the walking graph: one tile of the map and the edges leaving it.
/// </summary>
public class CYEWalkingVertex
{
	public int Index;
	public Vector2 Index2D;
	public Vector3 Position;
	public CYETileController Tile;
	public List<CYEWalkingEdge> Edges = new List<CYEWalkingEdge>();
}
