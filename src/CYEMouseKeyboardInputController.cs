/*
 * Drives keyboard menu navigation for a mouse-and-keyboard setup, and supplies that setup's input
 * modes. While the game is paused or finished, Update checks the mouse and arrow keys each frame.
 * It keeps the shared WasSomeAlternativeUiNavigation flag in CYEMainConfig in step with whichever
 * was used last. It also puts focus on a UI Selectable when no usable one has it. CreateInputModes
 * fills the base class's InputModes table, indexed by CYEINPUTMODE, with the handlers for this
 * setup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CYEMouseKeyboardInputController : CYEInputController
{


	/// <summary>
	/// Mouse position recorded on the last frame with mouse activity; a different position on a
	/// later frame counts as movement.
	/// </summary>
	private Vector3 LastMousePosition;


    

	void Start () {

        base.Start();

	}


    void Update() {
        // The base update runs every frame, but the menu handling below runs only while the time
        // scale is zero or less, or once the world controller reports the game finished.
        base.Update();

        if (Time.timeScale <= 0 || (CYEWorldController.Get() && CYEWorldController.Get().FinishedGame))
        {
            bool FoundSelect = false;
            bool WasSelected = false;
            bool InputLeft = Input.GetKeyDown(KeyCode.LeftArrow);
            bool InputRight = Input.GetKeyDown(KeyCode.RightArrow);
            bool InputUp = Input.GetKeyDown(KeyCode.UpArrow);
            bool InputDown = Input.GetKeyDown(KeyCode.DownArrow);
            Selectable SelectedUI = null;

            // Any held button, scroll or movement hands control back to the mouse by clearing the
            // flag and storing the new position.
            if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2) || Input.mouseScrollDelta != Vector2.zero || Input.mousePosition != LastMousePosition)
            {
                CYEMainConfig.Get().WasSomeAlternativeUiNavigation = false;
                LastMousePosition = Input.mousePosition;
            }


            if (InputLeft || InputRight || InputUp || InputDown)
            {
                CYEMainConfig.Get().WasSomeAlternativeUiNavigation = true;
                FoundSelect = true;
                GameObject EventSelected = EventSystem.current.currentSelectedGameObject;
                // When an active object that has a Selectable already holds focus, WasSelected
                // stays true, so this code selects nothing and leaves the existing focus alone.
                if (EventSelected && EventSelected.GetComponent<Selectable>() && EventSelected.activeInHierarchy)
                {
                    WasSelected = true;
                }
                else {
                    // With no usable focus, the scan picks the selectable at the edge opposite the
                    // arrow: left takes the largest x, right the smallest x, up the smallest y and
                    // down the largest y. For example, pressing left over x values 100, 300 and
                    // 200 seeds 100, switches to 300, then keeps 300.
                    if (Selectable.allSelectables.Count > 0 && Selectable.allSelectables[0])
                    {
                        for(int i = 0; i < Selectable.allSelectables.Count; i++)
                        {
                            
                           
                            Selectable sel = Selectable.allSelectables[i];
                        
                        
                        if (sel)
                        {
                                // Selectables with navigation mode None are never chosen; the
                                // first remaining one seeds the comparison.
                                if(sel.navigation.mode == Navigation.Mode.None)
                                {
                                    continue;
                                }
                                if(!SelectedUI)
                                {
                                    SelectedUI = sel;
                                    continue;
                                }
                            
                                if (InputLeft)
                                {
                                    if (sel.transform.position.x > SelectedUI.transform.position.x)
                                    {
                                        SelectedUI = sel;
                                        continue;
                                    }
                                }
                                else if (InputRight)
                                {
                                    if (sel.transform.position.x < SelectedUI.transform.position.x)
                                    {
                                        SelectedUI = sel;
                                        continue;
                                    }
                                }
                                else if (InputUp)
                                {
                                    if (sel.transform.position.y < SelectedUI.transform.position.y)
                                    {
                                        SelectedUI = sel;
                                        continue;
                                    }
                                }
                                else if (InputDown)
                                {
                                    if (sel.transform.position.y > SelectedUI.transform.position.y)
                                    {
                                        SelectedUI = sel;
                                        continue;
                                    }
                                }

                        }
                        
                        
                        }
                    }
                }
            }
            else if (!SelectedUI && Selectable.allSelectables.Count == 1 && Selectable.allSelectables[0] && Selectable.allSelectables[0].gameObject.activeInHierarchy && Selectable.allSelectables[0].interactable) {
                // With no arrow pressed, a lone selectable that is active in the hierarchy and
                // interactable gets focus automatically.
                FoundSelect = true;
                SelectedUI = Selectable.allSelectables[0];
            }

            // Select is called only when this frame picked a new target, never when valid focus
            // already existed.
            if (FoundSelect && !WasSelected && SelectedUI)
            {
                SelectedUI.Select();
            }
        }
    }

    /// <summary>
    /// Each slot is indexed by the enum value cast to int; NONE gets the plain CYEInputMode rather
    /// than a mouse-and-keyboard variant.
    /// </summary>
    protected override void CreateInputModes() {

        InputModes[(int)CYEINPUTMODE.GAME] = new CYEInputModeGameMouseKeyboard(CYEINPUTMODE.GAME, this);
        InputModes[(int)CYEINPUTMODE.SETUPPHASE] = new CYEInputModeSetupPhaseMouseKeyboard(CYEINPUTMODE.SETUPPHASE, this);
        InputModes[(int)CYEINPUTMODE.ITEMS] = new CYEInputModeItemsMouseKeyboard(CYEINPUTMODE.ITEMS, this);
		InputModes[(int)CYEINPUTMODE.MAIN_MENU] = new CYEInputModeMainManu(CYEINPUTMODE.MAIN_MENU, this);
		InputModes[(int)CYEINPUTMODE.NONE] = new CYEInputMode(CYEINPUTMODE.NONE,this);	
        
	}
}
