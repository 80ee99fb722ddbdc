/*
 * Runs a battle's mission goals: it finds the goal components in the scene, checks them against
 * the saved battle state, drives the in-game goal HUD each frame, shows the end-of-battle summary,
 * and records achievements, rewards, statistics and analytics. Start finds the UI parts and loads
 * the battle state, then LoadGoals fills AllGoals (every goal in the scene) and Goals (the
 * filtered, sorted subset that all later methods read). LateUpdate turns each counted goal into
 * challenge text and pushes it to CYEIngameUI. ShowMissionSummary either shows a view-only summary
 * or, on its first non-view call, commits results through UpdateGameStateAfterSummary and
 * UpdateMissionGoalsState before sending analytics. The flags WasShowMissionSummary and
 * IsSomeUnachievedMainGoal are shared by these paths and decide which goals count.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;
using UnityEngine.Analytics;

/// <summary>
/// Singleton MonoBehaviour; other code reaches it through Get() rather than a stored reference.
/// </summary>
public class CYEMissionController : MonoBehaviour
{
	private static CYEMissionController m_Instance = null; 
	/// <summary>
	/// Returns null on the story map when it has a StoryMapController, without caching anything.
	/// Otherwise it caches the first controller found by FindObjectOfType and returns that cached
	/// instance from then on, until ResetInstance clears it.
	/// </summary>
	public static CYEMissionController Get() 
	{ 
		if (m_Instance == null) 
		{ 
			if (CYEWorldController.IsStoryMap && CYEWorldController.Get() && CYEWorldController.Get().StoryMapController)
			{
				return null;
			}
			m_Instance = FindObjectOfType(typeof(CYEMissionController)) as CYEMissionController; 
		} 
		return m_Instance; 
	}
	
	/// <summary>
	/// Clears the cached static instance so the next Get() searches the scene again.
	/// </summary>
	public void ResetInstance()
	{
		m_Instance = null;
	}

	[HideInInspector]
	public List<CYEMissionGoal> Goals = new List<CYEMissionGoal> ();
	/// <summary>
	/// Goal template used by LoadGoals when the scene supplies no active main goal.
	/// </summary>
	public CYEMissionGoal DefaultMainGoal;

	[HideInInspector]
	public Text			TimeText;
	GameObject		PanelObject;
	[HideInInspector]
	public GameObject TimerPanelObject;

	/// <summary>
	/// Set once the end-of-battle results are committed; UpdateGameStateAfterSummary does its work
	/// only while this is false, so statistics and saving happen once per battle.
	/// </summary>
	[HideInInspector]
	public bool WasShowMissionSummary;
	/// <summary>
	/// Lets LateUpdate refresh the HUD one more time after the summary has been committed, even
	/// though WasShowMissionSummary is already set.
	/// </summary>
	bool IsJustShowMissionSummary = false;
	/// <summary>
	/// Allows exactly one HUD refresh after the game has finished, even while time is frozen.
	/// </summary>
	bool WasFirstShowAfterFinishedGame = false;
	GameObject		MissionGoalsPanel;
	Text		HeaderText;
	GameObject		GoalCompletedPanel;
	Text		GoalCompletedDescriptionText;
	GameObject		SummaryPanel;
	Text		SummaryText;
	Text		MainGoalText;
	Text		MainGoalDescText;
	Text		AdditionalGoalText1;
	Text		AdditionalGoalDescText1;
	Text		AdditionalGoalText2;
	Text		AdditionalGoalDescText2;

	GameObject		VictoryObjects;
	GameObject		FailObjects;
	GameObject		SummaryObjects;

	/// <summary>
	/// Saved state of the current battle. Its AchievedGoals list, matched by NameID, is what marks
	/// a goal as achieved in an earlier play.
	/// </summary>
	[HideInInspector]
	public CYEBattleState CurrentBattleState;
	/// <summary>
	/// True while some active main goal is not yet in the saved achieved list. While it is set,
	/// non-main goals are left out of Goals and out of most counts.
	/// </summary>
	[HideInInspector]
	public bool IsSomeUnachievedMainGoal = false;
	[HideInInspector]
	public bool WasFirstDisplay = false;
	/// <summary>
	/// Returns true when state is null. Otherwise it returns false unless real is set or the
	/// HideAdditionalGoalsBeforeMain setting is on, and then true only if some active, enabled main
	/// goal has a NameID missing from state.AchievedGoals. When the result is true and that setting
	/// is on, every non-main goal in the array also loses all three can-be-achieved flags, and is
	/// disabled if disableUnachieveable is set. Example: main A and extra B with nothing saved
	/// gives true and B is locked.
	/// </summary>
	public static bool CheckIsSomeUnachievedMainGoal(CYEMissionGoal[] goals, CYEBattleState state, bool disableUnachieveable = false, bool real = false)
	{
		bool result = true;

		if (state != null)
		{
			result = false;
			// With real false and the setting off, the search is skipped and the result stays
			// false.
			if (real || CYEMainConfig.Get().GameplaySettings.HideAdditionalGoalsBeforeMain)
			{
				for (int i = 0; i < goals.Length; i ++)
				{	
					CYEMissionGoal goal = goals[i];	
					if (!goal.isActiveAndEnabled)
					{
						continue;
					}
					if (goal.IsMainGoal)
					{
						bool alredyAchieved = false;
						foreach (CYEMissionGoalState state_goal in state.AchievedGoals)
						{
							if (state_goal.NameID == goal.NameID)
							{
								alredyAchieved = true;
								break;
							}
						}

						if (!alredyAchieved)
						{
							result = true;
							break;
						}
					}
				}

				// This side effect runs only under the setting, even when real forced the search.
				if (result && CYEMainConfig.Get().GameplaySettings.HideAdditionalGoalsBeforeMain)
				{
					for (int i = 0; i < goals.Length; i ++)
					{	
						CYEMissionGoal goal = goals[i];	
						if (!goal.IsMainGoal)
						{
							goal.PermanentlyCanBeAchieved = false;
							goal.PrevPermanentlyCanBeAchieved = false;
							goal.CanBeAchieved = false;

							if (disableUnachieveable)
							{
								goal.enabled = false;
							}
						}
					}
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Clears the win flag and the respect icons. Start rebuilds the icons only when this list is
	/// empty, so each controller instance builds them once.
	/// </summary>
	void Awake()
	{
		BattleIsJustWon = false;
		TimerPanelObject = CYEIngameUI.Get ().TimerPanelObject;
		RespectObjects.Clear ();
	}
	
	// Use this for initialization
	void Start ()
	{
		if (TimerPanelObject)
		{
			PanelObject	 	= TimerPanelObject.transform.FindChild("Panel").gameObject;
			TimeText			= PanelObject.transform.FindChild("TimeText").GetComponent<Text>();
		}

		if (!CYEIngameUI.Get())
		{
			return;
		}

		// Every lookup below is by child name in the goals panel hierarchy. A renamed child leaves
		// its field null, and the unguarded FindChild calls for the goal text fields would then
		// throw.
		MissionGoalsPanel = CYEIngameUI.Get ().MissionGoalsPanel;
		if (MissionGoalsPanel)
		{
			Transform tmp = MissionGoalsPanel.transform.FindChild("SimplePanel");

			tmp = MissionGoalsPanel.transform.FindChild("GoalCompletedPanel");
			if (tmp)
			{
				GoalCompletedPanel	 	= tmp.gameObject;
			}
			if (GoalCompletedPanel)
			{
				tmp = tmp.FindChild("Goal");
				if (tmp)
				{
					GoalCompletedDescriptionText			= tmp.GetComponent<Text>();
				}

				GoalCompletedPanel.SetActive(false);
			}

			tmp = MissionGoalsPanel.transform.FindChild("SummaryPanel");
			if (tmp)
			{
				SummaryPanel = tmp.gameObject;
			}
			if (SummaryPanel)
			{
				tmp = tmp.FindChild("Summary");
				if (tmp)
				{
					SummaryText = tmp.GetComponent<Text>();
				}
				SummaryPanel.SetActive(true);

				MainGoalText = SummaryPanel.transform.FindChild("MainGoalText").GetComponent<Text>();
				MainGoalText.enabled = false;
				MainGoalDescText = MainGoalText.transform.FindChild("MainGoalDescText").GetComponent<Text>();
				MainGoalDescText.enabled = false;

				AdditionalGoalText1 = SummaryPanel.transform.FindChild("AdditionalGoalText1").GetComponent<Text>();
				AdditionalGoalText1.enabled = false;
				AdditionalGoalDescText1 = AdditionalGoalText1.transform.FindChild("AdditionalGoalDescText1").GetComponent<Text>();
				AdditionalGoalDescText1.enabled = false;

				AdditionalGoalText2 = SummaryPanel.transform.FindChild("AdditionalGoalText2").GetComponent<Text>();
				AdditionalGoalText2.enabled = false;
				AdditionalGoalDescText2 = AdditionalGoalText2.transform.FindChild("AdditionalGoalDescText2").GetComponent<Text>();
				AdditionalGoalDescText2.enabled = false;

				tmp = SummaryPanel.transform.FindChild("Header");
				if (tmp)
				{
					HeaderText = tmp.gameObject.GetComponent<Text>();
				}

				// Builds three respect icons stacked down the left edge. Each offset is measured
				// from the previous one by the prefab's height. Example with a height of 40: icon
				// 0 spans y -65 to -25 and icon 1 spans -105 to -65, all at x 10 to 50.
				if (RespectObjects.Count <= 0)
				{
					for (int i = 0; i < 3; i ++)
					{

						GameObject respectObject = Instantiate(CYEIngameUI.Get().RespectObjectPrefab, Vector2.zero, Quaternion.identity) as GameObject;
						if (respectObject)
						{
							float size_y = respectObject.GetComponent<RectTransform>().sizeDelta.y;
							float margin_y = -25;
							respectObject.transform.SetParent(SummaryPanel.transform, true);
							respectObject.GetComponent<RectTransform>().offsetMin = new Vector2(10, margin_y - i * size_y - size_y);
							respectObject.GetComponent<RectTransform>().offsetMax = new Vector2(10 + size_y, margin_y - i * size_y);
							respectObject.transform.localScale = new Vector3(1, 1, 1);
							RespectObjects.Add(respectObject);
						}
					}
				}

				// The summary panel starts hidden; ShowMissionSummary relies on it being inactive
				// before it builds a new view.
				SummaryPanel.SetActive(false);
			}
		}
		
		// Outside the story map the saved state is keyed by the loaded scene's name. On the story
		// map, Update sets it instead. It has to be loaded before LoadGoals, which compares goals
		// against it.
		if (!CYEWorldController.Get().StoryMapController)
		{
			CurrentBattleState 	= 	CYEWorldController.Get().GetBattleStateFromSave(Application.loadedLevelName, true);
		}

		LoadGoals();
	}



	
	[HideInInspector]
	public List<CYEGoalReward> TotalRewards = new List<CYEGoalReward> ();
	/// <summary>
	/// Orders goals by ascending SortID and puts a main goal before a non-main goal when their
	/// SortIDs are equal. Any other tie returns 0, and List.Sort is not stable, so tied goals may
	/// swap places.
	/// </summary>
	public class CompareMissionGoal : IComparer<CYEMissionGoal>
	{
		public int Compare(CYEMissionGoal x, CYEMissionGoal y)
		{
			if (x.SortID < y.SortID)
			{
				return -1;
			}
			else if (x.SortID > y.SortID)
			{
				return 1;
			}
			else if (x.SortID == y.SortID)
			{
				if (x.IsMainGoal && !y.IsMainGoal)
				{
					return -1;
				}
				else if (!x.IsMainGoal && y.IsMainGoal)
				{
					return 1;
				}
			}
			
			return 0;
		}
	}

	
	/// <summary>
	/// Opens the view-only summary and freezes time. It does nothing when there are no goals or
	/// when the ShowMissionGoalsOnStart debug setting is off.
	/// </summary>
	public void DisplayGoals()
	{
		Debug.Log ("DisplayGoals()");
		if (Goals.Count <= 0 || !CYEMainConfig.Get().DebugSettings.ShowMissionGoalsOnStart)
		{
			return;
		}
		MissionGoalsPanel.SetActive (true);
		Time.timeScale = 0;
		CYEIngameUI.Get().SetGamePanelActive(false);
		ShowMissionSummary (true);
	}
	

	public void FirstDisplayGoals()
	{
		WasFirstDisplay = true;
		if (!WasFirstDisplay)
		{
			DisplayGoals ();
			
			WasFirstDisplay = true;
			
			CYEGameStateController.Get ().GameState.CanShowGoalsOnStart = false;
		}

	}

	/// <summary>
	/// Needs AllGoals to be filled already. It recomputes IsSomeUnachievedMainGoal, which may also
	/// lock additional goals, then appends each enabled goal whose NameID is not yet in the list.
	/// Non-main goals are skipped while a main goal is still unachieved. The list is sorted at the
	/// end. When two goals share a NameID, only the first one is kept.
	/// </summary>
	public void UpdateGoals(List<CYEMissionGoal> goals2update)
	{		
		IsSomeUnachievedMainGoal = CheckIsSomeUnachievedMainGoal (AllGoals, CurrentBattleState);
		
		foreach (CYEMissionGoal goal in AllGoals)
		{	
			if (!goal.enabled || (IsSomeUnachievedMainGoal && !goal.IsMainGoal))
			{
				continue;
			}
			// found stays true only when no goal with the same NameID is already in the list.
			bool found = true;
			foreach (CYEMissionGoal goal1 in goals2update)
			{
				if (goal1.NameID == goal.NameID)
				{
					found = false;
					break;
				}
			}
			if (found)
			{
				goals2update.Add(goal);
			}
		}

		
		CompareMissionGoal comparer = new CompareMissionGoal();
		goals2update.Sort (comparer);
	}

	/// <summary>
	/// Rebuilds Goals from a fresh scene scan and marks goals that were already saved as achieved.
	/// It returns true when at least one goal is counted, and false when there are none or no goals
	/// panel exists.
	/// </summary>
	public bool LoadGoals()
	{
		AllGoals = FindObjectsOfType<CYEMissionGoal> ();
		
		Goals.Clear ();
		UpdateGoals (Goals);

		bool alreadyHaveOldMainGoal = false;
		foreach (CYEMissionGoal goal in Goals)
		{	
			if (!goal.isActiveAndEnabled)
			{
				continue;
			}
			if (goal.IsMainGoal)
			{
				alreadyHaveOldMainGoal = true;
				break;
			}
		}

		// With no active main goal in Goals, a copy of DefaultMainGoal is added. When a
		// CYEBattleDescription exists, the component is copied onto its object and the temporary
		// instance is destroyed at once, so the rescan below finds only the copy.
		if (Goals.Count <= 0 || !alreadyHaveOldMainGoal)
		{
			if (DefaultMainGoal)
			{
				CYEBattleDescription battleDescription = FindObjectOfType<CYEBattleDescription>();
				CYEMissionGoal resultGoal = null;

				CYEMissionGoal tmp1 = Instantiate(DefaultMainGoal) as CYEMissionGoal;

				if (battleDescription)
				{
					resultGoal = CYECloneComponent.CopyComponent(tmp1, battleDescription.gameObject) as CYEMissionGoal;
					DestroyImmediate (tmp1.gameObject);
				}
				else
				{
					resultGoal = tmp1;
				}

				
				// Rescans the scene so the added goal appears in AllGoals and in Goals.
				AllGoals = FindObjectsOfType<CYEMissionGoal> ();
				
				Goals.Clear ();
				UpdateGoals (Goals);
			}
		}

		// The result is not kept here. The call runs for its side effect of locking every
		// additional goal in the scene while a main goal is unachieved and the hide setting is on.
		CheckIsSomeUnachievedMainGoal (AllGoals, CurrentBattleState);
		// Running this over Goals with disableUnachieveable set also disables the locked
		// additional goals, so enabled-only checks elsewhere skip them.
		IsSomeUnachievedMainGoal = CheckIsSomeUnachievedMainGoal (Goals.ToArray(), CurrentBattleState, true);

		if (MissionGoalsPanel && Goals.Count > 0)
		{
			int count = 0;
			foreach (CYEMissionGoal test_goal in Goals)
			{	
				// An inactive goal is locked and skipped, except for an inactive main goal while a
				// main goal is still unachieved, which is still counted.
				if (!test_goal.isActiveAndEnabled)
				{
					if (!IsSomeUnachievedMainGoal || !test_goal.IsMainGoal)
					{
						test_goal.PermanentlyCanBeAchieved = false;
						test_goal.PrevPermanentlyCanBeAchieved = false;
						test_goal.CanBeAchieved = false;
						continue;
					}
				}
				
				
				bool ok = false;

				if (CurrentBattleState != null)
				{
					foreach (CYEMissionGoalState goal in CurrentBattleState.AchievedGoals)
					{
						if (goal.NameID == test_goal.NameID)
						{
							ok = true;
							break;
						}
					}
				}
				// A goal found in the saved achieved list is flagged as completed in an earlier
				// play, which the HUD and summary use to tell old successes from new ones.
				if (ok)
				{
					test_goal.SetWasCompleted();
				}
				count ++;
			}

			if (count > 0)
			{
				return true;
			}
		}

		return false;
	}
	/// <summary>
	/// Returns true for the first counted goal that has just completed (completed now but not
	/// earlier) with ShowMessageBox still set. It clears that flag so each goal reports once. It
	/// checks only while time runs and the goals panel exists. It also returns true while the
	/// goal-completed panel is showing.
	/// </summary>
	public bool CheckIsSomeGoalCompleted()
	{
		if (Goals != null && Time.timeScale > 0 && MissionGoalsPanel)
		{
			foreach (CYEMissionGoal goal in Goals)
			{	
				if (goal)
				{
					if (!goal.isActiveAndEnabled && (!IsSomeUnachievedMainGoal || !goal.IsMainGoal))
					{
						continue;
					}
					if (!goal.WasCompleted && goal.IsCompleted && goal.ShowMessageBox)
					{
						goal.ShowMessageBox = false;
						return true;
					}
				}
			}
		}
		if (GoalCompletedPanel && GoalCompletedPanel.GetActive())
		{
			return true;
		}
		
		return false;
	}

	[HideInInspector]
	public bool IsJustAchievedSomeGoal = false;
	[HideInInspector]
	public bool IsEvenOneGoalAchieved = false;

	/// <summary>
	/// Set by UpdateMissionGoalsState from a goal's position (0, 1 or 2) in Goals, counting
	/// disabled entries too. They are read through the IsFirst/Second/ThirdGoalAchieved getters.
	/// </summary>
	bool FirstGoalAchieved = false;
	bool SecondGoalAchieved = false;
	bool ThirdGoalAchieved = false;

	/// <summary>
	/// Every CYEMissionGoal in the scene, enabled or not. Goals is the filtered subset taken from
	/// it.
	/// </summary>
	[HideInInspector]
	public CYEMissionGoal[] AllGoals;
	

	[HideInInspector]
	public bool BattleIsJustWon = false;
	/// <summary>
	/// Makes analytics run at most once per controller. It is set even when no event was sent.
	/// </summary>
	bool WasAnalyticsSubmited = false;

	/// <summary>
	/// Skipped on the story map and in multiplayer. Each enabled goal is sorted into lists:
	/// achieved now (active, permanently achievable and completed) or failed (active, neither
	/// achieved now nor saved as achieved). Example: three enabled goals with one completed and two
	/// not gives one achievedGoal event and two failedGoal events, each tagged "battleID-goalID",
	/// plus victory if BattleIsJustWon.
	/// </summary>
	public void SubmitAnalytics()
	{
		if (WasAnalyticsSubmited || CYEWorldController.Get().StoryMapController || CYEWorldController.Get().IsMultiplayer())
		{
			return;
		}

		if (CurrentBattleState != null && CYEGameStateController.Get ().CurrentCampaign != null)
		{		

			Debug.Log ("=== Analytics === START");
			string nowAchievedGoalID = "";
			
			int index = 0;
			int goalsCount = 0;

			List<string> nowAchievedGoalIDs = new List<string> ();
			List<string> alreadyAchievedGoalIDs = new List<string> ();
			List<string> notAchievedGoalIDs = new List<string> ();
			List<string> goals_for_never_achived = new List<string> ();
			foreach (CYEMissionGoal goal in Goals)
			{
				if (!goal.enabled)
				{
					continue;
				}
				goalsCount ++;
				Debug.Log (index + " " + goal.GetCompiledName());
				
				bool alreadyAchieved = false;
				bool wasAchievedNow = false;

				// The saved check reads the world controller's battle state, not
				// CurrentBattleState. A saved goal is only kept out of the failed list; if it is
				// completed now, it still counts as achieved now.
				if (CYEWorldController.Get().BattleState != null)
				{
					foreach (CYEMissionGoalState goal2 in CYEWorldController.Get().BattleState.AchievedGoals)
					{
						if (goal2.NameID == goal.NameID)
						{
							Debug.Log (index + " was acheived");
							alreadyAchievedGoalIDs.Add (goal.NameID);
							alreadyAchieved = true;
							break;
						}
					}
				}
				
				if (goal && goal.isActiveAndEnabled)
				{
					if (goal.PermanentlyCanBeAchieved && goal.IsCompleted)
					{
						Debug.Log (index + " is acheived");
						nowAchievedGoalIDs.Add (goal.NameID);
						if (nowAchievedGoalID != "")
						{
							nowAchievedGoalID += ", ";
						}
						nowAchievedGoalID += goal.NameID;
					}
					else if (!alreadyAchieved)
					{
						notAchievedGoalIDs.Add (goal.NameID);
					}
				}

				index ++;
			}

			// Victory needs a fresh win, at least one goal achieved now, and at least one enabled
			// goal not counted as failed.
			if (BattleIsJustWon && nowAchievedGoalIDs.Count > 0 && notAchievedGoalIDs.Count < goalsCount)
			{
				Debug.Log ("eventName: victory");
				Debug.Log ("battle_id: " + CurrentBattleState.NameID);

				AnalyticsResult result = Analytics.CustomEvent("victory", new Dictionary<string, object>
				                                               {
					{ "battle_id", CurrentBattleState.NameID}
				});
				Debug.Log("result: " + result);
				Debug.Log("");
			}

			// Defeat is sent when every counted goal failed and none was achieved now, whatever
			// the win flag says.
			if (notAchievedGoalIDs.Count >= goalsCount && nowAchievedGoalIDs.Count <= 0)
			{
				Debug.Log ("eventName: defeat");
				Debug.Log ("battle_id: " + CurrentBattleState.NameID);

				AnalyticsResult result = Analytics.CustomEvent("defeat", new Dictionary<string, object>
				                                               {
					{ "battle_id", CurrentBattleState.NameID}
				});
				Debug.Log("result: " + result);
				Debug.Log("");
			}


			if (notAchievedGoalIDs.Count > 0)
			{
				Debug.Log ("neverAcheviedGoalID");

				foreach (string goalID in notAchievedGoalIDs)
				{

					Debug.Log ("eventName: failedGoal");
					
					string battle_and_goal_id = CurrentBattleState.NameID + "-" + goalID;
					Debug.Log ("battle_and_goal_id: " + battle_and_goal_id);
					AnalyticsResult result = Analytics.CustomEvent("failedGoal", new Dictionary<string, object>
					                                               {
						{ "battle_and_goal_id", battle_and_goal_id}
					});
					Debug.Log("result: " + result);
					Debug.Log("");
				}
			}

			if (nowAchievedGoalIDs.Count > 0)
			{
				Debug.Log ("nowAcheviedGoalIDs");
				
				foreach (string goalID in nowAchievedGoalIDs)
				{
					Debug.Log ("eventName: achievedGoal");
					
					string battle_and_goal_id = CurrentBattleState.NameID + "-" + goalID;
					Debug.Log ("battle_and_goal_id: " + battle_and_goal_id);
					AnalyticsResult result = Analytics.CustomEvent("achievedGoal", new Dictionary<string, object>
					{
						{"battle_and_goal_id", battle_and_goal_id}
					});
					Debug.Log("result: " + result);
					Debug.Log("");
				}
			}

			Debug.Log ("=== Analytics === END");
		}

		// Set outside the state check, so a missing battle state or campaign also uses up the
		// single submission.
		WasAnalyticsSubmited = true;
	}
	
	/// <summary>
	/// With only_show false it does not build the summary view. It commits results through
	/// UpdateGameStateAfterSummary, opens the pause menu with the win or lose variant, focuses the
	/// matching button, hides the back-to-battle button and sends analytics. It returns false once
	/// results were already committed. With only_show true it builds the goal summary panel and
	/// returns true, or true if the panel is already open.
	/// </summary>
	public bool ShowMissionSummary(bool only_show = false)
	{
		Debug.Log ("ShowMissionSummary: only_show = " + only_show);
		if (!only_show)
		{
			if (UpdateGameStateAfterSummary())
			{
				CYEIngameUI.Get().SetPausePanelActive(true);
				CYEIngameUI.Get().OnIngameMenuShow();
				CYEIngameUI.Get().SetGamePanelActive(false);
				
				// Selecting a button gives keyboard and gamepad navigation a starting point: the
				// campaign map after a win, retry otherwise.
				if (EventSystem.current)
				{
					if (CYEWorldController.Get().GameResult == CYE_GAMERESULTTYPE.PLAYER1WINS)
					{
						EventSystem.current.SetSelectedGameObject(CYEIngameUI.Get().GetCampaignMapButton());
					}
					else
					{
						EventSystem.current.SetSelectedGameObject(CYEIngameUI.Get().GetTryAgainButton());
					}
				}

				Transform sub_trans = CYEIngameUI.Get().SimplePanelInPausePanel.transform.FindChild("BackToBattleButton");
				if (sub_trans)
				{
					sub_trans.gameObject.SetActive(false);
				}

				SubmitAnalytics();

				return true;
			}

			return false;
		}

		// Builds a new view only when goals exist and the summary panel is closed; an open panel
		// falls through to the check at the end.
		if (Goals.Count > 0 && MissionGoalsPanel && !SummaryPanel.GetActive())
		{
			if (!WasShowMissionSummary || only_show)
			{
				if (!only_show)
				{
					WasShowMissionSummary = true;
					IsJustShowMissionSummary = true;
				}


				// The header object groups are looked up lazily and cached on first use.
				if (SummaryObjects == null)
				{
					SummaryObjects 	= SummaryPanel.transform.FindChild("SummaryObjects").gameObject;
				}
				if (VictoryObjects == null)
				{
					VictoryObjects 	= SummaryPanel.transform.FindChild("VictoryObjects").gameObject;
				}
						
				if (FailObjects == null)
				{
					FailObjects 	= SummaryPanel.transform.FindChild("FailObjects").gameObject;
				}
				
				if (only_show)
				{
					VictoryObjects.SetActive(false);
					FailObjects.SetActive(false);
					SummaryObjects.SetActive(true);

					HeaderText.text = "Mission Summary";
				}
				else if (CYEWorldController.Get().GameResult == CYE_GAMERESULTTYPE.PLAYER1WINS)
				{
					VictoryObjects.SetActive(true);
					FailObjects.SetActive(false);
					SummaryObjects.SetActive(false);
			
					HeaderText.text = "Victory!";
				}
				else
				{
					VictoryObjects.SetActive(false);
					FailObjects.SetActive(true);
					SummaryObjects.SetActive(false);

					HeaderText.text = "Fail";
				}





				// Time is frozen while the summary is open, and Update keeps it at zero while the
				// goals panel stays open.
				Time.timeScale = 0;
				foreach (GameObject respectObject in RespectObjects)
				{
					respectObject.SetActive(false);
				}

				bool prevIsSomeUnachievedMainGoal = IsSomeUnachievedMainGoal;
				if (!only_show)
				{
					Get().UpdateMissionGoalsState();
				}
				// Starts from every goal in the scene, not just Goals. UpdateGoals adds nothing
				// new to it but sorts it. The flag is saved and restored around that call so
				// opening the summary does not change IsSomeUnachievedMainGoal.
				List<CYEMissionGoal> AllGoalss = new List<CYEMissionGoal>();
				AllGoalss.Clear();
				
				// Every goal in Goals is re-enabled, so additional goals disabled by LoadGoals
				// appear in the summary.
				foreach (CYEMissionGoal goal in Goals)
				{
					goal.enabled = true;
				}
				foreach (CYEMissionGoal goal in AllGoals)
				{
					AllGoalss.Add(goal);
				}
				
				bool prevIsSomeUnachievedMainGoal2 = IsSomeUnachievedMainGoal;
				
				UpdateGoals(AllGoalss);
				IsSomeUnachievedMainGoal = prevIsSomeUnachievedMainGoal2;
				
				CYEIngameUI.Get().SetGamePanelActive(false);
				MissionGoalsPanel.SetActive (true);
				if (SummaryPanel)
				{
					SummaryPanel.SetActive(true);
				}
				if (GoalCompletedPanel)
				{
					GoalCompletedPanel.SetActive(false);
				}
				// The text summary is built below, but its object stays hidden; the per-goal Text
				// fields and the icons show the results.
				SummaryText.text = "";
				SummaryText.gameObject.SetActive(false);
				
				if (MissionGoalsPanel && AllGoalss.Count > 0)
				{
					int count = 0;
					foreach (CYEMissionGoal test_goal in AllGoalss)
					{	
						// Uses the same counting rule as LoadGoals: an inactive goal is shown only
						// if it is a main goal while a main goal is still unachieved.
						if (!test_goal.isActiveAndEnabled)
						{
							if (!IsSomeUnachievedMainGoal || !test_goal.IsMainGoal)
							{									
								continue;
							}
						}
						
						bool ok = false;
						
						if (CurrentBattleState != null)
						{
							foreach (CYEMissionGoalState goal in CurrentBattleState.AchievedGoals)
							{
								if (goal.NameID == test_goal.NameID)
								{
									ok = true;
									break;
								}
							}
						}
						
						// Colour rule: red for a goal that can no longer be achieved and is not
						// completed, yellow for one completed in an earlier play, white otherwise.
						Color color = new Color(1, 1, 1, 1);
						if (!test_goal.PermanentlyCanBeAchieved &&!test_goal.IsCompleted)
						{
							color = new Color(1, 0, 0, 1);
						}
						else if (test_goal.WasCompleted)
						{
							color = new Color(1, 1, 0, 1);
						}

						// Only the first three shown goals get a respect icon; its head image is
						// lit only when the goal is completed now and also saved as achieved.
						if (count < RespectObjects.Count)
						{
							GameObject respectObject = RespectObjects[count];
							if (respectObject)
							{
								respectObject.SetActive(true);

								// These two fields are scratch references, reassigned for each
								// icon.
								StickImage = null;
								HeadImage = null;
								Transform sub_trans = respectObject.transform.FindChild("StickImage");
								if (sub_trans)
								{
									StickImage = sub_trans.GetComponent<Image>();
								}
								sub_trans = respectObject.transform.FindChild("HeadImage");
								if (sub_trans)
								{
									HeadImage = sub_trans.GetComponent<Image>();
								}

								if (HeadImage)
								{
									HeadImage.enabled = test_goal.IsCompleted && ok;
								}

								if (StickImage)
								{
									StickImage.GetComponent<Image>().color = color;
								}
								if (HeadImage)
								{
									HeadImage.GetComponent<Image>().color = color;
								}
							}
						}

						
						// Marks use braces for goals completed in an earlier play and brackets
						// otherwise, with + or - for completed now.
						count ++;
						if (count > 1)
						{
							SummaryText.text += "\n";
						}
						if (test_goal.WasCompleted)
						{						
							SummaryText.text += (test_goal.IsCompleted ? "{+} " : "{-} ");
						}
						else
						{
							SummaryText.text += (test_goal.IsCompleted ? "[+] " : "[-] ");
						}
						SummaryText.text += test_goal.Description;
						// A main goal in the first three fills the main slots whatever its
						// position. Positions 2 and 3 fill the two additional slots. Example:
						// sorted main, extra, extra fills all three. A non-main goal in position 1
						// gets no slot.
						if (count <= 3)
						{
							Text t1 = null;
							Text t2 = null;
							if (test_goal.IsMainGoal)
							{
								t1 = MainGoalText;
								t2 = MainGoalDescText;
							}
							else if (count == 2)
							{
								t1 = AdditionalGoalText1;
								t2 = AdditionalGoalDescText1;
							}
							else if (count == 3)
							{
								t1 = AdditionalGoalText2;
								t2 = AdditionalGoalDescText2;
							}
							
							if (t1)
							{
								// Under the hide setting, while the battle is unwon or a main goal
								// is outstanding, an additional goal not yet saved as achieved
								// shows as a cyan locked entry instead of its real name and
								// description.
								if (CYEMainConfig.Get().GameplaySettings.HideAdditionalGoalsBeforeMain)
								{
									if (CurrentBattleState == null || !CurrentBattleState.WasWon || IsSomeUnachievedMainGoal)
									{
										if (!test_goal.IsMainGoal && !ok)
										{
											t1.enabled = true;
											t1.text = "Additional Locked Goal";
											t1.color = Color.cyan;

											if (t2)
											{
												t2.enabled = true;
												t2.text = "???";
												t2.color = Color.cyan;
											}
											continue;
										}
									}
								}

								t1.enabled = true;
								t1.text = test_goal.Name;
								t1.color = color;

								
								if (t2)
								{
									t2.enabled = true;
									t2.text = test_goal.Description;
									t2.color = color;
								}
							}
						}
					}
				}
			
				return true;
			}
		}

		if (SummaryPanel && SummaryPanel.GetActive())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Runs only once per battle, and only when goals exist. It commits newly completed goals and
	/// their rewards, re-enables all goals, switches the pause menu to the win or lose variant,
	/// adds one to the battle's and the global draw, win or loss count, and saves. It returns true
	/// only on that first call.
	/// </summary>
	public bool UpdateGameStateAfterSummary()
	{
		if (Goals.Count > 0 && !WasShowMissionSummary)
		{
			Debug.Log ("UpdateGameStateAfterSummary");
			WasShowMissionSummary = true;
			IsJustShowMissionSummary = true;

			
			Get().UpdateMissionGoalsState();

			
			foreach (CYEMissionGoal goal in Goals)
			{
				goal.enabled = true;
			}
			if (CYEWorldController.Get().GameResult == CYE_GAMERESULTTYPE.PLAYER1WINS)
			{
				if (CYEIngameUI.Get().PP_PauseAfterGoalWonOnly)
				{
					CYEIngameUI.Get().PP_PauseAfterGoalWonOnly.SetActive(false);
				}
				if (CYEIngameUI.Get().PP_PauseOnly)
				{
					CYEIngameUI.Get().PP_PauseOnly.SetActive(false);
				}
				if (CYEIngameUI.Get().PP_WinOnly)
				{
					CYEIngameUI.Get().PP_WinOnly.SetActive(true);
				}
				if (CYEIngameUI.Get().PP_LoseOnly)
				{
					CYEIngameUI.Get().PP_LoseOnly.SetActive(false);
				}
			}
			else
			{
				if (CYEIngameUI.Get().PP_PauseAfterGoalWonOnly)
				{
					CYEIngameUI.Get().PP_PauseAfterGoalWonOnly.SetActive(false);
				}
				if (CYEIngameUI.Get().PP_PauseOnly)
				{
					CYEIngameUI.Get().PP_PauseOnly.SetActive(false);
				}
				if (CYEIngameUI.Get().PP_WinOnly)
				{
					CYEIngameUI.Get().PP_WinOnly.SetActive(false);
				}
				if (CYEIngameUI.Get().PP_LoseOnly)
				{
					CYEIngameUI.Get().PP_LoseOnly.SetActive(true);
				}
			}

			
			CYEBattleState battle = CYEWorldController.Get().BattleState;
			if (battle != null)
			{
				if (battle.Statistics != null)
				{
					if (CYEWorldController.Get().GameResult == CYE_GAMERESULTTYPE.DRAW)
					{	
						battle.Statistics.Draws ++;
						CYEGameStateController.Get().GameState.GlobalStatistics.Draws ++;
					}
					else if (CYEWorldController.Get().GameResult == CYE_GAMERESULTTYPE.PLAYER1WINS)
					{
						battle.Statistics.Wins ++;
						CYEGameStateController.Get().GameState.GlobalStatistics.Wins ++;
					}
					else if (CYEWorldController.Get().GameResult == CYE_GAMERESULTTYPE.PLAYER2WINS)
					{
						battle.Statistics.Loses ++;
						CYEGameStateController.Get().GameState.GlobalStatistics.Loses ++;
					}
				}
			}
			CYEGameStateController.Get().SaveState ();

			return true;
		}

		return false;
	}
	/// <summary>
	/// Returns false when Goals is empty or when any counted goal is incomplete; otherwise true.
	/// Inactive goals are skipped, except inactive main goals while a main goal is still
	/// unachieved.
	/// </summary>
	public bool CheckThatAllGoalsAreCompleted()
	{
		if (Goals.Count <= 0)
		{
			return false;
		}
		
		int allCompletedCount = 0;
		int goalsCount = 0;

		foreach (CYEMissionGoal goal in Goals)
		{	
			if (!goal)
			{
				continue;
			}
			if (!goal.isActiveAndEnabled && (!IsSomeUnachievedMainGoal || !goal.IsMainGoal))
			{
				continue;
			}
			goalsCount ++;
			
			if (goal.IsCompleted)
			{
				++ allCompletedCount;
			}
			
			if (!goal.IsCompleted)
			{
				return false;
			}
		}
		
		if (allCompletedCount >= Goals.Count)
		{
			return true;
		}
		
		return true;
	}



	/// <summary>
	/// Passes real as true, so the check runs whatever the hide setting says. A null battle state
	/// makes the helper return true, so this returns false. Under the hide setting, an outstanding
	/// main goal also locks the additional goals.
	/// </summary>
	public bool CheckThatAllMainGoalsAreCompleted()
	{
		if (Goals.Count <= 0)
		{
			return false;
		}


		bool prevIsSomeUnachievedMainGoal = IsSomeUnachievedMainGoal;
		bool result = !CheckIsSomeUnachievedMainGoal (AllGoals, CurrentBattleState, false, true);
		IsSomeUnachievedMainGoal = prevIsSomeUnachievedMainGoal;

		return result;
	}



	

	/// <summary>
	/// Does nothing without a battle state and creates the achieved list when it is missing. Each
	/// goal in Goals, enabled or not, is checked in order. A goal that is completed now, was not
	/// completed in an earlier play and has no saved entry gets one, and its rewards are paid. The
	/// NameID check means repeated calls pay each goal only once per saved state.
	/// </summary>
	public void UpdateMissionGoalsState()
	{
		Debug.Log ("UpdateMissionGoalsState: " + CurrentBattleState);
		if (CurrentBattleState == null)
		{
			return;
		}
		if (CurrentBattleState.AchievedGoals == null)
		{
			CurrentBattleState.AchievedGoals = new List<CYEMissionGoalState>();
		}

		if (CurrentBattleState.AchievedGoals != null)
		{
			int index = 0;
			foreach (CYEMissionGoal goal in Get().Goals)
			{				
				if (goal.IsCompleted)
				{
					// The first completed goal switches the pause menu from the plain pause
					// variant to the after-goal-won variant.
					if (!IsEvenOneGoalAchieved)
					{
						if (CYEIngameUI.Get() && CYEIngameUI.Get().PP_PauseAfterGoalWonOnly)
						{
							if (CYEIngameUI.Get().PP_PauseOnly)
							{
								CYEIngameUI.Get().PP_PauseOnly.SetActive(false);
							}
							CYEIngameUI.Get().PP_PauseAfterGoalWonOnly.SetActive(true);
						}
					}

					IsEvenOneGoalAchieved = true;

					if (index == 0)
					{
						FirstGoalAchieved = true;
					}
					else if (index == 1)
					{
						SecondGoalAchieved = true;
					}
					else if (index == 2)
					{
						ThirdGoalAchieved = true;
					}
				}
			
				index ++;

				if (goal.IsCompleted && !goal.WasCompleted)
				{
					bool alredyAchieved = false;
					foreach (CYEMissionGoalState goal2 in CurrentBattleState.AchievedGoals)
					{
						if (goal2.NameID == goal.NameID)
						{
							alredyAchieved = true;
							break;
						}
					}

					if (!alredyAchieved)
					{
						CYEMissionGoalState new_goal = new CYEMissionGoalState();
						new_goal.NameID = goal.NameID;

						IsJustAchievedSomeGoal = true;
						
						// Without the hide setting, any newly achieved goal marks the battle as
						// won. With it, this call does not set the win.
						if (!CurrentBattleState.WasWon && !CYEMainConfig.Get().GameplaySettings.HideAdditionalGoalsBeforeMain)
						{
							CurrentBattleState.SetWon();
						}
						
						CurrentBattleState.AchievedGoals.Add(new_goal);
						Debug.Log ("CurrentBattleState.AchievedGoals.Add: " + goal.NameID);


						Debug.Log ("TotalRewards: " + goal.Rewards.Count);
						// Only rewards named "Respect" or "Beer" are paid, into the battle state
						// and the current campaign together. Other names are ignored, and the int
						// cast drops any fractional quantity.
						if (goal.Rewards.Count > 0)
						{
							foreach (CYEGoalReward goalReward in goal.Rewards)
							{
								if (goalReward.Name == "Respect")
								{
									CurrentBattleState.ObtainedRespectPoints += (int)goalReward.Quantity;
									
									CYEGameStateController.Get().CurrentCampaign.RespectPoints += (int)goalReward.Quantity;
								}
								else if (goalReward.Name == "Beer")
								{
									
									CurrentBattleState.BeersToEarn += (int)goalReward.Quantity;

									CYEGameStateController.Get().CurrentCampaign.BeerCount += (int)goalReward.Quantity;
								}
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// The three icons built in Start and reused by each summary view, in display order.
	/// </summary>
	private List<GameObject> RespectObjects = new List<GameObject>();
	private Image StickImage;
	private Image HeadImage;
	
	
	/// <summary>
	/// Makes the lose content after a failed main goal show only once.
	/// </summary>
	bool WasStuffToShowAfter = false;

	/// <summary>
	/// On the story map, the battle state follows the campaign's current battle ID each frame and
	/// is null when no battle is selected.
	/// </summary>
	void Update()
	{
		if (CYEWorldController.IsStoryMap && CYEWorldController.Get() && CYEWorldController.Get().StoryMapController)
		{
			if (CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID != null && CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID != "")
			{
				CurrentBattleState = 	CYEWorldController.Get().GetBattleStateFromSave(CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID, true);
			}
			else
			{
				CurrentBattleState = null;
			}
		}


		// Forces time to stay frozen every frame while the goals panel is open, even if other code
		// resumed it.
		if (MissionGoalsPanel && MissionGoalsPanel.GetActive())
		{
			Time.timeScale = 0;
		}
	}

	/// <summary>
	/// Refreshes the goal HUD and, under its end condition, finishes the game. It waits while a
	/// success or failure splash shows and does nothing in multiplayer.
	/// </summary>
	void LateUpdate()
	{
		// Win-only objects are shown once, because ShowObjectsOnWinBattle empties its list.
		if (BattleIsJustWon)
		{
			ShowObjectsOnWinBattle();
		}

		if (CYEIngameUI.Get())
		{

			if (CYEIngameUI.Get().SuccessSplash.GetActive() || CYEIngameUI.Get().FailureSplash.GetActive())
			{
				return;
			}
		}

		if (CYEWorldController.Get().IsMultiplayer())
		{
			return;
		}

		if (!WasShowMissionSummary || IsJustShowMissionSummary)
		{
			// By C# precedence this is (time running and the victory delay unset or elapsed) or
			// (game finished and not yet refreshed). Example: with TimeToShowVictoryScreen at 3
			// and the current value at 1.5 it waits; at 0 or 3 it runs.
			if (Time.timeScale > 0 && 
				(!CYEIngameUI.Get() || 
				 CYEIngameUI.Get().CurrentTimeToShowVictoryScreen <= 0 ||
				 CYEIngameUI.Get().CurrentTimeToShowVictoryScreen >= CYEIngameUI.Get().TimeToShowVictoryScreen) ||
				(CYEWorldController.Get().FinishedGame && !WasFirstShowAfterFinishedGame))
			{
				IsJustShowMissionSummary = false;

				if (CYEWorldController.Get().FinishedGame)
				{
					WasFirstShowAfterFinishedGame = true;
				}
				

				// IsFirstGoalIsMain stays true unless some main goal in Goals is completed neither
				// now nor earlier.
				bool hasMainGoal = false;
				int allCountGoals = 0;
				bool IsFirstGoalIsMain = true;
				int index = 0;

				foreach (CYEMissionGoal goal in Goals)
				{
					if (goal.IsMainGoal && !goal.WasCompleted && !goal.IsCompleted)
					{
						IsFirstGoalIsMain = false;
						break;
					}
				}


				// The scan below keeps the largest running timer, TakeYourTime or InTime, for the
				// timer panel, and the smallest running InTime for the "+ seconds" hints. Example:
				// InTime 120 and InTime 300, both counting, give minTimeLeft 300 and
				// minTimeLeftInTime 120.
				float minTimeLeft = 0;
			 	float minTimeLeftCounter = 0;

				float minTimeLeftInTime = -1;
				float minTimeLeftCounterInTime = -1;

				foreach (CYEMissionGoal goal in Goals)
				{					
					if (!goal.isActiveAndEnabled && (!IsSomeUnachievedMainGoal || !goal.IsMainGoal))
					{
						continue;
					}
					// allCountGoals counts unfinished goals. hasMainGoal is set when one of them
					// can still be achieved.
					if (!goal.IsCompleted)
					{
						allCountGoals ++;
					
						if (goal.CanBeAchieved)
						{
			 				hasMainGoal = true;
							if (!IsSomeUnachievedMainGoal || goal.IsMainGoal)
							{
								if (!goal.IsCompleted && goal.CanBeAchieved && goal.PermanentlyCanBeAchieved) 
								{
									
									if (goal.TakeYourTime > 0 && goal.TakeYourTimeCounter > 0 && goal.TakeYourTime > minTimeLeft)
									{
										minTimeLeft = goal.TakeYourTime;
										minTimeLeftCounter = Mathf.Max (goal.TakeYourTimeCounter, 0);
									}
									else if (goal.InTime > minTimeLeft)
									{
										minTimeLeft = goal.InTime;
										minTimeLeftCounter = Mathf.Max (goal.InTimeCounter, 0);
									}
									
									if (goal.InTime > 0 && goal.InTimeCounter > 0)
									{
										if (minTimeLeftInTime == -1 || goal.InTime < minTimeLeftInTime)
										{
											minTimeLeftInTime = goal.InTime;
											minTimeLeftCounterInTime = Mathf.Max (goal.InTimeCounter, 0);
										}
									}
									continue;
								}
							}
							// The scan stops at the first achievable goal that is gated behind an
							// outstanding main goal or can no longer be achieved for good.
							break;
						}
					}
				}

				bool prevWarning = false;
				
				// index counts only the goals that pass the filter, so it matches the HUD
				// challenge slots filled in order.
				foreach (CYEMissionGoal goal in Goals)
				{
					if (!goal.isActiveAndEnabled && (!IsSomeUnachievedMainGoal || !goal.IsMainGoal))
					{
						continue;
					}
					// challengeType is a numeric code for SetChallengeState, set by the first
					// matching rule below and possibly replaced later. challengeText stays "none"
					// when no rule writes it.
					string challengeText = "none";
					int challengeType = -1;
					bool isAIProblem = false;

					bool jump = false;
					if (!goal.IsCompleted)
					{
						if (goal.WithoutRecruiting)
						{
							challengeType = 10;
							challengeText = "";
						}
						else if (goal.RequiredMaxPeoplePerSquad > 0)
						{
							challengeType = 14;
							challengeText = "";
							challengeText = goal.PeopleCountInMyBiggestSquad.ToString();
							goal.ChallengeText = challengeText;
							goal.ChallengeTotalText = goal.RequiredMaxPeoplePerSquad.ToString();
						}
						else if (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType() && ((CYECrushYourEnemiesGoal)goal).RequiredSeizedAllEnemyTiles)
						{
							challengeType = 9;
							challengeText = goal.ChallengeText;			
						}
						else if (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType() && ((CYECrushYourEnemiesGoal)goal).RequairedFinalStrikeSquadType != "")
						{
							challengeType = 2;
							challengeText = "";
						}
						else if (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType() && ((CYECrushYourEnemiesGoal)goal).RequiredMinimumKillsCount > 0)
						{
							// Shows the kills still needed. Example: 10 required and 4 done gives
							// "6" here, "4" as ChallengeText and "10" as the total.
							float challengeNum = Mathf.Max (0, ((CYECrushYourEnemiesGoal)goal).RequiredMinimumKillsCount - ((CYECrushYourEnemiesGoal)goal).CurrentKillsCount);
							
							
							challengeText = challengeNum.ToString();
							
							goal.ChallengeText = ((CYECrushYourEnemiesGoal)goal).CurrentKillsCount.ToString();
							goal.ChallengeTotalText = ((CYECrushYourEnemiesGoal)goal).RequiredMinimumKillsCount.ToString();
							challengeType = 2;
						}
						else if (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType() && ((CYECrushYourEnemiesGoal)goal).RequiredMaximumKillsCount >= 0)
						{
							// Shows the kills still allowed under the cap, with a plus sign when
							// above zero. Example: cap 5 and 2 done gives "+3"; 5 done gives "0".
							float challengeNum = Mathf.Max (0, ((CYECrushYourEnemiesGoal)goal).RequiredMaximumKillsCount - ((CYECrushYourEnemiesGoal)goal).CurrentKillsCount);
							challengeText = challengeNum.ToString();
							if (challengeNum > 0)
							{
								challengeText = "+" + challengeText;
							}
							
							goal.ChallengeText = ((CYECrushYourEnemiesGoal)goal).CurrentKillsCount.ToString();
							goal.ChallengeTotalText = ((CYECrushYourEnemiesGoal)goal).RequiredMaximumKillsCount.ToString();
							challengeType = 2;
						}
						else if (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType() && ((CYECrushYourEnemiesGoal)goal).RequiredRmainingPeopleCount > 0)
						{
							// Shows the surplus or shortfall against the required remaining
							// people. Example: 7 present and 5 required gives "+2"; 3 present
							// gives "-2".
							float challengeNum = ((CYECrushYourEnemiesGoal)goal).RequiredRmainingPeopleCurrentCount - ((CYECrushYourEnemiesGoal)goal).RequiredRmainingPeopleCount;
							challengeText = challengeNum.ToString();
							if (challengeNum > 0)
							{
								challengeText = "+" + challengeText;
							}
							
							goal.ChallengeText = ((CYECrushYourEnemiesGoal)goal).RequiredRmainingPeopleCurrentCount.ToString();
							goal.ChallengeTotalText = ((CYECrushYourEnemiesGoal)goal).RequiredRmainingPeopleCount.ToString();
							challengeType = 1;
						}
						else
						{
							// TakeYourTime takes priority over InTime, and only it sets
							// rotate_now, which later forces the jump flag.
							float minTimeLeftInCurrentGoal = -1;
							float minTimeLeftCounterInCurrentGoal = -1;
							
							bool rotate_now = false;
							if (goal.TakeYourTime > 0)
							{
								minTimeLeftInCurrentGoal = goal.TakeYourTime;
								minTimeLeftCounterInCurrentGoal = goal.TakeYourTimeCounter;
								rotate_now = true;
							}
							else if (goal.InTime > 0)
							{
								minTimeLeftInCurrentGoal = goal.InTime;
								minTimeLeftCounterInCurrentGoal = goal.InTimeCounter;
							}
							
							
							if ((goal.TakeYourTime > 0 && goal.TakeYourTimeCounter > 0)|| goal.InTime > 0)
							{
								int minute = 0;
								int seconds = 0;

								// The remaining time is the limit minus the counter. Minutes are
								// passed as a string, which the 00 format does not pad. Example:
								// InTime 90 and counter 25 give 65 s, shown as "1:05", with a
								// total of "1:30".
								float calc_time = minTimeLeftCounterInCurrentGoal;

								if (goal.TypeHash == CYETimeSurvivalGoal.GetMyHashType() || goal.InTime > 0 || goal.TakeYourTime > 0)
								{
									calc_time = minTimeLeftInCurrentGoal - calc_time;
								}
								
								minute = (int)Mathf.FloorToInt(calc_time / 60);
								seconds = (int)Mathf.RoundToInt(calc_time - minute * 60);
								
								goal.ChallengeText = string.Format("{0:00}:{1:00}", minute.ToString(), seconds);
								minute = (int)Mathf.FloorToInt(minTimeLeftInCurrentGoal / 60);
								seconds = (int)Mathf.RoundToInt(minTimeLeftInCurrentGoal - minute * 60);
								
								goal.ChallengeTotalText = string.Format("{0:00}:{1:00}", minute.ToString(), seconds);
								// An InTime goal that is not the shortest running one shows its
								// extra seconds over that one. Example: 300 against 120 shows "+
								// 180". Otherwise the counter itself is shown, so 25 becomes
								// "0:25".
								if (minTimeLeftInTime >= 0 && minTimeLeftInCurrentGoal != minTimeLeftInTime && !rotate_now)
								{
									minTimeLeftInCurrentGoal -= minTimeLeftInTime;

									minute = (int)Mathf.FloorToInt(minTimeLeftInCurrentGoal / 60);
									seconds = (int)Mathf.RoundToInt(minTimeLeftInCurrentGoal - minute * 60);
									challengeText = "+ " + string.Format("{0:00}", (int)minTimeLeftInCurrentGoal) + "";
									jump = true;
								}
								else
								{
									minute = (int)Mathf.FloorToInt(minTimeLeftCounterInCurrentGoal / 60);
									seconds = (int)Mathf.RoundToInt(minTimeLeftCounterInCurrentGoal - minute * 60);
									challengeText = string.Format("{0:00}:{1:00}", minute.ToString(), seconds);
									if (rotate_now)
									{
										jump = true;
									}
								}
								challengeType = 0;
							}
							else if (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType() && !goal.CanUseItems)
							{
								challengeType = 11;
								if (challengeText == "none")
								{
									challengeText = "";
								}
							}
							else if (goal.TypeHash == CYEGatherResourceGoal.GetMyHashType())
							{
								// Shows the quantity still to gather, rounded up. Example: 50
								// required and 12.5 gathered gives "38". The resource name picks
								// the type code.
								challengeText = Mathf.CeilToInt(((CYEGatherResourceGoal)goal).RequiredTotalExtractedQuantity - ((CYEGatherResourceGoal)goal).TotalExtractedQuantity) + "";
								if (((CYEGatherResourceGoal)goal).ResourceType.Contains("Food"))
								{
									challengeType = 13;
								}
								else if (((CYEGatherResourceGoal)goal).ResourceType.Contains("Wood"))
								{
									challengeType = 16;
								}
								else
								{
									challengeType = 2;
								}
								goal.ChallengeText = challengeText;
								goal.ChallengeTotalText = "";
							}
							else if (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType())
							{
								// Sums the people and inactive people of enemy squads that cannot
								// melee, in the goal's area tiles when it has any, else across all
								// squads. With an area, one or fewer left shows empty text.
								float leftPeopleCount = 0;
								if (((CYECrushYourEnemiesGoal)goal).AreaTiles.Count > 0)
								{
									foreach (CYETileController tile in ((CYECrushYourEnemiesGoal)goal).AreaTiles)
									{
										if (tile.SquadsList.Count > 0)
										{
											foreach (CYESquadController squad in tile.SquadsList)
											{
												if (squad.Player == goal.EnemyPlayer && !squad.CanMeleeWithHis)
												{
													leftPeopleCount += squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue;
												}
											}
										}
									}
								}
								else
								{
									foreach (CYESquadController squad in CYEWorldController.Get().AllSquads)
									{
										if (squad.Player == goal.EnemyPlayer && !squad.CanMeleeWithHis)
										{
											leftPeopleCount += squad.PeopleHPSumValue + squad.InactivePeopleHPSumValue;
										}
									}
								}
								if (((CYECrushYourEnemiesGoal)goal).AreaTiles.Count > 0 && leftPeopleCount <= 1)
								{
									challengeText = "";
								}
								else
								{
									challengeText = Mathf.CeilToInt(leftPeopleCount) + "";
								}
								goal.ChallengeText = challengeText;
								goal.ChallengeTotalText = "";
								challengeType = 2;
								
								isAIProblem = true;
							}
							else
							{
								challengeText = "";
								
								challengeType = 2;
								goal.ChallengeText = challengeText;
								goal.ChallengeTotalText = "";
							}
							// Capture and protect goals replace the code chosen above. A capture
							// goal's required squad types can replace it again, with the first
							// listed type name that matches winning.
							if (goal.TypeHash == CYECaptureBuildingGoal.GetMyHashType() || 
							    goal.TypeHash == CYEProtectTheBuildingGoal.GetMyHashType())
							{
								challengeType = 3;
								if (goal.TypeHash == CYECaptureBuildingGoal.GetMyHashType())
								{
									if (((CYECaptureBuildingGoal)goal).RequairedSquadTypes.Contains("Archer"))
									{
										challengeType = 4;
									}
									else if (((CYECaptureBuildingGoal)goal).RequairedSquadTypes.Contains("Shielder"))
									{
										challengeType = 5;
									}
									else if (((CYECaptureBuildingGoal)goal).RequairedSquadTypes.Contains("Booster"))
									{
										challengeType = 15;
									}
								}
							}
						}
						// For any unfinished crush goal, squad-type lists override the code chosen
						// above. Text is blanked when no rule wrote it, or when the previous goal
						// was an enemy-count goal and this one is too.
						if (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType() && ((CYECrushYourEnemiesGoal)goal).RequairedSquadTypes.Length > 0)
						{
							if (((CYECrushYourEnemiesGoal)goal).RequairedSquadTypes.Contains("Archer"))
							{
								challengeType = 4;
							}
							else if (((CYECrushYourEnemiesGoal)goal).RequairedSquadTypes.Contains("Shielder"))
							{
								challengeType = 5;
							}
							else if (((CYECrushYourEnemiesGoal)goal).RequairedSquadTypes.Contains("Booster"))
							{
								challengeType = 15;
							}
							
							
							if (challengeText == "none" || (prevWarning && isAIProblem))
							{
								challengeText = "";
								goal.ChallengeText = challengeText;
								goal.ChallengeTotalText = "";
							}
						}
						else if (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType() && ((CYECrushYourEnemiesGoal)goal).ProhibitedSquadTypes.Length > 0)
						{
							if (challengeText == "none" || (prevWarning && isAIProblem))
							{
								challengeText = "";
								goal.ChallengeText = challengeText;
								goal.ChallengeTotalText = "";
							}
							if (((CYECrushYourEnemiesGoal)goal).ProhibitedSquadTypes.Contains("Archer"))
							{
								challengeType = 12;
							}
						}
						else if (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType() && ((CYECrushYourEnemiesGoal)goal).RequiredRmainingPeopleSquadType.Length > 0)
						{
							if (((CYECrushYourEnemiesGoal)goal).RequiredRmainingPeopleSquadType.Contains("Archer"))
							{
								challengeType = 4;
							}
							else if (((CYECrushYourEnemiesGoal)goal).RequiredRmainingPeopleSquadType.Contains("Shielder"))
							{
								challengeType = 5;
							}
							else if (((CYECrushYourEnemiesGoal)goal).RequiredRmainingPeopleSquadType.Contains("Booster"))
							{
								challengeType = 15;
							}
						}
					}
					
					
					
					
					// Checked even for completed goals, so a crush goal with a TakeYourTime limit
					// always sends this code.
					if (goal.TypeHash == CYECrushYourEnemiesGoal.GetMyHashType() && goal.TakeYourTime > 0)
					{
						challengeType = 6;
					}

					// The state argument is 1 for completed, 2 for no longer achievable, and 0
					// otherwise. The jump flag is held back while the goal shows a warning.
					CYEIngameUI.Get().SetChallengeState(index, challengeType, challengeText, 
					                      (goal.IsCompleted ? 1 : (!goal.PermanentlyCanBeAchieved ? 2 : 0)),
					                      jump && !goal.Warning);

					
					index ++;
					prevWarning = isAIProblem;
				}


				
				// The timer panel shows the counter of the largest running timer. Example: 75
				// gives "1:15".
				if (TimerPanelObject && minTimeLeft > 0 && TimeText)
				{
					int minute = 0;
					int seconds = 0;
					minute = (int)Mathf.FloorToInt(minTimeLeftCounter / 60);
					seconds = (int)Mathf.RoundToInt(minTimeLeftCounter - minute * 60);
					TimeText.text = string.Format("{0:00}:{1:00}", minute.ToString(), seconds);
				}
				
				// When unfinished goals remain but none can be achieved, goals are committed and
				// the game ends: player 1 wins if any goal was achieved, otherwise player 2.
				if (Time.timeScale > 0 && CYEWorldController.Get().IsMultiplayer() && allCountGoals > 0 && !hasMainGoal)
				{

					CYEMissionController.Get().UpdateMissionGoalsState();
					if (CYEMissionController.Get().IsEvenOneGoalAchieved)
					{
						CYEWorldController.Get().GameResult = CYE_GAMERESULTTYPE.PLAYER1WINS;
					}
					else
					{
						CYEWorldController.Get().GameResult = CYE_GAMERESULTTYPE.PLAYER2WINS;
					}
					CYEWorldController.Get().SetFinishedGame(CYEWorldController.Get().GameResult);

					// After a loss with an outstanding main goal, the configured lose content is
					// shown once. If ShowUIStuff returns false, the victory screen is shown
					// instead.
					if (!CYEMissionController.Get().IsEvenOneGoalAchieved && !IsFirstGoalIsMain && 
					    !WasStuffToShowAfter && CYEWorldController.Get().StuffToShowAfterMainLose)
					{
						WasStuffToShowAfter = true;
						if (!CYEWorldController.Get().ShowUIStuff(CYEWorldController.Get().StuffToShowAfterMainLose))
						{
							CYEIngameUI.Get().ShowVictoryScreen(CYEWorldController.Get().GameResult, true);
						}
					}
					else
					{
						CYEIngameUI.Get().ShowVictoryScreen(CYEWorldController.Get().GameResult, true);
					}
				}
			}
		}
	}
	


	/// <summary>
	/// Activates each listed object that is still inactive, then empties the list, so the objects
	/// are shown once per listing.
	/// </summary>
	public void ShowObjectsOnWinBattle()
	{
		foreach (GameObject obj in ObjectsToShowOnWinBattle)
		{
			if (obj && !obj.GetActive())
			{
				obj.SetActive(true);
			}
		}
		ObjectsToShowOnWinBattle.Clear();
	}
	/// <summary>
	/// These getters report the flags that UpdateMissionGoalsState sets from positions 0 to 2 of
	/// Goals.
	/// </summary>
	public bool IsFirstGoalAchieved()
	{
		return FirstGoalAchieved;
	}
	public bool IsSecondGoalAchieved()
	{
		return SecondGoalAchieved;
	}
	public bool IsThirdGoalAchieved()
	{
		return ThirdGoalAchieved;
	}
	
	/// <summary>
	/// Objects to reveal after a win; LateUpdate passes them to ShowObjectsOnWinBattle while
	/// BattleIsJustWon is set.
	/// </summary>
	public List<GameObject> ObjectsToShowOnWinBattle = new List<GameObject>();
}
