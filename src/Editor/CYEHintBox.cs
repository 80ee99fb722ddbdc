/*
 * A hint panel that exists only while hints are allowed. Otherwise Awake stops its activation
 * animation and Start destroys it. Enabled boxes are kept in a static list for GetCurrentHintBox
 * and GetHintBoxes. Each Update shows or hides Content based on dialogue, the story map or ingame
 * game panel, and game end. HideBox defers hiding to the next Update, which then forwards a panel
 * click to the story map.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CYEHintBox : MonoBehaviour 
{
	static List<CYEHintBox> HintBoxes = new List<CYEHintBox>();

	void Awake()
	{
		if(IGetItButton)
		{
			Navigation nav = IGetItButton.navigation;
			// Navigation None keeps directional gamepad or keyboard moves from landing on this
			// button.
			nav.mode = Navigation.Mode.None;
			IGetItButton.navigation = nav;
		}

		if(!CanShowHints())
		{
			CYEActivationAnimation activationAnim = GetComponent<CYEActivationAnimation>();
			if(activationAnim)
				activationAnim.SetCanUpdate(false);
		}
	}

	void OnEnable()
	{
		if(!HintBoxes.Contains(this))
			HintBoxes.Add(this);
	}

	void OnDisable()
	{
		HintBoxes.Remove(this);
	}

	void Start()
	{
		if(!CanShowHints())
		{		
			Destroy(gameObject);
			return;
		}
	}

	void OnDestroy()
	{
	}

	public GameObject Content;
	public CYEActivationAnimation ContentActivationAnimation;
	public Button IGetItButton;

	public void OnPanelClick()
	{
		if(CYEStoryMapUI.Get())
		{
			CYEStoryMapUI.Get().OnInStoryMapPanelClick();
		}
	}

	public bool IsHintBoxActive()
	{
		return CYEActivationAnimation.IsObjectActive(gameObject);
	}

	bool DoHideBox = false;

	public void HideBox()
	{
		DoHideBox = true;
	}

	static public bool CanShowHints()
	{
		// When ForceSetShowHintsToDefault is set, only the config default counts. Otherwise the
		// game state's ShowHints flag decides, and hints are allowed when there is no game state
		// controller.
		if(CYEMainConfig.Get().GameplaySettings.ForceSetShowHintsToDefault)
		{
			if(!CYEMainConfig.Get().GameplaySettings.DefaultShowHints)
				return false;
		}
		else if(CYEGameStateController.Get() && !CYEGameStateController.Get().GameState.ShowHints)
		{
			return false;
		}

		return true;
	}

	void Update()
	{
		// The hide request is handled here rather than in HideBox, so it takes effect on the next
		// frame and the story map is notified right after the box starts hiding.
		if(DoHideBox)
		{
			CYEActivationAnimation.SetObjectActive(gameObject, false);
			OnPanelClick();
			DoHideBox = false;
			return;
		}

		if(!Content)
			return;
		
		// With a ContentActivationAnimation, a finished game uses its hide state. Without one, the
		// finished-game case falls into the next branch, which turns Content off. && binds tighter
		// than || in that condition.
		if(ContentActivationAnimation && CYEWorldController.Get() && CYEWorldController.Get().FinishedGame)
		{
			ContentActivationAnimation.SetHideState();
		}
		else if(
		CYEDialogueUI.Get() && CYEDialogueUI.Get().IsDialoguePanelActive() ||
			CYEStoryMapUI.Get() && !CYEStoryMapUI.Get().IsGamePanelActive() ||
			CYEIngameUI.Get() && !CYEIngameUI.Get().IsGamePanelActive() ||
			CYEWorldController.Get() && CYEWorldController.Get().FinishedGame
			)
		{
			if(Content.GetActive())
				Content.SetActive(false);
		}
		else
		{
			if(!Content.GetActive())
				Content.SetActive(true);
		}
	}

	/// <summary>
	/// Entries are not checked for being active, but the list only holds enabled boxes. It returns
	/// the newest registered box and prunes destroyed ones.
	/// </summary>
	static public CYEHintBox GetCurrentHintBox()
	{
		CYEHintBox current = null;

		if(HintBoxes.Count > 0)
		{
			for(int i = HintBoxes.Count-1; i >= 0; i--)
			{
				if(HintBoxes[i] == null)
				{
					HintBoxes.RemoveAt(i);
				}
				else if(current == null)
				{
					current = HintBoxes[i];
				}
			}
		}

		return current;
	}

	/// <summary>
	/// Returns the live shared list rather than a copy.
	/// </summary>
	static public List<CYEHintBox> GetHintBoxes()
	{
		return HintBoxes;
	}
}
