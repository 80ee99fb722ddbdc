using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Input controller of a gamepad: a virtual cursor moved by the left stick for the game,
/// stick navigation and the A button for the menus. The pad is read through the engine's
/// Input axes and buttons named "Pad<PadID> <axis or button>", e.g. "Pad1 LS_X_AXIS", "Pad1 A".
/// </summary>
public class CYEPadController : CYEInputController
{
	/// <summary>
	/// Member names are part of the Input names via ToString(), e.g. A -&gt; "Pad1 A"; renaming a
	/// member changes the button that is read.
	/// </summary>
	public enum PAD_BUTTON
	{
		A,
		B,
		X,
		Y,
		LB,
		RB
	}

	public enum PAD_AXIS
	{
		LS_X_AXIS,
		LS_Y_AXIS,
		RS_X_AXIS,
		RS_Y_AXIS
	}

	// Number of the pad (1 = first pad); also the pointer ID of the pad's drags.
	public int PadID = 1;
	// Screen pixels per second the cursor moves at full stick, as a part of the screen height.
	public float CursorSpeed = 0.8f;
	public float DeadZone = 0.2f;
	// The cursor object shown at the virtual cursor position; taken from the story map or main menu UI when not set.
	public GameObject PadCursor;

	/// <summary>
	/// Set once the stick passes DeadZone or any pad button goes down; this class never resets it.
	/// </summary>
	[HideInInspector]
	public bool WasFirstPadMove = false;
	[HideInInspector]
	public Vector2 SnappedCursorPosition = Vector2.zero;

	/// <summary>
	/// A negative coordinate means "not placed yet"; the first use moves the cursor to the screen
	/// centre.
	/// </summary>
	private Vector2 VirtualCursorPosition = new Vector2(-666, -666);
	private bool WasNavigationStickDown = false;

	/// <summary>
	/// base.Start() is called explicitly, so the base set-up runs before the cursor object is
	/// looked up.
	/// </summary>
	void Start()
	{
		base.Start();

		if (!PadCursor)
		{
			if (CYEStoryMapUI.Get() && CYEStoryMapUI.Get().PadCursor)
				PadCursor = CYEStoryMapUI.Get().PadCursor;
			else if (CYEMainMenuUI.Get() && CYEMainMenuUI.Get().PadCursor)
				PadCursor = CYEMainMenuUI.Get().PadCursor;
		}
	}

	/// <summary>
	/// The cursor is moved before base.Update, so whatever the base runs this frame already sees
	/// this frame's cursor position.
	/// </summary>
	void Update()
	{
		MoveVirtualCursor();

		base.Update();

		// Menu navigation runs only with no world, a paused world (timeScale 0) or a finished
		// game.
		if (!CYEWorldController.Get() || Time.timeScale <= 0 || CYEWorldController.Get().FinishedGame)
		{
			UpdateUINavigation();
		}
	}

	protected override void CreateInputModes()
	{
		InputModes[(int)CYEINPUTMODE.GAME] = new CYEInputModeGamePad(CYEINPUTMODE.GAME, this);
		InputModes[(int)CYEINPUTMODE.SETUPPHASE] = new CYEInputModeSetupPhasePad(CYEINPUTMODE.SETUPPHASE, this);
		InputModes[(int)CYEINPUTMODE.ITEMS] = new CYEInputModeItemsPad(CYEINPUTMODE.ITEMS, this);
		InputModes[(int)CYEINPUTMODE.MAIN_MENU] = new CYEInputModeMainManuPad(CYEINPUTMODE.MAIN_MENU, this);
		InputModes[(int)CYEINPUTMODE.NONE] = new CYEInputMode(CYEINPUTMODE.NONE, this);
	}

	public float GetAxis(PAD_AXIS axis)
	{
		return Input.GetAxis("Pad" + PadID + " " + axis.ToString());
	}

	public bool GetButton(PAD_BUTTON button)
	{
		return Input.GetButton("Pad" + PadID + " " + button.ToString());
	}

	public bool GetButtonDown(PAD_BUTTON button)
	{
		return Input.GetButtonDown("Pad" + PadID + " " + button.ToString());
	}

	public bool GetButtonUp(PAD_BUTTON button)
	{
		return Input.GetButtonUp("Pad" + PadID + " " + button.ToString());
	}

	/// <summary>
	/// Places the cursor object and the snapped position (the middle of the tile under the cursor) at the
	/// virtual cursor, and returns the virtual cursor's screen position.
	/// </summary>
	public Vector2 UpdateVirtualCursorPosition()
	{
		// Same first-use reset as in MoveVirtualCursor, for a call that comes before the first
		// Update.
		if (VirtualCursorPosition.x < 0 || VirtualCursorPosition.y < 0)
		{
			VirtualCursorPosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
		}

		// With no world or camera the snapped position is the raw cursor position.
		SnappedCursorPosition = VirtualCursorPosition;
		if (CYEWorldController.Get() && Camera.main)
		{
			Vector3 worldPosition = Camera.main.ScreenToWorldPoint(VirtualCursorPosition);
			Vector3 tilePosition = CYEWorldController.Get().SnapToEveryTile(worldPosition);
			SnappedCursorPosition = Camera.main.WorldToScreenPoint(tilePosition);
		}

		if (PadCursor)
		{
			// x and y are screen pixels; z is kept from the object.
			PadCursor.transform.position = new Vector3(VirtualCursorPosition.x, VirtualCursorPosition.y, PadCursor.transform.position.z);
		}

		return VirtualCursorPosition;
	}

	private void MoveVirtualCursor()
	{
		// Y is negated here and in UpdateUINavigation alike, so cursor and menu directions agree.
		Vector2 stick = new Vector2(GetAxis(PAD_AXIS.LS_X_AXIS), -GetAxis(PAD_AXIS.LS_Y_AXIS));
		bool anyButton = GetButtonDown(PAD_BUTTON.A) || GetButtonDown(PAD_BUTTON.B) || GetButtonDown(PAD_BUTTON.X) || GetButtonDown(PAD_BUTTON.Y) || GetButtonDown(PAD_BUTTON.LB) || GetButtonDown(PAD_BUTTON.RB);

		if (stick.magnitude > DeadZone || anyButton)
		{
			WasFirstPadMove = true;
			if (CYEMainConfig.Get())
				CYEMainConfig.Get().WasSomeAlternativeUiNavigation = true;
		}

		if (VirtualCursorPosition.x < 0 || VirtualCursorPosition.y < 0)
		{
			VirtualCursorPosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
		}

		if (stick.magnitude > DeadZone)
		{
			// Normalised only above 1, so diagonals never exceed full speed while partial tilt
			// stays proportional.
			if (stick.magnitude > 1.0f)
			{
				stick.Normalize();
			}

			// Unscaled time keeps the cursor moving while paused; e.g. 0.8 * 1080 px * 0.016 s ≈
			// 13.8 px per frame at full stick.
			VirtualCursorPosition += stick * (CursorSpeed * Screen.height * Time.unscaledDeltaTime);
			// Clamped to 0..size, so the position never goes negative again and the centre reset
			// only happens once.
			VirtualCursorPosition.x = Mathf.Clamp(VirtualCursorPosition.x, 0, Screen.width);
			VirtualCursorPosition.y = Mathf.Clamp(VirtualCursorPosition.y, 0, Screen.height);
		}
	}

	/// <summary>
	/// In menus: the stick moves the selection to the nearest selectable in its direction, A clicks the selected button.
	/// </summary>
	private void UpdateUINavigation()
	{
		Vector2 stick = new Vector2(GetAxis(PAD_AXIS.LS_X_AXIS), -GetAxis(PAD_AXIS.LS_Y_AXIS));
		// Fixed 0.5 threshold, not DeadZone; moving only on the press edge steps one selectable
		// per push, not per frame.
		bool stickDown = stick.magnitude > 0.5f;
		bool move = stickDown && !WasNavigationStickDown;
		WasNavigationStickDown = stickDown;

		GameObject selectedObject = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
		// A selection that is inactive in the hierarchy counts as no selection.
		Selectable selected = (selectedObject && selectedObject.activeInHierarchy) ? selectedObject.GetComponent<Selectable>() : null;

		if (move)
		{
			// The dominant axis picks the direction; ties go horizontal.
			Vector2 direction = (Mathf.Abs(stick.x) >= Mathf.Abs(stick.y)) ? new Vector2(Mathf.Sign(stick.x), 0) : new Vector2(0, Mathf.Sign(stick.y));
			Selectable best = null;
			float bestDistance = float.MaxValue;

			for (int i = 0; i < Selectable.allSelectables.Count; i++)
			{
				Selectable sel = Selectable.allSelectables[i];
				if (!sel || sel == selected || !sel.gameObject.activeInHierarchy || !sel.interactable || sel.navigation.mode == Navigation.Mode.None)
				{
					continue;
				}

				// With nothing selected, the first eligible selectable in allSelectables order is
				// taken, whatever the direction.
				if (!selected)
				{
					best = sel;
					break;
				}

				Vector2 diff = (Vector2)(sel.transform.position - selected.transform.position);
				float along = Vector2.Dot(diff, direction);
				if (along <= 0)
				{
					continue;
				}

				// Sideways offset weighs double: ahead 100, aside 30 scores 160 and loses to ahead
				// 50, aside 50 (150).
				float distance = along + (diff - direction * along).magnitude * 2.0f;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = sel;
				}
			}

			if (best)
			{
				if (CYEMainConfig.Get())
					CYEMainConfig.Get().WasSomeAlternativeUiNavigation = true;
				best.Select();
				selected = best;
			}
		}

		// A can click a selectable chosen in this same frame; only Button components react.
		if (GetButtonDown(PAD_BUTTON.A) && selected && selected.interactable)
		{
			Button button = selected.GetComponent<Button>();
			if (button)
			{
				button.onClick.Invoke();
			}
		}
	}
}
