// The in-game UI of a battle: a canvas "IngameUI" with CYEIngameUI and its panels (game panel with the top bar, the two
// inventory bars, resources, goal challenges; the timer; the mission goals panel and its summary; the pause menu; the
// prepare, success and failure splashes) and the setup phase panel with CYEMainSetupPhaseController.
// Buttons (click them by name): PauseButton, FasterButton, ExitButton, BackToBattleButton, CampaignMapButton,
// TryAgainButton, MainMenuButton, SuccessContinueButton, FailureContinueButton; in the setup phase ReadyButton, ExitButton,
// the inventory bar's Item_<name> buttons and their "Items" category, the choice box's <shop item NameID> buttons;
// after a squad is dragged, the people-to-send buttons SendCount_<number>.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class BattleUI
	{
		public static CYEIngameUI Build(BattleKind kind)
		{
			GameObject canvasObject = new GameObject("IngameUI");
			Canvas canvas = canvasObject.AddComponent<Canvas>();
			BattleKit.Rect(canvasObject).sizeDelta = new Vector2(Game.ScreenWidth, Game.ScreenHeight);
			canvasObject.transform.position = new Vector3(Game.ScreenWidth * 0.5f, Game.ScreenHeight * 0.5f, 0f);
			canvasObject.AddComponent<CanvasScaler>();
			canvasObject.AddComponent<GraphicRaycaster>();
			CYEIngameUI ui = canvasObject.AddComponent<CYEIngameUI>();
			ui.PrepareSplashTime = 0.5f;
			ui.TimeToShowVictoryScreen = 1f;
			ui.NotifyPrefab = BattlePrefabs.Notify;
			ui.RespectObjectPrefab = BattlePrefabs.RespectObject;
			ui.BlueItemInventoryButtonSprite = BattleKit.Blank("BlueItemInventoryButton");

			// Game panel: top bar with the pause and faster buttons, the inventory bars and the resources
			ui.GamePanel = BattleKit.FullPanel(canvasObject, "GamePanel");
			ui.TopBar = BattleKit.Panel(ui.GamePanel, "TopBar");
			Button pause = BattleKit.ButtonChild(ui.TopBar, "PauseButton", "||");
			pause.onClick.AddListener(ui.OnPauseButtonClick);
			Button faster = BattleKit.ButtonChild(ui.TopBar, "FasterButton", ">>");
			faster.onClick.AddListener(ui.FasterButtonOnClick);
			ui.FasterButton = faster.gameObject;

			ui.ItemsControllerForPlayer1 = ItemsBar(ui.TopBar, "ItemsBarPlayer1", CYE_PLAYER.PLAYER1, false);
			ui.DividerAfterLeftItems = BattleKit.Panel(ui.TopBar, "DividerAfterLeftItems");
			ui.ItemsControllerForPlayer2 = ItemsBar(ui.TopBar, "ItemsBarPlayer2", CYE_PLAYER.PLAYER2, true);
			ui.DividerBeforeRightItems = BattleKit.Panel(ui.TopBar, "DividerBeforeRightItems");

			ui.ResourcesSlotsForPlayer1 = ResourceSlots(ui.TopBar, "ResourcesPlayer1");
			ui.ResourcesSlotsForPlayer2 = ResourceSlots(ui.TopBar, "ResourcesPlayer2");
			for (int i = 0; i < 3; i++)
			{
				GameObject slot = BattleKit.Panel(ui.TopBar, "Challenge" + (i + 1));
				BattleKit.ImageChild(slot, "Icon");
				BattleKit.TextChild(slot, "Text", "");
				ui.ChallengeSlots.Add(slot);
			}
			ui.PeopleCountPanel = BattleKit.Panel(ui.GamePanel, "PeopleCountPanel");
			BattleKit.TextChild(ui.PeopleCountPanel, "Type", "");
			BattleKit.TextChild(ui.PeopleCountPanel, "Count", "");
			ui.NotifyContainer = BattleKit.Panel(ui.GamePanel, "Notifies").transform;

			// Timer of the goals in time
			ui.TimerPanelObject = BattleKit.Panel(canvasObject, "TimerPanel");
			GameObject timerPanel = BattleKit.Panel(ui.TimerPanelObject, "Panel");
			BattleKit.TextChild(timerPanel, "TimeText", "");

			ui.MissionGoalsPanel = BuildMissionGoalsPanel(canvasObject);
			BuildPausePanel(canvasObject, ui);
			BuildSplashes(canvasObject, ui);

			CYEMainSetupPhaseController setup = BuildSetupPhase(canvasObject);
			// leaving the battle before it starts: shown with the setup panel
			Button exit = BattleKit.ButtonChild(setup.SetupPhasePanel, "ExitButton", "Exit", new Vector2(0f, -360f));
			exit.onClick.AddListener(ui.OnBackToMap);
			ui.ExitButton = exit.gameObject;
			// an online battle goes back to the menu through it (CYENetArmyController)
			if (kind == BattleKind.Online)
				UiKit.LoadingScreen(canvasObject.transform);
			return ui;
		}

		static CYEItemsController ItemsBar(GameObject parent, string name, CYE_PLAYER player, bool onRightSide)
		{
			GameObject go = BattleKit.Panel(parent, name);
			CYEItemsController items = go.AddComponent<CYEItemsController>();
			items.OwnerPlayer = player;
			items.OnRightSide = onRightSide;
			items.MaxItemsInBar = 3;
			items.InventoryItemPrefab = BattlePrefabs.InventoryItem;
			items.AvailableItemsInBattle = new List<CYEAvailableItemInfoData>();
			foreach (GameObject itemPrefab in BattlePrefabs.Items)
			{
				CYEAvailableItemInfoData data = new CYEAvailableItemInfoData();
				data.ItemPrefab = itemPrefab;
				data.MaxQuantity = 5;
				items.AvailableItemsInBattle.Add(data);
			}
			return items;
		}

		// One slot (an image and a text) per resource type.
		static GameObject ResourceSlots(GameObject parent, string name)
		{
			GameObject go = BattleKit.Panel(parent, name);
			for (int i = 0; i < 2; i++)
			{
				GameObject slot = BattleKit.Panel(go, "Resource" + (i + 1));
				slot.AddComponent<Image>();
				BattleKit.ImageChild(slot, "Icon");
				BattleKit.TextChild(slot, "Quantity", "0");
			}
			return go;
		}

		// The goals panel: the goal just completed and the summary (main and additional goals, victory / fail objects).
		static GameObject BuildMissionGoalsPanel(GameObject canvas)
		{
			GameObject panel = BattleKit.Panel(canvas, "MissionGoalsPanel");
			BattleKit.Panel(panel, "SimplePanel");
			GameObject completed = BattleKit.Panel(panel, "GoalCompletedPanel");
			BattleKit.TextChild(completed, "Goal", "");
			GameObject summary = BattleKit.Panel(panel, "SummaryPanel");
			BattleKit.TextChild(summary, "Header", "");
			BattleKit.TextChild(summary, "Summary", "");
			Text main = BattleKit.TextChild(summary, "MainGoalText", "");
			BattleKit.TextChild(main.gameObject, "MainGoalDescText", "");
			Text add1 = BattleKit.TextChild(summary, "AdditionalGoalText1", "");
			BattleKit.TextChild(add1.gameObject, "AdditionalGoalDescText1", "");
			Text add2 = BattleKit.TextChild(summary, "AdditionalGoalText2", "");
			BattleKit.TextChild(add2.gameObject, "AdditionalGoalDescText2", "");
			BattleKit.Panel(summary, "SummaryObjects");
			BattleKit.Panel(summary, "VictoryObjects");
			BattleKit.Panel(summary, "FailObjects");
			panel.SetActive(false);
			return panel;
		}

		// The pause menu: back to the battle (only while paused), back to the map, try again, main menu.
		static void BuildPausePanel(GameObject canvas, CYEIngameUI ui)
		{
			ui.PausePanel = BattleKit.FullPanel(canvas, "PausePanel");
			ui.SimplePanelInPausePanel = BattleKit.Panel(ui.PausePanel, "SimplePanel");
			ui.PP_PauseOnly = BattleKit.TextChild(ui.SimplePanelInPausePanel, "PauseTitle", "Pause").gameObject;
			ui.PP_PauseAfterGoalWonOnly = BattleKit.TextChild(ui.SimplePanelInPausePanel, "PauseAfterGoalWonTitle", "Goal won").gameObject;
			ui.PP_WinOnly = BattleKit.TextChild(ui.SimplePanelInPausePanel, "WinTitle", "Victory").gameObject;
			ui.PP_LoseOnly = BattleKit.TextChild(ui.SimplePanelInPausePanel, "LoseTitle", "Defeat").gameObject;
			Button back = BattleKit.ButtonChild(ui.SimplePanelInPausePanel, "BackToBattleButton", "Back to battle", new Vector2(0f, 60f));
			back.onClick.AddListener(ui.OnBackToBattle);
			Button map = BattleKit.ButtonChild(ui.SimplePanelInPausePanel, "CampaignMapButton", "Back to map", new Vector2(0f, 0f));
			map.onClick.AddListener(ui.OnBackToMap);
			ui.CampaignMapButton = map.gameObject;
			Button again = BattleKit.ButtonChild(ui.SimplePanelInPausePanel, "TryAgainButton", "Try again", new Vector2(0f, -60f));
			again.onClick.AddListener(ui.OnTryAgain);
			ui.TryAgainButton = again.gameObject;
			Button menu = BattleKit.ButtonChild(ui.SimplePanelInPausePanel, "MainMenuButton", "Main menu", new Vector2(0f, -120f));
			menu.onClick.AddListener(ui.OnMainMenu);
		}

		static void BuildSplashes(GameObject canvas, CYEIngameUI ui)
		{
			ui.PrepareSplash = BattleKit.FullPanel(canvas, "PrepareSplash");
			BattleKit.TextChild(ui.PrepareSplash, "Title", "Prepare for battle");

			ui.SuccessSplash = BattleKit.FullPanel(canvas, "SuccessSplash");
			BattleKit.TextChild(ui.SuccessSplash, "Title", "Success");
			Button success = BattleKit.ButtonChild(ui.SuccessSplash, "SuccessContinueButton", "Continue", new Vector2(0f, -100f));
			success.onClick.AddListener(ui.OnSuccessSplashContinue);

			ui.FailureSplash = BattleKit.FullPanel(canvas, "FailureSplash");
			ui.FS_Title_General_Crush = BattleKit.TextChild(ui.FailureSplash, "TitleCrushed", "You were crushed");
			ui.FS_Title_General_Failure = BattleKit.TextChild(ui.FailureSplash, "TitleFailure", "Failure");
			Button failure = BattleKit.ButtonChild(ui.FailureSplash, "FailureContinueButton", "Continue", new Vector2(0f, -100f));
			failure.onClick.AddListener(ui.OnFailureSplashContinue);
		}

		// The setup phase: its panel (map slot buttons go there), the ready button and the choice box of a slot.
		static CYEMainSetupPhaseController BuildSetupPhase(GameObject canvas)
		{
			GameObject go = BattleKit.Panel(canvas, "SetupPhase");
			CYEMainSetupPhaseController setup = go.AddComponent<CYEMainSetupPhaseController>();
			setup.SetupPhasePanel = BattleKit.Panel(go, "SetupPhasePanel");
			setup.SetupSlotButtonPrefab = BattlePrefabs.SetupSlotButton;
			setup.ReadyButton = BattleKit.ButtonChild(setup.SetupPhasePanel, "ReadyButton", "Ready", new Vector2(0f, -300f));
			setup.ReadyButton.onClick.AddListener(setup.OnReadyButtonClick);
			setup.ChoiceBoxPanel = BattleKit.Panel(setup.SetupPhasePanel, "ChoiceBoxPanel");
			setup.CB_Content = BattleKit.Panel(setup.ChoiceBoxPanel, "Content").transform;
			setup.CB_ItemBoxPrefab = BattlePrefabs.ChoiceBoxItem;
			setup.IB_ChoosenName = BattleKit.TextChild(setup.ChoiceBoxPanel, "ChoosenName", "");
			setup.IB_ChoosenNumber = BattleKit.TextChild(setup.ChoiceBoxPanel, "ChoosenNumber", "");
			return setup;
		}
	}
}
