// The main menu scene (CYEMainConfig.MainMenuSceneName), built in code from the objects CYEMainMenuUI and its helpers look up:
// the camera, the event system and the menu canvas with its panels, buttons wired to the CYEMainMenuUI handlers,
// the premium summary message and the loading screen.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class MainMenuScene
	{
		/// <summary>
		/// MainConfigPrefab copies this constant into CYEMainConfig.MainMenuSceneName, so the
		/// config names exactly the scene that Register adds, and changing the value here changes
		/// both.
		/// </summary>
		public const string Name = "NewMainMenu";

		/// <summary>
		/// Build is not called here: it is passed to EngineLoop as the builder for the scene called
		/// Name.
		/// </summary>
		public static void Register()
		{
			EngineLoop.RegisterScene(Name, Build);
		}

		/// <summary>
		/// Reads GameLists.CampaignsList and GameLists.BattlesList when it runs, so GameLists must
		/// be filled before the scene is built, or null is stored as the prefab. The sub-builders
		/// run in order and each adds its panels under the canvas root, so later objects become
		/// later siblings and, by Unity UI draw order, draw above earlier ones.
		/// </summary>
		static void Build()
		{
			UiKit.Camera().gameObject.AddComponent<CYECameraController>();
			UiKit.EventSystem();

			// Each handler string passed together with ui names a method of the CYEMainMenuUI
			// added to this canvas. A misspelt name is not caught at compile time, because it is
			// only a string.
			GameObject canvas = UiKit.Canvas("MainMenuUI");
			canvas.AddComponent<Animator>();
			canvas.AddComponent<AudioSource>();
			CYEMainMenuUI ui = canvas.AddComponent<CYEMainMenuUI>();
			canvas.AddComponent<CYEForGamePadObjectsActivator>();
			canvas.AddComponent<CYEHumanArmyController>();
			ui.CampaignsListPrefab = GameLists.CampaignsList;
			Transform root = canvas.transform;

			ui.TopPanel = UiKit.Panel(root, "TopPanel");
			// UiKit.Term hands back the text or button it was given, so it can wrap the creating
			// call. The term key must match a row of MenuTerms.Csv for the text to follow the
			// language.
			UiKit.Term(UiKit.Text(ui.TopPanel.transform, "Title", "CRUSH YOUR ENEMIES"), "GUI/menu_title");

			BuildLowerPanel(ui, root);
			BuildCampaignPanel(ui, root);
			BuildMultiPanels(ui, root);
			BuildSettingsPanel(ui, root);

			// The credit screen starts hidden (the false argument) and holds only its text and a
			// back button. That button goes through OnBackButtonClick, as the panels' BackButton
			// objects do.
			ui.CreditScreen = UiKit.Panel(root, "CreditScreen", false);
			UiKit.Text(ui.CreditScreen.transform, "CreditsText", "Crush Your Enemies | made by Vile Monarch");
			UiKit.Term(UiKit.Button(ui.CreditScreen.transform, "CreditsBackButton", "BACK", ui, "OnBackButtonClick"), "GUI/menu_back");

			ui.MultiMessage = UiKit.Panel(root, "MultiMessage", false);
			// The message text starts empty. Only the panel and the text are stored on ui; the
			// cancel button reaches the menu through OnMultiMessageCancel.
			ui.MultiMessageText = UiKit.Text(ui.MultiMessage.transform, "MultiMessageText", string.Empty);
			UiKit.Button(ui.MultiMessage.transform, "MultiMessageCancelButton", "CANCEL", ui, "OnMultiMessageCancel");

			// Nothing on ui points to the premium summary, because its buttons are wired to its
			// own CYEPremiumSummaryMessage.
			BuildPremiumSummaryMessage(root);

			// Both start hidden, and ui keeps their GameObjects, not the Image components.
			ui.SelectionRectangle = UiKit.Image(root, "SelectionRectangle", false).gameObject;
			ui.PadCursor = UiKit.Image(root, "PadCursor", false).gameObject;

			// Added last, so the loading screen is the final child of the canvas and draws over
			// everything above, the cursor images included.
			UiKit.LoadingScreen(root);
		}

		/// <summary>
		/// The two mode buttons sit directly in the lower panel. The other menu buttons go into
		/// MainMenuButtonsPanel, followed by the reset and unlock buttons and the pad hints.
		/// </summary>
		static void BuildLowerPanel(CYEMainMenuUI ui, Transform root)
		{
			ui.LowerPanel = UiKit.Panel(root, "LowerPanel");
			Transform lower = ui.LowerPanel.transform;
			// ui keeps the GameObject of these buttons, not the Button, so .gameObject is taken
			// from what Term returns.
			ui.ConquerButton = UiKit.Term(UiKit.Button(lower, "ConquerButton", "CONQUER", ui, "OnConquerButtonClick"), "GUI/menu_conquer").gameObject;
			ui.BarbaricDuelButton = UiKit.Term(UiKit.Button(lower, "BarbaricDuelButton", "BARBARIC DUEL", ui, "OnBarbaricDuelClick"), "GUI/menu_barbaric_duel").gameObject;

			ui.MainMenuButtonsPanel = UiKit.Node(lower, "MainMenuButtonsPanel");
			Transform buttons = ui.MainMenuButtonsPanel.transform;
			UiKit.Term(UiKit.Button(buttons, "SettingsButton", "SETTINGS", ui, "OnSettingsButtonClick"), "GUI/menu_settings");
			UiKit.Term(UiKit.Button(buttons, "CreditsButton", "CREDITS", ui, "OnCreditsButtonClick"), "GUI/menu_credits");
			// The achievements button has no term and two child images. NormalVersion starts shown
			// and AndroidVersion hidden, and ui keeps both.
			ui.AchievementsButton = UiKit.Button(buttons, "AchievementsButton", "ACHIEVEMENTS", ui, "OnShowAchievements").gameObject;
			ui.AchievementsButtonNormalVersion = UiKit.Image(ui.AchievementsButton.transform, "NormalVersion").gameObject;
			ui.AchievementsButtonAndroidVersion = UiKit.Image(ui.AchievementsButton.transform, "AndroidVersion", false).gameObject;
			ui.ExitButton = UiKit.Term(UiKit.Button(buttons, "ExitButton", "EXIT", ui, "OnExit"), "GUI/menu_exit").gameObject;

			// Shown to a free account only: opens the premium summary.
			Button premium = UiKit.Term(UiKit.Button(buttons, "PremiumButton", "GET FULL VERSION", null, null), "GUI/menu_full_version");
			// The button is created with no target. It is then given one click call on a
			// CYEAccountStatusButton on itself, so the click goes to that component and not to the
			// menu UI.
			UiKit.OnClick(premium, premium.gameObject.AddComponent<CYEAccountStatusButton>(), "OnPremiumButtonClick");
			// ObjectsToActivate holds the button's own GameObject, so the toggle acts on the
			// object it sits on. RequiredAccountStatus FREE together with InverseIfWrongStatus
			// true gives the free-account-only rule above.
			CYEToggleByAccountStatus toggle = premium.gameObject.AddComponent<CYEToggleByAccountStatus>();
			toggle.RequiredAccountStatus = CYEGameStateController.AccountStatuses.FREE;
			toggle.InverseIfWrongStatus = true;
			toggle.ObjectsToActivate.Add(premium.gameObject);

			// the battles against the AI: in its Start the menu makes a button for each of BattlesListPrefab from the one in Content
			ui.BattlesListPrefab = GameLists.BattlesList;
			ui.BattlesPanelObject = UiKit.Node(buttons, "BattlesPanel");
			// The template gets no click call here (null target and method). Content is the node
			// under BattlesPanel that holds it.
			UiKit.Button(UiKit.Node(ui.BattlesPanelObject.transform, "Content").transform, "AIBattleButton", "BATTLE", null, null);

			ui.ResetGameButton = UiKit.Term(UiKit.Button(lower, "ResetGameButton", "RESET PROGRESS", ui, "OnResetClick"), "GUI/menu_reset").gameObject;
			// Created hidden (the last false), unlike the reset button beside it, which starts
			// shown.
			ui.UnlockAllButton = UiKit.Button(lower, "UnlockAllButton", "UNLOCK ALL", ui, "OnUnlockAllClick", false).gameObject;

			// A plain node that holds the hint text, marked with CYEGamePadInputUIObject.
			GameObject padHints = UiKit.Node(lower, "PadHints");
			padHints.AddComponent<CYEGamePadInputUIObject>();
			UiKit.Text(padHints.transform, "PadHintsText", "(A) select   stick: move");
		}

		static void BuildCampaignPanel(CYEMainMenuUI ui, Transform root)
		{
			// The panel is hidden at start. The template is built complete, with a respect text
			// starting at "0", a hidden Locker image and a click call, so every copy gets the same
			// children.
			ui.SingleChooseCampaignPanel = UiKit.Panel(root, "SingleChooseCampaignPanel", false);
			Transform panel = ui.SingleChooseCampaignPanel.transform;
			UiKit.Term(UiKit.Text(panel, "Header", "CHOOSE A CAMPAIGN"), "GUI/menu_choose_campaign");
			// The template campaign button, alone in its list: RebuildCampaignButtons copies it once per campaign.
			GameObject list = UiKit.Node(panel, "CampaignsList");
			Button button = UiKit.Button(list.transform, "CampaignButton", "CAMPAIGN", null, null);
			UiKit.Text(button.transform, "Respect", "0");
			UiKit.Image(button.transform, "Locker", false);
			// The click goes to a CYECampaignButton on the button itself, not to the menu UI. The
			// story map's NewCampaignButton is wired the same way.
			UiKit.OnClick(button, button.gameObject.AddComponent<CYECampaignButton>(), "StartCampaing");
			// ui keeps the template's GameObject; CampaignsList, its parent node, is not stored.
			ui.CampaignButton = button.gameObject;
			UiKit.Term(UiKit.Button(panel, "BackButton", "BACK", ui, "OnBackButtonClick"), "GUI/menu_back");
		}

		/// <summary>
		/// Builds four hidden multiplayer panels kept on ui: mode, friends, secret word and battle
		/// choice. It also builds OnlineMultiTypePanel, which is held only by the CYEUISwapper's
		/// Panels.
		/// </summary>
		static void BuildMultiPanels(CYEMainMenuUI ui, Transform root)
		{
			ui.MultiChooseModePanel = UiKit.Panel(root, "MultiChooseModePanel", false);
			Transform mode = ui.MultiChooseModePanel.transform;
			UiKit.Text(mode, "LocalHeader", "ON THIS COMPUTER");
			ui.LocalMultiBattleList = UiKit.Node(mode, "LocalMultiBattleList");
			// Both battle list templates start hidden and get no click call here, unlike the
			// campaign template.
			UiKit.Button(ui.LocalMultiBattleList.transform, "LocalMultiBattleButton", "BATTLE", null, null, false);
			UiKit.Text(mode, "OnlineHeader", "ONLINE");
			// one button per online battle, each opening OnlineMultiTypePanel through the UI swapper
			ui.OnlineMultiBattleList = UiKit.Node(mode, "OnlineMultiBattleList");
			UiKit.Button(ui.OnlineMultiBattleList.transform, "OnlineMultiBattleButton", "BATTLE", null, null, false);
			// Made at the canvas root rather than inside the mode panel, so it is a sibling of the
			// other panels. It starts hidden.
			GameObject type = UiKit.Panel(root, "OnlineMultiTypePanel", false);
			UiKit.Button(type.transform, "CreatePublicGameButton", "CREATE A GAME", ui, "OnCreatePublicGame");
			UiKit.Button(type.transform, "JoinRandomGameButton", "JOIN A RANDOM GAME", ui, "OnJoinRandomOnlineMultiGame");
			// This BACK calls SetActive(false) on the type panel itself instead of
			// OnBackButtonClick, so it closes only this panel.
			UiKit.OnClick(UiKit.Button(type.transform, "CloseTypeButton", "BACK", null, null), type, "SetActive", false);
			// The swapper sits on the canvas root and lists one panel, the type panel; any further
			// swapped panel has to be added to this array.
			ui.UISwapper = root.gameObject.AddComponent<CYEUISwapper>();
			ui.UISwapper.Panels = new GameObject[] { type };
			UiKit.Button(mode, "QuickOneWithAStrangerButton", "QUICK ONE WITH A STRANGER", ui, "OnQuickOneWithAStrangerButtonClick");
			UiKit.Button(mode, "CrushAnyoneButton", "CRUSH ANYONE", ui, "OnCrushAnyoneButtonClick");
			// ui keeps the Button component here, not its GameObject, as it does for the battle
			// choice buttons below.
			ui.MCMP_CrushAFriendButton = UiKit.Button(mode, "CrushAFriendButton", "CRUSH A FRIEND", ui, "OnCrushAFriendButtonClick");
			UiKit.Term(UiKit.Button(mode, "BackButton", "BACK", ui, "OnBackButtonClick"), "GUI/menu_back");

			ui.MultiFriendsModePanel = UiKit.Panel(root, "MultiFriendsModePanel", false);
			Transform friends = ui.MultiFriendsModePanel.transform;
			UiKit.Button(friends, "InviteAFriendButton", "INVITE A FRIEND", ui, "OnInviteAFriendButtonClick");
			UiKit.Button(friends, "CrushAnyFriendButton", "JOIN A FRIEND", ui, "OnCrushAnyFriendButtonClick");
			UiKit.Term(UiKit.Button(friends, "BackButton", "BACK", ui, "OnBackButtonClick"), "GUI/menu_back");

			ui.MultiSecretWordModePanel = UiKit.Panel(root, "MultiSecretWordModePanel", false);
			Transform secret = ui.MultiSecretWordModePanel.transform;
			// Both the join field and the join button are kept on ui.
			ui.JoinPrivateGameInputField = UiKit.InputField(secret, "JoinPrivateGameInputField");
			ui.JoinPrivateGameButton = UiKit.Button(secret, "JoinPrivateGameButton", "JOIN", ui, "OnJoinPrivateGame");
			UiKit.Term(UiKit.Button(secret, "BackButton", "BACK", ui, "OnBackButtonClick"), "GUI/menu_back");

			// Previous and next buttons surround a battle button whose label starts as "No Battle"
			// and which carries a hidden premium icon.
			ui.MultiChooseBattlePanel = UiKit.Panel(root, "MultiChooseBattlePanel", false);
			Transform battle = ui.MultiChooseBattlePanel.transform;
			ui.MCBP_PrevBattleButton = UiKit.Button(battle, "PrevBattleButton", "<", ui, "OnPrevBattleButtonClick");
			ui.MCBP_BattleButton = UiKit.Button(battle, "BattleButton", "No Battle", ui, "OnLetsFightButtonClick");
			ui.MCBP_BattleButton_GuiPremiumIcon = UiKit.Image(ui.MCBP_BattleButton.transform, "PremiumIcon", false).gameObject;
			ui.MCBP_NextBattleButton = UiKit.Button(battle, "NextBattleButton", ">", ui, "OnNextBattleButtonClick");
			// The private game creation group starts hidden inside the battle panel and has its
			// own input field and create button.
			ui.SecretWordInMultiChooseModePanel = UiKit.Node(battle, "SecretWord", false);
			ui.CreatePrivateGameInputField = UiKit.InputField(ui.SecretWordInMultiChooseModePanel.transform, "CreatePrivateGameInputField");
			ui.CreatePrivateGameButton = UiKit.Button(ui.SecretWordInMultiChooseModePanel.transform, "CreatePrivateGameButton", "CREATE", ui, "OnCreatePrivateGame");
			UiKit.Term(UiKit.Button(battle, "BackButton", "BACK", ui, "OnBackButtonClick"), "GUI/menu_back");
		}

		/// <summary>
		/// Labels are plain texts with terms, and the four switches are UiKit.Toggle controls wired
		/// to the ui handlers. Fullscreen and controls each sit in a container node that ui keeps
		/// alongside the control.
		/// </summary>
		static void BuildSettingsPanel(CYEMainMenuUI ui, Transform root)
		{
			ui.SettingsPanel = UiKit.Panel(root, "SettingsPanel", false);
			Transform panel = ui.SettingsPanel.transform;
			UiKit.Term(UiKit.Text(panel, "SoundEffectsLabel", "SOUND EFFECTS"), "GUI/menu_sound_effects");
			ui.SoundEffectsButton = UiKit.Toggle(panel, "SoundEffectsButton", ui, "OnToggleSoundsClick");
			UiKit.Term(UiKit.Text(panel, "MusicLabel", "MUSIC"), "GUI/menu_music");
			ui.MusicButton = UiKit.Toggle(panel, "MusicButton", ui, "OnToggleMusicClick");
			UiKit.Term(UiKit.Text(panel, "HintsLabel", "HINTS"), "GUI/menu_hints");
			ui.HintsButton = UiKit.Toggle(panel, "HintsButton", ui, "OnToggleHintsClick");
			ui.FullScreenButtonContainer = UiKit.Node(panel, "FullScreen");
			UiKit.Term(UiKit.Text(ui.FullScreenButtonContainer.transform, "FullScreenLabel", "FULLSCREEN"), "GUI/menu_fullscreen");
			ui.FullScreenButton = UiKit.Toggle(ui.FullScreenButtonContainer.transform, "FullScreenButton", ui, "OnToggleFullscreenButton");
			ui.ControlsButtonContainer = UiKit.Node(panel, "Controls");
			UiKit.Term(UiKit.Button(ui.ControlsButtonContainer.transform, "ControlsButton", "CONTROLS", ui, "OnControlsButtonClick"), "GUI/menu_controls");
			UiKit.Term(UiKit.Button(panel, "BackButton", "BACK", ui, "OnBackButtonClick"), "GUI/menu_back");

			// Both controls panels are made hidden at the canvas root and differ only in name and
			// text.
			ui.KeyboardControlsPanel = ControlsPanel(root, "KeyboardControlsPanel",
				"Mouse: drag a squad to a tile to move it | Esc: back");
			ui.GamePadControlsPanel = ControlsPanel(root, "GamePadControlsPanel",
				"Left stick: move the cursor or the selection | A: select");
		}

		/// <summary>
		/// The text is named after the panel, so KeyboardControlsPanel gives
		/// KeyboardControlsPanelText. OK calls SetActive(false) on the panel itself, so closing
		/// needs no menu handler.
		/// </summary>
		static GameObject ControlsPanel(Transform root, string name, string text)
		{
			GameObject panel = UiKit.Panel(root, name, false);
			UiKit.Text(panel.transform, name + "Text", text);
			UiKit.OnClick(UiKit.Button(panel.transform, "CloseControlsButton", "OK", null, null), panel, "SetActive", false);
			return panel;
		}

		/// <summary>
		/// Page1 starts shown and Page2 hidden, and they are added to Pages in that order, so Page1
		/// is index 0. MORE, BUY and RESTORE call the message component, while NO is created
		/// without a target and then given a call that hides the whole message object.
		/// </summary>
		static void BuildPremiumSummaryMessage(Transform root)
		{
			GameObject go = UiKit.Panel(root, "PremiumSummaryMessage", false);
			CYEPremiumSummaryMessage message = go.AddComponent<CYEPremiumSummaryMessage>();
			GameObject page1 = UiKit.Node(go.transform, "Page1");
			UiKit.Text(page1.transform, "Page1Text", "The free version lets you play the first battles of the campaign.");
			GameObject page2 = UiKit.Node(go.transform, "Page2", false);
			UiKit.Text(page2.transform, "Page2Text", "The full version opens every campaign and the battles with friends.");
			message.Pages.Add(page1);
			message.Pages.Add(page2);
			message.NextPageButton = UiKit.Button(go.transform, "NextPageButton", "MORE", message, "ShowNextPage");
			message.BuyButton = UiKit.Button(go.transform, "BuyButton", "BUY", message, "OnBuyButtonClick");
			message.RestoreButton = UiKit.Button(go.transform, "RestoreButton", "RESTORE", message, "OnRestoreButtonClick");
			message.RestoreButtonSeparator = UiKit.Image(go.transform, "RestoreSeparator").gameObject;
			message.NoButton = UiKit.Button(go.transform, "NoButton", "NO, THANKS", null, null);
			UiKit.OnClick(message.NoButton, go, "SetActive", false);
		}
	}
}
