/*
 * Turns pointer presses and drags into squad move orders for one player, in battles and on the
 * story map. OnDragAttemptStart picks the squad to order, which is the nearest own controllable
 * squad or the selection in automatic-path mode, and opens a DragEntry whose Path starts at that
 * squad. UpdateDrag grows that path tile by tile or by path finding, shades unreachable tiles and
 * moves the flag. OnDragAttemptEnd either shows people-count buttons or calls ReleaseSquadMove,
 * which issues the order and usually ends with RemoveDrag. Update and LateUpdate handle Escape,
 * path sounds, cancelling drags and story map camera dragging, sharing DragEntries,
 * CurrentMovedSquad and several static positions with the drag methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class CYEInputModeGame : CYEInputMode
{
	//members
	public class DragEntry
	{
		/// <summary>
		/// Tested with Unity's overloaded null check, so a destroyed squad reads as null and Update
		/// then tears the entry down.
		/// </summary>
		public CYESquadController DraggedSquad;
		/// <summary>
		/// Pulled from the pool only when the path is drawn (a battle with ShowDragPathInBattle, or
		/// a story map that shows paths and cannot be dragged); otherwise it stays null.
		/// </summary>
		public CYELineDrawer DraggedSquadLineDrawer;
		public Text[] TextElements;
		/// <summary>
		/// Flag shown at the path end with the people count. ReleaseSquadMove hands it to the squad
		/// and then nulls this field, so Clear does not push a flag the squad now owns back into
		/// the pool.
		/// </summary>
		public GameObject LabelFlag;
		/// <summary>
		/// Advanced by unscaled time in UpdateFlag and reduced by 1 whenever it passes 1, so after
		/// each update it is at most 1.
		/// </summary>
		public float FlagSwingDelta;
		/// <summary>
		/// A float because squad strength is a sum of HP values; UpdateDrag caps it every frame at
		/// the squad's current total.
		/// </summary>
		public float PeopleToSend;
		/// <summary>
		/// Time since the pointer last moved on screen. It is reset on every screen move, so
		/// resting past StartMoveDelay starts adding people or, with the radial menu, lets
		/// UpdateRadialMenu open the count buttons.
		/// </summary>
		public float DragTimer;
		/// <summary>
		/// Accumulates only after StartMoveDelay; each whole CurrentPersonMovePeriod in it adds one
		/// person when the radial menu is off.
		/// </summary>
		public float SquadMoveTimer;
		/// <summary>
		/// Starts at PersonMovePeriod, changes by PersonMoveAcceleration per second of dragging and
		/// never goes below MinPersonMovePeriod.
		/// </summary>
		public float CurrentPersonMovePeriod;
		/// <summary>
		/// Path length seen in the previous Update, used to tell growth from shrinkage for the add
		/// and delete sounds.
		/// </summary>
		public int PrevPathCount;
		/// <summary>
		/// The large start value lets the first path growth play its sound at once instead of
		/// waiting half a clip length.
		/// </summary>
		public float TimeSinceLastSpawnSound = 9999;
		public List<Vector3> Path = new List<Vector3>();
		/// <summary>
		/// Drag id from the input callbacks; UpdateDrag, OnDragAttemptEnd, UpdateRadialMenu,
		/// CheckCanInput and GetDragEntry all find entries by it.
		/// </summary>
		public int ID = -1;
		/// <summary>
		/// Event system pointer id, passed back into OnDragAttemptEnd when UpdateRadialMenu ends
		/// the drag.
		/// </summary>
		public int PointerID = -1;
		/// <summary>
		/// Set once the pointer leaves the squad's tile or collider; until then the press is
		/// handled as a tap and, with a selection, the flag stays hidden.
		/// </summary>
		public bool wasSomeDrag;
		/// <summary>
		/// True while the world point under ScreenLastDragPos differs from the current drag
		/// position; only then does a recomputed path update LastDragWorldPosAfterDrag.
		/// </summary>
		public bool wasSomeScreenDrag;
		/// <summary>
		/// Set when the pointer moves back over the squad's collider during an automatic-path drag
		/// with squad dragging enabled; UpdateDrag then drops CurrentMovedSquad.
		/// </summary>
		public bool WasDragThroughSquad;
		/// <summary>
		/// Last tile the manual path reached. A refused step restores the old value, so the same
		/// step is tried again on the next frame.
		/// </summary>
		public Vector3 LastDragPos;
		/// <summary>
		/// Screen position in pixels, refreshed only when the pointer moved more than the
		/// screen-move threshold or the path holds at most one point.
		/// </summary>
		public Vector3 ScreenLastDragPos;
		public Vector3 LastDragWorldPosAfterDrag;
		/// <summary>
		/// Parent, under the UI root, of the people-count buttons or the smooth count panel. A
		/// child count above zero means a count choice is on screen, and UpdateDrag then stops
		/// extending the path.
		/// </summary>
		public GameObject SquadCountButtonsParentObject;
		public Vector3 Position;
		/// <summary>
		/// Set on creation so SetNewSquad can keep CurrentMovedSquad in step with this entry's
		/// squad.
		/// </summary>
		public CYEInputModeGame MyInputModeGame = null;

		//functions
		public void SetNewSquad(CYESquadController newSquad)
		{
			// When the input mode's selection is this entry's squad, the selection follows the
			// swap; otherwise only the entry changes.
			if ((MyInputModeGame != null) && (MyInputModeGame.CurrentMovedSquad == DraggedSquad))
				MyInputModeGame.CurrentMovedSquad = newSquad;

			DraggedSquad = newSquad;
		}
		/// <summary>
		/// Returns null when no pool manager exists or the pool yields nothing; positioning the
		/// flag is left to the caller.
		/// </summary>
		public GameObject SpawnMoveFlag()
		{
			GameObject spawnedObj = null;
			if (CYEPoolManager.Get())
				spawnedObj = CYEPoolManager.Get().Pull(CYEPoolManager.ObjectType.SQUAD_FLAG);

			if (spawnedObj)
			{
				// Pooled objects can come back inactive, so the flag is switched on before its
				// components are set up.
				if (spawnedObj.GetActive() == false)
					spawnedObj.SetActive(true);

				// The pooled flag is set to show as a plain flag rather than as a progress bar.
				CYEFlagController cyeflag = spawnedObj.GetComponent<CYEFlagController>();
				if (cyeflag)
					cyeflag.SetIsProgressBar(false, true);
				
				if (DraggedSquad)
				{
					// BroadcastMessage reaches every component under the flag that has a SetPlayer
					// method, so each child picks up the squad's player.
					spawnedObj.BroadcastMessage("SetPlayer", DraggedSquad.Player); 

					GameObject symbol = spawnedObj.transform.FindChild("VisualParts/Symbol").gameObject;
					if (symbol)
						symbol.GetComponent<SpriteRenderer>().sprite = DraggedSquad.SquadSymbol;
				}
			}

			return spawnedObj;
		}
		/// <summary>
		/// Returns the line drawer and the flag to their pools, or destroys them when no pool
		/// manager exists. Only the pooled objects are handled; Path, TextElements and the button
		/// parent are left to the caller.
		/// </summary>
		public void Clear()
		{
			if (DraggedSquadLineDrawer)
			{
                // The drawer is emptied first so a pooled drawer does not show the old path when
                // it is pulled again.
                ArrayList v3 = new ArrayList();
                DraggedSquadLineDrawer.SetPath(v3);

				if (CYEPoolManager.Get())
				{
					CYEPoolManager.Get().Push(DraggedSquadLineDrawer.gameObject, CYEPoolManager.ObjectType.SQUAD_LINE_DRAWER);	
					DraggedSquadLineDrawer = null;
				}
				else
					GameObject.Destroy(DraggedSquadLineDrawer.gameObject);
			}
			if (LabelFlag)
			{
				// In the pool branch the flag's sorting layers are put back before the push, so a
				// reused flag does not keep the raised layers set when its entry was created.
				if (CYEPoolManager.Get())
				{
					//ugly hack for game sorting issue
					ResetFlagSortingLayerNames();

					CYEPoolManager.Get().Push(LabelFlag, CYEPoolManager.ObjectType.SQUAD_FLAG);	
					LabelFlag = null;
				}
				else
					GameObject.Destroy(LabelFlag);
			}
		}
		/// <summary>
		/// Replaces the raised sorting set at entry creation (sprites on Over, meshes and canvases
		/// on Over3) with Default for sprites and Over for meshes and canvases. Only the subtree of
		/// the flag's first child is changed, and nothing happens without a flag.
		/// </summary>
		public void ResetFlagSortingLayerNames()
		{
			if (!LabelFlag)
				return;

			foreach (SpriteRenderer sr in LabelFlag.transform.GetChild(0).GetComponentsInChildren<SpriteRenderer>())
			{
				sr.sortingLayerName = "Default";
			}
			foreach (MeshRenderer meshRenderer in LabelFlag.transform.GetChild(0).GetComponentsInChildren<MeshRenderer>())
			{
				meshRenderer.sortingLayerName = "Over";
			}
			foreach (Canvas canvas in LabelFlag.transform.GetChild(0).GetComponentsInChildren<Canvas>())
			{
				canvas.sortingLayerName = "Over";
			}
		}
	};

	/// <summary>
	/// Squad selected in automatic-path mode. While it is set and owned, Update keeps it selected
	/// and held, and new presses and drags are redirected to it. SetNewSquad and SwitchToSquad
	/// carry it over to replacement squads.
	/// </summary>
	public	CYESquadController		CurrentMovedSquad = null;
	/// <summary>
	/// Set to 0.5 s when a press earns tribute and counted down in unscaled time, so it also runs
	/// out during pause. While it is positive, ReleaseSquadMove sends nobody on the story map and
	/// StartDragStoryMap treats the press as a map drag.
	/// </summary>
	private	float					TimeSinceLastBeerTributeEarn;
	/// <summary>
	/// Set when a press earns tribute; it blocks OnDragAttemptStart and UpdateDrag until the next
	/// OnDragAttemptEnd clears it.
	/// </summary>
	[HideInInspector]
	public	bool					IsClickOnSomething;
	/// <summary>
	/// Squad and path of the last order sent, with the real time it was sent; OnDragAttemptStart
	/// replays that path when a second press lands near its end within 0.5 s.
	/// </summary>
	protected	CYESquadController		PreviousMovedSquad = null;
	protected	List<Vector3>			PreviousPath = new List<Vector3>();
	protected	float					TimeOfPreviousPath = 0f;

	/// <summary>
	/// Static, so shared by every instance of this input mode: the press position and the latest
	/// drag position in world space, which StartDragStoryMap compares after shifting the start by
	/// the camera movement.
	/// </summary>
	protected	static Vector3					StartPosition;
	protected	static Vector3					CurrentPosition;
	/// <summary>
	/// The -666 values mean no dragged squad of that player has been seen yet; Update writes the
	/// latest positions while entries exist.
	/// </summary>
	public		Vector3					LastP1SquadPosition = new Vector3(-666,-666,-666);
	public		Vector3					LastP2SquadPosition = new Vector3(-666,-666,-666);
	/// <summary>
	/// False from a press until an order is sent, the drag ends or UpdateDrag opens an automatic
	/// entry; UpdateRadialMenu also sets it false when it removes count buttons. UpdateDrag flags a
	/// drag back over the squad only while it is false.
	/// </summary>
	protected	bool 					WasDragEnd = true;
	/// <summary>
	/// Drags in progress. Loops that tear entries down mid-iteration write null into the slots and
	/// remove the nulls afterwards so indices stay valid during the loop.
	/// </summary>
	protected	List<DragEntry>			DragEntries = new List<DragEntry>();
	/// <summary>
	/// Static path cost evaluators shared by every instance and player; their Squad field is set
	/// just before each search.
	/// </summary>
	protected static CYEFindPathCostEvaluatorForInput		CostEvaluatorForInput = new CYEFindPathCostEvaluatorForInput();
	protected static CYEFindPathCostEvaluatorForStoryMap		CostEvaluatorForStoryMap = new CYEFindPathCostEvaluatorForStoryMap();
	/// <summary>
	/// Story map marker at the current order's destination, created in ReleaseSquadMove and removed
	/// when the squad arrives or a different destination is chosen.
	/// </summary>
	protected	GameObject				SquadTargetObject = null;
	/// <summary>
	/// Hands the marker to CYEActivationAnimation to be switched off and drops the reference, so
	/// the next order instantiates a new one.
	/// </summary>
	private		void DestroySquadTargetObject()
	{
		if (SquadTargetObject)
		{
			CYEActivationAnimation.SetObjectActive(SquadTargetObject, false);
			SquadTargetObject = null;
		}
	}
	/// <summary>
	/// Held at 2 on every paused or finished frame and counted down once per running frame, so
	/// presses, drags and radial updates stay refused for about two frames after a pause ends.
	/// </summary>
	protected	int						CantDoUpdates = 0;
	/// <summary>
	/// The story map press has become a camera drag. Set by StartDragStoryMap and cleared when an
	/// order is sent, a tap builds no path, or the battle panel opens without active dragging.
	/// </summary>
	[HideInInspector]
	public		bool					IsStoryMapDragging = false;
	/// <summary>
	/// The pointer is moving the story map camera right now; Update then makes CameraPosX follow
	/// the pointer, and every OnDragAttemptEnd clears it.
	/// </summary>
	[HideInInspector]
	public		bool					IsDuringStoryMapDragging = false;
	/// <summary>
	/// Tile under the press, which StartDragStoryMap uses to decide whether the path still ends
	/// where the press began.
	/// </summary>
	protected static CYETileController			StartDragFromTile = null;
	/// <summary>
	/// Camera position at the end of the previous LateUpdate; the 666 sentinel makes the first
	/// LateUpdate seed it before it is used.
	/// </summary>
	protected static Vector3			LastCameraPositionForDrag = new Vector3(666, 666, 666);

	/// <summary>
	/// Screen positions at the start of a map drag and at the latest pointer event; Update reads
	/// them for map dragging, edge scrolling and the path check.
	/// </summary>
	protected	static Vector3			StartScreenDragPosition;
	protected	static Vector3			CurrentScreenDragPosition;
	/// <summary>
	/// CameraPositionAfterDrag is the camera position written on the previous drag frame, which
	/// gives the per-frame delta; CameraPositionBeforeDrag is the camera position when the map drag
	/// began.
	/// </summary>
	protected	static Vector3			CameraPositionAfterDrag;
	protected	static Vector3			CameraPositionBeforeDrag;
	/// <summary>
	/// Asks the next Update on the story map that has no drags to check whether the pointer's tile
	/// matches where the squad is heading, showing unachievable notices when it does not.
	/// </summary>
	protected	bool					CheckIsSquadPathCorrect = false;
	/// <summary>
	/// UI root found in the constructor; the count button parents are created under it.
	/// </summary>
	protected	GameObject				UIObject;
	protected	CYEItemsController		MyItemsController;

	//funictons
	public CYEInputModeGame(CYEINPUTMODE mode, CYEInputController inputController) 
		: base(mode, inputController)
	{
		// The UI root is taken from the first of the in-game, story map or main menu UI that
		// exists, in that order.
		if (CYEIngameUI.Get())
			UIObject = CYEIngameUI.Get().gameObject;			
		else if (CYEStoryMapUI.Get())
			UIObject = CYEStoryMapUI.Get().gameObject;
		else if (CYEMainMenuUI.Get())
			UIObject = CYEMainMenuUI.Get().gameObject;
		
		if (UIObject == null)
			Debug.LogError("UIObject not found!");

		// Only the in-game UI has item controllers; elsewhere MyItemsController stays null and the
		// item check in Update is skipped.
		if (CYEIngameUI.Get())
			MyItemsController = CYEIngameUI.Get().GetItemsControllerForPlayer(inputController.OwningPlayer);


        //player1 squad always run automatically
        if (CYEWorldController.Get() && (CYEWorldController.IsStoryMap == false) && Application.isMobilePlatform)
        {
            // On mobile battles this writes into the shared config, so every reader sees the
            // change: with two or more human armies automatic paths are switched off, with fewer
            // CancelOnlyAfterTapOnSquad is switched off.
            CYEHumanArmyController[] humanArmies = CYEWorldController.Get().gameObject.GetComponents<CYEHumanArmyController>();
            if (humanArmies.Length >= 2)
            {
                CYEMainConfig.Get().InputSettings.AutomaticPath = false;
            }
            else
            {
                CYEMainConfig.Get().InputSettings.CancelOnlyAfterTapOnSquad = false;
            }
        }
	}
	/// <summary>
	/// Looks the item controller up again for the current owning player after the base update,
	/// because the constructor used the player known at construction.
	/// </summary>
	public override void UpdatePlayer()
	{
		base.UpdatePlayer();

		if (CYEIngameUI.Get())
			MyItemsController = CYEIngameUI.Get().GetItemsControllerForPlayer(OwnerController.OwningPlayer);
	}
	/// <summary>
	/// Aborts every drag: radial buttons and paths are torn down, each entry is released with zero
	/// people so no order is issued, the selection is dropped and the button parents are destroyed.
	/// </summary>
	public void CancelDrag()
	{
		for (int curIndex = 0; curIndex < DragEntries.Count; curIndex ++)
		{
			DragEntry entry = DragEntries[curIndex];
			if (entry == null)
				continue;
			RemoveRadialMenuAndPath(entry);
			// With zero people ReleaseSquadMove issues no order, and it can remove the entry from
			// DragEntries when the entry still has a squad.
			ReleaseSquadMove(0, entry);
			CurrentMovedSquad = null;
			entry.Clear();
			entry.TextElements = null;
			entry.DraggedSquad = null;
			GameObject.Destroy(entry.SquadCountButtonsParentObject);
			// The index is checked against the possibly shorter list before the slot is nulled;
			// the nulls are removed after the loop so indices stay stable while it runs.
			if (curIndex < DragEntries.Count)
				DragEntries[curIndex] = null;
		}
		while (DragEntries.Remove(null)) ;
	}
	//=========================================
	// Update
	//=========================================
	public override void Update()
	{
		// Nothing runs, not even the base update, until a world controller exists.
		if (!CYEWorldController.Get())
			return;

		base.Update();

		// Escape works only for the leading player's input and takes the first matching case:
		// cancel drags; do nothing under a message box or UI locker; skip or finish dialogue;
		// otherwise step through the in-game or story map panels.
		if (Input.GetKeyDown(KeyCode.Escape) && OwnerController && OwnerController.OwningPlayer == CYEWorldController.Get().GetLeadingPlayer())
		{
			if (CurrentMovedSquad || DragEntries.Count > 0)
			{
				CancelDrag();
			}
			else if ((CYEGenericMessageBox.GetCurrentMessageBox()) || (CYEGenericUILocker.GetCurrentUILocker()))
			{
			}
			else if ((CYEDialogueUI.Get()) && (CYEDialogueUI.Get().IsDialoguePanelActive()))
			{
				// A visible skip button skips the dialogue; otherwise Escape only completes the
				// text being typed.
				if (CYEDialogueUI.Get().SkipButton && CYEDialogueUI.Get().SkipButton.gameObject.activeInHierarchy)
					CYEDialogueUI.Get().SkipCurrentDialogue();
				else
					CYEDialogueUI.Get().FinishWriting();
			}
			else if (CYEIngameUI.Get())
			{			
				// After the game starts, Escape pauses from the game panel unless either player
				// has an item selected, and resumes from the pause panel unless the game is over.
				// Before the start it presses Exit when that button is visible, otherwise Ready.
				if (CYEMainSetupPhaseController.Get().IsGameStarted)
				{
					if (CYEIngameUI.Get().IsGamePanelActive())
					{
						//check spellbook
						if ((CYEIngameUI.Get().ItemsControllerForPlayer1) && (CYEIngameUI.Get().ItemsControllerForPlayer1.CurrentSelectedItem))
						{
						}
						else if ((CYEIngameUI.Get().ItemsControllerForPlayer2) && (CYEIngameUI.Get().ItemsControllerForPlayer2.CurrentSelectedItem))
						{
						}
						else
							CYEIngameUI.Get().OnPauseButtonClick();
					}
					else if (CYEIngameUI.Get().IsPausePanelActive())
					{
						if (CYEWorldController.Get().FinishedGame == false)
						{
							CYEIngameUI.Get().OnIngameMenuHide();
							CYEIngameUI.Get().SetPausePanelActive(false);
							CYEIngameUI.Get().SetGamePanelActive(true);
						}
					}
				}
				else if ((CYEWorldController.Get().FinishedGame == false) && (CYEIngameUI.Get().IsPrepareSplashPanelActive() == false))
				{
					if (CYEIngameUI.Get().ExitButton.activeInHierarchy)
					{
						Button exitButton = CYEIngameUI.Get().ExitButton.GetComponent<Button>();
						if (exitButton)
							exitButton.onClick.Invoke();
					}
					else
						CYEMainSetupPhaseController.Get().OnReadyButtonClick();
				}
			}
			else if (CYEStoryMapUI.Get())
			{
				// Story map panels cycle: the battle panel closes to the game panel, the game
				// panel opens pause, and pause returns to the game panel.
				if (CYEStoryMapUI.Get().IsBattlePanelActive())
				{
					CYEStoryMapUI.Get().OnInStoryMapMenuHide();
					CYEStoryMapUI.Get().HideBattlePanel();
					CYEStoryMapUI.Get().SetGamePanelActive(true);
				}
				else if (CYEStoryMapUI.Get().IsGamePanelActive())
				{
					CYEStoryMapUI.Get().SetPausePanelActive(true);
					CYEStoryMapUI.Get().OnInStoryMapMenuShow();
					CYEStoryMapUI.Get().SetGamePanelActive(false);
				}
				else if (CYEStoryMapUI.Get().IsPausePanelActive())
				{
					CYEStoryMapUI.Get().OnInStoryMapMenuHide();
					CYEStoryMapUI.Get().SetPausePanelActive(false);
					CYEStoryMapUI.Get().SetGamePanelActive(true);
				}
			}
		}
		// Shift presses the faster button only outside the story map, for the leading player, on
		// builds that are neither mobile nor console, and only while that button is active.
		if ((CYEWorldController.Get() && !CYEWorldController.Get().StoryMapController) 
		 && (OwnerController && OwnerController.OwningPlayer == CYEWorldController.Get().GetLeadingPlayer() ))
		{
			if ((Input.GetKeyDown(KeyCode.LeftShift)) || (Input.GetKeyDown(KeyCode.RightShift)) )
			{
				if ((Application.isMobilePlatform == false) && (Application.isConsolePlatform == false) && (CYEIngameUI.Get()) && (CYEIngameUI.Get().FasterButton) && (CYEIngameUI.Get().FasterButton.GetActive()))
				{
					CYEIngameUI.Get().FasterButtonOnClick();
				}
			}
		}

		// Unscaled, so the tribute window also expires while time is stopped.
		TimeSinceLastBeerTributeEarn -= Time.unscaledDeltaTime;

		// Re-enabled every frame while an item is selected, so item targeting keeps receiving
		// input.
		if ((MyItemsController) && (MyItemsController.CurrentSelectedItem))
			MyItemsController.EnableInputMode();

		// Per-entry frame work: record squad positions, play path sounds, cancel drags that must
		// stop, refresh the flag and drop entries whose squad is gone.
		for (int curIndex = 0; curIndex < DragEntries.Count; curIndex ++)
		{
			DragEntry entry = DragEntries[curIndex];
			if (entry == null)
				continue;

			if (entry.DraggedSquad)
			{
				// Any squad not owned by PLAYER2 updates the player 1 position.
				if (entry.DraggedSquad.Player == CYE_PLAYER.PLAYER2)
					LastP2SquadPosition = entry.DraggedSquad.transform.position;
				else
					LastP1SquadPosition = entry.DraggedSquad.transform.position;
			}

			entry.TimeSinceLastSpawnSound += Time.deltaTime;

			// The add sound plays when the path grew this frame and has a real step, at most once
			// per half clip length. Example: a 0.4 s clip plays at most every 0.2 s, however many
			// tiles are added.
			if (	(entry.Path.Count > entry.PrevPathCount)
				&&	(entry.Path.Count > 1) )
			{
				if (entry.TimeSinceLastSpawnSound > CYEMainConfig.Get().InputSettings.AddingPathSound.length * 0.5f)
				{
					// On the story map the add sound plays here only when the map cannot be
					// dragged and paths are shown; with map dragging and paths shown,
					// ReleaseSquadMove plays it when the order is sent.
					if ((CYEWorldController.IsStoryMap == false) || ((CYEMainConfig.Get().InputSettings.CanDragStoryMap == false) && CYEMainConfig.Get().InputSettings.ShowSquadPathInStoryMap))
						CYESoundManager.Get().SpawnSound(CYEMainConfig.Get().InputSettings.AddingPathSound, entry.Path[entry.Path.Count-1], 1.0f);

					entry.TimeSinceLastSpawnSound = 0;
				}
			}
			else if ((entry.Path.Count < entry.PrevPathCount)
					&&	(entry.TimeSinceLastSpawnSound > CYEMainConfig.Get().InputSettings.DeletePathSound.length * 0.5f)
					&&	(entry.DraggedSquad))
			{
				// The delete sound plays at the new path end, or at the squad when the path is now
				// empty.
				Vector3 pos = entry.DraggedSquad.transform.position;
				if (entry.Path.Count > 0)
					pos = entry.Path[entry.Path.Count-1];

				if ((CYEWorldController.IsStoryMap) && (CYEMainConfig.Get().InputSettings.CanDragStoryMap))
				{}
				else
                {
                    CYESoundManager.Get().SpawnSound(CYEMainConfig.Get().InputSettings.DeletePathSound, pos, 1.0f);
                }

				entry.TimeSinceLastSpawnSound = 0;
			}
			// Stored every frame, so growth and shrinkage are judged against the previous frame
			// only.
			entry.PrevPathCount = entry.Path.Count;
			
			//cancel drag on pause!!!
			bool isCollished = false;
			if (entry.DraggedSquad)
			{
				// A drag is cancelled when the squad stands on an item owned by another player.
				List<CYEItem> overlapItems = CYEWorldController.Get().GetItemsAt(entry.DraggedSquad.transform.position);
				if (overlapItems != null)
				{
					foreach (CYEItem item in overlapItems)
					{
						if ((item) && (item.OwnerPlayer != InputController.OwningPlayer))
							isCollished = true;
					}
				}
			}
			// Also cancelled while time is stopped, unless an in-game dialogue is open, the game
			// is not finished and no victory countdown is running; and at any time when the squad
			// is in real combat.
			if (((Time.timeScale <= 0) && ((CYEWorldController.Get() && CYEWorldController.Get().FinishedGame)
				|| (!CYEIngameUI.Get() || !CYEDialogueUI.Get() || !CYEDialogueUI.Get().IsDialoguePanelActive())
				|| ((CYEIngameUI.Get().CurrentTimeToShowVictoryScreen > 0) && (CYEIngameUI.Get().CurrentTimeToShowVictoryScreen < CYEIngameUI.Get().TimeToShowVictoryScreen))))
				|| ((entry.DraggedSquad) && entry.DraggedSquad.IsDuringCombat && entry.DraggedSquad.IsThisRealCombat))
			{
				isCollished = true;
			}
			if (isCollished)
			{
				// Cancelling removes radial buttons and releases with zero people, so the squad
				// gets no order and the entry is removed when it still has a squad.
				RemoveRadialMenuAndPath(entry);
				ReleaseSquadMove(0, entry);
				CurrentMovedSquad = null;
			}

			// Run for every entry, so the count on the flag follows losses even while the pointer
			// is still.
			UpdateFlag(entry);

			// A squad destroyed mid-drag reads as null here; its pooled objects are returned and
			// the slot is nulled, to be removed after the loop.
			if ((entry.DraggedSquad == null) && (entry.LabelFlag))
			{
				entry.Clear();
				entry.TextElements = null;
				entry.DraggedSquad = null;
				GameObject.Destroy(entry.SquadCountButtonsParentObject);
				if (curIndex < DragEntries.Count)
					DragEntries[curIndex] = null;
			}
		}

		while (DragEntries.Remove(null)) ;

		//Pad controll
		if ((CYEMainConfig.Get().InputSettings.AutomaticPath) && (CurrentMovedSquad) && (CurrentMovedSquad.Player == InputController.OwningPlayer))
		{
			CurrentMovedSquad.IsDuringControll = true;
			CurrentMovedSquad.CurrentInput = this;

			CurrentMovedSquad.IsSelected = true;
			CurrentMovedSquad.NextIsSelected = true;
		}
		// With no drags in progress the selection is kept but no longer counts as held.
		if ((DragEntries.Count <= 0) && (CurrentMovedSquad))
		{
			CurrentMovedSquad.IsDuringControll = false;
		}

		// Story map only: the destination marker goes once the squad's average people position
		// comes within 0.5 units of it, measured after matching their z.
		if ((CYEWorldController.IsStoryMap) && (CYEWorldController.Get().StoryMapController))
		{
			if (CYEWorldController.Get().StoryMapController.CurrentSquad && SquadTargetObject)
			{
				Vector3 squadTargetPosition = SquadTargetObject.transform.position;
				squadTargetPosition.z = CYEWorldController.Get().StoryMapController.CurrentSquad.AvargePeoplePosition.z;

				Vector3 diff = squadTargetPosition - CYEWorldController.Get().StoryMapController.CurrentSquad.AvargePeoplePosition;
				if (diff.magnitude <= 0.5f)
				{
					DestroySquadTargetObject();
				}
			}

			// World point under the latest screen pointer, used by the camera drag, edge scrolling
			// and the path check below.
			Vector3 storyMapStartSquadInputPos = Camera.main.ScreenToWorldPoint (CurrentScreenDragPosition);

			// Map drag: while the pointer is held, camera x is the camera x at the drag start plus
			// the pointer's world-x offset from the press, so the map moves with the finger; after
			// release the camera stays where the drag left it.
			if ((CYEMainConfig.Get().InputSettings.CanDragStoryMap) && (IsStoryMapDragging))
			{
				Vector3 storyMapMouseDragWorldPos = Camera.main.ScreenToWorldPoint(StartScreenDragPosition);
				float distancePosX = (storyMapMouseDragWorldPos.x - storyMapStartSquadInputPos.x);
                
                if (!IsDuringStoryMapDragging)
                {
					CYEWorldController.Get().StoryMapController.CameraPosX = CameraPositionAfterDrag.x;
                }
                else
                {
                    CYEWorldController.Get().StoryMapController.CameraPosX = distancePosX + CameraPositionBeforeDrag.x;

                    // Momentum target: the camera change since the last frame is multiplied by 20
                    // and added to the current x. Example: moving from 3.00 to 3.05 gives a target
                    // of 3.05 + 20 × 0.05 = 4.05.
                    float newCameraTargetPosX = CYEWorldController.Get().StoryMapController.CameraPosX + 20.0f * (CYEWorldController.Get().StoryMapController.CameraPosX - CameraPositionAfterDrag.x);

                    // A NextCameraPosX of 0 counts as unset and takes the target directly; a
                    // target of the same sign is blended a third of the way, a target of the
                    // opposite sign replaces it.
                    if (CYEWorldController.Get().StoryMapController.NextCameraPosX == 0.0f)
                        CYEWorldController.Get().StoryMapController.NextCameraPosX = newCameraTargetPosX;
                    else if ((CYEWorldController.Get().StoryMapController.NextCameraPosX < 0 && newCameraTargetPosX < 0) ||
                        (CYEWorldController.Get().StoryMapController.NextCameraPosX > 0.0f && newCameraTargetPosX > 0))
                        CYEWorldController.Get().StoryMapController.NextCameraPosX = Mathf.Lerp(CYEWorldController.Get().StoryMapController.NextCameraPosX, newCameraTargetPosX, 0.333f);
                    else
                        CYEWorldController.Get().StoryMapController.NextCameraPosX = newCameraTargetPosX;
                }

                if (IsDuringStoryMapDragging)
                {
                    // Saved after this frame's update so the next frame's momentum covers one
                    // frame of movement; dragging the map also closes an open battle panel.
                    CameraPositionAfterDrag = CYEWorldController.Get().StoryMapController.CurrentCameraPosition;
                    CameraPositionAfterDrag.x = CYEWorldController.Get().StoryMapController.CameraPosX;

                    if (CYEStoryMapUI.Get().IsBattlePanelActive())
					{
						CYEStoryMapUI.Get().SetGamePanelActive(true);
						CYEStoryMapUI.Get().HideBattlePanel();
					}
				}
			}
			else if ((!CYEMainConfig.Get().InputSettings.CanDragStoryMap) && (!IsStoryMapDragging))
			{
				// Edge scrolling when the map cannot be dragged: the ratio is 0 inside the middle
				// 80% of the screen width and rises to 1 at the edges. Example: width 1000 gives
				// half 500 and threshold 400; a pointer at x 950 is 450 from the centre, so the
				// ratio is (450 − 400) / 100 = 0.5.
				float overScreenWidth = Screen.width * 0.5f;
				float minOffsetRatio = overScreenWidth * 0.8f;

				float ratio = Mathf.Clamp((Mathf.Clamp(Mathf.Abs(CurrentScreenDragPosition.x - overScreenWidth), minOffsetRatio, overScreenWidth) - minOffsetRatio) / (overScreenWidth - minOffsetRatio), 0.0f, 1.0f);
				// Camera x closes ratio × deltaTime of the gap to the pointer's world x each
				// frame, so scrolling is faster near the edge.
				CYEWorldController.Get().StoryMapController.CameraPosX = Mathf.Lerp(CYEWorldController.Get().StoryMapController.CameraPosX, Camera.main.ScreenToWorldPoint(CurrentScreenDragPosition).x, ratio * Time.deltaTime);
			}
			// Path check after a release: when the squad is idle and not on the pointed tile, or
			// its path ends on a different tile, the order did not reach that tile, so the tile
			// shows unachievable notices unless the battle panel is open.
			if (DragEntries.Count <= 0)
			{
				CYESquadController storyMapSquad = CYEWorldController.Get().StoryMapController.CurrentSquad;
				CYETileController storyMapTargetTile = CYEWorldController.Get().GetTileControllerAt(
					CYEWorldController.Get().SnapToEveryTile(storyMapStartSquadInputPos));

				if ((storyMapSquad) && (CheckIsSquadPathCorrect) && (storyMapTargetTile))
				{
					if (((storyMapSquad.InactivePeople.Count <= 0) && (storyMapSquad.MovementPath.Count <= 0) && (storyMapTargetTile != storyMapSquad.SquadTile))
						|| ((storyMapSquad.MovementPath.Count > 0) && (CYEWorldController.Get().GetTileControllerAt((Vector3)storyMapSquad.MovementPath[storyMapSquad.MovementPath.Count-1]) != storyMapTargetTile)))
					{
						if (CYEStoryMapUI.Get().IsBattlePanelActive() == false)
						{
							storyMapTargetTile.NotifyIsUnachievable();
							
							if (storyMapTargetTile.Player != storyMapSquad.Player)
								storyMapTargetTile.NotifyIsClickedWhenUnachievable();
						}
						else
						{
						}
					}
				}
				
				// Reset whether or not the check ran, so each request is handled once.
				CheckIsSquadPathCorrect = false;
			}

			//drag logic
			if ((CYEMainConfig.Get().InputSettings.CanDragStoryMap) && ((IsDuringStoryMapDragging) || (IsStoryMapDragging)))
			{
				CYEWorldController.Get().StoryMapController.KeepDrag = true;
                CYEWorldController.Get().StoryMapController.DuringDrag = IsDuringStoryMapDragging;

                if (IsDuringStoryMapDragging)
                    CYEWorldController.Get().StoryMapController.UpdateCameraPos(false);
			}
			else
				CYEWorldController.Get().StoryMapController.KeepDrag = 
                    CYEWorldController.Get().StoryMapController.DuringDrag = false;
		}

		// While paused or finished the counter stays at 2; it is then counted down once per
		// running frame.
		if ((Time.timeScale <= 0) || ((CYEWorldController.Get()) && CYEWorldController.Get().FinishedGame))
		{
	        CantDoUpdates = 2;
	    }
	    else if (CantDoUpdates > 0)
	    {
	        CantDoUpdates--;
	    }
	}

	/// <summary>
	/// Removes the story map destination marker.
	/// </summary>
	private void OnDestroy()
	{
		DestroySquadTargetObject();
	}
	/// <summary>
	/// Turns the first suitable drag entry into a map drag on a draggable story map: when the
	/// pointer left the press position, or tribute was just earned, and the entry's path no longer
	/// ends on the press tile, the entry is dropped and the camera starts following the pointer.
	/// Returns true only then, and must run before LastCameraPositionForDrag is refreshed.
	/// </summary>
	public bool StartDragStoryMap() // after camera moving true else false
	{
		if (CYEWorldController.Get() == null)
			return false;

		for (int curIndex = 0; curIndex < DragEntries.Count; curIndex ++)
		{
			DragEntry entry = DragEntries[curIndex];

			// The start position is shifted by the camera movement since the last frame so it
			// stays under the same screen point while the view scrolls; more than 0.1 units
			// between start and current position counts as a move.
			StartPosition.z = CurrentPosition.z = 0;
			Vector3 curCameraPosition = Camera.main.transform.position;
			if (CYEWorldController.IsStoryMap)
			{
				if (CYEWorldController.Get().StoryMapController) 
                    curCameraPosition = CYEWorldController.Get().StoryMapController.CurrentCameraPosition;
			}
			Vector3 cameraDiff = curCameraPosition - LastCameraPositionForDrag;
			cameraDiff.z = 0;
			StartPosition += cameraDiff;
			bool isMovedToOtherTile = ((StartPosition - CurrentPosition).magnitude > 0.1f);

			if ((CYEWorldController.IsStoryMap) && (CYEWorldController.Get().StoryMapController) && (CYEWorldController.Get().StoryMapController.CurrentSquad)
				&& (CYEMainConfig.Get().InputSettings.CanDragStoryMap))
			{
				if ((isMovedToOtherTile) || (TimeSinceLastBeerTributeEarn > 0))
				{
					// Pad controllers never convert a drag into a map drag.
					if (!InputController || InputController.GetType() != typeof(CYEPadController))
					{
						if ((entry.PeopleToSend > 0) && (entry.Path.Count > 0))
						{
                            // Converted when there is no press tile, the pointer moved, the path
                            // holds only its start point, or the path's end tile is not the press
                            // tile.
                            if (StartDragFromTile == null || isMovedToOtherTile || entry.Path.Count <= 1 ||
                                (entry.Path.Count > 1 && StartDragFromTile != CYEWorldController.Get().GetTileControllerAt(entry.Path[entry.Path.Count - 1])))
                            {
                                entry.Path.Clear();
                                entry.Clear();
                                entry.TextElements = null;
                                entry.DraggedSquad = null;
                                GameObject.Destroy(entry.SquadCountButtonsParentObject);

                                // Removing from DragEntries inside the loop is followed by a
                                // return, so the loop index is never used again.
                                DragEntries.Remove(entry);

                                CurrentMovedSquad = null;
                                
                                // The map drag starts from the entry's last screen position and
                                // the camera position from last frame, shifted by this frame's
                                // camera movement.
                                StartScreenDragPosition = entry.ScreenLastDragPos;
                                CameraPositionBeforeDrag = CYEWorldController.Get().StoryMapController.LastCameraPosition;
                                CameraPositionBeforeDrag += cameraDiff;
                                 
								IsStoryMapDragging = true;
								IsDuringStoryMapDragging = true;

                                return true;
                            }
                        }
					}
				}
			}
		}

		return false;
	}
	//=========================================
	// LateUpdate
	//=========================================
	public override void LateUpdate()
	{
		// Nothing runs, not even the base late update, without a world controller.
		if (CYEWorldController.Get() == null)
			return;

		base.LateUpdate();

		// On the first call the 666 sentinel is replaced by the current camera position, so
		// StartDragStoryMap sees no camera movement.
		if (LastCameraPositionForDrag == new Vector3(666,666,666))
		{
			LastCameraPositionForDrag = Camera.main.transform.position;
			if (CYEWorldController.IsStoryMap)
			{
				if (CYEWorldController.Get().StoryMapController) 
                    LastCameraPositionForDrag = CYEWorldController.Get().StoryMapController.CurrentCameraPosition;
			}
		}

		// Called between reading last frame's camera position and storing this frame's; in the
		// other order the camera delta would always be zero.
		StartDragStoryMap();

		LastCameraPositionForDrag = Camera.main.transform.position;
		// On the story map the controller's camera position is used instead of the main camera's.
		if (CYEWorldController.IsStoryMap)
		{
			if (CYEWorldController.Get().StoryMapController) 
                LastCameraPositionForDrag = CYEWorldController.Get().StoryMapController.CurrentCameraPosition;
		}
		// An open battle panel ends any map drag that is not actively moving.
		if ((CYEWorldController.Get().StoryMapController) && (CYEStoryMapUI.Get()) 
			&& (CYEStoryMapUI.Get().IsBattlePanelActive()) && (IsDuringStoryMapDragging == false))
		{
			IsStoryMapDragging = false;
			IsDuringStoryMapDragging = false;
		}
	}
	/// <summary>
	/// Writes the dragged squad's count into every text under the flag and, while a path exists,
	/// keeps the squad held, moves the flag to the path end and bobs it. Does nothing without an
	/// entry, a squad and a flag.
	/// </summary>
	public void UpdateFlag(DragEntry entry)
	{
		if (entry != null && entry.DraggedSquad && entry.LabelFlag)
        {
			// The count is a float HP sum, so without the ceiling debug setting it can show
			// decimals; with it, 9.2 shows as 10.
			float currentPeopleCountInSquad = entry.DraggedSquad.InactivePeopleHPSumValue + entry.DraggedSquad.PeopleHPSumValue;
			
			if (CYEMainConfig.Get().DebugSettings.CeilingDisplayedSquadCount)
				currentPeopleCountInSquad = Mathf.Ceil(entry.DraggedSquad.InactivePeopleHPSumValue + entry.DraggedSquad.PeopleHPSumValue);

            Text[] texts = entry.LabelFlag.GetComponentsInChildren<Text>();
			foreach (Text t in texts)
				t.text = currentPeopleCountInSquad.ToString();

			TextMesh[] textMeshes = entry.LabelFlag.GetComponentsInChildren<TextMesh>();
			foreach (TextMesh tm in textMeshes)
				tm.text = currentPeopleCountInSquad.ToString();
			
			CYEFlagController cyeFlag = entry.LabelFlag.GetComponent<CYEFlagController>();
            if ((entry.DraggedSquad) && (entry.Path.Count > 0))
            {
                // Only after a real drag, or always when squads can be dragged in battle;
                // selection is forced only in the latter case.
                if ((CYEWorldController.Get().CanDragSquadInBattle) || (entry.wasSomeDrag))
    			{
					entry.DraggedSquad.IsDuringControll = true;
					entry.DraggedSquad.CurrentInput = this;
					if (CYEWorldController.Get().CanDragSquadInBattle)
					{
						entry.DraggedSquad.IsSelected = true;
						entry.DraggedSquad.NextIsSelected = true;
					}

                    // Advanced in unscaled time and wrapped past 1; the bob below follows the
                    // squad's BlinkingDelta instead.
                    entry.FlagSwingDelta += Time.unscaledDeltaTime;
                    if (entry.FlagSwingDelta > 1.0f)
                        entry.FlagSwingDelta -= 1.0f;

                    // The flag sits on the last path point plus the configured order-flag offset.
                    entry.LabelFlag.transform.position = entry.Path[entry.Path.Count - 1] + CYEMainConfig.Get().GameplaySettings.SquadMoveOrderFlagOffset;

                    CYESquadSmoothCountController smoothController = null;
					if (entry.DraggedSquad.Player == CYE_PLAYER.PLAYER1 && CYEWorldController.Get().SquadSmoothCountControllerForPlayer1)
					{
                        smoothController = CYEWorldController.Get().SquadSmoothCountControllerForPlayer1;
					}
					else if (entry.DraggedSquad.Player == CYE_PLAYER.PLAYER2 && CYEWorldController.Get().SquadSmoothCountControllerForPlayer2)
					{
						smoothController = CYEWorldController.Get().SquadSmoothCountControllerForPlayer2;
                    }

					// Bob factor from the squad's blink phase: 0.5 gives cos 0 → 1, 0 or 1 give
					// cos(±π) → 0, and 0.25 gives 0.5. The offset target is 0.12 + 0.2 × coeff, so
					// it ranges from 0.12 to 0.32.
					float coeff = Mathf.Cos((entry.DraggedSquad.BlinkingDelta - 0.5f) * Mathf.PI * 2.0f) * 0.5f + 0.5f;
					// The bob stops while that player's smooth count controller exists and this
					// entry has count buttons showing.
					if (smoothController && entry.SquadCountButtonsParentObject && (entry.SquadCountButtonsParentObject.transform.childCount > 0))
					{
						coeff = 0;
					}

                    // Lerping by 5 × deltaTime eases the offset instead of snapping, closing about
                    // a twelfth of the gap per frame at 60 fps.
                    if (cyeFlag)
                        cyeFlag.LocalPositionOffset = Vector3.Lerp(cyeFlag.LocalPositionOffset, new Vector3(0, 0.12f + coeff * 0.2f, 0), Time.deltaTime * 5.0f);
                }
            }
            
            // Opacity is set to 0.75 on every call, with or without a path.
            if (cyeFlag)
                cyeFlag.SetOpacity(0.75f);
        }
	}
	/// <summary>
	/// Moves every reference this input mode holds from one squad to another: the previous and
	/// current squad, entry squads, count buttons and smooth count panels. Does nothing when either
	/// squad is null or both are the same.
	/// </summary>
	public void SwitchToSquad(CYESquadController fromSquad, CYESquadController destSquad)
	{
		if ((fromSquad) && (destSquad) && (fromSquad != destSquad))
		{
			if (fromSquad == PreviousMovedSquad)
				PreviousMovedSquad = destSquad;
			if (fromSquad == CurrentMovedSquad)
				CurrentMovedSquad = destSquad;

			foreach (DragEntry entry in DragEntries)
			{
				// Assigned directly rather than through SetNewSquad, since CurrentMovedSquad was
				// already switched above.
				if (fromSquad == entry.DraggedSquad)
					entry.DraggedSquad = destSquad;

				if (entry.SquadCountButtonsParentObject)
				{
					foreach (Transform buttonTransform in entry.SquadCountButtonsParentObject.transform)
					{
						CYESquadCountButtonController countButton = buttonTransform.GetComponent<CYESquadCountButtonController>();
						if (countButton)
						{
							if (fromSquad == countButton.AttachedSquad)
								countButton.AttachedSquad = destSquad;
						}
						else
						{
							// Children without a count button may be smooth count panels, which
							// keep their squad in a different field.
							CYESquadSmoothCountController smoothCountButton = buttonTransform.GetComponent<CYESquadSmoothCountController>();

							if (smoothCountButton && fromSquad == smoothCountButton.Squad)
								smoothCountButton.Squad = destSquad;
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// With the radial menu enabled and count buttons showing, abandons that choice: the path is
	/// cleared, pooled objects are returned, the squad's movement is stopped, and the buttons and
	/// their parent are destroyed. The entry stays in DragEntries.
	/// </summary>
	protected void RemoveRadialMenuAndPath(DragEntry entry)
	{
		if ((CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend) && (entry.SquadCountButtonsParentObject))
		{
			CYESquadCountButtonController radialButton = null;
			foreach (Transform buttonTransform in entry.SquadCountButtonsParentObject.transform)
			{
				CYESquadCountButtonController countButton = buttonTransform.GetComponent<CYESquadCountButtonController>();
				if (countButton)
				{
					radialButton = countButton;
					break;
				}
			}
			// Needs a count button with an attached squad; a parent holding only a smooth count
			// panel is left as it is.
			if ((entry.SquadCountButtonsParentObject.transform.childCount > 0) && (radialButton) && (radialButton.AttachedSquad))
			{
				entry.Path.Clear();
				entry.Clear();
				radialButton.AttachedSquad.StopMovement();
				radialButton.DestroyAllSquadCountButtons();
				GameObject.Destroy(entry.SquadCountButtonsParentObject);
			}
		}
	}
	// Releases the squad movement.
	public void ReleaseSquadMove(float people2send, DragEntry entry)
	{
		// Sets the final count and, when the entry has a squad, tries to issue the order.
		// Special-tile and interrupt checks can zero the count, a positive count starts movement
		// along Path, and a tap in automatic-path mode selects or deselects the squad. The entry
		// is removed with RemoveDrag except when an interrupted count choice is kept or a
		// selection is kept.
		var storyMapController = CYEWorldController.Get().StoryMapController;
		// Story map presses that just earned tribute never send people.
		if ((storyMapController) && (TimeSinceLastBeerTributeEarn > 0))
			people2send = 0f;

		entry.PeopleToSend = people2send;

		// Without a squad nothing else happens and the entry stays in DragEntries.
		if (entry.DraggedSquad)
		{
			entry.DraggedSquad.IsDuringControll = false;
			entry.DraggedSquad.CurrentInput = null;
			// Requests the pointed-tile check in the next Update that has no drags.
			CheckIsSquadPathCorrect = true;

			//fight on special tile
			if ((storyMapController) && (storyMapController.CurrentSquad) && (storyMapController.CurrentSquad.SquadTile)
				&& (storyMapController.CurrentSquad.SquadTile.StoryBattleOnTile) && (storyMapController.CurrentSquad.SquadTile.StoryBattleOnTile.isActiveAndEnabled)
				&& (entry.Path.Count == 1) && (CYEWorldController.Get().GetTileControllerAt(Camera.main.ScreenToWorldPoint(entry.ScreenLastDragPos))))
			{
				if ((CYEWorldController.Get().GetTileControllerAt(Camera.main.ScreenToWorldPoint(entry.ScreenLastDragPos)).StoryBattleOnTile == null)
					|| (CYEWorldController.Get().GetTileControllerAt(Camera.main.ScreenToWorldPoint(entry.ScreenLastDragPos)).StoryBattleOnTile != storyMapController.CurrentSquad.SquadTile.StoryBattleOnTile))
				{
					entry.PeopleToSend = 0;
				}
			}

            bool isInterrupted = false;
            // Each active interrupt condition can veto the order. With count buttons showing they
            // are destroyed and the method returns, keeping the entry; otherwise path and count
            // are zeroed and checking goes on. isInterrupted ends as the last condition's answer,
            // but a zeroed count already prevents movement.
            if ((entry.PeopleToSend > 0) && (entry.Path.Count > 1))
            {
                CYETileController endTile = CYEWorldController.Get().GetTileControllerAt(entry.Path[entry.Path.Count - 1]);
                if (endTile)
                    endTile.NotifyIsSendingPeople();

                foreach (var cond in CYEWorldController.Get().AllInterruptActionConditions)
                {
                    if (!cond.isActiveAndEnabled)
                        continue;
                    isInterrupted = cond.CheckConditions(entry.DraggedSquad, entry.Path, entry.PeopleToSend);

                    if (isInterrupted)
                    {
                        if ((entry.SquadCountButtonsParentObject) && (entry.SquadCountButtonsParentObject.transform.childCount > 0))
                        {
                            foreach (Transform buttonTransform in entry.SquadCountButtonsParentObject.transform)
                            {
                                GameObject.Destroy(buttonTransform.gameObject);
                            }                            

                            return;
                        }
                        else
                        {
                            entry.Path.Clear();
                            entry.PeopleToSend = 0;
                        }
                    }
                }
            }

            if ((!isInterrupted) && (entry.PeopleToSend > 0))
            {
                WasDragEnd = true;

                //first remove the squad where I stand
                bool storyMapPathExists = false;
                int onStartPathCount = entry.Path.Count;
                Vector3 removedVector = Vector3.zero;
                bool vectorsRemoved = false;
                // The squad's own tile is dropped from the path when the next point lies within
                // 1.5 units of the squad's snapped position. A path of one point has diff2 = 0, so
                // a tap empties the path and falls to the automatic-path branch.
                Vector3 squadSnappedPos = CYEWorldController.Get().SnapToEveryTile(entry.DraggedSquad.AvargePeoplePosition);
                float diff2 = 0;
                if (entry.Path.Count > 1)
                    diff2 = (squadSnappedPos - entry.Path[1]).magnitude;
                if ((entry.Path.Count > 0) && (diff2 <= 1.5f))
                {
                    removedVector = entry.Path[0];
                    entry.Path.RemoveAt(0);
                    vectorsRemoved = true;
                }

                float wasPeopleSquadSum = entry.DraggedSquad.PeopleHPSumValue;
                if (entry.Path.Count > 0)
                {
                    // Target tile scan: any own squad there becomes the destination squad, the
                    // last one listed winning; an enemy squad or an ownerless dragon boss makes
                    // this an attack order with the attack sound.
                    CYETileController tileController = CYEWorldController.Get().GetTileControllerAt(entry.Path[entry.Path.Count - 1]);
                    bool hasForei = false;
                    //check enemy squads on target tile
                    if ((tileController) && (tileController.SquadsList != null))
                    {
                        foreach (CYESquadController squad in tileController.SquadsList)
                        {
                            if (squad.Player == entry.DraggedSquad.Player)
                                entry.DraggedSquad.DestinationSquad = squad;

                            if (((squad.Player != entry.DraggedSquad.Player) && (squad.Player != CYE_PLAYER.NONE))
                                || ((squad.Player == CYE_PLAYER.NONE) && (squad.GetComponent<CYESquadDragonBoss>()))
                            )
                            {
                                hasForei = true;
                            }
                        }
                    }
                    if ((CYEWorldController.Get().StoryMapController) && (CYEMainConfig.Get().InputSettings.CanDragStoryMap) && (CYEMainConfig.Get().InputSettings.ShowSquadPathInStoryMap))
                        CYESoundManager.Get().SpawnSound(CYEMainConfig.Get().InputSettings.AddingPathSound, entry.Path[entry.Path.Count - 1], 1.0f);

                    // Story map destination marker: a marker at a different position is replaced,
                    // and one placed on a tile with a story battle has AddZToSorting reduced by
                    // 0.4 on its sprite sorters.
                    if ((CYEWorldController.Get().StoryMapController) && (CYEMainConfig.Get().InputSettings.StoryMapSquadTargetPrefab) && (CYEWorldController.Get().StoryMapController.CurrentSquad))
                    {
                        Vector3 pos = entry.Path[entry.Path.Count - 1];
                        pos.z = CYEWorldController.Get().StoryMapController.CurrentSquad.transform.position.z;
                        if ((SquadTargetObject) && (SquadTargetObject.transform.position != pos))
                        {
                            DestroySquadTargetObject();
                            SquadTargetObject = null;
                        }
                        if (SquadTargetObject == null)
                        {
                            SquadTargetObject = GameObject.Instantiate(CYEMainConfig.Get().InputSettings.StoryMapSquadTargetPrefab, pos, Quaternion.identity) as GameObject;
                            if (SquadTargetObject)
                            {
                                CYETileController tile = CYEWorldController.Get().GetTileControllerAt(pos);
                                if ((tile) && (tile.StoryBattleOnTile))
                                {
                                    CYESpriteSorter[] sortableSprites = SquadTargetObject.GetComponentsInChildren<CYESpriteSorter>();
                                    foreach (CYESpriteSorter spriteSorter in sortableSprites)
                                    {
										if (spriteSorter)
											spriteSorter.AddZToSorting += -0.4f;
                                    }
                                }
                            }
                        }
                    }

                    IsStoryMapDragging = false;

                    // Marks the route as path-found when the squad is the selection, which in
                    // automatic-path mode is built with FindPath in UpdateDrag.
                    entry.DraggedSquad.PathByPathFinding = (CurrentMovedSquad == entry.DraggedSquad);

                    // The flag is returned to normal sorting and handed to the squad; nulling the
                    // entry's reference keeps Clear from pooling a flag the squad now owns.
                    entry.ResetFlagSortingLayerNames();
                    entry.DraggedSquad.SetNewMovementTargetSquadFlag(entry.LabelFlag);
                    entry.LabelFlag = null;

                    bool weStarted = entry.DraggedSquad.StartMovement(entry.Path, entry.PeopleToSend) != null;
                    if (hasForei)
                        entry.DraggedSquad.PlayAttackOrderSound();
					else
						entry.DraggedSquad.PlayMoveOrderSound();

                    if (wasPeopleSquadSum == entry.DraggedSquad.PeopleHPSumValue)
                        CurrentMovedSquad = null;

                    // Saved for the double-press replay in OnDragAttemptStart; copied because the
                    // entry's path is cleared right after.
                    PreviousMovedSquad = entry.DraggedSquad;
                    PreviousPath = new List<Vector3>(entry.Path);
                    entry.Path.Clear();
					entry.wasSomeDrag = false;
					entry.wasSomeScreenDrag = false;
                    TimeOfPreviousPath = Time.realtimeSinceStartup;

                    // With CancelAfterSendingPeople the selection is always dropped after an
                    // order.
                    if (CYEMainConfig.Get().InputSettings.CancelAfterSendingPeople)
                        CurrentMovedSquad = null;
                }
                else if (CYEMainConfig.Get().InputSettings.AutomaticPath)
                {
					//press on empty space doest not remove me from footmen list
					if ((CurrentMovedSquad == null) && (entry.wasSomeDrag == false))
					{
						// A tap without drag selects the squad when nothing is selected, and a tap
						// on the selected squad deselects it. Selecting sets storyMapPathExists,
						// which returns below and keeps the entry.
						CurrentMovedSquad = entry.DraggedSquad;
						storyMapPathExists = true;
					}
					else if (CurrentMovedSquad == entry.DraggedSquad)
						CurrentMovedSquad = null;
                }

                if ((entry.Path.Count > 0) && (vectorsRemoved))
                {
                    entry.Path.Add(removedVector);
                    storyMapPathExists = true;
                }
				// With automatic paths, no cancel-after-send and a selection, the entry stays in
				// DragEntries with its drag flags reset, and a later press on the same squad
				// reuses it.
				if ((storyMapPathExists) && (CYEMainConfig.Get().InputSettings.AutomaticPath) && (CYEMainConfig.Get().InputSettings.CancelAfterSendingPeople == false) && CurrentMovedSquad)
				{
					entry.wasSomeDrag = false;
					entry.wasSomeScreenDrag = false;
					return;
				}
            }

            // if we havent drag and place out of map pos continue scroll thru map
            if ((CYEWorldController.Get().StoryMapController) && CYEMainConfig.Get().InputSettings.CanDragStoryMap && entry.Path.Count <= 1)
			{
				IsStoryMapDragging = false;
				IsDuringStoryMapDragging = false;
			}

			// Every other outcome drops the entry.
			RemoveDrag (entry);
		}
	}
	/// <summary>
	/// Full teardown of one entry: path cleared, pooled objects returned, button parent destroyed
	/// and entry removed from DragEntries. The squad reference is left as is, and a null entry is
	/// ignored.
	/// </summary>
	public void RemoveDrag(DragEntry entry)
	{
		if (entry != null)
		{
			entry.Path.Clear();
			entry.Clear();
			entry.TextElements = null;
			GameObject.Destroy (entry.SquadCountButtonsParentObject);
			DragEntries.Remove(entry);
		}
	}
	/// <summary>
	/// Shows or hides every renderer and canvas under the flag without deactivating it, so its text
	/// and position keep updating. On a draggable story map the flag object is deactivated whatever
	/// the argument.
	/// </summary>
	protected void SetLabelFlagVisible(bool visible, DragEntry entry)
	{
		if (!entry.LabelFlag)
			return;
		
		Renderer[] renderers = entry.LabelFlag.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; ++i)
		{
			renderers[i].enabled = visible;
		}
		Canvas[] canvases = entry.LabelFlag.GetComponentsInChildren<Canvas>();
		for (int i = 0; i < canvases.Length; ++i)
		{
			canvases[i].enabled = visible;
		}

		if ((CYEWorldController.Get().StoryMapController) && (CYEMainConfig.Get().InputSettings.CanDragStoryMap))
		{
			entry.LabelFlag.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Decides whether pointer input at this screen position may drive squads. Story map overlays,
	/// message boxes, UI lockers and a pointer over the battle or game panel graphics refuse it.
	/// Over other UI, battles refuse input and release this pointer's drags unless the selected
	/// object belongs to a count button or smooth count panel; on the story map input passes only
	/// when the squad can be moved.
	/// </summary>
	private bool CheckCanInput(Vector3 pointer_pos, int id, int pointerID, int squadsCount)
	{
		if (CYEStoryMapUI.Get())
		{
			if ( (CYEStoryMapUI.Get().IsPausePanelActive()) || 
				(CYEStoryMapUI.Get().IsShopPanelActive()) || 
				(CYEStoryMapUI.Get().IsNewCampaignPanelActive())
				 || ((CYEStoryMapUI.Get().EpilogueScreen) && (CYEStoryMapUI.Get().EpilogueScreen.GetActive()))
				 || ((CYEStoryMapUI.Get().CredtitsScreen) && (CYEStoryMapUI.Get().CredtitsScreen.GetActive()))
				 || CYEStoryMapUI.Get().GetUILockingObject()
				)
				return false;
			if ((CYEGenericMessageBox.GetCurrentMessageBox()) || (CYEGenericUILocker.GetCurrentUILocker()))
			{
				return false;
			}
	
			// UI raycasts are made by hand against the panel raycasters, so only those panels
			// block input here.
			PointerEventData pointer = new PointerEventData(EventSystem.current);
			pointer.position = pointer_pos;

			if (CYEStoryMapUI.Get().IsBattlePanelActive())
			{
				GraphicRaycaster battleSimplePanelRaycaster = CYEStoryMapUI.Get().BattlePanel_SimplePanel.GetComponentInChildren<GraphicRaycaster>();
				if (battleSimplePanelRaycaster)
				{
					List<RaycastResult> results = new List<RaycastResult>();
					battleSimplePanelRaycaster.Raycast(pointer, results);
					if (results.Count > 0)
						return false;
				}
			}
			if (CYEStoryMapUI.Get().IsGamePanelActive())
			{
				GraphicRaycaster gamePanelRaycaster = CYEStoryMapUI.Get().GamePanel.GetComponentInChildren<GraphicRaycaster>();
				if (gamePanelRaycaster)
				{
					List<RaycastResult> results = new List<RaycastResult>();
					gamePanelRaycaster.Raycast(pointer, results);
					if (results.Count > 0)
						return false;
				}
			}
		}

		if ( (OwnerController.GlobalEventSystem) && (OwnerController.GlobalEventSystem.IsPointerOverGameObject(pointerID)) )
		{
			if ((CYEWorldController.Get().StoryMapController) && (Time.timeScale > 0) 
				&& (CYEStoryMapUI.Get().IsBattlePanelActive()) && (CYEStoryMapUI.Get().CanMoveSquad == false))
			{
				return false;
			}

			if ((!CYEWorldController.Get().StoryMapController) || (!CYEStoryMapUI.Get().CanMoveSquad))
			{
				GameObject curSelectedObject = OwnerController.GlobalEventSystem.currentSelectedGameObject;
				// Touching other UI lets go of this pointer's drags with zero people; count
				// buttons and smooth count panels, found on the object, its parent or grandparent,
				// are exempt so choosing a count does not cancel it.
				if ((curSelectedObject) && !( (curSelectedObject.GetComponent<CYESquadCountButtonController>()) 
					|| (curSelectedObject.transform.parent && curSelectedObject.transform.parent.GetComponent<CYESquadSmoothCountController>()) 
					|| (curSelectedObject.transform.parent && curSelectedObject.transform.parent.parent && curSelectedObject.transform.parent.parent.GetComponent<CYESquadSmoothCountController>()) 
					) )
				{
					//remove all drags at this id
					for (int dragEntryIndex = DragEntries.Count-1; dragEntryIndex >= 0; dragEntryIndex --)
					{
						// Walked backwards because ReleaseSquadMove removes entries from
						// DragEntries.
						if ((DragEntries[dragEntryIndex] != null) && (DragEntries[dragEntryIndex].ID == id))
							ReleaseSquadMove(0, DragEntries[dragEntryIndex]);
					}
				}

				return false;
			}
		}

		return true;
	}
	/// <summary>
	/// Handles a press: picks the squad to order and opens a DragEntry with its path, flag and
	/// button parent. Returns true only when a new entry is created. Tribute presses, refused
	/// input, pause, a count choice still in use, or an existing entry for that squad return false
	/// or reuse state instead.
	/// </summary>
	protected virtual bool OnDragAttemptStart(Vector3 dragPosition, int id, int pointerID)
	{
		if (CYEWorldController.Get() == null)
			return false;

		//if paused
		if ((Time.timeScale <= 0) || (CantDoUpdates > 0))
			return false;

		List<CYESquadController> squads = CYEWorldController.Get().GetClickableSquadAt(dragPosition);
		
		// Own squads under the press are marked held and just selected before any input check, so
		// this happens even when the press is refused later.
		foreach (CYESquadController squad in squads)
		{
			if (squad.Player == InputController.OwningPlayer)
			{
				squad.IsDuringControll = true;
				squad.CurrentInput = this;
				squad.IsJustSelected = true;
			}
		}

		CYETileController clickedTile = CYEWorldController.Get().GetTileControllerAt(dragPosition);
		// Pressing the current squad's own tile on the story map notifies the UI.
		if ((CYEWorldController.Get().StoryMapController) && (CYEWorldController.Get().StoryMapController.CurrentSquad)
			&& (CYEStoryMapUI.Get().CanMoveSquad) && (clickedTile) && (clickedTile.gameObject == CYEWorldController.Get().StoryMapController.CurrentSquad.SquadTile.gameObject))
		{
			CYEStoryMapUI.Get().NotifyCantMoveSquad();
		}

		// CheckCanInput expects screen coordinates, hence the conversion.
		if (CheckCanInput(Camera.main.WorldToScreenPoint(dragPosition), id, pointerID, squads.Count) == false)
			return false;

		//if paused
		if ((Time.timeScale <= 0) || (CantDoUpdates > 0))
			return false;

		if (IsClickOnSomething)
			return false;

		// A press that collects tribute is consumed: the 0.5 s window makes ReleaseSquadMove send
		// nobody on the story map, and IsClickOnSomething swallows the rest of the gesture.
		bool earnedTribute = CYEWorldController.Get().EarnTributeAt(dragPosition);
		if (earnedTribute)
		    TimeSinceLastBeerTributeEarn = 0.5f;

		if (earnedTribute)
		{
			CurrentMovedSquad = null;
			IsClickOnSomething = true;
			return false;
		}

		CYESquadController activeSquad = null;
		if (CYEWorldController.Get().StoryMapController)
		{
			bool tribute = false;
			// A story map village on the tile can give tribute on the press, consumed the same way
			// but without the timer.
			if ((clickedTile) && (clickedTile.StoryBattleOnTile) && (clickedTile.StoryBattleOnTile.GetComponent<CYEStoryMapVillage>()))
				tribute = clickedTile.StoryBattleOnTile.GetComponent<CYEStoryMapVillage>().EarnBeerTributes();

			if (tribute)
			{
				CurrentMovedSquad = null;
				IsClickOnSomething = true;
				return false;
			}

			if (CYEWorldController.Get().StoryMapController.CurrentSquad)
				activeSquad	= CYEWorldController.Get().StoryMapController.CurrentSquad;
		}
		bool	storyMapHolderSquad = false;
		bool	isValidSquad = false;
		float	currClosestSquad = 99999.0f;
		CYESquadController	closestActiveSquad = null;
		bool	peopleWhereKilled = false;

		// On a combat tile only the first squad's IsThisRealCombat is read; when true, every squad
		// is skipped below and none can be picked.
		if ((clickedTile) && (clickedTile.DuringCombat))
		{
			for(int i=0; i < squads.Count; ++i)
			{
				peopleWhereKilled = squads[i].IsThisRealCombat;
				break;
			}
		}

		foreach (CYESquadController squad in squads)
		{
			CYESquadController curSquad = squad;

			// Own squads under blocking are stopped when moving or holding inactive people, before
			// any filtering.
			if (curSquad.IsUnderBlocking() && curSquad.Player == InputController.OwningPlayer)
			{
				if (curSquad.IsDuringMovement || curSquad.InactivePeopleHPSumValue > 0)
					curSquad.StopMovement();
			}

			// Own squads on non-enterable tiles, ownerless and neutral squads, and squads that
			// cannot be controlled are not candidates. Enemy squads can still be nearest, but only
			// an own squad gets an entry below.
			if ((curSquad.Player == InputController.OwningPlayer) && (curSquad.SquadTile.Enterable == false))
			{
				continue;
			}

			//in storymap you cant click natives
			if (curSquad.Player == CYE_PLAYER.NONE || curSquad.Player == CYE_PLAYER.NEUTRAL)
			{
				continue;
			}

			if (((peopleWhereKilled) || curSquad.CanBeControlled == false))
				continue;
			
			// Squared distance in x and y only, z ignored; the strict less-than keeps the earlier
			// squad on ties, and the 99999 start means squads farther than about 316 units are
			// never chosen.
			Vector2 sqrMag = new Vector2(curSquad.transform.position.x, curSquad.transform.position.y)
				- new Vector2(dragPosition.x, dragPosition.y);
				
			float diff = sqrMag.SqrMagnitude();
			
		    if (diff < currClosestSquad //closest
				|| (InputController.OwningPlayer == curSquad.Player && diff < currClosestSquad) //my squad has prio
				)
			{
				closestActiveSquad = curSquad;
				currClosestSquad = diff;
			}
		}

		if (closestActiveSquad)
		{
			// A dragon boss owned by a player on the same tile takes precedence over the chosen
			// squad.
			foreach (CYESquadController squad in closestActiveSquad.SquadTile.SquadsList)
			{
				if (squad.GetComponent<CYESquadDragonBoss>() && squad.Player != CYE_PLAYER.NONE && squad.Player != CYE_PLAYER.NEUTRAL)
				{
					closestActiveSquad = squad;
					break;
				}
			}
		}

		// On the story map the map's current squad becomes the selection.
		if (activeSquad)
			CurrentMovedSquad = activeSquad;

		StartDragFromTile = clickedTile;
		StartPosition = CurrentPosition = dragPosition;

		// A press near the selected squad but outside its collider does not pick that squad; in
		// automatic-path mode the redirect below still makes the selection the dragged squad.
		if (CurrentMovedSquad && closestActiveSquad == CurrentMovedSquad)
		{
			Collider2D attachedCollider = CurrentMovedSquad.GetComponentInChildren<Collider2D>();
			if (attachedCollider && attachedCollider.OverlapPoint(dragPosition) == false)
			{
				closestActiveSquad = null;
			}
		}
		
		//Remove all drag entries from same after click if radialbutton
		bool noRecalcForRadial = false;
		// Radial housekeeping for a new press: a press on a count button, or on an entry whose
		// parent holds no count button, blocks a new drag; in battle an open count menu is
		// otherwise cancelled and its entry removed, depending on the tap settings.
		if (CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend)
		{
			int dragListCount = DragEntries.Count;
		    for (int dragIndex = 0; dragIndex < dragListCount; dragIndex++)
		    {
		        DragEntry dragEntry = DragEntries[dragIndex];
				CYESquadCountButtonController radialButton = null;

				foreach (Transform buttonTransform in dragEntry.SquadCountButtonsParentObject.transform)
				{
					CYESquadCountButtonController countButton = buttonTransform.GetComponent<CYESquadCountButtonController>();
					if (countButton)
					{
						radialButton = countButton;
						break;
					}
				}
				if ((dragEntry.SquadCountButtonsParentObject) && dragEntry.SquadCountButtonsParentObject.transform.childCount > 0)
				{
					bool pressedOnButton = false;
					foreach (Transform child in dragEntry.SquadCountButtonsParentObject.transform)
					{
						if ((child.GetComponent<CYESquadCountButtonController>()) && (child.GetComponent<CYESquadCountButtonController>().isDown))
						{
							pressedOnButton = true;
							break;
						}
					}
					// Pressing the count menu's own squad while it is selected and nothing is the
					// current selection makes it the selection.
					if ((radialButton) && (closestActiveSquad == radialButton.AttachedSquad) && (CurrentMovedSquad == null) && (closestActiveSquad) && (closestActiveSquad.IsSelected == true))
					{
						CurrentMovedSquad = closestActiveSquad;
						storyMapHolderSquad = true;
					}
			        if ((radialButton == null) || (pressedOnButton))
			        {
			            noRecalcForRadial = true;
			        }
					else if ((CYEWorldController.Get().StoryMapController == null) && (radialButton) && (radialButton.AttachedSquad))
					{
						// Cancelled when tap-tap is off, when cancelling is not limited to squad
						// taps outside local multiplayer, or when the press is on an own squad.
						if ((CYEMainConfig.Get().InputSettings.RadialMenuTapTap == false) || ((CYEMainConfig.Get().InputSettings.CancelOnlyAfterTapOnSquad == false) && 
							(CYEWorldController.Get().IsLocalMultiplayer() == false)) || 
							((closestActiveSquad) && (closestActiveSquad.Player == InputController.OwningPlayer)))
						{
							bool doNotCancelRadialMenu = false;
							// Kept when the press is over the smooth count panel and that panel
							// allows precise setting.
							if ((CYEMainConfig.Get().InputSettings.CancelOnlyAfterTapOnSquad == false) && (CYEWorldController.Get().IsLocalMultiplayer() == false) && (dragEntry.SquadCountButtonsParentObject) && (dragEntry.SquadCountButtonsParentObject.transform.GetChild(0)) && (dragEntry.SquadCountButtonsParentObject.transform.GetChild(0).GetComponent<CYESquadSmoothCountController>()))
							{
								CYESquadSmoothCountController parentComp = dragEntry.SquadCountButtonsParentObject.transform.GetChild(0).GetComponent<CYESquadSmoothCountController>();
								if ((parentComp.GetIsPanelHover(Camera.main.WorldToScreenPoint(dragPosition))) && (parentComp.CanPrecise))
									doNotCancelRadialMenu = true;
							}

							if (doNotCancelRadialMenu == false)
							{
								dragEntry.Path.Clear();
								dragEntry.Clear();
								if ((CurrentMovedSquad) && (CurrentMovedSquad != closestActiveSquad) && (CurrentMovedSquad.Player == InputController.OwningPlayer))
									CurrentMovedSquad = null;
								radialButton.AttachedSquad.StopMovement();
								radialButton.DestroyAllSquadCountButtons();
								GameObject.Destroy(dragEntry.SquadCountButtonsParentObject);
								// Removal shifts later entries down, so both the index and the
								// bound step back.
								DragEntries.RemoveAt(dragIndex);
		                    	dragIndex--;
		                    	dragListCount--;
							}
						}
					}
				}
			}
		}
		//remove if story battle
		if ((CYEWorldController.IsStoryMap) && (closestActiveSquad) && (CYEStoryMapUI.Get().GamePanelDarkeningPanel)
			&& (CYEStoryMapUI.Get().GamePanelDarkeningPanel.GetActive()) && (closestActiveSquad == CurrentMovedSquad))
		{
			// On the story map with the darkening panel shown, pressing the selected squad starts
			// nothing.
			return false;
		}
		// Automatic-path mode redirects the press to the selection when it is owned; a selection
		// owned by another player refuses the press. Skipped when the radial check blocked a new
		// drag.
		if ((CYEMainConfig.Get().InputSettings.AutomaticPath) && (CurrentMovedSquad) && (noRecalcForRadial == false))
		{
			if (CurrentMovedSquad.Player == InputController.OwningPlayer)
			{
				if (CurrentMovedSquad == closestActiveSquad)
				{
				}
				else
				{
					closestActiveSquad = CurrentMovedSquad;
					noRecalcForRadial = false;
				}
			}
			else
				return false;
		}
		//check all entry
		for (int curIndex = 0; curIndex < DragEntries.Count; curIndex ++)
		{
			// An existing entry for the chosen squad is reused: its screen positions move to the
			// press and no new entry is made.
			if (DragEntries[curIndex].DraggedSquad == closestActiveSquad)
			{

				DragEntries[curIndex].LastDragWorldPosAfterDrag = Camera.main.WorldToScreenPoint(dragPosition);
			    DragEntries[curIndex].ScreenLastDragPos = DragEntries[curIndex].LastDragWorldPosAfterDrag;
				noRecalcForRadial = true;
				break;
			}
		}
		
		if ((noRecalcForRadial == false) && (closestActiveSquad) && (closestActiveSquad.Player == InputController.OwningPlayer))
		{
			CYESquadController squad = closestActiveSquad;
			if (squad)
			{	
				if (CYEWorldController.Get().StoryMapController == null)
				{
					// In battle, a press over a smooth count panel whose hover point covers this
					// squad clears the selection and starts nothing.
					foreach (CYESquadSmoothCountController smoothCountController in CYEWorldController.Get().AllSquadSmoothCountControllers)
					{
						if (smoothCountController.GetIsPanelHover(Camera.main.WorldToScreenPoint(dragPosition)))
						{
							List<CYESquadController> squadList = CYEWorldController.Get().GetClickableSquadAt(Camera.main.ScreenToWorldPoint(smoothCountController.LastPositionForHoverPanel));
							foreach (CYESquadController squadEntry in squadList)
							{
								if (squadEntry == squad)
								{
									CurrentMovedSquad = null;
									return false;
								}
							}
						}
					}
				}

				if (CYEWorldController.Get().StoryMapController == null)
				{
					// In battle a moving squad, or one holding inactive people, is stopped so the
					// new order replaces the old one.
					if (squad.IsDuringMovement || squad.InactivePeopleHPSumValue > 0)
						squad.StopMovement();
				}
				DragEntry newDragEntry = new DragEntry();
				newDragEntry.MyInputModeGame = this;
				newDragEntry.ID = id;
				newDragEntry.PointerID = pointerID;
				newDragEntry.DraggedSquad = squad;

				//we want to store dragged squads in storyMap, so skip this init !
				if ((CYEWorldController.Get().StoryMapController == null && CYEWorldController.Get().ShowDragPathInBattle) 
					|| (CYEMainConfig.Get().InputSettings.CanDragStoryMap == false && CYEMainConfig.Get().InputSettings.ShowSquadPathInStoryMap))
				{
					GameObject lineDrawerSquad = null;
					if (CYEPoolManager.Get ())
						lineDrawerSquad = CYEPoolManager.Get ().Pull (CYEPoolManager.ObjectType.SQUAD_LINE_DRAWER, squad.Player);
					if (lineDrawerSquad)
						newDragEntry.DraggedSquadLineDrawer = lineDrawerSquad.GetComponent<CYELineDrawer> ();
					
				}

				// The path starts with the squad's own position; ReleaseSquadMove drops that point
				// again when the next step is adjacent.
				newDragEntry.Path.Add(squad.transform.position);
				newDragEntry.wasSomeDrag = false;
				newDragEntry.WasDragThroughSquad = false;
				newDragEntry.wasSomeScreenDrag = false;
				newDragEntry.LastDragPos = squad.transform.position;
				newDragEntry.DragTimer = 0.0f;
				newDragEntry.SquadMoveTimer = 0.0f;
				newDragEntry.DraggedSquad.UpdateHPSum();
				// Starts with at most 10 people. Example: a total of 23.5 gives 10, a total of 4
				// gives 4; with the radial menu UpdateDrag raises it to the full total.
				newDragEntry.PeopleToSend = Mathf.Min(10, newDragEntry.DraggedSquad.PeopleHPSumValue + newDragEntry.DraggedSquad.InactivePeopleHPSumValue);
				newDragEntry.CurrentPersonMovePeriod = CYEMainConfig.Get().InputSettings.PersonMovePeriod;
				if (newDragEntry.LabelFlag == null)
				{
					newDragEntry.LabelFlag = newDragEntry.SpawnMoveFlag();
					if (newDragEntry.LabelFlag)
					{
						newDragEntry.LabelFlag.transform.position = newDragEntry.DraggedSquad.transform.position;
					}
				}
				CYESquadSmoothCountController smoothController = null;
				if (newDragEntry.DraggedSquad.Player == CYE_PLAYER.PLAYER1 && CYEWorldController.Get().SquadSmoothCountControllerForPlayer1)
				{
					smoothController = CYEWorldController.Get().SquadSmoothCountControllerForPlayer1;
				}
				else if (newDragEntry.DraggedSquad.Player == CYE_PLAYER.PLAYER2 && CYEWorldController.Get().SquadSmoothCountControllerForPlayer2)
				{
					smoothController = CYEWorldController.Get().SquadSmoothCountControllerForPlayer2;
				}
				// The flag is nudged by that player's smooth count offset.
				if (smoothController)
				{
					newDragEntry.LabelFlag.transform.position += smoothController.FlagPosOffset;
				}
				// Raised sorting layers keep the flag above the map while dragging;
				// ResetFlagSortingLayerNames lowers them before the flag is pooled or handed to
				// the squad.
				foreach (SpriteRenderer sr in newDragEntry.LabelFlag.transform.GetChild(0).GetComponentsInChildren<SpriteRenderer>())
				{
					sr.sortingLayerName = "Over";
				}
				foreach (MeshRenderer meshRenderer in newDragEntry.LabelFlag.transform.GetChild(0).GetComponentsInChildren<MeshRenderer>())
				{
					meshRenderer.sortingLayerName = "Over3";
				}
				foreach (Canvas canvas in newDragEntry.LabelFlag.transform.GetChild(0).GetComponentsInChildren<Canvas>())
				{
					canvas.sortingLayerName = "Over3";
				}
				// Parented to the input controller and hidden until the path gets a second point.
				newDragEntry.LabelFlag.transform.parent = InputController.transform;
				newDragEntry.TextElements = newDragEntry.LabelFlag.GetComponentsInChildren<Text>();
				SetLabelFlagVisible(false, newDragEntry);
				
				isValidSquad = true;

				newDragEntry.LastDragWorldPosAfterDrag = Camera.main.WorldToScreenPoint(dragPosition);
				newDragEntry.ScreenLastDragPos = newDragEntry.LastDragWorldPosAfterDrag;
				// The button parent is placed first among the UI root's children, so in Unity UI
				// it draws behind its siblings.
				newDragEntry.SquadCountButtonsParentObject = new GameObject("SquadCountButtonsParent" + InputController.OwningPlayer.ToString());
				newDragEntry.SquadCountButtonsParentObject.transform.SetParent(UIObject.transform, false);
				newDragEntry.SquadCountButtonsParentObject.transform.SetAsFirstSibling();
				DragEntries.Add(newDragEntry);
			}
			else
				Debug.Log("No closestActiveSquad !");
		}
		// extension: if clicking on an empty tile two times, run path from before again
		if (!CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend
			&& Time.realtimeSinceStartup - TimeOfPreviousPath <= 0.5f && PreviousPath.Count > 0 && PreviousMovedSquad)
		{
	        // Double-press replay without the radial menu: within 0.5 s of real time after an
	        // order, a press whose snapped tile lies within 1 unit of that order's end sends the
	        // previous squad along the previous path again with all its people. This runs whether
	        // or not an entry was made.
	        var pos = CYEWorldController.Get().SnapToEveryTile(dragPosition);
	        var diff = pos - PreviousPath[PreviousPath.Count - 1];
	        if (diff.magnitude < 1.0f)
	            PreviousMovedSquad.StartMovement(PreviousPath, PreviousMovedSquad.PeopleHPSumValue + PreviousMovedSquad.InactivePeopleHPSumValue);
		}

		// Marks a drag as open until an order, a release or UpdateDrag's automatic entry sets it
		// back.
		WasDragEnd = false;
		return isValidSquad;
	}
	// This method calculates the people to send based on the squads of the current played by that player
	// in the target tile, first it calculates the amount that can be send, if the configuration says that
	// this calculation is not valid for the game, it returns the player maximum
	private float RecalculatePeopleToSend(DragEntry entry)
	{
		// Upper limit for the count choice: the squad total rounded up, reduced so a compatible
		// squad on the end tile is not pushed over PeopleCapPerSquad. Compatible means same
		// player, or ownerless and not a dragon boss, and then same type, a morph building on the
		// tile, or CanMeleeWithHis. Example: cap 20, total 29.2 → 30, target holding 14.5 →
		// min(5.5, 30) = 5.5. Squads already at the cap leave the limit unchanged.
		Vector3 dragPos = entry.Path[entry.Path.Count - 1];
		CYETileController tile = CYEWorldController.Get().GetTileControllerAt(dragPos);
		List<CYESquadController> squad = CYEWorldController.Get().GetSquadAt(dragPos);
		float maxPossibleSendFromPlayerPerspective = entry.DraggedSquad.InactivePeopleHPSumValue + entry.DraggedSquad.PeopleHPSumValue;

		maxPossibleSendFromPlayerPerspective = Mathf.Ceil(maxPossibleSendFromPlayerPerspective);

		// With oversize sending allowed the target tile is not consulted.
		if (CYEMainConfig.Get().InputSettings.CanSendOversizePeopleCount)
			return maxPossibleSendFromPlayerPerspective;

		bool morphBuilding = false;
		CYEBuildingController building = tile.BuildingOnTile;
		if (building && building.GetComponent<CYESquadMorphBuilding>())
		{
			morphBuilding = true;
		}

		bool squadFound = false;
		if (squad != null)
		{
			foreach (CYESquadController sq in squad)
			{
				if (sq == null)
					continue;

				if (sq.Player == entry.DraggedSquad.Player || (sq.Player == CYE_PLAYER.NONE && sq.GetComponent<CYESquadDragonBoss>() == null))
				{
					float peopleOnTheSquad = 0;
					peopleOnTheSquad += sq.InactivePeopleHPSumValue + sq.PeopleHPSumValue;

					if (sq.SquadType == entry.DraggedSquad.SquadType || morphBuilding || sq.CanMeleeWithHis)
					{
						if (peopleOnTheSquad < CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad)
						{
							maxPossibleSendFromPlayerPerspective = Mathf.Min(CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad - peopleOnTheSquad, maxPossibleSendFromPlayerPerspective);
							squadFound = true;
						}
					}
				}
			}
		}
		return maxPossibleSendFromPlayerPerspective;
	}
	/// <summary>
	/// Handles a release: the first entry for this pointer either gets a count choice (radial
	/// menu), is released with zero people when an automatic tap ends outside the map, or sends the
	/// whole squad. It then requests the path check unless the pointer is over UI or moving the
	/// map.
	/// </summary>
	protected virtual void OnDragAttemptEnd(Vector3 dragPosition, int id, int pointerID)
	{
		//if paused
		if ((Time.timeScale <= 0) || (CantDoUpdates > 0))
			return;
		// Releases while paused return before IsClickOnSomething is cleared, as does any release
		// while the in-game UI exists without its game panel.
		if ((CYEIngameUI.Get()) && (!CYEIngameUI.Get().IsGamePanelActive()))
			return;

		// Consumes the release of a tribute press and does nothing else.
		if (IsClickOnSomething)
		{
			IsClickOnSomething = false;
			return;
		}
		
		for (int curIndex = 0; curIndex < DragEntries.Count; curIndex ++)
		{
			DragEntry entry = DragEntries[curIndex];
			if (entry.ID == id)
			{
				entry.Position = dragPosition;
				break;
			}
		}

		CYETileController clickedTile = CYEWorldController.Get().GetTileControllerAt(dragPosition);

		if (clickedTile)
		{
			// The clicked-tile notices fire on every release, with or without a drag.
			if (clickedTile.IsAchievable == false)
			    clickedTile.NotifyIsClickedWhenUnachievable();

			if (clickedTile)
				clickedTile.NotifyIsClicked();
		
			foreach (DragEntry entry in DragEntries)
			{
				if (entry.DraggedSquad != null && entry.ID == id)
				{
					if (clickedTile != entry.DraggedSquad.SquadTile)
					{
						foreach (CYESquadController squad in clickedTile.SquadsList)
						{
							if ((squad) && (squad.Player == OwnerController.OwningPlayer))
							{
								// Releasing on an unachievable tile holding an own squad of
								// another type shows red morph effects on both squads.
								if ((clickedTile.IsAchievable == false) && (squad.SquadType != entry.DraggedSquad.SquadType))
								{
									squad.SpawnMorphEffect(Color.red);
									entry.DraggedSquad.SpawnMorphEffect(Color.red);
								}
								else if (Mathf.CeilToInt(squad.InactivePeopleHPSumValue + squad.PeopleHPSumValue) >= CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad)
								{
								}
							}
						}
					}
					// Radial menu with a real path and no buttons yet shows a count choice: a
					// smooth panel in battle for more than one person, otherwise numbered buttons
					// for more than ten people or when tap-tap is off; anything else is sent at
					// once.
					if ((CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend) && (UIObject) && (entry.SquadCountButtonsParentObject) && (entry.Path.Count > 1))
					{
						if (entry.SquadCountButtonsParentObject.transform.childCount <= 0)
						{
							// End This
							Vector3 ptInWorldSpace = entry.Path[entry.Path.Count - 1];

							// The limit is computed for the path's end tile.
							float maxPossibleSendFromPlayerPerspective = RecalculatePeopleToSend(entry);
							if (maxPossibleSendFromPlayerPerspective > 1  && CYEMainConfig.Get().InputSettings.RadialMenuSmoothNumberSetting && (CYEWorldController.Get().StoryMapController == null))
							{
								GameObject spawnedSmoothCountController = null;
								if ((entry.DraggedSquad) && entry.DraggedSquad.Player == CYE_PLAYER.PLAYER1)
								{
								    spawnedSmoothCountController = GameObject.Instantiate(CYEMainConfig.Get().InputSettings.SquadSmoothCountPanelPlayer1Prefab.gameObject, ptInWorldSpace, Quaternion.identity) as GameObject;
								}
								else
								{
								    // Any squad not owned by player 1 uses the player 2 prefab.
								    spawnedSmoothCountController = GameObject.Instantiate(CYEMainConfig.Get().InputSettings.SquadSmoothCountPanelPlayer2Prefab.gameObject, ptInWorldSpace, Quaternion.identity) as GameObject;
								}
								if (spawnedSmoothCountController)
								{
	                                spawnedSmoothCountController.transform.SetParent(entry.SquadCountButtonsParentObject.transform);

									CYESquadSmoothCountController spawnedSmoothCountControllerComp = spawnedSmoothCountController.GetComponent<CYESquadSmoothCountController> ();
									spawnedSmoothCountControllerComp.WasIni = false;
									// The panel is initialised here with true as the last
									// argument; UpdateDrag initialises it again with false when
									// the limit changes.
									spawnedSmoothCountControllerComp.Ini(this, entry, ptInWorldSpace,
									maxPossibleSendFromPlayerPerspective, entry.SquadCountButtonsParentObject.transform, true);
								}
							}
							else if (maxPossibleSendFromPlayerPerspective > 10 || !CYEMainConfig.Get().InputSettings.RadialMenuTapTap)
							{
								Vector3 ptInScreenPixels = Camera.main.WorldToScreenPoint(dragPosition);
								
								// Presets: the full count first, then multiples of ten downward
								// and the remainder. Example 37: 37, 30, 20, 10, 7. Example 30:
								// the first round would repeat 30 and is skipped, giving 30, 20,
								// 10.
								float remainingPeopleToSend = maxPossibleSendFromPlayerPerspective;
								var presetsToSend = new List<float>();
								presetsToSend.Add(remainingPeopleToSend);
								if (maxPossibleSendFromPlayerPerspective > 10)
								{
									// maxLoop allows up to ceil(count / 10) + 1 rounds, since the
									// loop runs while loopCount is at most maxLoop.
									var maxLoop = Mathf.CeilToInt(maxPossibleSendFromPlayerPerspective / 10.0f);

									for (int loopCount = 0; remainingPeopleToSend > 0 && loopCount <= maxLoop; ++loopCount)
									{
										var sendAtOnce = remainingPeopleToSend;
										if (sendAtOnce > 10)
											sendAtOnce = Mathf.Floor(sendAtOnce / 10) * 10;

										// If this is the first round and the value is already a multiple of ten, skip it -- already added!
										if (remainingPeopleToSend != maxPossibleSendFromPlayerPerspective || Mathf.Floor(remainingPeopleToSend / 10) * 10 != remainingPeopleToSend)
											presetsToSend.Add(sendAtOnce);

										// Each round removes ten, or the whole remainder once it
										// is ten or less.
										remainingPeopleToSend -= Mathf.Min(10, sendAtOnce);
									}
								}
								CYESquadSmoothCountController smoothCountController = entry.SquadCountButtonsParentObject.GetComponentInChildren<CYESquadSmoothCountController>();
								if (smoothCountController && smoothCountController.PredefinedListOfButtons.Count > 0)
								{
									for (int i = 0; i < smoothCountController.PredefinedListOfButtons.Count; ++i)
									{
										var curCountButtonController = smoothCountController.PredefinedListOfButtons[i];
										var newPresetNumIndex = Mathf.Clamp(i, 0, presetsToSend.Count - 1);
										if (i == 0)
											newPresetNumIndex = 0;
										else
											newPresetNumIndex = Mathf.Clamp(i - 1, 0, presetsToSend.Count - 1);
										
										var text = curCountButtonController.GetComponentInChildren<Text>();
										text.text = presetsToSend[newPresetNumIndex].ToString();

										curCountButtonController.AttachedSquad = entry.DraggedSquad;
										curCountButtonController.AttachedDragEntry = entry;
										curCountButtonController.InputMode = this;
										curCountButtonController.SquadCountToSent = presetsToSend[newPresetNumIndex];
										if (!CYEMainConfig.Get().InputSettings.RadialMenuTapTap)
										{
											var btn = curCountButtonController.GetComponent<Selectable>();
											if (btn)
												btn.interactable = i == 0;
										}
									}
								}
								else
								{
									var size = ((RectTransform)CYEMainConfig.Get().InputSettings.SquadCountButtonPrefab.transform).sizeDelta.x;
									
									// Divide it by camera resolution
									size = Camera.main.pixelHeight * 0.07f;
									
									// The first button sits on the pointer; the rest form a row
									// centred above it, one size apart and size + 2 higher.
									// Example: five presets, size 75.6, pointer x 500: buttons 1
									// to 4 land at x 387, 463, 538 and 614.
									for (int i = 0; i < presetsToSend.Count; ++i)
									{
										Vector3 newPos = new Vector3(Mathf.Ceil(ptInScreenPixels.x), Mathf.Ceil(ptInScreenPixels.y), 0);

										if (i == 0)
										{
											newPos = new Vector3(ptInScreenPixels.x, ptInScreenPixels.y, 0);
										}
										else
										{                                        
											newPos = new Vector3(Mathf.Ceil(ptInScreenPixels.x - ((presetsToSend.Count - 1) * 0.5f - i + 0.5f) * size), Mathf.Ceil(ptInScreenPixels.y + size + 2), 0);
										}

										// Buttons at least one size away sideways are lowered in
										// proportion to that distance, bending the row into an
										// arc. Example: 113 px off gives a drop of 75.6 × 113 / (3
										// × 77.6) ≈ 36.7 px.
										if (Mathf.Abs(Mathf.Ceil(ptInScreenPixels.x) - newPos.x) >= size)
											newPos.y = Mathf.Ceil(newPos.y - size * Mathf.Abs(Mathf.Ceil(ptInScreenPixels.x) - newPos.x) / (3f * (size + 2f)));
										
										GameObject countButtonGO = GameObject.Instantiate(CYEMainConfig.Get().InputSettings.SquadCountButtonPrefab, newPos, Quaternion.identity) as GameObject;
										countButtonGO.transform.SetParent(entry.SquadCountButtonsParentObject.transform);

										// This removes the size from unused 'Camera locking UI'
										((RectTransform)countButtonGO.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
										((RectTransform)countButtonGO.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);

										var countButtonText = countButtonGO.GetComponentInChildren<Text>();
										countButtonText.text = presetsToSend[i].ToString();
										// The font scales with the button at 60% of its size.
										countButtonText.fontSize = (int)(0.6f * size);
										
										CYESquadCountButtonController countButtonController = countButtonGO.GetComponent<CYESquadCountButtonController>();
										countButtonController.AttachedSquad = entry.DraggedSquad;
										countButtonController.AttachedDragEntry = entry;
										countButtonController.InputMode = this;
										countButtonController.SquadCountToSent = presetsToSend[i];
										// Without tap-tap only the first button, the full count,
										// starts clickable; UpdateRadialMenu makes the first child
										// clickable when none is.
										if (!CYEMainConfig.Get().InputSettings.RadialMenuTapTap)
										{
											var btn = countButtonController.GetComponent<Selectable>();
											if (btn)
												btn.interactable = i == 0;
										}
									}
								}
							}
							else
							{
								// One person, or ten or fewer in tap-tap mode, goes out without a
								// menu.
								ReleaseSquadMove(maxPossibleSendFromPlayerPerspective, entry);
							}
						}
					}
					else if (CYEMainConfig.Get().InputSettings.AutomaticPath && (entry.Path.Count <= 1) && (CYEWorldController.Get().GlobalBounds.Contains(dragPosition) == false))
					{
						// An automatic-path tap released outside the map bounds sends nobody.
						ReleaseSquadMove(0.0f, entry);
					}
					else
					{
						// Without the menu, or with a path of one point, the whole squad is sent;
						// ReleaseSquadMove then chooses between an order and a selection.
						entry.PeopleToSend = (entry.DraggedSquad.InactivePeopleHPSumValue 
							+ entry.DraggedSquad.PeopleHPSumValue);
	            		ReleaseSquadMove(entry.PeopleToSend, entry);
					}

					// Only the first matching entry is handled.
					break;
				}
			}
		}

		WasDragEnd = true;

		// A pointer over UI skips the path check, and so does an active map drag.
		if ((OwnerController.GlobalEventSystem) && (OwnerController.GlobalEventSystem.IsPointerOverGameObject(pointerID))) // if sort of squads in support panel then skip path generation comparison !
		{
		}
		else if (IsDuringStoryMapDragging == false)
		{
			CheckIsSquadPathCorrect = true;
		}
		// Every release ends the active map drag.
		IsDuringStoryMapDragging = false;
	}
	/// <summary>
	/// Per-frame drag step for one pointer. It may open an automatic-path entry, rebuilds the
	/// smooth count panel when the sendable limit changes, then grows the first matching entry's
	/// path: by path finding when a squad is selected, otherwise one adjacent tile at a time with
	/// backtracking. It also shades tiles the squad cannot reach in battle and grows PeopleToSend
	/// while the pointer rests.
	/// </summary>
	protected virtual void UpdateDrag(Vector3 dragPosition, int id, int pointerID, bool isPointerDown)
	{
		if (CYEWorldController.Get() == null)
			return;
		
		if ((Time.timeScale <= 0) || (CantDoUpdates > 0))
			return;
		
		if (CurrentMovedSquad)
		{
			// A dead or empty selected squad freezes all dragging.
			if ((CurrentMovedSquad.IsKilled) || ((CurrentMovedSquad.People.Count + CurrentMovedSquad.InactivePeople.Count) <= 0))
				return;
		}

		if (IsClickOnSomething)
			return;

		// Computed first because it can release this pointer's drags when the pointer is over UI.
		bool canInput = CheckCanInput(Camera.main.WorldToScreenPoint(dragPosition), id, pointerID, 0);
		
		//auto drag into same tile first click
		if (canInput)
		if (CYEWorldController.Get().StoryMapController == false || IsStoryMapDragging == false)
		{
			//auto drag to the same tile
			if (CYEMainConfig.Get().InputSettings.AutomaticPath && CurrentMovedSquad && DragEntries.Count <= 0 && InputController.OwningPlayer == CurrentMovedSquad.Player)
			{
				DragEntry newDragEntry = new DragEntry();
				newDragEntry.MyInputModeGame = this;
				newDragEntry.ID = id;
				newDragEntry.PointerID = pointerID;
				newDragEntry.DraggedSquad = CurrentMovedSquad;

				//we want to store dragged squads in storyMap, so skip this init !
				if ((CYEWorldController.Get().StoryMapController == null && CYEWorldController.Get().ShowDragPathInBattle) 
					|| (CYEMainConfig.Get().InputSettings.CanDragStoryMap == false && CYEMainConfig.Get().InputSettings.ShowSquadPathInStoryMap))
				{
					GameObject lineDrawerSquad = null;
					if (CYEPoolManager.Get ())
						lineDrawerSquad = CYEPoolManager.Get ().Pull (CYEPoolManager.ObjectType.SQUAD_LINE_DRAWER, CurrentMovedSquad.Player);
					if (lineDrawerSquad)
						newDragEntry.DraggedSquadLineDrawer = lineDrawerSquad.GetComponent<CYELineDrawer> ();
				}

				newDragEntry.Path.Add(CurrentMovedSquad.transform.position);
				newDragEntry.wasSomeDrag = false;
				newDragEntry.WasDragThroughSquad = false;
				newDragEntry.wasSomeScreenDrag = false;
				newDragEntry.LastDragPos = CurrentMovedSquad.transform.position;
				newDragEntry.DragTimer = 0.0f;
				newDragEntry.SquadMoveTimer = 0.0f;
				newDragEntry.DraggedSquad.UpdateHPSum();
				newDragEntry.PeopleToSend = Mathf.Min(10, newDragEntry.DraggedSquad.PeopleHPSumValue + newDragEntry.DraggedSquad.InactivePeopleHPSumValue);
				newDragEntry.CurrentPersonMovePeriod = CYEMainConfig.Get().InputSettings.PersonMovePeriod;
				if (newDragEntry.LabelFlag == null)
				{
					newDragEntry.LabelFlag = newDragEntry.SpawnMoveFlag();
					if (newDragEntry.LabelFlag)
						newDragEntry.LabelFlag.transform.position = newDragEntry.DraggedSquad.transform.position;
				}
				CYESquadSmoothCountController smoothController = null;
				if (newDragEntry.DraggedSquad.Player == CYE_PLAYER.PLAYER1 && CYEWorldController.Get().SquadSmoothCountControllerForPlayer1)
				{
					smoothController = CYEWorldController.Get().SquadSmoothCountControllerForPlayer1;
				}
				else if  (newDragEntry.DraggedSquad.Player == CYE_PLAYER.PLAYER2 && CYEWorldController.Get().SquadSmoothCountControllerForPlayer2)
				{
					smoothController = CYEWorldController.Get().SquadSmoothCountControllerForPlayer2;
				}
				if (smoothController)
				{
					newDragEntry.LabelFlag.transform.position += smoothController.FlagPosOffset;
				}
				foreach (SpriteRenderer sr in newDragEntry.LabelFlag.transform.GetChild(0).GetComponentsInChildren<SpriteRenderer>())
				{
					sr.sortingLayerName = "Over";
				}
				foreach (MeshRenderer meshRenderer in newDragEntry.LabelFlag.transform.GetChild(0).GetComponentsInChildren<MeshRenderer>())
				{
					meshRenderer.sortingLayerName = "Over3";
				}
				foreach (Canvas canvas in newDragEntry.LabelFlag.transform.GetChild(0).GetComponentsInChildren<Canvas>())
				{
					canvas.sortingLayerName = "Over3";
				}
				newDragEntry.LabelFlag.transform.parent = InputController.transform;
				newDragEntry.TextElements = newDragEntry.LabelFlag.GetComponentsInChildren<Text>();
				SetLabelFlagVisible(false, newDragEntry);

				newDragEntry.LastDragWorldPosAfterDrag = Camera.main.WorldToScreenPoint(dragPosition);
			    newDragEntry.ScreenLastDragPos = newDragEntry.LastDragWorldPosAfterDrag;
				newDragEntry.SquadCountButtonsParentObject = new GameObject("SquadCountButtonsParent"+InputController.OwningPlayer.ToString());
				newDragEntry.SquadCountButtonsParentObject.transform.SetParent(UIObject.transform, false);
				newDragEntry.SquadCountButtonsParentObject.transform.SetAsFirstSibling();
				DragEntries.Add(newDragEntry);
				// Counted as already ended so this entry does not flag a drag back over the squad.
				WasDragEnd = true;

				StartPosition = dragPosition;
			}
		}
		// Shared static that StartDragStoryMap compares with StartPosition.
		CurrentPosition = dragPosition;
		
		for (int curIndex = 0; curIndex < DragEntries.Count; curIndex ++)
		{
			if (DragEntries[curIndex].ID == id)
	        {
	            var entry = DragEntries[curIndex];
	            entry.Position = dragPosition;
	            // Publishes the dragged squad per player, indexed by the player enum value.
	            if (entry.DraggedSquad)
	                CYEWorldController.Get().CurrentControlledSquadForPlayer[(int)entry.DraggedSquad.Player] = entry.DraggedSquad;

				//do not recalc from short recalc from short press
				if (CYEMainConfig.Get().InputSettings.RadialMenuSmoothNumberSetting && entry.Path.Count > 0 && entry.SquadCountButtonsParentObject
					&& entry.SquadCountButtonsParentObject.transform.childCount > 0 
					&& entry.SquadCountButtonsParentObject.transform.GetChild(0).GetComponent<CYESquadSmoothCountController>())
				{
					// Smooth panel rebuild: when the recalculated limit differs from the one the
					// panel was built with, the panel is rebuilt in place, keeping its needle
					// state, hover and pressed button.
					Vector3 spawnPosition = entry.Path[entry.Path.Count-1];

					float maxPossibleSendFromPlayerPerspective = RecalculatePeopleToSend(entry);

	                CYESquadSmoothCountController theCountController = entry.SquadCountButtonsParentObject.transform.GetChild(0).GetComponent<CYESquadSmoothCountController>();
					if (theCountController && maxPossibleSendFromPlayerPerspective != theCountController.OriginalPeopleToSend)
					{
	                    var presetsToSend = CYESquadSmoothCountController.CreateNewListOfCounts(maxPossibleSendFromPlayerPerspective);

						//save current needle position and pressed button props
						CYESquadCountButtonController currPressedButton = theCountController.CurrentPressedButton;
						// The hover index is kept only when no button is pressed; the scan runs
						// backwards, so the highest hovered index wins.
						int currHoveredButtonIndex = -1;
						if (currPressedButton)
						{
							currPressedButton.transform.SetParent(theCountController.transform, true);
						}
						else
						{
							for(int i = theCountController.listOfButtons.Count - 1; i >= 0; i --)
							{
								if (theCountController.listOfButtons[i].isHover)
								{
									currHoveredButtonIndex = i;
									break;
								}
							}
						}
						
						//save old results
						float oldSmoothPeopleToSend = theCountController.SmoothPeopleToSend;
						// The saved smooth state is written back both before and after Ini, so
						// whatever Ini resets it to is replaced.
						float oldTimeFromLastSmooth = theCountController.TimeFromLastSmooth;
						Vector3 oldLastDragPostitionBeforeSmooth = theCountController.LastDragPostitionBeforeSmooth;
						int		oldSmoothControllTouchFingerID = theCountController.SmoothControllTouchFingerID;
						bool	oldIsPanelHover = theCountController.IsPanelHover;

	                    //end of save current needle position and pressed button props

	                    //make gameObjects child of single parent
	                    if (theCountController.PredefinedListOfButtons.Count > 0)
	                    {
	                        // Predefined buttons are parked under the controller and hidden rather
	                        // than destroyed, so they survive the clean-up of the parent's other
	                        // children.
	                        foreach (var btn in theCountController.PredefinedListOfButtons)
	                        {
	                            if (btn)
	                            {
	                                btn.transform.SetParent(theCountController.transform, true);
	                                btn.gameObject.SetActive(false); // optional
	                            }
	                        }
	                    }
	                    // just destroy at the moment. It can be better to reuse when only res change not counter etc (kind of O(1) depends of max res change)
	                    foreach (Transform child in entry.SquadCountButtonsParentObject.transform)
	                    {
	                        // Everything under the parent except the controller itself is
	                        // destroyed.
	                        if (child.gameObject == theCountController.gameObject)
	                            continue;
	                        GameObject.Destroy(child.gameObject);
	                    }
	                    if (maxPossibleSendFromPlayerPerspective > 1.0f && CYEMainConfig.Get().InputSettings.RadialMenuSmoothNumberSetting && (CYEWorldController.Get().StoryMapController == null))
						{
	                        
							CYESquadSmoothCountController spawnedController = theCountController;

							spawnedController.SmoothPeopleToSend = oldSmoothPeopleToSend;
							spawnedController.TimeFromLastSmooth = oldTimeFromLastSmooth;
							spawnedController.LastDragPostitionBeforeSmooth = oldLastDragPostitionBeforeSmooth;
							spawnedController.SmoothControllTouchFingerID = oldSmoothControllTouchFingerID;
	                         theCountController.IsPanelHover = oldIsPanelHover;

	                                //create new
	                                spawnedController.Ini(this, entry, spawnPosition,
                                   maxPossibleSendFromPlayerPerspective, entry.SquadCountButtonsParentObject.transform, false);

							//return old props to new gameObject
							spawnedController.SmoothPeopleToSend = oldSmoothPeopleToSend;
							spawnedController.TimeFromLastSmooth = oldTimeFromLastSmooth;
							spawnedController.LastDragPostitionBeforeSmooth = oldLastDragPostitionBeforeSmooth;
							spawnedController.SmoothControllTouchFingerID = oldSmoothControllTouchFingerID;
                            theCountController.IsPanelHover = oldIsPanelHover;
	
	                        //restore the isHover parametr for not being stuck on button loosing hover state on else side !
	                        if (currHoveredButtonIndex >= 0 && currHoveredButtonIndex < theCountController.listOfButtons.Count)
								theCountController.listOfButtons[currHoveredButtonIndex].isHover = true;
							
							//restore pressed button position
							if ((currPressedButton) && (theCountController.PredefinedListOfButtons.Count <= 0))
							{
								spawnedController.CurrentPressedButton = currPressedButton;
								
								// The pressed button takes the slot nearest its old position, slot
								// 0 when it sits exactly on the first new button; the new button
								// in that slot is removed and the pressed one inserted in its
								// place.
								int newIndex = 1;
								if (currPressedButton.transform.position == spawnedController.listOfButtons[0].transform.position)
								{
									newIndex = 0;
								}
								else
								{								
									float closestDist = 99999;
									for (int i = 1; i < spawnedController.listOfButtons.Count; i ++)
									{
										Vector3 diff = spawnedController.listOfButtons[i].transform.position - currPressedButton.transform.position;
										float diffMag = diff.magnitude;
										if (diffMag < closestDist)
										{
											closestDist = diffMag;
											newIndex = i;
										}
									}
								}
								// A pressed button in slot 0, or one holding the old smooth count,
								// takes the new limit and its label is rewritten.
								if ((newIndex == 0) || (currPressedButton.SquadCountToSent == oldSmoothPeopleToSend))
								{
                                    currPressedButton.SquadCountToSent = maxPossibleSendFromPlayerPerspective;
                                    if (CYEMainConfig.Get().DebugSettings.CeilingDisplayedSquadCount)
                                        currPressedButton.GetComponentInChildren<Text>().text = Mathf.Ceil(maxPossibleSendFromPlayerPerspective).ToString();
                                    else
                                        currPressedButton.GetComponentInChildren<Text>().text = maxPossibleSendFromPlayerPerspective.ToString();
								}
								currPressedButton.transform.position = spawnedController.listOfButtons[newIndex].transform.position;

                                if (theCountController.PredefinedListOfButtons.Count > 0)
                                {
                                    var obj = spawnedController.listOfButtons[newIndex];
                                    obj.transform.SetParent(theCountController.transform, true);
                                    obj.gameObject.SetActive(false);
                                }
                                else
                                    GameObject.Destroy(spawnedController.listOfButtons[newIndex].gameObject);
                                spawnedController.listOfButtons.RemoveAt(newIndex);
								
								currPressedButton.transform.parent = entry.SquadCountButtonsParentObject.transform;
								// The sibling index is one above the list index because the
								// controller is the parent's first child.
								currPressedButton.transform.SetSiblingIndex(newIndex+1);
								
								spawnedController.listOfButtons.Insert(newIndex, currPressedButton);
							}

							// The needle is aimed at the pointer again after the rebuild.
							spawnedController.UpdateNeedleRotation(Camera.main.WorldToScreenPoint(dragPosition), entry.ID);
						}
						else
						{
							// A limit of one or less, or the story map, removes the panel.
							if (currPressedButton)
								GameObject.Destroy(currPressedButton);
							GameObject.Destroy(theCountController.gameObject);
						}
					}
				}
	            break;
			}
		}

		// Path building needs input permission; the panel rebuild above runs regardless.
		if (canInput == false)
			return;
		
		foreach (DragEntry entry in DragEntries)
		{
			if (entry.DraggedSquad && entry.ID == id)
			{	
				if (CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend)
				{
					// While a count choice is showing the path is frozen and the method returns.
					if (((entry.SquadCountButtonsParentObject == null) || (entry.SquadCountButtonsParentObject.transform.childCount > 0)))
						return;
				}
				
		        entry.DragTimer += Time.deltaTime;
				// The count never exceeds what the squad still has; with the radial menu it is
				// always the full total.
				entry.PeopleToSend = Mathf.Min(entry.PeopleToSend, entry.DraggedSquad.PeopleHPSumValue + entry.DraggedSquad.InactivePeopleHPSumValue);
				
				if (CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend)
				{
					entry.PeopleToSend = entry.DraggedSquad.PeopleHPSumValue + entry.DraggedSquad.InactivePeopleHPSumValue;
				}
				
				// After StartMoveDelay of rest each whole period adds one person, then the period
				// changes by the acceleration but stays at least MinPersonMovePeriod. Example:
				// period 0.2 s and timer 0.45 s → two people added, 0.05 s left.
				if (entry.DragTimer > CYEMainConfig.Get().InputSettings.StartMoveDelay)
				{
					entry.SquadMoveTimer += Time.deltaTime;
					while (entry.SquadMoveTimer >= entry.CurrentPersonMovePeriod)
					{
						entry.SquadMoveTimer -= entry.CurrentPersonMovePeriod;
						
						if (CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend == false)
						{
							entry.PeopleToSend = Mathf.Min(entry.PeopleToSend + 1, entry.DraggedSquad.PeopleHPSumValue + entry.DraggedSquad.InactivePeopleHPSumValue);
						}
					}
					
					entry.CurrentPersonMovePeriod += Time.deltaTime * CYEMainConfig.Get().InputSettings.PersonMoveAcceleration;
					entry.CurrentPersonMovePeriod = Mathf.Max(entry.CurrentPersonMovePeriod, CYEMainConfig.Get().InputSettings.MinPersonMovePeriod);
				}
				else
				{}

				Vector3 start = InputController.transform.position;
				Vector3 diff = dragPosition - entry.LastDragPos;
				Vector3 end = dragPosition;
				diff.z = 0.0f;
				// The step target lies at most one unit from the last path tile: a pointer √2 or
				// more away is replaced by a unit step toward it, which is then snapped to an
				// allowed direction and a tile.
				if (entry.Path.Count >= 1)
				{	
					start = entry.LastDragPos;
					if (diff.sqrMagnitude >= 2.0f)
						end = entry.LastDragPos + diff.normalized;
				}
				end = CYEWorldController.Get().SnapToPossibleDir(start, end);
				
				// lastDirection is the tile the next manual step would land on.
				Vector3 lastDirection = CYEWorldController.Get().SnapToEveryTile(end);

				Vector3 currDragInScreenPixels = Camera.main.WorldToScreenPoint(dragPosition);
				currDragInScreenPixels.z = entry.ScreenLastDragPos.z;
				// The screen-move threshold scales with frame time and screen width: 8 px at 30
				// fps on a 1024 px wide screen, doubled when the left mouse button is not held.
				// Example: 60 fps on 2048 px gives 8 × 0.5 × 2 = 8 px.
				bool wasScreenMove = (entry.ScreenLastDragPos - currDragInScreenPixels).magnitude > 8.0f * (Time.unscaledDeltaTime / (1.0f/30.0f)) * (Screen.width / 1024.0f);
				if (Input.GetMouseButton(0) == false)
					wasScreenMove = (entry.ScreenLastDragPos - currDragInScreenPixels).magnitude > 16.0f * (Time.unscaledDeltaTime / (1.0f/30.0f)) * (Screen.width / 1024.0f);

				Collider2D attachedCollider = entry.DraggedSquad.GetComponentInChildren<Collider2D>();
				// The drag becomes real once the pointer's tile differs from the tile under the
				// last screen position or, before that, once it leaves the squad's collider.
				if ((CYEWorldController.Get().SnapToEveryTile(Camera.main.ScreenToWorldPoint(entry.ScreenLastDragPos)) != CYEWorldController.Get().SnapToEveryTile(dragPosition))
					|| ((entry.wasSomeDrag == false) && attachedCollider && (attachedCollider.OverlapPoint(dragPosition) == false)))
				{
					// Without squad dragging in battle and with no selection, leaving the squad
					// before a real drag releases the entry with zero people.
					if ((CurrentMovedSquad == null) && (CYEWorldController.Get().CanDragSquadInBattle == false) && (entry.wasSomeDrag == false))
					{
						ReleaseSquadMove(0, entry);
						return;
					}

					entry.wasSomeDrag = true;
				}
				
				entry.wasSomeScreenDrag = false;
				Vector3 startSquadScWrldPos = Camera.main.ScreenToWorldPoint(entry.ScreenLastDragPos);
				startSquadScWrldPos.z = dragPosition.z;
				if (startSquadScWrldPos != dragPosition)
					entry.wasSomeScreenDrag = true;

				// Screen movement, or a path holding only its start point, restarts the rest
				// timers and moves the screen anchor.
				if ((wasScreenMove) || (entry.Path.Count <= 1))
				{
					entry.DragTimer = 0.0f;
					entry.SquadMoveTimer = 0.0f;
					
					//make storyMapClosestSquad null after one move
					if ((CYEMainConfig.Get().InputSettings.AutomaticPath) && (CYEWorldController.Get().CanDragSquadInBattle) && (CurrentMovedSquad) && (CurrentMovedSquad.Player == InputController.OwningPlayer)
						&& (wasScreenMove) && (lastDirection == entry.DraggedSquad.transform.position))
					{
						// With an automatic selection and squad dragging enabled, moving over the
						// squad while its drag is open marks the entry as dragged through the
						// squad, which drops the selection below.
						Collider2D attachedCollider2 = entry.DraggedSquad.GetComponentInChildren<Collider2D>();
						if ((WasDragEnd == false) && attachedCollider2 && (attachedCollider2.OverlapPoint(dragPosition)))
						{
							entry.WasDragThroughSquad = true;
						}
					}

					entry.ScreenLastDragPos = currDragInScreenPixels;
				}

				if ((entry.WasDragThroughSquad) && (CurrentMovedSquad == entry.DraggedSquad) && (CYEWorldController.Get().CanDragSquadInBattle))
				{
					CurrentMovedSquad = null;
				}

				// Grid indices of the squad's tile and the pointer's tile, compared for tap
				// detection and used as path finding ends.
				Vector2 helperIndex = CYEWorldController.Get().CalculateIndexOfPositon(entry.DraggedSquad.transform.position);
				Vector3 unsnapDragPosition = CYEWorldController.Get().SnapToEveryTile(dragPosition);
	            Vector2 helperIndex2 = CYEWorldController.Get().CalculateIndexOfPositon(unsnapDragPosition);
				// Battle only: a search from the squad's vertex fills edgeTo, every vertex is then
				// tested, and tiles left invalid and enterable are darkened and notified as
				// unachievable.
				if (CYEWorldController.Get().StoryMapController == null)
				{
					var startVertex = CYEWorldController.Get().WalkingGraph.GetVertexAt(helperIndex);
					var endVertex = CYEWorldController.Get().WalkingGraph.GetVertexAt(helperIndex);
					float[] dm;
					int[] edgeTo;
					if (CYEWorldController.Get().StoryMapController != null)
					{
						CostEvaluatorForStoryMap.Squad = entry.DraggedSquad;
						CYEWorldController.Get().WalkingGraph.FindPathInternal(startVertex, endVertex, entry.DraggedSquad.Player, out dm, out edgeTo, 1.0f, CostEvaluatorForStoryMap, 0.0f);
					}
					else
					{
						CostEvaluatorForInput.Squad = entry.DraggedSquad;
						CYEWorldController.Get().WalkingGraph.FindPathInternal(startVertex, endVertex, entry.DraggedSquad.Player, out dm, out edgeTo, 1.0f, CostEvaluatorForInput, 0.0f);
					}

					var size = CYEWorldController.Get().WalkingGraph.GetSize();
					for (int i = 0; i < edgeTo.Length; ++i)
					{
						var vertex = CYEWorldController.Get().WalkingGraph.GetVertexByIndex(i);
						// Reached vertices are valid. An unreached tile other than the squad's own
						// that holds squads or a building is still valid when any of its eight
						// neighbours was reached, unless the squad cannot stand with a squad there
						// or, with two or more squads and no enemy, the squads it can stand with
						// already hold PeopleCapPerSquad while oversize sending is off. Unreached
						// empty tiles stay invalid.
						bool valid = (edgeTo[i] != -1);

						if (edgeTo[i] == -1)
						{
							if (vertex.Tile != entry.DraggedSquad.SquadTile)
							{
                                if (vertex.Tile.SquadsList.Count > 0 || vertex.Tile.BuildingOnTile != null)
								{
                                    valid = false;
									for (int k = -1; k < 2; ++k)
									{
										for (int l = -1; l < 2; ++l)
										{
											if (k == 0 && l == 0)
												continue;
											var neighborCoord = new Vector2(vertex.Index2D.x + k, vertex.Index2D.y + l);
											if (neighborCoord.x < 0 || neighborCoord.x >= size.x)
												continue;
											if (neighborCoord.y < 0 || neighborCoord.y >= size.y)
												continue;
											var neighborVertex = CYEWorldController.Get().WalkingGraph.GetVertexAt(neighborCoord);
											if (edgeTo[neighborVertex.Index] != -1)
											{
												valid = true;
												// Setting k and l to 2 ends both loops.
												k = 2;
												l = 2;
												break;
											}
										}
									}

									//check if this tile can stand with this squad
									foreach (var vertexSquad in vertex.Tile.SquadsList)
									{
										if (!entry.DraggedSquad.CanStandWithOtherSquad(vertexSquad))
										{
											valid = false;
											break;
										}
									}

									// Check if this tile's squads have the top amount of possible people - do not let the player try to fight the impossible!
									// If so - assume the enemy won't be able to process the added people
									if (valid && vertex.Tile.SquadsList.Count >= 2)
									{
										float totalEnemySquadedPeople = 0;
										bool foundEnemySquad = false;
										foreach (var vertexSquad in vertex.Tile.SquadsList)
										{
											// If found own squad, that means the squad will stand in the nested squads!
											if (entry.DraggedSquad.CanStandWithOtherSquad(vertexSquad))
											{
												totalEnemySquadedPeople += vertexSquad.InactivePeopleHPSumValue + vertexSquad.PeopleHPSumValue;
											}

											if (vertexSquad.Player != entry.DraggedSquad.Player && vertexSquad.Player != CYE_PLAYER.NONE || vertexSquad.Player == CYE_PLAYER.NONE && vertexSquad.ThisIsDragon)
											{
												foundEnemySquad = true;
											}
										}
										if (foundEnemySquad == false && totalEnemySquadedPeople >= CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad && CYEMainConfig.Get().InputSettings.CanSendOversizePeopleCount == false)
										{
											valid = false;
										}
									}
                                }
							}
						}

						if (valid == false && vertex.Tile.Enterable)
						{
							vertex.Tile.DestTileBlackout = CYETileSubsidenceController.Get().UnachievableTileDarkening;
							vertex.Tile.NotifyIsUnachievable();
						}
					}
				}
				
				// With a selection and no real drag yet, the flag stays hidden and nothing else
				// happens.
				if (CurrentMovedSquad && entry.wasSomeDrag == false)
				{
					SetLabelFlagVisible(false, entry);
					return;
				}
				{					
					//predict path (story map only ?)
					if ((CYEMainConfig.Get().InputSettings.AutomaticPath) && (CurrentMovedSquad) && (CurrentMovedSquad.Player == InputController.OwningPlayer))
	                {
						// Automatic path: the route is recomputed by FindPath from the squad to
						// the pointer, except for taps on the squad's own or an unenterable tile,
						// when the pointer's tile is unchanged (apart from about every half second
						// of drag time), and on the story map when the path already ends there.
						bool storyMapCanCreateNewPath = true; // gets true if drag from old path is stopped 

						//for do not recoupute on tap tap
						if (entry.Path.Count <= 1 && ((helperIndex == helperIndex2) || (CYEWorldController.Get().GetTileAtIndex((int)helperIndex2.x, (int)helperIndex2.y).Enterable == false)))
						{
							storyMapCanCreateNewPath = false;
						}
						if (storyMapCanCreateNewPath)
						{
							// True near each multiple of 0.5 s of DragTimer, within about two
							// frames. Example: dt 0.016 and DragTimer 0.49 → |1 − 0.98| = 0.02 ≤
							// 0.032, true; at 0.3 the gap is 0.4, false.
							bool timeIsTooLow = Mathf.Abs(Mathf.Ceil(entry.DragTimer * 2.0f) - entry.DragTimer * 2.0f) <= Time.deltaTime * 1.01f * 2;
							if ((unsnapDragPosition == entry.LastDragPos) && (timeIsTooLow == false))
								storyMapCanCreateNewPath = false;
						}

						if (storyMapCanCreateNewPath && (CYEWorldController.Get().StoryMapController) )
						{
							if ((entry.Path.Count > 0) && (entry.LabelFlag) && (CYEWorldController.Get().SnapToEveryTile(entry.Path[entry.Path.Count-1]) == CYEWorldController.Get().SnapToEveryTile(unsnapDragPosition)))
								storyMapCanCreateNewPath = false;
						}
						
						if (storyMapCanCreateNewPath)
						{						
							// The path is rebuilt from the squad's position, and LastDragPos
							// becomes the pointer's tile.
							int onStartPathSize = entry.Path.Count;
							
							//drag on new tile !
							entry.Path.Clear();
							entry.Path.Add(entry.DraggedSquad.transform.position);
							entry.LastDragPos = unsnapDragPosition;
							
							if (entry.wasSomeScreenDrag)
								entry.LastDragWorldPosAfterDrag = dragPosition;
		
							List<CYEPathVertex> path;
							if (CYEWorldController.Get().StoryMapController != null)
							{
								CostEvaluatorForStoryMap.Squad = entry.DraggedSquad;
								// The evaluator's Squad is set first because the static evaluators
								// are shared.
								path = CYEWorldController.Get().WalkingGraph.FindPath(helperIndex, helperIndex2, entry.DraggedSquad.Player, 1.0f, CostEvaluatorForStoryMap);
							}
							else
							{
								CostEvaluatorForInput.Squad = entry.DraggedSquad;
		                        path = CYEWorldController.Get().WalkingGraph.FindPath(helperIndex, helperIndex2, entry.DraggedSquad.Player, 1.0f, CostEvaluatorForInput);
							}

		                    if (path != null)
		                    {
			                    for(int i = 0; i < path.Count; ++i)
			                    {
			                        CYEPathVertex vertex = path[i];
			                        // Vertex positions take the squad's z, matching the first path
			                        // point.
			                        vertex.Vertex.Position.z = entry.DraggedSquad.transform.position.z;
			                        if (entry.Path.Contains(vertex.Vertex.Position) == false)
			                        {
	                                    // A vertex is appended unless a stationary squad there
	                                    // cannot share with the dragged one or the story map
	                                    // forbids entering it from the previous point; the first
	                                    // refused vertex ends the path.
	                                    bool valid = true;

	                                    if (vertex.Vertex.Tile.SquadsList != null && vertex.Vertex.Tile.SquadsList.Count > 0)
                                        {
	                                        foreach (var sq in vertex.Vertex.Tile.SquadsList)
	                                        {
                                                if (!sq.IsDuringMovement && !entry.DraggedSquad.CanStandWithOtherSquad(sq))
	                                            {
	                                                valid = false;
	                                                break;
	                                            }
	                                        }
                                        }

	                                    if (CYEWorldController.Get().StoryMapController)
	                                    {
	                                        CYETileController prevTile = entry.DraggedSquad.SquadTile;

	                                        if (entry.Path.Count > 0)
	                                            prevTile = CYEWorldController.Get().GetTileControllerAt(entry.Path[entry.Path.Count - 1]);

	                                        if (CYEWorldController.Get().StoryMapController.CanEnterTile(prevTile, vertex.Vertex.Tile, entry.DraggedSquad) == false)
	                                            valid = false;
	                                    }

					                    if (valid)
	                                        entry.Path.Add(vertex.Vertex.Position);
	                                    else
	                                        break;

	                                    // After appending a tile with squads, or an active story
	                                    // battle that unlocks an area and belongs to another
	                                    // player, the path ends there. Own same-type squads not in
	                                    // combat, squads without people, and moving ownerless
	                                    // squads not in combat let it continue.
	                                    if (((vertex.Vertex.Tile.SquadsList != null) && (vertex.Vertex.Tile.SquadsList.Count > 0)) ||
	                                        ((vertex.Vertex.Tile.StoryBattleOnTile) && (vertex.Vertex.Tile.StoryBattleOnTile.isActiveAndEnabled) && (vertex.Vertex.Tile.StoryBattleOnTile.StoryAreaToUnlock) && (vertex.Vertex.Tile.Player != entry.DraggedSquad.Player)))
	                                    {
	                                        bool breakTile = true;

	                                        if (!(vertex.Vertex.Tile.StoryBattleOnTile) || !vertex.Vertex.Tile.StoryBattleOnTile.isActiveAndEnabled)
	                                        {
	                                            if (vertex.Vertex.Tile.SquadsList != null)
	                                            {
	                                                breakTile = false;
	                                                foreach (var sq in vertex.Vertex.Tile.SquadsList)
	                                                {
	                                                    if (sq.People.Count > 0)
	                                                    {
	                                                        // moving neutral squads do not block the path
	                                                        if ((sq.Player == CYE_PLAYER.NONE) && 
	                                                            (sq.IsDuringMovement) && (sq.MovementPath.Count > 0) && (sq.IsDuringCombat == false))
	                                                        {
	                                                        }
	                                                        else if (sq.IsDuringCombat || (sq.Player != entry.DraggedSquad.Player) || (sq.SquadType != entry.DraggedSquad.SquadType))
	                                                        {
	                                                            breakTile = true;
	                                                            break;
	                                                        }
	                                                    }
	                                                }
	                                            }
	                                        }

	                                        if (breakTile)
	                                            break;
	                                    }
			                        }
		                        }
		                    }

		                    //end recalc path

		                    //draw line
		                    if (entry.DraggedSquadLineDrawer)
		                    {
		                        // The line drawer gets the whole path each time, every point
		                        // marked correct.
		                        ArrayList vertices = new ArrayList();
		                        
		                        for(int entryIndex = 0; entryIndex < entry.Path.Count; ++entryIndex)
		                        {
		                            CYELineDrawer.PathVertex pv = new CYELineDrawer.PathVertex();
		                            pv.Position = entry.Path[entryIndex];
		                            pv.Correct = true;
		                            vertices.Add(pv);
		                        }
		                        
		                        entry.DraggedSquadLineDrawer.SetPath(vertices);
		                    }
		                    
		                    //flag stuff
	                        if ((onStartPathSize > 1) != (entry.Path.Count > 1))
	                        {
	                            SetLabelFlagVisible(entry.Path.Count > 1, entry);
	                        }

		                    //auto deselect in battle field
		                    if ((entry.Path.Count > 1) && (entry.wasSomeDrag) && (isPointerDown) && CYEWorldController.Get().CanDragSquadInBattle)
		                    {
		                        CurrentMovedSquad = null;
		                    }
		                }
		                
		                else
		                {
	                        SetLabelFlagVisible(entry.Path.Count > 1, entry);
	                    }

						// Without a recompute the flag is not updated this frame.
						if (storyMapCanCreateNewPath == false)
							return;
					}
					else if (entry.wasSomeDrag && entry.LastDragPos != lastDirection)
					{
						// Manual path: acts only once the stepped point lies within 0.45 of its
						// snapped tile, and resets the count and period for the new step.
						Vector3 diffForFast = lastDirection - end;
						if (diffForFast.magnitude < 0.45f)
						{
							Vector3 oldLastPos = entry.LastDragPos;
							entry.LastDragPos = lastDirection;
			                if (CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend == false)
			                {
			                	// Each step resets the count: up to 10 without the radial menu,
			                	// the full total, at least 1, with it.
			                	entry.PeopleToSend = Mathf.Min(10, entry.DraggedSquad.PeopleHPSumValue + entry.DraggedSquad.InactivePeopleHPSumValue);
			                }
			                else
			            	{
			            		entry.PeopleToSend = Mathf.Max(1, entry.DraggedSquad.PeopleHPSumValue + entry.DraggedSquad.InactivePeopleHPSumValue);
			            	}
		                	entry.CurrentPersonMovePeriod = CYEMainConfig.Get().InputSettings.PersonMovePeriod;
			                
		            		int onStartPathSize = entry.Path.Count;
							// Moving onto the tile before last backtracks by removing the last
							// point; a new tile is added only when it is not already in the path.
							// Example: path A, B, C and the pointer back on B leaves A, B.
							if ((entry.Path.Count < 2) || (entry.Path[entry.Path.Count-2].Equals(lastDirection) == false))
							{
			                	if (entry.Path.Contains(lastDirection) == false)
								{
				                    CYETileController nextTile = CYEWorldController.Get().GetTileControllerAt(lastDirection);
									List<CYESquadController> nextSquad = nextTile.SquadsList;

				                    bool squadIsOnPath = false;
									bool anyHumanSquadOnPath = false;
				                    
				                    bool nextSquadStandWithCurrent = true;
									
									// Blocker scan over the path after its start, skipped for
									// dragon bosses: an enemy story battle tile, a lone squad of
									// another player, any other squad when CanMoveTroughSameType
									// is off, or a combat tile with several squads stops further
									// steps.
									if ((entry.Path.Count > 1) && (entry.DraggedSquad.GetComponent<CYESquadDragonBoss>() == null))
									{
										for (int i = 1; i < entry.Path.Count; ++i)
										{
											Vector3 tilePos = entry.Path[i];
	
											// tile not hold a squad on story map -- skip that!!!
											if (CYEWorldController.Get().StoryMapController && tilePos != entry.DraggedSquad.transform.position)
											{
												CYETileController curTile2 = CYEWorldController.Get().GetTileControllerAt(tilePos);
												if ((curTile2.StoryBattleOnTile) && curTile2.StoryBattleOnTile.isActiveAndEnabled && (curTile2.Player != entry.DraggedSquad.Player))
												{
													squadIsOnPath = true;
													break;
												}
											}


											List<CYESquadController> squad2 = CYEWorldController.Get().GetSquadAt(tilePos, false);
											if (squad2 != null)
											{
												if ((squad2.Count > 1) && (squad2[0] != null) && (squad2[0].IsDuringCombat))
													anyHumanSquadOnPath = true;

												if ((squad2.Count == 1) && (squad2[0] != null) && (squad2[0].Player != entry.DraggedSquad.Player))
													squadIsOnPath = true;

												if (CYEMainConfig.Get().InputSettings.CanMoveTroughSameType == false)
												{
													foreach (CYESquadController curSquad in squad2)
													{
														if (curSquad != entry.DraggedSquad)
														{
															squadIsOnPath = true;
	                                                        break;
														}
													}
												}
											}

											if (squadIsOnPath)
											{
												break;
											}
										}
									}
			                   		
									// The next tile must hold only squads the dragged one can
									// stand with.
									if (squadIsOnPath == false)
									{
										foreach (CYESquadController curSquad in nextSquad)
										{
											if (entry.DraggedSquad.CanStandWithOtherSquad(curSquad) == false)
											{
												nextSquadStandWithCurrent = false;
												break;
											}
										}
									}


				                    //check target tile from storymap system
	                                if (CYEWorldController.Get().StoryMapController)
										{
	                                    
	                            		CYETileController prevTile = entry.DraggedSquad.SquadTile;

	                                    if (entry.Path.Count > 0)
	                                        prevTile = CYEWorldController.Get().GetTileControllerAt(entry.Path[entry.Path.Count - 1]);

	                                    if (CYEWorldController.Get().StoryMapController.CanEnterTile(prevTile, nextTile, entry.DraggedSquad) == false)
	                                            nextSquadStandWithCurrent = false;
	                                }



	                                
	                                // Battle paths are capped at MaxPathLenght points, story map
	                                // paths are not; a refused step restores LastDragPos so it is
	                                // tried again next frame.
	                                if ((CYEWorldController.Get().StoryMapController) || (entry.Path.Count < CYEMainConfig.Get().InputSettings.MaxPathLenght))
	                                {
										if ((nextTile.Enterable) && (anyHumanSquadOnPath == false) && (squadIsOnPath == false) && (nextSquadStandWithCurrent))
										{
				                            entry.Path.Add(lastDirection);
				                            if (entry.DraggedSquad.CanEnterTile(entry.Path[entry.Path.Count-2], entry.Path[entry.Path.Count-1]))
				                            {}
				                        }
				                        else
				                        {
				                            entry.LastDragPos = oldLastPos;
				                        }
				                    }
				                    else
				                    {
				                    	entry.LastDragPos = oldLastPos;
				                    }
								}
		                        else
		                        {
		                            entry.LastDragPos = oldLastPos;
		                        }

		                    }
		                    else
		                    {
				                entry.Path.RemoveAt(entry.Path.Count-1);
				            }

							//draw line
			                if (entry.DraggedSquadLineDrawer)
			                {
			                    ArrayList vertices = new ArrayList();
			                    
			                    for(int entryIndex = 0; entryIndex < entry.Path.Count; ++entryIndex)
			                    {
			                        CYELineDrawer.PathVertex pv = new CYELineDrawer.PathVertex();
			                        pv.Position = entry.Path[entryIndex];
									pv.Correct = true;
			                        vertices.Add(pv);
			                    }
			                    
			                    entry.DraggedSquadLineDrawer.SetPath(vertices);
			                }
			                
			                //flag stuff
		                    if ((onStartPathSize > 1) != (entry.Path.Count > 1))
		                    {
		                        SetLabelFlagVisible(entry.Path.Count > 1, entry);
		                    }
						}
					}
				}

				// The flag follows the path end and the count after any change.
				if (entry.LabelFlag)
				{
					UpdateFlag(entry);
				}
			}
		}
	}
	/// <summary>
	/// Per-frame radial menu step: aims every smooth count needle at the pointer and, without
	/// tap-tap, watches this pointer's entries. Moving away from the shown buttons removes them and
	/// resumes path building; resting past StartMoveDelay ends the drag through OnDragAttemptEnd,
	/// which shows the buttons.
	/// </summary>
	protected virtual void UpdateRadialMenu(Vector3 screenPosition, int id, bool isPad = false)
	{
		if (CYEWorldController.Get() == null)
			return;

		//if paused
		if ((Time.timeScale <= 0) || (CantDoUpdates > 0))
			return;

		if ((CYEMainConfig.Get().InputSettings.SquadSmoothCountPanelPlayer1Prefab) && (CYEMainConfig.Get().InputSettings.SquadSmoothCountPanelPlayer2Prefab))
		{
			// Needles are updated only when both player prefabs are configured, walking the list
			// backwards.
			for (int i = CYEWorldController.Get().AllSquadSmoothCountControllers.Count - 1; i >= 0 ; --i)
			{
				CYESquadSmoothCountController smoothCountController = CYEWorldController.Get().AllSquadSmoothCountControllers[i];
				if (smoothCountController)
				{
					smoothCountController.UpdateNeedleRotation(screenPosition, id, isPad);
				}
			}
		}
		if (CYEMainConfig.Get().InputSettings.RadialMenuForPeopleToSend)
		{
		    for (int dragIndex = DragEntries.Count-1; dragIndex >= 0; dragIndex --)
		    {
		        DragEntry dragEntry = DragEntries[dragIndex];
		        if (dragEntry.DraggedSquad && (dragEntry.ID == id) && CYEMainConfig.Get().InputSettings.RadialMenuTapTap == false && dragEntry.Path.Count > 0)
				{
					//check if we did not click back on dragged squad
					bool wasClickOnSquad = false;
					
	                // Buttons count as touched when the pointer is within one button width of a
	                // button's position, the width serving as a radius.
	                if (dragEntry.DragTimer >= CYEMainConfig.Get().InputSettings.StartMoveDelay && dragEntry.SquadCountButtonsParentObject.transform.childCount > 0)
	                {
	                    foreach (Transform child in dragEntry.SquadCountButtonsParentObject.transform)
	                    {
	                        Vector2 shPanelRectSize = ((RectTransform)child).sizeDelta;
	                        // x and y should be the same
	                        float childRadius = shPanelRectSize.x;
	                        
	                        Vector3 diffe = child.position - screenPosition;
	                        if (diffe.magnitude <= childRadius)
	                        {
	                            wasClickOnSquad = true;
	                            break;
	                        }
	                    }
					}
					
					CYESquadCountButtonController radialButton2 = null;
					foreach (Transform buttonTransform in dragEntry.SquadCountButtonsParentObject.transform)
					{
						CYESquadCountButtonController countButton2 = buttonTransform.GetComponent<CYESquadCountButtonController>();
						if (countButton2)
						{
							radialButton2 = countButton2;
							break;
						}
					}
					// Leaving the buttons destroys them and restarts the timers, so UpdateDrag
					// extends the path again.
					if ((wasClickOnSquad == false) && (dragEntry.SquadCountButtonsParentObject.transform.childCount > 0) 
				        && (radialButton2))
				    {
				        radialButton2.DestroyAllSquadCountButtons();
						dragEntry.SquadMoveTimer = dragEntry.DragTimer = 0;
						WasDragEnd = false;
				    }
					else
					{
						//if we see multi-choice panel
						bool popupIsEmpty = dragEntry.SquadCountButtonsParentObject.transform.childCount <= 0;
						// When buttons exist but none is interactable, the first child is made
						// interactable; popupIsEmpty turns true as soon as an interactable button
						// is found.
						if (!popupIsEmpty)
						{
							foreach (Transform button in dragEntry.SquadCountButtonsParentObject.transform)
							{
								Selectable btnByHy = button.GetComponent<Selectable>();
								if (btnByHy && btnByHy.interactable)
								{
									popupIsEmpty = true;
									break;
								}
							}
						}
						if (popupIsEmpty == false)
						{
							Selectable btnByHy = dragEntry.SquadCountButtonsParentObject.transform.GetChild(0).GetComponent<Selectable>();
							if (btnByHy)
								btnByHy.interactable = true;
						}

						// Resting longer than StartMoveDelay releases at the pointer, and the
						// return stops after that entry.
						if (dragEntry.DragTimer > CYEMainConfig.Get().InputSettings.StartMoveDelay)
						{
							OnDragAttemptEnd(Camera.main.ScreenToWorldPoint(screenPosition), id, dragEntry.PointerID);
							return;
						}
					}
				}
			}			
		}

	}

    #region Interface
	/// <summary>
	/// Number of drags in progress.
	/// </summary>
	public int GetDragEntriesCount()
    {
		return DragEntries.Count;
	}

    /// <summary>
    /// First entry with this drag id, or null.
    /// </summary>
    public DragEntry GetDragEntry(int id)
    {
        foreach (DragEntry entry in DragEntries)
        {
            if (entry.ID == id)
                return entry;
        }
        return null;
    }

    public CYESquadController GetCurrentMovedSquad()
    {
        return CurrentMovedSquad;
    }

    /// <summary>
    /// Sets the selection directly, without touching any drag entry.
    /// </summary>
    public void SetCurrentMovedSquad(CYESquadController newSquad)
    {
        CurrentMovedSquad = newSquad;
    }
    /// <summary>
    /// Still the -666 sentinel until Update has seen a dragged squad of player 1.
    /// </summary>
    public Vector3 MyLastP1SquadPosition
    {
        get { return LastP1SquadPosition; }
    }

    public Vector3 MyLastP2SquadPosition
    {
        get { return LastP2SquadPosition; }
    }
    #endregion
}
