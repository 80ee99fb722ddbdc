using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

/// <summary>
/// Handles clicks on the main manu via Gamepad input.
/// </summary>
public class CYEInputModeMainManuPad : CYEInputModeGame
{
	// References -------------------------
	private CYEPadController MyPadController;

	// State -------------------------
	private Vector2 VirtualCursorPosition = new Vector2(-666, -666);
	private Vector2 SmoothPos = Vector2.zero;

	// Functions ==========================================================

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="mode"></param>
	/// <param name="inputController"></param>
	public CYEInputModeMainManuPad(CYEINPUTMODE mode, CYEInputController inputController)
		: base(mode, inputController)
	{
		// Assumes this mode is only built with a pad controller. Any other controller type makes
		// this cast throw.
		MyPadController = (CYEPadController)inputController;
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	public override void Update() 
	{
		base.Update();

		// Is the game not running, abort.
		if (Time.timeScale <= 0.0f)
		{
			// While time scale is zero or below, the cursor, button handling and shared drag
			// positions stay as they were last frame.
			return;
		}

		// Update virtual cursor position.
		if (MyPadController)
		{
			// Without a pad controller the cursor keeps its previous value.
			VirtualCursorPosition = (Vector2)MyPadController.UpdateVirtualCursorPosition();
		}

		// Action button down?
		if (MyPadController.GetButtonDown(CYEPadController.PAD_BUTTON.A)) 
		{
			OnActionButtonDown();
			// Gamepad drags use the virtual cursor for the shared screen-space start position,
			// where mouse input would use the pointer.
			CYEInputModeGame.StartScreenDragPosition = (Vector3)VirtualCursorPosition;
		}
		
		// Action button up?
		if (MyPadController.GetButtonDown(CYEPadController.PAD_BUTTON.A)) 
		{
			OnActionButtonUp();
		}

		// Virtual cursor position.
		CYEInputModeGame.CurrentScreenDragPosition = (Vector3)VirtualCursorPosition;
	}

	/// <summary>
	/// LateUpdate is called at the end of the update life cycle (for this object).
	/// </summary>
	public override void LateUpdate() 
	{
		// Base.
		base.LateUpdate();
	}

	/// <summary>
	/// Action button was pressed.
	/// </summary>
	private void OnActionButtonDown()
	{
	}

	/// <summary>
	/// Action button was released.
	/// </summary>
	private void OnActionButtonUp()
	{
	}
}
