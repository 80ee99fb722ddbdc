/// <summary>
/// A one-way edge of the walking graph between two neighbouring tiles, with its base cost.
/// </summary>
public class CYEWalkingEdge
{
	public CYEWalkingVertex ConnectFrom;
	public CYEWalkingVertex ConnectTo;
	public float Cost;
}
