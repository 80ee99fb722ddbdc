/*
 * Blocks UI until the user clicks it or presses Escape. It then restores the selection recorded in
 * Awake and destroys or hides itself, depending on DestroyOnClick. The recorded selection and the
 * last-created locker are static, so each new locker overwrites them. Enabled lockers are kept in
 * a static list, with the newest active one returned as current. Escape counts only after two
 * Update calls and only when CanBeSkiped is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class CYEGenericUILocker : MonoBehaviour 
{
	static GameObject LastSelectedObject = null;
	static List<CYEGenericUILocker> GenericUILockers = new List<CYEGenericUILocker>();

	void Awake()
	{
		LastSelectedObject = EventSystem.current.currentSelectedGameObject;
		LastGenericUILocker = this;
	}

	void OnEnable()
	{
		if(!GenericUILockers.Contains(this))
			GenericUILockers.Add(this);
	}

	void OnDisable()
	{
		GenericUILockers.Remove(this);
	}

	public void DestroyUILocker()
	{
		Destroy(gameObject);
	}

	public void HideUILocker()
	{
		gameObject.SetActive(false);
	}

	public bool RevertLastSelectionAfterGone = true;
	public bool CanBeSkiped = true;
	/// <summary>
	/// With CanBeSkiped false, neither a click nor Escape does anything.
	/// </summary>
	public void OnClick()
	{
		if(!CanBeSkiped)
			return;

		if(RevertLastSelectionAfterGone && LastSelectedObject)
		{
			EventSystem.current.SetSelectedGameObject(LastSelectedObject);
		}

		if(DestroyOnClick)
		{
			DestroyUILocker();
		}
		else
		{
			HideUILocker();
		}
	}

	public bool DestroyOnClick;
	static CYEGenericUILocker LastGenericUILocker = null;

	static public void DestroyLastUILocker()
	{
		if(LastGenericUILocker)
		{
			// Unity's overloaded null test makes this a no-op if that locker was already
			// destroyed, for example by its own OnClick.
			Destroy(LastGenericUILocker.gameObject);
			LastGenericUILocker = null;
		}
	}

	/// <summary>
	/// OnDisable removes lockers from the list, so it holds enabled ones. The null check prunes
	/// destroyed entries, and the newest active locker is returned.
	/// </summary>
	static public CYEGenericUILocker GetCurrentUILocker()
	{
		CYEGenericUILocker current = null;
		if(GenericUILockers.Count > 0)
		{
			for(int i = GenericUILockers.Count-1; i >= 0; i--)
			{
				if(GenericUILockers[i] == null)
				{
					GenericUILockers.RemoveAt(i);
				}
				else if(current == null && GenericUILockers[i].gameObject.GetActive())
				{
					current = GenericUILockers[i];
				}
			}
		}
		return current;
	}

	int UpdateCount = 0;
	bool WasEscape = false;

	public bool IsInitialized()
	{
		return UpdateCount >= 2;
	}

	void Update()
	{
		UpdateCount++;
	}

	void LateUpdate()
	{
		// A press seen in one LateUpdate sets WasEscape, and the next LateUpdate calls OnClick.
		// Because CanBeSkiped is checked again inside OnClick, clearing it between those frames
		// cancels the press.
		if(IsInitialized())
		{
			if(WasEscape)
			{
				WasEscape = false;
				OnClick();
				return;
			}
			WasEscape = false;

			if(CanBeSkiped && Input.GetKeyDown(KeyCode.Escape))
			{
				WasEscape = true;
			}
		}
	}
}
