/*
 * Runs the story-map HUD as a scene singleton that other scripts reach through Get, with panels
 * shown and hidden through CYEActivationAnimation. Start caches child widgets by name and prepares
 * the goal markers. Update runs per-frame work: the squad-move lock timer, the opening fade, the
 * respect and beer pulse animations, a pending new-campaign panel and the selection rectangle.
 * LateUpdate brings back the game panel when no child is active and clears one-frame flags.
 * Time.timeScale is shared state: menus set it to 0, closing them restores
 * GameplaySettings.GameSpeed, and ShowBattleScreen does no panel work while it is 0.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CYEStoryMapUI : MonoBehaviour {
	/// <summary>
	/// Set in Awake, or found lazily by Get when still null.
	/// </summary>
	static CYEStoryMapUI m_Instance;
	/// <summary>
	/// While false, Get skips the scene search and returns whatever m_Instance holds; Awake,
	/// OnDestroy, OnApplicationQuit and ResetInstance set it back to true.
	/// </summary>
	public static bool CanFindInstance = true;
	/// <summary>
	/// GetUILockingObject returns the first non-null, active entry of this list.
	/// </summary>
	public List<GameObject> ObjectsLockingUI = new List<GameObject>();

	/// <summary>
	/// Set by ShowBattleScreen and read by OnLetsGo and OnJustWin; OnJustWin sets it back to null
	/// after saving.
	/// </summary>
	CYEStoryMapBattleController CurrentBattle;

	GameObject SimplePanel;

	public GameObject PausePanel;
	public GameObject ExclamationMarkPrefab;
	public GameObject SmallExclamationMarkPrefab;
	public GameObject FadeScreenObject;
	public GameObject ShopPanel;
	public GameObject BattlePanel;
	public GameObject BattlePanel_SimplePanel;
	public GameObject BP_BackButton;
	public GameObject BP_JustWinButton;
	public GameObject BP_LetsFightButton;
	public Text BP_DebugBattleName;
	/// <summary>
	/// Raised when SetBattlePanelActive(false) hides a visible panel, and cleared at the end of
	/// every LateUpdate, so it reads true only for the rest of that frame.
	/// </summary>
	[HideInInspector]public bool IsBattlePanelJustHidded = false;
	public GameObject NewCampaignPanel;
	public Text NewCampaignNameText;
	public GameObject NewCampaignButton;
	public GameObject RespectObjectPrefab;
	public GameObject GamePanel;
	public GameObject StatisticsPanel;
	public GameObject GamePanelDarkeningPanel;
	public GameObject PadCursor;
	public GameObject SelectionRectangle;
	public Text DebugCampaignName;

	/// <summary>
	/// Pending campaign that Update passes to ShowNewCampaignPanel every frame until the panel can
	/// actually be shown.
	/// </summary>
	CYECampaignDescription UnlockedNewCampaign = null;
	/// <summary>
	/// Goal markers on the battle panel, filled in the order of the sorted goals in
	/// ShowBattleScreen.
	/// </summary>
	List<GameObject> RespectObjects = new List<GameObject>();

	/// <summary>
	/// Cleared by NotifyCantMoveSquad; Update sets it again once CanMoveSquadTick passes 4, which
	/// counts only frames where the battle panel is hidden.
	/// </summary>
	[HideInInspector]public bool CanMoveSquad = true;
	int CanMoveSquadTick = 0;
	[HideInInspector]public bool IsStoryMapBackgroundDown = false;

	Text RespectPointsText = null;
	GameObject RespectImage = null;
	/// <summary>
	/// Replaced in Start with the image's real scale, so the pulse returns to the scale set in the
	/// scene.
	/// </summary>
	Vector3 DefaultRespectImageScale = new Vector3(1,1,1);
	/// <summary>
	/// Pulse phase in the range 0 to 1; 0 means idle.
	/// </summary>
	float EarnedRespectAnimDelta = 0;

	Text BeerCountText = null;
	[HideInInspector]public GameObject BeerImage = null;
	Vector3 DefaultBeerImageScale = new Vector3(1,1,1);
	float EarnedBeerAnimDelta = 0;

	Text BattleNameText;
	Text BattleDescText = null;
	public GameObject NotEnoughRespect;
	public Text RequairedText;
	public GameObject GoalBorders;
	Text SquadPosition = null;
	Text CameraPosition = null;
	public GameObject EpilogueScreen;
	public GameObject CredtitsScreen;

	Text MainGoalText;
	Text MainGoalDescText;
	Text AdditionalGoalText1;
	Text AdditionalGoalDescText1;
	Text AdditionalGoalText2;
	Text AdditionalGoalDescText2;
	/// <summary>
	/// WasFirstUpdate stays false until the end of the first Update, so UpdateStatisticsPanel
	/// writes the texts on calls made before it; UpdateCount delays the fade.
	/// </summary>
	bool WasFirstUpdate = false;
	int UpdateCount = 0;

	/// <summary>
	/// When no instance is cached and this is not a story map, or the world controller or its
	/// StoryMapController is missing, further searches are turned off and null is returned.
	/// Otherwise the component is found once with FindObjectOfType and cached.
	/// </summary>
	public static CYEStoryMapUI Get(){
		if (CanFindInstance && 
		    m_Instance == null && (!CYEWorldController.IsStoryMap
		                           || !CYEWorldController.Get ()
		                           || !CYEWorldController.Get ().StoryMapController)) {
			CanFindInstance = false;
		} else {
			if (CanFindInstance && m_Instance == null) {
				m_Instance = (CYEStoryMapUI)FindObjectOfType (typeof(CYEStoryMapUI));
			}
		}
		return m_Instance;
	}
	public static void ResetInstance(){
		m_Instance = null;
		CanFindInstance = true;
	}
	/// <summary>
	/// m_Instance is left as is, but Unity's == treats a destroyed object as null, so the next Get
	/// searches the scene again.
	/// </summary>
	void OnDestroy () {
		CanFindInstance = true;
	}
	void OnApplicationQuit () {
		CanFindInstance = true;
	}
	void Awake () {
		m_Instance = this;
		CanFindInstance = true;
	}
	// Use this for initialization
	void Start () {
		if (StatisticsPanel) {
			// Includes inactive descendants. Each widget keeps its first match by name, and the
			// else-if chain lets one transform fill at most one field.
			foreach (Transform transform in StatisticsPanel.GetComponentsInChildren<Transform>(true)) {
				if (!RespectPointsText && transform.name == "RespectPoints") {
					RespectPointsText = transform.GetComponent<Text>();
				} else if (!BeerCountText && transform.name == "BeerCount") {
					BeerCountText = transform.GetComponent<Text>();
				} else if (!SquadPosition && transform.name == "SquadPosition") {
					SquadPosition = transform.GetComponent<Text>();
				} else if (!CameraPosition && transform.name == "CameraPosition") {
					CameraPosition = transform.GetComponent<Text>();
				} else if (!BeerImage && transform.name == "BeerImage") {
					BeerImage = transform.gameObject;
					// The pulse in Update scales relative to this captured value.
					DefaultBeerImageScale = BeerImage.transform.localScale;
				} else if (!RespectImage && transform.name == "RespectImage") {
					RespectImage = transform.gameObject;
					DefaultRespectImageScale = RespectImage.transform.localScale;
				}
			}
		}
		// Runs before the first Update, so both counters are written even when unchanged.
		UpdateStatisticsPanel ();

		// BattlePanel must have a direct child named SimplePanel that has a BattleName Text;
		// BattleDesc is optional.
		SimplePanel = BattlePanel.transform.FindChild ("SimplePanel").gameObject;
		BattleNameText = SimplePanel.transform.FindChild ("BattleName").GetComponent<Text> ();
		if (SimplePanel.transform.FindChild ("BattleDesc")) {
			BattleDescText = SimplePanel.transform.FindChild ("BattleDesc").GetComponent<Text> ();
		}
		GoalBorders.SetActive (true);
		RequairedText.gameObject.SetActive(false);
		NotEnoughRespect.SetActive(false);

		// Each goal label is both disabled and deactivated. Its description is a child of the
		// label, so the description only needs its Text disabled.
		Transform mainGoalText = SimplePanel.transform.FindChild("MainGoalText");
		if (mainGoalText) {
			MainGoalText = mainGoalText.GetComponent<Text>();
			MainGoalText.enabled = false;
			MainGoalText.gameObject.SetActive(false);
			mainGoalText = MainGoalText.transform.FindChild("MainGoalDescText");
			if (mainGoalText) {
				MainGoalDescText = mainGoalText.GetComponent<Text>();
				MainGoalDescText.enabled = false;
			}
		}
		mainGoalText = SimplePanel.transform.FindChild("AdditionalGoalText1");
		if (mainGoalText) {
			AdditionalGoalText1 = mainGoalText.GetComponent<Text>();
			AdditionalGoalText1.enabled = false;
			AdditionalGoalText1.gameObject.SetActive(false);
			mainGoalText = AdditionalGoalText1.transform.FindChild("AdditionalGoalDescText1");
			if (mainGoalText) {
				AdditionalGoalDescText1 = mainGoalText.GetComponent<Text>();
				AdditionalGoalDescText1.enabled = false;
			}
		}
		mainGoalText = SimplePanel.transform.FindChild("AdditionalGoalText2");
		if (mainGoalText) {
			AdditionalGoalText2 = mainGoalText.GetComponent<Text>();
			AdditionalGoalText2.enabled = false;
			AdditionalGoalText2.gameObject.SetActive(false);
			mainGoalText = AdditionalGoalText2.transform.FindChild("AdditionalGoalDescText2");
			if (mainGoalText) {
				AdditionalGoalDescText2 = mainGoalText.GetComponent<Text>();
				AdditionalGoalDescText2.enabled = false;
			}
		}

		// Direct children whose names contain "RespectObject" become the markers and start hidden.
		RespectObjects.Clear ();
		foreach (Transform transform in SimplePanel.transform) {
			if (transform.name.Contains ("RespectObject")) {
				RespectObjects.Add(transform.gameObject);
				transform.gameObject.SetActive (false);
			}
		}
		// With no markers in the scene, three are made from the prefab as squares of the main goal
		// label's height, stacked downward from -70. For a height of 30: marker 0 spans y -100 to
		// -70, marker 1 spans -130 to -100, marker 2 spans -160 to -130, all with x 10 to 40. This
		// path needs MainGoalText.
		if (RespectObjects.Count <= 0) {
			for (int i = 0; i < 3; ++i) {
				GameObject respectObject = Instantiate(RespectObjectPrefab, Vector2.zero, Quaternion.identity) as GameObject;
				if (respectObject) {
					float size = MainGoalText.transform.GetComponent<RectTransform>().sizeDelta.y;
					respectObject.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
					float off = -70.0f;
					// Setting transform.parent keeps the world scale, so the local scale is reset
					// to 1 afterwards.
					respectObject.transform.parent = SimplePanel.transform;
					respectObject.transform.GetComponent<RectTransform>().offsetMin = new Vector2(10, off - i * size - size);
					respectObject.transform.GetComponent<RectTransform>().offsetMax = new Vector2(10 + size, off - i * size);
					respectObject.transform.localScale = new Vector3(1, 1, 1);
					respectObject.SetActive (false);
					RespectObjects.Add (respectObject);
				}
			}
		}
		// The debug campaign label shows only when the debug flag is set and a campaign is loaded;
		// otherwise it is hidden.
		if (DebugCampaignName) {
			if (CYEMainConfig.Get ().DebugSettings.ShowDebugBattleName
			    && CYEGameStateController.Get ().CurrentCampaign != null) {
				DebugCampaignName.text = CYEGameStateController.Get ().CurrentCampaign.NameID;
			} else {
				DebugCampaignName.gameObject.SetActive (false);
			}
		}
		BP_JustWinButton.SetActive (CYEMainConfig.Get ().DebugSettings.ShowDebugBattleName);
		CYEMainConfig.Get().SortUIChildren(gameObject, CYEMainConfig.Get().GameplaySettings.StoryMapUIPrefab);
	}

	/// <summary>
	/// Returns the first button in GetComponentsInChildren order, inactive ones included, that is
	/// interactable and has a navigation mode other than None, or null.
	/// </summary>
	public GameObject GetDefaultButton (GameObject panelObject) {
		if (panelObject) {
			foreach (Button button in panelObject.GetComponentsInChildren<Button>(true)) {
				if (button && button.interactable) {
					if (button.navigation.mode != Navigation.Mode.None) {
						return button.gameObject;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// These Is/Set pairs delegate to CYEActivationAnimation and add no state of their own.
	/// </summary>
	public bool IsGamePanelActive () {
		return CYEActivationAnimation.IsObjectActive(GamePanel);
	}
	public void SetGamePanelActive (bool value) {
		CYEActivationAnimation.SetObjectActive(GamePanel, value);
	}

	public bool IsPausePanelActive () {
		return CYEActivationAnimation.IsObjectActive(PausePanel);
	}
	/// <summary>
	/// On showing the pause panel, its default button is selected so keyboard or pad navigation
	/// starts there; hiding it does nothing extra.
	/// </summary>
	public void SetPausePanelActive (bool value) {
		CYEActivationAnimation.SetObjectActive(PausePanel, value);
		if (!value) {
		} else {
			if (EventSystem.current) {
				GameObject obj = GetDefaultButton(PausePanel);
				if (obj) {
					EventSystem.current.SetSelectedGameObject(obj);
				}
			}
		}
	}
	public bool IsShopPanelActive () {
		return CYEActivationAnimation.IsObjectActive(ShopPanel);
	}
	public void SetShopPanelActive (bool value) {
		CYEActivationAnimation.SetObjectActive(ShopPanel, value);
	}

	public bool IsNewCampaignPanelActive () {
		return CYEActivationAnimation.IsObjectActive(NewCampaignPanel);
	}
	public void SetNewCampaignPanelActive (bool value) {
		CYEActivationAnimation.SetObjectActive(NewCampaignPanel, value);
	}
	public bool IsBattlePanelActive () {
		return CYEActivationAnimation.IsObjectActive(BattlePanel);
	}
	/// <summary>
	/// The flag is raised only when the panel goes from visible to hidden, not for repeated hides.
	/// </summary>
	public void SetBattlePanelActive (bool value) {
		if (!value) {
			if (IsBattlePanelActive()) {
				IsBattlePanelJustHidded = true;
			}
		}
		CYEActivationAnimation.SetObjectActive(BattlePanel, value);
	}

	/// <summary>
	/// Does nothing when the panel is already hidden.
	/// </summary>
	public void HideBattlePanel () {
		if (IsBattlePanelActive ()) {
			Debug.Log("HideBattlePanel()");
			SetBattlePanelActive(false);
			CYEWorldController.Get().StoryMapController.MoveSquadOnBestFreeTile(false);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// After NotifyCantMoveSquad, movement comes back on the fifth frame with the battle panel
		// hidden. The counter is not reset here and keeps growing.
		if (!IsBattlePanelActive ()) {
			CanMoveSquadTick++;
			if (CanMoveSquadTick > 4) {
				CanMoveSquad = true;
			}
		}
		
		if (FadeScreenObject) {
			// The fade starts after the third Update, and only when there is no story map
			// controller or it is initialized. It lerps by unscaled time, so it also runs while
			// paused. At 60 fps each frame keeps about 97% of the alpha, so it goes from 1 to
			// below 0.01 in about 136 frames.
			if (WasFirstUpdate && UpdateCount > 2) {
				if (!CYEWorldController.Get().StoryMapController || CYEWorldController.Get().StoryMapController.IsInitialized()) {
					FadeScreenObject.GetComponent<Image>().color = Color.Lerp(FadeScreenObject.GetComponent<Image>().color, new Color(0, 0, 0, 0), Time.unscaledDeltaTime * 2.0f);
				}
			}
			FadeScreenObject.SetActive(FadeScreenObject.GetComponent<Image>().color.a > 0.01f);
		}

		// Debug readouts are written only while their objects are active.
		if (SquadPosition && SquadPosition.gameObject.GetActive() 
		    && CYEWorldController.Get().StoryMapController.CurrentSquad) {
			SquadPosition.text = "SquadPos: " + CYEWorldController.Get().StoryMapController.CurrentSquad.transform.position;
		}
		if (CameraPosition && CameraPosition.gameObject.GetActive()) {
			CameraPosition.text = "CameraPos: " + Camera.main.transform.position;
		}
		if (RespectImage) {
			// Runs while the image is off its default scale or a pulse is in progress, and waits
			// until the world controller has been awake for 0.5 s. The phase grows by 2 × unscaled
			// delta per frame, so a pulse lasts about 0.5 s and wraps to 0, which snaps the scale
			// back. The added scale is 0.3 × (cos((d − 0.5)·2π)·0.5 + 0.5): 0 at d = 0, 0.15 at d
			// = 0.25, 0.3 at d = 0.5.
			if (RespectImage.transform.localScale != DefaultRespectImageScale || EarnedRespectAnimDelta > 0) {
				if (CYEWorldController.Get().TimeSinceAwake > 0.5f) {
					EarnedRespectAnimDelta += Time.unscaledDeltaTime * 2;
					if (EarnedRespectAnimDelta > 1.0f) {
						EarnedRespectAnimDelta = 0.0f;
					}
					if (EarnedRespectAnimDelta == 0) {
						RespectImage.transform.localScale = DefaultRespectImageScale;
					} else {
						float respectImageScale = DefaultRespectImageScale.x + 0.3f * (Mathf.Cos((EarnedRespectAnimDelta - 0.5f) * Mathf.PI * 2.0f) * 0.5f + 0.5f);
						RespectImage.transform.localScale = new Vector3(respectImageScale, respectImageScale, respectImageScale);
					}
				}
			}
		}
		if (BeerImage) {
			// Same pulse as the respect image, driven by EarnedBeerAnimDelta.
			if (BeerImage.transform.localScale != DefaultBeerImageScale || EarnedBeerAnimDelta > 0) {
				if (CYEWorldController.Get().TimeSinceAwake > 0.5f) {
					EarnedBeerAnimDelta += Time.unscaledDeltaTime * 2;
					if (EarnedBeerAnimDelta > 1.0f) {
						EarnedBeerAnimDelta = 0.0f;
					}
					if (EarnedBeerAnimDelta == 0) {
						BeerImage.transform.localScale = DefaultBeerImageScale;
					} else {
						float beerImageScale = DefaultBeerImageScale.x + 0.3f * (Mathf.Cos((EarnedBeerAnimDelta - 0.5f) * Mathf.PI * 2.0f) * 0.5f + 0.5f);
						BeerImage.transform.localScale = new Vector3(beerImageScale, beerImageScale, beerImageScale);
					}
				}
			}
		}
		if (UnlockedNewCampaign) {
			ShowNewCampaignPanel(UnlockedNewCampaign);
		}
		if (SelectionRectangle) {
			// The rectangle is hidden unless a selected object exists, is active in the hierarchy,
			// and some alternative UI navigation has happened; EventSystem.current must exist.
			GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
			if (!selectedObject || !selectedObject.activeInHierarchy || !CYEMainConfig.Get().WasSomeAlternativeUiNavigation) {
				if (SelectionRectangle.GetActive()) {
					SelectionRectangle.SetActive(false);
				}
			} else {
				CYEMainConfig.Get().UpdateSelectionRectangle(SelectionRectangle, selectedObject);
			}
		}
		// Set last, so everything above sees the previous frame's values.
		WasFirstUpdate = true;
		UpdateCount++;
	}
	public void PlayEarnedRespectAnim () {
		// Moving the phase above 0 starts the pulse in Update. A call during a running pulse moves
		// its phase further.
		EarnedRespectAnimDelta += Time.unscaledDeltaTime * 3.0f;
		CYEMainConfig.Get().PlaySound("checkbox_positive");
	}
	public void PlayEarnedBeerAnim () {
		EarnedBeerAnimDelta += Time.unscaledDeltaTime * 3.0f;
		// The beer sound plays only while the game panel is shown; the respect sound plays every
		// time.
		if (IsGamePanelActive()) {
			CYEMainConfig.Get().PlaySound("beer_tribute_pick");
		}
	}
	void LateUpdate () {
		// While not paused, if no direct child of this object is active, the game panel is shown
		// again so the HUD is never left empty.
		if (Time.timeScale > 0) {
			int activeCount = 0;
			foreach (Transform child in transform) {
				if (child.gameObject.GetActive()) {
					activeCount++;
				}
			}
			if (activeCount <= 0) {
				SetGamePanelActive(true);
			}
		}
		if (IsGamePanelActive()) {
			IsStoryMapBackgroundDown = false;
		}
		// LateUpdate runs after every Update, so the flag lasts from the moment it is set until
		// the end of that frame.
		IsBattlePanelJustHidded = false;
	}
	public GameObject GetUILockingObject () {
		if (ObjectsLockingUI.Count > 0) {
			foreach (GameObject obj in ObjectsLockingUI) {
				if (obj && obj.GetActive()) {
					return obj;
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Down and Up bracket a press on the map background; Click also closes an open battle panel.
	/// </summary>
	public void OnInStoryMapBackgroundDown () {
		CanMoveSquad = true;
		IsStoryMapBackgroundDown = true;
	}
	public void OnInStoryMapBackgroundClick () {
		IsStoryMapBackgroundDown = false;
		CanMoveSquad = true;
		// Closing the battle panel this way also clears the flag that SetBattlePanelActive just
		// raised and restores the game speed.
		if (IsBattlePanelActive())
		{
			SetGamePanelActive (true);
			SetBattlePanelActive (false);
			IsBattlePanelJustHidded = false;
			Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;
		}
	}
	public void OnInStoryMapBackgroundHover () {
	}
	public void OnInStoryMapBackgroundUp () {
		IsStoryMapBackgroundDown = false;
	}
	/// <summary>
	/// Blocks squad movement until Update counts five frames with the battle panel hidden.
	/// </summary>
	public void OnInStoryMapPanelClick () {
		Debug.Log("OnInStoryMapPanelClick");
		NotifyCantMoveSquad();
	}
	public void OnInStoryMapMenuShow () {
		Time.timeScale = 0;
	}
	/// <summary>
	/// Restores the game speed and clears the campaign's current battle selection; a current
	/// campaign must be loaded.
	/// </summary>
	public void OnInStoryMapMenuHide () {
		NotifyCantMoveSquad();
		Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;
		CYEGameStateController.Get ().CurrentCampaign.CurrentBattleNameID = string.Empty;
		CYEGameStateController.Get ().CurrentCampaign.IsCurrentStoryBattle = false;
	}

	/// <summary>
	/// Loads the scene named after the battle's GameObject, through the loading screen when one
	/// exists. Nothing happens without a current battle.
	/// </summary>
	public void OnLetsGo () {
		Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;
		NotifyCantMoveSquad();
		if (CurrentBattle) {
			CurrentBattle.PrevUnlockStateForArea = false;
			if (CYELoadingScreenUI.Get()) {
				CYELoadingScreenUI.Get().FateToScene(CurrentBattle.gameObject.name, false);
			} else {
				Application.LoadLevel(CurrentBattle.gameObject.name);
			}
			return;
		}
	}
	/// <summary>
	/// Marks the current battle won without playing it. It unlocks a locked target area and
	/// rebuilds the draw path at once if the map is not yet initialized, or schedules the rebuild
	/// otherwise. The flag is set in both branches, so every battle continues to the reward step.
	/// </summary>
	public void OnJustWin () {
		Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;
		if (CurrentBattle) {
			CurrentBattle.BattleState = CYEWorldController.Get().GetBattleStateFromSave(CurrentBattle.gameObject.name, true);
			CurrentBattle.PrevUnlockStateForArea = false;
			bool alreadyWon = false;
			bool justUnlockedSomething = false;
			if (CurrentBattle.StoryAreaToUnlock && !CurrentBattle.StoryAreaToUnlock.IsUnlocked) {
				alreadyWon = true;
				CurrentBattle.StoryAreaToUnlock.SetIsUnlockedState(true, true);
				if (!CYEWorldController.Get().StoryMapController.IsInitialized()) {
					// In this branch IsInitialized() is false, so false is passed.
					CYEWorldController.Get().StoryMapController.RebuildDrawPath(
						CYEWorldController.Get().StoryMapController.IsInitialized());
				} else {
					CYEWorldController.Get().StoryMapController.SetNewRebuildDrawPathTime();
				}
			} else {
				alreadyWon = true;
			}
			if (alreadyWon) {
				// Rewards are granted only on the first win, and goal rewards only while the
				// battle has no respect yet.
				if (CurrentBattle.BattleState != null && !CurrentBattle.BattleState.WasWon) {
					CurrentBattle.BattleState.SetWon();
					if (CurrentBattle.BattleState.Statistics != null) {
						CurrentBattle.BattleState.Statistics.Visits++;
						CYEGameStateController.Get().GameState.GlobalStatistics.Visits++;
						CurrentBattle.BattleState.Statistics.Wins++;
						CYEGameStateController.Get().GameState.GlobalStatistics.Wins++;
					}
					if (CurrentBattle.BattleState.ObtainedRespectPoints <= 0) {
						if (CurrentBattle.BattleDataPrefab) {
							if (CurrentBattle.BattleState.AchievedGoals == null) {
								CurrentBattle.BattleState.AchievedGoals = new List<CYEMissionGoalState>();
							}
							// Each goal on the data prefab gets a saved goal state if none matches
							// its NameID, and its Respect and Beer rewards go to both the battle
							// and the campaign. A goal without a Respect reward gives 1 respect.
							// For goals {Respect 2, Beer 1} and {no rewards}, respect rises by 3
							// and beer by 1.
							foreach (CYEMissionGoal goal in CurrentBattle.BattleDataPrefab.GetComponents<CYEMissionGoal>()) {
								bool haveGoalState = false;
								foreach (CYEMissionGoalState goalState in CurrentBattle.BattleState.AchievedGoals) {
									if (goalState.NameID == goal.NameID) {
										haveGoalState = true;
										break;
									}
								}
								if (!haveGoalState) {
									CYEMissionGoalState newGoalState = new CYEMissionGoalState();
									newGoalState.NameID = goal.NameID;
									CurrentBattle.BattleState.AchievedGoals.Add(newGoalState);
								}
								bool wasRespect = false;
								foreach (CYEGoalReward reward in goal.Rewards) {
									if (reward.Name.Equals("Respect")) {
										CurrentBattle.BattleState.ObtainedRespectPoints += (int)reward.Quantity;
										CYEGameStateController.Get().CurrentCampaign.RespectPoints += (int)reward.Quantity;
										wasRespect = true;
									}
									else if (reward.Name.Equals("Beer")) {
										CurrentBattle.BattleState.BeersToEarn += (int)reward.Quantity;
										CYEGameStateController.Get().CurrentCampaign.BeerCount += (int)reward.Quantity;
									}
								}
								if (!wasRespect) {
									CurrentBattle.BattleState.ObtainedRespectPoints += 1;
									CYEGameStateController.Get().CurrentCampaign.RespectPoints += 1;
								}
							}
						} else {
							Debug.LogError("No BattleDataPrefab for CurrentBattle");
							// Without a data prefab the battle still gives one respect point.
							if (CurrentBattle.BattleState.ObtainedRespectPoints <= 0) {
								CurrentBattle.BattleState.ObtainedRespectPoints += 1;
								CYEGameStateController.Get().CurrentCampaign.RespectPoints += 1;
							}
						}
					}
				} else {
				}
				// Saves and clears CurrentBattle, so a second call does nothing until
				// ShowBattleScreen runs again.
				UpdateStatisticsPanel();
				CurrentBattle.UpdateBattleState();
				CYEGameStateController.Get().SaveState();
				CurrentBattle = null;
			}
		}
	}
	/// <summary>
	/// For each counter, a value that differs from its Last value starts the pulse, records the new
	/// Last value, updates the achievement totals and rewrites the text. With respect 5 and Last 3,
	/// the text becomes "5"; the next call finds no change and leaves it untouched unless
	/// WasFirstUpdate is still false.
	/// </summary>
	public void UpdateStatisticsPanel () {
		if (RespectPointsText) {
			bool wasUpdated = !WasFirstUpdate;
			if (CYEGameStateController.Get().CurrentCampaign.RespectPoints != CYEGameStateController.Get().CurrentCampaign.LastRespectPoints) {
				PlayEarnedRespectAnim();
				CYEGameStateController.Get().CurrentCampaign.LastRespectPoints = CYEGameStateController.Get().CurrentCampaign.RespectPoints;
				CYEGameStateController.Get().UpdateTotalRespectPointsForAchievementSteps(true);
				wasUpdated = true;
			}
			if (wasUpdated) {
				RespectPointsText.text = CYEGameStateController.Get().CurrentCampaign.RespectPoints.ToString();
			}
		}
		if (BeerCountText) {
			bool wasUpdated = !WasFirstUpdate;
			if (CYEGameStateController.Get().CurrentCampaign.BeerCount != CYEGameStateController.Get().CurrentCampaign.LastBeerCount) {
				// A beer change spawns a random pickup sound here, and PlayEarnedBeerAnim may also
				// play its own.
				CYESoundManager.Get().SpawnRandomSound(CYEMainConfig.Get().AudioSettings.BeerTributePickSounds, Vector3.zero, 1.0f);
				PlayEarnedBeerAnim();
				CYEGameStateController.Get().CurrentCampaign.LastBeerCount = CYEGameStateController.Get().CurrentCampaign.BeerCount;
				CYEGameStateController.Get().UpdateTotalBeerForAchievementSteps(true);
				wasUpdated = true;
			}
			if (wasUpdated) {
				BeerCountText.text = CYEGameStateController.Get().CurrentCampaign.BeerCount.ToString();
			}
		}
	}

	public void ShowBattleScreen (CYEStoryMapBattleController currentBattle, int requairedRespectPoints) {
		// The battle is stored even while paused, but the panel is filled only when a battle is
		// given and time is running.
		CurrentBattle = currentBattle;
		CYEBattleDescription description = null;
		if (CurrentBattle && Time.timeScale > 0) {
			SetGamePanelActive(false);
			SetBattlePanelActive(true);
			// Every marker and goal label is hidden first, so goals from a previously shown battle
			// do not remain.
			foreach (GameObject child in RespectObjects) {
				child.SetActive(false);
			}
			if (MainGoalText) {
				MainGoalText.enabled = false;
				MainGoalText.gameObject.SetActive(false);
			}
			if (MainGoalDescText) {
				MainGoalDescText.enabled = false;
			}
			if (AdditionalGoalText1) {
				AdditionalGoalText1.enabled = false;
				AdditionalGoalText1.gameObject.SetActive(false);
			}
			if (AdditionalGoalDescText1) {
				AdditionalGoalDescText1.enabled = false;
			}
			if (AdditionalGoalText2) {
				AdditionalGoalText2.enabled = false;
				AdditionalGoalText2.gameObject.SetActive(false);
			}
			if (AdditionalGoalDescText2) {
				AdditionalGoalDescText2.enabled = false;
			}

			if (CurrentBattle.BattleDataPrefab) {
				description = CurrentBattle.BattleDataPrefab.GetComponent<CYEBattleDescription>();
				if (description) {
					BattleNameText.text = description.GetBattleName();

					if (BattleDescText) {
						BattleDescText.text = description.GetBattleDescription() + "\n\n";
					}
					// Goals are listed only when the campaign has enough respect; otherwise the
					// panel shows the requirement below.
					if (CYEGameStateController.Get().CurrentCampaign.RespectPoints < requairedRespectPoints) {
					} else {
						CYEBattleState currentBattleState = CYEWorldController.Get().GetBattleStateFromSave(CurrentBattle.BattleDataPrefab . name, false);
						CYEMissionGoal[] goals = CurrentBattle.BattleDataPrefab.GetComponents<CYEMissionGoal>();
						List<CYEMissionGoal> enabledGoalsList = new List<CYEMissionGoal>();
						bool isSomeMainGoalUnachived = CYEMissionController.CheckIsSomeUnachievedMainGoal(
							goals, currentBattleState, false, false);
						// Disabled goal components are left out, and the rest are sorted with
						// CompareMissionGoal.
						foreach (CYEMissionGoal goal in goals) {
							if (!goal.enabled) {
								continue;
							}
							enabledGoalsList.Add(goal);
						}
						CYEMissionController.CompareMissionGoal compare = new CYEMissionController.CompareMissionGoal();
						enabledGoalsList.Sort(compare);
						if (enabledGoalsList.Count > 0) {
							int index = 0;
							foreach (CYEMissionGoal goal in enabledGoalsList) {
								bool alreadyWon = false;
								if (currentBattleState != null) {
									// A goal counts as achieved when the saved battle state has a
									// goal state with the same NameID.
									foreach (CYEMissionGoalState goalState in currentBattleState.AchievedGoals) {
										if (goalState.NameID == goal.NameID) {
											alreadyWon = true;
											break;
										}
									}
								} else {
									Debug.Log("CurrentBattleState == null");
								}
								if (index < RespectObjects.Count) {
									GameObject child = RespectObjects[index];
									child.SetActive(true);
									Image stickImage = null;
									Image headImage = null;
									Transform trans = child.transform.FindChild("StickImage");
									if (trans) {
										stickImage = trans.GetComponent<Image>();
									}
									trans = child.transform.FindChild("HeadImage");
									if (trans) {
										headImage = trans.GetComponent<Image>();
									}
									// The HeadImage of the marker shows only for achieved goals.
									if (headImage) {
										headImage.enabled = alreadyWon;
									}
								}
								index++;
								// The index is already incremented here. Main goals use the main
								// slot at any position; other goals use slot 1 at position 2 and
								// slot 2 at position 3. For the sorted list [main, A, B]: main
								// goes to the main slot, A to slot 1 and B to slot 2. Goals past
								// the third get a marker only.
								if (index <= 3) {
									Text goalText = null;
									Text goalDescText = null;
									if (goal.IsMainGoal) {
										goalText = MainGoalText;
										goalDescText = MainGoalDescText;
									} else if (index == 2) {
										goalText = AdditionalGoalText1;
										goalDescText = AdditionalGoalDescText1;
									} else if (index == 3) {
										goalText = AdditionalGoalText2;
										goalDescText = AdditionalGoalDescText2;
									}
									if (goalText) {
										// With this setting on and the battle not won, unachieved
										// additional goals show placeholder text; continue moves
										// to the next goal.
										if (CYEMainConfig.Get().GameplaySettings.HideAdditionalGoalsBeforeMain) {
											if (currentBattleState == null || !currentBattleState.WasWon) {
												if (!goal.IsMainGoal && !alreadyWon) {
													goalText.gameObject.SetActive(true);
													goalText.enabled = true;
													goalText.text = "Additional Locked Goal";
													if (goalDescText) {
														goalDescText.enabled = true;
														goalDescText.text = "???";
													}
													continue;
												}
											}
										}
										goalText.gameObject.SetActive(true);
										goalText.enabled = true;
										goalText.text = goal.GetCompiledName();
										if (goalDescText) {
											goalDescText.enabled = true;
											goalDescText.text = goal.GetCompiledDescription();
										}
									}
								}
							}
						}
					}
				} else {
					Debug.LogError("No CYEBattleDescription for CurrentBattle");
				}
			} else if (!CurrentBattle.IsVillage || CurrentBattle.Village.IsGuarded) {
				Debug.LogError("No Battle Prefab for CurrentBattle");
			}
			// Without enough respect, the required count shows as, for example, "4x", and all
			// three buttons are hidden, so the panel can only be closed with a background click.
			if (CYEGameStateController.Get().CurrentCampaign.RespectPoints < requairedRespectPoints) {
				RequairedText.gameObject.SetActive(true);
				if (!NotEnoughRespect.GetActive()) {
					NotEnoughRespect.SetActive (true);
				}
				if (GoalBorders.GetActive ()) {
					GoalBorders.SetActive (false);
				}
				BP_BackButton.SetActive(false);
				BP_JustWinButton.SetActive(false);
				BP_LetsFightButton.SetActive(false);
				RequairedText.text = requairedRespectPoints + "x";
			} else {
				if (RequairedText) {
					RequairedText.gameObject.SetActive(false);
				}
				if (NotEnoughRespect.GetActive()) {
					NotEnoughRespect.SetActive (false);
				}
				if (!GoalBorders.GetActive ()) {
					GoalBorders.SetActive (true);
				}

				BP_BackButton.SetActive(true);
				// Just Win appears only with the debug flag set.
				BP_JustWinButton.SetActive(CYEMainConfig.Get().DebugSettings.ShowDebugBattleName);
				BP_LetsFightButton.SetActive(true);
			}
		}
		// The debug name shows only when a battle description was found.
		if (IsBattlePanelActive() && BP_DebugBattleName) {
			if (CYEMainConfig.Get().DebugSettings.ShowDebugBattleName && description) {
				BP_DebugBattleName.gameObject.SetActive(true);
				BP_DebugBattleName.text = description.GetDebugBattleName();
			} else {
				BP_DebugBattleName.gameObject.SetActive(false);
			}
		}
	}
	public void OnShopButtonClick () {
		// The shop opens only when the shop UI exists and its button is active; opening it pauses
		// time and hides the game panel.
		if (CYEShopUI.Get() && CYEShopUI.Get().ShopButton && CYEShopUI.Get().ShopButton.GetActive()) {
			SetShopPanelActive(true);
			OnInStoryMapMenuShow();
			SetGamePanelActive(false);
		}
	}
	public void OnCloseShopButtonClick () {
		SetShopPanelActive (false);
		// Also clears the campaign's current battle selection and blocks squad movement.
		OnInStoryMapMenuHide ();
		SetGamePanelActive (true);
	}

	public void OnTryAgain () {
		// Time.timeScale persists across scene loads, so it is restored before reloading the
		// current level.
		Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;
		if (CYELoadingScreenUI.Get()) {
			CYELoadingScreenUI.Get().FateToScene(Application.loadedLevel, false);
		} else {
			Application.LoadLevel(Application.loadedLevel);
		}
	}
	public void OnMainMenu () {
		Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed;
		if (CYELoadingScreenUI.Get()) {
			CYELoadingScreenUI.Get().FateToScene(CYEMainConfig.Get().MainMenuSceneName, false);
		} else {
			Application.LoadLevel(CYEMainConfig.Get().MainMenuSceneName);
		}
	}
	public void FasterButtonOnClick () {
		// Does nothing while paused. It cycles 1→2→3→4→5→1 and stores the result in GameSpeed, so
		// later restores use it; any other scale, such as 1.5, becomes 1. The labels under the
		// object named "FasterButton" show ">> xN", or ">>" at 1.
		if (UnityEngine.Time.timeScale >= 1) {
			Time.timeScale = CYEMainConfig.Get().GameplaySettings.GameSpeed =
				Time.timeScale == 1 ? 2 :
					Time.timeScale == 2 ? 3 :
					Time.timeScale == 3 ? 4 :
					Time.timeScale == 4 ? 5 : 1;
			Text[] texts  = GameObject.Find("FasterButton").GetComponentsInChildren<Text>();
			foreach (Text text in texts) {
				if ((int)Time.timeScale != 1) {
					text.text = ">> x" + (int)Time.timeScale;
				} else {
					text.text = ">>";
				}
			}
		}
	}
	/// <summary>
	/// The panel opens only when it exists, the dialogue UI exists and its panel is hidden. On
	/// success it pauses time, sets the name and the button's CampaignMapName, and clears the
	/// pending campaign. Otherwise the campaign stays pending and Update retries every frame.
	/// </summary>
	public void ShowNewCampaignPanel (CYECampaignDescription campaign) {
		if (campaign) {
			UnlockedNewCampaign = campaign;
			if (NewCampaignPanel && CYEDialogueUI.Get() && !CYEDialogueUI.Get().IsDialoguePanelActive()) {
				SetNewCampaignPanelActive(true);
				Time.timeScale = 0;
				if (NewCampaignNameText) {
					NewCampaignNameText.text = campaign.GetCampaignName();
				}
				if (NewCampaignButton) {
					CYECampaignButton cmButton = NewCampaignButton.GetComponentInChildren<CYECampaignButton>();
					if (cmButton) {
						cmButton.CampaignMapName = campaign.name;
					}
				}
				UnlockedNewCampaign = null;
			}
		}
	}
	/// <summary>
	/// Resets the counter that Update uses to allow movement again.
	/// </summary>
	public void NotifyCantMoveSquad () {
		CanMoveSquad = false;
		CanMoveSquadTick = 0;
	}
}
