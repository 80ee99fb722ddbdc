// Stand-in for the PixelRotation component (a sprite rotation in pixel steps by a shader).
// A plain holder: keeps the angle it is given; nothing is drawn.
using UnityEngine;

public class PixelRotation : MonoBehaviour
{
	public int Angle;
}
