/*
 * Builds message boxes from a configured prefab, using the no-header variant when the header is
 * empty. Each box is parented to the first UI found among main menu, ingame and story map. Which
 * of the Custom, Yes and No buttons appear depends on ButtonsConfigEnum. Show can replace a
 * matching previous box, hide sibling panels and pause time, and the box keeps what it needs to
 * undo these. A static list tracks boxes, with the newest active one returned as current. Input is
 * ignored for two LateUpdates. Closing runs UpdateBeforeDestroy once, then the activation
 * animation disables the object and OnDisable destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class CYEGenericMessageBox : MonoBehaviour 
{
	public enum ButtonsConfigEnum
	{
		CUSTOM_YES_NO,
		CUSTOM,
		YES_NO,
	};

	public delegate void MyCustomButtonDelegate();
	public delegate void MyYesButtonDelegate();
	public delegate void MyNoButtonDelegate();

	Transform prevParent;
	GameObject MyPrefab = null;
	/// <summary>
	/// Shared by all boxes, and each box's Awake overwrites it. The selection restored on close is
	/// therefore the one seen before the newest box appeared.
	/// </summary>
	static GameObject LastSelectedObject = null;
	/// <summary>
	/// Kept in creation order. Destroyed entries are removed lazily by GetCurrentMessageBox.
	/// </summary>
	static List<CYEGenericMessageBox> GenericMessageBoxes = new List<CYEGenericMessageBox>();

	static public CYEGenericMessageBox Show(string header, string content, ButtonsConfigEnum buttons_config = ButtonsConfigEnum.CUSTOM_YES_NO, string custom_button_text = "", 
		MyCustomButtonDelegate custom_button_callback = null, 
		MyYesButtonDelegate yes_button_callback = null, 
		MyNoButtonDelegate no_button_callback = null,
	    bool pause_game = false,
		bool toggleUI = false,
		bool autoDestroy = true)
	{
		// The header prefab must be set even when the headerless variant would be used.
		if(!CYEMainConfig.Get().InputSettings.GenericMessageBox)
			return null;

		GameObject GenericMessageBoxPrefab = CYEMainConfig.Get().InputSettings.GenericMessageBox;
		if(header == null || header.Length <= 0)
		{
			GenericMessageBoxPrefab = CYEMainConfig.Get().InputSettings.GenericMessageBoxNoHeader;
		}

		if(!GenericMessageBoxPrefab)
		{
			Debug.LogError("CYEGenericMessageBox - No Prefab !");
			return null;
		}

		// The previous box is replaced only if it auto-destroys and uses the same button config,
		// the same three delegates and the same prefab. Header and content text are not compared,
		// so the same kind of box with new text replaces the old one. Null delegates compare equal
		// to null.
		if(LastGenericMessageBox && LastGenericMessageBox.AutoDestroy && LastGenericMessageBox.ButtonsConfig == buttons_config && LastGenericMessageBox.CustomButtonDelegate == custom_button_callback &&
			LastGenericMessageBox.YesButtonDelegate == yes_button_callback && LastGenericMessageBox.NoButtonDelegate == no_button_callback &&
			LastGenericMessageBox.MyPrefab == GenericMessageBoxPrefab)
		{
			DestroyLastBox();
		}

		GameObject genericMessageBox = Instantiate(GenericMessageBoxPrefab) as GameObject;
		if(!genericMessageBox)
			return null;

		// If none of the three UIs exists, the box stays at the scene root with ParentTransform
		// null, so the toggleUI step is skipped.
		Transform ParentTransform = null;
		if(CYEMainMenuUI.Get())
		{
			ParentTransform = CYEMainMenuUI.Get().transform;
			genericMessageBox.transform.SetParent(CYEMainMenuUI.Get().transform);
		}
		else if(CYEIngameUI.Get())
		{
			ParentTransform = CYEIngameUI.Get().transform;
			genericMessageBox.transform.SetParent(CYEIngameUI.Get().transform, false);
		}
		else if(CYEStoryMapUI.Get())
		{
			ParentTransform = CYEStoryMapUI.Get().transform;
			genericMessageBox.transform.SetParent(CYEStoryMapUI.Get().transform);
		}

		// Putting the box last draws it above its siblings. The loading screen is then moved after
		// it so it stays on top.
		genericMessageBox.transform.SetAsLastSibling();
		if(CYELoadingScreenUI.Get())
			CYELoadingScreenUI.Get().transform.SetAsLastSibling();
		
		RectTransform trans = genericMessageBox.transform as RectTransform;
		// Zero offsets make the rect match its anchors exactly.
		trans.offsetMin = Vector2.zero;
		trans.offsetMax = Vector2.zero;
		
		genericMessageBox.transform.localScale = Vector3.one;
		
		CYEGenericMessageBox genericMessageBoxScript = genericMessageBox.GetComponent<CYEGenericMessageBox>();

		// Toggle UI
		if(toggleUI && ParentTransform)
		{
			foreach(Transform t in ParentTransform)
			{
				// Enumerating a Transform yields only direct children, so the parent test always
				// holds. The named panels and other message boxes are left visible.
				bool IsInTopLevel = t != ParentTransform && t != genericMessageBox.transform && t.transform.parent == ParentTransform;

				if(IsInTopLevel && t.gameObject.GetActive())
				{
					if(t.name == "Background") continue;
					if(t.name == "TopPanel") continue;
					if(t.name == "Info") continue;
					if(t.name == "VM") continue;
					if(t.name == "LowerPanel") continue;
					if(t.name == "LoadingScreenUI") continue;
					if(t.GetComponent<CYEGenericMessageBox>()) continue;

					// Recorded so that LateUpdate keeps these panels hidden and
					// UpdateBeforeDestroy shows them again.
					genericMessageBoxScript.ListOfUIObjectsToToggle.Add(t.gameObject);
					t.gameObject.SetActive(false);
				}
			}
		}

		// Pause Game
		if(pause_game)
		{
			// prevTimeScale stays at -1 unless the box paused time, so DestroyBox restores the
			// time scale only for boxes that paused.
			genericMessageBoxScript.prevTimeScale = Time.timeScale;
			Time.timeScale = 0.0f;
		}

		genericMessageBoxScript.MyPrefab = GenericMessageBoxPrefab;
		genericMessageBoxScript.AutoDestroy = autoDestroy;

		if(genericMessageBoxScript.HeaderText)
			genericMessageBoxScript.HeaderText.text = header;

		genericMessageBoxScript.ContentText.text = content;

		genericMessageBoxScript.ButtonsConfig = buttons_config;

		// The localization component is disabled so it does not replace the caller's button text.
		var custom_text = genericMessageBoxScript.CustomButton.GetComponentInChildren<Text>();
		if(custom_text)
		{
			var localize = custom_text.GetComponent<Localize>();
			if(localize)
				localize.enabled = false;

			custom_text.text = custom_button_text;
		}

		// CUSTOM focuses the Custom button; YES_NO and CUSTOM_YES_NO focus Yes.
		switch(genericMessageBoxScript.ButtonsConfig)
		{
		case ButtonsConfigEnum.CUSTOM: // Custom only
		{
			genericMessageBoxScript.CustomButton.gameObject.SetActive(true);
			genericMessageBoxScript.CustomButton.Select();

			genericMessageBoxScript.YesButton.gameObject.SetActive(false);

			genericMessageBoxScript.NoButton.gameObject.SetActive(false);
			break;
		}
		case ButtonsConfigEnum.YES_NO: // Yes + No
		{
			genericMessageBoxScript.CustomButton.gameObject.SetActive(false);

			genericMessageBoxScript.YesButton.gameObject.SetActive(true);
			genericMessageBoxScript.YesButton.Select();

			genericMessageBoxScript.NoButton.gameObject.SetActive(true);
			break;
		}
		
		case ButtonsConfigEnum.CUSTOM_YES_NO: // Custom + Yes + No
		{
			genericMessageBoxScript.CustomButton.gameObject.SetActive(true);

			genericMessageBoxScript.YesButton.gameObject.SetActive(true);
			genericMessageBoxScript.YesButton.Select();
			genericMessageBoxScript.NoButton.gameObject.SetActive(true);
			break;
		}
		default: break;
		}

		genericMessageBoxScript.CustomButtonDelegate = custom_button_callback;
		genericMessageBoxScript.YesButtonDelegate = yes_button_callback;
		genericMessageBoxScript.NoButtonDelegate = no_button_callback;

		// Makes this box the one the next Show compares against and DestroyLastBox closes.
		LastGenericMessageBox = genericMessageBoxScript;

		GenericMessageBoxes.Add(genericMessageBoxScript);

		if(!genericMessageBox.GetActive())
			genericMessageBox.SetActive(true);

		return genericMessageBoxScript;
	}

	/// <summary>
	/// When the prefab is saved active, Awake runs inside Instantiate, before Show selects a
	/// button, so this records the selection from before the box.
	/// </summary>
	void Awake()
	{
		if(EventSystem.current)
			LastSelectedObject = EventSystem.current.currentSelectedGameObject;
	}

	/// <summary>
	/// Walks from newest to oldest, removing destroyed entries. It keeps looping after a match so
	/// all stale entries are pruned, and it returns the newest box whose GameObject is active.
	/// </summary>
	static public CYEGenericMessageBox GetCurrentMessageBox()
	{
		CYEGenericMessageBox current = null;
		if(GenericMessageBoxes.Count > 0)
		{
			for(int i = GenericMessageBoxes.Count-1; i >= 0; i--)
			{
				if(GenericMessageBoxes[i] == null)
				{
					GenericMessageBoxes.RemoveAt(i);
				}
				else if(current == null && GenericMessageBoxes[i].gameObject.GetActive())
				{
					current = GenericMessageBoxes[i];
				}
			}
		}
		return current;
	}

	/// <summary>
	/// The box closes before the callback runs, and DestroyBox clears LastGenericMessageBox first.
	/// A box opened from the callback is therefore not taken as this one's duplicate.
	/// </summary>
	public void OnCustomClick()
	{
		// Clicks are dropped until two LateUpdates have counted.
		if(!IsInitialized())
			return;
		
		if(AutoDestroy)
			DestroyBox();
		
		if(CustomButtonDelegate != null)
			CustomButtonDelegate();	
	}

	public void OnYesClick()
	{
		if(!IsInitialized())
			return;
		
		if(AutoDestroy)
			DestroyBox();
		
		if(YesButtonDelegate != null)
			YesButtonDelegate();
	}

	public void OnNoClick()
	{
		if(!IsInitialized())
			return;
		
		if(AutoDestroy)
			DestroyBox();
		
		if(NoButtonDelegate != null)
			NoButtonDelegate();	
	}

	public void DestroyBox()
	{
		Debug.Log("DestroyBox" + name);

		// Time is restored only while it is paused and this box saved a positive scale. It also
		// needs no ingame UI, an active ingame game panel, or a net army controller; otherwise
		// time stays at 0.
		if(Time.timeScale <= 0.0f && prevTimeScale > 0.0f)
		{
			if(!CYEIngameUI.Get() || CYEIngameUI.Get().IsGamePanelActive() || CYENetArmyController.Get())
				Time.timeScale = prevTimeScale;
		}

		UpdateBeforeDestroy();

		if(LastGenericMessageBox == this)
			LastGenericMessageBox = null;

		// DoDestroy makes OnDisable destroy the object once the activation animation has
		// deactivated it.
		DoDestroy = true;
		CYEActivationAnimation.SetObjectActive(gameObject, false);
	}

	public bool IsActive()
	{
		if(!gameObject)
			return false;

		return CYEActivationAnimation.IsObjectActive(gameObject);
	}

	void OnDisable()
	{
		if(DoDestroy)
		{
			// With neither a world controller nor a main menu present, the box is only disabled,
			// not destroyed.
			if(CYEWorldController.Get() || CYEMainMenuUI.Get())
				Destroy(gameObject);
		}
	}

	void OnDestroy()
	{
		// Covers boxes destroyed without going through DestroyBox. WasUpdateBeforeDestroy keeps
		// the cleanup from running twice.
		if(!WasUpdateBeforeDestroy)
			UpdateBeforeDestroy();
	}

	void UpdateBeforeDestroy()
	{
		GenericMessageBoxes.Remove(this);

		foreach(GameObject go in ListOfUIObjectsToToggle)
		{
			if(go && !go.GetActive())
				go.SetActive(true);
		}

		// The old selection is restored only if it still exists and is active in the hierarchy.
		if(RevertLastSelectionAfterGone && LastSelectedObject &&
			LastSelectedObject.activeInHierarchy && EventSystem.current)
		{
			EventSystem.current.SetSelectedGameObject(LastSelectedObject);
		}

		WasUpdateBeforeDestroy = true;
	}

	static public void DestroyLastBox()
	{
		if(LastGenericMessageBox)
		{
			LastGenericMessageBox.DestroyBox();
			LastGenericMessageBox = null;
		}
	}

	bool DoDestroy = false;
	bool WasUpdateBeforeDestroy = false;
	int UpdateCount = 0;
	bool WasEscape = false;
	static CYEGenericMessageBox LastGenericMessageBox = null;

	/// <summary>
	/// Escape is handled one frame late. A press seen in one LateUpdate sets WasEscape, and the
	/// next LateUpdate presses No if it is shown and interactable, or else Custom only in the
	/// CUSTOM config. Escape never presses Yes.
	/// </summary>
	void LateUpdate()
	{
		if(IsInitialized())
		{
			if(WasEscape)
			{
				if(NoButton.gameObject.GetActive() && NoButton.interactable)
				{
					OnNoClick();
				}
				else if(ButtonsConfig == ButtonsConfigEnum.CUSTOM && CustomButton.gameObject.GetActive() && CustomButton.interactable)
				{
					OnCustomClick();
				}
			}
			WasEscape = false;

			if(Input.GetKeyDown(KeyCode.Escape))
			{
				WasEscape = true;
			}
		}
		
		// Hidden panels are re-hidden every frame, so anything that re-enables them is undone
		// while the box lives.
		foreach(GameObject go in ListOfUIObjectsToToggle)
		{
			if(go && go.GetActive())
				go.SetActive(false);
		}

		// Trace: the first LateUpdate sees 0 and the second sees 1, so IsInitialized is first true
		// at the third LateUpdate.
		UpdateCount++;
	}

	public void SetBoxAlpha(float alpha, float duration = 0.5f)
	{
		if(MainPanel)
		{
			Image img = MainPanel.GetComponent<Image>();
			if(img)
			{
				// Passing true ignores Time.timeScale, so the fade also runs while a box has
				// paused the game.
				img.CrossFadeAlpha(alpha, duration, true);
			}
		}
	}

	public float GetBoxAlpha()
	{
		if(MainPanel)
		{
			Image img = MainPanel.GetComponent<Image>();
			if(img)
			{
				// Reads the Image colour alpha. It returns 1 when there is no panel or Image.
				return img.color.a;
			}
		}

		return 1.0f;
	}

	void SetButtonAlpha(Selectable button, float alpha)
	{
		if(button && button.image)
		{
			button.image.CrossFadeAlpha(alpha, 0.2f, true);

			Text[] texts = button.GetComponentsInChildren<Text>();
			foreach(Text t in texts)
			{
				if(t)
					t.CrossFadeAlpha(alpha, 0.2f, true);
			}
		}
	}

	void SetButtonInteractable(Selectable button, bool value)
	{
		if(button)
		{
			button.interactable = value;
			// A disabled button fades to half alpha over 0.2 s, and an enabled one fades back to
			// full.
			SetButtonAlpha(button, value ? 1f : 0.5f);
		}
	}

	public void SetInteractableForCustomButton(bool value)
	{
		SetButtonInteractable(CustomButton, value);
	}

	public void SetInteractableForYesButton(bool value)
	{
		SetButtonInteractable(YesButton, value);
	}

	public void SetInteractableForNoButton(bool value)
	{
		SetButtonInteractable(NoButton, value);
	}

	public bool IsInitialized()
	{
		return UpdateCount >= 2;
	}

	public GameObject MainPanel;

	public Text HeaderText;
	public Text ContentText;

	public Selectable CustomButton;
	public Selectable YesButton;
	public Selectable NoButton;

	MyCustomButtonDelegate CustomButtonDelegate = null;
	MyYesButtonDelegate YesButtonDelegate = null;
	MyNoButtonDelegate NoButtonDelegate = null;
	
	bool AutoDestroy = true;
	/// <summary>
	/// This holds only until Show assigns the caller's config.
	/// </summary>
	ButtonsConfigEnum ButtonsConfig = ButtonsConfigEnum.CUSTOM;
	bool RevertLastSelectionAfterGone = true;

	List<GameObject> ListOfUIObjectsToToggle = new List<GameObject>();
	/// <summary>
	/// -1 means this box did not pause time.
	/// </summary>
	float prevTimeScale = -1f;
}
