using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

/// <summary>
/// Handles clicks on the main manu via mouse / keyboard input.
/// </summary>
public class CYEInputModeMainManu : CYEInputModeGame
{
	// Functions ==========================================================

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="mode"></param>
	/// <param name="inputController"></param>
	public CYEInputModeMainManu(CYEINPUTMODE mode, CYEInputController inputController)
		: base(mode, inputController)
	{
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	public override void Update() 
	{
		// Back.
		if ( Input.GetKeyDown(KeyCode.Escape) ) 
		{
			// An active squad move or drag takes priority. Escape only cancels it this frame and
			// leaves popups and menu panels as they are.
			if (CurrentMovedSquad || DragEntries.Count > 0)
			{
				CancelDrag();
			}
			// Close popups, quit if needed.
			else
			if (CYEGenericMessageBox.GetCurrentMessageBox() == null && CYEGenericUILocker.GetCurrentUILocker() == null && CYEMainMenuUI.Get()) 
			{
				// Game credits, back to main menu.
				if (CYEMainMenuUI.Get().IsCreditsPanelActive()) 
				{
					// Credits are checked before the panel, so Escape from credits returns to the
					// menu rather than going back or quitting.
					CYEMainMenuUI.Get().SetCreditsPanelActive(false);
				}
				else
				// Main menu shows, current panel is null -> quit.
				if (CYEMainMenuUI.Get().CurrentPanel == null) 
				{
					// Escape with no panel open and no popup or UI lock exits.
					CYEMainMenuUI.Get().OnExit();
				}
				// Main menu shows, current panel not null -> back.
				else 
				{
					CYEMainMenuUI.Get().OnBackButtonClick();
				}
			}
		}
	}

	/// <summary>
	/// LateUpdate is called at the end of the update life cycle (for this object).
	/// </summary>
	public override void LateUpdate() 
	{
		// Base.
		base.LateUpdate();
	}
}
