/*
 * Builds the MainMenu scene by hand in one pass. Every object goes under a Canvas that stays
 * inactive while controllers are added and their fields, listeners and cross-references are set,
 * so no Awake or Start sees a half-wired panel. Panels are made before the ones that point to
 * them, and the main menu gets its panel references last, once they all exist. A closing loop
 * picks which top-level children start active, then the canvas is switched on so everything under
 * it wakes together.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static LayoutKit;

// The MainMenu scene: the menu, its panels and the references between them.
public static class MainMenuLayout
{
	public static void Build()
	{
		GameObject canvas = Obj("Canvas", null, true);
		// Stays inactive until the end of Build, so no component under it wakes before its
		// references are assigned.
		canvas.SetActive(false);
		canvas.AddComponent<Canvas>();
		CanvasScaler canvasScaler = canvas.AddComponent<CanvasScaler>();

		GameObject paramsObject = Obj("NewGameParams");
		// NewGameParams sits outside the canvas and also starts inactive; it is switched on just
		// before the canvas, so it wakes first, already holding the version label.
		paramsObject.SetActive(false);
		NewGameParams newGameParams = paramsObject.AddComponent<NewGameParams>();
		newGameParams.versionText = Label("VersionText", canvas);

		// Left active, so it wakes as soon as it is added, with no fields set here; the new game,
		// DLC, create and join panels all share this one instance.
		DLCManager dlcManager = Obj("DLCManager").AddComponent<DLCManager>();

		MainMenuController mainMenu = Panel("MainMenu", canvas).AddComponent<MainMenuController>();
		mainMenu.gameObject.AddComponent<Visible>();
		mainMenu.canvasScaler = canvasScaler;
		Label("Title", mainMenu.gameObject, "1775");

		// Built early because the new game panel, the load slots and the multiplayer lists all
		// take it as a reference.
		LoadingController loading = Hidden<LoadingController>("LoadingPanel", canvas);
		loading.loadingSlider = Child<Slider>("LoadingSlider", loading.gameObject);

		NewGameMenuController newGame = Hidden<NewGameMenuController>("NewGamePanel", canvas);
		newGame.loadingPanel = loading;
		newGame.mainMenuPanel = mainMenu.gameObject;
		newGame.newGameParams = newGameParams;
		newGame.dlcManager = dlcManager;
		// All four scenario toggles join this one group, so only one can be on at a time; 1775
		// starts on.
		ToggleGroup scenarios = newGame.gameObject.AddComponent<ToggleGroup>();
		newGame.scenario1775 = ScenarioToggle("Scenario1775", newGame.gameObject, scenarios, "1775", true);
		newGame.scenario1775Short = ScenarioToggle("Scenario1775Short", newGame.gameObject, scenarios, "1775 (Short)", false);
		newGame.scenarioQuebec = ScenarioToggle("ScenarioQuebec", newGame.gameObject, scenarios, "Siege of Quebec", false);
		newGame.scenarioSouthern = ScenarioToggle("ScenarioSouthern", newGame.gameObject, scenarios, "Southern Theatre", false);
		newGame.southernImage = Child<Image>("SouthernImage", newGame.gameObject);
		newGame.southernLockedSprite = new Sprite { name = "locked" };
		newGame.southernUnlockedSprite = new Sprite { name = "unlocked" };
		newGame.southernMoreInfoButton = Child<Button>("SouthernMoreInfo", newGame.gameObject);
		newGame.southernMoreInfoButton.onClick.AddListener(newGame.ShowSouthernDLC);
		// Player types: 0 Human, 1 Easy, 2 Normal, 3 Hard.
		newGame.armyBritishRegulars = PlayerSlider("BritishRegulars", newGame.gameObject, Defines.AIDifficulty.Normal);
		newGame.armyLoyalistMilitia = PlayerSlider("LoyalistMilitia", newGame.gameObject, Defines.AIDifficulty.Normal);
		newGame.armyContinentalArmy = PlayerSlider("ContinentalArmy", newGame.gameObject, Defines.AIDifficulty.Human);
		newGame.armyPatriotMilitia = PlayerSlider("PatriotMilitia", newGame.gameObject, Defines.AIDifficulty.Normal);

		DLCController dlcPanel = Hidden<DLCController>("DLCPanel", canvas);
		dlcPanel.dlcManager = dlcManager;
		dlcPanel.newGameMenuController = newGame;
		dlcPanel.scenarioTitle = Label("Title", dlcPanel.gameObject);
		dlcPanel.scenarioText = Label("Info", dlcPanel.gameObject);
		dlcPanel.purchaseText = Label("Purchase", dlcPanel.gameObject);
		// Set only now because the DLC panel needed the new game controller first, so the two
		// refer to each other.
		newGame.dlcPanel = dlcPanel;

		LoadGameMenuController loadGame = Hidden<LoadGameMenuController>("LoadGamePanel", canvas);
		loadGame.mainMenuPanel = mainMenu.gameObject;
		SaveGameController loadSlots = loadGame.gameObject.AddComponent<SaveGameController>();
		loadSlots.loadingPanel = loading;
		loadSlots.newGameParams = newGameParams;
		// Four load slots; each button passes its own index to SaveGameController.Load, e.g. the
		// third passes 2.
		loadSlots.saveSlots = SaveSlots(loadGame.gameObject, "LoadSlot", 4, loadSlots.Load);
		loadSlots.saveIncompatiblePanel = Obj("SaveIncompatiblePanel", canvas, true);
		Label("Text", loadSlots.saveIncompatiblePanel, "This save was made by another version of the game and cannot be loaded.");
		// Hidden by deactivation rather than through Visible, and left out of the closing loop
		// below, which would otherwise switch it back on.
		loadSlots.saveIncompatiblePanel.SetActive(false);

		SettingsMenuController settings = Hidden<SettingsMenuController>("SettingsPanel", canvas);
		settings.mainMenuPanel = mainMenu.gameObject;
		settings.skipAnimationsToggle = Child<Toggle>("SkipAnimations", settings.gameObject);
		settings.skipAnimationsToggle.onValueChanged.AddListener(settings.SkipAnimationsChanged);
		settings.skipDiceRollingToggle = Child<Toggle>("SkipDiceRolling", settings.gameObject);
		settings.skipDiceRollingToggle.onValueChanged.AddListener(settings.SkipDiceRollingChanged);
		// Each dropdown lists its enum's names in declaration order, so the index a change handler
		// receives is a position in that list.
		settings.unitStyleDropdown = Choices("UnitStyle", settings.gameObject, typeof(Defines.UnitStyle));
		settings.unitStyleDropdown.onValueChanged.AddListener(settings.UnitStyleChanged);
		settings.aiSpeedDropdown = Choices("AISpeed", settings.gameObject, typeof(AISpeed));
		settings.aiSpeedDropdown.onValueChanged.AddListener(settings.AISpeedChanged);
		settings.aiCameraDropdown = Choices("AICamera", settings.gameObject, typeof(Defines.AICamera));
		settings.aiCameraDropdown.onValueChanged.AddListener(settings.AICameraChanged);

		CreditsController credits = Hidden<CreditsController>("CreditsPanel", canvas);
		credits.mainMenuPanel = mainMenu.gameObject;
		Label("Credits", credits.gameObject, "1775 - a digital edition of the board game of the American Revolution.");

		MultiplayerMenuController multiplayer = Hidden<MultiplayerMenuController>("MultiplayerPanel", canvas);
		multiplayer.mainMenuPanel = mainMenu.gameObject;
		MultiplayerLayout.Build(multiplayer.gameObject, dlcManager, loading);

		mainMenu.newGamePanel = newGame.gameObject;
		mainMenu.loadGamePanel = loadGame.gameObject;
		mainMenu.mobileSettingsPanel = settings.gameObject;
		mainMenu.creditsPanel = credits.gameObject;
		mainMenu.multiplayerPanel = multiplayer.gameObject;
		mainMenu.gameManual = Inactive("GameManual", canvas);
		mainMenu.mobileBrowser = WebView("MobileBrowser", canvas);
		mainMenu.desktopBrowser = WebView("DesktopBrowser", canvas);

		paramsObject.SetActive(true);
		// Switches on each top-level child except the manual, the incompatible-save notice and the
		// two web views, which are matched by name. The Hidden panels stay unseen through Visible,
		// and the main menu, made inactive by Panel, is switched on here.
		foreach (Transform panel in canvas.transform) panel.gameObject.SetActive(panel.gameObject != mainMenu.gameManual && panel.gameObject != loadSlots.saveIncompatiblePanel && panel.name != "MobileBrowser" && panel.name != "DesktopBrowser");
		canvas.SetActive(true);
	}

	private static Toggle ScenarioToggle(string name, GameObject parent, ToggleGroup group, string label, bool isOn)
	{
		Toggle toggle = Child<Toggle>(name, parent);
		Label("Label", toggle.gameObject, label);
		toggle.isOn = isOn;
		toggle.group = group;
		return toggle;
	}

	private static Slider PlayerSlider(string faction, GameObject parent, Defines.AIDifficulty type)
	{
		Slider slider = Child<Slider>("Player" + faction, parent);
		slider.wholeNumbers = true;
		slider.minValue = 0;
		slider.maxValue = 3;
		// Writes the difficulty's enum value straight in as the slider position over 0 to 3, so
		// the four difficulties must keep those values in that order; a value outside the range
		// would be clamped by the slider.
		slider.value = (int)type;
		return slider;
	}

	private static Dropdown Choices(string name, GameObject parent, Type values)
	{
		Dropdown dropdown = Child<Dropdown>(name, parent);
		dropdown.options = Enum.GetNames(values).Select(n => new Dropdown.OptionData(n)).ToList();
		return dropdown;
	}
}
