/*
 * Marks a GameObject as gamepad-only UI. Awake registers it in the activator's ObjectsToActivate
 * list and ensures it has a CYEGraphicIgnoreRaycast component. OnEnable keeps the object shown
 * only when the same pad test as the activator passes, and shows or hides ObjectToDeactivate
 * opposite to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CYEGamePadInputUIObject : MonoBehaviour 
{
	CYEForGamePadObjectsActivator GamePadObjectsActivator;

	public GameObject ObjectToDeactivate;

	void Awake()
	{
		GamePadObjectsActivator = CYEForGamePadObjectsActivator.Get();
		// The add is skipped if the object is already in the public list, for example one filled
		// in the inspector. Nothing is registered if Get finds no activator.
		if(GamePadObjectsActivator && !GamePadObjectsActivator.ObjectsToActivate.Contains(gameObject))
			GamePadObjectsActivator.ObjectsToActivate.Add(gameObject);

		if(!GetComponent<CYEGraphicIgnoreRaycast>())
			gameObject.AddComponent<CYEGraphicIgnoreRaycast>();
	}

	bool IsPad()
	{
		CYEHumanArmyController humanArmyController = null;
		// Matches the activator's test: the world's leading or opponent player, or the main menu's
		// controller, must use exactly CYEPadController.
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
			return true;
		}
		return false;
	}

	void OnEnable()
	{
		if(IsPad())
		{
			if(ObjectToDeactivate)
				ObjectToDeactivate.SetActive(false);
		}
		else
		{
			// Switching itself off here also fires OnDisable, which shows ObjectToDeactivate.
			gameObject.SetActive(false);

			if(ObjectToDeactivate)
				ObjectToDeactivate.SetActive(true);
		}
	}

	/// <summary>
	/// Whenever this object is hidden, the paired object is shown again.
	/// </summary>
	void OnDisable()
	{
		if(ObjectToDeactivate)
			ObjectToDeactivate.SetActive(true);
	}

	void Update () 
	{
	
	}
}
