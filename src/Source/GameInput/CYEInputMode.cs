using UnityEngine;

/// <summary>
/// Base of the input modes: one mode of an input controller (game, items, setup phase, main menu, none).
/// The controller makes its modes in CreateInputModes and runs the current one each frame.
/// </summary>
public class CYEInputMode
{
	protected CYEINPUTMODE Mode;
	protected CYEInputController InputController;

	public CYEInputMode(CYEINPUTMODE mode, CYEInputController inputController)
	{
		Mode = mode;
		InputController = inputController;
	}

	public CYEInputController OwnerController
	{
		get { return InputController; }
	}

	/// <summary>
	/// Called once all the controller's modes are made.
	/// </summary>
	public virtual void AfterInit()
	{
	}

	/// <summary>
	/// Called when the controller's player changes.
	/// </summary>
	public virtual void UpdatePlayer()
	{
	}

	public virtual void OnEnter()
	{
	}

	public virtual void OnExit()
	{
	}

	public virtual void Update()
	{
	}

	public virtual void LateUpdate()
	{
	}
}
