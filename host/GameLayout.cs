/*
 * Builds the whole Game scene from code. Every top-level object is made through Root, which leaves
 * it inactive and records it; components are then added and GameController's and the panels'
 * fields are filled, and only at the end are the roots woken in list order, so each component
 * wakes with its references already set. The board is built from Board's area and border tables.
 * Prefab builders are registered first, under the paths that later Resources.Load calls ask for.
 * Several arrays are indexed by enum values, so those enums must fit the sizes the arrays are
 * given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static LayoutKit;
using Object = UnityEngine.Object;

// The Game scene: the board, the objects the scripts find by name, GameController's references, the UI panels,
// and the prefabs whose parts the scripts use (dice, flag, battle panels, army sliders).
public static partial class GameLayout
{
	// The scene's root objects, built inactive and woken together at the end once their references are set.
	private static List<GameObject> roots = new List<GameObject>();

	public static void Build()
	{
		// Empties the list left by any earlier build, so only this build's roots are woken at the
		// end.
		roots.Clear();
		// Registers builders under the same paths that the Resources.Load calls further down use
		// (Prefabs/Flag, Prefabs/UI/...), so this must come before any of those loads.
		RegisterPrefabs();

		// GameObject.Find only returns active objects. When the game starts without the menu there
		// is no such object, newGameParams stays null, and the clean-up at the end of Build runs.
		GameObject paramsObject = GameObject.Find(NewGameParams.gameObjectName);
		NewGameParams newGameParams = paramsObject != null ? paramsObject.GetComponent<NewGameParams>() : null;

		// Only the object is made here. Its GameController component is added further down, once
		// the board and camera it refers to exist.
		GameObject gcObject = Root(GameController.gameObjectName);

		// The four phase components share one root and wake with the rest.
		GameObject phases = Root("Phases");
		phases.AddComponent<AdditionalUnitsPhase>();
		phases.AddComponent<ReinforcementsPhase>();
		phases.AddComponent<MovementPhase>();
		phases.AddComponent<BattlePhase>();

		// Built early because BuildPanels and the in-game settings take this controller.
		CameraController camera = BuildCamera();

		// The board. Its areas start before GameController, whose Start places the scenario's units on them.
		GameObject map = Root("Map");
		map.AddComponent<Map>();
		GameObject mapAreaContainer = Obj("MapAreas", map);
		// Makes one MapArea per Board.areas entry under MapAreas and links neighbours between
		// them.
		BuildBoard(mapAreaContainer);
		// Fled and Reinforcements are roots of their own, outside the MapAreas container, so they
		// are not among the board's areas.
		MapArea fled = SpecialArea("Fled");
		MapArea reinforcements = SpecialArea("Reinforcements");
		Root("MapUnits");
		GameObject mapOverlays = Root("MapOverlays", true);
		// The unit counts over the board are what the board listing shows; hidden from the screen's texts.
		mapOverlays.AddComponent<CanvasGroup>().alpha = 0f;
		GameObject flags = Root("Flags");
		// Needs no references from GameController, so it can be built before it.
		BuildFlagSpawns();
		BuildSpriteManager();

		GameObject dice = Root("DiceContainer");
		// Puts the dice 50 units above the board plane (y 0), where every area lies.
		dice.transform.position = new Vector3(0f, 50f, 0f);
		DiceContainerController diceContainer = dice.AddComponent<DiceContainerController>();
		diceContainer.diceHolder = Obj("DiceHolder", dice);

		// The fled counters listen to Fled from their Start, before GameController's Start fills it from a save.
		GameObject canvas = Root("Canvas", true);
		FledCounterController fledCounter = Child<FledCounterController>("FledCounter", canvas);
		Label("Title", fledCounter.gameObject, "Fled units");
		// These five names are what BuildBattlePanel looks up with transform.Find. A renamed label
		// leaves the matching battle panel field null.
		foreach (string counter in new[] { "CA", "PM", "NA", "LM", "Hessians" }) Label(counter, fledCounter.gameObject, "0");

		// Added to an inactive root, so its Awake waits until the roots are woken. By then this
		// method, BuildCanvas, SetColors and BuildPanels have set all of its fields.
		GameController gc = gcObject.AddComponent<GameController>();
		gc.newGameParams = newGameParams;
		gc.cameraController = camera;
		gc.mapAreaContainer = mapAreaContainer;
		gc.fled = fled;
		gc.reinforcements = reinforcements;
		gc.mapOverlays = mapOverlays;
		gc.flagContainer = flags;
		// Resolves through the Prefabs/Flag builder that RegisterPrefabs registered above.
		gc.flagPrefab = Resources.Load("Prefabs/Flag") as GameObject;
		gc.diceContainer = dice;
		// Must come before BuildPanels and BuildHumanTurnParts: those read the button images,
		// factionChangeButton and cancelButton that BuildCanvas sets.
		BuildCanvas(gc, canvas, fledCounter.gameObject, newGameParams);
		SetColors(gc);
		BuildPanels(gc, canvas, camera);
		gc.sliderDivider = Resources.Load("Prefabs/UI/SliderDivider") as GameObject;
		BuildHumanTurnParts(gc);

		// Wakes the roots in list order. BuildPanels has moved the camera root to the end, so the
		// city labels are active when the camera wakes and searches for them by tag.
		foreach (GameObject root in roots) root.SetActive(true);
		// Runs only after the wake, because the labels must stay visible until the camera has
		// found them.
		HideCityNames(gc);

		// Scene references the Unity scene leaves empty.
		if (newGameParams == null)
		{
			// Started without the menu: no NewGameParams, as in Unity.
			if (gc.newGameParams != null) Object.DestroyImmediate(gc.newGameParams.gameObject);
			// saveGameController was set in BuildCanvas. Waking the roots may have given it or
			// GameController a NewGameParams, and these lines remove it so the game runs as if the
			// menu was skipped.
			if (gc.saveGameController.newGameParams != null) Object.DestroyImmediate(gc.saveGameController.newGameParams.gameObject);
			gc.newGameParams = null;
			gc.saveGameController.newGameParams = null;
		}
	}

	private static GameObject Root(string name, bool ui = false)
	{
		// With a null parent the object is top-level.
		GameObject go = Obj(name, null, ui);
		// Turned off before any component is added, so no Awake or OnEnable on it runs until Build
		// wakes the roots together.
		go.SetActive(false);
		roots.Add(go);
		return go;
	}

	// ---- Board ----

	private static List<MapArea> BuildBoard(GameObject container)
	{
		// The boat paths get their own root, separate from the area objects.
		GameObject boatPaths = Root("BoatPaths");
		Dictionary<string, MapArea> byName = new Dictionary<string, MapArea>();
		// First pass: create every area and index it by name. A neighbour can appear later in
		// Board.areas, so links wait for the second pass.
		foreach (BoardArea area in Board.areas)
		{
			GameObject go = Obj(area.name, container);
			go.transform.position = area.position;
			go.AddComponent<MeshCollider>();
			go.AddComponent<MeshRenderer>();
			MapArea mapArea = go.AddComponent<MapArea>();
			mapArea.colony = area.colony;
			mapArea.hasCity = area.hasCity;
			mapArea.cityName = area.city;
			// The unit tray offset is the area's own table position.
			mapArea.unitTrayOffset = area.position;
			// Only coastal areas get a path. Board.BoatPath gives four points 2, 5, 8 and 11 units
			// out, east of the area, or north for Quebec.
			if (area.coastal)
			{
				LeanTweenPath path = Obj(area.name + "BoatPath", boatPaths).AddComponent<LeanTweenPath>();
				path.vec3 = Board.BoatPath(area);
				mapArea.boatPath = path;
			}
			byName[area.name] = mapArea;
		}
		// Second pass: turn neighbour names into GameObjects. A border name missing from
		// Board.areas makes byName throw KeyNotFoundException.
		foreach (BoardArea area in Board.areas)
		{
			MapArea mapArea = byName[area.name];
			// For example, Boston appears in four land border pairs, giving Portsmouth,
			// WesternMassachusetts, Newport and Hartford.
			mapArea.landNeighbours = Board.LandNeighbours(area.name).ConvertAll(n => byName[n].gameObject);
			// A coastal area gets every other coastal area. An inland area gets an empty list.
			mapArea.waterNeighbours = Board.WaterNeighbours(area).ConvertAll(n => byName[n].gameObject);
		}
		return new List<MapArea>(byName.Values);
	}

	// Fled and Reinforcements: the pools off the board.
	private static MapArea SpecialArea(string name)
	{
		GameObject go = Root(name);
		go.AddComponent<MeshRenderer>();
		MapArea mapArea = go.AddComponent<MapArea>();
		// Marks the pool as off the board.
		mapArea.specialMapArea = true;
		// Empty lists rather than null, so code walking a pool's neighbours finds none.
		mapArea.landNeighbours = new List<GameObject>();
		mapArea.waterNeighbours = new List<GameObject>();
		return mapArea;
	}

	// Where the scenarios' flags stand: FlagSpawn<Colony> and FlagSpawn<map area>.
	private static void BuildFlagSpawns()
	{
		GameObject spawns = Root("FlagSpawns");
		foreach (Defines.Colony colony in Enum.GetValues(typeof(Defines.Colony)))
		{
			if (colony == Defines.Colony.None) continue;
			// Takes the colony's first area in Board.areas order. Array.Find returns null for a
			// colony with no area, and the next line would then throw.
			BoardArea first = Array.Find(Board.areas, a => a.colony == colony);
			// For example, Quebec's first area is Montreal at (-10, 60), so FlagSpawnQuebec stands
			// at (-10, 0, 63).
			Obj("FlagSpawn" + colony, spawns).transform.position = first.position + new Vector3(0f, 0f, 3f);
		}
		foreach (BoardArea area in Board.areas)
		{
			// Each area's spawn sits 2 east and 2 north of it, so Boston (14, 26) gets (16, 0,
			// 28).
			Obj("FlagSpawn" + area.name, spawns).transform.position = area.position + new Vector3(2f, 0f, 2f);
		}
	}

	private static void BuildSpriteManager()
	{
		GameObject spriteManager = Root(SpriteManager.gameObjectName);
		spriteManager.AddComponent<SpriteManager>();
		// The templates the scripts copy from; not on the screen.
		spriteManager.AddComponent<CanvasGroup>().alpha = 0f;
		GameObject unitTypes = Obj("UnitTypes", spriteManager, true);
		foreach (Defines.UnitType type in Enum.GetValues(typeof(Defines.UnitType)))
		{
			// Named by the type's number, e.g. UnitCount0. colorByUnitType must hold every
			// UnitType, or the lookup throws.
			GameObject count = Obj("UnitCount" + (int)type, unitTypes, true);
			count.AddComponent<Image>().color = GameController.colorByUnitType[type];
			Label("Count", count);
		}
		Child<Image>("UnitMovingSymbol", spriteManager).sprite = NamedSprite("Moving");
		Child<Image>("UnitAttackingSymbol", spriteManager).sprite = NamedSprite("Attacking");
		GameObject cards = Obj("Cards", spriteManager, true);
		foreach (Defines.Faction faction in Enum.GetValues(typeof(Defines.Faction)))
		{
			// One card-back image per faction, named after it.
			Child<Image>(faction.ToString(), cards).sprite = NamedSprite(faction.ToString());
		}
	}

	private static CameraController BuildCamera()
	{
		GameObject root = Root("CameraController");
		CameraController camera = root.AddComponent<CameraController>();
		camera.cameraOrbit = Obj("CameraOrbit", root).transform;
		GameObject cameraObject = Obj("Main Camera", camera.cameraOrbit.gameObject);
		cameraObject.tag = "MainCamera";
		// The camera sits 150 units back along the orbit's local z and looks back at its pivot.
		cameraObject.transform.localPosition = new Vector3(0f, 0f, -150f);
		camera.mainCamera = cameraObject.AddComponent<Camera>();
		camera.mouseGizmo = Obj("MouseGizmo", root).transform;
		camera.cameraLOD = root.AddComponent<CameraLOD>();
		camera.rotationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		camera.zoomSpeed = 50f;
		camera.minRotation = 30f;
		camera.maxRotation = 80f;
		// These ranges cover the board: area x runs from -54 to 40 and z from -74 to 66, both
		// inside the clamps.
		camera.xClamp = new Vector2(-60f, 45f);
		camera.zClamp = new Vector2(-80f, 70f);
		return camera;
	}

	// ---- UI ----

	private static void BuildCanvas(GameController gc, GameObject canvas, GameObject fledCounter, NewGameParams newGameParams)
	{
		gc.canvas = canvas.AddComponent<Canvas>();
		gc.canvasScaler = canvas.AddComponent<CanvasScaler>();
		gc.uiCenter = Obj("UICenter", canvas, true);
		gc.buttonLayoutController = (RectTransform)Obj("ButtonLayout", canvas, true).transform;

		// Player info: whose turn, which round and phase, what to do.
		gc.playerInfoPanel = Obj("PlayerInfoPanel", canvas, true);
		gc.roundText = Label("RoundText", gc.playerInfoPanel);
		gc.factionText = Label("FactionText", gc.playerInfoPanel);
		gc.factionCube = Child<Image>("FactionCube", gc.playerInfoPanel);
		gc.phaseImage = Child<Image>("PhaseImage", gc.playerInfoPanel);
		// Indexed by each Phase's number, so Phase values must stay within 0..3.
		gc.phaseImages = new Sprite[4];
		foreach (Defines.Phase phase in Enum.GetValues(typeof(Defines.Phase)))
		{
			gc.phaseImages[(int)phase] = NamedSprite(phase.ToString().ToWords() + " Phase");
		}
		gc.helpText = Label("HelpText", gc.playerInfoPanel);
		gc.helpText2 = Label("HelpText2", gc.playerInfoPanel);
		gc.statusEffectPanel = Obj("StatusEffectPanel", canvas, true);

		GameObject colonyCounts = Obj("ColonyCounts", canvas, true);
		Label("AmericanColonyCount", colonyCounts, "0");
		Label("BritishColonyCount", colonyCounts, "0");

		gc.truceIndicators = new GameObject[4];
		GameObject truces = Obj("TruceIndicators", canvas, true);
		foreach (Defines.Faction faction in Enum.GetValues(typeof(Defines.Faction)))
		{
			// Indexed by faction number, so there must be at most four factions numbered 0..3.
			// Each indicator starts hidden.
			gc.truceIndicators[(int)faction] = Label("Truce" + faction, truces, faction.ToString().ToWords() + " played its truce card").gameObject;
			gc.truceIndicators[(int)faction].SetActive(false);
		}

		TurnCounterController turnCounter = Child<TurnCounterController>("TurnCounter", canvas);
		turnCounter.emptyTurnSprite = NamedSprite("-");
		turnCounter.factionTurnSprites = new Sprite[4];
		turnCounter.turnImage = new Image[4];
		// Casts 0..3 to Faction, so the four turn slots follow the Faction enum's order.
		for (int i = 0; i < 4; i++)
		{
			turnCounter.factionTurnSprites[i] = NamedSprite(((Defines.Faction)i).ToString().ToWords());
			turnCounter.turnImage[i] = Child<Image>("Turn" + (i + 1), turnCounter.gameObject);
		}
		gc.turnCounterController = turnCounter;

		// The buttons of the game screen.
		gc.endPhaseButton = Child<Button>("EndPhaseButton", canvas);
		// The button's own controller supplies the click handler. The button stays
		// non-interactable and its glow hidden until play allows ending the phase.
		gc.endPhaseButton.onClick.AddListener(gc.endPhaseButton.gameObject.AddComponent<EndPhaseButtonController>().EndPhase);
		Label("Text", gc.endPhaseButton.gameObject, "End Phase");
		gc.endPhaseButton.interactable = false;
		gc.endPhaseButtonGlow = Obj("EndPhaseButtonGlow", gc.endPhaseButton.gameObject, true);
		gc.endPhaseButtonGlow.SetActive(false);
		gc.undoButton = Child<Button>("UndoButton", canvas);
		gc.undoButton.onClick.AddListener(gc.OnUndo);
		gc.undoButton.interactable = false;
		// Given a Button and a controller but no click listener here. BuildHumanTurnParts adds
		// that later, once the object is complete.
		gc.cancelButton = Obj("CancelButton", canvas, true);
		gc.cancelButton.AddComponent<Button>();
		gc.cancelButton.AddComponent<CancelButtonController>();
		gc.cancelButtonText = Label("Text", gc.cancelButton);
		gc.cancelButton.SetActive(false);
		gc.saveGameButton = Child<Button>("SaveGameButton", canvas);
		gc.allyCardsButton = Child<Button>("AllyCardsButton", canvas);
		gc.allyCardsButton.onClick.AddListener(gc.ToggleAllyCardsPanel);
		// The ally cards button carries its own image, which BuildPanels switches between on and
		// off sprites.
		gc.allyCardsButtonImage = gc.allyCardsButton.gameObject.AddComponent<Image>();
		gc.objectivesButtonImage = Child<Image>("ObjectivesButton", canvas);
		gc.eventHistoryButtonImage = Child<Image>("EventHistoryButton", canvas);
		gc.cityNamesButtonImage = Child<Image>("CityNamesButton", canvas);
		gc.toggleCardsButtonImage = Child<Image>("ToggleCardsButton", canvas);
		Button colonyView = Child<Button>("ToggleColonyViewButton", canvas);
		colonyView.onClick.AddListener(gc.ToggleColonyView);
		gc.toggleColonyViewButtonImage = Child<Image>("Icon", colonyView.gameObject);

		// BuildInGameSettings reads this button's sibling index to place the settings button.
		gc.factionChangeButton = Obj("FactionChangeButton", canvas, true);
		gc.factionChangeButton.AddComponent<FactionChangeButtonController>();
		CoverScreen(gc.factionChangeButton);
		gc.factionChangeButtonText = Label("Text", gc.factionChangeButton);
		Label("FactionNameText", gc.factionChangeButton);
		gc.factionChangeButton.SetActive(false);

		// Cards: every card of the deck waits hidden in Cards; a hand shows copies of them.
		gc.cardsContainer = Obj("Cards", canvas, true);
		// Alpha 0 keeps the whole deck invisible while copies of its cards show in the hand.
		gc.cardsContainer.AddComponent<CanvasGroup>().alpha = 0f;
		gc.cardHandContainer = Obj("CardHandContainer", canvas, true);
		gc.cardHand = Obj("CardHand", gc.cardHandContainer, true);
		gc.allyCardsPanel = Obj("AllyCardsPanel", canvas, true);
		gc.allyCardsContainer = Obj("AllyCardsContainer", gc.allyCardsPanel, true);
		gc.allyCardsPanel.SetActive(false);

		gc.scenarioInfoPanel = Hidden<ScenarioInfoPanelController>("ScenarioInfoPanel", canvas);
		gc.scenarioInfoPanel.scenarioName = Label("ScenarioName", gc.scenarioInfoPanel.gameObject);
		gc.scenarioInfoPanel.history = Label("History", gc.scenarioInfoPanel.gameObject);
		gc.scenarioInfoPanel.victoryConditions = Label("VictoryConditions", gc.scenarioInfoPanel.gameObject);

		ObjectivesPanelController objectives = Child<ObjectivesPanelController>("ObjectivesPanel", canvas);
		objectives.victoryConditions = Label("VictoryConditions", objectives.gameObject);
		objectives.gameObject.SetActive(false);
		gc.objectivesPanel = objectives;

		gc.eventHistoryPanel = Obj("EventHistoryPanel", canvas, true);
		gc.eventHistoryScrollRect = gc.eventHistoryPanel.AddComponent<ScrollRect>();
		gc.eventHistoryText = Label("EventHistoryText", gc.eventHistoryPanel);
		gc.eventHistoryPanel.SetActive(false);

		gc.cityNamesContainer = Obj("CityNames", canvas, true);
		gc.cityNamesContainer.SetActive(false);

		gc.battleSelector = Child<BattleSelectorController>("BattleSelector", canvas);
		gc.battleSelector.battleSelectorContainer = Obj("Battles", gc.battleSelector.gameObject, true).transform;
		gc.battleSelector.battleSelectorIconPrefab = Resources.Load("Prefabs/UI/BattleSelectorIcon") as GameObject;
		gc.battleSelector.gameObject.SetActive(false);

		CreateArmyPanelController createArmy = Child<CreateArmyPanelController>("CreateArmyPanel", canvas);
		createArmy.mapAreaText = Label("MapAreaText", createArmy.gameObject);
		createArmy.factionPanelContainer = Obj("FactionPanels", createArmy.gameObject, true);
		createArmy.specialText = Label("SpecialText", createArmy.gameObject);
		createArmy.createButton = Child<Button>("CreateButton", createArmy.gameObject);
		createArmy.createButton.onClick.AddListener(createArmy.OnCreateClick);
		createArmy.gameObject.SetActive(false);
		gc.createArmyPanel = createArmy;

		gc.currentArmyPanel = Obj("CurrentArmyPanel", canvas, true);
		Obj("CurrentArmyUnitContainer", gc.currentArmyPanel, true);
		gc.currentArmyPanel.SetActive(false);

		gc.battlePanel = BuildBattlePanel(canvas, fledCounter);
		gc.gameOverPanel = BuildGameOverPanel(canvas);

		gc.loadingPanel = Hidden<LoadingController>("LoadingPanel", canvas);
		gc.loadingPanel.loadingSlider = Child<Slider>("LoadingSlider", gc.loadingPanel.gameObject);

		SaveGameController save = Hidden<SaveGameController>("SaveGamePanel", canvas);
		save.loadingPanel = gc.loadingPanel;
		save.newGameParams = newGameParams;
		// Four save slots. Each slot's handler saves to the slot it is given.
		save.saveSlots = SaveSlots(save.gameObject, "SaveSlot", 4, slot => save.Save(slot));
		Child<Button>("SaveCancelButton", save.gameObject).onClick.AddListener(save.Hide);
		SaveConfirmController confirm = Hidden<SaveConfirmController>("SaveConfirmPanel", canvas);
		confirm.saveGameController = save;
		confirm.saveText = Label("SaveText", confirm.gameObject);
		save.saveConfirmController = confirm;
		save.saveIncompatiblePanel = Obj("SaveIncompatiblePanel", canvas, true);
		save.saveIncompatiblePanel.SetActive(false);
		gc.saveGameController = save;
		// The save panel opens with false passed to Show.
		gc.saveGameButton.onClick.AddListener(() => save.Show(false));

		gc.multiplayerSendingPanel = Obj("MultiplayerSendingPanel", canvas, true);
		gc.multiplayerSendingPanel.SetActive(false);
		gc.gameManual = Inactive("GameManual", canvas);
		gc.mobileBrowser = WebView("MobileBrowser", canvas);
		gc.desktopBrowser = WebView("DesktopBrowser", canvas);

		BuildTutorials(canvas);
	}

	private static GameObject BuildBattlePanel(GameObject canvas, GameObject fledCounter)
	{
		GameObject panel = Panel("BattlePanel", canvas);
		BattlePanelController battle = panel.AddComponent<BattlePanelController>();
		battle.battleName = Label("BattleName", panel);
		battle.helpText = Label("BattleHelpText", panel);
		battle.battleSideImage = Child<Image>("BattleSideImage", panel);
		battle.rollDiceButton = Child<Button>("RollDiceButton", panel).gameObject;
		battle.rollDiceButton.GetComponent<Button>().onClick.AddListener(battle.OnRollDiceClick);
		battle.commandDecisionDoneButton = Child<Button>("CommandDecisionDoneButton", panel).gameObject;
		battle.commandDecisionDoneButton.GetComponent<Button>().onClick.AddListener(battle.OnCommandDecisionsDoneClick);
		battle.attackerContainer = Obj("AttackerContainer", panel, true);
		battle.defenderContainer = Obj("DefenderContainer", panel, true);
		battle.attackerAnchor = Obj("AmericanSide", panel, true);
		battle.defenderAnchor = Obj("BritishSide", panel, true);
		battle.americanPanelPrefab = Resources.Load("Prefabs/UI/AmericanBattleSidePanel") as GameObject;
		battle.britishPanelPrefab = Resources.Load("Prefabs/UI/BritishBattleSidePanel") as GameObject;
		battle.hitSelector = Obj("HitSelector", panel, true);
		battle.hitSelectorContainer = Obj("HitSelectorContainer", battle.hitSelector, true);
		battle.hitSelectorPrefab = Resources.Load("Prefabs/UI/HitSelectorIcon") as GameObject;
		battle.hitSelector.SetActive(false);
		// Finds the counters by the labels' names set in Build. A renamed label gives null here.
		battle.fledCounterContinentalArmy = (RectTransform)fledCounter.transform.Find("CA");
		battle.fledCounterPatriotMilitia = (RectTransform)fledCounter.transform.Find("PM");
		battle.fledCounterNativeAmericans = (RectTransform)fledCounter.transform.Find("NA");
		battle.fledCounterLoyalistMilitia = (RectTransform)fledCounter.transform.Find("LM");
		battle.fledCounterHessians = (RectTransform)fledCounter.transform.Find("Hessians");
		return panel;
	}

	private static GameObject BuildGameOverPanel(GameObject canvas)
	{
		GameObject panel = Panel("GameOverPanel", canvas);
		GameOverPanelController gameOver = panel.AddComponent<GameOverPanelController>();
		gameOver.resultText = Label("Result", panel);
		gameOver.americanColonyCount = Label("AmericanScore", panel);
		gameOver.britishColonyCount = Label("BritishScore", panel);
		gameOver.americanStatsContainer = Obj("AmericanStats", panel, true).transform;
		Label("Side", gameOver.americanStatsContainer.gameObject, "American");
		gameOver.britishStatsContainer = Obj("BritishStats", panel, true).transform;
		Label("Side", gameOver.britishStatsContainer.gameObject, "British");
		gameOver.statRowPrefab = Resources.Load("Prefabs/UI/StatRow") as GameObject;
		return panel;
	}

	// The tutorial panels: each one stops the game clock until its OK button is pressed.
	private static void BuildTutorials(GameObject canvas)
	{
		TutorialController tutorials = Child<TutorialController>("TutorialController", canvas);
		// Makes a panel for each public GameObject field of TutorialController and stores it back
		// through reflection, so a new tutorial field gets a panel with no other change.
		foreach (System.Reflection.FieldInfo field in typeof(TutorialController).GetFields())
		{
			if (field.FieldType != typeof(GameObject)) continue;
			// Replaces the field name's first letter with T, so a field tutorialIntro gives a
			// panel TutorialIntro.
			string name = "T" + field.Name.Substring(1);
			GameObject panel = Obj(name, tutorials.gameObject, true);
			panel.AddComponent<TutorialPanel>();
			CoverScreen(panel);
			// Drops the first eight characters to make the label. A field name shorter than eight
			// characters makes Substring throw ArgumentOutOfRangeException.
			Label("Text", panel, name.Substring("Tutorial".Length).ToWords() + " (tutorial)");
			panel.SetActive(false);
			field.SetValue(tutorials, panel);
		}
	}

	private static void SetColors(GameController gc)
	{
		gc.mapColorClear = new Color32(255, 255, 255, 255);
		gc.mapColorSelected = new Color32(255, 220, 0, 255);
		gc.mapColorSelectable = new Color32(0, 200, 0, 255);
		gc.mapColorCombat = new Color32(220, 0, 0, 255);
		gc.mapColorAIHighlight = new Color32(255, 140, 0, 255);
		gc.mapColorDisabled = new Color32(90, 90, 90, 255);
		gc.mapColorAmericanControl = new Color32(90, 140, 230, 255);
		gc.mapColorBritishControl = new Color32(230, 90, 90, 255);
		// Exactly three side colours.
		gc.sideHistoryColors = new Color32[] { new Color32(211, 23, 27, 255), new Color32(25, 91, 153, 255), new Color32(48, 145, 21, 255) };
		gc.factionHistoryColors = new Color32[4];
		// Indexed by each UnitType's number, so UnitType values must stay within 0..6.
		gc.unitTypeHistoryColors = new Color32[7];
		foreach (Defines.UnitType type in Enum.GetValues(typeof(Defines.UnitType)))
		{
			gc.unitTypeHistoryColors[(int)type] = GameController.colorByUnitType[type];
			// The first four unit types, numbers 0..3, give the four faction colours by the same
			// index.
			if ((int)type < 4) gc.factionHistoryColors[(int)type] = GameController.colorByUnitType[type];
		}
	}

	private static Sprite NamedSprite(string name)
	{
		// Each call makes a new blank 64 by 64 texture with a centred pivot, so only the name
		// tells these sprites apart.
		Sprite sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
		sprite.name = name;
		return sprite;
	}

	// ---- Prefabs ----

	private static void RegisterPrefabs()
	{
		foreach (Defines.UnitType type in Enum.GetValues(typeof(Defines.UnitType)))
		{
			// Each lambda captures its own type for its die path, e.g. Prefabs/Dice/0 for the
			// first type.
			Defines.UnitType dieType = type;
			Engine.RegisterPrefab("Prefabs/Dice/" + (int)type, go => BuildDie(go, dieType));
		}
		Engine.RegisterPrefab("Prefabs/Flag", BuildFlag);
		Engine.RegisterPrefab("Prefabs/UI/CreateArmyFactionPanel", BuildCreateArmyFactionPanel);
		Engine.RegisterPrefab("Prefabs/UI/AmericanBattleSidePanel", BuildBattleSidePanel);
		Engine.RegisterPrefab("Prefabs/UI/BritishBattleSidePanel", BuildBattleSidePanel);
		Engine.RegisterPrefab("Prefabs/UI/BattlePip", BuildBattlePip);
		Engine.RegisterPrefab("Prefabs/UI/HitSelectorIcon", go =>
		{
			go.AddComponent<RectTransform>();
			go.AddComponent<Button>();
			go.AddComponent<HitSelectorIconController>().buttonImage = go.AddComponent<Image>();
			// CopyNamer wires the icon's click to its controller and names each copy after what it
			// shows.
			go.AddComponent<CopyNamer>();
		});
		Engine.RegisterPrefab("Prefabs/UI/BattleSelectorIcon", go =>
		{
			go.AddComponent<RectTransform>();
			go.AddComponent<Button>();
			go.AddComponent<BattleSelectorIconController>().tooltip = go.AddComponent<Tooltip>();
			go.AddComponent<CopyNamer>();
		});
		// A status effect in play: its icon and name; its description in a help panel, which its button shows and hides.
		Engine.RegisterPrefab("Prefabs/UI/StatusEffect", go =>
		{
			go.AddComponent<RectTransform>();
			go.AddComponent<Button>();
			go.AddComponent<CopyNamer>();
			StatusEffectController effect = go.AddComponent<StatusEffectController>();
			effect.iconImage = Part("Icon", go).AddComponent<Image>();
			effect.nameText = Part("Name", go).AddComponent<Text>();
			effect.helpPanel = Part("HelpPanel", go);
			// The help panel starts hidden. CopyNamer's button listener toggles it.
			effect.helpPanel.SetActive(false);
			effect.infoText = Part("Info", effect.helpPanel).AddComponent<Text>();
		});
		Engine.RegisterPrefab("Prefabs/UI/StatRow", go =>
		{
			go.AddComponent<RectTransform>();
			StatRowController row = go.AddComponent<StatRowController>();
			row.statName = Part("Stat", go).AddComponent<Text>();
			row.statValue = Part("Count", go).AddComponent<Text>();
		});
	}

	// A die: six faces, each a collider with the value that face shows (Dice.diceValueLookupByUnitType, in the order
	// up, down, right, left, forward, back). It rolls through its Rigidbody and reads the face on top once it settles.
	private static void BuildDie(GameObject go, Defines.UnitType type)
	{
		go.AddComponent<Rigidbody>();
		DiceController die = go.AddComponent<DiceController>();
		die.unitType = type;
		die.forceAmount = 5f;
		die.torqueAmount = 5f;
		die.forceMode = ForceMode.Impulse;
		die.diceValueText = Part("ValueText", go).AddComponent<Text>();
		Vector3[] faces = { Vector3.up, Vector3.down, Vector3.right, Vector3.left, Vector3.forward, Vector3.back };
		// The lookup must give at least six sides per type, one per face in the order of faces.
		Defines.DiceSide[] values = Dice.diceValueLookupByUnitType[type];
		for (int i = 0; i < faces.Length; i++)
		{
			GameObject face = Part("Face" + (i + 1), go);
			// Faces sit half a unit out along each axis, on the surface of a unit cube.
			face.transform.localPosition = faces[i] * 0.5f;
			face.AddComponent<BoxCollider>();
			face.AddComponent<DiceValue>().value = values[i];
		}
	}

	private static void BuildFlag(GameObject go)
	{
		FlagData flag = go.AddComponent<FlagData>();
		flag.animator = go.AddComponent<Animator>();
		flag.flagCloth = Part("Cloth", go);
		flag.flagCloth.AddComponent<MeshRenderer>();
		flag.counter = Part("Counter", go);
		flag.counter.AddComponent<MeshRenderer>();
		flag.flagUS = new Material { name = "American" };
		flag.flagGB = new Material { name = "British" };
		flag.flagNeutral = new Material { name = "Neutral" };
		// The counter reuses the flag's Material objects, so each side's flag and counter share
		// one material.
		flag.counterUS = flag.flagUS;
		flag.counterGB = flag.flagGB;
		flag.counterNeutral = flag.flagNeutral;
	}

	// One unit type's row of the army panel: its picture, the slider of units to move, and the two counts.
	private static void BuildCreateArmyFactionPanel(GameObject go)
	{
		go.AddComponent<RectTransform>();
		Part("FactionImage", go).AddComponent<RawImage>();
		GameObject sliderObject = Part("Slider", go);
		Slider slider = sliderObject.AddComponent<Slider>();
		slider.wholeNumbers = true;
		Part("Background", sliderObject);
		CreateArmySliderController controller = sliderObject.AddComponent<CreateArmySliderController>();
		controller.unitsOnArea = Part("UnitsOnArea", go).AddComponent<Text>();
		controller.unitsToMove = Part("UnitsToMove", go).AddComponent<Text>();
		// SliderWiring needs both the Slider and the CreateArmySliderController on this same
		// object.
		sliderObject.AddComponent<SliderWiring>();
		sliderObject.AddComponent<CopyNamer>();
	}

	private static void BuildBattleSidePanel(GameObject go)
	{
		go.AddComponent<RectTransform>();
		BattleSidePanel side = go.AddComponent<BattleSidePanel>();
		// Its pips are summed up by the screen's battle listing (GameScreen), not listed one by one.
		go.AddComponent<CanvasGroup>().alpha = 0f;
		// Each array slot is indexed by UnitType number, so the enum must run 0..n-1 with no gaps.
		int types = Enum.GetValues(typeof(Defines.UnitType)).Length;
		side.battleDiceContainerByUnitType = new GameObject[types];
		side.reserveContainerByUnitType = new GameObject[types];
		for (int i = 0; i < types; i++)
		{
			side.battleDiceContainerByUnitType[i] = Part("Battle" + (Defines.UnitType)i, go);
			side.reserveContainerByUnitType[i] = Part("Reserve" + (Defines.UnitType)i, go);
		}
		side.battlePipPrefab = Resources.Load("Prefabs/UI/BattlePip") as GameObject;
	}

	private static void BuildBattlePip(GameObject go)
	{
		go.AddComponent<RectTransform>();
		go.AddComponent<Image>();
		BattlePip pip = go.AddComponent<BattlePip>();
		// Indexed by DiceSide number, so DiceSide values must stay within 0..2.
		pip.diceSideSprites = new Sprite[3];
		foreach (Defines.DiceSide side in Enum.GetValues(typeof(Defines.DiceSide)))
		{
			pip.diceSideSprites[(int)side] = NamedSprite(side.ToString().ToWords());
		}
		pip.icon = Part("Icon", go).AddComponent<Image>();
		pip.overflowText = Part("Overflow", go).AddComponent<Text>();
	}
}

// The slider's On Value Changed listener of the army panel prefab (what the Unity scene stores with the prefab):
// each copy calls its own CreateArmySliderController.
public class SliderWiring : MonoBehaviour
{
	private void Awake()
	{
		// Each instance links its own slider to its own controller, so copies never share a
		// listener.
		GetComponent<Slider>().onValueChanged.AddListener(GetComponent<CreateArmySliderController>().OnValueChanged);
	}
}

// A tutorial panel's OK button: the game clock runs again and the panel closes.
public class TutorialPanel : MonoBehaviour
{
	public void OnOk()
	{
		// Looks GameController up by name on each press. GameObject.Find only sees active objects,
		// so its object must be active. The time scale then goes back to 1 before the panel
		// closes.
		GameObject.Find(GameController.gameObjectName).GetComponent<GameController>().SetTimeScale(1f);
		gameObject.SetActive(false);
	}
}
