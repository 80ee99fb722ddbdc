/*
 * Turns touch input into setup-phase click events, following one finger at a time. The first
 * finger to begin while none is tracked sends OnClickBegin, and its fingerId is kept in DragID.
 * That finger's moved and stationary frames send OnClickMove, and its ended or canceled phase
 * sends OnClickEnd and frees DragID. Other fingers are ignored. Events are dropped while
 * SetupPhaseController, set only in the base AfterInit, is null.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

/// <summary>
/// Handles clicks on the world/scene while in the setup phase.
/// </summary>
public class CYEInputModeSetupPhaseTouch : CYEInputModeSetupPhase
{
	// State -------------------------
	int DragID = -1;
	
	// Functions ==========================================================

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="mode"></param>
	/// <param name="inputController"></param>
	public CYEInputModeSetupPhaseTouch(CYEINPUTMODE mode, CYEInputController inputController)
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

		// Proces each touches.
		foreach (Touch eachTouch in Input.touches)
		{
			// Get point.
			switch (eachTouch.phase)
			{
				// Press.
				case TouchPhase.Began:
				{
					// A value below zero means no finger is tracked, so a second finger pressing
					// mid-drag starts nothing.
					if (DragID < 0)
					{
						Vector3 queryPos = Camera.main.ScreenToWorldPoint( eachTouch.position );
						if (SetupPhaseController)
						{
							SetupPhaseController.OnClickBegin(queryPos);
						}

						// Stored even when SetupPhaseController is null, so this finger's release
						// still frees DragID.
						DragID = eachTouch.fingerId;
					}
					break;
				}

				// Position shift / drag.
				case TouchPhase.Moved:
				{
					if (eachTouch.fingerId == DragID)
					{
						Vector3 queryPos = Camera.main.ScreenToWorldPoint( eachTouch.position );

						if (SetupPhaseController)
						{
							SetupPhaseController.OnClickMove(queryPos);
						}
					}
				}
				break;

				// Position shift / hold.
				case TouchPhase.Stationary:
				{
					if (eachTouch.fingerId == DragID)
					{
						Vector3 queryPos = Camera.main.ScreenToWorldPoint( eachTouch.position );

						if (SetupPhaseController)
						{
							SetupPhaseController.OnClickMove(queryPos);
						}
					}
				}
				break;

				// Release.
				case TouchPhase.Ended:
				{
					if (eachTouch.fingerId == DragID)
					{
						Vector3 queryPos = Camera.main.ScreenToWorldPoint( eachTouch.position );

						if (SetupPhaseController)
						{
							SetupPhaseController.OnClickEnd(queryPos);
						}

						DragID = -1;
					}
				}
				break;

				// Release.
				case TouchPhase.Canceled:
				{
					// Canceled frees DragID like Ended; otherwise no later touch could start a
					// drag.
					if (eachTouch.fingerId == DragID)
					{
						Vector3 queryPos = Camera.main.ScreenToWorldPoint( eachTouch.position );

						if (SetupPhaseController)
						{
							SetupPhaseController.OnClickEnd(queryPos);
						}

						DragID = -1;
					}
				}
				break;
			}
		}
	}

}
