/*
 * Runs the almanach panel: it opens and closes the panel, pauses the game while the panel is open,
 * and rebuilds the panel's contents from the hints that CYEMainAlmanachController groups by
 * category. ShowAlmanach picks a target hint or category and clears WasRebuildContent. Update then
 * calls Rebuild every frame, but Rebuild only does work once after each such reset. Each rebuild
 * destroys the old category buttons, sub-page buttons and hint pages and clones new ones from
 * inactive template objects. Rebuild also sets WasViewed and IsFresh on hints, and OnCloseClick
 * later clears IsFresh on every hint that was viewed. Between rebuilds, Update turns pad LB/RB
 * presses into clicks on the sub-page buttons, and LateUpdate scrolls the content to the first
 * hint page that still shows its exclamation mark.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class CYEAlmanachUI : MonoBehaviour 
{
	/// <summary>
	/// Shown and hidden through CYEActivationAnimation; Rebuild does nothing while this panel is
	/// inactive.
	/// </summary>
	public GameObject 			AlmanachPanel;
	public GameObject 			CategoryContainer;
	/// <summary>
	/// Template for the category buttons: Awake deactivates it, Rebuild clones it once per listed
	/// category, and the cleanup loop never destroys it.
	/// </summary>
	public GameObject 			CategoryButtonPrefab;
	/// <summary>
	/// The button of CurrentCategory from the latest rebuild; its animator gets KeepHighlighted set
	/// so it stays visually selected.
	/// </summary>
	Button						CurrentCategoryButton;
	public GameObject 			IconsContainer;
	public GameObject 			IconPrefab;
	/// <summary>
	/// Turned on only when a rebuild creates more than one sub-page button, which is also when pad
	/// LB/RB cycling has something to move between.
	/// </summary>
	public GameObject 			SubPagesPadIcons;
	public GameObject 			SubPagesContainer;
	/// <summary>
	/// The chosen sub-page button is moved here, out of SubPagesContainer, at the end of each
	/// rebuild.
	/// </summary>
	public GameObject 			ActiveSubPagesContainer;
	/// <summary>
	/// Both sub-page templates are deactivated in Start rather than Awake; they live inside the
	/// sub-page containers, so the cleanup loops exclude them by identity.
	/// </summary>
	public GameObject 			SubPageActiveButtonPrefab;
	public GameObject 			SubPageInactiveButtonPrefab;
	public GameObject 			HintsContainer;
	public GameObject 			PageTitePrefab;
	public GameObject 			StandardHintPrefab;
	public GameObject 			ProfessionDescriptionPrefab;
	public GameObject 			BossDescriptionPrefab;
    /// <summary>
    /// MainPageContainer is not read or written anywhere in this class.
    /// </summary>
    public GameObject MainPageContainer;
	/// <summary>
	/// LateUpdate moves this view's content to the first hint page whose exclamation mark is still
	/// shown.
	/// </summary>
	public ScrollRect 			ContentScrollView;
	public Scrollbar			ContentScrollbar;
	/// <summary>
	/// Update keeps this separator's active state matching AlmanachButton's.
	/// </summary>
	public GameObject			SeparatorBeforeButton;
	/// <summary>
	/// Start hides this button outside the Archetype scene when no hints are available; while it is
	/// hidden, ShowAlmanach refuses to open without a target ID.
	/// </summary>
	public GameObject			AlmanachButton;
	/// <summary>
	/// Update shows this mark when the controller reports fresh hints, and Rebuild hides it again
	/// and clears that flag.
	/// </summary>
	public GameObject 			ExclamationMarkObject;
	/// <summary>
	/// Set by Rebuild to the first standard hint page that keeps its exclamation mark; LateUpdate
	/// consumes it on the same frame and clears it, so the scroll happens once per rebuild.
	/// </summary>
	GameObject					FirstExclamationItem;

	/// <summary>
	/// When null, Rebuild falls back to the first category that passes its visibility filter.
	/// </summary>
	CYEMainAlmanachController.HintsByCategory	CurrentCategory;
	/// <summary>
	/// When null, the whole category is shown, unless the category has exactly one visible hint
	/// with an icon, in which case Rebuild selects that hint.
	/// </summary>
	CYEAlmanachHint				CurrentHint;

	[HideInInspector]
	public bool 				IsArchetypeScene;

	/// <summary>
	/// False means the next Rebuild call repopulates the panel. Rebuild sets it to true;
	/// ShowAlmanach and OnCloseClick set it back to false.
	/// </summary>
	bool						WasRebuildContent;
	/// <summary>
	/// Sub-page buttons in the order Rebuild created them; pad cycling walks this list and wraps at
	/// both ends.
	/// </summary>
	List<CYEAlmanachButton>		SubPageButtons = new List<CYEAlmanachButton>();

	void Awake()
	{
		// CYEStoryMapUI.Get() can return nothing in scenes without a story map, hence the check
		// before reading its name.
		if (CYEStoryMapUI.Get () && CYEStoryMapUI.Get ().name.Contains ("Archetype")) 
		{
			IsArchetypeScene = true;
		}

		// The templates sit inside the content containers and must not be visible themselves; only
		// their active clones are shown.
		CategoryButtonPrefab.SetActive(false);
		IconPrefab.SetActive(false);
		PageTitePrefab.SetActive(false);
		StandardHintPrefab.SetActive(false);
		ProfessionDescriptionPrefab.SetActive(false);
		BossDescriptionPrefab.SetActive(false);
	}

	void Start()
	{
		// Outside the Archetype scene, a count of zero or less hides the entry button for the
		// whole scene.
		if (!IsArchetypeScene && CYEMainAlmanachController.Get ().AvailableHintsToShow <= 0) 
		{
			AlmanachButton.SetActive(false);
		}

		SubPageActiveButtonPrefab.SetActive(false);
		SubPageInactiveButtonPrefab.SetActive(false);
	}

	static CYEAlmanachUI 		m_Instance = null;
	/// <summary>
	/// Lazily finds the scene's instance and caches it. Unity's overloaded null test also treats a
	/// destroyed instance as null, which triggers a new search; if no instance exists the result is
	/// null.
	/// </summary>
	public static CYEAlmanachUI Get()
	{
		if (m_Instance == null) 
		{
			m_Instance = (CYEAlmanachUI)FindObjectOfType(typeof(CYEAlmanachUI));
		}
		
		return m_Instance;
	}

	public void OnCloseClick()
	{
		// Hints that Rebuild marked as viewed stop being fresh only now, at close. Their
		// exclamation marks therefore stay visible for the rest of the session in which they were
		// first seen. Hints whose state is null or has an empty NameID are left alone.
		for (int i = 0; i < CYEMainAlmanachController.Get ().AllAlmanachHints.Count; i++) 
		{
			CYEAlmanachHint hint = CYEMainAlmanachController.Get ().AllAlmanachHints [i];
			if (hint.WasViewed) 
			{
				if (hint.AlmanachHintState != null && hint.AlmanachHintState.NameID.Length > 0) 
				{
					hint.AlmanachHintState.IsFresh = false;
				}
			}
		}

		// Clearing the selection means the next ShowAlmanach without a target starts again from
		// the first category.
		WasRebuildContent = false;
		CurrentHint = null;
		CurrentCategory = null;
		// Only one menu is told to hide: the in-game UI takes precedence, and the story map is
		// used only when there is no in-game UI. ShowAlmanach, by contrast, notifies both.
		if (CYEIngameUI.Get()) 
		{
			CYEIngameUI.Get().OnIngameMenuHide();
		}
		else if (CYEStoryMapUI.Get()) 
		{
			CYEStoryMapUI.Get().OnInStoryMapMenuHide();
		}

		SetAlmanachPanelActive(false);
		SetGamePanelActive(true);
	}

	public bool IsGamePanelActive()
	{
		// Unlike SetGamePanelActive's callers on close, this checks the story map first; it
		// returns false when neither UI exists.
		if (CYEStoryMapUI.Get ()) 
		{
			return CYEActivationAnimation.IsObjectActive (CYEStoryMapUI.Get ().GamePanel);
		}
		else if (CYEIngameUI.Get ()) 
		{
			return CYEActivationAnimation.IsObjectActive (CYEIngameUI.Get ().GamePanel);
		}

		return false;
	}

	public void SetGamePanelActive( bool value )
	{
		if (CYEStoryMapUI.Get()) 
		{
			CYEActivationAnimation.SetObjectActive (CYEStoryMapUI.Get ().GamePanel, value);
		} 
		else if (CYEIngameUI.Get()) 
		{
			CYEActivationAnimation.SetObjectActive(CYEIngameUI.Get().GamePanel, value);
		}
	}

	public bool IsAlmanachPanelActive()
	{
		return CYEActivationAnimation.IsObjectActive (AlmanachPanel);
	}

	public void SetAlmanachPanelActive( bool value )
	{
		CYEActivationAnimation.SetObjectActive (AlmanachPanel, value);
	}

	public void ShowAlmanach( string targetHintID = "" )
	{
		// Opening is refused when the button object is missing. It is also refused when the button
		// is hidden, no target ID is given and the panel is not already open. A non-empty target
		// therefore opens the panel even if the button is hidden.
		if (!AlmanachButton || (!AlmanachButton.GetActive () && targetHintID == string.Empty && !IsAlmanachPanelActive ())) 
		{
			return;
		}

		if (!AlmanachPanel) 
		{
			return;
		}

		if (CYEIngameUI.Get()) 
		{
			CYEIngameUI.Get().OnIngameMenuShow();
		}

        if (CYEStoryMapUI.Get()) 
		{
		    CYEStoryMapUI.Get().OnInStoryMapMenuShow();
		}

		SetAlmanachPanelActive(true);
		SetGamePanelActive (false);
		// Pauses scaled time. Update and LateUpdate still run at a time scale of zero, so
		// rebuilding and pad input keep working while the panel is open.
		Time.timeScale = 0f;

		CurrentHint = null;
		// An empty target resets the category, so Rebuild selects the first visible category and,
		// if nothing narrows it, shows all of that category's hints.
		if (targetHintID == string.Empty) 
		{
			CurrentCategory = null;
		}
		else
		{

			// The ID is first looked up as a hint NameID. On the first match, the category is the
			// first one whose list contains that hint. If no category contains it, CurrentCategory
			// keeps its previous value.
			foreach (var hint in CYEMainAlmanachController.Get().AllAlmanachHints) 
			{
				if (hint.NameID == targetHintID) 
				{
					CurrentHint = hint;
					foreach (var cat in CYEMainAlmanachController.Get().AlmanachHintsByCategory)
					{
						if (cat != null && cat.AlmanachHints.Contains(hint))
						{
							CurrentCategory = cat;
							break;
						}
					}
					break;
				}
			}

			// With no hint match, the ID is tried as a category NameID, and that category's fresh
			// flag is cleared. If neither lookup matches, both selections end up null and Rebuild
			// falls back to the first category.
			if (CurrentHint == null) 
			{
				CurrentCategory = null;
				foreach (var cat in CYEMainAlmanachController.Get().AlmanachHintsByCategory)
				{
					if (cat.AlmanachCategory != null && cat.AlmanachCategory.NameID == targetHintID) 
					{
						CurrentCategory = cat;
						CurrentCategory.AlmanachCategory.AreSomeFreshHints = false;
						break;
					}
				}
			}
		}

		// Forces the next Rebuild, called from Update, to repopulate the panel for the new
		// selection.
		WasRebuildContent = false;

	}

	void Update()
	{
		// Only turns the mark on. Turning it off is done by Rebuild, which clears the controller's
		// flag at the same time.
		if (CYEMainAlmanachController.Get ().AreSomeFreshHints &&
		    ExclamationMarkObject &&
		    !ExclamationMarkObject.GetActive ()) 
		{
			ExclamationMarkObject.SetActive (true);
		}

		// Cheap on most frames: Rebuild returns at once unless the panel is open and a rebuild is
		// pending.
		Rebuild();
		if (SeparatorBeforeButton) 
		{
			if (AlmanachButton.GetActive ()) 
			{
				if (!SeparatorBeforeButton.GetActive ()) 
				{
					SeparatorBeforeButton.SetActive (true);
				}
			} 
			else if (SeparatorBeforeButton.GetActive ()) 
			{
				SeparatorBeforeButton.SetActive (false);
			}
		}
		// Pad cycling needs at least two sub-page buttons, a current hint or category, and a
		// leading player whose input controller is exactly CYEPadController. A subclass fails the
		// GetType comparison.
		if (SubPageButtons.Count > 1) 
		{
			if (CurrentHint != null || CurrentCategory != null) 
			{
				var rossmanArmyCtrl = CYEWorldController.Get ().GetHumanArmyController (CYEWorldController.Get ().GetLeadingPlayer ());
				if (rossmanArmyCtrl && rossmanArmyCtrl.InputController && rossmanArmyCtrl.InputController.GetType () == typeof(CYEPadController)) 
				{	
					var controller = (CYEPadController)rossmanArmyCtrl.InputController;
					var rb = controller.GetButtonDown (CYEPadController.PAD_BUTTON.RB);
					var lb = controller.GetButtonDown (CYEPadController.PAD_BUTTON.LB);
					var tryChangeCatByBut = lb || rb;
					if (tryChangeCatByBut) 
					{
						// These defaults are always overwritten by the index search below.
						CYEAlmanachButton prevButton = SubPageButtons [SubPageButtons.Count - 1];	
						CYEAlmanachButton nextButton = SubPageButtons [1];

						// Finds the button for the current selection. With a current hint, the
						// match is a substring test of the button's TargetHintID inside the hint's
						// NameID. Without one, it is an exact match against the category's NameID.
						// If nothing matches, index ends up equal to Count.
						var index = 0;
						foreach (var but in SubPageButtons) 
						{
							if (but) 
							{
								if ((CurrentHint != null && CurrentHint.NameID.Contains (but.TargetHintID)) || 
									(CurrentHint == null && CurrentCategory != null && but.TargetHintID == CurrentCategory.AlmanachCategory.NameID)) 
								{
									Debug.Log ("but.TargetHintID " + but.TargetHintID);
									break;
								}
							}
							// Null entries are still counted, so index stays aligned with
							// positions in SubPageButtons.
							index++;
						}

						// Wraps at both ends. Example with three buttons: if the current one is at
						// index 0, next is [1] and previous wraps to [2]. With no match, index is
						// 3, so next wraps to [0] and previous is [2].
						if (index + 1 < SubPageButtons.Count) 
						{
							nextButton = SubPageButtons [index + 1];
						} 
						else
						{
							nextButton = SubPageButtons [0];
						}

						if (index - 1 >= 0) 
						{
							prevButton = SubPageButtons [index - 1];
						}
						else
						{
							prevButton = SubPageButtons [SubPageButtons.Count - 1];
						}

						CYEAlmanachButton neededObject = null;
						// If LB and RB are pressed on the same frame, LB wins.
						if (lb && prevButton) 
						{
							neededObject = prevButton;
						} else if (rb && nextButton) 
						{
							neededObject = nextButton;
						}

						if (neededObject) 
						{
							Debug.Log (neededObject.name);
							neededObject.OnClick ();
						}

					}
				}
			}
		}
	}

	void LateUpdate()
	{
		if (FirstExclamationItem) 
		{
			// Forces the layout pass so the freshly built items have their final positions before
			// one of them is read.
			Canvas.ForceUpdateCanvases ();
			// Moves the content vertically by the item's absolute local y. Example: an item at
			// local y -420 sets the content's anchored y to 420, keeping the current x.
			ContentScrollView.content.anchoredPosition = new Vector2(ContentScrollView.content.anchoredPosition.x,  Mathf.Abs( FirstExclamationItem.transform.localPosition.y));
			FirstExclamationItem = null;
		}
	}
	
	public void Rebuild()
	{
		if (IsAlmanachPanelActive () && !WasRebuildContent) 
		{
			// The old buttons are destroyed below, so the selected object's name is kept in order
			// to select the category button with the same name again. Only category buttons are
			// reselected this way.
			var previousSelectedGameObject = EventSystem.current.currentSelectedGameObject;
			var previousSelectedName = string.Empty;
			if (previousSelectedGameObject) 
			{
				previousSelectedName = previousSelectedGameObject.name;
			}
			WasRebuildContent = true;
			CurrentCategoryButton = null;
			FirstExclamationItem = null;
			GameObject bottomBar = null;

			if (ExclamationMarkObject) 
			{
				// Opening the panel counts as seeing the fresh hints, so the controller-level flag
				// is cleared and the global mark is hidden.
				CYEMainAlmanachController.Get ().AreSomeFreshHints = false;
				if (ExclamationMarkObject.GetActive ()) 
				{
					ExclamationMarkObject.SetActive (false);
				}
			}

			// GetComponentsInChildren returns the container itself and grandchildren, and here
			// only active objects. The filter keeps only direct children that are not the
			// template. Destroy is deferred to the end of the frame, so the old objects still
			// exist during the rest of this rebuild.
			var tfs = CategoryContainer.GetComponentsInChildren<Transform>();
			for (int i = tfs.Length - 1; i >= 0; i--) 
			{
				var tf = tfs[i];
				if (tf != CategoryContainer.transform && tf.parent == CategoryContainer.transform && tf.gameObject != CategoryButtonPrefab) 
				{
					Destroy(tf.gameObject);
				}
			}

			for (int i = 0; i < CYEMainAlmanachController.Get ().AlmanachHintsByCategory.Count; i++) 
			{
				var cat = CYEMainAlmanachController.Get ().AlmanachHintsByCategory [i];
				if (cat != null && cat.AlmanachCategory != null && cat.AlmanachCategory.NameID.Length > 0) 
				{
					// Outside the Archetype scene, a category is listed only if at least one of
					// its hints has a state with a non-empty NameID.
					if (!IsArchetypeScene) 
					{
						var exist = false;
						foreach (var hint in cat.AlmanachHints) 
						{
							if (hint.AlmanachHintState != null && hint.AlmanachHintState.NameID.Length > 0) 
							{
								exist = true;
								break;
							}
						}
						if (!exist) 
						{
							continue;
						}
					}
					// The open category never keeps its fresh flag. Because this runs before the
					// check further down, its button is also built without an exclamation mark.
					if (CurrentCategory == cat) 
					{
						cat.AlmanachCategory.AreSomeFreshHints = false;
					}
					// Only the first category that reaches this point can be adopted, because
					// after that CurrentCategory is no longer null.
					if (CurrentCategory == null 
					    || CurrentCategory.AlmanachCategory == null 
					    || CurrentCategory.AlmanachCategory.NameID.Length <= 0) 
					{
						CurrentCategory = cat;
					}
						
					GameObject newCatButton = (GameObject)Instantiate(CategoryButtonPrefab);
					newCatButton.SetActive(true);
					newCatButton.transform.SetParent(CategoryContainer.transform);
					newCatButton.transform.localScale = CategoryButtonPrefab.transform.localScale;
					newCatButton.name = cat.AlmanachCategory.NameID;
					// Matches the name saved before cleanup; a match selects the new button
					// through the EventSystem.
					if (previousSelectedName != string.Empty && 
					    newCatButton.name == previousSelectedName) 
					{
						previousSelectedGameObject = newCatButton;
						EventSystem.current.SetSelectedGameObject (previousSelectedGameObject);
					}

					// The label is the first Text component named "Text" anywhere under the clone.
					var texts = newCatButton.GetComponentsInChildren<Text>();
					foreach (var text in texts) 
					{
						if (text.name == "Text") 
						{
							text.text = cat.AlmanachCategory.Name;
							break;
						}	
					}

					// Hides only the first child whose name contains "ExclamationMark", and only
					// when the category has no fresh hints.
					if (!cat.AlmanachCategory.AreSomeFreshHints) 
					{
						var trans = newCatButton.GetComponentsInChildren<Transform>();
						foreach (var tr in trans) 
						{
							if (tr != newCatButton.transform && 
							    tr.name.Contains("ExclamationMark")) 
							{
								tr.gameObject.SetActive(false);
								break;
							}
						}
					}

					if (CurrentCategory == cat) 
					{
						CurrentCategoryButton = newCatButton.GetComponent<Button>();
						if(CurrentCategoryButton.animator)
						{
							CurrentCategoryButton.animator.SetBool("KeepHighlighted", true);
						}
						cat.AlmanachCategory.AreSomeFreshHints = false;
					}
				}
			}

			// Emptied before the rebuild, so pad cycling only sees buttons from this rebuild; the
			// pad icons stay off unless two or more buttons get built.
			SubPageButtons.Clear ();
			SubPagesPadIcons.SetActive (false);
			// This search includes inactive objects, so both sub-page templates must be excluded
			// by identity. The same applies to the active container below.
			var tfsTObuttons = SubPagesContainer.GetComponentsInChildren<Transform>(true);
			for (int i = tfsTObuttons.Length - 1; i >= 0; i--) 
			{
				var tf = tfsTObuttons[i];
				if (tf.gameObject != SubPageInactiveButtonPrefab && 
				    tf.gameObject != SubPageActiveButtonPrefab && 
				    tf.parent == SubPagesContainer.transform) 
				{
					Destroy(tf.gameObject);
				}
			}
			tfsTObuttons = ActiveSubPagesContainer.GetComponentsInChildren<Transform>(true);
			for (int i = tfsTObuttons.Length - 1; i >= 0; i--) 
			{
				var tf = tfsTObuttons[i];
				if (tf.gameObject != SubPageInactiveButtonPrefab && 
				    tf.gameObject != SubPageActiveButtonPrefab && 
				    tf.parent == ActiveSubPagesContainer.transform) 
				{
					Destroy(tf.gameObject);
				}
			}


			// Same direct-child cleanup for the hint pages; the four page templates are excluded
			// by identity.
			var hintTransforms = HintsContainer.GetComponentsInChildren<Transform>();
			for (int i = hintTransforms.Length - 1; i >= 0; i--) 
			{
				var tf = hintTransforms[i];
				if (tf != HintsContainer.transform && 
				    tf.parent == HintsContainer.transform && 
				    tf.gameObject != PageTitePrefab &&
				    tf.gameObject != StandardHintPrefab &&
				    tf.gameObject != ProfessionDescriptionPrefab &&
				    tf.gameObject != BossDescriptionPrefab) 
				{
					Destroy(tf.gameObject);
				}
			}

			if (CurrentCategory != null && CurrentCategory.AlmanachCategory != null && CurrentCategory.AlmanachCategory.NameID.Length > 0) 
			{
				var iterateWithCurrentHints = true;
				var lastSubpageIndex = 0;
				// Non-chosen sub-page buttons collected here are moved to the end of the sibling
				// list after the loop, and the chosen one is moved separately.
				List<Transform> hintObjectTargetButtonsToMoveToEnd = new List<Transform>();//Scroll view reorder
				Transform hintObjectTargetButtonToMove = null;
				if (iterateWithCurrentHints) 
				{
					// Auto-selection counts the listed hints that have an icon and stops once it
					// reaches two. Example: if a category's only such hint is B, the count is 1
					// and B becomes CurrentHint. With B and C, the count reaches 2 and the whole
					// category stays shown.
					if (CurrentHint == null || CurrentHint.NameID.Length <= 0) 
					{
						CYEAlmanachHint firstExistHint = null;

						for (int i = 0; i < CurrentCategory.AlmanachHints.Count; i++) 
						{
							var hint = CurrentCategory.AlmanachHints [i];
							if (hint != null && hint.NameID.Length > 0 && hint.IconSprite) 
							{
								if (!IsArchetypeScene && (hint.AlmanachHintState == null || hint.AlmanachHintState.NameID.Length <= 0)) 
								{
									continue;
								}

								firstExistHint = hint;
								lastSubpageIndex++;
								if (lastSubpageIndex > 1) 
								{
									break;
								}
							}
						}

						if (lastSubpageIndex == 1 && firstExistHint) 
						{
							CurrentHint = firstExistHint;
						}
					}
				}

				// Reused as the index of the button being built, which drives its x offset, and as
				// the total count afterwards.
				lastSubpageIndex = 0;
				// Sub-page buttons use the same filter as the auto-selection count: a non-empty
				// NameID, an icon and, outside the Archetype scene, a state with a NameID.
				for (int i = 0; i < CurrentCategory.AlmanachHints.Count; i++) 
				{
					var hint = CurrentCategory.AlmanachHints [i];
					if (hint != null && hint.NameID.Length > 0 && hint.IconSprite) 
					{

						if (!IsArchetypeScene && (hint.AlmanachHintState == null || hint.AlmanachHintState.NameID.Length <= 0)) 
						{
							continue;
						}

						var isChoicedButton = false;

						GameObject hintSubPagePrefab = SubPageInactiveButtonPrefab;
						// Because iterateWithCurrentHints is set to true above, each button stands
						// for one hint, and the active template is used only for the hint whose
						// NameID equals CurrentHint's.
						if ((!iterateWithCurrentHints && CurrentHint == null) || (iterateWithCurrentHints && CurrentHint != null && CurrentHint.NameID == hint.NameID)) 
						{
							isChoicedButton = true;
							hintSubPagePrefab = SubPageActiveButtonPrefab;
						}

						var hintObject = (GameObject)Instantiate(hintSubPagePrefab);
						hintObject.SetActive(true);
						hintObject.transform.SetParent(SubPagesContainer.transform);
						hintObject.transform.localScale = hintSubPagePrefab.transform.localScale;
						// Every button takes its x from the active template plus 36 per index and
						// its y from the template it was cloned from. Example: the third button
						// (index 2) sits 72 units right of the active template's x.
						var hintObjecttargetButtonLocalPos = new Vector3(((RectTransform)SubPageActiveButtonPrefab.transform).localPosition.x + 36 * lastSubpageIndex, ((RectTransform)hintSubPagePrefab.transform).localPosition.y, 0);
						hintObject.transform.localPosition = hintObjecttargetButtonLocalPos;


						if (iterateWithCurrentHints) 
						{
							hintObject.name = hint.NameID;
						} 
						else 
						{
							hintObject.name = CurrentCategory.AlmanachCategory.NameID;
						}

						if (isChoicedButton) 
						{
							hintObjectTargetButtonToMove = hintObject.transform;
						} 
						else 
						{
							hintObjectTargetButtonsToMoveToEnd.Add( hintObject.transform );
						}

						// Buttons are added in build order, which is the order LB/RB cycling
						// follows.
						var button = hintObject.GetComponentInChildren<CYEAlmanachButton>();
						if (button) 
						{
							SubPageButtons.Add(button);	
						}

						// FindChild looks only at direct children named exactly "Icon"; the icon's
						// Image takes the hint's sprite and NameID.
						var iconObject = hintObject.transform.FindChild("Icon");
						{
							if (iconObject) 
							{
								Image iconImage = iconObject.GetComponent<Image>();
								if (iconImage) 
								{
									if (iterateWithCurrentHints) 
									{
										iconImage.sprite = hint.IconSprite;
										iconImage.name = hint.NameID;
									} 
									else 
									{
										iconImage.sprite = CurrentCategory.AlmanachCategory.IconSprite;
										iconImage.name = CurrentCategory.AlmanachCategory.NameID;
									}
								}
							}
						}

						var buttonObject = hintObject.transform.FindChild("Button");
						{
							if (buttonObject) 
							{
								var uiButton = buttonObject.GetComponent<Button>();
								if (uiButton) 
								{
									if (iterateWithCurrentHints) 
									{
										uiButton.name = hint.NameID;
									} 
									else 
									{
										uiButton.name = CurrentCategory.AlmanachCategory.NameID;
									}
								}
							}
						}

						// For hints with a state, the current hint stops being fresh here.
						// Non-fresh hints lose their button's exclamation mark, and WasViewed is
						// set so that OnCloseClick clears freshness. In the Archetype scene, hints
						// without a state skip all of this.
						if (!iterateWithCurrentHints || hint.AlmanachHintState != null) 
						{
							if (iterateWithCurrentHints && CurrentHint != null && CurrentHint.NameID == hint.NameID) 
							{
								hint.AlmanachHintState.IsFresh = false;
							}

							if (!iterateWithCurrentHints || !hint.AlmanachHintState.IsFresh) 
							{
								var trans2 = hintObject.GetComponentsInChildren<Transform>();
								foreach (var tr in trans2) 
								{
									if (tr != hintObject.transform && 
									    tr.transform.parent == hintObject.transform && 
									    tr.name.Contains("ExclamationMark")) 
									{
										tr.gameObject.SetActive(false);
										break;
									}
								}
							}
							hint.WasViewed = true;
						}

						lastSubpageIndex++;
					}
				}

				if (lastSubpageIndex > 1) 
				{
					SubPagesPadIcons.SetActive(true);
				}

				// Walking the list backwards and moving each entry to the end leaves the
				// non-chosen buttons in reverse build order. Example: built A, B, C, D with B
				// chosen ends as D, C, A. Since later siblings draw over earlier ones in Unity UI,
				// earlier buttons draw on top.
				for (int i = hintObjectTargetButtonsToMoveToEnd.Count - 1; i >= 0; i--) 
				{//Scroll view reorder
					hintObjectTargetButtonsToMoveToEnd[i].SetAsLastSibling();
				}
				if (hintObjectTargetButtonToMove) 
				{//Scroll view reorder
					hintObjectTargetButtonToMove.SetAsLastSibling();
					// The chosen button leaves SubPagesContainer; passing true keeps its on-screen
					// position while its parent changes.
					hintObjectTargetButtonToMove.SetParent (ActiveSubPagesContainer.transform, true);
				}

				// Pages do not require an icon, unlike sub-page buttons, but use the same state
				// filter outside the Archetype scene.
				for (int i = 0; i < CurrentCategory.AlmanachHints.Count; i++) 
				{
					var hint = CurrentCategory.AlmanachHints [i];
					if (hint != null && hint.NameID.Length > 0) 
					{

						if (!IsArchetypeScene && (hint.AlmanachHintState == null || hint.AlmanachHintState.NameID.Length <= 0)) 
						{
							continue;
						}

						// Pages are shown for every hint when there is no current hint. Otherwise
						// they are shown for the current hint itself and for any hint whose NameID
						// contains the current NameID, so a current hint "A1" also shows "A1b".
						if (CurrentHint == null || CurrentHint.NameID.Length <= 0 ||
						    CurrentHint == hint ||
						    hint.NameID.Contains (CurrentHint.NameID)) 
						{

							GameObject titleObject = null;
							// A title object is created only for a non-empty PageTitle.
							if (hint.PageTitle.Length > 0) 
							{
								titleObject = (GameObject)Instantiate (PageTitePrefab);
								titleObject.transform.SetParent (HintsContainer.transform);
								titleObject.transform.localScale = PageTitePrefab.transform.localScale;
								titleObject.SetActive (true);
								Text titleUIText = titleObject.GetComponent<Text> ();
								if (titleUIText) 
								{
									if (hint.PageTitle.Length > 0) 
									{
										titleUIText.text = hint.PageTitle;
									} 
									else 
									{
										titleUIText.gameObject.SetActive (false);
									}
								}
							}

							// A profession page is built when the hint has any quote sets or a
							// description; each page type below can be added for the same hint.
							if (hint.ProfessionDescriptionSet.PersonQuoteSets.Count > 0 || hint.ProfessionDescriptionSet.Description.Length > 0) 
							{
								var hintObject = (GameObject)Instantiate (ProfessionDescriptionPrefab);
								hintObject.transform.SetParent (HintsContainer.transform);
								hintObject.transform.localScale = ProfessionDescriptionPrefab.transform.localScale;
								hintObject.SetActive (true);
								// Four named template children under the illustration are looked
								// up and hidden. Any of them may be absent, in which case that
								// part is skipped for every quote.
								var personIllustration = hintObject.transform.FindChild ("ProfessionIllustration");
								if (personIllustration) 
								{
									var isExistAnyPerson = false;
									var barbarianImgTrans = personIllustration.transform.FindChild ("BarbarianImage");
									GameObject barbarianImgObj = null;
									if (barbarianImgTrans) 
									{
										barbarianImgObj = barbarianImgTrans.gameObject;
										barbarianImgObj.SetActive (false);
									}
									var genericImgTrans = personIllustration.transform.FindChild ("GenerianImage");
									GameObject genericImgObj = null;
									if (genericImgTrans) 
									{
										genericImgObj = genericImgTrans.gameObject;
										genericImgObj.SetActive (false);
									}
									var barbarianSpeechBubbleTrans = personIllustration.transform.FindChild ("BarbarianSpeechBubble");
									GameObject barbarianSpeechBubbleObj = null;
									if (barbarianSpeechBubbleTrans) 
									{
										barbarianSpeechBubbleObj = barbarianSpeechBubbleTrans.gameObject;
										barbarianSpeechBubbleObj.SetActive (false);
									}
									var genericSpeechBubbleTrans = personIllustration.transform.FindChild ("GenerianSpeechBubble");
									GameObject genericSpeechBubbleObj = null;
									if (genericSpeechBubbleTrans) 
									{
										genericSpeechBubbleObj = genericSpeechBubbleTrans.gameObject;
										genericSpeechBubbleObj.SetActive (false);
									}

									// Each quote set with text gets an image clone and a
									// speech-bubble clone next to the matching template. The
									// bubble's direct Text child receives the quote, and
									// IsBarbarianSide picks between the two sides.
									foreach (var personQuoteSet in hint.ProfessionDescriptionSet.PersonQuoteSets) 
									{
										if (personQuoteSet.PersonQuote.Length > 0) 
										{
											isExistAnyPerson = true;
											if (personQuoteSet.IsBarbarianSide) 
											{
												if (barbarianImgObj) 
												{
													var cloneObject = (GameObject)Instantiate (barbarianImgObj);
													cloneObject.transform.SetParent (barbarianImgObj.transform.parent);
													// Clones take the template's world position and
													// scale, so they appear where the template was
													// placed.
													cloneObject.transform.position = barbarianImgObj.transform.position;
													cloneObject.transform.localScale = barbarianImgObj.transform.localScale;
													cloneObject.SetActive (true);
													var personImage = cloneObject.GetComponent<Image>();
													if (personImage) 
													{
														personImage.sprite = personQuoteSet.PersonSprite;
													}
												}
												if (barbarianSpeechBubbleObj) 
												{
													var cloneObject = (GameObject)Instantiate (barbarianSpeechBubbleObj);
													cloneObject.transform.SetParent (barbarianSpeechBubbleObj.transform.parent);
													cloneObject.transform.position = barbarianSpeechBubbleObj.transform.position;
													cloneObject.transform.localScale = barbarianSpeechBubbleObj.transform.localScale;
													cloneObject.SetActive (true);
													var texts = cloneObject.GetComponentsInChildren<Text> ();

													foreach (var text in texts) 
													{
														if (text.transform.parent == cloneObject.transform) 
														{
															text.text = personQuoteSet.PersonQuote;
															break;
														}
													}
												}
											} 
											else 
											{
												if (genericImgObj) 
												{
													var cloneObject = (GameObject)Instantiate (genericImgObj);
													cloneObject.transform.SetParent (genericImgObj.transform.parent);
													cloneObject.transform.position = genericImgObj.transform.position;
													cloneObject.transform.localScale = genericImgObj.transform.localScale;
													cloneObject.SetActive (true);
													var personImage = cloneObject.GetComponent<Image>();
													if (personImage) 
													{
														personImage.sprite = personQuoteSet.PersonSprite;
													}
												}
												if (genericSpeechBubbleObj) 
												{
													var cloneObject = (GameObject)Instantiate (genericSpeechBubbleObj);
													cloneObject.transform.SetParent (genericSpeechBubbleObj.transform.parent);
													cloneObject.transform.position = genericSpeechBubbleObj.transform.position;
													cloneObject.transform.localScale = genericSpeechBubbleObj.transform.localScale;
													cloneObject.SetActive (true);
													var texts = cloneObject.GetComponentsInChildren<Text> ();

													foreach (var text in texts) 
													{
														if (text.transform.parent == cloneObject.transform) 
														{
															text.text = personQuoteSet.PersonQuote;
															break;
														}
													}
												}
											}
										}
									}
								}

								// Only a direct child Text named "Text" gets the description; when
								// the description is empty that text object is hidden instead.
								var descriptionTexts = hintObject.GetComponentsInChildren<Text> ();
								foreach (var text in descriptionTexts) 
								{
									if (text.transform.parent == hintObject.transform && text.name == "Text") 
									{
										if (hint.ProfessionDescriptionSet.Description.Length > 0) 
										{									
											text.text = hint.ProfessionDescriptionSet.Description;
										} 
										else 
										{
											text.gameObject.SetActive (false);
										}
									}
								}

								// Under "Stats", the first direct child serves as the row template
								// and every other direct child is destroyed. The template is then
								// hidden and cloned once per StatSet.
								var stats = hintObject.transform.FindChild ("Stats");
								if (stats) 
								{
									var statsPositions = stats.GetComponentsInChildren<Transform> ();
									GameObject topObj = null;
									for (int k = 0; k < statsPositions.Length; k++) 
									{
										if (statsPositions [k].parent == stats) 
										{
											topObj = statsPositions [k].gameObject;
											break;
										}
									}
									for (int k = statsPositions.Length - 1; k >= 0; k--) 
									{
										if (statsPositions [k] && 
											statsPositions [k].gameObject != topObj &&
											statsPositions [k].parent == stats) 
										{
											Destroy (statsPositions [k].gameObject);
										}
									}

									if (topObj) 
									{
										topObj.SetActive (false);

										foreach (var statSet in hint.ProfessionDescriptionSet.StatSets) 
										{
											var cloneObject = (GameObject)Instantiate (topObj);
											cloneObject.transform.SetParent (topObj.transform.parent);
											cloneObject.transform.localScale = topObj.transform.localScale;
											cloneObject.SetActive (true);

											// Each row's direct "Text" child shows the stat's
											// name.
											var stat = cloneObject.transform.FindChild ("Text");
											if (stat) 
											{
												var toSetText = stat.GetComponent<Text> ();
												if (toSetText) 
												{
													toSetText.text = statSet.Name;
												}
											}

											GameObject iconSample = null;
											// Inside each row clone, the direct child named
											// exactly "Icon" is kept as the icon template; other
											// direct children whose names contain "Icon" are
											// destroyed.
											var tfs1 = cloneObject.GetComponentsInChildren<Transform> ();
											for (int k = tfs1.Length - 1; k >= 0; k--) 
											{
												var tr = tfs1 [k];
												if (tr.name.Contains ("Icon") && tr.parent == cloneObject.transform) 
												{
													if (tr.name == "Icon")
													{
														iconSample = tr.gameObject;
													}
													else
													{
														Destroy (tr.gameObject);
													}
												}
											}	

											if (iconSample) 
											{
												iconSample.SetActive (false);
												// The icon template is hidden and cloned
												// statSet.Count times with the stat's sprite.
												// Example: a Count of 3 gives three icons in the
												// row, and a Count of 0 gives none.
												for (int i1 = 0; i1 < statSet.Count; i1++) 
												{
													var iconCloneObject = (GameObject)Instantiate (iconSample);
													iconCloneObject.transform.SetParent (iconSample.transform.parent);
													iconCloneObject.transform.localScale = iconSample.transform.localScale;
													iconCloneObject.SetActive (true);

													var targetImage = iconCloneObject.GetComponent<Image>();
													if (targetImage) 
													{
														targetImage.sprite = statSet.IconSprite;
													}
												}
											}											
										}
									}

								}

								var bottomBarObject = hintObject.transform.FindChild ("BottomBar");
								if (bottomBarObject) 
								{
									// Moved last so the bottom bar follows the stat rows and
									// clones added above.
									bottomBarObject.transform.SetAsLastSibling();
								}
							}

							// Same structure as the profession page, except that only quote sets
							// with IsBarbarianSide get boss image and bubble clones; other quotes
							// are ignored.
							if (hint.BossDescriptionSet.PersonQuoteSets.Count > 0 || hint.BossDescriptionSet.Description.Length > 0) 
							{
								var hintObject = (GameObject)Instantiate (BossDescriptionPrefab);
								hintObject.transform.SetParent (HintsContainer.transform);
								hintObject.transform.localScale = BossDescriptionPrefab.transform.localScale;
								hintObject.SetActive (true);
								var personIllustration = hintObject.transform.FindChild ("ProfessionIllustration");
								if (personIllustration) 
								{
									var isExistAnyPerson = false;
									var bossImgTrans = personIllustration.transform.FindChild ("BossImage");
									GameObject bossImgObj = null;
									if (bossImgTrans) 
									{
										bossImgObj = bossImgTrans.gameObject;
										bossImgObj.SetActive (false);
									}
									var bossSpeechBubbleTrans = personIllustration.transform.FindChild ("BossSpeechBubble");
									GameObject bossSpeechBubbleObj = null;
									if (bossSpeechBubbleTrans) 
									{
										bossSpeechBubbleObj = bossSpeechBubbleTrans.gameObject;
										bossSpeechBubbleObj.SetActive (false);
									}

									foreach (var personQuoteSet in hint.BossDescriptionSet.PersonQuoteSets) 
									{
										if (personQuoteSet.PersonQuote.Length > 0) 
										{
											isExistAnyPerson = true;
											if (personQuoteSet.IsBarbarianSide) 
											{
												if (bossImgObj) 
												{
													var cloneObject = (GameObject)Instantiate (bossImgObj);
													cloneObject.transform.SetParent (bossImgObj.transform.parent);
													cloneObject.transform.position = bossImgObj.transform.position;
													cloneObject.transform.localScale = bossImgObj.transform.localScale;
													cloneObject.SetActive (true);
													var personImage = cloneObject.GetComponent<Image>();
													if (personImage) 
													{
														personImage.sprite = personQuoteSet.PersonSprite;
													}
												}
												if (bossSpeechBubbleObj) 
												{
													var cloneObject = (GameObject)Instantiate (bossSpeechBubbleObj);
													cloneObject.transform.SetParent (bossSpeechBubbleObj.transform.parent);
													cloneObject.transform.position = bossSpeechBubbleObj.transform.position;
													cloneObject.transform.localScale = bossSpeechBubbleObj.transform.localScale;
													cloneObject.SetActive (true);
													var texts = cloneObject.GetComponentsInChildren<Text> ();

													foreach (var text in texts) 
													{
														if (text.transform.parent == cloneObject.transform) 
														{
															text.text = personQuoteSet.PersonQuote;
															break;
														}
													}
												}
											} 
										}
									}
								}

								var descriptionTexts = hintObject.GetComponentsInChildren<Text> ();
								foreach (var text in descriptionTexts) 
								{
									if (text.transform.parent == hintObject.transform && text.name == "Text") 
									{
										if (hint.BossDescriptionSet.Description.Length > 0) 
										{									
											text.text = hint.BossDescriptionSet.Description;
										} 
										else 
										{
											text.gameObject.SetActive (false);
										}
									}
								}

								var bottomBarObject = hintObject.transform.FindChild ("BottomBar");
								if (bottomBarObject) 
								{
									bottomBarObject.transform.SetAsLastSibling();
								}
							}

							// A standard page is created only when the description is non-empty;
							// the header is hidden if it is empty.
							if (hint.StandardHintSet.Description.Length > 0) 
							{
								var hintObject = (GameObject)Instantiate (StandardHintPrefab);
								hintObject.transform.SetParent (HintsContainer.transform);
								hintObject.transform.localScale = StandardHintPrefab.transform.localScale;
								hintObject.SetActive (true);
								var texts = hintObject.GetComponentsInChildren<Text> ();

								foreach (var text in texts) 
								{
									if (text.name == "Header") 
									{
										if (hint.StandardHintSet.Header.Length > 0) 
										{
											text.text = hint.StandardHintSet.Header;
										} 
										else 
										{
											text.gameObject.SetActive (false);
										}
									} 
									else if (text.name == "Text") 
									{
										if (hint.StandardHintSet.Description.Length > 0) 
										{
											text.text = hint.StandardHintSet.Description;
										} 
										else 
										{
											text.gameObject.SetActive (false);
										}
									}
								}

								// The prefab's default illustration is always removed. The hint's
								// own illustration prefab, if it has one, is added as a child of
								// the page instead.
								var defaultIllustration = hintObject.transform.FindChild ("Illustration");
								if (defaultIllustration) 
								{
									Destroy (defaultIllustration.gameObject);
								}
								if (hint.StandardHintSet.IllustrationPrefab) 
								{
									var illustrationObject = (GameObject)Instantiate (hint.StandardHintSet.IllustrationPrefab);
									illustrationObject.transform.SetParent (hintObject.transform);
									illustrationObject.transform.localScale = hint.StandardHintSet.IllustrationPrefab.transform.localScale;
								}

								// For hints with a state, a non-fresh hint hides its page's
								// exclamation mark. The first page where no mark was hidden,
								// because the hint is fresh or the page has no mark, becomes the
								// scroll target used by LateUpdate.
								if (hint.AlmanachHintState != null) 
								{
									var exist = false;
									if (!hint.AlmanachHintState.IsFresh) 
									{
										var trans2 = hintObject.GetComponentsInChildren<Transform> ();
										foreach (var tr in trans2) 
										{
											if (tr != hintObject.transform && 
												tr.transform.parent == hintObject.transform && 
												tr.name.Contains ("ExclamationMark")) 
											{
												tr.gameObject.SetActive (false);
												exist = true;
												break;
											}
										}
									}
									if (!FirstExclamationItem && !exist) 
									{
										FirstExclamationItem = hintObject;
                                         Debug.Log (hint.NameID);
                                    }
									hint.WasViewed = true;
								}

								// The bottom bar is moved last on every standard page, and the
								// last one found is remembered so it can be hidden after the loop.
								var bottomBarObject = hintObject.transform.FindChild ("BottomBar");
								if (bottomBarObject) 
								{
									bottomBarObject.transform.SetAsLastSibling();
									bottomBar = bottomBarObject.gameObject;
								}
							}

							// The page has been built from the current hint, so that hint is
							// marked as no longer fresh.
							if (CurrentHint == hint && hint.AlmanachHintState != null) 
							{
								hint.AlmanachHintState.IsFresh = false;
							}
						}
					}	
				}
			}

			// Only the final standard hint page loses its bottom bar; profession and boss pages
			// keep theirs.
			if (bottomBar) 
			{
				bottomBar.SetActive (false);
			}

			if (ContentScrollView && ContentScrollbar) 
			{
				// Resets the scrollbar to 1 after each rebuild; LateUpdate may then override the
				// content position if a scroll target was set.
				ContentScrollbar.value = 1;
			}
		}
	}

	/// <summary>
	/// Plain data holder pairing a button object with its label, target NameID and fresh-hints
	/// flag.
	/// </summary>
	public class HintButtonSet
	{
		public string 		Name;
		public string 		TargetNameID;
		public bool			HaveFreshHints;
		public GameObject	ButtonObject;
	}
}
