using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

/// <summary>
/// Handles clicks on the world/scene via pad input.
/// </summary>
public class CYEInputModeItemsPad : CYEInputModeItems
{
	// References -------------------------
	private CYEPadController MyPadController;

	// State -------------------------
	private bool DuringDrag;
	/// <summary>
	/// The press below uses the position from the previous frame. On the first frame it uses this
	/// initial value.
	/// </summary>
	private Vector2 VirtualCursorPosition = new Vector2(-666, -666);

	// Functions ==========================================================

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="mode"></param>
	/// <param name="inputController"></param>
	public CYEInputModeItemsPad(CYEINPUTMODE mode, CYEInputController inputController)
		: base(mode, inputController)
	{
		// The cast throws unless the controller is a CYEPadController, so this mode may only be
		// built for pads.
		MyPadController = (CYEPadController)inputController;
	}

	/// <summary>
	/// Update is called once per frame.
	/// </summary>
	public override void Update()
	{
		// Is story map battle in progress?
		if (CYEStoryMapUI.Get() && CYEStoryMapUI.Get().IsBattlePanelActive() == true)
		{
			// While the story map battle panel is up, nothing here runs, not even the base update.
			return;
		}

		base.Update();
		if (MyItemsController)
		{
			// A pad never points at UI, so world clicks are never blocked by it.
			MyItemsController.IsPointerOverGameObject = false; // Pad / mouse / keyboard state.
		}

		if (MyPadController)
		{			
			// Enable cursor.
			if (MyPadController && MyPadController.PadCursor && Time.timeScale > 0.0f && MyPadController.WasFirstPadMove == true && MyPadController.PadCursor.GetActive() == false)
			{
				MyPadController.PadCursor.SetActive(true);
			}		

			// Process press point.
			if (MyPadController.GetButtonDown(CYEPadController.PAD_BUTTON.A)) 
			{
				// This reads VirtualCursorPosition before it is updated below, so the click lands
				// where the cursor was last frame.
				Vector3 myqPos = Camera.main.ScreenToWorldPoint( (Vector3)VirtualCursorPosition );

				if (MyItemsController && !MyItemsController.IsPointerOverGameObject)
				{
					MyItemsController.OnClickBegin(myqPos);
				}

				DuringDrag = true;
			}

			// Update cursor.
			VirtualCursorPosition = (Vector2)MyPadController.UpdateVirtualCursorPosition();
			// The snapped position replaces the raw one. UpdateVirtualCursorPosition must still be
			// called to move the cursor.
			VirtualCursorPosition = MyPadController.SnappedCursorPosition;
			Vector3 drag_pos = Camera.main.ScreenToWorldPoint( (Vector3)VirtualCursorPosition);

			// Process drag.
			if (MyItemsController)
			{
				MyItemsController.OnClickMove(drag_pos);
			}

			// Process release point.
			if (MyPadController.GetButtonDown(CYEPadController.PAD_BUTTON.A)) 
			{				
				DuringDrag = false;
			}
			else 
			if (MyPadController.GetButtonDown(CYEPadController.PAD_BUTTON.B)) 
			{
				// Immediately process click.
				if (MyItemsController && MyItemsController.CurrentSelectedItem)
				{
					MyItemsController.CurrentSelectedItem.OnClick();
				}
			}

		}
	}

}
