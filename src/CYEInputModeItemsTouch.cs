using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

/// <summary>
/// Handles clicks on the world/scene via touch input.
/// </summary>
public class CYEInputModeItemsTouch : CYEInputModeItems
{
	// State -------------------------
	int DragID = -1;
	
	// Functions ==========================================================

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="mode"></param>
	/// <param name="inputController"></param>
	public CYEInputModeItemsTouch(CYEINPUTMODE mode, CYEInputController inputController)
		: base(mode, inputController)
	{
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	public override void Update()
	{		
		// Base update first. Below, the GUI state is worked out for the whole frame before any
		// touch is handled.
		base.Update();

		// Check if pointed over GUI. This involves a raycast.
		Touch[] myTouches = Input.touches;
		bool overGUI = false;

		if (OwnerController.GlobalEventSystem)
		{
			// Pointer 0.
			if (OwnerController.GlobalEventSystem.IsPointerOverGameObject(0))
			{
				overGUI = true;
			}
			// Touches.
			else
			{
				foreach (Touch eachTouch in myTouches)
				{
					if (OwnerController.GlobalEventSystem.IsPointerOverGameObject(eachTouch.fingerId))
					{
						overGUI = true;
					}
				}
			}
		}

		if (MyItemsController)
		{
			// One flag covers all fingers for this frame.
			MyItemsController.IsPointerOverGameObject = overGUI;
		}
		
		// Proces each touches.
		foreach (Touch eachTouch in myTouches)
		{
			// Get point.
			Vector3 queryPos = Camera.main.ScreenToWorldPoint( eachTouch.position );
			// This check is done per finger, so a finger off the UI may still click the world
			// while another finger rests on UI.
			bool processWorldClick = MyItemsController && (!OwnerController.GlobalEventSystem || !OwnerController.GlobalEventSystem.IsPointerOverGameObject(eachTouch.fingerId));

			// Process.
			switch (eachTouch.phase)
			{
				// Press.
				case TouchPhase.Began:
				{
					// Only one finger drags at a time. A Began from any other finger is ignored
					// until the dragging finger lifts.
					if (DragID < 0)
					{
						// Initial move + click.
						if (processWorldClick == true)
						{
							// The move is sent before the press, so the controller knows the
							// position first.
							MyItemsController.OnClickMove(queryPos);
							MyItemsController.OnClickBegin(queryPos);
						}

						// The finger is taken even when it started over UI. Such a finger still
						// blocks other fingers until it ends.
						DragID = eachTouch.fingerId;
					}
					break;
				}

				// Position shift / move.
				case TouchPhase.Moved:
				{
					// Only the dragging finger moves the world cursor.
					if (eachTouch.fingerId == DragID && processWorldClick == true)
					{
						MyItemsController.OnClickMove(queryPos);
					}
				}
				break;

				// Position shift / move.
				case TouchPhase.Stationary:
				{
					// Position shift.
					if (eachTouch.fingerId == DragID && processWorldClick == true)
					{
						MyItemsController.OnClickMove(queryPos);
					}
				}
				break;

				// Release.
				case TouchPhase.Ended:
				{
					// Position shift.
					if (eachTouch.fingerId == DragID)
					{
						if (processWorldClick == true)
						{
							MyItemsController.OnClickMove(queryPos);
							MyItemsController.OnClickBegin(queryPos);
						}

						DragID = -1;
					}
				}
				break;

				// Release.
				case TouchPhase.Canceled:
				{
					// Position shift.
					if (eachTouch.fingerId == DragID)
					{
						if (processWorldClick == true)
						{
							MyItemsController.OnClickMove(queryPos);
							MyItemsController.OnClickBegin(queryPos);
						}

						DragID = -1;
					}
				}
				break;
			}
		}
	}
}
