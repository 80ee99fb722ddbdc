/*
 * Shows or hides the GameObjects in ObjectsToActivate, depending on whether a human army
 * controller's input controller is exactly CYEPadController. The controller checked is the world's
 * leading or opponent player, or else the main menu's. Get returns a static cached instance, which
 * Awake sets or which is found on the ingame, story map or main menu UI object. Update rewrites
 * the list only when the pad state changes or a forced refresh is pending, and removes destroyed
 * entries as it goes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CYEForGamePadObjectsActivator : MonoBehaviour
{
	static private CYEForGamePadObjectsActivator m_Instance = null;
	static public bool CanFindInstance = true;

	static public CYEForGamePadObjectsActivator Get()
	{
		// The lookup runs only while CanFindInstance is true and nothing is cached. It tries
		// ingame, then story map, then main menu. If the chosen UI object has no such component,
		// m_Instance stays null and the next call searches again.
		if(CanFindInstance && m_Instance == null)
		{
			GameObject go = null;

			if(CYEIngameUI.Get())
			{
				go = CYEIngameUI.Get().gameObject;
			}
			else if(CYEStoryMapUI.Get())
			{
				go = CYEStoryMapUI.Get().gameObject;
			}
			else if(CYEMainMenuUI.Get())
			{
				go = CYEMainMenuUI.Get().gameObject;
			}

			if(go)
				m_Instance = go.GetComponent<CYEForGamePadObjectsActivator>();
		}
		return m_Instance;
	}

	/// <summary>
	/// Clears the cache so the next Get searches the UI objects again.
	/// </summary>
	static public void ResetInstance()
	{
		m_Instance = null;
		CanFindInstance = true;
	}

	/// <summary>
	/// Holds the last state applied to the list, so the loops run only when that state flips.
	/// </summary>
	bool IsActive = false;

	public List<GameObject> ObjectsToActivate = new List<GameObject>();

	/// <summary>
	/// Starts true so the first Update applies a state even when the pad state matches IsActive's
	/// initial false.
	/// </summary>
	bool ForceUpdate = true;

	void OnDestroy()
	{
		CanFindInstance = true;
	}

	void OnApplicationQuit()
	{
		CanFindInstance = true;
	}

	void Awake() 
	{
		m_Instance = this;
		CanFindInstance = true;
	}
	
	void Update () 
	{
		CYEHumanArmyController humanArmyController = null;
		// && binds tighter than ||, so this is true when the leading or the opponent player's
		// controller in the world uses a pad, or when the main menu's controller does. GetType
		// equality means a subclass of CYEPadController does not count.
		if(
		CYEWorldController.Get() &&
		(
		(humanArmyController = CYEWorldController.Get().GetHumanArmyController(CYEWorldController.Get().GetLeadingPlayer())) &&
		humanArmyController.InputController &&
		(humanArmyController.InputController).GetType() == typeof(CYEPadController) ||
		(humanArmyController = CYEWorldController.Get().GetHumanArmyController(CYEWorldController.Get().GetOpponentPlayer())) &&
		humanArmyController.InputController &&
		(humanArmyController.InputController).GetType() == typeof(CYEPadController) 
		)
		||
		CYEMainMenuUI.Get() &&
		(humanArmyController = CYEMainMenuUI.Get().HumanArmyController) &&
		humanArmyController.InputController &&
		(humanArmyController.InputController).GetType() == typeof(CYEPadController)
		)
		{
			if(!IsActive || ForceUpdate)
			{
				// The walk runs backwards so RemoveAt does not shift entries that are still to be
				// visited.
				for(int i = ObjectsToActivate.Count-1; i >= 0; i--)
				{
					GameObject go = ObjectsToActivate[i];

					if(!go)
					{
						ObjectsToActivate.RemoveAt(i);
						continue;
					}

					if(go && !go.GetActive())
						go.SetActive(true);
				}
				IsActive = true;
			}
		}
		else
		{
			if(IsActive || ForceUpdate)
			{
				for(int i = ObjectsToActivate.Count-1; i >= 0; i--)
				{
					GameObject go = ObjectsToActivate[i];

					if(!go)
					{
						ObjectsToActivate.RemoveAt(i);
						continue;
					}

					if(go && go.GetActive())
						go.SetActive(false);
				}
				IsActive = false;
			}
		}

		// Cleared every frame, so a DoForceUpdate call affects only the next Update.
		ForceUpdate = false;
	}

	public void DoForceUpdate()
	{
		ForceUpdate = true;
	}
}
