/*
 * Drives one button in a group of squad-count buttons that share a parent transform. Awake
 * disables the component on objects named with "UI". Unless tap-tap mode is set, a button stays
 * non-interactable until the pointer enters it. A click with a squad attached and a positive count
 * passes the count and the drag entry to InputMode.ReleaseSquadMove, then destroys every sibling
 * button, this one included.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CYESquadCountButtonController : MonoBehaviour
{
	[HideInInspector]
	public CYESquadController AttachedSquad;
	[HideInInspector]
	public CYEInputModeGame.DragEntry AttachedDragEntry;

	[HideInInspector]
	public CYEInputModeGame InputMode;

	[HideInInspector]
	public float SquadCountToSent;

	[HideInInspector]
	public bool isDown;
	[HideInInspector]
	public bool isHover;
	[HideInInspector]
	public Vector3 DefaultPosition;
	[HideInInspector]
	public int HoverTouchFingerID = -1;
	[HideInInspector]
	public Color DefaultTextColor = Color.white;
	private float BlinkingTime;
	private Text ButtonText;

	void Awake()
	{
		if (gameObject.name.Contains("UI")) //don't affect UI one
		{
			enabled = false;
			return;
		}
		if (!(CYEMainConfig.Get().InputSettings.RadialMenuTapTap))
		{
			Selectable selbutton = GetComponent<Selectable>();
			if(selbutton)
				selbutton.interactable=false;
		}
		ButtonText = GetComponentInChildren<Text>();
		if (ButtonText)
			DefaultTextColor = ButtonText.color;
		DefaultPosition = this.transform.localPosition;
	}

	void LateUpdate()
	{
	}

	public void TryClick()
	{
		if (AttachedSquad && !(CYEMainConfig.Get().InputSettings.RadialMenuTapTap))
		{
			Selectable selbutton = GetComponent<Selectable>();
			if(selbutton && selbutton.interactable)
				OnClick();
		}
	}

	public void OnUp()
	{
		if (CYEMainConfig.Get().InputSettings.RadialMenuSmoothNumberSetting)
		{

			// Searching from the parent finds a smooth controller on any object under the same
			// parent.
			CYESquadSmoothCountController SquadSmoothCountController = transform.parent.GetComponentInChildren<CYESquadSmoothCountController>();
			if (SquadSmoothCountController && SquadSmoothCountController.SmoothPeopleToSend > 0)
			{
				OnClick();
			}
		}
		isDown = false;
	}

	#region NGUI Methods

	public void OnDown()
	{
		isDown = true;
		isHover = true;
	}

	public void ResetOnDown()
	{
		isDown = false;
		isHover = false;
	}

	void ClearDownFlag()
	{
		isDown = false;
		isHover = false;
	}

	public void OnPointerExit()
	{
		isHover = false;
	}

	public void OnPointerEnter()
	{
		isHover = true;

		if (!(CYEMainConfig.Get().InputSettings.RadialMenuTapTap))
		{
			foreach (Transform item in this.transform.parent.transform)
			{
				Selectable selbutton = item.GetComponent<Selectable>();
				if(selbutton)
					selbutton.interactable = item == this.transform;
			}
		}
	}

	public void OnClick()
	{
		isHover = true;
		// This check runs before the smooth lookup, so with SquadCountToSent 0 nothing is sent
		// even if the smooth count is 5.
		if (AttachedSquad == null || SquadCountToSent <= 0)
		{
			return;
		}
		GameObject SquadCountButtonsParent = transform.parent.gameObject;
		if (SquadCountButtonsParent)
		{
			float FinalSquadCountToSent = SquadCountToSent;
			if (CYEMainConfig.Get().InputSettings.RadialMenuSmoothNumberSetting)
			{
				CYESquadSmoothCountController SquadSmoothCountController = transform.parent.GetComponentInChildren<CYESquadSmoothCountController>();
				if (SquadSmoothCountController && SquadSmoothCountController.SmoothPeopleToSend > 0)
				{
					// Example: a button count of 10 with a smooth count of 7 sends 7, while a
					// smooth count of 0 keeps 10.
					FinalSquadCountToSent = SquadSmoothCountController.SmoothPeopleToSend;
				}
			}
			InputMode.ReleaseSquadMove(FinalSquadCountToSent, AttachedDragEntry);
			DestroyAllSquadCountButtons();
		}
		else
		{
			Debug.Log("SquadCountButtonsParent not found!");
		}
	}

	#endregion
	/// <summary>
	/// Unity defers Destroy to the end of the frame, so the child list stays whole during the loop.
	/// </summary>
	public void DestroyAllSquadCountButtons()
	{
		GameObject SquadCountButtonsParent = transform.parent.gameObject;
		if (SquadCountButtonsParent)
		{
			foreach (Transform item in SquadCountButtonsParent.transform)
			{
				Destroy(item.gameObject);
			}
		}
	}

}
