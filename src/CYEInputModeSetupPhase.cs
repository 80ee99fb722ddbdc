using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

/// <summary>
/// Handles clicks on the world/scene while in the setup phase.
/// </summary>
public class CYEInputModeSetupPhase : CYEInputMode
{
	// References -------------------------
	public EventSystem GlobalEventSystem;
	protected CYEMainSetupPhaseController SetupPhaseController; // Must be updated by derived class, based on user input.

	// Functions ==========================================================

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="mode"></param>
	/// <param name="inputController"></param>
	public CYEInputModeSetupPhase(CYEINPUTMODE mode, CYEInputController inputController)
		: base(mode, inputController)
	{
		// Throws if the scene has no object named "EventSystem" when this mode is constructed.
		GlobalEventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();
	}

	/// <summary>
	/// Called after all has been initialized.
	/// </summary>
	public override void AfterInit()
	{		
		CYEMainSetupPhaseController setup_phase_controller = CYEMainSetupPhaseController.Get();

		// Only the mode of the current player binds to the controller. For the other players
		// SetupPhaseController stays null, so their handlers do nothing.
		if (setup_phase_controller && setup_phase_controller.CurrentPlayer == InputController.OwningPlayer)
		{
			SetupPhaseController = setup_phase_controller;
			SetupPhaseController.SetInputMode(this);
		}
	}

	/// <summary>
	/// Cancels any changes, resets visuals if needed.
	/// </summary>
	public void CancelDrag()
	{
		// Does nothing when this mode never bound to the controller in AfterInit.
		if (SetupPhaseController)
		{
			SetupPhaseController.DisableInputMode();
		}
	}

}
