/*
 * Builds and drives a radial picker that chooses how many to send from a dragged squad. Ini
 * orients the arc from how close the drag is to the screen edges, fills buttons with counts from
 * CreateNewListOfCounts, and either reuses the predefined buttons or spawns prefab buttons on an
 * arc. UpdateNeedleRotation then receives each pointer position, filters it by drag ID and finger,
 * measures the needle angle between button 1 and the last button, and after a short hover-and-move
 * delay interpolates a smooth count. UpdateNeedleRotation and LateUpdate finish a pick through
 * ReleaseSquadMove and DestroyAllSquadCountButtons, and a world-wide list of enabled pickers stops
 * two of them from sharing one finger.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CYESquadSmoothCountController : MonoBehaviour
{
	/// <summary>
	/// Set once the pre-smooth drag position has been captured for the current hover; it is cleared
	/// again only when TimeFromLastSmooth has drained to zero outside smoothing.
	/// </summary>
	private bool IsSavedPrevPos;

	[HideInInspector]
	public bool IsPanelHover;

	/// <summary>
	/// Total count the picker was opened with; the drag entry's labels show it until a smooth count
	/// replaces it.
	/// </summary>
	[HideInInspector]
	public float OriginalPeopleToSend;

	/// <summary>
	/// Last count button seen held down during UpdateNeedleRotation; its count is sent if the press
	/// ends before smoothing starts.
	/// </summary>
	[HideInInspector]
	public CYESquadCountButtonController CurrentPressedButton;

	public GameObject SmoothCountButtonPrefab;

	public GameObject Needle;

	public GameObject FingerPivot;

	public GameObject SliderObject;

	public GameObject SmoothCountDisplay;

	public Vector3 FlagPosOffset;

	public Vector3 ArcPosOffset;

	public Vector3 FinalCountPosOffset;

	/// <summary>
	/// Screen position from the last update in which the panel counted as hovered.
	/// </summary>
	[HideInInspector]
	public Vector2 LastPositionForHoverPanel;

	/// <summary>
	/// Screen-space centre of the arc. The first Ini sets it from the snapped drag position, and it
	/// is then moved to the needle or to the ribbon's PlaceNeedle anchor.
	/// </summary>
	[HideInInspector]
	public Vector3 PivotPostition;

	/// <summary>
	/// Rotation of the whole arc in radians, between -π and π. Needle angles are measured in an
	/// unrotated frame, and this value is added back when the needle is turned.
	/// </summary>
	private float ArcCenterAngle;

	[HideInInspector]
	public CYESquadController Squad;

	private CYEInputModeGame InputModeGame;

	[HideInInspector]
	public CYEInputModeGame.DragEntry Entry;

	/// <summary>
	/// False until the first Ini finishes. Later Ini calls keep the pivot, transform position, side
	/// offsets, text flips and flag polygon from the first call.
	/// </summary>
	[HideInInspector]
	public bool WasIni;

	/// <summary>
	/// Seconds the pointer has spent moving over the panel, clamped to 0..2. Reaching
	/// DragTimeToStartSmooth switches from picking fixed buttons to smooth counting.
	/// </summary>
	[HideInInspector]
	public float TimeFromLastSmooth;

	public GameObject FlagImageObject;

	[HideInInspector]
	public Image FlagImage;

	/// <summary>
	/// Polygon taken from the flag image in Ini and rebuilt around the predefined buttons. When
	/// present, it replaces the radius-and-angle hover test.
	/// </summary>
	private PolygonCollider2D FlagCollider;

	public Vector3 OffsetForNone;

	public Vector3 OffsetForTop;

	public Vector3 OffsetForBottom;

	public Vector3 OffsetForTopLeft;

	public Vector3 OffsetForTopRight;

	public Vector3 OffsetForBottomLeft;

	public Vector3 OffsetForBottomRight;

	/// <summary>
	/// Edge the arc opens from. Bottom, BottomLeft and BottomRight flip the label text and swap the
	/// needle's angle limits.
	/// </summary>
	private CYESquadSmoothCountController.RibbonSide SideOfTheRibbon;

	public GameObject TopRibbonImage;

	public GameObject BottomRibbonImage;

	public GameObject TopLeftRibbonImage;

	public GameObject TopRightRibbonImage;

	public GameObject BottomLeftRibbonImage;

	public GameObject BottomRightRibbonImage;

	/// <summary>
	/// Holds the most recent diagnostic string built by UpdateNeedleRotation.
	/// </summary>
	private string LastPrintInfo = string.Empty;

	[HideInInspector]
	public Vector3 LastScreenPosition = Vector3.zero;

	/// <summary>
	/// -2 means no input ID is latched. Ini latches the drag entry's ID for pad-owned input, and
	/// after that UpdateNeedleRotation ignores every other ID.
	/// </summary>
	[HideInInspector]
	public int OnlyForInputID = -2;

	/// <summary>
	/// Finger that owns smooth control, or -1 for none. UpdateNeedleRotation claims it and
	/// LateUpdate clears it on release.
	/// </summary>
	[HideInInspector]
	public int SmoothControllTouchFingerID = -1;

	/// <summary>
	/// Last interpolated count, or -1 until smoothing has produced one.
	/// </summary>
	[HideInInspector]
	public float SmoothPeopleToSend = -1f;

	/// <summary>
	/// Optional hand-placed buttons. Index 0 is the centre button, and ResetButtonPlacement moves
	/// indexes 1 to 3 onto the ribbon's anchors, so a ribbon with those anchors needs at least four
	/// entries here.
	/// </summary>
	public List<CYESquadCountButtonController> PredefinedListOfButtons = new List<CYESquadCountButtonController>();

	/// <summary>
	/// Buttons the current pick works with. Index 0 holds the live count, index 1 carries the first
	/// and largest entry of listOfCounts, and the last index the smallest.
	/// </summary>
	[HideInInspector]
	public List<CYESquadCountButtonController> listOfButtons = new List<CYESquadCountButtonController>();

	[HideInInspector]
	public List<float> listOfCounts = new List<float>();

	/// <summary>
	/// Count that button 0 held before the latest smooth update overwrote it.
	/// </summary>
	[HideInInspector]
	public float PrevCountToSend = -1f;

	/// <summary>
	/// When true, the count display tracks the pointer. UpdateNeedleRotation turns it off when a
	/// forced hover parents the display to the needle, and turns it back on for top-side ribbons.
	/// </summary>
	public bool CountDisplayFollowCursorInsteadNeedle = true;

	public bool FitToScreenEdges = true;

	public bool ResetSmallNumbersRotation = true;

	/// <summary>
	/// Degrees between neighbouring spawned buttons. The angle hover test is also widened by 80% of
	/// one step on each side.
	/// </summary>
	public float ArcSpreadAngle = 1f;

	public float ArcRadius = 1f;

	/// <summary>
	/// Camera multiplier read in Awake. It scales this transform, ArcRadius, FinalCountPosOffset,
	/// each spawned button and the button width used for hover and screen clamping.
	/// </summary>
	private float ScaleFactor = 1f;

	public bool CanPrecise = true;

	/// <summary>
	/// Hover time needed before smoothing starts. Each update adds at most 1/30 s, so the default
	/// 0.075 takes at least three qualifying updates (0.033, 0.067, 0.1).
	/// </summary>
	public float DragTimeToStartSmooth = 0.075f;

	[HideInInspector]
	public Vector3 LastDragPostitionBeforeSmooth = new Vector3(99999f, 99999f, 99999f);

	private void OnEnable()
	{
		// Registers in the world's shared list. UpdateNeedleRotation scans that list so a picker
		// can defer when another one already follows the same finger.
		CYEWorldController.Get().AllSquadSmoothCountControllers.Add(this);
	}

	private void OnDisable()
	{
		// Unity's object check skips the removal when the world controller is missing or already
		// destroyed.
		if (CYEWorldController.Get())
		{
			CYEWorldController.Get().AllSquadSmoothCountControllers.Remove(this);
		}
	}

	private void Awake()
	{
		// A camera controller's multiplier enlarges the picker to match. Without one, the prefab
		// scale and radius stay as authored.
		CYECameraController cYECameraController = UnityEngine.Object.FindObjectOfType<CYECameraController>();
		if (cYECameraController)
		{
			this.ScaleFactor = cYECameraController.Multiplier;
			base.transform.localScale *= this.ScaleFactor;
			this.ArcRadius *= this.ScaleFactor;
			this.FinalCountPosOffset *= this.ScaleFactor;
		}
		// Squad starts cleared; Ini assigns the dragged squad.
		this.Squad = null;
		this.FlagImage = this.FlagImageObject.GetComponent<Image>();
		if (this.Needle)
		{
			// The needle stays hidden until UpdateNeedleRotation shows it.
			this.Needle.SetActive(false);
		}
	}

	private void Start()
	{
		// Falls back to the child objects named Slider and Needle when the inspector left these
		// fields empty.
		if (!this.SliderObject)
		{
			this.SliderObject = base.transform.FindChild("Slider").gameObject;
		}
		if (!this.Needle)
		{
			this.Needle = base.transform.FindChild("Needle").gameObject;
		}
		// Once WasFirstSmoothControllByFinger is set, new pickers start with the finger hint and
		// the needle animation off.
		if (CYEGameStateController.Get().GameState.WasFirstSmoothControllByFinger)
		{
			this.DisableFinger();
		}
	}

	/// <summary>
	/// Returns the counts offered for a total, largest first, always starting with the total
	/// itself. Above 20 with RadialMenuTenHalfFull it adds the midpoint of the part above ten, then
	/// ten, so 40 gives [40, 25, 10]. Otherwise, above 20 it steps down in tens: 35 gives [35, 30,
	/// 20, 10, 5], while 30 gives [30, 20, 10] because a round total is not repeated. For 4 or
	/// fewer (2 or fewer with TenHalfFull) it lists every smaller integer, so 4 gives [4, 3, 2, 1].
	/// Other totals up to 20 give [total, half, 1], so 12 gives [12, 6, 1].
	/// </summary>
	public static List<float> CreateNewListOfCounts(float total_people_count)
	{
		List<float> list = new List<float>();
		float num = total_people_count;
		// Loop guard: the total divided by ten and rounded up. The loop runs while the counter is
		// at most this value, so 35 allows five steps.
		int num2 = (int)(Mathf.Ceil(num * 0.1f) * 10f / 10f);
		list.Add(num);
		int num3 = 20;
		if (num > num3)
		{
			if (CYEMainConfig.Get().InputSettings.RadialMenuTenHalfFull)
			{
				list.Add(Mathf.Round((num - 10f) * 0.5f) + 10f);
				list.Add(10f);
			}
			else
			{
				int num4 = 0;
				while (num > 0f && num4 <= num2)
				{
					float num5 = num;
					if (num5 > 10f)
					{
						// Values above ten are floored to a multiple of ten, so 35 offers 30
						// before stepping down to 20.
						num5 = Mathf.Floor(num5 * 0.1f) * 10f;
					}
					// Skips the first step only when the total is already a multiple of ten,
					// because that step would duplicate list[0].
					if (num != total_people_count || Mathf.Floor(num * 0.1f) * 10f != num)
					{
						list.Add(num5);
					}
					// Removes at most ten per step, so the tail below ten (5 for a total of 35) is
					// added as its own last entry.
					num -= Mathf.Min(10f, num5);
					num4++;
				}
			}
		}
		else if (num <= 4f && (!CYEMainConfig.Get().InputSettings.RadialMenuTenHalfFull || num <= 2f))
		{
			// A total of 1 or less adds nothing and leaves a single entry. Fractional totals are
			// truncated for this loop.
			for (int i = (int)num - 1; i > 0; i--)
			{
				list.Add((float)i);
			}
		}
		else if (num <= (float)num3)
		{
			list.Add(Mathf.Round(num * 0.5f));
			list.Add(1f);
		}
		return list;
	}

	/// <summary>
	/// Sets up the picker for a drag entry. Calling it again on the same instance refreshes the
	/// counts and buttons, but WasIni keeps the first placement. withNeedleUpdate marks the centre
	/// button as hovered and runs one UpdateNeedleRotation at the end.
	/// </summary>
	public void Ini(CYEInputModeGame input, CYEInputModeGame.DragEntry entry, Vector3 newDragPosition, float total_people_count, Transform parent, bool withNeedleUpdate = true)
	{
		// Needs an input mode, a dragged squad and the flag image found in Awake; without them
		// nothing is changed.
		if (input == null || !entry.DraggedSquad || !this.FlagImage)
		{
			return;
		}
		// Only pad input latches an ID, so a pad-driven picker ignores other drag IDs while other
		// pickers accept any ID.
		if (this.OnlyForInputID == -2 && entry != null && input.OwnerController.GetType() == typeof(CYEPadController))
		{
			this.OnlyForInputID = entry.ID;
		}
		this.InputModeGame = input;
		if (this.InputModeGame.OwnerController.OwningPlayer == CYE_PLAYER.PLAYER1)
		{
			CYEWorldController.Get().SquadSmoothCountControllerForPlayer1 = this;
		}
		else if (this.InputModeGame.OwnerController.OwningPlayer == CYE_PLAYER.PLAYER2)
		{
			CYEWorldController.Get().SquadSmoothCountControllerForPlayer2 = this;
		}
		// Screen position of the drag, used by the edge test below before it is replaced with the
		// snapped position at the end.
		this.LastDragPostitionBeforeSmooth = Camera.main.WorldToScreenPoint(newDragPosition);
		Vector3 b = CYEWorldController.Get().SnapToEveryTile(newDragPosition);
		this.ArcCenterAngle = 0f;
		if (this.ArcCenterAngle == 0f && this.FitToScreenEdges)
		{
			// The safe area is the screen inset by ArcRadius on every side. Corners are tested
			// first and choose a diagonal angle (±π/4 or ±3π/4). Next come the left edge (-π/2,
			// TopRight) and right edge (π/2, TopLeft). Then a high y gives π with Bottom and a low
			// y gives 0 with Top, and anywhere inside defaults to π with Bottom. On a 1920×1080
			// screen with ArcRadius 200, a drag at (1850, 1000) passes (1720, 880) and gets 3π/4
			// with BottomLeft.
			Vector2 vector = new Vector2(this.ArcRadius, this.ArcRadius);
			Vector2 vector2 = new Vector2((float)Screen.width - this.ArcRadius, (float)Screen.height - this.ArcRadius);
			if (this.LastDragPostitionBeforeSmooth.x >= vector2.x && this.LastDragPostitionBeforeSmooth.y >= vector2.y)
			{
				this.ArcCenterAngle = 2.3561945f;
				this.SideOfTheRibbon = CYESquadSmoothCountController.RibbonSide.BottomLeft;
			}
			else if (this.LastDragPostitionBeforeSmooth.x <= vector.x && this.LastDragPostitionBeforeSmooth.y <= vector.y)
			{
				this.ArcCenterAngle = -0.7853982f;
				this.SideOfTheRibbon = CYESquadSmoothCountController.RibbonSide.TopRight;
			}
			else if (this.LastDragPostitionBeforeSmooth.x <= vector.x && this.LastDragPostitionBeforeSmooth.y >= vector2.y)
			{
				this.ArcCenterAngle = -2.3561945f;
				this.SideOfTheRibbon = CYESquadSmoothCountController.RibbonSide.BottomRight;
			}
			else if (this.LastDragPostitionBeforeSmooth.x >= vector2.x && this.LastDragPostitionBeforeSmooth.y <= vector.y)
			{
				this.ArcCenterAngle = 0.7853982f;
				this.SideOfTheRibbon = CYESquadSmoothCountController.RibbonSide.TopLeft;
			}
			else if (this.LastDragPostitionBeforeSmooth.x <= vector.x)
			{
				this.ArcCenterAngle = -1.5707964f;
				this.SideOfTheRibbon = CYESquadSmoothCountController.RibbonSide.TopRight;
			}
			else if (this.LastDragPostitionBeforeSmooth.x >= vector2.x)
			{
				this.ArcCenterAngle = 1.5707964f;
				this.SideOfTheRibbon = CYESquadSmoothCountController.RibbonSide.TopLeft;
			}
			else if (this.LastDragPostitionBeforeSmooth.y >= vector2.y)
			{
				this.ArcCenterAngle = Mathf.PI;
				this.SideOfTheRibbon = CYESquadSmoothCountController.RibbonSide.Bottom;
			}
			else if (this.LastDragPostitionBeforeSmooth.y <= vector.y)
			{
				this.ArcCenterAngle = 0f;
				this.SideOfTheRibbon = CYESquadSmoothCountController.RibbonSide.Top;
			}
			else
			{
				this.ArcCenterAngle = Mathf.PI;
				this.SideOfTheRibbon = CYESquadSmoothCountController.RibbonSide.Bottom;
			}
			// Every ribbon variant is hidden first, so only the one for the chosen side ends up
			// showing.
			if (this.TopRibbonImage)
			{
				this.TopRibbonImage.SetActive(false);
			}
			if (this.BottomRibbonImage)
			{
				this.BottomRibbonImage.SetActive(false);
			}
			if (this.TopLeftRibbonImage)
			{
				this.TopLeftRibbonImage.SetActive(false);
			}
			if (this.TopRightRibbonImage)
			{
				this.TopRightRibbonImage.SetActive(false);
			}
			if (this.BottomLeftRibbonImage)
			{
				this.BottomLeftRibbonImage.SetActive(false);
			}
			if (this.BottomRightRibbonImage)
			{
				this.BottomRightRibbonImage.SetActive(false);
			}
			switch (this.SideOfTheRibbon)
			{
			case CYESquadSmoothCountController.RibbonSide.Top:
				if (this.TopRibbonImage)
				{
					this.TopRibbonImage.SetActive(true);
				}
				break;
			case CYESquadSmoothCountController.RibbonSide.Bottom:
				if (this.BottomRibbonImage)
				{
					this.BottomRibbonImage.SetActive(true);
				}
				break;
			case CYESquadSmoothCountController.RibbonSide.TopLeft:
				if (this.TopLeftRibbonImage)
				{
					this.TopLeftRibbonImage.SetActive(true);
				}
				break;
			case CYESquadSmoothCountController.RibbonSide.TopRight:
				if (this.TopRightRibbonImage)
				{
					this.TopRightRibbonImage.SetActive(true);
				}
				break;
			case CYESquadSmoothCountController.RibbonSide.BottomLeft:
				if (this.BottomLeftRibbonImage)
				{
					this.BottomLeftRibbonImage.SetActive(true);
				}
				break;
			case CYESquadSmoothCountController.RibbonSide.BottomRight:
				if (this.BottomRightRibbonImage)
				{
					this.BottomRightRibbonImage.SetActive(true);
				}
				break;
			}
			// Resizes the flag to its sprite's native size after the ribbon change.
			this.FlagImage.GetComponent<Image>().SetNativeSize();
		}
		// Every count locker in the world refreshes before the buttons' state is read below.
		foreach (CYECountLocker current in CYEWorldController.Get().AllCountLockers)
		{
			current.UpdateLock();
		}
		// Counts the predefined buttons other than button 0 that carry CYEGraphicIgnoreRaycast,
		// and makes their labels fully transparent. Other labels use their default colour, except
		// that a hovered one turns white unless a pressed button has already reached smoothing.
		int num = 0;
		if (this.PredefinedListOfButtons.Count > 0)
		{
			foreach (CYESquadCountButtonController current2 in this.PredefinedListOfButtons)
			{
				if (current2)
				{
					CYEGraphicIgnoreRaycast component = current2.GetComponent<CYEGraphicIgnoreRaycast>();
					if (component && current2 != this.PredefinedListOfButtons[0])
					{
						num++;
					}
					Text componentInChildren = current2.GetComponentInChildren<Text>();
					if (componentInChildren)
					{
						if (component)
						{
							componentInChildren.color = new Color(1f, 1f, 1f, 0f);
						}
						else if (this.CurrentPressedButton && this.TimeFromLastSmooth >= this.DragTimeToStartSmooth)
						{
							componentInChildren.color = current2.DefaultTextColor;
						}
						else if (current2.isHover)
						{
							componentInChildren.color = Color.white;
						}
						else
						{
							componentInChildren.color = current2.DefaultTextColor;
						}
					}
				}
			}
		}
		// With three or more such buttons, the ribbon is dropped entirely and button 0's box
		// collider is made square using its width.
		if (num >= 3 && this.SideOfTheRibbon != CYESquadSmoothCountController.RibbonSide.None)
		{
			if (this.TopRibbonImage)
			{
				this.TopRibbonImage.SetActive(false);
			}
			if (this.BottomRibbonImage)
			{
				this.BottomRibbonImage.SetActive(false);
			}
			if (this.TopLeftRibbonImage)
			{
				this.TopLeftRibbonImage.SetActive(false);
			}
			if (this.TopRightRibbonImage)
			{
				this.TopRightRibbonImage.SetActive(false);
			}
			if (this.BottomLeftRibbonImage)
			{
				this.BottomLeftRibbonImage.SetActive(false);
			}
			if (this.BottomRightRibbonImage)
			{
				this.BottomRightRibbonImage.SetActive(false);
			}
			this.SideOfTheRibbon = CYESquadSmoothCountController.RibbonSide.None;
			this.PredefinedListOfButtons[0].GetComponent<BoxCollider2D>().size = new Vector2(this.PredefinedListOfButtons[0].GetComponent<BoxCollider2D>().size.x, this.PredefinedListOfButtons[0].GetComponent<BoxCollider2D>().size.x);
		}
		if (!this.WasIni)
		{
			// The pivot is the snapped tile position plus ArcPosOffset rotated by the arc angle,
			// converted to screen space. Only the first Ini sets it.
			this.PivotPostition = Camera.main.WorldToScreenPoint(b + CYEWorldController.Rotate2DPointAroundPivot(this.ArcPosOffset, Vector3.zero, this.ArcCenterAngle));
		}
		this.TimeFromLastSmooth = 0f;
		this.Squad = entry.DraggedSquad;
		this.Entry = entry;
		Vector3 p = Vector3.zero;
		this.OriginalPeopleToSend = total_people_count;
		this.listOfCounts.Clear();
		// The list is replaced by a fresh one for this total.
		this.listOfCounts = CYESquadSmoothCountController.CreateNewListOfCounts(total_people_count);
		this.listOfButtons.Clear();
		// Pivot rounded up to whole pixels. It becomes button 0's point for the closing needle
		// update.
		Vector3 vector3 = new Vector3(Mathf.Ceil(this.PivotPostition.x), Mathf.Ceil(this.PivotPostition.y), 0f);
		if (this.PredefinedListOfButtons.Count > 0)
		{
			if (!this.WasIni)
			{
				base.transform.position = this.PivotPostition;
			}
			float num2 = -1f;
			CYESquadCountButtonController cYESquadCountButtonController = null;
			// Button 0 gets listOfCounts[0] and button i gets listOfCounts[i - 1], clamped to the
			// list, so buttons 0 and 1 both show the total. When the list is short, several
			// buttons map to the same last index. Each earlier duplicate is then hidden so only
			// the latest stays. For example, [30, 20, 10] with five buttons gives 30, 30, 20, 10,
			// 10 and hides button 3.
			for (int i = 0; i < this.PredefinedListOfButtons.Count; i++)
			{
				CYESquadCountButtonController cYESquadCountButtonController2 = this.PredefinedListOfButtons[i];
				if (!cYESquadCountButtonController2)
				{
					continue;
				}
				cYESquadCountButtonController2.gameObject.SetActive(true);
				int num3 = Mathf.Clamp(i, 0, this.listOfCounts.Count - 1);
				if (i == 0)
				{
					p = vector3;
					if (withNeedleUpdate)
					{
						cYESquadCountButtonController2.isHover = true;
					}
					num3 = 0;
				}
				else
				{
					num3 = Mathf.Clamp(i - 1, 0, this.listOfCounts.Count - 1);
				}
				if ((float)num3 == num2 && cYESquadCountButtonController)
				{
					cYESquadCountButtonController.gameObject.SetActive(false);
				}
				cYESquadCountButtonController2.AttachedSquad = entry.DraggedSquad;
				cYESquadCountButtonController2.AttachedDragEntry = entry;
				cYESquadCountButtonController2.InputMode = input;
				cYESquadCountButtonController2.SquadCountToSent = this.listOfCounts[num3];
				// worldPositionStays keeps each button where it is on screen while moving it under
				// the supplied parent.
				cYESquadCountButtonController2.transform.SetParent(parent, true);
				Selectable component2 = cYESquadCountButtonController2.GetComponent<Selectable>();
				if (component2)
				{
					// Unless tap-tap mode is on, only button 0 accepts clicks at first.
					if (!CYEMainConfig.Get().InputSettings.RadialMenuTapTap)
					{
						component2.interactable = (i == 0);
					}
					Text componentInChildren2 = component2.GetComponentInChildren<Text>();
					if (componentInChildren2)
					{
						componentInChildren2.text = cYESquadCountButtonController2.SquadCountToSent.ToString();
					}
				}
				Text componentInChildren3 = cYESquadCountButtonController2.GetComponentInChildren<Text>();
				// The label shows the count, rounded up when the debug ceiling setting is on.
				componentInChildren3.text = ((!CYEMainConfig.Get().DebugSettings.CeilingDisplayedSquadCount) ? this.listOfCounts[num3] : Mathf.Ceil(this.listOfCounts[num3])).ToString();
				this.listOfButtons.Add(cYESquadCountButtonController2);
				if (num3 > 0)
				{
					cYESquadCountButtonController = cYESquadCountButtonController2;
					num2 = (float)num3;
				}
			}
			// On the bottom ribbons the arc is upside down, so the count display's text and the
			// labels of buttons 1 and up are turned 180 degrees to stay readable. The display's
			// own text is hidden while it is parented to the needle.
			if (!this.WasIni && (this.SideOfTheRibbon == CYESquadSmoothCountController.RibbonSide.Bottom || this.SideOfTheRibbon == CYESquadSmoothCountController.RibbonSide.BottomLeft || this.SideOfTheRibbon == CYESquadSmoothCountController.RibbonSide.BottomRight))
			{
				if (this.SmoothCountDisplay && this.SmoothCountDisplay.transform.parent == this.Needle.transform)
				{
					Text componentInChildren4 = this.SmoothCountDisplay.GetComponentInChildren<Text>();
					if (componentInChildren4)
					{
						componentInChildren4.enabled = false;
					}
				}
				if (this.SmoothCountDisplay)
				{
					Text[] componentsInChildren = this.SmoothCountDisplay.GetComponentsInChildren<Text>(true);
					if (componentsInChildren.Length > 0)
					{
						Text[] array = componentsInChildren;
						for (int j = 0; j < array.Length; j++)
						{
							Text text = array[j];
							text.transform.rotation = Quaternion.Euler(0f, 0f, 180f + this.SmoothCountDisplay.transform.rotation.ToEuler().z * Mathf.Rad2Deg);
						}
					}
				}
				for (int k = 1; k < this.PredefinedListOfButtons.Count; k++)
				{
					Text[] componentsInChildren2 = this.PredefinedListOfButtons[k].GetComponentsInChildren<Text>(true);
					if (componentsInChildren2.Length > 0)
					{
						Text[] array2 = componentsInChildren2;
						for (int l = 0; l < array2.Length; l++)
						{
							Text text2 = array2[l];
							text2.transform.rotation = Quaternion.Euler(0f, 0f, text2.transform.rotation.ToEuler().z * Mathf.Rad2Deg + 180f);
						}
					}
				}
			}
			// One-time placement. It moves the buttons and needle onto the chosen ribbon's anchors
			// and shifts the parent by that side's offset, scaled by UIScaleFactor. Side None
			// reuses the bottom ribbon's anchors.
			if (!this.WasIni)
			{
				if (base.transform.parent)
				{
					switch (this.SideOfTheRibbon)
					{
					case CYESquadSmoothCountController.RibbonSide.None:
						this.ResetButtonPlacement(this.BottomRibbonImage, false);
						if (!this.WasIni)
						{
							base.transform.parent.transform.position += this.OffsetForNone * CYEWorldController.Get().UIScaleFactor;
						}
						break;
					case CYESquadSmoothCountController.RibbonSide.Top:
						this.ResetButtonPlacement(this.TopRibbonImage, false);
						if (!this.WasIni)
						{
							base.transform.parent.transform.position += this.OffsetForTop * CYEWorldController.Get().UIScaleFactor;
						}
						break;
					case CYESquadSmoothCountController.RibbonSide.Bottom:
						this.ResetButtonPlacement(this.BottomRibbonImage, true);
						if (!this.WasIni)
						{
							base.transform.parent.transform.position += this.OffsetForBottom * CYEWorldController.Get().UIScaleFactor;
						}
						break;
					case CYESquadSmoothCountController.RibbonSide.TopLeft:
						this.ResetButtonPlacement(this.TopLeftRibbonImage, false);
						if (!this.WasIni)
						{
							base.transform.parent.transform.position += this.OffsetForTopLeft * CYEWorldController.Get().UIScaleFactor;
						}
						break;
					case CYESquadSmoothCountController.RibbonSide.TopRight:
						this.ResetButtonPlacement(this.TopRightRibbonImage, false);
						if (!this.WasIni)
						{
							base.transform.parent.transform.position += this.OffsetForTopRight * CYEWorldController.Get().UIScaleFactor;
						}
						break;
					case CYESquadSmoothCountController.RibbonSide.BottomLeft:
						this.ResetButtonPlacement(this.BottomLeftRibbonImage, true);
						if (!this.WasIni)
						{
							base.transform.parent.transform.position += this.OffsetForBottomLeft * CYEWorldController.Get().UIScaleFactor;
						}
						break;
					case CYESquadSmoothCountController.RibbonSide.BottomRight:
						this.ResetButtonPlacement(this.BottomRightRibbonImage, true);
						if (!this.WasIni)
						{
							base.transform.parent.transform.position += this.OffsetForBottomRight * CYEWorldController.Get().UIScaleFactor;
						}
						break;
					}
				}
				// Optionally undoes every rotation so the small number labels stay upright
				// whatever the ribbon.
				if (this.ResetSmallNumbersRotation)
				{
					for (int m = 1; m < this.PredefinedListOfButtons.Count; m++)
					{
						Text[] componentsInChildren3 = this.PredefinedListOfButtons[m].GetComponentsInChildren<Text>(true);
						if (componentsInChildren3.Length > 0)
						{
							Text[] array3 = componentsInChildren3;
							for (int n = 0; n < array3.Length; n++)
							{
								Text text3 = array3[n];
								text3.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
							}
						}
					}
				}
				// The needle's position, possibly moved by ResetButtonPlacement, becomes the pivot
				// for later angle tests.
				if (this.Needle)
				{
					this.PivotPostition = this.Needle.transform.position;
				}
				// Rebuilds the flag's hover polygon around the buttons. Each button's position
				// relative to the flag is divided by UIScaleFactor and shifted by its collider
				// offset, and these points are averaged into a centroid.
				this.FlagCollider = this.FlagImage.GetComponent<PolygonCollider2D>();
				List<Vector2> list = new List<Vector2>();
				Vector2 vector2 = Vector2.zero;
				for (int num4 = 0; num4 < this.PredefinedListOfButtons.Count; num4++)
				{
					Vector2 buttonPoint = new Vector2(this.PredefinedListOfButtons[num4].transform.position.x, this.PredefinedListOfButtons[num4].transform.position.y);
					buttonPoint -= new Vector2(this.FlagImage.transform.position.x, this.FlagImage.transform.position.y);
					buttonPoint /= CYEWorldController.Get().UIScaleFactor;
					buttonPoint += this.PredefinedListOfButtons[num4].GetComponent<Collider2D>().offset;
					vector2 += buttonPoint;
				}
				vector2 /= (float)this.PredefinedListOfButtons.Count;
				Vector2 vector4 = Vector3.zero;
				// Walks the buttons in order and revisits index 0 to close the loop. For each
				// button it adds a point pushed away from the centroid by 1.8 times half the
				// prefab height (1.3 times for button 0). Between consecutive buttons it adds a
				// midpoint pushed out by 1.4 times that distance, or 0.9 times when the current
				// button is 0 or 1. No midpoint comes before the first button.
				for (int num5 = 0; num5 <= this.PredefinedListOfButtons.Count; num5++)
				{
					bool flag = false;
					if (num5 == this.PredefinedListOfButtons.Count)
					{
						// On the extra pass, index 0 only supplies the closing midpoint; the flag
						// then breaks out of the loop.
						num5 = 0;
						flag = true;
					}
					Vector2 vector5 = new Vector2(this.PredefinedListOfButtons[num5].transform.position.x, this.PredefinedListOfButtons[num5].transform.position.y);
					vector5 -= new Vector2(this.FlagImage.transform.position.x, this.FlagImage.transform.position.y);
					vector5 /= CYEWorldController.Get().UIScaleFactor;
					vector5 += this.PredefinedListOfButtons[num5].GetComponent<Collider2D>().offset;
					float num6 = CYEMainConfig.Get().InputSettings.SquadSmoothCountButtonPrefab.GetComponent<RectTransform>().sizeDelta.y / 2f * 1.8f;
					if (vector4 != Vector2.zero)
					{
						vector4 = (vector5 + vector4) * 0.5f;
						Vector2 normalized = (vector4 - vector2).normalized;
						if (num5 != 0 && num5 != 1)
						{
							vector4 += normalized * num6 * 1.4f;
						}
						else
						{
							vector4 += normalized * num6 * 0.9f;
						}
						list.Add(vector4);
					}
					if (flag)
					{
						break;
					}
					vector4 = vector5;
					if (num5 == 0)
					{
						num6 = CYEMainConfig.Get().InputSettings.SquadSmoothCountButtonPrefab.GetComponent<RectTransform>().sizeDelta.y / 2f * 1.3f;
					}
					Vector2 normalized2 = (vector5 - vector2).normalized;
					vector5 += normalized2 * num6;
					list.Add(vector5);
				}
				this.FlagCollider.SetPath(0, list.ToArray());
			}
		}
		else
		{
			// Spawned-button mode. Button -1 is the centre, moved to the drag's last path point,
			// and the rest sit on an arc of ArcRadius around the pivot.
			if (this.Needle)
			{
				this.Needle.transform.position = Camera.main.WorldToScreenPoint(b);
			}
			// Step and total span in radians. With four counts and ArcSpreadAngle 30, a point
			// ArcRadius above the pivot is rotated by -45, -15, 15 and 45 degrees plus
			// ArcCenterAngle.
			float num7 = this.ArcSpreadAngle * Mathf.Deg2Rad;
			float num8 = (float)(this.listOfCounts.Count - 1) * this.ArcSpreadAngle * Mathf.Deg2Rad;
			for (int num9 = -1; num9 < this.listOfCounts.Count; num9++)
			{
				if (num9 == 0)
				{
					p = vector3;
				}
				if (num9 == -1)
				{
					vector3 = new Vector3(this.PivotPostition.x, this.PivotPostition.y, 0f);
				}
				else
				{
					float ang = (float)num9 * num7 - num8 * 0.5f + this.ArcCenterAngle;
					vector3 = new Vector3(this.PivotPostition.x, this.PivotPostition.y + this.ArcRadius, 0f);
					vector3 = CYEWorldController.Rotate2DPointAroundPivot(vector3, this.PivotPostition, ang);
				}
				// Indexes -1 and 0 both read listOfCounts[0], so the centre and the first arc
				// button share the total.
				int num10 = Mathf.Max(num9, 0);
				GameObject gameObject = UnityEngine.Object.Instantiate(CYEMainConfig.Get().InputSettings.SquadSmoothCountButtonPrefab, vector3, Quaternion.identity) as GameObject;
				gameObject.transform.parent = parent;
				gameObject.transform.localScale = gameObject.transform.localScale * this.ScaleFactor;
				CYESquadCountButtonController component3 = gameObject.GetComponent<CYESquadCountButtonController>();
				Text componentInChildren5 = gameObject.GetComponentInChildren<Text>();
				componentInChildren5.text = ((!CYEMainConfig.Get().DebugSettings.CeilingDisplayedSquadCount) ? this.listOfCounts[num10] : Mathf.Ceil(this.listOfCounts[num10])).ToString();
				// The centre button swaps its collider for a 50 by 50 trigger box, and its rect is
				// sized 50 divided by its scale.
				if (num9 == -1)
				{
					Collider2D component4 = gameObject.GetComponent<Collider2D>();
					if (component4)
					{
						UnityEngine.Object.Destroy(component4);
					}
					BoxCollider2D boxCollider2D = gameObject.AddComponent<BoxCollider2D>();
					boxCollider2D.isTrigger = true;
					float num11 = 50f;
					boxCollider2D.size = new Vector2(num11, num11);
					num11 /= gameObject.transform.localScale.x;
					gameObject.transform.position = Camera.main.WorldToScreenPoint(entry.Path[entry.Path.Count - 1]);
					gameObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, num11);
					gameObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, num11);
					if (withNeedleUpdate)
					{
						component3.isHover = true;
					}
				}
				component3.AttachedSquad = entry.DraggedSquad;
				component3.AttachedDragEntry = entry;
				component3.InputMode = input;
				component3.SquadCountToSent = this.listOfCounts[num10];
				Selectable component5 = component3.GetComponent<Selectable>();
				if (component5 && !CYEMainConfig.Get().InputSettings.RadialMenuTapTap)
				{
					component5.interactable = (num9 == -1);
				}
				this.listOfButtons.Add(component3);
			}
		}
		// The entry's labels show the full total until a smooth count replaces it.
		foreach (Text current3 in this.Entry.TextElements)
		{
			if (CYEMainConfig.Get().DebugSettings.CeilingDisplayedSquadCount)
			{
				current3.text = Mathf.Ceil(this.OriginalPeopleToSend).ToString();
			}
			else
			{
				current3.text = this.OriginalPeopleToSend.ToString();
			}
		}
		// From here on this field holds the snapped position. UpdateNeedleRotation measures
		// pointer movement from it.
		this.LastDragPostitionBeforeSmooth = b;
		if (withNeedleUpdate)
		{
			// p holds the pivot point captured when button 0 was placed, so the first needle
			// update points from the centre.
			this.UpdateNeedleRotation(p, this.Entry.ID, false);
		}
		this.WasIni = true;
	}

	/// <summary>
	/// Moves the needle and buttons 0 to 3 onto child anchors of the given ribbon, found by name.
	/// inverse adds 180 degrees to buttons 1 to 3 for the bottom ribbons. A missing anchor leaves
	/// its button untouched.
	/// </summary>
	private void ResetButtonPlacement(GameObject buttonSet, bool inverse = false)
	{
		if (!buttonSet)
		{
			return;
		}
		Transform transform = null;
		Transform transform2 = buttonSet.transform.FindChild("PlaceNeedle");
		if (transform2 && this.Needle)
		{
			this.Needle.transform.position = transform2.position;
			this.PivotPostition = transform2.position;
			if (this.SmoothCountDisplay)
			{
				CircleCollider2D[] componentsInChildren = transform2.GetComponentsInChildren<CircleCollider2D>(true);
				if (componentsInChildren.Length > 0)
				{
					CircleCollider2D[] componentsInChildren2 = this.SmoothCountDisplay.GetComponentsInChildren<CircleCollider2D>(true);
					if (componentsInChildren2.Length > 0)
					{
						float num = componentsInChildren[0].radius + componentsInChildren2[0].radius;
						float y = -(num / this.Needle.transform.GetComponent<RectTransform>().sizeDelta.y) + 0.5f;
						this.Needle.transform.GetComponent<RectTransform>().pivot = new Vector2(0.5f, y);
					}
				}
			}
		}
		transform = buttonSet.transform.FindChild("PlaceNumberBigMax");
		if (transform)
		{
			this.PredefinedListOfButtons[0].transform.position = new Vector3(transform.position.x, transform.position.y, this.PredefinedListOfButtons[0].transform.position.z);
			// Only the anchor's z angle is copied. ToEuler returns radians, hence Rad2Deg.
			this.PredefinedListOfButtons[0].transform.rotation = Quaternion.Euler(0f, 0f, transform.rotation.ToEuler().z * Mathf.Rad2Deg);
		}
		transform = buttonSet.transform.FindChild("PlaceNumberA");
		if (transform)
		{
			this.PredefinedListOfButtons[3].transform.position = new Vector3(transform.position.x, transform.position.y, this.PredefinedListOfButtons[3].transform.position.z);
			this.PredefinedListOfButtons[3].transform.rotation = Quaternion.Euler(0f, 0f, transform.rotation.ToEuler().z * Mathf.Rad2Deg + ((!inverse) ? 0 : 180));
		}
		transform = buttonSet.transform.FindChild("PlaceNumberB");
		if (transform)
		{
			this.PredefinedListOfButtons[2].transform.position = new Vector3(transform.position.x, transform.position.y, this.PredefinedListOfButtons[2].transform.position.z);
			this.PredefinedListOfButtons[2].transform.rotation = Quaternion.Euler(0f, 0f, transform.rotation.ToEuler().z * Mathf.Rad2Deg + ((!inverse) ? 0 : 180));
		}
		transform = buttonSet.transform.FindChild("PlaceNumberC");
		if (transform)
		{
			this.PredefinedListOfButtons[1].transform.position = new Vector3(transform.position.x, transform.position.y, this.PredefinedListOfButtons[1].transform.position.z);
			this.PredefinedListOfButtons[1].transform.rotation = Quaternion.Euler(0f, 0f, transform.rotation.ToEuler().z * Mathf.Rad2Deg + ((!inverse) ? 0 : 180));
		}
	}

	/// <summary>
	/// Touch handling applies only on a device without a mouse that supports touch, and not when a
	/// pad controller owns the input mode.
	/// </summary>
	private bool CanCheckForTouch()
	{
		return !Input.mousePresent && Input.touchSupported && (this.InputModeGame == null || (this.InputModeGame.OwnerController && this.InputModeGame.OwnerController.GetType() != typeof(CYEPadController)));
	}

	/// <summary>
	/// Runs after the frame's other updates while a finger owns smooth control. After smoothing has
	/// started, it releases the squad with button 0's count when that finger lifts or disappears.
	/// Before that, it only drops ownership when no touch is active.
	/// </summary>
	private void LateUpdate()
	{
		if (this.CanCheckForTouch() && this.SmoothControllTouchFingerID != -1)
		{
			bool isSomeTouch = false;
			bool isControllingFingerFound = true;
			bool isControllingFingerReleased = false;
			// No touches at all count as the controlling finger being released.
			if (Input.touchCount <= 0)
			{
				if (this.SmoothControllTouchFingerID != -1)
				{
					isControllingFingerReleased = true;
				}
				Debug.Log("Input.touchCount <= 0? SmoothControllTouchFingerID = -1");
				this.SmoothControllTouchFingerID = -1;
			}
			else
			{
				isControllingFingerFound = false;
				for (int i = 0; i < Input.touchCount; i++)
				{
					if (Input.GetTouch(i).fingerId == this.SmoothControllTouchFingerID)
					{
						isControllingFingerFound = true;
					}
					// Ended or cancelled touches are not counted as active; if one is the owning
					// finger, that marks a release.
					if (Input.GetTouch(i).phase == TouchPhase.Ended || Input.GetTouch(i).phase == TouchPhase.Canceled)
					{
						if (Input.GetTouch(i).fingerId == this.SmoothControllTouchFingerID && this.SmoothControllTouchFingerID != -1)
						{
							isControllingFingerReleased = true;
						}
						continue;
					}
					isSomeTouch = true;
				}
			}
			if ((!isControllingFingerFound || isControllingFingerReleased) && this.listOfButtons.Count > 0 && this.listOfButtons[0] && this.TimeFromLastSmooth >= this.DragTimeToStartSmooth)
			{
				Debug.Log("ReleaseSquadMove SmoothControllTouchFingerID = -1");
				this.SmoothControllTouchFingerID = -1;
				this.listOfButtons[0].InputMode.ReleaseSquadMove(this.listOfButtons[0].SquadCountToSent, this.Entry);
				this.listOfButtons[0].DestroyAllSquadCountButtons();
				return;
			}
			// Before smoothing starts, an update with no active touch just frees the finger so a
			// new touch can take over.
			if (!isSomeTouch)
			{
				if (this.listOfButtons.Count <= 0 || this.TimeFromLastSmooth < this.DragTimeToStartSmooth)
				{
					Debug.Log("!isSomeTouch...? SmoothControllTouchFingerID = -1");
					this.SmoothControllTouchFingerID = -1;
				}
			}
		}
	}

	/// <summary>
	/// Hides the tutorial finger and stops the needle animation; called once the user has moved
	/// into the panel with a press.
	/// </summary>
	public void DisableFinger()
	{
		if (this.FingerPivot)
		{
			this.FingerPivot.SetActive(false);
		}
		if (this.Needle)
		{
			Animator component = this.Needle.GetComponent<Animator>();
			if (component)
			{
				component.enabled = false;
			}
		}
	}

	/// <summary>
	/// Per-update core of the picker, given the pointer's screen position and the drag ID. It
	/// returns early when another picker owns this finger, when another squad's drag has an empty
	/// button parent, or when the touch checks fail. Otherwise it finds hovered and pressed buttons
	/// and computes the needle angle within the range spanned by button 1 and the last button. It
	/// then advances the hover timer and either sets a smooth count or shows a fixed button's
	/// count, releasing the squad move when the press ends.
	/// </summary>
	public void UpdateNeedleRotation(Vector3 newScreenPosition, int dragID, bool forceIsPanelHover = false)
	{
		if (this.OnlyForInputID != -2 && dragID != this.OnlyForInputID)
		{
			return;
		}
		// Recorded before any early return, so the last position is kept even when this call is
		// otherwise ignored.
		this.LastScreenPosition = newScreenPosition;
		// With precise mode off, the needle and display are hidden and only the fixed buttons
		// remain usable.
		if (!this.CanPrecise)
		{
			this.Needle.SetActive(false);
			this.SmoothCountDisplay.SetActive(false);
			return;
		}
		string text = "Touch ID: " + dragID;
		bool flag = false;
		// Another enabled picker already holding this drag ID, or this picker's finger, takes
		// priority.
		foreach (CYESquadSmoothCountController current in CYEWorldController.Get().AllSquadSmoothCountControllers)
		{
			if (current.gameObject != base.gameObject && ((dragID != -1 && current.SmoothControllTouchFingerID == dragID) || (this.SmoothControllTouchFingerID != -1 && current.SmoothControllTouchFingerID == this.SmoothControllTouchFingerID)))
			{
				text += "\nReturn1";
				this.PrintInfo(text);
				return;
			}
		}
		// Scans every input controller in game mode for a drag of a different squad whose
		// count-button parent exists but has no children, and defers to it.
		if (this.InputModeGame != null)
		{
			for (int i = CYEWorldController.Get().AllInputControllers.Count - 1; i >= 0; i--)
			{
				CYEINPUTMODE currentMode = CYEWorldController.Get().AllInputControllers[i].GetCurrentMode();
				if (currentMode == CYEINPUTMODE.GAME)
				{
					CYEInputModeGame cYEInputModeGame = (CYEInputModeGame)CYEWorldController.Get().AllInputControllers[i].GetInputMode(currentMode);
					if (cYEInputModeGame != null)
					{
						for (int j = cYEInputModeGame.GetDragEntriesCount() - 1; j >= 0; j--)
						{
							CYEInputModeGame.DragEntry dragEntry = cYEInputModeGame.GetDragEntry(j);
							if (dragEntry != null && dragEntry.DraggedSquad && dragEntry.DraggedSquad != this.Squad && dragEntry.SquadCountButtonsParentObject && dragEntry.SquadCountButtonsParentObject.transform.childCount <= 0)
							{
								text += "\nReturn1.1";
								this.PrintInfo(text);
								return;
							}
						}
					}
				}
			}
		}
		// On touch devices, a drag ID of -1 is ignored. Once smoothing has started, only the
		// owning finger counts, and flag records whether it is still down. With no owner yet, the
		// drag's finger must be in Began or Moved.
		if (this.CanCheckForTouch())
		{
			if (dragID == -1)
			{
				text += "\ndragID == -1";
				text += "\nReturn2";
				this.PrintInfo(text);
				return;
			}
			if (this.SmoothControllTouchFingerID != -1 && this.TimeFromLastSmooth >= this.DragTimeToStartSmooth)
			{
				if (dragID != this.SmoothControllTouchFingerID)
				{
					text += "\nReturn3";
					this.PrintInfo(text);
					return;
				}
				text += "\nCHECK IS PRESSED";
				for (int k = 0; k < Input.touchCount; k++)
				{
					if (Input.GetTouch(k).fingerId == this.SmoothControllTouchFingerID && Input.GetTouch(k).phase != TouchPhase.Ended && Input.GetTouch(k).phase != TouchPhase.Canceled)
					{
						text += "\nisSomeTouch = true for >= DragTimeToStartSmooth";
						flag = true;
					}
				}
			}
			else if (this.SmoothControllTouchFingerID == -1 && Input.touchCount > 0)
			{
				for (int l = 0; l < Input.touchCount; l++)
				{
					if (Input.GetTouch(l).fingerId == dragID && (Input.GetTouch(l).phase == TouchPhase.Began || Input.GetTouch(l).phase == TouchPhase.Moved))
					{
						text += "\nisSomeTouch = true for touchPhase. Began or Moved";
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					text += "\nisSomeTouch = false";
					text += "\nReturn2.1";
					this.PrintInfo(text);
					return;
				}
			}
		}
		Vector3 vector = newScreenPosition;
		if (this.listOfButtons.Count > 1 && this.Needle && this.listOfButtons[0] && this.listOfButtons[1] && this.listOfButtons[this.listOfButtons.Count - 1])
		{
			bool flag2 = false;
			bool flag3 = false;
			bool flag4 = false;
			CYESquadCountButtonController cYESquadCountButtonController = null;
			bool flag5 = false;
			this.IsPanelHover = false;
			if (forceIsPanelHover)
			{
				this.IsPanelHover = true;
			}
			// Scans the buttons. Any hovered or pressed button counts as hover; on touch it must
			// also pass the button's raycast filter at the drag finger's position. Hovering button
			// 0 is noted separately, any other hovered button is kept as the target, and a pressed
			// button becomes CurrentPressedButton.
			for (int m = 0; m < this.listOfButtons.Count; m++)
			{
				CYESquadCountButtonController cYESquadCountButtonController2 = this.listOfButtons[m];
				if (cYESquadCountButtonController2.isHover || cYESquadCountButtonController2.isDown)
				{
					flag4 = true;
					if (!flag5)
					{
						if (this.CanCheckForTouch())
						{
							CYECanvasRaycastFilter component = cYESquadCountButtonController2.GetComponent<CYECanvasRaycastFilter>();
							if (component != null)
							{
								for (int n = 0; n < Input.touchCount; n++)
								{
									if (Input.GetTouch(n).fingerId == dragID)
									{
										if (component.IsRaycastLocationValid(Input.GetTouch(n).position, Camera.main))
										{
											text = text + "\nisHoverTouchFingerIDSameDragID for dragID: " + dragID;
											flag5 = true;
											break;
										}
									}
								}
							}
						}
						else
						{
							flag5 = true;
						}
					}
					if (cYESquadCountButtonController2.isHover)
					{
						if (cYESquadCountButtonController2 == this.listOfButtons[0])
						{
							flag2 = true;
						}
						else
						{
							cYESquadCountButtonController = cYESquadCountButtonController2;
						}
						if (cYESquadCountButtonController2 == this.listOfButtons[this.listOfButtons.Count - 1])
						{
							flag3 = true;
						}
						this.IsPanelHover = true;
					}
					if (cYESquadCountButtonController2.isDown)
					{
						this.CurrentPressedButton = cYESquadCountButtonController2;
					}
				}
			}
			Vector3 worldPos = vector;
			// Before smoothing, a pressed button's position replaces the pointer so the needle
			// points at it.
			if (this.CurrentPressedButton && this.TimeFromLastSmooth < this.DragTimeToStartSmooth)
			{
				worldPos = this.CurrentPressedButton.transform.position;
			}
			Vector3 vector2 = new Vector3(0f, 0f, 0f);
			// After smoothing starts, with more than three buttons, the pointer is corrected using
			// buttons 1, 2 and 3. The midpoint of buttons 1 and 3 is found, and button 2 is
			// mirrored through it. Only pointers nearer the mirror point than button 2 are
			// adjusted.
			if (this.TimeFromLastSmooth >= this.DragTimeToStartSmooth && this.listOfButtons.Count > 3)
			{
				Vector3 position = this.listOfButtons[3].transform.position;
				Vector3 position2 = this.listOfButtons[1].transform.position;
				float magnitude = (worldPos - this.listOfButtons[2].transform.position).magnitude;
				Vector3 vector3 = (position2 + position) * 0.5f;
				Vector3 vector4 = vector3 - (this.listOfButtons[2].transform.position - vector3);
				worldPos.z = vector3.z;
				float magnitude2 = (worldPos - vector4).magnitude;
				if (magnitude2 < magnitude)
				{
					Vector3 normalized = (vector3 - vector4).normalized;
					Vector3 normalized2 = (position2 - position).normalized;
					// magnitude3 is the pointer's distance from the line through buttons 1 and 3.
					// magnitude4 is its distance from the line running from the midpoint toward
					// button 2. magnitude5 is half the gap between buttons 1 and 3.
					float magnitude3 = Vector3.Cross(normalized2, worldPos - vector3).magnitude;
					float magnitude4 = Vector3.Cross((this.listOfButtons[2].transform.position - vector3).normalized, worldPos - vector3).magnitude;
					float magnitude5 = (vector3 - position2).magnitude;
					float num = magnitude5 * 1.75f;
					// In the band from magnitude5 to 1.75×magnitude5, and closer to button 3, the
					// pointer is pulled toward button 3: fully at the inner edge and not at all at
					// the outer edge. With magnitude5 40 and magnitude4 55 it moves half way.
					// Otherwise, within 1.75×magnitude5, it is shifted toward button 2's side by
					// its distance from the 1–3 line.
					if (magnitude4 <= num && magnitude4 > magnitude5)
					{
						Vector3 vector5 = position - worldPos;
						float magnitude6 = vector5.magnitude;
						Vector3 vector6 = position2 - worldPos;
						float magnitude7 = vector6.magnitude;
						if (magnitude6 < magnitude7)
						{
							float num2 = (num - magnitude4) / (num - magnitude5);
							vector2 = vector5 * num2;
						}
					}
					else if (magnitude4 <= num)
					{
						vector2 = normalized * magnitude3;
					}
				}
			}
			// Angles are taken in the arc's unrotated frame. Each point is rotated by
			// -ArcCenterAngle around the needle, and its angle is the z rotation, in radians, from
			// straight up to the vector from the point to the needle. z is the pointer's angle,
			// num4 the last button's and num5 button 1's.
			worldPos.z = this.Needle.transform.position.z;
			Vector3 vector7 = CYEWorldController.Rotate2DPointAroundPivot(worldPos + vector2, this.Needle.transform.position, -this.ArcCenterAngle);
			float z = Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), this.Needle.transform.position - vector7).ToEuler().z;
			float num3 = z;
			Vector3 vector8 = CYEWorldController.Rotate2DPointAroundPivot(this.listOfButtons[this.listOfButtons.Count - 1].transform.position, this.Needle.transform.position, -this.ArcCenterAngle);
			float z2 = Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), this.Needle.transform.position - vector8).ToEuler().z;
			float num4 = z2;
			Vector3 vector9 = CYEWorldController.Rotate2DPointAroundPivot(this.listOfButtons[1].transform.position, this.Needle.transform.position, -this.ArcCenterAngle);
			float z3 = Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), this.Needle.transform.position - vector9).ToEuler().z;
			float num5 = z3;
			// On bottom ribbons the arc is flipped, so the two limits swap to keep num5 the lower
			// one.
			if (this.SideOfTheRibbon == CYESquadSmoothCountController.RibbonSide.Bottom || this.SideOfTheRibbon == CYESquadSmoothCountController.RibbonSide.BottomLeft || this.SideOfTheRibbon == CYESquadSmoothCountController.RibbonSide.BottomRight)
			{
				float num6 = num4;
				num4 = num5;
				num5 = num6;
			}
			// num7 is the last button's scaled width, and num8 a margin of 80% of one arc step in
			// radians.
			float num7 = this.listOfButtons[this.listOfButtons.Count - 1].GetComponent<RectTransform>().sizeDelta.x * this.ScaleFactor;
			float num8 = this.ArcSpreadAngle * 0.8f * Mathf.Deg2Rad;
			worldPos.z = this.PivotPostition.z;
			// With a flag polygon, hover means the pointer is inside it or on the count display's
			// collider. Without one, hover means within ArcRadius plus 80% of a button width from
			// the pivot and inside the angle range widened by num8.
			if (this.FlagCollider)
			{
				if (!this.IsPanelHover)
				{
					this.IsPanelHover = this.GetIsPanelHover(newScreenPosition);
				}
				if (!this.IsPanelHover && this.SmoothCountDisplay && this.SmoothCountDisplay.GetComponent<Collider2D>() && this.SmoothCountDisplay.GetComponent<Collider2D>().OverlapPoint(newScreenPosition))
				{
					this.IsPanelHover = true;
				}
			}
			else if ((worldPos - this.PivotPostition).magnitude < this.ArcRadius + num7 * 0.8f && z >= num5 - num8 && z <= num4 + num8)
			{
				this.IsPanelHover = true;
			}
			if (this.IsPanelHover)
			{
				this.LastPositionForHoverPanel = vector;
			}
			bool flag6 = false;
			// While pressed, hovering the panel and not on button 0, the timer may grow only if
			// the pointer moved more than 2 units (3 with a pressed button) from the saved
			// position. The finger hint is hidden as well.
			if ((Input.GetMouseButton(0) || flag || forceIsPanelHover) && this.IsPanelHover && !flag2)
			{
				float num9 = (!this.CurrentPressedButton) ? 2f : 3f;
				if ((this.LastDragPostitionBeforeSmooth - vector).magnitude > num9)
				{
					flag6 = true;
				}
				this.DisableFinger();
			}
			else if (!flag4 && this.TimeFromLastSmooth < this.DragTimeToStartSmooth)
			{
				num4 = num5;
				this.TimeFromLastSmooth -= Mathf.Clamp(Time.deltaTime, 0f, 0.033333335f) * 1.5f;
				if (this.TimeFromLastSmooth < 0f)
				{
					this.TimeFromLastSmooth = 0f;
				}
			}
			// Hovering a specific button before smoothing pins both limits to that button's angle,
			// so the needle snaps to it.
			if (cYESquadCountButtonController && this.TimeFromLastSmooth < this.DragTimeToStartSmooth)
			{
				Vector3 vector10 = CYEWorldController.Rotate2DPointAroundPivot(cYESquadCountButtonController.transform.position, this.Needle.transform.position, -this.ArcCenterAngle);
				num5 = (num4 = Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), this.Needle.transform.position - vector10).ToEuler().z);
			}
			this.TimeFromLastSmooth = Mathf.Clamp(this.TimeFromLastSmooth, 0f, 2f);
			// num3, the needle angle, is the pointer angle clamped between the limits.
			num3 = Mathf.Clamp(z, num5, num4);
			// The start of the hover movement is saved once, as the reference for the movement
			// test.
			if (this.TimeFromLastSmooth < this.DragTimeToStartSmooth && !this.IsSavedPrevPos)
			{
				this.LastDragPostitionBeforeSmooth = vector;
				this.IsSavedPrevPos = true;
			}
			// Frame time is capped at 1/30 s, so a slow frame cannot jump straight into smoothing.
			// On the update that reaches the threshold, the drag ID takes the finger if none is
			// held.
			if (this.TimeFromLastSmooth < this.DragTimeToStartSmooth && flag6 && this.IsPanelHover)
			{
				this.TimeFromLastSmooth += Mathf.Clamp(Time.deltaTime, 0f, 0.033333335f);
				text = text + "\nTimeFromLastSmooth = " + this.TimeFromLastSmooth;
				if (this.SmoothControllTouchFingerID == -1 && this.TimeFromLastSmooth >= this.DragTimeToStartSmooth)
				{
					text += "\nSmoothControllTouchFingerID = dragID1";
					this.SmoothControllTouchFingerID = dragID;
				}
			}
			text = text + "\nSmoothControllTouchFingerID: " + this.SmoothControllTouchFingerID;
			text = text + "\nTimeFromLastSmooth: " + this.TimeFromLastSmooth;
			text = text + "\nisSomeTouch: " + flag;
			text = text + "\nisSomeHover: " + flag4;
			text = text + "\nisPanelHover: " + this.IsPanelHover;
			text = text + "\nisHoverTouchFingerIDSameDragID: " + flag5;
			text = text + "\ncanIncreaseTimer: " + flag6;
			text = text + "\nEntry.LabelFlag: " + this.Entry.LabelFlag;
			text += "\nmaxAngle - minAngle > 0: ";
			text += (num4 - num5 > 0f);
			// Smoothing needs the timer past the threshold, some hover or a visible needle, the
			// entry's LabelFlag and a positive angle range. Without an owning finger, only a panel
			// hover may claim one.
			if (this.TimeFromLastSmooth >= this.DragTimeToStartSmooth && (flag4 || this.IsPanelHover || this.Needle.GetActive()) && this.Entry.LabelFlag && num4 - num5 > 0f)
			{
				text += "\nStartDrag... ";
				if (this.SmoothControllTouchFingerID == -1)
				{
					if (this.IsPanelHover)
					{
						text += "\nSmoothControllTouchFingerID = dragID2";
						this.SmoothControllTouchFingerID = dragID;
					}
					else
					{
						text += "\nReturn4";
						this.PrintInfo(text);
						return;
					}
				}
				// Resetting to the sentinel lets the movement test pass on later hovers.
				this.LastDragPostitionBeforeSmooth.Set(99999f, 99999f, 99999f);
				Text componentInChildren = this.listOfButtons[this.listOfButtons.Count - 1].GetComponentInChildren<Text>();
				// num11 is 0 at the last button's angle and 1 at button 1's on every ribbon;
				// bottom ribbons invert the formula because their limits were swapped. Past num4,
				// top ribbons give a negative value and bottom ribbons give 1. The result is
				// capped at 1.
				float num11 = Mathf.Abs((z - num4) / (num4 - num5));
				if (this.SideOfTheRibbon == CYESquadSmoothCountController.RibbonSide.Bottom || this.SideOfTheRibbon == CYESquadSmoothCountController.RibbonSide.BottomLeft || this.SideOfTheRibbon == CYESquadSmoothCountController.RibbonSide.BottomRight)
				{
					num11 = 1f - num11;
					if (z > num4)
					{
						num11 = 1f;
					}
				}
				else if (z > num4)
				{
					num11 = -Mathf.Abs(num11);
				}
				num11 = Mathf.Min(num11, 1f);
				bool flag9 = num11 < 0f;
				// When num11 is negative and the last button holds 10, an overshoot of 0 to 0.7
				// maps 10 down to 0, so -0.35 gives 5. Otherwise the count interpolates from the
				// last button's value to button 1's, so 5 and 35 at 0.5 give 20. Both results are
				// rounded up and clamped to 1..PeopleCapPerSquad.
				if (flag9 && this.listOfButtons[this.listOfButtons.Count - 1].SquadCountToSent == 10f)
				{
					this.SmoothPeopleToSend = Mathf.Clamp(Mathf.Ceil(10f - 10f * Mathf.Clamp(-num11, 0f, 0.7f) / 0.7f), 1f, (float)CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad);
				}
				else
				{
					this.SmoothPeopleToSend = Mathf.Clamp(Mathf.Ceil(num11 * (this.listOfButtons[1].SquadCountToSent - this.listOfButtons[this.listOfButtons.Count - 1].SquadCountToSent) + this.listOfButtons[this.listOfButtons.Count - 1].SquadCountToSent), 1f, (float)CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad);
				}
				float num12 = (!CYEMainConfig.Get().DebugSettings.CeilingDisplayedSquadCount) ? this.SmoothPeopleToSend : Mathf.Ceil(this.SmoothPeopleToSend);
				if (num12 < 1f)
				{
					num12 = 1f;
				}
				// With no mouse button, no held touch and no connected joystick, the pick ends now
				// with the smooth count.
				if (!Input.GetMouseButton(0) && !flag && Input.GetJoystickNames().Length <= 0)
				{
					this.listOfButtons[0].InputMode.ReleaseSquadMove(num12, this.Entry);
					this.listOfButtons[0].DestroyAllSquadCountButtons();
					text += "\nReturn5";
					this.PrintInfo(text);
					return;
				}
				foreach (Text current3 in this.Entry.TextElements)
				{
					current3.text = num12.ToString();
				}
				componentInChildren = this.listOfButtons[0].GetComponentInChildren<Text>();
				componentInChildren.text = num12.ToString();
				// The smooth count becomes button 0's value, so a later release through button 0
				// sends it.
				this.PrevCountToSend = this.listOfButtons[0].SquadCountToSent;
				this.listOfButtons[0].SquadCountToSent = num12;
				this.SmoothCountDisplay.SetActive(true);
				if (this.SliderObject)
				{
					// The slider moves along x from button 1 toward the last button as num11 goes
					// from 1 to 0.
					this.SliderObject.transform.position = new Vector3(this.listOfButtons[1].transform.position.x + (this.listOfButtons[this.listOfButtons.Count - 1].transform.position.x - this.listOfButtons[1].transform.position.x) * (1f - num11), this.SliderObject.transform.position.y, this.SliderObject.transform.position.z);
				}
				if (!this.Needle || this.SmoothCountDisplay.transform.parent != this.Needle.transform)
				{
					// When following the cursor, the display keeps half a button width away from
					// every screen edge.
					if (this.CountDisplayFollowCursorInsteadNeedle)
					{
						this.SmoothCountDisplay.transform.position = worldPos + this.FinalCountPosOffset;
						Vector2 vector11 = new Vector2(num7 * 0.5f, num7 * 0.5f);
						Vector2 vector12 = new Vector2((float)Screen.width - num7 * 0.5f, (float)Screen.height - num7 * 0.5f);
						this.SmoothCountDisplay.transform.position = new Vector3(Mathf.Clamp(this.SmoothCountDisplay.transform.position.x, vector11.x, vector12.x), Mathf.Clamp(this.SmoothCountDisplay.transform.position.y, vector11.y, vector12.y), 0f);
					}
					else
					{
						this.SmoothCountDisplay.transform.position = new Vector3(this.listOfButtons[1].transform.position.x + (this.listOfButtons[this.listOfButtons.Count - 1].transform.position.x - this.listOfButtons[1].transform.position.x) * (1f - num11), this.SmoothCountDisplay.transform.position.y, this.SmoothCountDisplay.transform.position.z);
					}
				}
				Text componentInChildren2 = this.SmoothCountDisplay.GetComponentInChildren<Text>();
				if (componentInChildren2)
				{
					componentInChildren2.text = num12.ToString();
				}
				// During smoothing no button is clickable and transitions are instant. Every
				// button other than 0, 1 and the last loses its image and label.
				foreach (CYESquadCountButtonController current5 in this.listOfButtons)
				{
					if (!current5)
					{
					}
					else
					{
						Selectable component7 = current5.GetComponent<Selectable>();
						if (component7)
						{
							component7.interactable = false;
							ColorBlock colors2 = component7.colors;
							colors2.fadeDuration = 0f;
							component7.colors = colors2;
						}
						if (current5 != this.listOfButtons[0] && current5 != this.listOfButtons[1] && current5 != this.listOfButtons[this.listOfButtons.Count - 1])
						{
							component7.GetComponent<Image>().enabled = false;
							if (current5)
							{
								componentInChildren = current5.GetComponentInChildren<Text>();
								if (componentInChildren)
								{
									componentInChildren.text = string.Empty;
								}
							}
						}
					}
				}
				CYEGameStateController.Get().GameState.WasFirstSmoothControllByFinger = true;
				text += "\nEndDrag... ";
				this.Needle.SetActive(true);
			}
			else
			{
				this.Needle.SetActive(true);
				if (this.TimeFromLastSmooth <= 0f)
				{
					this.IsSavedPrevPos = false;
				}
				foreach (CYESquadCountButtonController current6 in this.listOfButtons)
				{
					if (!current6)
					{
					}
					else
					{
						Selectable component8 = current6.GetComponent<Selectable>();
						if (component8)
						{
							component8.interactable = true;
						}
					}
				}
				if (this.listOfButtons[0] && this.listOfButtons[0].isDown && !Input.GetMouseButton(0) && !flag)
				{
					this.listOfButtons[0].InputMode.ReleaseSquadMove(this.listOfButtons[0].SquadCountToSent, this.Entry);
					this.listOfButtons[0].DestroyAllSquadCountButtons();
					text += "\nReturn6";
					this.PrintInfo(text);
					return;
				}
			}
			// A pressed button that is no longer down, while nothing is held, sends its own count.
			if (this.CurrentPressedButton && !this.CurrentPressedButton.isDown && !Input.GetMouseButton(0) && !flag)
			{
				this.CurrentPressedButton.InputMode.ReleaseSquadMove(this.CurrentPressedButton.SquadCountToSent, this.Entry);
				this.CurrentPressedButton.DestroyAllSquadCountButtons();
				text += "\nReturn7";
				this.PrintInfo(text);
				return;
			}
			// Before smoothing, with no pressed button or button 0 pressed, the needle uses -z2 on
			// Top and Bottom ribbons and button 1's angle otherwise, and the display shows button
			// 0's count. With another button pressed, the clamped angle stays and the display
			// shows that button's count.
			if (this.TimeFromLastSmooth < this.DragTimeToStartSmooth)
			{
				float num13 = 0f;
				if (!this.CurrentPressedButton || this.CurrentPressedButton == this.listOfButtons[0])
				{
					if (this.SideOfTheRibbon == CYESquadSmoothCountController.RibbonSide.Bottom || this.SideOfTheRibbon == CYESquadSmoothCountController.RibbonSide.Top)
					{
						num3 = -z2;
					}
					else
					{
						num3 = z3;
					}
					num13 = this.listOfButtons[0].SquadCountToSent;
				}
				else
				{
					num13 = this.CurrentPressedButton.SquadCountToSent;
				}
				Text componentInChildren3 = this.SmoothCountDisplay.GetComponentInChildren<Text>();
				if (componentInChildren3)
				{
					componentInChildren3.text = num13.ToString();
				}
			}
			else if (forceIsPanelHover && this.Needle)
			{
				this.CountDisplayFollowCursorInsteadNeedle = false;
				if (this.SmoothCountDisplay.transform.parent != this.Needle.transform)
				{
					this.SmoothCountDisplay.transform.parent = this.Needle.transform;
				}
			}
			else if (this.SmoothCountDisplay.GetActive() && !forceIsPanelHover && this.SideOfTheRibbon != CYESquadSmoothCountController.RibbonSide.Bottom && this.SideOfTheRibbon != CYESquadSmoothCountController.RibbonSide.BottomLeft && this.SideOfTheRibbon != CYESquadSmoothCountController.RibbonSide.BottomRight)
			{
				Debug.Log("CountDisplayFollowCursorInsteadNeedle");
				this.SmoothCountDisplay.transform.SetParent(base.transform, true);
				this.CountDisplayFollowCursorInsteadNeedle = true;
				this.SmoothCountDisplay.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
			}
			// The needle is turned only at a zero timer, once smoothing has started, or while a
			// button is pressed before it; in between it holds still. A pressed button's count is
			// also copied to button 0.
			bool flag10 = this.CurrentPressedButton && this.TimeFromLastSmooth < this.DragTimeToStartSmooth;
			if (this.TimeFromLastSmooth <= 0f || this.TimeFromLastSmooth >= this.DragTimeToStartSmooth || flag10)
			{
				if (flag10)
				{
					Text componentInChildren4 = this.listOfButtons[0].GetComponentInChildren<Text>();
					if (componentInChildren4)
					{
						this.listOfButtons[0].SquadCountToSent = this.CurrentPressedButton.SquadCountToSent;
						componentInChildren4.text = this.CurrentPressedButton.SquadCountToSent.ToString();
					}
				}
				// Quaternion.EulerAngles takes radians; adding ArcCenterAngle puts the angle back
				// into the arc's rotated frame.
				this.Needle.transform.rotation = Quaternion.EulerAngles(0f, 0f, num3 + this.ArcCenterAngle);
			}
			// The hint finger's local rotation follows the needle, turned 180 degrees.
			if (this.FingerPivot && this.FingerPivot.GetActive())
			{
				float z4 = this.Needle.transform.rotation.eulerAngles.z + 180f;
				this.FingerPivot.transform.localRotation = Quaternion.Euler(0f, 0f, z4);
			}
		}
		text += "\nEND";
		this.PrintInfo(text);
	}

	/// <summary>
	/// Sticky hover test: once IsPanelHover is set, it stays true until UpdateNeedleRotation clears
	/// it. Otherwise the point counts when the flag polygon is the 2D collider found there, or
	/// contains the point itself.
	/// </summary>
	public bool GetIsPanelHover(Vector2 position)
	{
		if (this.IsPanelHover)
		{
			return true;
		}
		if (!this.FlagCollider)
		{
			return false;
		}
		if (this.FlagCollider && (this.FlagCollider == Physics2D.OverlapPoint(position) || this.FlagCollider.OverlapPoint(position)))
		{
			this.IsPanelHover = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Keeps only the latest diagnostic string; nothing is written out.
	/// </summary>
	private void PrintInfo(string info)
	{
		if (info != this.LastPrintInfo)
		{
			this.LastPrintInfo = info;
		}
	}

	private void Update()
	{
	}

	/// <summary>
	/// Screen edge the ribbon opens from; None means the ribbon is hidden.
	/// </summary>
	public enum RibbonSide
	{
		None,
		Top,
		Bottom,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}
}
