// The story map's UI: the canvas with CYEStoryMapUI and its panels (game panel with the statistics, shop and almanach
// buttons; battle panel; shop panel run by CYEShopUI; almanach panel run by CYEAlmanachUI; pause, new campaign, epilogue
// and credits screens), a hint box (CYEHintBox), and the dialogue canvas (CYEDialogueUI). Buttons carry their click calls.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class StoryMapCanvas
	{
		/// <summary>
		/// The story map UI, shop and almanach components share one canvas, and each sub-builder is
		/// given the components whose fields it fills. Objects appear under the root in build
		/// order, so the screens, hint box and finally the cursor images draw above the panels. The
		/// dialogue canvas is not made here: BuildDialogue takes the game panel as a parameter.
		/// </summary>
		public static CYEStoryMapUI Build()
		{
			GameObject canvas = UiKit.Canvas("StoryMapUI");
			CYEStoryMapUI ui = canvas.AddComponent<CYEStoryMapUI>();
			CYEShopUI shop = canvas.AddComponent<CYEShopUI>();
			CYEAlmanachUI almanach = canvas.AddComponent<CYEAlmanachUI>();
			Transform root = canvas.transform;

			BuildGamePanel(ui, shop, almanach, root);
			BuildBattlePanel(ui, root);
			BuildShopPanel(ui, shop, root);
			BuildAlmanachPanel(almanach, root);

			ui.PausePanel = UiKit.Node(root, "PausePanel", false);
			// Resume carries three calls in order: SetPausePanelActive, then
			// SetGamePanelActive(true), then OnInStoryMapMenuHide. The Bool kind makes the first
			// call pass a bool.
			Button resume = UiKit.Button(ui.PausePanel.transform, "ResumeButton", "RESUME", ui, "SetPausePanelActive");
			resume.GetComponent<ClickCall>().Kind = ClickCall.ArgKind.Bool;
			UiKit.OnClick(resume, ui, "SetGamePanelActive", true);
			UiKit.OnClick(resume, ui, "OnInStoryMapMenuHide");
			UiKit.Button(ui.PausePanel.transform, "MainMenuButton", "MAIN MENU", ui, "OnMainMenu");

			ui.NewCampaignPanel = UiKit.Node(root, "NewCampaignPanel", false);
			ui.NewCampaignNameText = UiKit.Text(ui.NewCampaignPanel.transform, "NewCampaignName", string.Empty);
			// Made without a target, then given a call on a CYECampaignButton on itself, as the
			// main menu's campaign template is.
			Button newCampaign = UiKit.Button(ui.NewCampaignPanel.transform, "NewCampaignButton", "PLAY", null, null);
			UiKit.OnClick(newCampaign, newCampaign.gameObject.AddComponent<CYECampaignButton>(), "StartCampaing");
			ui.NewCampaignButton = newCampaign.gameObject;

			ui.EpilogueScreen = UiKit.Node(root, "EpilogueScreen", false);
			UiKit.Text(ui.EpilogueScreen.transform, "EpilogueText", "And so the barbarians drank for a week.");
			UiKit.Button(ui.EpilogueScreen.transform, "EpilogueMainMenuButton", "MAIN MENU", ui, "OnMainMenu");
			// CLOSE hides the epilogue screen directly through SetActive(false), while MAIN MENU
			// goes through the UI's OnMainMenu.
			UiKit.OnClick(UiKit.Button(ui.EpilogueScreen.transform, "EpilogueCloseButton", "CLOSE", null, null), ui.EpilogueScreen, "SetActive", false);
			// An empty hidden node; ui gets the object, but nothing is built inside it here.
			ui.CredtitsScreen = UiKit.Node(root, "CreditsScreen", false);

			// The hint box is built shown, unlike the screens above it.
			BuildHintBox(root);

			ui.SelectionRectangle = UiKit.Image(root, "SelectionRectangle", false).gameObject;
			ui.PadCursor = UiKit.Image(root, "PadCursor", false).gameObject;
			return ui;
		}

		/// <summary>
		/// The game panel is visible, and its statistics show respect and beer counters starting at
		/// "0". The shop button's click goes to the story map UI while the shop component keeps the
		/// button; the almanach button is wired only to the almanach component.
		/// </summary>
		static void BuildGamePanel(CYEStoryMapUI ui, CYEShopUI shop, CYEAlmanachUI almanach, Transform root)
		{
			ui.GamePanel = UiKit.Node(root, "GamePanel");
			// as the game's panels: its animator shows and hides it (CYEActivationAnimation), so it stays in the hierarchy
			ui.GamePanel.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
			ui.GamePanel.AddComponent<CYEActivationAnimation>();
			Transform game = ui.GamePanel.transform;
			ui.StatisticsPanel = UiKit.Node(game, "StatisticsPanel");
			Transform stats = ui.StatisticsPanel.transform;
			UiKit.Image(stats, "RespectImage");
			UiKit.Text(stats, "RespectPoints", "0");
			UiKit.Image(stats, "BeerImage");
			UiKit.Text(stats, "BeerCount", "0");

			Button shopButton = UiKit.Button(game, "ShopButton", "SHOP", ui, "OnShopButtonClick", false);
			shop.ShopButton = shopButton.gameObject;
			shop.ShopExclamationMark = UiKit.Image(shopButton.transform, "ExclamationMark", false).gameObject;

			almanach.SeparatorBeforeButton = UiKit.Node(game, "SeparatorBeforeAlmanach");
			Button almanachButton = UiKit.Button(game, "AlmanachButton", "ALMANACH", null, null);
			// ShowAlmanach is called with an empty string as its argument.
			UiKit.OnClick(almanachButton, almanach, "ShowAlmanach", string.Empty);
			almanach.AlmanachButton = almanachButton.gameObject;
			almanach.ExclamationMarkObject = UiKit.Image(almanachButton.transform, "ExclamationMark", false).gameObject;

			// MENU mirrors RESUME: OnInStoryMapMenuShow runs, then the pause panel is shown, then
			// the game panel is hidden.
			Button menu = UiKit.Button(game, "MenuButton", "MENU", ui, "OnInStoryMapMenuShow");
			UiKit.OnClick(menu, ui, "SetPausePanelActive", true);
			UiKit.OnClick(menu, ui, "SetGamePanelActive", false);
		}

		/// <summary>
		/// The battle panel is hidden at start, and its content sits in a shown SimplePanel child
		/// that ui also keeps. The name, description and goal texts start empty and are found only
		/// by name; RequairedText and the debug name are kept on ui.
		/// </summary>
		static void BuildBattlePanel(CYEStoryMapUI ui, Transform root)
		{
			ui.BattlePanel = UiKit.Node(root, "BattlePanel", false);
			GameObject simple = UiKit.Node(ui.BattlePanel.transform, "SimplePanel");
			ui.BattlePanel_SimplePanel = simple;
			Transform panel = simple.transform;
			UiKit.Text(panel, "BattleName", string.Empty);
			UiKit.Text(panel, "BattleDesc", string.Empty);
			GoalText(panel, "MainGoalText", "MainGoalDescText");
			GoalText(panel, "AdditionalGoalText1", "AdditionalGoalDescText1");
			GoalText(panel, "AdditionalGoalText2", "AdditionalGoalDescText2");
			// Three respect markers, RespectObject0 to RespectObject2, each a node with a stick
			// image and a head image.
			for (int i = 0; i < 3; i++)
			{
				GameObject respect = UiKit.Node(panel, "RespectObject" + i);
				UiKit.Image(respect.transform, "StickImage");
				UiKit.Image(respect.transform, "HeadImage");
			}
			ui.GoalBorders = UiKit.Node(panel, "GoalBorders");
			ui.RequairedText = UiKit.Text(panel, "RequairedText", string.Empty);
			ui.NotEnoughRespect = UiKit.Node(panel, "NotEnoughRespect");
			UiKit.Text(ui.NotEnoughRespect.transform, "NotEnoughRespectText", "Not enough respect");
			ui.BP_DebugBattleName = UiKit.Text(panel, "DebugBattleName", string.Empty);
			// BACK is wired to OnInStoryMapBackgroundClick, and ui keeps the GameObjects of all
			// three buttons.
			ui.BP_BackButton = UiKit.Button(panel, "BackButton", "BACK", ui, "OnInStoryMapBackgroundClick").gameObject;
			ui.BP_JustWinButton = UiKit.Button(panel, "JustWinButton", "JUST WIN", ui, "OnJustWin").gameObject;
			ui.BP_LetsFightButton = UiKit.Button(panel, "LetsFightButton", "LET'S FIGHT", ui, "OnLetsGo").gameObject;
		}

		/// <summary>
		/// The description text is a child of its goal text, so MainGoalText holds
		/// MainGoalDescText.
		/// </summary>
		static void GoalText(Transform panel, string name, string descName)
		{
			Text goal = UiKit.Text(panel, name, string.Empty);
			UiKit.Text(goal.transform, descName, string.Empty);
		}

		// The shop window: category and item buttons are made by CYEShopUI from the two hidden templates.
		static void BuildShopPanel(CYEStoryMapUI ui, CYEShopUI shop, Transform root)
		{
			ui.ShopPanel = UiKit.Node(root, "ShopPanel", false);
			Transform panel = ui.ShopPanel.transform;
			shop.CategoryContainer = UiKit.Node(panel, "ShopCategories");
			// Category buttons use a child text named Text and item buttons one named Price. A
			// Quantity text is then added to the item template only.
			shop.CategoryButtonPrefab = ShopButtonTemplate(shop.CategoryContainer.transform, "ShopCategoryButton", "Text");
			shop.ItemsContainer = UiKit.Node(panel, "ShopItems");
			shop.ItemButtonPrefab = ShopButtonTemplate(shop.ItemsContainer.transform, "ShopItemButton", "Price");
			UiKit.Text(shop.ItemButtonPrefab.transform, "Quantity", string.Empty);
			shop.ItemNameText = UiKit.Text(panel, "ItemName", string.Empty);
			shop.ItemDescriptionText = UiKit.Text(panel, "ItemDescription", string.Empty);
			shop.ItemIconImage = UiKit.Image(panel, "ItemIcon");
			shop.ItemPriceText = UiKit.Text(panel, "ItemPrice", string.Empty);
			shop.ItemQuantityText = UiKit.Text(panel, "ItemQuantity", string.Empty);
			shop.ItemOwnedText = UiKit.Text(panel, "ItemOwned", string.Empty);
			// The buy button gets no click call here.
			shop.BuyButton = UiKit.Button(panel, "BuyButton", "BUY", null, null);
			UiKit.Button(panel, "CloseShopButton", "CLOSE", ui, "OnCloseShopButtonClick");
		}

		/// <summary>
		/// Builds a hidden, unlabelled button with a CYEShopButton, the named text, an Icon image
		/// and a hidden ExclamationMark; the caller chooses the text's name.
		/// </summary>
		static GameObject ShopButtonTemplate(Transform parent, string name, string textName)
		{
			Button b = UiKit.Button(parent, name, null, null, null, false);
			b.gameObject.AddComponent<CYEShopButton>();
			UiKit.Text(b.transform, textName, string.Empty);
			UiKit.Image(b.transform, "Icon");
			UiKit.Image(b.transform, "ExclamationMark", false);
			return b.gameObject;
		}

		// The almanach window: category buttons, the entries' page buttons and the pages are made by CYEAlmanachUI from the templates.
		static void BuildAlmanachPanel(CYEAlmanachUI almanach, Transform root)
		{
			almanach.AlmanachPanel = UiKit.Node(root, "AlmanachPanel", false);
			Transform panel = almanach.AlmanachPanel.transform;
			almanach.CategoryContainer = UiKit.Node(panel, "AlmanachCategories");
			// The category template starts hidden, but unlike the shop templates its
			// ExclamationMark child is shown.
			Button category = UiKit.Button(almanach.CategoryContainer.transform, "AlmanachCategoryButton", null, null, null, false);
			category.gameObject.AddComponent<CYEAlmanachButton>();
			UiKit.Text(category.transform, "Text", string.Empty);
			UiKit.Image(category.transform, "ExclamationMark");
			almanach.CategoryButtonPrefab = category.gameObject;

			almanach.IconsContainer = UiKit.Node(panel, "AlmanachIcons");
			almanach.IconPrefab = UiKit.Image(almanach.IconsContainer.transform, "AlmanachIcon", false).gameObject;
			almanach.SubPagesPadIcons = UiKit.Node(panel, "SubPagesPadIcons", false);
			almanach.SubPagesContainer = UiKit.Node(panel, "SubPages");
			almanach.ActiveSubPagesContainer = UiKit.Node(panel, "ActiveSubPages");
			// Both page button templates live under SubPagesContainer, while
			// ActiveSubPagesContainer starts empty.
			almanach.SubPageActiveButtonPrefab = SubPageTemplate(almanach.SubPagesContainer.transform, "SubPageActive");
			almanach.SubPageInactiveButtonPrefab = SubPageTemplate(almanach.SubPagesContainer.transform, "SubPageInactive");

			GameObject scroll = UiKit.Node(panel, "AlmanachContent");
			// The scroll view's content is HintsContainer, which is also MainPageContainer, so the
			// pages and the main page share one scrolled object.
			almanach.ContentScrollView = scroll.AddComponent<ScrollRect>();
			almanach.HintsContainer = UiKit.Node(scroll.transform, "AlmanachPages");
			// The cast needs the node to carry a RectTransform; a plain Transform would throw
			// InvalidCastException here.
			almanach.ContentScrollView.content = (RectTransform)almanach.HintsContainer.transform;
			almanach.ContentScrollbar = UiKit.Node(panel, "AlmanachScrollbar").AddComponent<Scrollbar>();
			almanach.MainPageContainer = almanach.HintsContainer;
			Transform pages = almanach.HintsContainer.transform;
			// The page title, standard hint, profession and boss templates are hidden children of
			// the pages container. The standard hint holds a header, a text, an exclamation mark
			// and a bottom bar.
			almanach.PageTitePrefab = UiKit.Text(pages, "PageTitle", string.Empty, false).gameObject;
			almanach.StandardHintPrefab = UiKit.Node(pages, "StandardHint", false);
			UiKit.Text(almanach.StandardHintPrefab.transform, "Header", string.Empty);
			UiKit.Text(almanach.StandardHintPrefab.transform, "Text", string.Empty);
			UiKit.Image(almanach.StandardHintPrefab.transform, "ExclamationMark");
			UiKit.Node(almanach.StandardHintPrefab.transform, "BottomBar");
			almanach.ProfessionDescriptionPrefab = UiKit.Node(pages, "ProfessionDescription", false);
			UiKit.Text(almanach.ProfessionDescriptionPrefab.transform, "Text", string.Empty);
			almanach.BossDescriptionPrefab = UiKit.Node(pages, "BossDescription", false);
			UiKit.Text(almanach.BossDescriptionPrefab.transform, "Text", string.Empty);

			UiKit.Button(panel, "CloseAlmanachButton", "CLOSE", almanach, "OnCloseClick");
		}

		// A page button of the almanach: the icon and the button (named after the entry when made; CYEAlmanachButton opens it).
		static GameObject SubPageTemplate(Transform parent, string name)
		{
			// The root starts hidden, with its Icon and ExclamationMark shown inside it. The
			// Button child carries the CYEAlmanachButton but no click call.
			GameObject go = UiKit.Node(parent, name, false);
			UiKit.Image(go.transform, "Icon");
			Button b = UiKit.Button(go.transform, "Button", null, null, null);
			b.gameObject.AddComponent<CYEAlmanachButton>();
			UiKit.Image(go.transform, "ExclamationMark");
			return go;
		}

		static void BuildHintBox(Transform root)
		{
			// A shown node whose Content holds the hint text; I GET IT calls HideBox on the
			// CYEHintBox.
			GameObject go = UiKit.Node(root, "HintBox");
			CYEHintBox hint = go.AddComponent<CYEHintBox>();
			hint.Content = UiKit.Node(go.transform, "HintContent");
			UiKit.Text(hint.Content.transform, "HintText", "Tap a tile to march. Tap the beer of a taken village to collect it.");
			hint.IGetItButton = UiKit.Button(hint.Content.transform, "IGetItButton", "I GET IT", hint, "HideBox");
		}

		// The dialogue canvas (the story map's, and the bonus battle's, where tutorials are shown through it): the dialogue panel with its wrappers, name labels, portraits and buttons.
		public static CYEDialogueUI BuildDialogue(GameObject gamePanel)
		{
			// A second canvas, separate from StoryMapUI. DialogueActorsPrefab is read from
			// StoryMapPrefabs at this moment, so it must be set before this call.
			GameObject canvas = UiKit.Canvas("DialogueUI");
			CYEDialogueUI ui = canvas.AddComponent<CYEDialogueUI>();
			ui.GamePanel = gamePanel;
			ui.DialogueActorsPrefab = StoryMapPrefabs.DialogueActors;
			ui.DialoguePanel = UiKit.Node(canvas.transform, "DialoguePanel", false);
			Transform dialogue = ui.DialoguePanel.transform;
			// An unlabelled button that calls OnPanelClick, the same handler as CONTINUE below.
			UiKit.Button(dialogue, "DialoguePanelButton", null, ui, "OnPanelClick");
			Transform simple = UiKit.Node(dialogue, "SimplePanel").transform;
			GameObject wrapper = UiKit.Node(simple, "DialogueWrapper");
			UiKit.Text(wrapper.transform, "DialogueContent", string.Empty);
			GameObject instruction = UiKit.Node(simple, "InstructionWrapper");
			UiKit.Text(instruction.transform, "InstructionContent", string.Empty);
			UiKit.Node(simple, "DialogueWrapperArrow");
			Label(simple, "LeftLabel");
			Label(simple, "RightLabel");
			Portrait(simple, "LeftImage");
			Portrait(simple, "RightImage");
			// SKIP and CLOSE both call OnCloseClick, and GET FULL VERSION starts hidden with no
			// call. ui keeps the GameObjects of I UNDERSTAND and CONTINUE but the Button
			// components of the others.
			ui.SkipButton = UiKit.Button(dialogue, "SkipDialogueButton", "SKIP", ui, "OnCloseClick");
			ui.CloseButton = UiKit.Button(dialogue, "CloseDialogueButton", "CLOSE", ui, "OnCloseClick");
			ui.BuyButton = UiKit.Button(dialogue, "BuyFullVersionButton", "GET FULL VERSION", null, null, false);
			ui.IUnderstandButton = UiKit.Button(dialogue, "IUnderstandButton", "I UNDERSTAND", ui, "OnIUnderstandClick").gameObject;
			ui.ContinueDialogue = UiKit.Button(dialogue, "ContinueDialogueButton", "CONTINUE", ui, "OnPanelClick").gameObject;
			return ui;
		}

		static void Label(Transform parent, string name)
		{
			// Each side gets a panel holding an empty ActorName text.
			GameObject label = UiKit.Panel(parent, name);
			UiKit.Text(label.transform, "ActorName", string.Empty);
		}

		static void Portrait(Transform parent, string name)
		{
			// A portrait image with a SpeechBubble image as its child.
			Image image = UiKit.Image(parent, name);
			UiKit.Image(image.transform, "SpeechBubble");
		}
	}
}
