/*
 * Binds itself to the owning player's items controller, fetched from the in-game UI on each player
 * update. Every frame it turns the controller's input mode off once no item is selected, and
 * CancelDrag does the same on request.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CYEInputModeItems : CYEInputMode
{
	public EventSystem GlobalEventSystem = null;
	protected CYEItemsController MyItemsController = null;

	public CYEInputModeItems(CYEINPUTMODE mode, CYEInputController inputController) : base(mode, inputController)
	{
		// Finds the scene object named EventSystem; if it does not exist, the constructor throws
		// NullReferenceException.
		GlobalEventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();
	}

	public override void UpdatePlayer()
	{
		base.UpdatePlayer();
		CYEItemsController itemsController = null;

		if (CYEIngameUI.Get())
		{
			itemsController = CYEIngameUI.Get().GetItemsControllerForPlayer(InputController.OwningPlayer);
		}

		// When no controller is found, the previous binding is kept.
		if (itemsController)
		{
			MyItemsController = itemsController;
			MyItemsController.SetInputMode(this);
		}
	}

	public override void Update()
	{
		base.Update();
		if (MyItemsController && !MyItemsController.CurrentSelectedItem)
		{
			MyItemsController.DisableInputMode();
		}
	}

	public void CancelDrag()
	{
		if (MyItemsController)
		{
			MyItemsController.DisableInputMode();
		}
	}
}
