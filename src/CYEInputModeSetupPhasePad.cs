using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

/// <summary>
/// Handles clicks on the world/scene while in the setup phase.
/// </summary>
public class CYEInputModeSetupPhasePad : CYEInputModeSetupPhase
{
	// Functions ==========================================================

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="mode"></param>
	/// <param name="inputController"></param>
	public CYEInputModeSetupPhasePad(CYEINPUTMODE mode, CYEInputController inputController)
		: base(mode, inputController)
	{
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	public override void Update() 
	{
		// Base.
		base.Update();
	}

}
