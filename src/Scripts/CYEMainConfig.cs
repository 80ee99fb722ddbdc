/*
 * Holds the project-wide settings objects and runs per-frame presentation work: an optional FPS
 * readout, an input-blocking overlay while the window is unfocused, and an animated graphic mouse
 * cursor. Get finds or creates the shared object named CYEMAINCONFIG, so any scene can reach the
 * settings. Update copies the camera multiplier into UIScaleFactor, and LateUpdate uses the same
 * multiplier to choose 32 or 64 pixel cursor textures. OnApplicationFocus sets the static
 * IsWindowActive flag that LateUpdate checks before it touches the cursor. NotifyCursorHolding has
 * to be repeated within every three LateUpdate passes to keep the holding cursor shown.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CYEMainConfig : MonoBehaviour
{
	/// <summary>
	/// Set only by Get, not by Awake, so an instance that exists before any Get call is found by
	/// name on the first Get call.
	/// </summary>
	private static CYEMainConfig Instance = null;
	/// <summary>
	/// Created on the first defocus and then only toggled active or inactive, never rebuilt.
	/// </summary>
	private CYEGenericUILocker UILockerDuringDefocus = null;
	private bool WasFirstLateUpdate = false;
	/// <summary>
	/// Cached in Awake; when the scene has no camera controller, the cursor code treats the
	/// multiplier as 1.
	/// </summary>
	private CYECameraController MainCamera = null;

	public string Version = null;
	public int Revision = 0;
	public string BuildDate = null;
	public string BuildAuthor = null;
	/// <summary>
	/// Awake writes the build string into this Text only when Get has loaded the prefab from
	/// Resources.
	/// </summary>
	public Text BuildInfoTextPrefab = null;

	public CYEInputSettings InputSettings = null;
	public CYEGameplaySettings GameplaySettings = null;
	public CYECombatSettings CombatSettings = null;
	public CYEDebugSettings DebugSettings = null;
	public CYEGraphicsSettings GraphicsSettings = null;
	public CYEAudioSettings AudioSettings = null;

	[HideInInspector]
	public float PathBlinking = 0.0f;
	[HideInInspector]
	public bool WasSomeAlternativeUiNavigation = false;

	private bool WasMouseUp = false;
	[HideInInspector]
	public int CursorShowState = 0;
	[HideInInspector]
	public Texture2D CurrentCursorTexture = null;
	
	/// <summary>
	/// Stays true until three LateUpdate passes have run since the last NotifyCursorHolding call.
	/// </summary>
	private bool IsCursosHolding = false;
	private int CursosHoldingTick = 0;
	
	[HideInInspector]
	public float TimeToHideCursor = 0.0f;
	private Vector3 LastMousePosition = Vector3.zero;
	private CYESoundPlayer MySoundPlayer = null;
	private Text FPS_Text = null;
	
	public List<CYEToggleByAccountStatus> ToggleByAccountStatusControllers = new List<CYEToggleByAccountStatus>();

	[HideInInspector]
	public float UIScaleFactor = 1.0f;
	[HideInInspector]
	public Vector2 CurrentCursorPivot = Vector2.zero;
	private Vector2 DestCursorPivot = Vector2.zero;
	/// <summary>
	/// The cursor texture list is refilled only when the current multiplier differs from this
	/// stored value.
	/// </summary>
	private float LastScreenMultiply = 1.0f;
	private List<CYEInputSettings.CursorTextures> CursorTextures = new List<CYEInputSettings.CursorTextures> ();

	public string MainMenuSceneName = "NewMainMenu";

	/// <summary>
	/// Static, so it keeps the loaded prefab after Get has loaded it once.
	/// </summary>
	private static GameObject Prefab = null;

	/// <summary>
	/// Looks for an existing object by name first and otherwise instantiates the Resources prefab.
	/// It returns null when neither exists or the object has no CYEMainConfig. The rename matters
	/// because Instantiate appends "(Clone)", which would make later Find calls miss it.
	/// </summary>
	public static CYEMainConfig Get()
	{
		if (Instance == null)
		{
			GameObject Go = GameObject.Find("CYEMAINCONFIG");
			if (!Go)
			{
				Prefab = Resources.Load("CYEMAINCONFIG") as GameObject;
				if(Prefab) {
					Go = Instantiate(Prefab);
					Go.name = "CYEMAINCONFIG";
				}
			}
			if (Go)
			{
				Instance = Go.GetComponent<CYEMainConfig>();
			}
		}
		return Instance;
	}

	// Use this for initialization
	void Awake () {

		// Story map scenes force the fracture to 1; elsewhere it is clamped to
		// 1..PeopleCapPerSquad, so with a cap of 10 a value of 15 becomes 10 and 0 becomes 1.
		if(FindObjectOfType<CYEStoryMapController>() != null)
			GameplaySettings.DefaultHPFracture = 1;
		else
			GameplaySettings.DefaultHPFracture = Mathf.Clamp(GameplaySettings.DefaultHPFracture, 1, (float)GameplaySettings.PeopleCapPerSquad);
		
		if(Prefab && BuildInfoTextPrefab)
		{
			string ver = "Ver. " + Version;
			ver += " (Rev. " + Revision.ToString () + " builded by " + BuildAuthor + " on " + BuildDate + ")";
			
			BuildInfoTextPrefab.text = ver;
		}
		MainCamera = FindObjectOfType<CYECameraController>();
		if(MainCamera)
			UIScaleFactor = MainCamera.Multiplier;

		MySoundPlayer = this.GetComponent<CYESoundPlayer>();

		// The almanach is instantiated at the scene root each time Awake runs.
		if(GameplaySettings.AlmanachPrefab )
			Instantiate(GameplaySettings.AlmanachPrefab);

		if(DebugSettings.EnableMultiplayerDebugMode)
			PhotonNetwork.logLevel = PhotonLogLevel.Full;
	}
	
	void Start () {
		if(CYESoundManager.Get ()) {
		}
	}

	/// <summary>
	/// Does nothing when this object has no CYESoundPlayer.
	/// </summary>
	public void PlaySound(string sound_type)
	{
		if(MySoundPlayer)
			MySoundPlayer.PlaySoundFromList(sound_type);
	}
	
	// Update is called once per frame
	void Update () {
		
        //Fps section
		if (DebugSettings.ShowFPS)
		{
			// Built lazily under the first UI root found, checking in-game, story map and main
			// menu in that order; with no root it retries next frame. Turning ShowFPS off destroys
			// the object, and turning it on again rebuilds it.
			if(!FPS_Text)
			{
				Transform Canvas = null;
				if(CYEIngameUI.Get ()) {
					Canvas = CYEIngameUI.Get ().transform;
				} else if(CYEStoryMapUI.Get ()) {
					Canvas = CYEStoryMapUI.Get ().transform;
				} else if(CYEMainMenuUI.Get ()) {
					Canvas = CYEMainMenuUI.Get ().transform;
				}
				if(Canvas)
				{
					GameObject go = new GameObject("FPS_TEXT");
					go.transform.parent = Canvas;

					// A nested Canvas with overrideSorting lets the text use its own sorting layer
					// instead of the parent canvas order.
					Canvas ThisCanvas = go.AddComponent<Canvas>();
					ThisCanvas.sortingLayerName = "Over2";
					ThisCanvas.overrideSorting = true;

					 (ThisCanvas.transform as RectTransform).pivot = new Vector2(0, 0);
				     (ThisCanvas.transform as RectTransform).anchorMin = new Vector2(0, 0);
					(ThisCanvas.transform as RectTransform).anchorMax = new Vector2(0, 0);
					(ThisCanvas.transform as RectTransform).anchoredPosition = new Vector2(10, 10);

					FPS_Text = go.AddComponent<Text>();
					go.AddComponent<Shadow>();
					FPS_Text.font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
					FPS_Text.fontSize = 16;
					FPS_Text.color = Color.yellow;
					FPS_Text.fontStyle = FontStyle.Bold;
					FPS_Text.alignment = TextAnchor.LowerLeft;
				}
			}
			if(FPS_Text)
			{
				// Averages over windows of 1/fps_updateRate seconds of unscaled time. With a rate
				// of 2, 31 frames in 0.51 s give about 60.8, shown as "61 fps". The 0.01 s excess
				// carries into the next window while the frame count restarts at 0.
				fps_frameCount ++;
				fps_dt += Time.unscaledDeltaTime;
				if(fps_dt > 1.0f/fps_updateRate)
				{
					fps = fps_frameCount / fps_dt;
					fps_frameCount = 0;
					fps_dt -= 1.0f/fps_updateRate;
				}

				FPS_Text.text = (Mathf.Ceil(fps)).ToString() + " fps";
				// Re-sent to the last sibling each frame so it stays above UI elements added
				// later.
				FPS_Text.transform.SetAsLastSibling();
			}
		}
		else if(FPS_Text)
			Destroy(FPS_Text.gameObject);

		if(MainCamera)
			UIScaleFactor = MainCamera.Multiplier;
    }
	
	private static bool IsWindowActive = true;
	void OnApplicationFocus( bool focusStatus ) {
		IsWindowActive = focusStatus;
		// Falls back to the system cursor while unfocused, because LateUpdate stops updating the
		// cursor then.
		if(!IsWindowActive)
			Cursor.SetCursor(null, CurrentCursorPivot, CursorMode.Auto);

		if(IsWindowActive)
		{
			if(UILockerDuringDefocus && UILockerDuringDefocus.gameObject.GetActive()) {
				UILockerDuringDefocus.gameObject.SetActive(false);
			}
		}
		if(!IsWindowActive)
		{
			// The overlay needs the platform controller's UILockerPrefab to carry a
			// CYEGenericUILocker. It is parented to the first UI root found, stretched over it
			// with anchors 0..1, and moved to the last sibling so it draws over and blocks the
			// rest of the UI.
			if(CYEPlatformController.Get () && CYEPlatformController.Get ().UILockerPrefab && CYEPlatformController.Get ().UILockerPrefab.GetComponent<CYEGenericUILocker>())
			{
				if(UILockerDuringDefocus == null)
				{
					GameObject go = Instantiate(CYEPlatformController.Get ().UILockerPrefab);
					if(CYEIngameUI.Get ()) {
						go.transform.SetParent(CYEIngameUI.Get ().transform, false);
					} else if(CYEStoryMapUI.Get ()) {
						go.transform.SetParent(CYEStoryMapUI.Get ().transform, false);
					} else if(CYEMainMenuUI.Get ()) {
						go.transform.SetParent(CYEMainMenuUI.Get ().transform, false);
					}
					
					(go.transform as RectTransform).sizeDelta = Vector3.one;
					(go.transform as RectTransform).anchorMin = Vector2.zero;
					(go.transform as RectTransform).anchorMax = Vector2.one;
					go.transform.localPosition = Vector3.zero;
					
					go.transform.SetAsLastSibling();
					
					UILockerDuringDefocus = go.GetComponent <CYEGenericUILocker> ();
				}
				if(UILockerDuringDefocus && !UILockerDuringDefocus.gameObject.GetActive()) {
					UILockerDuringDefocus.gameObject.SetActive(true);
				}
			}
		}
	}

	private void LateUpdate () 
	{
		// Scaled time advances the phase, which drops by 1 after passing 1, so it repeats roughly
		// once per second.
		PathBlinking = PathBlinking + Time.deltaTime;
		if(PathBlinking > 1.0f)
			PathBlinking = PathBlinking - 1.0f;

		// Counts before the mouse and focus checks, so holding still expires when the cursor code
		// is skipped.
		CursosHoldingTick ++;
		if(CursosHoldingTick > 2) {
			IsCursosHolding = false;
		}

		if(!Input.mousePresent)
			return;
		if(!IsWindowActive)
			return;

		CYEHumanArmyController HAC = null;

		// Uses the leading player's army controller in the world, otherwise the one on the main
		// menu UI.
		if(CYEWorldController.Get())
			HAC = CYEWorldController.Get().GetHumanArmyController(CYEWorldController.Get().GetLeadingPlayer());
		else if(CYEMainMenuUI.Get())
#pragma warning disable 612
			HAC = CYEMainMenuUI.Get().HumanArmyController;
#pragma warning restore 612
		CYEPadController PC = null;
		// Requires an exact type match, so subclasses of CYEPadController do not count.
		if(HAC && HAC.InputController && HAC.InputController.GetType() == typeof(CYEPadController))
			PC = (CYEPadController) HAC.InputController;

		// While a pad drives input and the mouse is still, the countdown runs; alternative UI
		// navigation triples its speed, hiding the cursor after about 0.67 s instead of 2 s.
		if(PC && Input.mousePosition == LastMousePosition)
		{
			TimeToHideCursor -= Time.unscaledDeltaTime;

			if(WasSomeAlternativeUiNavigation)
				TimeToHideCursor -= Time.unscaledDeltaTime * 2.0f;
				
			if(TimeToHideCursor < 0)
			{
				Cursor.visible = false;
			}
		}
		else
		{
			TimeToHideCursor = 2.0f;

			// During a loading fade the cursor is hidden and its pivot reset.
			if(CYELoadingScreenUI.Get () && CYELoadingScreenUI.Get().IsFading())
			{
				CurrentCursorPivot = DestCursorPivot = Vector2.zero;
				Cursor.visible = false;
			}
			else if(InputSettings.ToggleGraphicCursor)
			{
				if (!Cursor.visible)
				{
					Cursor.visible = true;
				}
			
				float CurrentScreenMultiply = MainCamera ? MainCamera.Multiplier : 1.0f;
				if(CursorShowState == 3)
					CurrentScreenMultiply = 1.0f;


				// The 64 pixel set is used only with a camera and a multiplier of at least 2,
				// otherwise the 32 pixel set.
				if(LastScreenMultiply != CurrentScreenMultiply)
				{
					LastScreenMultiply = CurrentScreenMultiply;
					CursorTextures.Clear();
					if(MainCamera && CurrentScreenMultiply >= (int) 2)
						CursorTextures.AddRange(InputSettings.CursorTextures64);
					else
						CursorTextures.AddRange(InputSettings.CursorTextures32);
				}
							
				// Animation time advances while the left button is held, and on a release frame
				// only if a release was already recorded.
				if(Input.GetMouseButton(0)) {
					InputSettings.CurrentCursorAnimationTime += Time.unscaledDeltaTime;
				}
				if(Input.GetMouseButtonUp(0) && WasMouseUp) {
					InputSettings.CurrentCursorAnimationTime += Time.unscaledDeltaTime;
				}
				
				Texture2D DestTexture = null;
				// The holding texture overrides the click animation whenever NotifyCursorHolding
				// is active.
				if(IsCursosHolding) {
					if(MainCamera && CurrentScreenMultiply >= (int) 2)
						DestTexture = InputSettings.HoldingCursorTexture64;
					else
						DestTexture = InputSettings.HoldingCursorTexture32;
				}

				if(DestTexture)
				{
					// The pivot scales with the multiplier, so a multiplier of 2 gives (12,24),
					// and eases toward it at rate 20. Auto mode is used only at a multiplier of
					// exactly 1, otherwise ForceSoftware.
					DestCursorPivot = new Vector2(6,12) * LastScreenMultiply;
					CurrentCursorPivot = Vector2.Lerp(CurrentCursorPivot, DestCursorPivot, Time.unscaledDeltaTime * 20.0f);
					CurrentCursorTexture = DestTexture;
					if(CursorShowState < 4)
						Cursor.SetCursor(DestTexture, CurrentCursorPivot, LastScreenMultiply == 1.0f ? CursorMode.Auto : CursorMode.ForceSoftware);
					else
						Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
				}
				else if(CursorTextures.Count > 1)
				{
					Texture2D DestTexture2 = null;

					float AnimationTime = 0.0f;
					if(InputSettings.CurrentCursorAnimationTime > 0.0f)
					{
						if(!Input.GetMouseButton(0))
							InputSettings.CurrentCursorAnimationTime += Time.unscaledDeltaTime;
						// Each frame's TimeToNextTexture is summed in order, and the first frame
						// whose running end passes the current time is shown. The last frame is
						// always taken when reached. The second-to-last is taken while the button
						// is held, with time clamped to its end so a held press stays on it. With
						// durations 0.05, 0.05, 0.1 and 0.1 and a held time of 0.3, frame 2 is
						// chosen and time becomes 0.2.
						foreach(CYEInputSettings.CursorTextures CurrentCursorTexture in CursorTextures)
						{
							bool Skip = false;
							
							if(CurrentCursorTexture == CursorTextures[CursorTextures.Count-1])
								Skip = true;
							if(CurrentCursorTexture == CursorTextures[CursorTextures.Count-2] && Input.GetMouseButton(0))
								Skip = true;
							
							AnimationTime += CurrentCursorTexture.TimeToNextTexture;
							if(InputSettings.CurrentCursorAnimationTime < AnimationTime || Skip)
							{
								DestTexture2 = CurrentCursorTexture.CursorTexture;
								
								if(Input.GetMouseButton(0) && InputSettings.CurrentCursorAnimationTime > AnimationTime)
									InputSettings.CurrentCursorAnimationTime = AnimationTime;
								
								break;
							}
						}
					}
					// Returns to the idle frame 0 when no animation is running or, with the button
					// up, once the last frame's duration has elapsed.
					if(InputSettings.CurrentCursorAnimationTime <= 0.0f || (!Input.GetMouseButton(0) && InputSettings.CurrentCursorAnimationTime > AnimationTime))
					{
						InputSettings.CurrentCursorAnimationTime = 0.0f;
						WasMouseUp = false;
						DestTexture2 = CursorTextures[0].CursorTexture;
					}
					
					if(Input.GetMouseButtonUp(0))
						WasMouseUp = true;
					
					// The normal cursor uses a different pivot, also scaled by the multiplier.
					DestCursorPivot = new Vector2(7,2) * LastScreenMultiply;
					CurrentCursorPivot = Vector2.Lerp(CurrentCursorPivot, DestCursorPivot, Time.unscaledDeltaTime * 20.0f);
					CurrentCursorTexture = DestTexture2;
					if(CursorShowState < 4)
						Cursor.SetCursor(DestTexture2, CurrentCursorPivot, LastScreenMultiply == 1.0f ? CursorMode.Auto : CursorMode.ForceSoftware);
					else
						Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
				}
			}
			else
			{
				// With the graphic cursor turned off, the system cursor is restored with a zero
				// pivot.
				if (!Cursor.visible)
				{
					Cursor.visible = true;
				}

				CurrentCursorPivot = DestCursorPivot = Vector2.zero;
				CurrentCursorTexture = null;
				Cursor.SetCursor(null, CurrentCursorPivot, CursorMode.Auto);
			}
			
			// Mouse use hides the pad's own cursor object.
			if(PC && Cursor.visible && PC.PadCursor && PC.PadCursor.GetActive())
				PC.PadCursor.SetActive(false);
			
			// Recorded only in this branch, so the stillness check compares against the last frame
			// the mouse counted as active.
			LastMousePosition = Input.mousePosition;
		}

		if(!WasFirstLateUpdate) {
			WasFirstLateUpdate = true;
		}
	}

	/// <summary>
	/// Moves myUIObject to the front of its siblings, then walks the prefab's direct children in
	/// order and moves each same-named direct child of myUIObject to the end. Matched children end
	/// up in prefab order after unmatched ones: prefab A,B with children B,X,A becomes X,A,B. With
	/// duplicate names, only the first match found is moved.
	/// </summary>
	public void SortUIChildren(GameObject myUIObject, GameObject prefabUIObject)
	{
		if(!myUIObject)
			return;

		myUIObject.transform.SetAsFirstSibling();

		if(!prefabUIObject)
			return;

		Transform[] prefabChildren = prefabUIObject.GetComponentsInChildren<Transform>(true);
		Transform[] myChildren = myUIObject.GetComponentsInChildren<Transform>(true);
		for (int i = 0; i < prefabChildren.Length; i++)
		{
			Transform prefabChild = prefabChildren[i];
			if(prefabChild.parent == prefabUIObject.transform)
			{
				for (int j = 0; j < myChildren.Length; j++)
				{
					Transform myChild = myChildren[j];
					if(myChild.parent == myUIObject.transform && myChild.name == prefabChild.name)
					{
						myChild.SetAsLastSibling();
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Runs only when the debug flag is set, and both objects need RectTransforms. It snaps to the
	/// target the first time the rectangle activates, then eases position and size toward the
	/// selection's rect center, scaled by UIScaleFactor.
	/// </summary>
	public void UpdateSelectionRectangle(GameObject selectionRectangle, GameObject currentSelection)
	{
		if(!DebugSettings.ShowUISelectionRectangle)
			return;

		if(!selectionRectangle)
			return;
		if(!currentSelection)
			return;

		bool FirstSelect = false;
		if(!selectionRectangle.GetActive())
		{
			FirstSelect = true;
			selectionRectangle.SetActive(true);
		}
		
		Vector2 GoSizeDelta = (currentSelection.transform as RectTransform).sizeDelta;
		Vector2 GoPivot = (currentSelection.transform as RectTransform).pivot;

		Vector2 Center = currentSelection.transform.GetComponent<RectTransform>().rect.center;
		Vector3 DestPos = currentSelection.transform.position + new Vector3(Center.x * UIScaleFactor, Center.y * UIScaleFactor, 0);

		if(FirstSelect)
		{
			selectionRectangle.transform.position = DestPos;
			(selectionRectangle.transform as RectTransform).sizeDelta = GoSizeDelta;
		}
		else
		{
			selectionRectangle.transform.position = Vector3.Lerp(selectionRectangle.transform.position, DestPos, Time.unscaledDeltaTime * 20.0f);
			(selectionRectangle.transform as RectTransform).sizeDelta = Vector2.Lerp((selectionRectangle.transform as RectTransform).sizeDelta, GoSizeDelta, Time.unscaledDeltaTime * 20.0f);

		}

	}


	/// <summary>
	/// FPS averaging state used by Update; the displayed value is recomputed fps_updateRate times
	/// per second.
	/// </summary>
	private float fps_updateRate = 2.0f;
	private int fps_frameCount = 0;
	private float fps_dt = 0;
	private float fps = 0;

	/// <summary>
	/// Restarts the holding window that LateUpdate counts down.
	/// </summary>
	public void NotifyCursorHolding () {
		IsCursosHolding = true;
		CursosHoldingTick = 0;
	}
}
