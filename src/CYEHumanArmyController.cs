using UnityEngine;

/// <summary>
/// The army of a human player: its orders come from an input controller (mouse and keyboard, a gamepad or touch).
/// The world collects these with GetComponents&lt;CYEHumanArmyController&gt;(); the main menu holds one too.
/// </summary>
public class CYEHumanArmyController : CYEArmyController
{
	// Set in the scene; when empty, a free input controller of this object is taken, or one is added.
	public CYEInputController InputController;

	void Awake()
	{
		if (!InputController)
		{
			// This runs in Awake so the controller is already chosen when Start calls Init.
			InputController = TakeFreeInputController();
		}
	}

	/// <summary>
	/// This hides the base Start. The base Start runs first, and then the input controller is bound
	/// to Player.
	/// </summary>
	new void Start()
	{
		base.Start();

		if (InputController)
		{
			InputController.Init(Player);
		}
	}

	public override void ChangePlayer(CYE_PLAYER newPlayer)
	{
		base.ChangePlayer(newPlayer);

		if (InputController)
		{
			InputController.ChangePlayer(newPlayer);
		}
	}

	private CYEInputController TakeFreeInputController()
	{
		// Several human armies on one object each need their own controller. A controller counts
		// as taken when another human army already references it.
		CYEHumanArmyController[] humans = GetComponents<CYEHumanArmyController>();

		foreach (CYEInputController controller in GetComponents<CYEInputController>())
		{
			bool isTaken = false;
			foreach (CYEHumanArmyController human in humans)
			{
				if (human != this && human.InputController == controller)
				{
					isTaken = true;
					break;
				}
			}

			if (!isTaken)
			{
				return controller;
			}
		}

		// Disconnected pad slots come back as empty names, so only a non-empty name counts as a
		// connected pad.
		bool isPadConnected = false;
		foreach (string joystickName in Input.GetJoystickNames())
		{
			if (!string.IsNullOrEmpty(joystickName))
			{
				isPadConnected = true;
				break;
			}
		}

		// A pad is used only when there is no mouse. Touch is used only when there is no mouse and
		// touch is supported. Mouse and keyboard is the fallback.
		if (isPadConnected && !Input.mousePresent)
		{
			CYEPadController padController = gameObject.AddComponent<CYEPadController>();
			// PadID is the army's 1-based position among the human armies on this object, so the
			// second one gets pad 2.
			padController.PadID = System.Array.IndexOf(humans, this) + 1;
			return padController;
		}

		if (!Input.mousePresent && Input.touchSupported)
			return gameObject.AddComponent<CYETouchInputController>();

		return gameObject.AddComponent<CYEMouseKeyboardInputController>();
	}
}
