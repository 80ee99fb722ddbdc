/*
 * Maps touches to squad drags, using each touch's fingerId as both drag ID and pointer ID, so
 * several fingers can drag at once. Update refreshes the radial menus, then for each touch starts
 * an attempt on Began, follows it on Moved or Stationary, and ends it on Ended or Canceled. When
 * no touch began, moved or stayed still this frame, menus are repositioned, and entries whose
 * finger is gone and that show no count buttons are removed. LateUpdate clears button down flags
 * and, when RadialMenuTapTap is off, sends squads whose finger has lifted.
 */
using UnityEngine;

public class CYEInputModeGameTouch : CYEInputModeGame
{
	public CYEInputModeGameTouch(CYEINPUTMODE mode, CYEInputController inputController) : base(mode, inputController) {}

	public override void Update()
	{
		base.Update();
		bool b_IsTouchInAction = false;
		var touches = Input.touches;
		
		foreach (var touch in touches)
		{
			UpdateRadialMenu(touch.position, touch.fingerId, false);
		}

		foreach (var touch in touches)
		{
			bool bSquadMovedInTouch = false;
			
			switch (touch.phase)
			{
				case TouchPhase.Began:
				{
					StartScreenDragPosition = Input.mousePosition;
					Vector3 screenPoint = Camera.main.ScreenToWorldPoint(touch.position);
					OnDragAttemptStart(screenPoint, touch.fingerId, touch.fingerId);
					b_IsTouchInAction = true;
					break;
				}
				case TouchPhase.Moved:
				{
					Vector3 screenPoint = Camera.main.ScreenToWorldPoint(touch.position);
					UpdateDrag(screenPoint, touch.fingerId, touch.fingerId, true);
					bSquadMovedInTouch = true;
					b_IsTouchInAction = true;
					break;
				}
				case TouchPhase.Stationary:
				{
					Vector3 screenPoint = Camera.main.ScreenToWorldPoint(touch.position);
					UpdateDrag(screenPoint, touch.fingerId, touch.fingerId, true);
					bSquadMovedInTouch = true;
					b_IsTouchInAction = true;
					break;
				}
				case TouchPhase.Ended:
					OnTouchEnded(touch);
					break;
				case TouchPhase.Canceled:
					OnTouchEnded(touch);
					break;
			}
			CurrentScreenDragPosition = touch.position;
			
			// With automatic paths on, a remembered squad owned by this player keeps following a
			// touch that did not already update a drag this frame, such as one that just began or
			// ended.
			if (bSquadMovedInTouch == false && !CYEWorldController.Get().StoryMapController && CYEMainConfig.Get().InputSettings.AutomaticPath && CurrentMovedSquad && InputController.OwningPlayer == CurrentMovedSquad.Player)
			{
				Vector3 screenPoint = Camera.main.ScreenToWorldPoint(touch.position);
				UpdateDrag(screenPoint, touch.fingerId, touch.fingerId, true);
			}
		}
		
		if (b_IsTouchInAction == false)
		{
			// Runs only when no touch is active. Each entry with a menu parent tracks its finger
			// if that finger is still listed, or else its last drag position, and UpdateDrag
			// refreshes where the menu is placed.
			for (int i=0, imax=DragEntries.Count; i<imax; i++)
			{
				CYEInputModeGame.DragEntry dragEntry = DragEntries[i];
				if (dragEntry.SquadCountButtonsParentObject)
				{
					Vector3 dragEntryPos = dragEntry.ScreenLastDragPos;
					int dragEntryID = dragEntry.ID;
					foreach (var touch in touches)
					{
						if (touch.fingerId == dragEntry.ID)
						{
							dragEntryPos = touch.position;
							break;
						}
					}
					
					UpdateRadialMenu(dragEntryPos, dragEntryID, false);
					UpdateDrag(Camera.main.ScreenToWorldPoint(dragEntryPos), dragEntry.ID, dragEntry.PointerID, true); //to update menu position
				}
			}
		}

		if (b_IsTouchInAction == false)
		{
			// Iterates backwards because RemoveDrag shrinks DragEntries. Entries still showing
			// count buttons are kept, so their menu stays open after the finger lifts.
			for (int i=DragEntries.Count-1; i>=0; i--)
			{
				bool find = false;
				foreach (var touch in touches)
				{
					if (touch.fingerId == DragEntries[i].ID)
					{
						find = true;
						break;
					}
				}
				if (find == false)
				{
					if (!DragEntries[i].SquadCountButtonsParentObject || DragEntries[i].SquadCountButtonsParentObject.transform.childCount <= 0)
					{
						RemoveDrag(DragEntries[i]);
					}
				}
			}
		}
	}

	public override void LateUpdate()
	{
		base.LateUpdate();
		UnityEngine.Touch[] touches = UnityEngine.Input.touches;
		foreach (UnityEngine.Touch touch in touches)
		{
			switch (touch.phase)
			{
				case UnityEngine.TouchPhase.Began:
				{
					break;
				}
				
				case UnityEngine.TouchPhase.Moved:
				{
					break;
				}
				
				case UnityEngine.TouchPhase.Stationary:
				{
					break;
				}
				
				case UnityEngine.TouchPhase.Ended:
				{
					CYEInputModeGame.DragEntry entryEnded = GetDragEntry(touch.fingerId);
					if (entryEnded != null && entryEnded.SquadCountButtonsParentObject)
					{
						// Sent without DontRequireReceiver, unlike the mouse and pad modes, so
						// Unity logs an error if no child handles ClearDownFlag.
						entryEnded.SquadCountButtonsParentObject.BroadcastMessage("ClearDownFlag");
					}
					break;
				}
				
				case UnityEngine.TouchPhase.Canceled:
				{
					CYEInputModeGame.DragEntry entryCanceled = GetDragEntry(touch.fingerId);
					if (entryCanceled != null && entryCanceled.SquadCountButtonsParentObject)
					{
						entryCanceled.SquadCountButtonsParentObject.BroadcastMessage("ClearDownFlag");
					}
					break;
				}
			}
		}
		
		for (int i=0, imax=DragEntries.Count; i<imax; i++)
		{
			var entry = DragEntries[i];
			if (entry == null)
				continue;
			
			bool bIsSquadDown = false;
			foreach (UnityEngine.Touch touch in touches)
			{
				if (touch.fingerId == entry.ID)
				{
					bIsSquadDown = true;
					break;
				}
			}
			
			// When RadialMenuTapTap is off, an entry whose finger is gone, which has a path and
			// shows no count buttons, is sent with its inactive plus active HP sum; UpdateHPSum is
			// not called first. Then i and imax are stepped back as though the entry had left the
			// list.
			if (!bIsSquadDown && CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend && !CYEMainConfig.Get().InputSettings.RadialMenuTapTap && entry.Path.Count > 0 && entry.SquadCountButtonsParentObject && entry.SquadCountButtonsParentObject.transform.childCount <= 0)
			{
				entry.PeopleToSend = entry.DraggedSquad.InactivePeopleHPSumValue + entry.DraggedSquad.PeopleHPSumValue;
				ReleaseSquadMove(entry.PeopleToSend, entry);
				i--;
				imax--;
			}
			
			if (bIsSquadDown)
			{
				if (entry != null && entry.SquadCountButtonsParentObject)
				{
					entry.SquadCountButtonsParentObject.BroadcastMessage("ClearDownFlag");
				}
			}
		}
	}

	private void OnTouchEnded(UnityEngine.Touch touch)
	{
		bool bSquadReleased = false;
		// Sends directly under the same rule as LateUpdate. Otherwise, unless a click on something
		// was flagged, the drag attempt ends at the touch position; a flagged click is cleared and
		// returns before TryClick.
		CYEInputModeGame.DragEntry entryNotEnded = GetDragEntry(touch.fingerId);
		if (entryNotEnded != null && entryNotEnded.SquadCountButtonsParentObject)
		{
			if (CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend && !CYEMainConfig.Get().InputSettings.RadialMenuTapTap && entryNotEnded.Path.Count > 0 && entryNotEnded.SquadCountButtonsParentObject.transform.childCount <= 0)
			{
				entryNotEnded.PeopleToSend = entryNotEnded.DraggedSquad.InactivePeopleHPSumValue + entryNotEnded.DraggedSquad.PeopleHPSumValue;
				ReleaseSquadMove(entryNotEnded.PeopleToSend, entryNotEnded);
				bSquadReleased = true;
			}
		}
		
		if (IsClickOnSomething)
		{
			IsClickOnSomething = false;
			return;
		}
		
		if (!bSquadReleased)
		{
			Vector3 screenPoint = Camera.main.ScreenToWorldPoint(touch.position);
			OnDragAttemptEnd(screenPoint, touch.fingerId, touch.fingerId);
		}

		// Looked up again because the send or the drag end above may have changed the entry list.
		CYEInputModeGame.DragEntry entry = GetDragEntry(touch.fingerId);
		if (entry != null && entry.SquadCountButtonsParentObject)
		{
			entry.SquadCountButtonsParentObject.BroadcastMessage("TryClick");
		}
	}
}
