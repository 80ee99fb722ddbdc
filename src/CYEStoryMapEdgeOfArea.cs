/*
 * Holds two public Vector3 positions, Start and End, in a plain class that is not a Unity
 * component.
 */
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CYEStoryMapEdgeOfArea
{
	public UnityEngine.Vector3 Start;

	public UnityEngine.Vector3 End;
}
