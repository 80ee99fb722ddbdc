/*
 * Drives squad drags from a gamepad, using the virtual cursor of the CYEPadController this mode is
 * built with in place of a mouse. Each Update first checks whether a drag owned by the pad's
 * player shows count buttons, and hides the pad cursor while one does. For that radial menu, the
 * right stick moves SmoothPos around the menu, the left stick presses the nearest button, and A,
 * B, Y and X click or close specific buttons. Unless A was used on the menu, pressing and
 * releasing A starts and ends drag attempts, and UpdateDrag follows the virtual cursor or
 * SmoothPos. The stick state fields persist between frames and are reset together when B is
 * pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CYEInputModeGamePad : CYEInputModeGame
{
	/// <summary>
	/// Gathers unscaled time while a count display exists and the right stick is unused; the left
	/// stick may press a button only after 0.175 s.
	/// </summary>
	private float TimeSinceSmoothAppear = 0f;
	/// <summary>
	/// Starts at a negative, off-screen position until UpdateVirtualCursorPosition replaces it.
	/// </summary>
	private Vector2 VirtualCursorPosition = new Vector2(-666, -666);

	/// <summary>
	/// Set when the left stick pressed a button down, so that returning the stick near the center
	/// releases that button.
	/// </summary>
	private bool WasLeftStickDown = false;

	/// <summary>
	/// True once the right stick has steered the radial menu. It then blocks left-stick selection
	/// and the Y shortcut until B is pressed, or until a menu entry has no count controller.
	/// </summary>
	private bool WasSomeSmooth = false;

	/// <summary>
	/// Screen position of the right-stick pointer on the radial menu. It is kept on a ring around
	/// the menu pivot and is used for UpdateDrag in frames where the stick moved it.
	/// </summary>
	private Vector2 SmoothPos = Vector2.zero;

	private CYEPadController MyPadController = null;

	public CYEInputModeGamePad(CYEINPUTMODE mode, CYEInputController inputController) : base(mode, inputController)
	{
		// Direct cast: any controller type other than CYEPadController throws InvalidCastException
		// here.
		MyPadController = (CYEPadController)inputController;
	}

	public override void Update()
	{
		// All input, base.Update included, is skipped while the story map's battle panel is open.
		if (!!CYEStoryMapUI.Get() && CYEStoryMapUI.Get().IsBattlePanelActive())
		{
			return;
		}

		base.Update();

		// While the game is paused (timeScale 0 or below), nothing after base.Update runs.
		if (Time.timeScale <= 0)
			return;
		
		bool bSomeMenu = false;
		// This first pass only finds whether the pad's player has a drag with count buttons shown,
		// which decides the pad cursor's visibility.
		for (int i=DragEntries.Count-1; i>=0; i--)
		{
			var entry = DragEntries[i];
			if (entry != null && entry.DraggedSquad && entry.DraggedSquad.Player == MyPadController.OwningPlayer && entry.SquadCountButtonsParentObject && entry.SquadCountButtonsParentObject.transform.childCount > 0)
			{
				bSomeMenu = true;
				break;
			}
		}
		
		if (DragEntries.Count > 0)
		{
			UpdateRadialMenu(SmoothPos, MyPadController.PadID, WasSomeSmooth);
		}
		
		
		// The cursor is toggled only when its state differs. It is also left alone while a mouse
		// is present and its cursor is visible.
		if (MyPadController.PadCursor && MyPadController.PadCursor.activeSelf != !bSomeMenu && (!Input.mousePresent || !Cursor.visible))
		{
			MyPadController.PadCursor.SetActive(!bSomeMenu);
		}
		
		
		if (MyPadController)
		{
			VirtualCursorPosition = MyPadController.UpdateVirtualCursorPosition();
		}
		
		
		bool bWasSomethingPressed = false;
		bSomeMenu = false;
		bool bSomethingWasDownInsertSquad = false;
		// This second pass handles menu input for each drag owned by this controller's player.
		for (int i=DragEntries.Count-1; i>=0; i--)
		{
			var entry = DragEntries[i];
			if (entry != null && entry.DraggedSquad && entry.DraggedSquad.Player == InputController.OwningPlayer)
			{
				bool bReleasedInButtonsBucket = false;
				
				if (entry.SquadCountButtonsParentObject && entry.SquadCountButtonsParentObject.transform.childCount > 0)
				{
					CYESquadSmoothCountController countController = null;
					// Count controllers are held per player by the world controller. Only PLAYER1
					// and PLAYER2 are looked up; any other player's drag gets none, which clears
					// WasSomeSmooth.
					if (entry.DraggedSquad.Player == CYE_PLAYER.PLAYER1 && CYEWorldController.Get().SquadSmoothCountControllerForPlayer1)
					{
						countController = CYEWorldController.Get().SquadSmoothCountControllerForPlayer1;
					}
					else if (entry.DraggedSquad.Player == CYE_PLAYER.PLAYER2 && CYEWorldController.Get().SquadSmoothCountControllerForPlayer2)
					{
						countController = CYEWorldController.Get().SquadSmoothCountControllerForPlayer2;
					}
					
					if (countController)
					{
						bool bCanBeButtonPressed = true;
						
						bSomeMenu = true;
						Vector2 radialmenu_axis = new Vector2(MyPadController.GetAxis(CYEPadController.PAD_AXIS.RS_X_AXIS), -MyPadController.GetAxis(CYEPadController.PAD_AXIS.RS_Y_AXIS));
						// The stick has a dead zone of 0.06 magnitude, and steering also needs the
						// count display to exist.
						if (radialmenu_axis.magnitude > 0.06f && countController.SmoothCountDisplay)
						{
							WasSomeSmooth = true;
							
							bool bIsXNeg = radialmenu_axis.x < 0;
							bool bIsYNeg = radialmenu_axis.y < 0;
							
							// Squaring each axis and then restoring its sign gives finer control
							// near the center: an input of 0.5 becomes 0.25 × 0.7 = 0.175, while
							// 1.0 becomes 0.7.
							radialmenu_axis.x = Mathf.Pow(radialmenu_axis.x, 2) * 0.7f;
							radialmenu_axis.y = Mathf.Pow(radialmenu_axis.y, 2) * 0.7f;
							
							if (bIsXNeg)
							{
								radialmenu_axis.x *= -1f;
							}
							if (bIsYNeg)
							{
								radialmenu_axis.y *= -1f;
							}
							
							countController.TimeFromLastSmooth += Time.unscaledDeltaTime;
							
							Vector2 myScreenPos = Vector2.zero;
							myScreenPos.x = countController.SmoothCountDisplay.transform.position.x;
							myScreenPos.y = countController.SmoothCountDisplay.transform.position.y;
							
							float axisAddValue = 80f * CYEWorldController.Get().UIScaleFactor;
							
							// When the first predefined button sends more than the last one, the
							// step is 10 × UIScaleFactor with the axis scaled by 1.5; otherwise it
							// is 80 × UIScaleFactor with the axis scaled by 0.2. For an axis of
							// 0.7 and a scale of 1, that moves the pointer 10.5 or 11.2 pixels per
							// frame.
							if (countController.PredefinedListOfButtons[0].SquadCountToSent > countController.PredefinedListOfButtons[countController.PredefinedListOfButtons.Count - 1].SquadCountToSent)
							{
								axisAddValue = 10f * CYEWorldController.Get().UIScaleFactor;
								radialmenu_axis *= 1.5f;
							}
							else
							{
								radialmenu_axis *= 0.2f;
							}
							
							SmoothPos += radialmenu_axis * axisAddValue;
							// Keeps SmoothPos within one step's distance of the count display.
							if ((SmoothPos - myScreenPos).magnitude > axisAddValue)
							{
								SmoothPos = myScreenPos + (SmoothPos - myScreenPos).normalized * axisAddValue;
							}
							
							Vector2 unitPos = Vector2.zero;
							unitPos.x = countController.PivotPostition.x;
							unitPos.y = countController.PivotPostition.y;
							
							// Then puts it on a circle of 100 × UIScaleFactor around the menu
							// pivot, so the stick only moves the pointer along that ring. If
							// SmoothPos sits exactly on the pivot, normalized gives zero and the
							// pointer lands on the pivot.
							if ((SmoothPos - unitPos).magnitude != (100f * CYEWorldController.Get().UIScaleFactor))
							{
								SmoothPos = unitPos + (SmoothPos - unitPos).normalized * (100f * CYEWorldController.Get().UIScaleFactor);
							}
							
							// The last button's count is read before and after UpdateRadialMenu.
							// If the rounded previous count was below the old value and the new
							// count is above it, the pointer is snapped onto the last button and
							// the menu is refreshed there. This check is skipped while
							// PrevCountToSend is -1.
							var finalCount = countController.PredefinedListOfButtons[countController.PredefinedListOfButtons.Count - 1].SquadCountToSent;
							
							countController.CountDisplayFollowCursorInsteadNeedle = false;
							UpdateRadialMenu(SmoothPos, MyPadController.PadID, true);
							
							bWasSomethingPressed = true;
							
							float currCountToSent = countController.PredefinedListOfButtons[countController.PredefinedListOfButtons.Count - 1].SquadCountToSent;
							if (countController.PrevCountToSend != -1 && Mathf.Round(countController.PrevCountToSend) < finalCount && currCountToSent > finalCount)
							{
								SmoothPos = countController.PredefinedListOfButtons[countController.PredefinedListOfButtons.Count - 1].transform.position;
								countController.CountDisplayFollowCursorInsteadNeedle = false;
								UpdateRadialMenu(SmoothPos, MyPadController.PadID, true);
								bCanBeButtonPressed = false;
							}
						}
						
						// Left-stick selection runs only while the right stick has not been used.
						if (!WasSomeSmooth)
						{
							var ls_circle = new Vector2(MyPadController.GetAxis(CYEPadController.PAD_AXIS.LS_X_AXIS), -MyPadController.GetAxis(CYEPadController.PAD_AXIS.LS_Y_AXIS));
							if (countController.SmoothCountDisplay)
							{
								TimeSinceSmoothAppear += Time.unscaledDeltaTime;
							}
							// A push beyond 0.85 after the 0.175 s delay aims at a point
							// FinalCountPosOffset.y from the pivot in the stick's direction. It
							// then presses the closest active button that does not ignore
							// raycasts, skipping button 0; each candidate's down state is reset
							// first.
							if (ls_circle.magnitude > 0.85f && countController.SmoothCountDisplay && TimeSinceSmoothAppear > 0.175f)
							{
								WasLeftStickDown = true;
								
								ls_circle.Normalize();
								var axisPos = ls_circle * countController.FinalCountPosOffset.y + new Vector2(countController.PivotPostition.x, countController.PivotPostition.y);
								
								CYESquadCountButtonController currButton = null;
								float minDist = 99999f;
								foreach(CYESquadCountButtonController button in countController.PredefinedListOfButtons)
								{
									if (button && button.gameObject.activeInHierarchy && !button.GetComponent<CYEGraphicIgnoreRaycast>())
									{
										if (button == countController.PredefinedListOfButtons[0])
											continue;

										button.ResetOnDown();
										Vector2 diff = new Vector2(button.transform.position.x, button.transform.position.y) - axisPos;
										float dist = diff.magnitude;
										if (minDist > dist)
										{
											minDist = dist;
											currButton = button;
										}
									}
								}
								if (currButton)
									currButton.OnDown();
							}
			else if (WasLeftStickDown && ls_circle.magnitude <= 0.1f)
							{
								// Returning the stick to the center releases the first pressed
								// button other than button 0 and restarts the delay.
								WasLeftStickDown = false;
								TimeSinceSmoothAppear = 0;
								foreach(CYESquadCountButtonController button in countController.PredefinedListOfButtons)
								{
									if (button)
									{
										if (button == countController.PredefinedListOfButtons[0])
											continue;

										if (button.isDown)
										{
											button.OnUp();
											break;
										}
									}
								}
							}
						}
						else
						{
							// While the right stick is steering, the left-stick state is dropped.
							WasLeftStickDown = false;
							TimeSinceSmoothAppear = 0;
						}
						
						// A clicks button 0 and flags the frame, so the general A handling below
						// does not start, end or update a drag.
						if (MyPadController.GetButtonDown(CYEPadController.PAD_BUTTON.A))
						{
							if (countController.PredefinedListOfButtons.Count >= 1 && 
								countController.PredefinedListOfButtons[0])
							{
								countController.PredefinedListOfButtons[0].OnClick();
								bSomethingWasDownInsertSquad = true;
							}
						}
						else if (MyPadController.GetButtonDown(CYEPadController.PAD_BUTTON.B))
						{
							// B destroys the shown count buttons but keeps the drag. It also marks
							// the entry, so the cancel below does not remove the drag as well.
							if (entry.SquadCountButtonsParentObject && entry.SquadCountButtonsParentObject.transform.childCount > 0)
							{
								foreach (Transform child in entry.SquadCountButtonsParentObject.transform)
								{
									Object.Destroy(child.gameObject);
								}
							}
							else
							{
								ReleaseSquadMove(0, entry);
							}
							bReleasedInButtonsBucket = true;
							
							WasSomeSmooth = false;
							WasLeftStickDown = false;
							TimeSinceSmoothAppear = 0;
						}
						else if (!WasSomeSmooth && MyPadController.GetButtonDown(CYEPadController.PAD_BUTTON.Y))
						{
							// Y clicks button 2 and X clicks button 3 when that button exists, is
							// active and has no CYEGraphicIgnoreRaycast; Y is ignored once the
							// right stick has been used.
							if (countController.PredefinedListOfButtons.Count >= 3 &&
								countController.PredefinedListOfButtons[2] && countController.PredefinedListOfButtons[2].gameObject.activeInHierarchy && !countController.PredefinedListOfButtons[2].GetComponent<CYEGraphicIgnoreRaycast>())
							{
								countController.PredefinedListOfButtons[2].OnClick();
							}
						}
						else if (MyPadController.GetButtonDown(CYEPadController.PAD_BUTTON.X) && 
							countController.PredefinedListOfButtons.Count >= 4 && 
							countController.PredefinedListOfButtons[3] && countController.PredefinedListOfButtons[3].gameObject.activeInHierarchy && !countController.PredefinedListOfButtons[3].GetComponent<CYEGraphicIgnoreRaycast>())
						{
							countController.PredefinedListOfButtons[3].OnClick();
						}
					}
					else
					{
						WasSomeSmooth = false;
					}
				}
				
				// B on an entry whose menu was not closed above removes the drag and forgets the
				// moved squad.
				if (!bReleasedInButtonsBucket && MyPadController.GetButtonDown(CYEPadController.PAD_BUTTON.B))
				{
					RemoveDrag(entry);
					CurrentMovedSquad = null;
					
					WasSomeSmooth = false;
					WasLeftStickDown = false;
					TimeSinceSmoothAppear = 0;
				}
			}
		}
		
		if (!bSomethingWasDownInsertSquad)
		{
			if (MyPadController.GetButtonDown(CYEPadController.PAD_BUTTON.A))
			{
				OnActionButtonDown();
				// The drag start uses the virtual cursor, not SmoothPos.
				StartScreenDragPosition = VirtualCursorPosition;
			}
		
			if (MyPadController.GetButtonUp(CYEPadController.PAD_BUTTON.A))
			{
				OnActionButtonUp();
				// Only this player's entries get TryClick, so menus belonging to other players are
				// left alone.
				for (int i=DragEntries.Count-1; i>=0; i--)
				{
					var entry = DragEntries[i];
					if (entry != null && entry.DraggedSquad && entry.DraggedSquad.Player == MyPadController.OwningPlayer && entry.SquadCountButtonsParentObject)
					{
						entry.SquadCountButtonsParentObject.BroadcastMessage("TryClick", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
		
		CurrentScreenDragPosition = VirtualCursorPosition;

		if (!bSomethingWasDownInsertSquad)
		{
			if (DragEntries.Count == 0 && !CYEWorldController.Get().StoryMapController && CYEMainConfig.Get().InputSettings.AutomaticPath && CurrentMovedSquad && InputController.OwningPlayer == CurrentMovedSquad.Player)
			{
				Vector3 screenPoint = Camera.main.ScreenToWorldPoint(VirtualCursorPosition);
				// If the right stick moved the menu pointer this frame, the drag follows SmoothPos
				// instead of the virtual cursor.
				if (bWasSomethingPressed)
				{
					screenPoint = Camera.main.ScreenToWorldPoint(SmoothPos);
				}
				UpdateDrag(screenPoint, MyPadController.PadID, MyPadController.PadID, MyPadController.GetButton(CYEPadController.PAD_BUTTON.A));
			}
			else if (DragEntries.Count > 0)
			{
				Vector3 screenPoint = Camera.main.ScreenToWorldPoint(VirtualCursorPosition);
				if (bWasSomethingPressed)
				{
					screenPoint = Camera.main.ScreenToWorldPoint(SmoothPos);
				}
				UpdateDrag(screenPoint, MyPadController.PadID, MyPadController.PadID, MyPadController.GetButton(CYEPadController.PAD_BUTTON.A));
			}
		}
	}

	public override void LateUpdate()
	{
		base.LateUpdate();
		// Runs after Update's TryClick broadcast, so buttons are checked for a click before their
		// down flag is cleared.
		if (MyPadController.GetButtonUp(CYEPadController.PAD_BUTTON.A))
		{
			for (int i=DragEntries.Count-1; i>=0; i--)
			{
				var entry = DragEntries[i];
				if (entry != null && entry.DraggedSquad && entry.DraggedSquad.Player == MyPadController.OwningPlayer && entry.SquadCountButtonsParentObject)
				{
					entry.SquadCountButtonsParentObject.BroadcastMessage("ClearDownFlag", SendMessageOptions.DontRequireReceiver);

				}
			}
		}
	}

	private void OnActionButtonDown()
	{
		Vector3 screenPoint = Camera.main.ScreenToWorldPoint(VirtualCursorPosition);
		// Clamps the start point to GlobalBounds in x and y, so a cursor outside the world starts
		// the attempt at the world's edge.
		screenPoint.x = Mathf.Clamp(screenPoint.x, CYEWorldController.Get().GlobalBounds.min.x, CYEWorldController.Get().GlobalBounds.max.x);
		screenPoint.y = Mathf.Clamp(screenPoint.y, CYEWorldController.Get().GlobalBounds.min.y, CYEWorldController.Get().GlobalBounds.max.y);
		OnDragAttemptStart(screenPoint, MyPadController.PadID, MyPadController.PadID);
	}

	private void OnActionButtonUp()
	{
		// Same rule as a mouse release: send right away only with RadialMenuTapTap off, a path on
		// the first entry and no count buttons shown.
		if (DragEntries.Count > 0 && !CYEMainConfig.Get().InputSettings.RadialMenuTapTap && DragEntries[0].Path.Count > 0 && DragEntries[0].SquadCountButtonsParentObject.transform.childCount <= 0)
		{
			if (CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend && DragEntries[0].DraggedSquad)
			{
				DragEntries[0].DraggedSquad.UpdateHPSum();
				DragEntries[0].PeopleToSend = DragEntries[0].DraggedSquad.InactivePeopleHPSumValue + DragEntries[0].DraggedSquad.PeopleHPSumValue;
			}
			ReleaseSquadMove(DragEntries[0].PeopleToSend, DragEntries[0]);
		}
		else
		{
			Vector3 screenPoint = Camera.main.ScreenToWorldPoint(VirtualCursorPosition);
			OnDragAttemptEnd(screenPoint, MyPadController.PadID, MyPadController.PadID);
		}
	}
}
