/*
 * Feeds mouse input to the bound items controller. Each frame it reports whether the pointer is
 * over UI and passes the cursor's world point to OnClickMove, and on a left press that is not over
 * UI it calls OnClickBegin.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CYEInputModeItemsMouseKeyboard : CYEInputModeItems
{
	private bool DuringDrag;
	public CYEInputModeItemsMouseKeyboard(CYEINPUTMODE mode, CYEInputController inputController) : base(mode, inputController) {}

	public override void Update()
	{
		base.Update();
		if (MyItemsController)
		{
			// Uses OwnerController's event system, not this class's GlobalEventSystem field.
			MyItemsController.IsPointerOverGameObject = OwnerController.GlobalEventSystem && OwnerController.GlobalEventSystem.IsPointerOverGameObject();
		}

		if (Input.GetMouseButtonDown(0))
		{
			Vector3 mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);

			if (MyItemsController)
			{
					if (OwnerController.GlobalEventSystem == null || !OwnerController.GlobalEventSystem.IsPointerOverGameObject())
					{
						MyItemsController.OnClickBegin(mouse);
					}
			}
			// Set on every left press, whether or not OnClickBegin ran, and cleared on release.
			DuringDrag = true;
		}
		
		Vector3 screenPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);

		if (MyItemsController)
		{
			// OnClickMove is called every frame, whether or not a button is held.
			MyItemsController.OnClickMove(screenPoint);
		}

		if (Input.GetMouseButtonUp(0))
		{
			DuringDrag = false;
		}
	}
}
