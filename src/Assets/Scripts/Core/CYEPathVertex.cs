/// <summary>
/// One step of a path found on the walking graph.
/// </summary>
public class CYEPathVertex
{
	public CYEWalkingVertex Vertex;

	public CYEPathVertex(CYEWalkingVertex vertex)
	{
		Vertex = vertex;
	}
}
