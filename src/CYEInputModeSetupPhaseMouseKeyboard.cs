using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

/// <summary>
/// Handles clicks on the world/scene while in the setup phase.
/// </summary>
public class CYEInputModeSetupPhaseMouseKeyboard : CYEInputModeSetupPhase
{
	// State -------------------------
	private bool DuringDrag;

	// Functions ==========================================================

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="mode"></param>
	/// <param name="inputController"></param>
	public CYEInputModeSetupPhaseMouseKeyboard(CYEINPUTMODE mode, CYEInputController inputController)
		: base(mode, inputController)
	{
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	public override void Update() 
	{
		base.Update();

		// Press point.
		if (Input.GetMouseButtonDown(0))
		{
			Vector3 queryPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

			if (SetupPhaseController)
			{
				SetupPhaseController.OnClickBegin(queryPos);
			}

			// Set after OnClickBegin, so the drag step below also sends OnClickMove in the press
			// frame.
			DuringDrag = true;
		}

		// Drag.
		if (DuringDrag == true)
		{
			// Runs every frame while the button is held, even when the mouse has not moved.
			Vector3 queryPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

			if (SetupPhaseController)
			{
				SetupPhaseController.OnClickMove(queryPos);
			}
		}

		// Release point.
		if (Input.GetMouseButtonUp(0))
		{
			Vector3 queryPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

			if (SetupPhaseController)
			{
				SetupPhaseController.OnClickEnd(queryPos);
			}

			// Cleared only after the drag step. A press and release in the same frame still yields
			// Begin, Move, End in that order.
			DuringDrag = false;
		}
	}

}
