/*
 * Runs the main menu scene. It finds itself as a singleton on demand. Start builds buttons for
 * battles, campaigns and local and online multiplayer from prefab lists. Each frame, Update runs
 * the fade-in, music start, debug buttons and the grey or yellow look of premium-gated buttons.
 * Click handlers switch panels or hand off to the scene loader, game state and network
 * controllers. Panels open and close through SetPanelState, which records CurrentPanel;
 * SwitchToPanel, OnBackButtonClick and GetDefaultButton all branch on that field. IsFriendMode
 * decides whether the battle chooser makes a private room or a public one.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class CYEMainMenuUI : MonoBehaviour
{
	/// <summary>
	/// Cached instance. Awake sets it, Get fills it by a scene search, and only ResetInstance
	/// clears it.
	/// </summary>
	private static CYEMainMenuUI m_Instance = null;
	/// <summary>
	/// Once the search has been turned off, Get keeps returning null until CanFindInstance is set
	/// back to true by ResetInstance, OnDestroy, OnApplicationQuit, Awake, Start or the first
	/// Update.
	/// </summary>
	public static CYEMainMenuUI Get () { // fastest way of finding singleton instance
		if(CanFindInstance && m_Instance == null) // "CanFindInstance" means that instance wasn't found , so there is and was no instance
		{
			if(CYEWorldController.Get()) // if there is world controller, than we're in a battlefield, so we don't need to find main menu ui
				CanFindInstance = false; // so there won't be more requests to search for the instance, because now we konw that there's no instance at all in the world
			else
			{
				// A menu found by search marks the world controller's static IsStoryMap as false.
				m_Instance = (CYEMainMenuUI) FindObjectOfType(typeof(CYEMainMenuUI));
				if(m_Instance)
				{
					CYEWorldController.IsStoryMap = false;
				}
			}
		}
		return m_Instance;
	}
	/// <summary>
	/// Gate for the scene search in Get. Being static, it keeps its value across scene loads.
	/// </summary>
	public static bool CanFindInstance = true;

	/// <summary>
	/// Forces the next Get to search the scene again, even if an earlier search found no instance.
	/// </summary>
	public static void ResetInstance()
	{
		m_Instance = null;
		CanFindInstance = true;
	}

	/// <summary>
	/// m_Instance is not cleared here. Unity's overloaded null check makes a destroyed instance
	/// compare equal to null, so Get will search again once this flag is true.
	/// </summary>
	void OnDestroy()
	{
		CanFindInstance = true;
	}

	void OnApplicationQuit()
	{
		CanFindInstance = true;
	}

	/// <summary>
	/// The "Content" child of BattlesPanelObject, looked up in Start; the generated battle buttons
	/// are placed under it.
	/// </summary>
	GameObject ContentObject = null;

	/// <summary>
	/// Index into the game state's OnlineMultiBattles list of the battle picked by quick match.
	/// </summary>
	int CurrentSellectedRandomBattleFromListID = 0;
	/// <summary>
	/// Index of the battle shown in the battle chooser, changed by the next and prev buttons.
	/// UpdateCurrentSellectionOfBattle clamps only the copy it uses, not this field.
	/// </summary>
	int CurrentSellectedBattleFromListID = 0;
	/// <summary>
	/// Battle the chooser currently shows. Update reads it for premium gating, and quick match and
	/// OnLetsFightButtonClick use its name as the room map.
	/// </summary>
	CYEBattleDescription CurrentSellectedBattle = null;

	/// <summary>
	/// Pairs a squad type string with a sprite. UpdateCurrentSellectionOfBattle shows an icon for
	/// each pair whose type appears in the selected battle.
	/// </summary>
	[System.Serializable]
	public  class SquadTypeIconSet
	{
		public Sprite _Sprite;
		public string SquadType = string.Empty;
	}

	/// <summary>
	/// Pairs a resource type with a sprite. Only the selected battle's first resource type is
	/// matched against these.
	/// </summary>
	[System.Serializable]
	public  class ResourceTypeIconSet
	{
		public Sprite _Sprite;
		public string ResourceType = string.Empty;
	}

	/// <summary>
	/// Panel last opened by SetPanelState. Null means no panel is open: Update shows the debug
	/// buttons only then, and GetDefaultButton returns ConquerButton.
	/// </summary>
	[HideInInspector]public GameObject CurrentPanel = null;
	/// <summary>
	/// True on the invite-a-friend path. OnLetsFightButtonClick then makes a private room, and
	/// OnBackButtonClick returns to the friends panel instead of the mode panel.
	/// </summary>
	bool IsFriendMode = false;

	public GameObject CampaignButton;
	public GameObject BattlesPanelObject;
	public CYECampaignsList CampaignsListPrefab;
	public CYEBattlesList BattlesListPrefab;

	public GameObject TopPanel;
	public GameObject LowerPanel;
	public GameObject FadeScreenObject;
	public GameObject ConquerButton;
	public GameObject BarbaricDuelButton;
	public GameObject MainMenuButtonsPanel;
	public GameObject SingleChooseCampaignPanel;
	public GameObject MultiChooseModePanel;
	public Button MCMP_CrushAFriendButton;
	public GameObject SecretWordInMultiChooseModePanel;
	public GameObject MultiFriendsModePanel;
	public GameObject MultiSecretWordModePanel;
	public GameObject MultiChooseBattlePanel;
    public Button MCBP_BattleButton;
    public GameObject MCBP_BattleButton_GuiPremiumIcon;
    public Button MCBP_PrevBattleButton;
	public Button MCBP_NextBattleButton;
	/// <summary>
	/// Inactive template. Icon clones are created under its parent and destroyed again on each
	/// selection change.
	/// </summary>
	public GameObject MCBP_AvailableSquadTypeIcon;
	public List<SquadTypeIconSet> MCBP_SquadTypeIcons = new List<SquadTypeIconSet>();
	public GameObject MCBP_AvailableResourcesTypeIcon;
	public List<ResourceTypeIconSet> MCBP_ResourceTypeIcons = new List<ResourceTypeIconSet>();

	public GameObject LocalMultiBattleList;
	public GameObject OnlineMultiBattleList;
	
	public CYEUISwapper UISwapper;

	// HowToPlay
	public Text InfoText;
	/// <summary>
	/// Its text is copied once into InfoText during Start.
	/// </summary>
	public Text BuildInfoTextPrefab;
	
	// QuickOnline
	// CrushAFriend
	public InputField JoinPrivateGameInputField;
	public InputField CreatePrivateGameInputField;
	public Button JoinPrivateGameButton;
	public Button CreatePrivateGameButton;

	public GameObject MultiMessage;
	public Text MultiMessageText;

	public GameObject ResetGameButton;
	public GameObject UnlockAllButton;
	public GameObject SettingsPanel;
	public Button SoundEffectsButton;
	public Button MusicButton;
	public Button HintsButton;

	public GameObject ControlsButtonContainer;
	public GameObject GamePadControlsPanel;
	public GameObject KeyboardControlsPanel;

	public Button FullScreenButton;
	public GameObject FullScreenButtonContainer;

	// Exit
	public GameObject ExitButton;
	/// <summary>
	/// Scene name of the online battle picked in OnOnlineMultiBattleClick, used by
	/// OnCreatePrivateGame and OnCreatePublicGame. It is unset until a battle is picked.
	/// </summary>
	string OnlineMultiBattleName;


	public GameObject AchievementsButton;
	public GameObject AchievementsButtonNormalVersion;
	public GameObject AchievementsButtonAndroidVersion;

	public GameObject CreditScreen;

	[HideInInspector]	public CYEHumanArmyController HumanArmyController;
	[HideInInspector]	public CYECameraController MainCamera;
	/// <summary>
	/// Copied from the camera controller's Multiplier in Awake and every Update; it stays 1 when
	/// there is no camera controller.
	/// </summary>
	[HideInInspector]	public float UIScaleFactor = 1f;

	public GameObject SelectionRectangle;
	public GameObject PadCursor;


	Animator MyAnimator;

	/// <summary>
	/// Frame counters that stage the intro. Tracing Update: the first frame only sets
	/// WasFirstUpdate, music starts on the second, the fade starts on the fourth (UpdateCount 3
	/// &gt; 2), and WasEnter is set from the seventh (UpdateCount 6 &gt; 5) onward.
	/// </summary>
	bool WasFirstUpdate = false;
	int UpdateCount = 0;
	bool WasStartMusic = false;
	/// <summary>
	/// Set at the end of Start, once all the lists have been built.
	/// </summary>
	[HideInInspector]	public bool WasStart = false;

	void Awake ()
	{
		// Claims the singleton eagerly and re-enables searching, in case an earlier scene had
		// turned searching off.
		m_Instance = this;
		CanFindInstance = true;

		if(CYEMainConfig.Get())
		{			
		}

		// Every menu load clears the last active campaign map name.
		if(CYEGameStateController.Get())
			CYEGameStateController.Get().LastActiveCampaignMapNameID = string.Empty;



		MainCamera = GameObject.FindObjectOfType<CYECameraController>();
		if(MainCamera)
			UIScaleFactor = MainCamera.Multiplier;

		HumanArmyController = GetComponent<CYEHumanArmyController>();

		// On mobile, the exit button is hidden and the achievements button is shown if AchieveThat
		// allows it; otherwise it keeps its scene state. On other platforms the achievements
		// button is hidden.
		if(Application.isMobilePlatform)
		{
			ExitButton.SetActive(false);
			if(AchieveThat.Get().ShowAchievementsButton)
				AchievementsButton.SetActive(true);

		}
		else
			AchievementsButton.SetActive(false);

		// Android shows its own variant of the achievements button and hides the normal one; every
		// other platform does the reverse.
		if(Application.platform == RuntimePlatform.Android)
		{
			if(AchievementsButtonNormalVersion)
				AchievementsButtonNormalVersion.SetActive(false);
			if(AchievementsButtonAndroidVersion)
				AchievementsButtonAndroidVersion.SetActive(true);
		}
		else
		{
			if(AchievementsButtonNormalVersion)
				AchievementsButtonNormalVersion.SetActive(true);
			if(AchievementsButtonAndroidVersion)
				AchievementsButtonAndroidVersion.SetActive(false);

		}


		// The first menu visit in a session plays the Splash animation and records the visit.
		// Later visits instead refresh the respect and beer achievement steps.
		if(!CYEGameStateController.Get().WasMainMenuShown)
		{
			GetComponent<Animator>().SetTrigger("Splash");
			CYEGameStateController.Get().WasMainMenuShown = true;
		}else
		{
			CYEGameStateController.Get().UpdateTotalRespectPointsForAchievementSteps(false);
			CYEGameStateController.Get().UpdateTotalBeerForAchievementSteps(false);
		}

		MyAnimator = GetComponent<Animator>();
	}

	void Start ()
	{
		// The fullscreen toggle is shown only on non-mobile platforms.
		if(FullScreenButtonContainer)
		{
			FullScreenButtonContainer.SetActive(!Application.isMobilePlatform);
			UpdateFullscreenButton();
		}

		CanFindInstance = true;

		// Any Photon connection still open when the menu starts is dropped.
		if(PhotonNetwork.connected)
			PhotonNetwork.Disconnect();


		if(BattlesPanelObject)
		{
			// The panel is briefly activated to look up its Content child, then put back in its
			// earlier active state.
			bool active = BattlesPanelObject.GetActive();
			BattlesPanelObject.SetActive(true);
			ContentObject = BattlesPanelObject.transform.Find("Content").gameObject;
			BattlesPanelObject.SetActive(active);
		}
		if(ContentObject)
		{
			// The first child serves as the button template. All original children, the template
			// included, are collected first and destroyed after cloning, so only generated buttons
			// remain. Destroy takes effect at the end of the frame, so cloning from the template
			// still works.
			GameObject ButtonPrefab = ContentObject.transform.GetChild(0).transform.gameObject;


			List<GameObject> destroyList = new List<GameObject>();
			for(int i=0;i<ContentObject.transform.childCount;i++)
			{
				destroyList.Add(ContentObject.transform.GetChild(i).gameObject);
			}
			


			// With a non-empty battle list, one button is made per battle, labelled with
			// BattleName and with its font shrunk to three quarters (40 becomes 30). The click
			// loads the scene named after the battle object.
			if(BattlesListPrefab && BattlesListPrefab.Battles.Count > 0)
			{
				for(int i=0;i<BattlesListPrefab.Battles.Count;i++)
				{

					GameObject newbutt = GameObject.Instantiate(ButtonPrefab);
					newbutt.transform.SetParent(ContentObject.transform, false);
					Button bScript = newbutt.GetComponent<Button>();
					if(bScript)
					{					
						// Copying the name into a local gives each lambda its own value.
						string battlename = BattlesListPrefab.Battles[i].name;
						bScript.onClick.AddListener(() => {OnButtonClick(battlename); } );
					}

					Text []AllChildren = newbutt.GetComponentsInChildren<Text>(true);
					foreach(Text txt_child in AllChildren)
					{
						txt_child.text = BattlesListPrefab.Battles[i].BattleName;
						txt_child.fontSize = (int)(txt_child.fontSize * 0.75f);
					}
				}
			}else
			{
				// Fallback when there is no battle list: one button for each scene in the build,
				// labelled "BATTLE i", that loads by build index.
				for(int i=0;i<Application.levelCount;i++)
				{
					
					GameObject newbutt = GameObject.Instantiate(ButtonPrefab);
					newbutt.transform.SetParent(ContentObject.transform, false);
					Button bScript = newbutt.GetComponent<Button>();
					// A for-loop variable is shared by all iterations, so without this copy every
					// lambda would see levelCount.
					int val = i;
					bScript.onClick.AddListener(() => {OnButtonClick(val); } );	
					
					Text []AllChildren = newbutt.GetComponentsInChildren<Text>(true);
					foreach(Text txt_child in AllChildren)
					{
						txt_child.text = "BATTLE " + i;
					}
				}
			} 
			
			foreach(GameObject go in destroyList)
			{
				Destroy(go);
			}
		}

		
		if(InfoText && BuildInfoTextPrefab)
		{
			InfoText.text = BuildInfoTextPrefab.text;
		}

		RebuildCampaignButtons();

		// Child 0 is the template and is kept. Clones are added after it in list order, so the
		// captured index matches the position in LocalMultiBattles used by
		// OnLocalMultiBattleClick.
		if(LocalMultiBattleList)
		{
			int i=0;
			GameObject ButtonPrefab = LocalMultiBattleList.transform.GetChild(0).gameObject;
			foreach(CYEBattleDescription BattleDesc in CampaignsListPrefab.LocalMultiBattles)
			{
				GameObject LocalBattleNew = GameObject.Instantiate(ButtonPrefab);
				// Setting transform.parent keeps the clone's world position.
				LocalBattleNew.transform.parent = LocalMultiBattleList.transform;
				LocalBattleNew.SetActive(true);

				Text []AllChildren = LocalBattleNew.GetComponentsInChildren<Text>(true);
				foreach(Text txt in AllChildren)
				{
					txt.text = BattleDesc.GetBattleName();
				}
				int tmp = i;
				LocalBattleNew.GetComponent<Button>().onClick.AddListener(() => {OnLocalMultiBattleClick(tmp); } );
				i++;
			}
		}

		// Same build as the local list, for the online battles; clicks go to
		// OnOnlineMultiBattleClick.
		if(OnlineMultiBattleList)
		{
			int i=0;
			GameObject ButtonPrefab = OnlineMultiBattleList.transform.GetChild(0).gameObject;
			foreach(CYEBattleDescription BattleDesc in CampaignsListPrefab.OnlineMultiBattles)
			{
				GameObject LocalBattleNew = GameObject.Instantiate(ButtonPrefab);
				LocalBattleNew.transform.parent = OnlineMultiBattleList.transform;
				LocalBattleNew.SetActive(true);


				
				Text []AllChildren = LocalBattleNew.GetComponentsInChildren<Text>(true);
				foreach(Text txt in AllChildren)
				{
					txt.text = BattleDesc.GetBattleName();
				}

				int tmp = i;
				LocalBattleNew.GetComponent<Button>().onClick.AddListener(() => {OnOnlineMultiBattleClick(tmp); } ); 
				i++;
				
			}
		}


		WasStart = true;
	}

	void Update () 
	{	

		// Debug buttons appear only when the config flag is on and no panel is open.
		if(ResetGameButton)
			ResetGameButton.SetActive(CYEMainConfig.Get().DebugSettings.ShowResetGameButton && CurrentPanel == null);

		if(UnlockAllButton)
			UnlockAllButton.SetActive(CYEMainConfig.Get().DebugSettings.ShowUnlockAllButton && CurrentPanel == null);

		if(MainCamera)
			UIScaleFactor = MainCamera.Multiplier;

		if(FadeScreenObject)
		{
			// The alpha moves toward zero by a share of 2×unscaledDeltaTime per frame. At 60 fps
			// each frame keeps about 97% of the alpha, so it takes roughly 2.3 s to fall from 1 to
			// 0.01, where the object is deactivated. Unscaled time lets it run while timeScale is
			// 0.
			if(WasFirstUpdate && UpdateCount > 2)
				FadeScreenObject.GetComponent<Image>().color = Color.Lerp(FadeScreenObject.GetComponent<Image>().color,new Color(0f,0f,0f,0f), Time.unscaledDeltaTime * 2); 
			FadeScreenObject.SetActive(FadeScreenObject.GetComponent<Image>().color.a > 0.01f); 					
		}

		if(WasFirstUpdate && !WasStartMusic)
		{
			AudioSource asource = GetComponent<AudioSource>();
			if(asource)
				asource.Play();

			WasStartMusic = true;

		}

		if(WasFirstUpdate && UpdateCount > 5 && MyAnimator && MyAnimator.isInitialized)
		{
			MyAnimator.SetBool("WasEnter", true);
		}

		if(!WasFirstUpdate)
		{
			CanFindInstance = true;
			WasFirstUpdate = true;
		}

		UpdateCount++;



		// Joining a private game needs a non-empty secret word.
		if(JoinPrivateGameInputField.text.Length == 0)
			JoinPrivateGameButton.interactable = false;
		else
			JoinPrivateGameButton.interactable = true;

		// The selected battle counts as locked when the account is free and the battle is not
		// marked as available for free accounts.
		bool canShowBattle = true;
		if(CurrentSellectedBattle != null && CYEGameStateController.Get() != null)
		{
            if(CYEGameStateController.Get().IsFreeAccount())
            {
                if(!CurrentSellectedBattle.AvailableOnFreeAccountStatus)
                {
                    canShowBattle = false;
                }
            }
		}

		// While the create field is shown and empty, only the create button is disabled and the
		// battle button is left as it is. Otherwise the battle button stays interactable even when
		// locked, so its click reaches OnLetsFightButtonClick and the premium message. Only its
		// sprites switch to grey, or back to yellow when the current highlighted sprite shows it
		// is still grey.
		if(CreatePrivateGameInputField.gameObject.GetActive() && CreatePrivateGameInputField.text.Length <= 0)
		{
			CreatePrivateGameButton.interactable = false;
		}
		else
		{
			CreatePrivateGameButton.interactable = true;
			MCBP_BattleButton.interactable = true;
			if(!canShowBattle)
			{
				MCBP_BattleButton.image.sprite = CYEMainConfig.Get().InputSettings.GreyButtonSpriteState.NormalSprite;
				MCBP_BattleButton.spriteState = CYEMainConfig.Get().InputSettings.GreyButtonSpriteState.Set;
			}else if(MCBP_BattleButton.spriteState.highlightedSprite == CYEMainConfig.Get().InputSettings.GreyButtonSpriteState.Set.highlightedSprite)
			{
				MCBP_BattleButton.image.sprite = CYEMainConfig.Get().InputSettings.YellowButtonSpriteState.NormalSprite;
				MCBP_BattleButton.spriteState = CYEMainConfig.Get().InputSettings.YellowButtonSpriteState.Set;
			}
		}
		if(MCBP_BattleButton_GuiPremiumIcon != null)
		{
			// The premium icon is shown exactly when the battle is locked; SetActive is called
			// only when that changes.
			if(MCBP_BattleButton_GuiPremiumIcon.GetActive() != !canShowBattle)
				MCBP_BattleButton_GuiPremiumIcon.SetActive(!canShowBattle);
		}

        // The flag is reused for the friend button, which is drawn as locked for free accounts,
        // but only while it is active in the hierarchy.
        canShowBattle = true;
        if(MCMP_CrushAFriendButton && MCMP_CrushAFriendButton.gameObject.activeInHierarchy)
        {
            if(CYEGameStateController.Get() != null)
            {
                if(CYEGameStateController.Get().IsFreeAccount())
                {
					canShowBattle = false;
                }
            }
         }
        
        if(!canShowBattle)
        {
			MCMP_CrushAFriendButton.image.sprite = CYEMainConfig.Get().InputSettings.GreyButtonSpriteState.NormalSprite;
			MCMP_CrushAFriendButton.spriteState = CYEMainConfig.Get().InputSettings.GreyButtonSpriteState.Set;
        }else if(MCMP_CrushAFriendButton.spriteState.highlightedSprite == CYEMainConfig.Get().InputSettings.GreyButtonSpriteState.Set.highlightedSprite)
        {
			MCMP_CrushAFriendButton.image.sprite = CYEMainConfig.Get().InputSettings.YellowButtonSpriteState.NormalSprite;
			MCMP_CrushAFriendButton.spriteState = CYEMainConfig.Get().InputSettings.YellowButtonSpriteState.Set;
        }

		if(ControlsButtonContainer)
		{
			// The controls button is shown when a mouse is present, touch is unsupported, or the
			// army uses a pad controller.
			bool is_mouse_avaliable = false;
			if(Input.mousePresent || !Input.touchSupported || (HumanArmyController && HumanArmyController.InputController && HumanArmyController.InputController.GetType() == typeof(CYEPadController)))
				is_mouse_avaliable = true;
			else
				is_mouse_avaliable = false;
			
			if(is_mouse_avaliable != ControlsButtonContainer.GetActive())
				ControlsButtonContainer.SetActive(is_mouse_avaliable);
		}
		
		// Refreshed each frame so that changes to Screen.fullScreen made elsewhere show up in the
		// label.
		UpdateFullscreenButton();
	}

	public void TryShowPremiumSummaryMessageIfNotInteractable(Button button)
	{
		// Lets a locked button still react: the premium message opens only when the button is
		// non-interactable and the account is free.
		if(button && !button.interactable && CYEGameStateController.Get().IsFreeAccount())
			ShowPremiumSummaryMessage();
	}

	public void ShowPremiumSummaryMessage()
	{
		if(CYEPremiumSummaryMessage.Get() && !CYEPremiumSummaryMessage.Get().gameObject.GetActive())
			CYEPremiumSummaryMessage.Get().gameObject.SetActive(true);
	}

	public void OnControlsButtonClick()
	{
		// Shows the gamepad controls panel when the army uses a pad controller, otherwise the
		// keyboard panel; a panel that is already open is left alone.
		if(HumanArmyController && HumanArmyController.InputController && HumanArmyController.InputController.GetType() == typeof(CYEPadController))
		{
			if(GamePadControlsPanel && !GamePadControlsPanel.GetActive())
				GamePadControlsPanel.SetActive(true);
		}
		else
			if(KeyboardControlsPanel && !KeyboardControlsPanel.GetActive())
				KeyboardControlsPanel.SetActive(true);
	}

	void LateUpdate()
	{
		if(SelectionRectangle)
		{
			GameObject go = EventSystem.current.currentSelectedGameObject;
			// The highlight is hidden when nothing is selected, the selection is inactive, or no
			// alternative UI navigation has happened. Otherwise the config moves it over the
			// selected object.
			if(go == null || !go.activeInHierarchy || !CYEMainConfig.Get().WasSomeAlternativeUiNavigation)
			{
				if(SelectionRectangle.GetActive())
					SelectionRectangle.SetActive(false);
			}else
			{
				CYEMainConfig.Get().UpdateSelectionRectangle(SelectionRectangle, go);
			}

		}
	}

	void RebuildCampaignButtons()
	{
		// CampaignButton itself is reused as the first button. Every other direct sibling under
		// its parent is destroyed, iterating in reverse, and clones are made again below it.
		if(CampaignButton && CampaignsListPrefab)
		{
			Debug.Log("RebuildCampaignButtons");
			Transform []AllChildren = CampaignButton.transform.parent.GetComponentsInChildren<Transform>(true);
			for(int i=(AllChildren.Length-1);i>=0;i--)
			{
				Transform c = AllChildren[i];
				if(c != CampaignButton.transform.parent.transform && c != CampaignButton.transform
					&& c.parent == CampaignButton.transform.parent)
				{
					Destroy(c.gameObject);
				}
			}
			int i1 = 0;

			// Spacing between buttons is 1.5 times the template height times the camera
			// Multiplier. For example, a height of 60 and a Multiplier of 1 give 90, so the third
			// button (i1 = 2) sits 180 below the first.
			float BtnSizeY = ((RectTransform)CampaignButton.transform).sizeDelta.y * 1.5f * Camera.main.GetComponent<CYECameraController>().Multiplier;
			foreach(CYECampaignDescription camp in CampaignsListPrefab.Campaigns)
			{
				// The "none_campaign_map" entry and null entries get no button and take no slot.
				if(camp && camp.name != "none_campaign_map")
				{
					GameObject ButtonGO = CampaignButton;
					if(i1 > 0)
					{	
						ButtonGO = GameObject.Instantiate(CampaignButton);	
						ButtonGO.transform.SetParent(CampaignButton.transform.parent, true);
						ButtonGO.transform.localScale = CampaignButton.transform.localScale;
						ButtonGO.transform.position = CampaignButton.transform.position;
						
						ButtonGO.transform.position = new Vector3(ButtonGO.transform.position.x, ButtonGO.transform.position.y - (BtnSizeY * i1), ButtonGO.transform.position.z);
					}


					var cmpt = ButtonGO.GetComponentsInChildren<CYECampaignButton>(true);
					CYECampaignButton btnGameScript = null;
					if(cmpt != null && cmpt.Length > 0)
						btnGameScript = cmpt[0];
					if(!btnGameScript)
						btnGameScript = ButtonGO.AddComponent<CYECampaignButton>();

					CYECampaignState st = null;

					ButtonGO.name = camp.name + "Button";
					btnGameScript.CampaignMapName = camp.name;
					Text []AllChildren2 = ButtonGO.GetComponentsInChildren<Text>(true);
					int i = 0;
					foreach(Text txt_child in AllChildren2)
					{

						// The first Text gets the campaign name; every later Text gets "respect /
						// total". Respect comes from the matching visited campaign and is clamped
						// at zero, so -3 of 20 shows "0 / 20", as does an unvisited campaign.
						if(i == 0)
							txt_child.text = camp.GetCampaignName();
						else
						{
							txt_child.text = "0";
							foreach(CYECampaignState _st in CYEGameStateController.Get().GameState.VisitedCampaigns)
							{
								if(_st != null && _st.NameID == camp.name)
								{
									st=_st;

									txt_child.text = Mathf.Max(st.RespectPoints, 0) + "";
									break;
								}
							}
							txt_child.text += " / " + camp.TotalRespectCount;
						}
							
						i++;
					}
						
					// Respect and Locker are looked up as direct children first, then by name
					// anywhere below the button.
					Transform respect_txt = ButtonGO.transform.Find("Respect");
					Transform locker_img = ButtonGO.transform.Find("Locker");

					if(!respect_txt || !locker_img)
					{
						Transform []AllChildren3 = ButtonGO.GetComponentsInChildren<Transform>(true);
						foreach(Transform tr in AllChildren3)
						{
							if(tr.name == "Respect")
								respect_txt = tr;
							else if(tr.name == "Locker")
								locker_img = tr;
						}
					}

					bool show_locker = false;
					// A campaign whose name lacks "demo" is locked unless UpdateCurrentCampaign
					// returns true and the resulting CurrentCampaign is unlocked. The locker
					// replaces the respect text only when a Selectable was found to disable.
					bool canUpdateCurrCamp = CYEGameStateController.Get().UpdateCurrentCampaign(camp.name);
					if(!camp.name.Contains("demo"))
					{
						if(!(canUpdateCurrCamp && CYEGameStateController.Get().CurrentCampaign != null && CYEGameStateController.Get().CurrentCampaign.IsUnlocked))
						{
							if(btnGameScript)
							{
								Selectable comp = btnGameScript.GetComponent<Selectable>();
								if(comp)
								{
									comp.interactable = false;
									show_locker = true;
								}

							}
						}
					}

					if(respect_txt)					
						respect_txt.gameObject.SetActive(!show_locker);

					if(locker_img)					
						locker_img.gameObject.SetActive(show_locker);					

					i1++;
				}
			}
		}
	}

	public void OnLocalMultiBattleClick(int index)
	{
		// The index is the position in LocalMultiBattles. The scene named after that description
		// is loaded through the loading screen when one exists, or directly otherwise.
		string mapSceneName = string.Empty;
		mapSceneName = CampaignsListPrefab.LocalMultiBattles[index].name;
		
		if(CYELoadingScreenUI.Get())
			CYELoadingScreenUI.Get().FateToScene(mapSceneName);
		else
			Application.LoadLevel(mapSceneName);
	}

	public void OnOnlineMultiBattleClick(int index)
	{
		// The name is stored before the premium check, so picking a locked battle still replaces
		// OnlineMultiBattleName.
		OnlineMultiBattleName = CampaignsListPrefab.OnlineMultiBattles[index].name;
		if(CYEGameStateController.Get().IsFreeAccount() && !CampaignsListPrefab.OnlineMultiBattles[index].AvailableOnFreeAccountStatus)
		{
			ShowPremiumSummaryMessage();
			return;
		}

		// Unlocked picks go on to the online game type panel through the swapper.
		UISwapper.SetActivePanel("OnlineMultiTypePanel");
	}

	public void OnButtonClick(int sceneNumber)
	{
		// Both overloads mark the game as not started from the campaign map and allow goals to
		// show on start. This one loads by build index, the other by scene name.
		CYEGameStateController.Get().GameState.IsStartFromMap = false;
		CYEGameStateController.Get().GameState.CanShowGoalsOnStart = true;
		
		if(CYELoadingScreenUI.Get())
			CYELoadingScreenUI.Get().FateToScene(sceneNumber);
		else
			Application.LoadLevel(sceneNumber);
	}

	public void OnButtonClick(string sceneName)
	{
		CYEGameStateController.Get().GameState.IsStartFromMap = false;
		CYEGameStateController.Get().GameState.CanShowGoalsOnStart = true;

		if(CYELoadingScreenUI.Get())
			CYELoadingScreenUI.Get().FateToScene(sceneName);
		else
			Application.LoadLevel(sceneName);
	}


	public void OnResetClick()
	{
		// The scene reloads only when ResetGame reports success.
		if(CYEGameStateController.Get().ResetGame())
			Application.LoadLevel(Application.loadedLevelName);
	}
	

	/// <summary>
	/// Debug unlock. For every campaign it creates a missing state, unlocks it, gives three starter
	/// items if it has none, and adds 99 beer. Each battle not yet won is marked won and credited
	/// with its goals. Almanac hints in the scene are then added, the state is saved and the scene
	/// reloaded.
	/// </summary>
	public void OnUnlockAllClick()
	{
		// SaveState is called first when no GameState exists; the loop below runs only if one
		// exists afterwards.
		if(CYEGameStateController.Get().GameState == null)
			CYEGameStateController.Get().SaveState();

		if(CYEGameStateController.Get().GameState != null && CampaignsListPrefab)
		{
			foreach(CYECampaignDescription campDesc in CampaignsListPrefab.Campaigns)
			{
				if(!campDesc)
					continue;


				CYECampaignState campaignState = null;

				foreach( CYECampaignState st in CYEGameStateController.Get().GameState.VisitedCampaigns)
				{
					if(st != null && st.NameID == campDesc.name)
					{
						campaignState = st;
						break;
					}
				}
				if(campaignState == null)
				{
					campaignState = new CYECampaignState();
					campaignState.NameID = campDesc.name;

					CYEGameStateController.Get().GameState.VisitedCampaigns.Add(campaignState);
				}

				if(campaignState != null)
				{
					campaignState.IsUnlocked = true;

					if(campaignState.MyItems.Count <= 0)
					{
						CYEMyItemState campItem = new CYEMyItemState();
						campItem.Quantity = 1;
						campItem.NameID = "dirty_laundry_item";
						campaignState.MyItems.Add(campItem);

						campItem = new CYEMyItemState();
						campItem.Quantity = 1;
						campItem.NameID = "booze_item";
						campaignState.MyItems.Add(campItem);

						campItem = new CYEMyItemState();
						campItem.Quantity = 1;
						campItem.NameID = "tent_item";
						campaignState.MyItems.Add(campItem);
					}

					campaignState.BeerCount += 99;

					CYEBattlesList battlesList = campDesc.GetComponent<CYEBattlesList>();
					if(battlesList)
					{
						foreach(CYEBattleDescription bdesc in battlesList.Battles)
						{
							if(!bdesc)
								continue;

							CYEBattleState battleState = null;

							foreach( CYEBattleState st in campaignState.VisitedBattles)
							{
								if(st != null && st.NameID == bdesc.name)
								{
									battleState = st;
									break;
								}
							}
							if(battleState == null)
							{
								battleState = new CYEBattleState();
								battleState.NameID = bdesc.name;
								
								campaignState.VisitedBattles.Add(battleState);
							}

							if(battleState != null)
							{
								// Battles already won are skipped entirely. Visits and wins, on
								// both the battle and the global statistics, are counted only when
								// the battle has a Statistics object.
								if(!battleState.WasWon)
								{
									battleState.WasWon = true;
									if(battleState.Statistics != null)
									{
										battleState.Statistics.Visits ++;
										CYEGameStateController.Get().GameState.GlobalStatistics.Visits ++;
										battleState.Statistics.Wins ++;
										CYEGameStateController.Get().GameState.GlobalStatistics.Wins ++;
									}

									// Goal credit is given only while the battle has no respect
									// yet, so a second run adds nothing. Only the goal-state entry
									// is deduplicated, not the rewards.
									if(battleState.ObtainedRespectPoints <= 0)
									{
										if(bdesc)
										{
											if(battleState.AchievedGoals == null)
												battleState.AchievedGoals = new List<CYEMissionGoalState>();

											var components = bdesc.GetComponents<CYEMissionGoal>();
											foreach(CYEMissionGoal mGoal in components)
											{	
												bool alreadyContains = false;
												foreach(CYEMissionGoalState st in battleState.AchievedGoals)
												{
													if(st.NameID == mGoal.NameID)
													{	
														alreadyContains = true;
														break;
													}
												}
												if(!alreadyContains)
												{														
													CYEMissionGoalState newGoalState = new CYEMissionGoalState();
													newGoalState.NameID = mGoal.NameID;
													battleState.AchievedGoals.Add(newGoalState);

												}

												// For each goal, a goal with a Respect reward of 3
												// and a Beer reward of 2 adds 3 respect, 2
												// BeersToEarn and 3 campaign beer (2 plus the flat
												// 1), plus 1 TotalEarnedBeers. A goal with no
												// rewards adds 1 respect and 1 beer.
												bool hasCustomRespect = false;
												foreach(CYEGoalReward reward in mGoal.Rewards)
												{
													if(reward.Name.Equals("Respect"))
													{
														battleState.ObtainedRespectPoints += (int)reward.Quantity;
														campaignState.RespectPoints += (int)reward.Quantity;

														hasCustomRespect = true;
													}
													else if(reward.Name.Equals("Beer"))
													{
														battleState.BeersToEarn += (int)reward.Quantity;
														campaignState.BeerCount += (int)reward.Quantity;
													}

												}
												
												battleState.TotalEarnedBeers ++;
												campaignState.BeerCount ++;

												if(!hasCustomRespect)
												{
													battleState.ObtainedRespectPoints ++;
													campaignState.RespectPoints ++;
												}

											}
										}else
										{
											if(battleState.ObtainedRespectPoints <= 0)
											{
												battleState.ObtainedRespectPoints ++;
												campaignState.RespectPoints ++;
											}
										}

					
									}
								}
							}
						}
					}
				}
			}
		}

		// FindObjectsOfType returns only active objects, so only hints active in the menu scene
		// are added to the almanac.
		CYEAlmanachHint []AllAlmanacHints= GameObject.FindObjectsOfType<CYEAlmanachHint>();
		foreach(CYEAlmanachHint hint in AllAlmanacHints)
		{
			CYEMainAlmanachController.Get().AddNewHintToAlmanach(hint.NameID);
		}

		CYEGameStateController.Get().SaveState();
		
		Application.LoadLevel(Application.loadedLevelName);
	}

	public void OnCampaignClick(string storyMapScene)
	{
		CYEGameStateController.Get().LoadCampaign(storyMapScene);
	}


	void OnExitYes()
	{
		Debug.Log("Exiting");
		Application.Quit();
	}

	void OnExitNo()
	{
		Debug.Log("I'm back");
	}

	public void OnExit()
	{
		Debug.Log("OnExit");
		// Asks the localized exit question in a yes/no box, with OnExitYes and OnExitNo as the
		// callbacks.
		CYEGenericMessageBox.Show(string.Empty, ScriptLocalization.Get("GUI/menu_exit_question"), CYEGenericMessageBox.ButtonsConfigEnum.YES_NO, string.Empty, null, OnExitYes, OnExitNo);
	}

	public void OnShowAchievements()
	{
		AchieveThat.Get().Achievements.Display();
	}

	public void OnJoinRandomOnlineMultiGame()
	{
		CYENetController.Get().JoinRandomRoom();
	}

	public void OnJoinPrivateGame()
	{
		CYENetController.Get().JoinPrivateRoom(JoinPrivateGameInputField.text);
	}

	public void OnCreatePrivateGame()
	{
		// Uses the battle stored by OnOnlineMultiBattleClick and the create field text as the
		// secret word.
		CYENetController.Get().CreatePrivateRoom(OnlineMultiBattleName, CreatePrivateGameInputField.text);
	}

	public void OnCreatePublicGame()
	{
		CYENetController.Get().CreatePublicRoom(OnlineMultiBattleName);
	}
	public void OnMultiMessageCancel()
	{
		// Cancelling the multiplayer message also disconnects from the network.
		MultiMessage.SetActive(false);

		CYENetController.Get().Disconnect();
	}
	public void ShowMultiMessage(string msg)
	{

		MultiMessageText.text = msg;
		MultiMessage.SetActive(true);
	}

	/// <summary>
	/// Enabling activates the object; disabling leaves it active so its Disabled animation can
	/// play. MainMenuButtonsPanel uses DisabledWithoutExit when both the exit and achievements
	/// buttons are hidden. Every child Button, inactive ones included, follows is_enabled.
	/// </summary>
	void SetButtonState(GameObject buttonObject, bool is_enabled)
	{
		if(!buttonObject)
			return;

		if(is_enabled)
			buttonObject.SetActive(true);

		Animator anim = buttonObject.GetComponent<Animator>();
		if(anim)
		{
			if(is_enabled)
				anim.SetTrigger("Normal");
			else
			{
				if(buttonObject == MainMenuButtonsPanel && !ExitButton.GetActive() && !AchievementsButton.GetActive())
					anim.SetTrigger("DisabledWithoutExit");
				else
					anim.SetTrigger("Disabled");
			}
		}

		Button []AllChildBtns = buttonObject.GetComponentsInChildren<Button>(true);
		foreach(Button bt in AllChildBtns)
		{
			if(bt)							
				bt.interactable = is_enabled;
		}

	}

	// Function proto: open/close panel with animation
	public void SetPanelState(GameObject panelObject, bool is_enabled)
	{
		// Makes sure a CYETimedDeactivate exists. Opening activates the panel, makes it
		// CurrentPanel and stops the timer. Closing arms the timer with a fixed 0.5 s instead of
		// deactivating at once, while the Disabled trigger is set below. Closing does not clear
		// CurrentPanel; callers do that.
		if(!panelObject)
			return;
		
		CYETimedDeactivate deactivateScript = panelObject.GetComponent<CYETimedDeactivate>();
		if(!deactivateScript)
		{
			deactivateScript = panelObject.AddComponent<CYETimedDeactivate>();
		}
		
		if(is_enabled)
		{
			panelObject.SetActive(true);
			CurrentPanel = panelObject;
			
			if(deactivateScript)
			{
				deactivateScript.enabled = false;
				deactivateScript.ResetDeactivateCounter();
			}

			// Opening the battle chooser redraws the stored selection.
			if(panelObject == MultiChooseBattlePanel)
				UpdateCurrentSellectionOfBattle();			
		}else
		{
			
			if(deactivateScript)
			{
				deactivateScript.enabled = true;
				deactivateScript.TimeToDeactivate = 0.5f;
				deactivateScript.FixedTime = true;
				deactivateScript.ResetDeactivateCounter();
			}
			
		}
		
		Animator anim = panelObject.GetComponent<Animator>();
		if(anim)
		{
			
			if(is_enabled)
				anim.SetTrigger("Normal");
			else
				anim.SetTrigger("Disabled");
		}
		
	}

	void SwitchToPanel(GameObject panelObject)
	{
		// A null target does nothing. Otherwise the open panel is closed, the new one opened, and
		// UI selection cleared so GetDefaultButton can choose a new focus.
		if(panelObject)
		{
			if(CurrentPanel)
				SetPanelState(CurrentPanel, false);

			SetPanelState(panelObject, true);
			EventSystem.current.SetSelectedGameObject(null);
		}
	}

	public void DisableBottomBarButtons()
	{
		SetButtonState(ConquerButton, false);
		SetButtonState(BarbaricDuelButton, false);
		SetButtonState(MainMenuButtonsPanel, false);
	}
	public void ShowBottomBarButtons()
	{	
		// Showing the bottom bar also leaves friend mode.
		IsFriendMode = false;
		SetButtonState(ConquerButton, true);
		SetButtonState(BarbaricDuelButton, true);
		SetButtonState(MainMenuButtonsPanel, true);
	}

	public void OnConquerButtonClick()
	{																					
		DisableBottomBarButtons();
		SwitchToPanel(SingleChooseCampaignPanel);
		// Rebuilt after opening so lock states and respect counts reflect the current game state.
		RebuildCampaignButtons();
		
	}

	public void OnBarbaricDuelClick()
	{
		DisableBottomBarButtons();
		SwitchToPanel(MultiChooseModePanel);

	}

	public void OnQuickOneWithAStrangerButtonClick()
	{
		// Picks a random available online battle; Random.Range with ints excludes the upper bound,
		// so 3 battles give 0 to 2. It finds that battle's index by name in the game state's full
		// list. That index is then used against CampaignsListPrefab.OnlineMultiBattles, so both
		// lists need the same order. It then joins or creates a public room.
		List<CYEBattleDescription> AvailableOnlineMultiBattles = CYEGameStateController.Get().CampaignsList.GetOnlyAvailableOnlineMultiBattles();

		if(AvailableOnlineMultiBattles.Count > 0)
		{	
			int randomBattle = UnityEngine.Random.Range(0, AvailableOnlineMultiBattles.Count);
			if(randomBattle >= 0 && randomBattle < AvailableOnlineMultiBattles.Count && AvailableOnlineMultiBattles[randomBattle])
			{
				for(int i=0;i<CYEGameStateController.Get().CampaignsList.OnlineMultiBattles.Count;i++)
				{
					if(CYEGameStateController.Get().CampaignsList.OnlineMultiBattles[i] && CYEGameStateController.Get().CampaignsList.OnlineMultiBattles[i].name == AvailableOnlineMultiBattles[randomBattle].name)
					{
						CurrentSellectedRandomBattleFromListID = i;
						UpdateCurrentSellectionOfBattle(CurrentSellectedRandomBattleFromListID);
						if(CurrentSellectedBattle != null)
							CYENetController.Get().JoinOrCreateRandomPublicRoom(CurrentSellectedBattle.name);
						break;
					}
				}	
			}
		}		
	}

	public void OnCrushAnyoneButtonClick()
	{
		// Public path: the secret word field is hidden before the chooser opens.
		SecretWordInMultiChooseModePanel.SetActive(false);

		SwitchToPanel(MultiChooseBattlePanel);
		IsFriendMode = false;
	}

	void UpdateCurrentSellectionOfBattle(int battle_id = -1)
	{
		// -1 means the stored index. Others are clamped to the list: with 4 battles, 7 becomes 3
		// and -2 becomes 0. With an empty list the index becomes -1 and the previous selection
		// stays.
		if(battle_id == -1)
			battle_id = CurrentSellectedBattleFromListID;

		if(battle_id < 0)
			battle_id = 0;

		if(battle_id >= CampaignsListPrefab.OnlineMultiBattles.Count)
			battle_id = CampaignsListPrefab.OnlineMultiBattles.Count - 1;
		
		if(battle_id >= 0 && battle_id < CampaignsListPrefab.OnlineMultiBattles.Count && CampaignsListPrefab.OnlineMultiBattles.Count > 0)
		{	
			CurrentSellectedBattle = CampaignsListPrefab.OnlineMultiBattles[battle_id];
		}

		Text []AllChildren = MCBP_BattleButton.GetComponentsInChildren<Text>(true);
		foreach(Text txt in AllChildren)
		{
			if(!txt)
				continue;

			if(CurrentSellectedBattle != null)
				txt.text = CurrentSellectedBattle.GetBattleName();
			else
				txt.text = "No Battle";
		}
		
		// Next is disabled at the last battle and prev at the first.
		if(battle_id >= CampaignsListPrefab.OnlineMultiBattles.Count - 1)
			MCBP_NextBattleButton.interactable = false;
		else
			MCBP_NextBattleButton.interactable = true;

		if(battle_id <= 0)
			MCBP_PrevBattleButton.interactable = false;
		else
			MCBP_PrevBattleButton.interactable = true;
		
		
		if(MCBP_AvailableSquadTypeIcon)
		{
			// The template is hidden. Active direct children other than the template are
			// destroyed, and inactive ones are kept.
			MCBP_AvailableSquadTypeIcon.SetActive(false);

			Transform parentT = MCBP_AvailableSquadTypeIcon.transform.parent;
			if(parentT)
			{
				Transform []allChildren = parentT.GetComponentsInChildren<Transform>(true);
				
				for(int i=allChildren.Length-1;i>=0;i--)
				{
					if(allChildren[i].gameObject.GetActive() && allChildren[i].parent == parentT && 
						allChildren[i].gameObject != MCBP_AvailableSquadTypeIcon)
						Destroy(allChildren[i].gameObject);
				}
			}
			
			if(CurrentSellectedBattle != null)
			{
				// One icon is cloned for each configured squad type found in the battle's list;
				// empty types and missing sprites are skipped.
				foreach(SquadTypeIconSet st in MCBP_SquadTypeIcons)
				{
					if(st.SquadType == string.Empty)
						continue;
					
					if(st._Sprite == null)
						continue;
					
					foreach(string s in CurrentSellectedBattle.AvailableSquadTypesInBattle)
					{
						if(s == string.Empty)
							continue;
						
						if(s == st.SquadType)
						{
							
							
							GameObject newIconSet = GameObject.Instantiate(MCBP_AvailableSquadTypeIcon);
							newIconSet.SetActive(true);
							newIconSet.transform.SetParent(parentT);
							newIconSet.transform.localScale = MCBP_AvailableSquadTypeIcon.transform.localScale;
							
							Image []ChildImages = newIconSet.GetComponentsInChildren<Image>();
							
							if(ChildImages != null)
							{
								foreach(Image img in ChildImages)
								{
									if(img.name == "Icon")
										img.sprite = st._Sprite;
								}
							}
							
						}
					}
				}
			}
		}
		
		if(MCBP_AvailableResourcesTypeIcon)
		{
			MCBP_AvailableResourcesTypeIcon.SetActive(false);
			
			Transform parentT = MCBP_AvailableResourcesTypeIcon.transform.parent;
			if(parentT)
			{
				Transform []allChildren = parentT.GetComponentsInChildren<Transform>(true);
				
				for(int i=allChildren.Length-1;i>=0;i--)
				{
					if(allChildren[i].gameObject.GetActive() && allChildren[i].parent == parentT && 
						allChildren[i].gameObject != MCBP_AvailableResourcesTypeIcon)
						Destroy(allChildren[i].gameObject);
				}
			}
			
			if(CurrentSellectedBattle != null)
			{
				foreach(ResourceTypeIconSet st in MCBP_ResourceTypeIcons)
				{
					if(st.ResourceType == string.Empty)
						continue;
					
					if(st._Sprite == null)
						continue;
					
					// Only the battle's first resource type is compared, and the loop stops at the
					// first match, so at most one resource icon is shown.
					if(CurrentSellectedBattle.AvailableResourceTypesInBattle.Count > 0)
					{
						string s = CurrentSellectedBattle.AvailableResourceTypesInBattle[0];

						if(s == string.Empty || s != st.ResourceType)
							continue;
					
							
							GameObject newIconSet = GameObject.Instantiate(MCBP_AvailableResourcesTypeIcon);
							newIconSet.SetActive(true);
							newIconSet.transform.SetParent(parentT);
							newIconSet.transform.localScale = MCBP_AvailableResourcesTypeIcon.transform.localScale;
							
							Image []ChildImages = newIconSet.GetComponentsInChildren<Image>();
							
							if(ChildImages != null)
							{
								foreach(Image img in ChildImages)
								{
									if(img.name == "Icon")
										img.sprite = st._Sprite;
								}
							}
							
						
						break;
					}
				}
			}
		}
	}

	public void OnNextBattleButtonClick()
	{
		// Next and prev are disabled at the list ends, so clicks normally keep this field within
		// range.
		CurrentSellectedBattleFromListID ++;
		UpdateCurrentSellectionOfBattle(CurrentSellectedBattleFromListID);
	}

	public void OnPrevBattleButtonClick()
	{
		CurrentSellectedBattleFromListID --;
		UpdateCurrentSellectionOfBattle(CurrentSellectedBattleFromListID);
	}

	public void OnCrushAFriendButtonClick()
	{
		// Free accounts get the premium message. Other accounts open the friends panel in friend
		// mode.
		if(CYEGameStateController.Get() != null && CYEGameStateController.Get().IsFreeAccount())
		{ 
			ShowPremiumSummaryMessage();
			return;

		}else
		{
			if(CYEGameStateController.Get() != null && CYEGameStateController.Get().IsFreeAccount())
			{
				if(CYEPremiumSummaryMessage.Get()) //show premium message
				    CYEPremiumSummaryMessage.Get().gameObject.SetActive(true);
			}
			else
			{
				SwitchToPanel(MultiFriendsModePanel);
				IsFriendMode = true;
			}
		}
	}

    public void OnInviteAFriendButtonClick()
	{
        // Invite path: the secret word field is shown so OnLetsFightButtonClick makes a private
        // room with that word.
        SecretWordInMultiChooseModePanel.SetActive(true);
        
		SwitchToPanel(MultiChooseBattlePanel);
		IsFriendMode = true;
	}

	public void OnCrushAnyFriendButtonClick()
	{
		// Opens the secret word panel for joining a friend's room.
		SwitchToPanel(MultiSecretWordModePanel);
		IsFriendMode = true;
	}

	public void OnLetsFightButtonClick()
	{
		// In the chooser, a locked battle on a free account opens the premium message and stops,
		// but only if the message object exists; otherwise the room is still made. Friend mode
		// then creates a private room, and other cases join or create a public one.
		if(CurrentPanel == MultiChooseBattlePanel)
		{
			if(CurrentSellectedBattle != null)
			{
                if(CYEGameStateController.Get() != null && CYEGameStateController.Get().IsFreeAccount())
                {
                    if(!CurrentSellectedBattle.AvailableOnFreeAccountStatus)
                    {
                        CYEPremiumSummaryMessage m_PSMScript = CYEPremiumSummaryMessage.Get();
                        if(m_PSMScript)
                        {
                            if(!m_PSMScript.gameObject.GetActive())
                                m_PSMScript.gameObject.SetActive(true);

                            return;
                        }
                    }
                }
                
				if(IsFriendMode)
					CYENetController.Get().CreatePrivateRoom(CurrentSellectedBattle.name, CreatePrivateGameInputField.text);
				else
					CYENetController.Get().JoinOrCreateCustomPublicRoom(CurrentSellectedBattle.name);  
			}

		}else
		if(IsFriendMode && CurrentPanel == MultiSecretWordModePanel)
		{
			// The secret word panel in friend mode joins the private room named by the join field.
			CYENetController.Get().JoinPrivateRoom(JoinPrivateGameInputField.text);
		}else
		{
			if(CurrentSellectedBattle != null)
				CYENetController.Get().JoinOrCreateCustomPublicRoom(CurrentSellectedBattle.name); 
		}
	}


	public void OnSettingsButtonClick()
	{
		DisableBottomBarButtons();
		SwitchToPanel(SettingsPanel);
		UpdateSettingsButtons();
	}

	void UpdateSettingsButtons()
	{
		UpdateSoundEffectsButtonText();
		UpdateMusicButtonText();
		UpdateHintsButtonText();
	}

	public void OnToggleSoundsClick ()
	{
		// Sound effects and voice switch together between 0 and 1. Any positive volume counts as
		// on, so 0.4 becomes 0 and 0 becomes 1.
		float soundsVolume = (CYESoundManager.Get().GetSFXVolume() <= 0f)?(1f):(0f);
		CYESoundManager.Get().SetSFXVolume(soundsVolume);
		CYESoundManager.Get().SetVoiceVolume(soundsVolume);

		UpdateSoundEffectsButtonText();

	}

	void UpdateSoundEffectsButtonText()
	{
		// The label shows ON or OFF, and the button's direct-child images whose names contain
		// ImageYes or ImageNo show the state. The music, hints and fullscreen buttons follow the
		// same pattern.
		bool is_on = CYESoundManager.Get().GetSFXVolume() > 0f;
		Text txt = SoundEffectsButton.GetComponentInChildren<Text>();
		
		if(txt)
		{
			if(is_on)
				txt.text = "ON";
			else
				txt.text = "OFF";
		}

		Image []AllBtnChildren = SoundEffectsButton.GetComponentsInChildren<Image>(true);
		foreach(Image img in AllBtnChildren)
		{
			if(img && img.transform.parent == SoundEffectsButton.transform)
			{
				if(img.name.Contains("ImageYes"))
				{
					img.gameObject.SetActive(is_on);
				}
				
				if(img.name.Contains("ImageNo"))
				{
					img.gameObject.SetActive(!is_on);
				}
			}
		}
	}

	public void OnToggleMusicClick()
	{
		float musicVolume = (CYESoundManager.Get().GetMusicVolume() <= 0f)?(1f):(0f);
		CYESoundManager.Get().SetMusicVolume (musicVolume);
		
		UpdateMusicButtonText();
	}



	void UpdateMusicButtonText()
	{
		bool is_on = CYESoundManager.Get().GetMusicVolume() > 0f;
		Text txt = MusicButton.GetComponentInChildren<Text>();
		
		if(txt)
		{
			if(is_on)
				txt.text = "ON";
			else
				txt.text = "OFF";
		}

		Image []AllBtnChildren = MusicButton.GetComponentsInChildren<Image>(true);
		foreach(Image img in AllBtnChildren)
		{
			if(img && img.transform.parent == MusicButton.transform)
			{
				if(img.name.Contains("ImageYes"))
				{
					img.gameObject.SetActive(is_on);
				}
				
				if(img.name.Contains("ImageNo"))
				{
					img.gameObject.SetActive(!is_on);
				}
			}
		}
	}

	public void OnToggleHintsClick()
	{
		// Only the in-memory GameState is flipped; nothing is saved here.
		CYEGameStateController.Get().GameState.ShowHints = !CYEGameStateController.Get().GameState.ShowHints;

		UpdateHintsButtonText();
	}

	void UpdateHintsButtonText()
	{
		bool is_on = CYEGameStateController.Get().GameState.ShowHints;
		Text txt = HintsButton.GetComponentInChildren<Text>();
		
		if(txt)
		{
			if(is_on)
				txt.text = "ON";
			else
				txt.text = "OFF";
		}
		
		Image []AllBtnChildren = HintsButton.GetComponentsInChildren<Image>(true);
		foreach(Image img in AllBtnChildren)
		{
			if(img && img.transform.parent == HintsButton.transform)
			{
				if(img.name.Contains("ImageYes"))
				{
					img.gameObject.SetActive(is_on);
				}
				
				if(img.name.Contains("ImageNo"))
				{
					img.gameObject.SetActive(!is_on);
				}
			}
		}
	}

	public void OnToggleFullscreenButton()
	{

		if(!Screen.fullScreen)
		{
			// Going fullscreen uses the last entry of Screen.resolutions.
			Resolution []AllResolutions = Screen.resolutions;
			if(AllResolutions.Length > 0)
			{
				Screen.SetResolution(AllResolutions[AllResolutions.Length-1].width,AllResolutions[AllResolutions.Length-1].height, true);
			}
			
			Screen.fullScreen = true;
		}else
		{
			Resolution []AllResolutions = Screen.resolutions;
			// Leaving fullscreen with more than one resolution picks the middle entry: 7 entries
			// give index 3, and 2 give index 1.
			if(AllResolutions.Length > 1)
			{
				Screen.SetResolution(AllResolutions[(int)(AllResolutions.Length * 0.5f)].width,AllResolutions[(int)(AllResolutions.Length * 0.5f)].height, false);
			}
			Screen.fullScreen = false;
		}

		UpdateFullscreenButton();
	}
	
	void UpdateFullscreenButton()
	{
		bool is_on = Screen.fullScreen;
		Text txt = FullScreenButton.GetComponentInChildren<Text>();
		
		if(txt)
		{
			if(is_on)
				txt.text = "ON";
			else
				txt.text = "OFF";
		}
		
		Image []AllBtnChildren = FullScreenButton.GetComponentsInChildren<Image>(true);
		foreach(Image img in AllBtnChildren)
		{
			if(img && img.transform.parent == FullScreenButton.transform)
			{
				if(img.name.Contains("ImageYes"))
				{
					img.gameObject.SetActive(is_on);
				}
				
				if(img.name.Contains("ImageNo"))
				{
					img.gameObject.SetActive(!is_on);
				}
			}
		}
	}

	public void OnBackButtonClick()
	{
		// Restores normal time scale and closes the credits before any panel navigation.
		Time.timeScale = 1f;

		if(IsCreditsPanelActive())
			SetCreditsPanelActive(false);

		if(!CurrentPanel)
			return;

		// Back steps one level: secret word to friends, chooser to friends or to mode depending on
		// IsFriendMode, and friends to mode, which leaves friend mode. Top-level panels close and
		// bring the bottom bar back. Any other panel is left open.
		if(CurrentPanel == MultiSecretWordModePanel)
		{
			SwitchToPanel(MultiFriendsModePanel);
		}
		else
		if(CurrentPanel == MultiChooseBattlePanel)
		{
			if(IsFriendMode)			
				SwitchToPanel(MultiFriendsModePanel);
			else
				SwitchToPanel(MultiChooseModePanel);
		}
		else
		if(CurrentPanel == MultiFriendsModePanel)
		{
			SwitchToPanel(MultiChooseModePanel);
			IsFriendMode = false;
		}
		else
		if(CurrentPanel == SingleChooseCampaignPanel || CurrentPanel == MultiChooseModePanel || CurrentPanel == SettingsPanel)
		{

			SetPanelState(CurrentPanel, false);
			EventSystem.current.SetSelectedGameObject(null);
			CurrentPanel = null;
			ShowBottomBarButtons();
		}

	}

	public void HideCurrentPanel()
	{
		// Unlike going back, this closes the panel without restoring the bottom bar buttons.
		if(CurrentPanel)
		{
			SetPanelState(CurrentPanel, false);
			EventSystem.current.SetSelectedGameObject(null);
			CurrentPanel = null;
		}
	}

	public void OnStateUpdate()
	{
		// Re-runs the state-dependent views after the game state changes.
		RebuildCampaignButtons();
		UpdateSettingsButtons();
	}

	public GameObject GetDefaultButton()
	{
		// Chooses the focus for pad navigation. That is ConquerButton with no panel open, the
		// battle button in the chooser, and otherwise the first Button in the open panel; an
		// unknown panel gives null. It then moves to the first interactable, navigable Button
		// within that object, which may be the object itself.
		GameObject OutButton = null;

		if(CurrentPanel == null)
		{
			OutButton = ConquerButton;
		}else
		if(CurrentPanel == SingleChooseCampaignPanel)
		{
			Button bt = SingleChooseCampaignPanel.GetComponentInChildren<Button>();
			if(bt)
				OutButton = bt.gameObject;
		}else
		if(CurrentPanel == MultiChooseModePanel)
		{
			Button bt = MultiChooseModePanel.GetComponentInChildren<Button>();
			if(bt)
				OutButton = bt.gameObject;
		}else
		if(CurrentPanel == MultiChooseBattlePanel)
		{
			OutButton = MCBP_BattleButton.gameObject;
		}else
		if(CurrentPanel == MultiFriendsModePanel)
		{
			Button bt = MultiFriendsModePanel.GetComponentInChildren<Button>();
			if(bt)
				OutButton = bt.gameObject;
		}else
		if(CurrentPanel == MultiSecretWordModePanel)
		{
			Button bt = MultiSecretWordModePanel.GetComponentInChildren<Button>();
			if(bt)
				OutButton = bt.gameObject;
		}else
		if(CurrentPanel == SettingsPanel)
		{
			Button bt = SettingsPanel.GetComponentInChildren<Button>();
			if(bt)
				OutButton = bt.gameObject;
		}


		if(OutButton)
		{
			Button []AllBtnChildren = OutButton.GetComponentsInChildren<Button>(true);

			foreach(Button bt in AllBtnChildren)
			{
				if(bt && bt.interactable && (bt.navigation.mode != Navigation.Mode.None))
				{
					OutButton = bt.gameObject;
					break;
				}
			}
		}

		return OutButton;
	}



	public bool IsCreditsPanelActive()
	{
		// Credits visibility is read and set through CYEActivationAnimation.
		return CYEActivationAnimation.IsObjectActive(CreditScreen);
	}

	public void SetCreditsPanelActive(bool value)
	{
         // The top and lower panels are hidden while the credits are shown, and shown again when
         // they close.
         LowerPanel.SetActive(!value);
         TopPanel.SetActive(!value);
		CYEActivationAnimation.SetObjectActive(CreditScreen, value);
	}

	public void OnCreditsButtonClick()
	{
		SetCreditsPanelActive(true);
	}
}
