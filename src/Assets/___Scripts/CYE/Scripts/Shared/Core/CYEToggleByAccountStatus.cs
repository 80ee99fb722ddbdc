/*
 * Turns two object lists on or off, or toggles their Selectable interactable flags instead,
 * depending on whether the game state's account status matches RequiredAccountStatus. Each
 * instance adds itself to the main config's ToggleByAccountStatusControllers list in Awake and
 * removes itself in OnDestroy. UpdateState runs in OnEnable, in Start if no earlier call got past
 * its guard, and whenever outside code calls it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CYEToggleByAccountStatus : MonoBehaviour
{
	private bool wasDestroy;

	public List<GameObject> ObjectsToActivate = new List<GameObject>();

	public List<GameObject> ObjectsToDeactivate = new List<GameObject>();

	public CYEGameStateController.AccountStatuses RequiredAccountStatus;

	public bool InverseIfWrongStatus;

	public bool ToggleInteractableInsteadActivate;

	private bool WasFirst;

	private bool WasFirstUpdateSuccessfull;

	private void Awake()
	{
		if (CYEMainConfig.Get() && !CYEMainConfig.Get().ToggleByAccountStatusControllers.Contains(this))
		{
			CYEMainConfig.Get().ToggleByAccountStatusControllers.Add(this);
		}
	}

	private void Start()
	{
		if (!WasFirstUpdateSuccessfull)
		{
			UpdateState();
		}
	}

	private void OnEnable()
	{
		UpdateState();
	}

	private void OnDestroy()
	{
		Debug.Log("CYEToggleByAccountStatus - OnDestroy");
		// Unregistering is skipped when the platform controller is missing or not initialized,
		// while a level is loading, or when there is no game state controller.
		if (CYEPlatformController.Get() == null || !CYEPlatformController.Get().IsInitialized())
		{
			Debug.Log("CYEToggleByAccountStatus - OnDestroy (CYEPlatformController)");
			return;
		}
		if (this.wasDestroy)
		{
			return;
		}
		if (Application.isLoadingLevel || CYEGameStateController.Get() == null)
		{
			return;
		}
		if (CYEMainConfig.Get())
		{
			CYEMainConfig.Get().ToggleByAccountStatusControllers.Remove(this);
		}
		this.wasDestroy = true;
	}

	private void OnApplicationQuit()
	{
		Debug.Log("CYEToggleByAccountStatus - OnApplicationQuit");
		// Setting wasDestroy before calling OnDestroy makes that call return before it
		// unregisters. It also makes every later UpdateState call return early.
		this.wasDestroy = true;
		this.OnDestroy();
	}

	public void UpdateState()
	{
		// Without InverseIfWrongStatus, a status mismatch returns here and leaves the objects as
		// they are. With it, a mismatch turns the activate list off and the deactivate list on.
		if (Application.isLoadingLevel || CYEGameStateController.Get() == null || (!InverseIfWrongStatus && CYEGameStateController.Get().AccountStatus != RequiredAccountStatus) || this.wasDestroy)
		{
			return;
		}
		WasFirstUpdateSuccessfull = true;
		bool flag = true;
		if (InverseIfWrongStatus)
		{
			flag = CYEGameStateController.Get().AccountStatus == RequiredAccountStatus;
		}
		WasFirst = true;
		// Both loops run backwards so that destroyed entries can be removed in place without
		// skipping the next item.
		for (int i = ObjectsToActivate.Count - 1; i >= 0; i--)
		{
			GameObject gameObject = ObjectsToActivate[i];
			if (!gameObject)
			{
				ObjectsToActivate.RemoveAt(i);
				continue;
			}
			if (ToggleInteractableInsteadActivate)
			{
				Selectable component = gameObject.GetComponent<Selectable>();
				if (component)
				{
					component.interactable = flag;
				}
				continue;
			}
			if (gameObject.GetActive() != flag)
			{
				gameObject.SetActive(flag);
			}
		}
		for (int num = ObjectsToDeactivate.Count - 1; num >= 0; num--)
		{
			GameObject gameObject2 = ObjectsToDeactivate[num];
			if (!gameObject2)
			{
				ObjectsToDeactivate.RemoveAt(num);
			}
			else if (ToggleInteractableInsteadActivate)
			{
				Selectable component2 = gameObject2.GetComponent<Selectable>();
				if (component2)
				{
					component2.interactable = !flag;
				}
			}
			else if (gameObject2.GetActive() != !flag)
			{
				gameObject2.SetActive(!flag);
			}
		}
	}
}
