/*
 * Awake walks up from this object through its parents to the nearest CYESquadPersonController,
 * logging an error if none exists; killing destroys that controller's whole game object.
 */
using UnityEngine;
public class CYESquadPersonKiller : MonoBehaviour 
{
	private CYESquadPersonController ThisSquadPersonController;
	// Use this for initialization
	void Awake () 
	{
		Transform trCy = transform;
		// The loop ends after the root, when parent is null and the Unity object test turns false.
		while (trCy)
		{
			ThisSquadPersonController = trCy.GetComponent<CYESquadPersonController>();
			if (ThisSquadPersonController != null)
			{
				break;
			}
			
			trCy = trCy.parent;
		}
		
		if (ThisSquadPersonController == null)
		{
			Debug.LogError("No ThisSquadPersonController!");
		}
		
	}
	
	private void KillThisPerson()
	{
		if (ThisSquadPersonController != null)
		{
			Destroy(ThisSquadPersonController.gameObject);
		}
	}
}
