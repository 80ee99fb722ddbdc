/*
 * Turns mouse input into the squad-drag calls inherited from CYEInputModeGame, once per frame. A
 * left press starts a drag attempt at the cursor's world point. A left release either sends the
 * first drag entry's squad or ends the attempt. A right press closes the radial menu's count
 * buttons or cancels the newest drag, and a middle press sends the first entry at once. LateUpdate
 * clears button down flags after Update has broadcast TryClick in the same frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CYEInputModeGameMouseKeyboard : CYEInputModeGame
{
	public CYEInputModeGameMouseKeyboard(CYEINPUTMODE mode, CYEInputController inputController) : base(mode, inputController) {}

	public override void Update()
	{
		base.Update();
		// The radial menu follows the raw screen-space cursor, using ID 0 as every drag call in
		// this mode does.
		if (DragEntries.Count > 0)
			UpdateRadialMenu(Input.mousePosition, 0, false);

		if (Input.GetMouseButtonDown(1))
		{
			// Walks the entries newest first and acts only on the first non-null one. If it shows
			// count buttons they are destroyed and the drag stays; otherwise the drag is removed.
			// Either way Update returns here, so no other input is handled this frame.
			for (int i=DragEntries.Count-1; i>=0; i--)
			{
				var entry = DragEntries[i];
				if (entry != null)
				{
					if (entry.SquadCountButtonsParentObject && entry.SquadCountButtonsParentObject.transform.childCount > 0)
					{
						foreach (Transform child in entry.SquadCountButtonsParentObject.transform)
						{
							Object.Destroy(child.gameObject);
						}
						return;
					}
					RemoveDrag(entry);
					CurrentMovedSquad = null;
					return;
				}
			}
		}

		if (Input.GetMouseButtonDown(2))
		{
			// Middle click sends only when the first entry has a path. With
			// RadialMenuForPeopleToSend on, the count is the squad's inactive plus active HP sum,
			// refreshed by UpdateHPSum first.
			if (DragEntries.Count > 0 && DragEntries[0].Path.Count > 0)
			{
				if (CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend && DragEntries[0].DraggedSquad)
				{
					DragEntries[0].DraggedSquad.UpdateHPSum();
					DragEntries[0].PeopleToSend = DragEntries[0].DraggedSquad.InactivePeopleHPSumValue + DragEntries[0].DraggedSquad.PeopleHPSumValue;
				}
				ReleaseSquadMove(DragEntries[0].PeopleToSend, DragEntries[0]);
			}
		}

		if (Input.GetMouseButtonDown(0))
		{
			OnMouseButtonDown();
			// Set after OnMouseButtonDown, so that call still sees the previous start position.
			StartScreenDragPosition = Input.mousePosition;
		}

		if (Input.GetMouseButtonUp(0))
		{
			OnMouseButtonUp();
			// TryClick goes to every entry's count-button children; receivers are optional.
			for (int i=DragEntries.Count-1; i>=0; i--)
			{
				var entry = DragEntries[i];
				if (entry != null)
				{
					if (entry.SquadCountButtonsParentObject)
						entry.SquadCountButtonsParentObject.BroadcastMessage("TryClick", SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		CurrentScreenDragPosition = Input.mousePosition;

		// Both branches make the same call. The first keeps an automatic path following the cursor
		// when no drag entry exists, but only outside the story map and only for a remembered
		// squad owned by this player.
		if (DragEntries.Count == 0 && !CYEWorldController.Get().StoryMapController && CYEMainConfig.Get().InputSettings.AutomaticPath && CurrentMovedSquad && InputController.OwningPlayer == CurrentMovedSquad.Player)
		{
			Vector3 screenPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			UpdateDrag(screenPoint, 0, -1, Input.GetMouseButton(0));
		}
		else if (DragEntries.Count > 0)
		{
			Vector3 screenPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			UpdateDrag(screenPoint, 0, -1, Input.GetMouseButton(0));
		}
	}

	public override void LateUpdate()
	{
		base.LateUpdate();
		// Runs after Update's TryClick broadcast, so buttons are checked for a click before their
		// down flag is cleared.
		if (Input.GetMouseButtonUp(0))
		{
			for (int i=DragEntries.Count-1; i>=0; i--)
			{
				var entry = DragEntries[i];
				if (entry != null)
				{
					if (entry.SquadCountButtonsParentObject)
						entry.SquadCountButtonsParentObject.BroadcastMessage("ClearDownFlag", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	private void OnMouseButtonDown()
	{
		Vector3 screenPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		OnDragAttemptStart(screenPoint, 0, -1);
	}

	private void OnMouseButtonUp()
	{
		// Release sends right away only when RadialMenuTapTap is off, the first entry has a path
		// and it shows no count buttons; in every other case the release goes to OnDragAttemptEnd.
		if (DragEntries.Count > 0 && !CYEMainConfig.Get().InputSettings.RadialMenuTapTap && DragEntries[0].Path.Count > 0 && DragEntries[0].SquadCountButtonsParentObject.transform.childCount <= 0)
		{
			if (CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend && DragEntries[0].DraggedSquad)
			{
				DragEntries[0].DraggedSquad.UpdateHPSum();
				DragEntries[0].PeopleToSend = DragEntries[0].DraggedSquad.InactivePeopleHPSumValue + DragEntries[0].DraggedSquad.PeopleHPSumValue;
			}
			ReleaseSquadMove(DragEntries[0].PeopleToSend, DragEntries[0]);
		}
		else
		{
			Vector3 screenPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			OnDragAttemptEnd(screenPoint, 0, -1);
		}
	}
}
