/*
 * Sets up and runs the main game scene: a static constructor fills shared lookup tables for
 * factions, unit types, sides and colours, and Start caches every active MapArea by name before
 * LoadGameData picks one of three ways in: a fresh scenario, a numbered save slot, or a
 * multiplayer turn. Each way replaces GameState.currentGameState, which every other method reads
 * as the shared game state. The save and multiplayer loaders read keys with the same names that
 * SendMultiplayerTurn writes. ShowArmyCreateDialog fills a static slider table that
 * CreateArmyFromPanel later reads back, so the two must run in that order. The rest drives UI
 * toggles, range searches over the map graph, and DOTween animation coroutines for armies moving
 * between areas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;


public class GameController : MonoBehaviour
{
    public static readonly string gameObjectName = "GameController";
    /// <summary>
    /// Cap on how many of the newest event strings RefreshEventHistoryPanel prints; with 120 events
    /// logged, only the last 50 appear, newest at the top.
    /// </summary>
    public static readonly int eventHistoryLimit = 50;
    /// <summary>
    /// One ColonyData per Colony enum value, rebuilt by LoadScenario and LoadMultiplayer.
    /// UpdateMapControlColors and GetControlledColonies skip any colony missing from this table, so
    /// until a load fills it those methods find no colonies.
    /// </summary>
    public Dictionary<Defines.Colony, ColonyData> colonyData = new Dictionary<Defines.Colony, ColonyData>();
    [Header("Camera")]
    public CameraController cameraController;
    [Header("UI")]
    public CanvasScaler canvasScaler;
    public GameObject uiCenter;
    public Text factionChangeButtonText;
    public RectTransform buttonLayoutController;
    [Header("Cards")]
    public GameObject cardHand;
    public GameObject cardsContainer;
    [Header("General")]
    public LoadingController loadingPanel;
    public GameObject playerInfoPanel;
    public GameObject factionChangeButton;
    public GameObject statusEffectPanel;
    public Button endPhaseButton;
    public GameObject endPhaseButtonGlow;
    public TurnCounterController turnCounterController;
    public GameObject multiplayerSendingPanel;
    public ScenarioInfoPanelController scenarioInfoPanel;
    public BattleSelectorController battleSelector;
    public CreateArmyPanelController createArmyPanel;
    public GameObject currentArmyPanel;
    public GameObject gameOverPanel;
    public GameObject battlePanel;
    public GameObject allyCardsPanel;
    public GameObject cancelButton;
    public Text cancelButtonText;
    public GameObject diceContainer;
    public GameObject mapAreaContainer;
    public GameObject sliderDivider;
    public Image phaseImage;
    public Text factionText;
    public Text roundText;
    public Text helpText;
    public Text helpText2;
    public MapArea reinforcements;
    public MapArea fled;
    public Button undoButton;
    public Button allyCardsButton;
    public GameObject[] truceIndicators = new GameObject[4];
    public Image factionCube;
    public Sprite[] phaseImages = new Sprite[4];
    public ObjectivesPanelController objectivesPanel;
    public Image objectivesButtonImage;
    public Sprite objectivesOn;
    public Sprite objectivesOff;
    public GameObject eventHistoryPanel;
    public Image eventHistoryButtonImage;
    public Sprite eventHistoryOn;
    public Sprite eventHistoryOff;
    public Text eventHistoryText;
    public ScrollRect eventHistoryScrollRect;
    public Image allyCardsButtonImage;
    public GameObject allyCardsContainer;
    public Sprite allyCardsOn;
    public Sprite allyCardsOff;
    public Image cityNamesButtonImage;
    public GameObject cityNamesContainer;
    public Sprite cityNamesOn;
    public Sprite cityNamesOff;
    public Image toggleCardsButtonImage;
    public GameObject cardHandContainer;
    public Sprite toggleCardsOn;
    public Sprite toggleCardsOff;
    public Image toggleColonyViewButtonImage;
    public Sprite toggleColonyViewOn;
    public Sprite toggleColonyViewOff;
    /// <summary>
    /// Chooses how UpdateMapControlColors paints colony-control maps: true paints each area in its
    /// colony's own colour, false paints it by the side that controls the colony.
    /// </summary>
    public bool colonyViewEnabled = false;
    public Button saveGameButton;
    public SaveGameController saveGameController;
    public NewGameParams newGameParams;
    private HWMultiplayerManager multiplayerManager;
    /// <summary>
    /// Unit types a player of each faction may take into an army, with the faction's own type
    /// first. ShowArmyCreateDialog and CreateArmyFromPanel both walk these lists in the same order.
    /// </summary>
    public static Dictionary<Defines.Faction, List<Defines.UnitType>> armyBuildByFaction =
        new Dictionary<Defines.Faction, List<Defines.UnitType>>();
    public static Dictionary<Defines.UnitType, Texture> unitTypeLogoLookup =
        new Dictionary<Defines.UnitType, Texture>();
    /// <summary>
    /// Rebuilt on every ShowArmyCreateDialog call, with one slider for each unit type present in
    /// the chosen area. CreateArmyFromPanel reads it back, so a type missing here has no slider to
    /// read.
    /// </summary>
    public static Dictionary<Defines.UnitType, Slider> armyCreateSliderLookup =
        new Dictionary<Defines.UnitType, Slider>();
    /// <summary>
    /// NativeAmericans appear in both sides' lists, so they can be counted on either side.
    /// </summary>
    public static Dictionary<Defines.Side, List<Defines.UnitType>> unitTypeListBySide =
        new Dictionary<Defines.Side, List<Defines.UnitType>>();
    public static Dictionary<Defines.UnitType, Color> colorByUnitType =
        new Dictionary<Defines.UnitType, Color>();
    public static Dictionary<Defines.Faction, Color> cardGlowColorByFaction =
        new Dictionary<Defines.Faction, Color>();
    public static Dictionary<Defines.Faction, Defines.Side> sideByFaction =
        new Dictionary<Defines.Faction, Defines.Side>();
    /// <summary>
    /// NativeAmericans map to Neutral rather than to a side, so reinforcement stockpiles create
    /// them as neutral units.
    /// </summary>
    public static Dictionary<Defines.UnitType, Defines.Side> sideByUnitType =
        new Dictionary<Defines.UnitType, Defines.Side>();
    public AudioSource buttonClickSound;
    public AudioSource infantryMoveSound;
    public AudioSource infantryFireSound;
    public GameObject shootSmoke;
    public Shader multiplyShader;
    public Shader pulseShader;
    public Canvas canvas;
    public GameObject mapOverlays;
    [Header("Web View")]
    public GameObject desktopBrowser;
    public GameObject mobileBrowser;
    public GameObject gameManual;
    [Header("Map Colors")]
    public Color32 mapColorClear;
    public Color32 mapColorSelected;
    public Color32 mapColorSelectable;
    public Color32 mapColorCombat;
    public Color32 mapColorAIHighlight;
    public Color32 mapColorDisabled;
    public Color32 mapColorAmericanControl;
    public Color32 mapColorBritishControl;
    [Header("Event Log Colors")]
    public Color32[] sideHistoryColors;
    public Color32[] factionHistoryColors;
    public Color32[] unitTypeHistoryColors;
    [Header("Prefabs")]
    public GameObject flagContainer;
    public GameObject flagPrefab;
    /// <summary>
    /// Toggled by the U key in Update; when true, both the canvas and the map overlays are hidden.
    /// </summary>
    private bool uiHidden = false;
    /// <summary>
    /// Read from PlayerPrefs in LoadGameData. When set, tweens run in about 0.001 seconds and most
    /// timed waits become single-frame yields.
    /// </summary>
    public bool skipAnimations = false;
    public bool skipDiceRolling = false;
    public Defines.UnitStyle unitStyle = Defines.UnitStyle.Models;
    private StreamWriter debugStream;
    /// <summary>
    /// Keyed by GameObject name and filled in Start. Dictionary.Add throws on a duplicate name, so
    /// every map area under the container needs a unique name.
    /// </summary>
    private Dictionary<string, MapArea> mapAreaCache = new Dictionary<string, MapArea>();
    /// <summary>
    /// Snapshot of the cache values taken once in Start; GetMapAreas returns this same list object
    /// rather than a copy.
    /// </summary>
    private List<MapArea> mapAreaCacheList;
    private List<CardController> cardControllerCacheList = new List<CardController>();
    /// <summary>
    /// Keyed by card uid and filled in LoadGameData after the card deck has loaded.
    /// </summary>
    private Dictionary<string, CardController> cardControllerCache = new Dictionary<string, CardController>();

    /// <summary>
    /// Runs once, before the class is first used, so these tables exist before any instance's
    /// Start. Because the tables are static, all instances share them.
    /// </summary>
    static GameController()
    {
        armyBuildByFaction[Defines.Faction.BritishRegulars] = new List<Defines.UnitType>();
        armyBuildByFaction[Defines.Faction.BritishRegulars].Add(Defines.UnitType.BritishRegulars);
        armyBuildByFaction[Defines.Faction.BritishRegulars].Add(Defines.UnitType.LoyalistMilitia);
        armyBuildByFaction[Defines.Faction.BritishRegulars].Add(Defines.UnitType.Hessians);
        armyBuildByFaction[Defines.Faction.BritishRegulars].Add(Defines.UnitType.NativeAmericans);
        armyBuildByFaction[Defines.Faction.LoyalistMilitia] = new List<Defines.UnitType>();
        armyBuildByFaction[Defines.Faction.LoyalistMilitia].Add(Defines.UnitType.LoyalistMilitia);
        armyBuildByFaction[Defines.Faction.LoyalistMilitia].Add(Defines.UnitType.BritishRegulars);
        armyBuildByFaction[Defines.Faction.LoyalistMilitia].Add(Defines.UnitType.Hessians);
        armyBuildByFaction[Defines.Faction.LoyalistMilitia].Add(Defines.UnitType.NativeAmericans);
        armyBuildByFaction[Defines.Faction.ContinentalArmy] = new List<Defines.UnitType>();
        armyBuildByFaction[Defines.Faction.ContinentalArmy].Add(Defines.UnitType.ContinentalArmy);
        armyBuildByFaction[Defines.Faction.ContinentalArmy].Add(Defines.UnitType.PatriotMilitia);
        armyBuildByFaction[Defines.Faction.ContinentalArmy].Add(Defines.UnitType.French);
        armyBuildByFaction[Defines.Faction.ContinentalArmy].Add(Defines.UnitType.NativeAmericans);
        armyBuildByFaction[Defines.Faction.PatriotMilitia] = new List<Defines.UnitType>();
        armyBuildByFaction[Defines.Faction.PatriotMilitia].Add(Defines.UnitType.PatriotMilitia);
        armyBuildByFaction[Defines.Faction.PatriotMilitia].Add(Defines.UnitType.ContinentalArmy);
        armyBuildByFaction[Defines.Faction.PatriotMilitia].Add(Defines.UnitType.French);
        armyBuildByFaction[Defines.Faction.PatriotMilitia].Add(Defines.UnitType.NativeAmericans);

        // The side lists hold the four unit types each side can field, with NativeAmericans shared
        // between them.
        unitTypeListBySide[Defines.Side.American] = new List<Defines.UnitType>();
        unitTypeListBySide[Defines.Side.American].Add(Defines.UnitType.NativeAmericans);
        unitTypeListBySide[Defines.Side.American].Add(Defines.UnitType.French);
        unitTypeListBySide[Defines.Side.American].Add(Defines.UnitType.ContinentalArmy);
        unitTypeListBySide[Defines.Side.American].Add(Defines.UnitType.PatriotMilitia);
        unitTypeListBySide[Defines.Side.British] = new List<Defines.UnitType>();
        unitTypeListBySide[Defines.Side.British].Add(Defines.UnitType.NativeAmericans);
        unitTypeListBySide[Defines.Side.British].Add(Defines.UnitType.Hessians);
        unitTypeListBySide[Defines.Side.British].Add(Defines.UnitType.BritishRegulars);
        unitTypeListBySide[Defines.Side.British].Add(Defines.UnitType.LoyalistMilitia);

        colorByUnitType.Add(Defines.UnitType.BritishRegulars, new Color32(211, 23, 27, 255));
        colorByUnitType.Add(Defines.UnitType.LoyalistMilitia, new Color32(246, 198, 0, 255));
        colorByUnitType.Add(Defines.UnitType.ContinentalArmy, new Color32(25, 91, 153, 255));
        colorByUnitType.Add(Defines.UnitType.PatriotMilitia, new Color32(255, 255, 255, 255));
        colorByUnitType.Add(Defines.UnitType.Hessians, new Color32(248, 116, 23, 255));
        colorByUnitType.Add(Defines.UnitType.French, new Color32(122, 9, 153, 255));
        colorByUnitType.Add(Defines.UnitType.NativeAmericans, new Color32(48, 145, 21, 255));

        // Card glow colours match the unit colours, except that ContinentalArmy uses a lighter
        // blue than its unit colour.
        cardGlowColorByFaction.Add(Defines.Faction.BritishRegulars, new Color32(211, 23, 27, 255));
        cardGlowColorByFaction.Add(Defines.Faction.LoyalistMilitia, new Color32(246, 198, 0, 255));
        cardGlowColorByFaction.Add(Defines.Faction.ContinentalArmy, new Color32(87, 167, 251, 255));
        cardGlowColorByFaction.Add(Defines.Faction.PatriotMilitia, new Color32(255, 255, 255, 255));

        sideByFaction.Add(Defines.Faction.BritishRegulars, Defines.Side.British);
        sideByFaction.Add(Defines.Faction.LoyalistMilitia, Defines.Side.British);
        sideByFaction.Add(Defines.Faction.ContinentalArmy, Defines.Side.American);
        sideByFaction.Add(Defines.Faction.PatriotMilitia, Defines.Side.American);

        sideByUnitType.Add(Defines.UnitType.BritishRegulars, Defines.Side.British);
        sideByUnitType.Add(Defines.UnitType.LoyalistMilitia, Defines.Side.British);
        sideByUnitType.Add(Defines.UnitType.ContinentalArmy, Defines.Side.American);
        sideByUnitType.Add(Defines.UnitType.PatriotMilitia, Defines.Side.American);
        sideByUnitType.Add(Defines.UnitType.French, Defines.Side.American);
        sideByUnitType.Add(Defines.UnitType.Hessians, Defines.Side.British);
        // NativeAmericans are the only unit type mapped to Neutral.
        sideByUnitType.Add(Defines.UnitType.NativeAmericans, Defines.Side.Neutral);
    }

    /// <summary>
    /// The order matters: MapUnit data is initialised first, then the area cache is built, and only
    /// then does LoadGameData run, because every load path looks areas up through GetMapAreas and
    /// GetMapArea.
    /// </summary>
    private void Start()
    {
        factionChangeButtonText.text = "Tap to start your turn...";
        Debug.Log("# Initialising MapUnit Data");
        MapUnit.Init();
        Debug.Log("# Caching MapUnit Data");
        mapAreaCache.Clear();
        // Transform.GetComponentsInChildren skips inactive objects by default, so only map areas
        // that are active at Start are cached.
        foreach (MapArea mapArea in mapAreaContainer.transform.GetComponentsInChildren<MapArea>())
        {
            mapAreaCache.Add(mapArea.name, mapArea);
        }
        // Built once here; areas added to the cache later would not appear in this list.
        mapAreaCacheList = new List<MapArea>(mapAreaCache.Values);
        Debug.Log("# Starting LoadGameData");
        LoadGameData();
    }

    private void OnDestroy()
    {
    }

    public void WriteDebug(string log)
    {
    }

    public List<MapArea> GetMapAreas()
    {
        return mapAreaCacheList;
    }

    /// <summary>
    /// Linear scan of the cached areas; returns a new list, which is empty when no area belongs to
    /// the colony.
    /// </summary>
    public List<MapArea> GetMapAreasByColony(Defines.Colony colony)
    {
        List<MapArea> mapAreas = new List<MapArea>();
        for (int i = 0; i < mapAreaCacheList.Count; i++)
        {
            if (mapAreaCacheList[i].colony == colony)
            {
                mapAreas.Add(mapAreaCacheList[i]);
            }
        }
        return mapAreas;
    }

    /// <summary>
    /// The Dictionary indexer throws KeyNotFoundException for an unknown name, so scenario data
    /// that refers to areas (such as victory points) must use exact GameObject names.
    /// </summary>
    public MapArea GetMapArea(string name)
    {
        return mapAreaCache[name];
    }

    public MapArea GetMapAreaFled()
    {
        return fled;
    }

    public MapArea GetMapAreaReinforcements()
    {
        return reinforcements;
    }

    public List<CardController> GetCardControllers()
    {
        return cardControllerCacheList;
    }

    /// <summary>
    /// Throws KeyNotFoundException if no card controller with this uid was found under
    /// cardsContainer when LoadGameData ran.
    /// </summary>
    public CardController GetCardController(string cardUid)
    {
        return cardControllerCache[cardUid];
    }

    public void LoadGameData()
    {
        Debug.Log("# Loading Textures");
        // Logo textures are loaded from Resources by the numbers 0 to 6, one per unit type, in the
        // same order as the unit type list in the static constructor.
        unitTypeLogoLookup[Defines.UnitType.BritishRegulars] =
            (Texture)Resources.Load("Textures/UnitTypes/0");
        unitTypeLogoLookup[Defines.UnitType.LoyalistMilitia] =
            (Texture)Resources.Load("Textures/UnitTypes/1");
        unitTypeLogoLookup[Defines.UnitType.ContinentalArmy] =
            (Texture)Resources.Load("Textures/UnitTypes/2");
        unitTypeLogoLookup[Defines.UnitType.PatriotMilitia] =
            (Texture)Resources.Load("Textures/UnitTypes/3");
        unitTypeLogoLookup[Defines.UnitType.Hessians] =
            (Texture)Resources.Load("Textures/UnitTypes/4");
        unitTypeLogoLookup[Defines.UnitType.French] =
            (Texture)Resources.Load("Textures/UnitTypes/5");
        unitTypeLogoLookup[Defines.UnitType.NativeAmericans] =
            (Texture)Resources.Load("Textures/UnitTypes/6");
        Debug.Log("# Loading CardDeck");
        CardDeck.Load(this, "CardDeck");
        // Controllers are collected from cardsContainer after the deck load, so the cache holds
        // whatever card objects exist there at this point; a duplicate uid would make Add throw.
        cardControllerCacheList = new List<CardController>(cardsContainer.GetComponentsInChildren<CardController>());
        for (int i = 0; i < cardControllerCacheList.Count; i++)
        {
            CardController cc = cardControllerCacheList[i];
            cardControllerCache.Add(cc.card.uid, cc);
        }
        Debug.Log("# Fetching Preferences");
        // A stored 1 turns the option on; a missing key or any other value turns it off.
        skipAnimations = PlayerPrefs.GetInt(Defines.Setting.SkipAnimations.ToString(), 0) == 1;
        skipDiceRolling = PlayerPrefs.GetInt(Defines.Setting.SkipDiceRolling.ToString(), 0) == 1;
        // The stored string is parsed back into the enum, with Models as the default; Enum.Parse
        // throws ArgumentException if the stored text names no UnitStyle value.
        unitStyle = (Defines.UnitStyle)Enum.Parse(typeof(Defines.UnitStyle), PlayerPrefs.GetString(Defines.Setting.UnitStyle.ToString(), Defines.UnitStyle.Models.ToString()));
        Debug.Log("Unit Style is: " + unitStyle.ToString());
        Debug.Log("# Getting NewGameParams");
        // GameObject.Find returns null when no object with that name exists, for example when this
        // scene is started directly without a menu before it; a value assigned in the inspector is
        // then kept.
        GameObject newGameObj = GameObject.Find(NewGameParams.gameObjectName);
        if (newGameObj != null)
        {
            newGameParams = newGameObj.GetComponent<NewGameParams>();
        }
        // With no parameters at all, the game falls back to the built-in full scenario.
        if (newGameParams == null)
        {
            StartScenario("1775Full");
        }
        else
        {
            // A loadSaveId of -1 means no save slot was chosen: a multiplayer game loads its turn
            // data, otherwise a new scenario starts. Any other value is read as the number of a
            // save slot.
            if (newGameParams.loadSaveId == -1)
            {
                if (newGameParams.isMultiplayer)
                {
                    LoadMultiplayer();
                }
                else
                {
                    StartScenario(newGameParams.scenario);
                }
            }
            else
            {
                LoadScenario(newGameParams.loadSaveId);
            }
        }
    }

    /// <summary>
    /// Polled every frame: a right mouse click drops the current player's selected card, and U
    /// shows or hides all UI.
    /// </summary>
    private void Update()
    {
        if (GameState.currentGameState != null)
        {
            GameState gameState = GameState.currentGameState;

            Player currentPlayer = gameState.GetCurrentPlayer();
            if (currentPlayer != null)
            {
                if (Input.GetMouseButtonDown(1))
                {
                    currentPlayer.DeselectCard();
                }
            }
        }
        
        if (Input.GetKeyDown(KeyCode.U))
        {
            uiHidden = !uiHidden;
            canvas.gameObject.SetActive(!uiHidden);
            mapOverlays.SetActive(!uiHidden);
        }
    }

    /// <summary>
    /// Replaces the global game state outright. Init runs before the scenario fields are set, and
    /// Setup then receives newGameParams, which is null on the fallback path from LoadGameData.
    /// </summary>
    public void StartScenario(string scenarioXML)
    {
        Debug.Log("# Starting Scenario: " + scenarioXML);
        // Create a new GameState
        GameState.currentGameState = new GameState();
        GameState.currentGameState.Init();
        GameState gameState = GameState.currentGameState;
        gameState.scenarioXMLName = scenarioXML;
        Debug.Log("# Loading Scenario: " + scenarioXML);
        gameState.scenario = Scenario.Load("Scenarios/" + scenarioXML);
        gameState.scenario.Setup(gameState, newGameParams);
    }

    /// <summary>
    /// Works out the units still in reserve. It starts from a copy of MapUnit.max, so the shared
    /// maximum table is not changed, subtracts every unit of each type already on the map, and adds
    /// one stockpile entry per type to the reinforcements area. Example: a maximum of 20
    /// BritishRegulars with 12 on the map leaves 8. A type with no units left still gets an entry
    /// with a count of 0.
    /// </summary>
    public void CreateReinforcementStockpile()
    {
        List<MapArea> mapAreas = GetMapAreas();
        Dictionary<Defines.UnitType, int> unitCount = ObjectCopier.Clone(MapUnit.max);
        for (int i = 0; i < mapAreas.Count; i++)
        {
            // The loop casts each index to UnitType, which relies on the enum values running from
            // 0 with no gaps.
            for (int j = 0; j < Enum.GetNames(typeof(Defines.UnitType)).Length; j++)
            {
                int count = mapAreas[i].GetUnitTypeCount((Defines.UnitType)j);
                if (count > 0)
                {
                    unitCount[(Defines.UnitType)j] -= count;
                }
            }
        }
        for (int i = 0; i < Enum.GetNames(typeof(Defines.UnitType)).Length; i++)
        {
            Defines.UnitType type = (Defines.UnitType)i;
            // The side comes from sideByUnitType, so reinforcement NativeAmericans are created as
            // Neutral.
            reinforcements.AddMapUnit(new MapUnit(sideByUnitType[type], type, unitCount[type]));
        }
    }

    /// <summary>
    /// Rebuilds a saved game from "&lt;slot&gt;.save". The saved GameState is read first, then AI
    /// objects are reattached, the scenario is reloaded from its XML, units are put back on each
    /// area, area control is recomputed, and the current phase reads its own saved data last from
    /// the same reader.
    /// </summary>
    public void LoadScenario(int saveSlotId)
    {
        String fileName = saveSlotId + ".save";

        using (ES2Reader reader = ES2Reader.Create(fileName))
        {
            // Create the new scenario and the new game state
            String scenarioName = reader.Read<String>("scenarioName");
            String scenarioXMLName = reader.Read<String>("scenarioXMLName");
            GameState.currentGameState = reader.Read<GameState>("gameState");
            GameState gameState = GameState.currentGameState;
            gameState.Init();
            // One AI instance of each kind is shared by every player that uses it. A player whose
            // aiType matches none of the three names keeps no AI.
            ColonyAI colonyAI = new ColonyAI(gameState);
            FullAI fullAI = new FullAI(gameState);
            QuebecAI quebecAI = new QuebecAI(gameState);

            for (int j = 0; j < gameState.players.Length; j++)
            {
                if (gameState.players[j].isAI)
                {
                    if (gameState.players[j].aiType == "FullAI")
                    {
                        gameState.players[j].ai = fullAI;
                    }
                    else if (gameState.players[j].aiType == "ColonyAI")
                    {
                        gameState.players[j].ai = colonyAI;
                    }
                    else if (gameState.players[j].aiType == "QuebecAI")
                    {
                        gameState.players[j].ai = quebecAI;
                    }
                }
            }

            // The scenario definition comes from the XML resource rather than from the save file;
            // only runtime state is taken from the save.
            gameState.scenario = Scenario.Load("Scenarios/" + scenarioXMLName);
            gameState.scenarioXMLName = scenarioXMLName;
            for (int j = 0; j < gameState.scenario.flags.Count; j++)
            {
                gameState.scenario.flags[j].Init(gameState);
            }
            cameraController.GetCameraLOD().UpdateLodObjects();
            // This first colony-control update runs before any units are placed on areas; a second
            // one further down sees the loaded units.
            if (gameState.scenario.victoryType == Defines.VictoryType.ColonyControl)
            {
                gameState.UpdateColonyControl();
            }
            turnCounterController.Clear();
            gameState.UpdateTruceIndicators();
            // Turn markers are restored for each player who has already taken a turn this round,
            // counting down from the current index to 0; an index of 2 sets slots 2, 1 and 0.
            for (int j = gameState.playerOrderIndex; j >= 0; j--)
            {
                turnCounterController.SetTurnImage(j, gameState.playerOrder[j]);
            }
            roundText.text = "Round: " + gameState.round;

            // Populate the colony cache
            Defines.Colony[] colonyArray = (Defines.Colony[])Enum.GetValues(typeof(Defines.Colony));
            // Every Colony enum value gets a fresh ColonyData built from the loaded state,
            // replacing any entry left from before.
            for (int j = 0; j < colonyArray.Length; j++)
            {
                colonyData[colonyArray[j]] = new ColonyData(gameState, colonyArray[j]);
            }

            List<MapArea> mapAreas = GetMapAreas();
            for (int j = 0; j < mapAreas.Count; j++)
            {
                MapArea mapArea = mapAreas[j];
                // The keys "mapArea_<name>_mapUnits" and "mapArea_<name>_movingUnits" match those
                // written by SendMultiplayerTurn. AddMapUnit adds to what the area already holds
                // rather than replacing it.
                List<MapUnit> mapUnits = reader.ReadList<MapUnit>("mapArea_" + mapArea.name + "_mapUnits");
                for (int k = 0; k < mapUnits.Count; k++)
                {
                    mapArea.AddMapUnit(mapUnits[k]);
                }

                List<MapUnit> movingUnits = reader.ReadList<MapUnit>("mapArea_" + mapArea.name + "_movingUnits");
                for (int k = 0; k < movingUnits.Count; k++)
                {
                    mapArea.AddMovingUnit(movingUnits[k]);
                }
            }
            List<MapUnit> fledMapUnits = reader.ReadList<MapUnit>("mapArea_fled_mapUnits");
            for (int j = 0; j < fledMapUnits.Count; j++)
            {
                fled.AddMapUnit(fledMapUnits[j]);
            }
            List<MapUnit> reinforceMapUnits = reader.ReadList<MapUnit>("mapArea_reinforcements_mapUnits");
            for (int j = 0; j < reinforceMapUnits.Count; j++)
            {
                reinforcements.AddMapUnit(reinforceMapUnits[j]);
            }

            // Load VP state
            for (int j = 0; j < gameState.scenario.victoryPoints.Count; j++)
            {
                // Victory point values are copied from the scenario onto the named areas;
                // GetMapArea throws if a scenario names an area that is not in the cache.
                VictoryPoint scenarioVP = gameState.scenario.victoryPoints[j];
                MapArea mapArea = GetMapArea(scenarioVP.mapArea);
                mapArea.victoryPoints = scenarioVP.value;
            }

            // disable map areas
            for (int i = 0; i < mapAreas.Count; i++)
            {
                // Control is reset to Neutral before the capture checks below recompute it. Areas
                // in the scenario's disabled list are marked unused, which GetMapAreasInRange
                // treats as impassable.
                mapAreas[i].controlledBy = Defines.Side.Neutral;
                if (gameState.scenario.disabledMapAreas.Contains(mapAreas[i].name))
                {
                    mapAreas[i].SetUsed(false);
                }
                else
                {
                    mapAreas[i].SetUsed(true);
                }
            }

            if (gameState.scenario.victoryType == Defines.VictoryType.VictoryPoints)
            {
                // Recomputes victory point captures for all four factions against the freshly
                // placed units.
                gameState.CheckVictoryPointCapture(Defines.Faction.BritishRegulars);
                gameState.CheckVictoryPointCapture(Defines.Faction.LoyalistMilitia);
                gameState.CheckVictoryPointCapture(Defines.Faction.ContinentalArmy);
                gameState.CheckVictoryPointCapture(Defines.Faction.PatriotMilitia);
            }

            // The phase is set up without its usual side effects, the map is refreshed, and only
            // then does the phase load its own saved data and refresh itself.
            gameState.SetupCurrentPhase(false);
            if (gameState.scenario.victoryType == Defines.VictoryType.ColonyControl)
            {
                gameState.UpdateColonyControl();
            }
            else
            {
                gameState.UpdateVictoryPoints();
            }
            gameState.UpdateStatusEffects();
            gameState.UpdateTruceIndicators();
            gameState.phaseLookup[gameState.currentPhase].Load(reader);
            gameState.phaseLookup[gameState.currentPhase].UpdatePhase();
        }
    }

    /// <summary>
    /// Starts or resumes a multiplayer game. With no turn data it begins a new game like
    /// StartScenario and records the local side. With turn data it rebuilds the state from the
    /// received bytes in nearly the same steps as LoadScenario.
    /// </summary>
    public void LoadMultiplayer()
    {
        // The scenario name comes from a table indexed by mpScenarioId, not from the received
        // state.
        String scenarioXMLName = Scenario.scenarioXML[newGameParams.mpScenarioId];
        if (newGameParams.mpTurnData == null)
        {
            GameState.currentGameState = new GameState();
            GameState.currentGameState.Init();
            GameState gameState = GameState.currentGameState;
            gameState.scenarioXMLName = scenarioXMLName;
            gameState.scenario = Scenario.Load("Scenarios/" + gameState.scenarioXMLName);
            gameState.scenario.Setup(gameState, newGameParams);
            gameState.mpCurrentSide = newGameParams.mpSide;
        }
        else
        {
            ES2Settings settings = new ES2Settings();
            settings.saveLocation = ES2Settings.SaveLocation.Bytes;
            // The reader works on the received byte array instead of a file, using the same keys
            // that SendMultiplayerTurn writes.
            using (ES2Reader reader = ES2Reader.Create(newGameParams.mpTurnData.bytes, settings))
            {
                // Create the new scenario and the new game state
                GameState.currentGameState = reader.Read<GameState>("gameState");
                
                GameState gameState = GameState.currentGameState;
                gameState.Init();
                ColonyAI colonyAI = new ColonyAI(gameState);
                FullAI fullAI = new FullAI(gameState);
                QuebecAI quebecAI = new QuebecAI(gameState);

                for (int j = 0; j < gameState.players.Length; j++)
                {
                    // While the game is still running, each player not on the side stored in the
                    // received state is driven by an AI: ColonyAI for colony-control scenarios and
                    // QuebecAI for the others. Once the game has ended, every player is set to
                    // human.
                    if (gameState.players[j].side != gameState.mpCurrentSide && !gameState.mpGameEnded)
                    {
                        if (gameState.scenario.victoryType == Defines.VictoryType.ColonyControl)
                        {
                            gameState.players[j].ai = colonyAI;
                        }
                        else
                        {
                            gameState.players[j].ai = quebecAI;
                        }
                        gameState.players[j].isAI = true;
                    }
                    else
                    {
                        gameState.players[j].isAI = false;
                    }
                }

                gameState.scenarioXMLName = scenarioXMLName;
                gameState.scenario = Scenario.Load("Scenarios/" + gameState.scenarioXMLName);
                for (int j = 0; j < gameState.scenario.flags.Count; j++)
                {
                    gameState.scenario.flags[j].Init(gameState);
                }
                cameraController.GetCameraLOD().UpdateLodObjects();
                if (gameState.scenario.victoryType == Defines.VictoryType.ColonyControl)
                {
                    gameState.UpdateColonyControl();
                }
                turnCounterController.Clear();
                gameState.UpdateTruceIndicators();
                // Clamps the saved index to the last player, so with 4 players a stored index of 4
                // becomes 3 and the marker loop below starts inside the range.
                if (gameState.playerOrderIndex >= gameState.players.Length)
                {
                    gameState.playerOrderIndex = gameState.players.Length - 1;
                }
                for (int j = gameState.playerOrderIndex; j >= 0; j--)
                {
                    turnCounterController.SetTurnImage(j, gameState.playerOrder[j]);
                }
                roundText.text = "Round: " + gameState.round;

                // Populate the colony cache
                Defines.Colony[] colonyArray = (Defines.Colony[])Enum.GetValues(typeof(Defines.Colony));
                for (int j = 0; j < colonyArray.Length; j++)
                {
                    colonyData[colonyArray[j]] = new ColonyData(gameState, colonyArray[j]);
                }

                List<MapArea> mapAreas = GetMapAreas();
                for (int j = 0; j < mapAreas.Count; j++)
                {
                    MapArea mapArea = mapAreas[j];
                    List<MapUnit> mapUnits = reader.ReadList<MapUnit>("mapArea_" + mapArea.name + "_mapUnits");
                    for (int k = 0; k < mapUnits.Count; k++)
                    {
                        mapArea.AddMapUnit(mapUnits[k]);
                    }

                    List<MapUnit> movingUnits = reader.ReadList<MapUnit>("mapArea_" + mapArea.name + "_movingUnits");
                    for (int k = 0; k < movingUnits.Count; k++)
                    {
                        mapArea.AddMovingUnit(movingUnits[k]);
                    }
                }
                List<MapUnit> fledMapUnits = reader.ReadList<MapUnit>("mapArea_fled_mapUnits");
                for (int j = 0; j < fledMapUnits.Count; j++)
                {
                    fled.AddMapUnit(fledMapUnits[j]);
                }
                List<MapUnit> reinforceMapUnits = reader.ReadList<MapUnit>("mapArea_reinforcements_mapUnits");
                for (int j = 0; j < reinforceMapUnits.Count; j++)
                {
                    reinforcements.AddMapUnit(reinforceMapUnits[j]);
                }

                // Load VP state
                for (int j = 0; j < gameState.scenario.victoryPoints.Count; j++)
                {
                    VictoryPoint scenarioVP = gameState.scenario.victoryPoints[j];
                    MapArea mapArea = GetMapArea(scenarioVP.mapArea);
                    mapArea.victoryPoints = scenarioVP.value;
                }

                for (int j = 0; j < mapAreas.Count; j++)
                {
                    MapArea mapArea = mapAreas[j];
                    mapArea.controlledBy = Defines.Side.Neutral;
                    if (gameState.scenario.disabledMapAreas.Contains(mapArea.name))
                    {
                        mapArea.SetUsed(false);
                    }
                    else
                    {
                        mapArea.SetUsed(true);
                    }
                }

                if (gameState.scenario.victoryType == Defines.VictoryType.VictoryPoints)
                {
                    gameState.CheckVictoryPointCapture(Defines.Faction.BritishRegulars);
                    gameState.CheckVictoryPointCapture(Defines.Faction.LoyalistMilitia);
                    gameState.CheckVictoryPointCapture(Defines.Faction.ContinentalArmy);
                    gameState.CheckVictoryPointCapture(Defines.Faction.PatriotMilitia);
                }

                if (gameState.scenario.victoryType == Defines.VictoryType.ColonyControl)
                {
                    gameState.UpdateColonyControl();
                }
                else
                {
                    gameState.UpdateVictoryPoints();
                }
                gameState.UpdateStatusEffects();
                gameState.UpdateTruceIndicators();

                // The side stored in the state is overwritten with the local player's side only
                // after the AI assignment above has used the stored value.
                gameState.mpCurrentSide = newGameParams.mpSide;
                // Unlike LoadScenario, the phase loads its saved data before SetupCurrentPhase
                // runs.
                gameState.phaseLookup[gameState.currentPhase].Load(reader);
                gameState.SetupCurrentPhase(false);
                // A finished game is shown as it stands; the phase is not advanced.
                if (!gameState.mpGameEnded)
                {
                    gameState.phaseLookup[gameState.currentPhase].UpdatePhase();
                }
            }
        }
    }

    public void ShowCancelButton(string buttonText)
    {
        cancelButtonText.text = buttonText;
        cancelButton.SetActive(true);
    }

    public void HideCancelButton()
    {
        cancelButton.SetActive(false);
    }

    /// <summary>
    /// An empty second line hides the secondary text object; any other text shows it. Passing null
    /// for the second line throws at the Length check.
    /// </summary>
    public void SetHelpText(string helpText, string helpText2 = "")
    {
        this.helpText.text = helpText;
        if (helpText2.Length == 0)
        {
            this.helpText2.gameObject.SetActive(false);
        }
        else
        {
            this.helpText2.gameObject.SetActive(true);
            this.helpText2.text = helpText2;
        }
    }

    /// <summary>
    /// Changes only the text, so a secondary line hidden by SetHelpText stays hidden.
    /// </summary>
    public void SetHelpSubText(string helpText2)
    {
        this.helpText2.text = helpText2;
    }

    /// <summary>
    /// Rebuilds the army creation dialog for one area, with a slider row for each of the current
    /// faction's unit types that has units there. The rows' sliders are stored in
    /// armyCreateSliderLookup for CreateArmyFromPanel to read.
    /// </summary>
    public void ShowArmyCreateDialog(MapArea selectedMapArea, int movementLimit, bool requireOwnFaction = false)
    {
        GameState gameState = GameState.currentGameState;
        Player currentPlayer = gameState.GetCurrentPlayer();
        this.createArmyPanel.gameObject.SetActive(true);
        createArmyPanel.mapAreaText.text = selectedMapArea.colony.ToString();
        GameObject factionContainer = createArmyPanel.factionPanelContainer;
        foreach (Transform child in factionContainer.transform)
        {
            // Unity's Destroy takes effect at the end of the frame, so old rows are still present
            // while the new ones are being built.
            Destroy(child.gameObject);
        }
        List<Defines.UnitType> availableControlFactions = armyBuildByFaction[currentPlayer.faction];

        CreateArmyPanelController createArmyPanelController = createArmyPanel.GetComponent<CreateArmyPanelController>();
        createArmyPanelController.totalUnitsMoving = 0;
        armyCreateSliderLookup.Clear();
        for (int i = 0; i < availableControlFactions.Count; i++)
        {
            int count = selectedMapArea.GetUnitTypeCount(availableControlFactions[i]);
            if (count > 0)
            {
                // Only types with at least one unit in the area get a row, so the lookup holds no
                // entries for absent types.
                GameObject displayUnitType = Utils.Instantiate2D((GameObject)Resources.Load("Prefabs/UI/CreateArmyFactionPanel"), factionContainer);
                displayUnitType.transform.FindChild("FactionImage").gameObject.GetComponent<RawImage>().texture = unitTypeLogoLookup[availableControlFactions[i]];
                Transform sliderBackgroundTransform = displayUnitType.transform.FindChild("Slider/Background");
                // count - 1 dividers split the slider background into one segment per unit; 4
                // units give 3 dividers.
                for (int j = 0; j < count - 1; j++)
                {
                    Utils.Instantiate2D(sliderDivider, sliderBackgroundTransform.gameObject);
                }

                Slider tmpSlider = displayUnitType.transform.GetComponentInChildren<Slider>();
                CreateArmySliderController tmpSliderController = tmpSlider.GetComponent<CreateArmySliderController>();
                tmpSliderController.createArmyPanelController = createArmyPanelController;
                tmpSlider.minValue = 0;
                // Compares a UnitType with a Faction by their numeric values, which relies on the
                // two enums sharing numbers for the four main factions.
                if (requireOwnFaction && (int)availableControlFactions[i] == (int)currentPlayer.faction)
                {
                    // Compulsory to create an army of the currently controlled faction if you have some units here
                    tmpSlider.minValue = 1;
                }
                tmpSlider.maxValue = count;
                // Unity's Slider clamps its value whenever min or max changes. With one own unit
                // and requireOwnFaction set, min becomes 1, which pushes the value to 1; max is
                // also 1, so min is reset to 0 and the slider is locked with the value still at 1.
                // The unit is forced to move.
                if (tmpSlider.minValue == tmpSlider.maxValue)
                {
                    // Make the slider moveable only if you have a choice in the matter
                    tmpSlider.minValue = 0;
                    tmpSlider.interactable = false;
                }
                // The starting split is taken from the slider value after clamping; in the example
                // above that is 0 units staying and 1 moving.
                tmpSliderController.startingUnitsOnArea = (int)(count - tmpSlider.value);
                tmpSliderController.startingUnitsToMove = (int)tmpSlider.value;

                displayUnitType.transform.FindChild("UnitsOnArea").GetComponent<Text>().text = tmpSliderController.startingUnitsOnArea.ToString();
                displayUnitType.transform.FindChild("UnitsToMove").GetComponent<Text>().text = tmpSliderController.startingUnitsToMove.ToString();

                armyCreateSliderLookup.Add(availableControlFactions[i], tmpSlider);
            }
        }
        createArmyPanelController.UpdateMovementLimit(movementLimit);

        TutorialController.Instance.Show(Tutorial.TutorialFlags.CreatingArmies);
    }

    /// <summary>
    /// The panel is activated before the lookup because GameObject.Find only returns active
    /// objects. Each unit in the army gets one icon showing its count.
    /// </summary>
    public void ShowCurrentArmyPanel(Army currentArmy)
    {
        currentArmyPanel.SetActive(true);
        ShowCancelButton("Cancel");
        GameObject currentArmyUnitContainer = GameObject.Find("CurrentArmyUnitContainer").gameObject;
        foreach (Transform child in currentArmyUnitContainer.transform)
        {
            Destroy(child.gameObject);
        }
        List<MapUnit> units = currentArmy.GetUnits();
        for (int i = 0; i < units.Count; i++)
        {
            MapUnit unit = units[i];
            GameObject currentArmyUnit = Utils.Instantiate2D((GameObject)Resources.Load("Prefabs/UI/CurrentArmyUnit"), currentArmyUnitContainer);
            currentArmyUnit.GetComponent<RawImage>().texture = unitTypeLogoLookup[unit.type];
            currentArmyUnit.GetComponentInChildren<Text>().text = unit.count.ToString();
        }
    }

    /// <summary>
    /// Reads the dialog sliders back into a new Army from the given area. It walks the same faction
    /// list with the same count &gt; 0 test as ShowArmyCreateDialog, so each lookup finds a slider
    /// as long as the area's counts have not changed since the dialog was built. If every slider is
    /// at zero, the army is empty.
    /// </summary>
    public Army CreateArmyFromPanel(MapArea selectedMapArea)
    {
        GameState gameState = GameState.currentGameState;
        Army army = new Army();
        army.sourceMapArea = selectedMapArea;
        Player currentPlayer = gameState.GetCurrentPlayer();
        List<Defines.UnitType> availableControlFactions = armyBuildByFaction[currentPlayer.faction];

        int totalMoving = 0;
        for (int i = 0; i < availableControlFactions.Count; i++)
        {
            int count = selectedMapArea.GetUnitTypeCount(availableControlFactions[i]);
            if (count > 0)
            {
                Slider slider = armyCreateSliderLookup[availableControlFactions[i]];
                int countFactionMove = (int)slider.value;
                if (countFactionMove > 0)
                {
                    // Every unit is created with the current player's side, so NativeAmericans who
                    // join an army take that side rather than Neutral.
                    army.AddUnit(new MapUnit(currentPlayer.side, availableControlFactions[i], countFactionMove));
                    totalMoving += countFactionMove;
                }
            }
        }
        return army;
    }

    public void ToggleObjectivesPanel()
    {
        if (!objectivesPanel.gameObject.activeSelf)
        {
            ShowObjectivesPanel();
        }
        else
        {
            HideObjectivesPanel();
        }
    }

    public void ShowObjectivesPanel()
    {
        objectivesButtonImage.sprite = objectivesOn;
        objectivesPanel.Show();
    }

    public void HideObjectivesPanel()
    {
        objectivesButtonImage.sprite = objectivesOff;
        objectivesPanel.Hide();
    }

    public void ToggleEventHistoryPanel()
    {
        if (!eventHistoryPanel.activeSelf)
        {
            ShowEventHistoryPanel();
        }
        else
        {
            HideEventHistoryPanel();
        }
    }

    /// <summary>
    /// The text is refreshed before the panel is shown. A normalized position of (1,1) scrolls to
    /// the top, where the newest event is.
    /// </summary>
    public void ShowEventHistoryPanel()
    {
        eventHistoryButtonImage.sprite = eventHistoryOn;
        RefreshEventHistoryPanel();
        eventHistoryPanel.SetActive(true);
        eventHistoryScrollRect.normalizedPosition = Vector2.one;
    }

    /// <summary>
    /// Walks the event list backwards so the newest entry is printed first, stopping after
    /// eventHistoryLimit lines; with no events the text stays empty.
    /// </summary>
    public void RefreshEventHistoryPanel()
    {
        GameState gameState = GameState.currentGameState;
        this.eventHistoryText.text = string.Empty;
        int count = 0;
        for (int i = gameState.events.Count - 1; i >= 0; i--)
        {
            eventHistoryText.text += gameState.events[i] + "\n";
            count++;
            if (count >= eventHistoryLimit)
            {
                break;
            }
        }
    }

    public void HideEventHistoryPanel()
    {
        eventHistoryButtonImage.sprite = eventHistoryOff;
        eventHistoryPanel.SetActive(false);
    }

    public void ToggleAllyCardsPanel()
    {
        if (!allyCardsPanel.activeSelf)
        {
            ShowAllyCardsPanel();
        }
        else
        {
            HideAllyCardsPanel();
        }
    }

    /// <summary>
    /// Shows read-only copies of the allied faction's hand. BritishRegulars and LoyalistMilitia are
    /// paired, as are ContinentalArmy and PatriotMilitia; ContinentalArmy falls through to the
    /// PatriotMilitia default.
    /// </summary>
    public void ShowAllyCardsPanel()
    {
        GameState gameState = GameState.currentGameState;
        allyCardsButtonImage.sprite = allyCardsOn;
        Player currentPlayer = gameState.GetCurrentPlayer();
        Defines.Faction allyFaction = Defines.Faction.PatriotMilitia;
        if (currentPlayer.faction == Defines.Faction.BritishRegulars)
        {
            allyFaction = Defines.Faction.LoyalistMilitia;
        }
        else if (currentPlayer.faction == Defines.Faction.LoyalistMilitia)
        {
            allyFaction = Defines.Faction.BritishRegulars;
        }
        else if (currentPlayer.faction == Defines.Faction.PatriotMilitia)
        {
            allyFaction = Defines.Faction.ContinentalArmy;
        }
        currentPlayer.DeselectCard();
        foreach (Transform child in allyCardsContainer.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
        // The players array is indexed by the faction's numeric value.
        Player ally = gameState.players[(int)allyFaction];
        for (int i = 0; i < ally.cardsInHand.Count; i++)
        {
            Card card = ally.cardsInHand[i];
            // Each card's existing scene object is cloned for display and made unclickable.
            // Positions come from cardAllyHandOffsets by hand index, so the ally's hand cannot be
            // larger than that table.
            GameObject cardGameObject = Utils.Instantiate2D(gameState.gc.GetCardController(card.uid).gameObject, allyCardsContainer);
            RectTransform rt = cardGameObject.GetComponent<RectTransform>();
            rt.anchoredPosition = CardController.cardAllyHandOffsets[i];
            rt.localScale = CardController.cardHandScale * 3;
            CardController cc = cardGameObject.GetComponent<CardController>();
            cc.disableClick = true;
        }
        allyCardsPanel.SetActive(true);
    }

    public void HideAllyCardsPanel()
    {
        allyCardsButtonImage.sprite = allyCardsOff;
        allyCardsPanel.SetActive(false);
    }

    public void ToggleCityNames()
    {
        if (!cityNamesContainer.activeSelf)
        {
            cityNamesButtonImage.sprite = cityNamesOn;
            cityNamesContainer.SetActive(true);
        }
        else
        {
            cityNamesButtonImage.sprite = cityNamesOff;
            cityNamesContainer.SetActive(false);
        }
    }

    public void ToggleCards()
    {
        if (!cardHandContainer.activeSelf)
        {
            toggleCardsButtonImage.sprite = toggleCardsOn;
            cardHandContainer.SetActive(true);
        }
        else
        {
            toggleCardsButtonImage.sprite = toggleCardsOff;
            cardHandContainer.SetActive(false);
        }
    }

    /// <summary>
    /// The button sprite is set to match the state that is about to be switched on or off; the map
    /// is then repainted.
    /// </summary>
    public void ToggleColonyView()
    {
        if (!colonyViewEnabled)
        {
            toggleColonyViewButtonImage.sprite = toggleColonyViewOn;
        }
        else
        {
            toggleColonyViewButtonImage.sprite = toggleColonyViewOff;
        }
        colonyViewEnabled = !colonyViewEnabled;
        UpdateMapControlColors();
    }

    /// <summary>
    /// Recolours areas for the scenario's victory type. Colony control either paints colony colours
    /// or the controlling side's colour, with null for Neutral so the area shows its plain colour.
    /// Victory points scenarios recolour only areas worth more than 0 points, by their own
    /// controlledBy value.
    /// </summary>
    public void UpdateMapControlColors()
    {
        GameState gameState = GameState.currentGameState;
        if (gameState.scenario.victoryType == Defines.VictoryType.ColonyControl)
        {
            if (colonyViewEnabled)
            {
                // Colonies are reached by casting indices to Colony, and those without cached
                // ColonyData are skipped.
                for (int i = 0; i < Enum.GetNames(typeof(Defines.Colony)).Length; i++)
                {
                    Defines.Colony currentColony = (Defines.Colony)i;
                    if (!colonyData.ContainsKey(currentColony))
                    {
                        continue;
                    }
                    List<MapArea> mapAreas = colonyData[currentColony].mapAreas;

                    for (int j = 0; j < mapAreas.Count; j++)
                    {
                        MapArea mapArea = mapAreas[j];
                        mapArea.currentClearColor = ColonyData.colonyColors[currentColony];
                        mapArea.UpdateMaterial();
                    }

                }
            }
            else
            {
                for (int i = 0; i < Enum.GetNames(typeof(Defines.Colony)).Length; i++)
                {
                    Defines.Colony currentColony = (Defines.Colony)i;
                    if (!colonyData.ContainsKey(currentColony))
                    {
                        continue;
                    }
                    Defines.Side controlledBy = gameState.colonyControl[currentColony];
                    List<MapArea> mapAreas = colonyData[currentColony].mapAreas;
                    
                    for (int j = 0; j < mapAreas.Count; j++)
                    {
                        MapArea mapArea = mapAreas[j];
                        switch (controlledBy)
                        {
                            case Defines.Side.Neutral:
                                mapArea.currentClearColor = null;
                                break;
                            case Defines.Side.American:
                                mapArea.currentClearColor = mapColorAmericanControl;
                                break;
                            case Defines.Side.British:
                                mapArea.currentClearColor = mapColorBritishControl;
                                break;
                        }
                        mapArea.UpdateMaterial();
                    }
                }
            }
        }
        else if (gameState.scenario.victoryType == Defines.VictoryType.VictoryPoints)
        {
            List<MapArea> mapAreas = GetMapAreas();
            for (int i = 0; i < mapAreas.Count; i++)
            {
                MapArea mapArea = mapAreas[i];
                if (mapArea.victoryPoints > 0)
                {
                    Defines.Side controlledBy = mapArea.controlledBy;
                    switch (controlledBy)
                    {
                        case Defines.Side.Neutral:
                            mapArea.currentClearColor = null;
                            break;
                        case Defines.Side.American:
                            mapArea.currentClearColor = mapColorAmericanControl;
                            break;
                        case Defines.Side.British:
                            mapArea.currentClearColor = mapColorBritishControl;
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Multiplayer games always disable saving, whatever value is passed.
    /// </summary>
    public void SaveEnabled(bool enabled)
    {
        if (GameState.currentGameState.isMultiplayer)
        {
            enabled = false;
        }
        saveGameButton.interactable = enabled;
    }

    public void UndoEnabled(bool enabled)
    {
        undoButton.interactable = enabled;
    }

    /// <summary>
    /// The ally panel is closed on every call, including when the button is being enabled.
    /// </summary>
    public void AllyCardsEnabled(bool enabled)
    {
        allyCardsButton.interactable = enabled;
        HideAllyCardsPanel();
    }

    /// <summary>
    /// Undo is handled entirely by whichever phase is current.
    /// </summary>
    public void OnUndo()
    {
        GameState gameState = GameState.currentGameState;
        gameState.phaseLookup[gameState.currentPhase].Undo();
    }

    /// <summary>
    /// Packs the current game into bytes and uploads it as this turn. The order and keys match what
    /// LoadMultiplayer reads: the GameState, then each area's placed and moving units, then fled
    /// and reinforcements, and last the current phase's own data. writer.Save must run before the
    /// stream is read, or the bytes would not contain the written data.
    /// </summary>
    public void SendMultiplayerTurn(bool gameEnded)
    {
        this.multiplayerSendingPanel.SetActive(true);

        ES2Settings settings = new ES2Settings();
        settings.saveLocation = ES2Settings.SaveLocation.Bytes;

        GameState gameState = GameState.currentGameState;
        using (ES2Writer writer = ES2Writer.Create(settings))
        {
            writer.Write<GameState>(gameState, "gameState");

            List<MapArea> mapAreas = GetMapAreas();
            for (int i = 0; i < mapAreas.Count; i++)
            {
                MapArea mapArea = mapAreas[i];
                writer.Write<MapUnit>(mapArea.mapUnits, "mapArea_" + mapArea.name + "_mapUnits");
                writer.Write<MapUnit>(mapArea.movingUnits, "mapArea_" + mapArea.name + "_movingUnits");
            }
            writer.Write<MapUnit>(fled.mapUnits, "mapArea_fled_mapUnits");
            writer.Write<MapUnit>(reinforcements.mapUnits, "mapArea_reinforcements_mapUnits");

            gameState.phaseLookup[gameState.currentPhase].Save(writer);

            writer.Save();

            byte[] bytes = writer.stream.ReadAllBytes();
            HWTurnData turnData = new HWTurnData();
            turnData.bytes = bytes;
            // The current round is sent as the turn number.
            SendGameTurn(this.newGameParams.mpGameId, gameState.round, turnData, gameEnded);
        }
    }

    public void SendGameTurn(int gameId, int turn, HWTurnData turnData, bool isFinalTurn)
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("gameid", gameId);
        wwwForm.AddField("turn", turn);
        wwwForm.AddField("completing", isFinalTurn ? 1 : 0);
        wwwForm.AddField("gamedata", turnData.Serialize());
        // Sends the form to the "games/update" endpoint in a coroutine; the callback runs when the
        // request completes.
        this.StartCoroutine(NetworkController.Send("games/update", wwwForm, this.SendGameTurnCallback));
    }

    /// <summary>
    /// After the final turn the player stays in the scene with the sending panel closed; after any
    /// other turn the game returns to the main menu.
    /// </summary>
    public void SendGameTurnCallback(LitJson.JsonData jsonResult)
    {
        GameState gameState = GameState.currentGameState;
        if (gameState.mpGameEnded)
        {
            this.multiplayerSendingPanel.SetActive(false);
        }
        else
        {
            SceneManager.LoadScene("MainMenu");
        }
    }

    /// <summary>
    /// Keeps only the colonies held by the faction's side where at least one area holds units of
    /// the matching unit type. The cast from Faction to UnitType relies on shared numbers. Example:
    /// for ContinentalArmy, an American-held colony is kept only if one of its areas has
    /// ContinentalArmy units.
    /// </summary>
    public List<Defines.Colony> GetControlledColoniesByFaction(GameState gs, Defines.Faction faction)
    {
        List<Defines.Colony> controlledColonyList = new List<Defines.Colony>();
        List<Defines.Colony> controlledColoniesBySide = GetControlledColonies(gs, sideByFaction[faction]);
        for (int i = 0; i < controlledColoniesBySide.Count; i++)
        {
            ColonyData cd = colonyData[controlledColoniesBySide[i]];
            bool unitsPresentOfFaction = false;
            for (int j = 0; j < cd.mapAreas.Count; j++)
            {
                if (cd.mapAreas[j].GetUnitTypeCount((Defines.UnitType)faction) > 0)
                {
                    unitsPresentOfFaction = true;
                    break;
                }
            }
            if (unitsPresentOfFaction)
            {
                controlledColonyList.Add(cd.colony);
            }
        }
        return controlledColonyList;
    }

    /// <summary>
    /// Returns the colonies whose control entry equals the given side, skipping colonies without
    /// ColonyData. Passing Neutral lists the uncontrolled colonies.
    /// </summary>
    public List<Defines.Colony> GetControlledColonies(GameState gs, Defines.Side s)
    {
        List<Defines.Colony> controlledColonyList = new List<Defines.Colony>();
        Defines.Colony[] colonyArray = (Defines.Colony[])Enum.GetValues(typeof(Defines.Colony));
        foreach (Defines.Colony c in colonyArray)
        {
            if (!gs.gc.colonyData.ContainsKey(c))
            {
                continue;
            }
            if (gs.colonyControl[c] == s)
            {
                controlledColonyList.Add(c);
            }
        }
        return controlledColonyList;
    }

    public Defines.Colony[] GetAllColonies()
    {
        return (Defines.Colony[])Enum.GetValues(typeof(Defines.Colony));
    }

    /// <summary>
    /// Depth-limited flood search that adds into output every usable area within range steps. It
    /// stops at once for an unused source or a range of 0. The source is removed only at the top
    /// level, since recursive calls pass false. Example: range 2 from A, whose land neighbour B
    /// borders C, gives B and C; A is added on the way back from B, then removed.
    /// </summary>
    public void GetMapAreasInRange(List<MapArea> output, MapArea sourceArea, Defines.MovementType movementType, Defines.Side friendlySide, bool ignoreEnemies, int range, bool removeSource = true)
    {
        if (!sourceArea.isUsed || range == 0)
        {
            return;
        }
        if (movementType == Defines.MovementType.Land || movementType == Defines.MovementType.Both)
        {
            // With Both, land and water neighbours are searched, and the recursion also uses Both,
            // so a route may mix land and water steps.
            GetNeighbours(output, sourceArea, movementType, sourceArea.landNeighbours, friendlySide, ignoreEnemies, range);
        }
        if (movementType == Defines.MovementType.Water || movementType == Defines.MovementType.Both)
        {
            GetNeighbours(output, sourceArea, movementType, sourceArea.waterNeighbours, friendlySide, ignoreEnemies, range);
        }
        if (removeSource)
        {
            output.Remove(sourceArea);
        }
    }

    /// <summary>
    /// Adds each usable neighbour once and recurses with one less step of range. An area holding
    /// enemy or neutral units is added but not searched past, unless ignoreEnemies is set: it can
    /// be entered but not crossed.
    /// </summary>
    private void GetNeighbours(List<MapArea> output, MapArea sourceArea, Defines.MovementType movementType, List<GameObject> neighbourList, Defines.Side friendlySide, bool ignoreEnemies, int range)
    {
        // Any friendly side other than American, Neutral included, treats American as the enemy.
        Defines.Side enemySide = friendlySide == Defines.Side.American ? Defines.Side.British : Defines.Side.American;
        for (int i = 0; i < neighbourList.Count; i++)
        {
            MapArea neighbourArea = neighbourList[i].GetComponent<MapArea>();
            if (!neighbourArea.isUsed)
            {
                continue;
            }
            if (!output.Contains(neighbourArea))
            {
                output.Add(neighbourArea);
            }
            if (!ignoreEnemies)
            {
                int enemyUnitsInArea = neighbourArea.GetUnitTypeCount(enemySide) + neighbourArea.GetUnitTypeCount(Defines.Side.Neutral);
                if (enemyUnitsInArea > 0)
                {
                    continue;
                }
            }
            GetMapAreasInRange(output, neighbourArea, movementType, friendlySide, ignoreEnemies, range - 1, false);
        }
    }

    /// <summary>
    /// Coroutine that animates an army's move and updates unit data first. A model is spawned per
    /// moving unit at the source, each unit is moved into the target's moving list, defenders step
    /// back if an enemy is present, and the models walk or sail to their slots. They then turn to
    /// face their final direction, duplicates are destroyed, and the callback receives every
    /// spawned model.
    /// </summary>
    public IEnumerator ProcessMovement(Defines.Side side, Defines.CardSubType cardSubType, Army movingArmy, System.Action<List<GameObject>> callback)
    {
        Player currentPlayer = GameState.currentGameState.GetCurrentPlayer();
        List<GameObject> movingUnitGameObjects = new List<GameObject>();
        List<GameObject> spawnedMapModelList = new List<GameObject>();
        List<Defines.UnitType> spawnedMapModelUnitTypeList = new List<Defines.UnitType>();
        List<GameObject> destroyingGameObjects = new List<GameObject>();

        MapArea sourceMapArea = movingArmy.sourceMapArea;
        MapArea targetMapArea = movingArmy.targetMapArea;

        float speed = 0.002f;
        float totalUnitRotationTime = 0;
        List<MapUnit> movingUnits = movingArmy.GetUnits();
        for (int i = 0; i < movingUnits.Count; i++)
        {
            MapUnit unit = movingUnits[i];
            GameObject model = Utils.Instantiate((GameObject)Resources.Load("Prefabs/MapUnits/" + (unitStyle != Defines.UnitStyle.Models ? MapUnit.cubePrefabs[(int)unit.type] : MapUnit.modelPrefabs[(int)unit.type])), GameObject.Find("MapUnits").gameObject);
            model.transform.position = sourceMapArea.GetPositionByUnitType(unit.type);
            model.transform.rotation = Quaternion.Euler(0, 180, 0);
            spawnedMapModelList.Add(model);
            spawnedMapModelUnitTypeList.Add(unit.type);
            movingUnitGameObjects.Add(model);
            // Unit data changes before any animation runs, so the area counts are already final
            // while the models are still moving.
            movingArmy.sourceMapArea.RemoveMapUnit(unit);
            // A model whose type and side are already present or arriving at the target is kept
            // only for the animation and destroyed at the end, leaving the target's existing model
            // to stand for that type.
            if (movingArmy.targetMapArea.GetUnitTypeCount(unit.type, unit.side) > 0 || movingArmy.targetMapArea.GetUnitTypeMovingCount(unit.type, unit.side) > 0)
            {
                destroyingGameObjects.Add(model);
            }
            movingArmy.targetMapArea.AddMovingUnit(unit);
        }

        bool enemyExists = false;
        // Picks the opposing side: Neutral and American movers check for British units, and
        // British movers check for American units.
        if (movingArmy.targetMapArea.GetUnitTypeCount(side == Defines.Side.Neutral ? Defines.Side.British : side == Defines.Side.British ? Defines.Side.American : Defines.Side.British) > 0)
        {
            enemyExists = true;
        }
        if (enemyExists)
        {
            // Defenders step back only once per area; the flag stops a second army arriving in the
            // same area from repeating this until MoveWinningUnitsBackToCenter clears it.
            if (!movingArmy.targetMapArea.defendersMoved)
            {
                movingArmy.targetMapArea.currentAnimatedDefendingSide = side == Defines.Side.British ? Defines.Side.American : Defines.Side.British;
                for (int i = 0; i < movingArmy.targetMapArea.mapUnitModelList.Count; i++)
                {
                    GameObject mo = movingArmy.targetMapArea.mapUnitModelList[i];
                    if (!skipAnimations)
                    {
                        mo.GetComponent<UnitData>().SetWalking(true);
                    }
                    Quaternion dest = movingArmy.targetMapArea.GetRotationPositionType();
                    Vector3 euler = dest.eulerAngles;
                    Quaternion q1 = mo.transform.rotation;
                    Vector3 diff = q1.eulerAngles;
                    // Turn time is 0.002 seconds per degree of the shorter turn: a 270 degree gap
                    // counts as 90, which takes 0.18 seconds. The wait uses the longest turn among
                    // the models.
                    float rot = Mathf.Abs(diff.y - euler.y);
                    if (rot > 180.0f)
                    {
                        rot = 360.0f - rot;
                    }
                    float time = speed * rot;
                    if (time > totalUnitRotationTime)
                    {
                        totalUnitRotationTime = time;
                    }
                    mo.transform.DORotate(euler, skipAnimations ? 0.001f : time);
                }
                if (!skipAnimations)
                {
                    yield return new WaitForSeconds(totalUnitRotationTime);
                }
                else
                {
                    yield return null;
                }
                for (int i = 0; i < movingArmy.targetMapArea.mapUnitModelList.Count; i++)
                {
                    GameObject mo = movingArmy.targetMapArea.mapUnitModelList[i];
                    Vector3 currentPosition = mo.transform.position;
                    // Each defender slides 2 units backwards along its facing over half a second
                    // to make room for the attackers.
                    Vector3 targetPosition = currentPosition - (mo.transform.forward * 2);
                    List<Vector3> positions = new List<Vector3>();
                    positions.Add(mo.transform.position);
                    positions.Add(targetPosition);
                    if (skipAnimations)
                    {
                        mo.transform.position = targetPosition;
                    }
                    else
                    {
                        mo.transform.DOPath(positions.ToArray(), 0.5f).SetEase(Ease.Linear);
                    }
                }
                movingArmy.targetMapArea.defendersMoved = true;
                if (!skipAnimations)
                {
                    yield return new WaitForSeconds(0.5f);
                }
                else
                {
                    yield return null;
                }
                for (int i = 0; i < movingArmy.targetMapArea.mapUnitModelList.Count; i++)
                {
                    GameObject mo = movingArmy.targetMapArea.mapUnitModelList[i];
                    mo.GetComponent<UnitData>().SetWalking(false);
                }
            }
        }

        for (int i = 0; i < spawnedMapModelList.Count; i++)
        {
            GameObject model = spawnedMapModelList[i];
            if (!skipAnimations)
            {
                model.GetComponent<UnitData>().SetWalking(true);
            }
        }

        float allUnitsMovementTime = 0.15f;
        float maxUnitMoveTime = 0.0f;
        bool shortWalkDone = false;

        // Water moves fall back to a land walk when either area has no boat path.
        if (cardSubType != Defines.CardSubType.LandMovement)
        {
            if (sourceMapArea.boatPath == null || targetMapArea.boatPath == null)
            {
                shortWalkDone = true;
            }
        }

        if (cardSubType == Defines.CardSubType.LandMovement || shortWalkDone)
        {
            List<MapArea> mapAreas = GetMapAreas();
            // The route picks the intermediate positions. A land movement card searches with Both,
            // while the fallback walk searches land only.
            List<MapArea> shortestRoute = Pathfinding.Find(sourceMapArea, targetMapArea, shortWalkDone ? Defines.MovementType.Land : Defines.MovementType.Both, mapAreas.ToArray(), side);
            for (int i = 0; i < spawnedMapModelList.Count; i++)
            {
                // Arrivals use slot 1 when an enemy is present and slot 0 otherwise, so attackers
                // stand apart from the defenders.
                Vector3 finishPosition = targetMapArea.GetPositionByUnitType(spawnedMapModelUnitTypeList[i], enemyExists ? 1 : 0);
                List<Vector3> positions = new List<Vector3>();
                positions.Add(spawnedMapModelList[i].transform.position);
                float distance = 0.0f;
                if (shortestRoute != null)
                {
                    // The last route entry is skipped because finishPosition stands in for it.
                    for (int j = 0; j < shortestRoute.Count - 1; j++)
                    {
                        Vector3 pos = shortestRoute[j].GetPositionByUnitType(spawnedMapModelUnitTypeList[i], 0);
                        positions.Add(pos);
                    }
                }
                positions.Add(finishPosition);
                for (int j = 1; j < positions.Count; j++)
                {
                    distance += Vector3.Distance(positions[j-1], positions[j]);
                }
                // Walk time is 0.15 seconds per unit of path length, so a 10-unit path takes 1.5
                // seconds; the coroutine waits for the longest walk.
                float unitMoveTime = allUnitsMovementTime * distance;
                if (unitMoveTime > maxUnitMoveTime)
                {
                    maxUnitMoveTime = unitMoveTime;
                }
                spawnedMapModelList[i].transform.DOPath(positions.ToArray(), skipAnimations ? 0.001f : unitMoveTime).SetEase(Ease.Linear).SetLookAt(0.001f);

            }
            if (!skipAnimations)
            {
                yield return new WaitForSeconds(maxUnitMoveTime);
            }
            else
            {
                yield return null;
            }
        }
        else
        {
            bool currentPlayerHostile = false;
            if (!currentPlayerHostile)
            {
                float speedBoat = 0.08f;
                // Each boat path loses its two end points: paths of 5 and 6 points give 3 + 4 = 7
                // points. The source path is followed forwards and the target path backwards, so
                // the boat sails out of one area and into the other.
                int pathPoints = sourceMapArea.boatPath.vec3.Length + targetMapArea.boatPath.vec3.Length - 4;
                Vector3[] path = new Vector3[pathPoints];
                int index = 0;

                // Start is skipping the first point, so that the boat can be instantiated somewhere else
                for (int i = 1; i < sourceMapArea.boatPath.vec3.Length - 1; i++)
                {
                    path[index++] = sourceMapArea.boatPath.vec3[i];
                }

                // End is skipping the last point, so instantiation point flows through to other map area
                for (int i = targetMapArea.boatPath.vec3.Length - 2; i > 0; i--)
                {
                    path[index++] = targetMapArea.boatPath.vec3[i];
                }

                float distance = 0.0f;
                for (int i = 1; i < path.Length; i++ )
                {
                    distance += Vector3.Distance(path[i-1], path[i]);
                }

                string ship = null;
                if (cardSubType == Defines.CardSubType.WarshipMovement)
                {
                    ship = side == Defines.Side.American ? "Prefabs/MapUnits/AmericanWarshipPrefab" : "Prefabs/MapUnits/BritishWarshipPrefab";
                }
                else if (cardSubType == Defines.CardSubType.BoatMovement)
                {
                    ship = side == Defines.Side.American ? "Prefabs/MapUnits/AmericanFishingBoatPrefab" : "Prefabs/MapUnits/BritishFishingBoatPrefab";
                }
                // The boat prefab depends on the card: warship movement and boat movement each
                // have an American and a British model.
                GameObject movingBoat = Utils.Instantiate((GameObject)Resources.Load(ship, typeof(GameObject)));
                movingBoat.transform.localScale = new Vector3(8f, 8f, 8f);
                LTSpline spline = new LTSpline(sourceMapArea.boatPath.vec3);
                spline.orientToPath = true;
                // The boat is placed at the start of the full source path, the point the units
                // walk to before boarding.
                spline.place(movingBoat.transform, 0);

                for (int i = 0; i < spawnedMapModelList.Count; i++)
                {
                    List<Vector3> positions = new List<Vector3>();
                    positions.Add(spawnedMapModelList[i].transform.position);
                    float distance2pos = 0.0f;
                    // Units walk from their area position to the first point of the source boat
                    // path, where they are hidden.
                    positions.Add(sourceMapArea.boatPath.vec3[0]);
                    for (int j = 1; j < positions.Count; j++)
                    {
                        distance2pos += Vector3.Distance(positions[j - 1], positions[j]);
                    }
                    float unitMoveTime = allUnitsMovementTime * distance2pos;
                    if (unitMoveTime > maxUnitMoveTime)
                    {
                        maxUnitMoveTime = unitMoveTime;
                    }
                    spawnedMapModelList[i].transform.DOPath(positions.ToArray(), skipAnimations ? 0.001f : unitMoveTime).SetEase(Ease.Linear).SetLookAt(0.001f);
                }

                if (!skipAnimations)
                {
                    yield return new WaitForSeconds(maxUnitMoveTime);
                }
                else
                {
                    yield return null;
                }

                for (int i = 0; i < spawnedMapModelList.Count; i++)
                {
                    spawnedMapModelList[i].SetActive(false);
                }

                // The camera follows the boat for human players and for AIs whose camera style is
                // not Static.
                if (!currentPlayer.isAI || (currentPlayer.isAI && currentPlayer.ai.aiCameraStyle != Defines.AICamera.Static))
                {
                    cameraController.SetFollowObject(movingBoat);
                }

                // Sailing time is 0.08 seconds per unit of path length along a Catmull-Rom curve
                // through the trimmed points.
                float boatSpeed = speedBoat * distance;
                DG.Tweening.Tween boatTween = movingBoat.transform.DOPath(path, skipAnimations ? 0.001f : boatSpeed, PathType.CatmullRom).SetEase(Ease.Linear).SetLookAt(0.001f);

                if (!skipAnimations)
                {
                    yield return boatTween.WaitForCompletion();
                }
                else
                {
                    yield return null;
                }

                cameraController.SetFollowObject(null);

                for (int i = 0; i < spawnedMapModelList.Count; i++)
                {
                    // Units reappear at the boat's final position at the model walking height,
                    // then walk to their slots in the target area.
                    spawnedMapModelList[i].transform.position = new Vector3(movingBoat.transform.position.x, UnitController.modelYMoveInterval, movingBoat.transform.position.z);
                    spawnedMapModelList[i].SetActive(true);
                }

                maxUnitMoveTime = 0.0f;
                for (int i = 0; i < spawnedMapModelList.Count; i++)
                {
                    GameObject mo = spawnedMapModelList[i];
                    if (!skipAnimations)
                    {
                        mo.GetComponent<UnitData>().SetWalking(true);
                    }
                    Vector3 finalDestination = targetMapArea.GetPositionByUnitType(spawnedMapModelUnitTypeList[i], enemyExists ? 1 : 0);
                    List<Vector3> predestination = new List<Vector3>();
                    predestination.Add(mo.transform.position);
                    predestination.Add(finalDestination);
                    float distanceBoat = 0.0f;
                    for (int j = 1; j < predestination.Count; j++)
                    {
                        distanceBoat += Vector3.Distance(predestination[j - 1], predestination[j]);
                    }
                    float unitMoveTime = allUnitsMovementTime * distanceBoat;
                    if (unitMoveTime > maxUnitMoveTime)
                    {
                        maxUnitMoveTime = unitMoveTime;
                    }
                    mo.transform.DOPath(predestination.ToArray(), skipAnimations ? 0.001f : unitMoveTime).SetEase(Ease.Linear).SetLookAt(0.001f);
                }

                if (!skipAnimations)
                {
                    yield return new WaitForSeconds(maxUnitMoveTime);
                }
                else
                {
                    yield return null;
                }
                Destroy(movingBoat);
            }
        }
        speed = 0.002f;
        totalUnitRotationTime = 0;
        for (int i = 0; i < spawnedMapModelList.Count; i++)
        {
            // Arrivals face 180 degrees, or the target's slot 1 facing when an enemy is present.
            // Each model's turn duration is the running maximum so far, so after a 90 degree turn
            // (0.18 s), a later 30 degree turn also takes 0.18 s.
            Vector3 euler = new Vector3(0, 180, 0);
            if (enemyExists)
            {
                Quaternion dest = targetMapArea.GetRotationPositionType(1);
                euler = dest.eulerAngles;
            }
            Quaternion q1 = spawnedMapModelList[i].transform.rotation;
            Vector3 diff = q1.eulerAngles;
            float rot = Mathf.Abs(diff.y - euler.y);
            if (rot > 180.0f)
            {
                rot = 360.0f - rot;
            }
            float time = speed * rot;
            if (time > totalUnitRotationTime)
            {
                totalUnitRotationTime = time;
            }
            spawnedMapModelList[i].transform.DORotate(euler, skipAnimations ? 0.001f : totalUnitRotationTime);
        }
        if (!skipAnimations)
        {
            yield return new WaitForSeconds(totalUnitRotationTime);
        }
        else
        {
            yield return null;
        }
        for (int i = 0; i < spawnedMapModelList.Count; i++)
        {
            GameObject mo = spawnedMapModelList[i];
            mo.GetComponent<UnitData>().SetWalking(false);
        }
        // Duplicate models are destroyed only after the animation. They are still in the list
        // passed to the callback, which runs in this frame before Unity removes them.
        for (int i = 0; i < destroyingGameObjects.Count; i++)
        {
            Destroy(destroyingGameObjects[i]);
        }
        // Undo becomes available only for human players.
        if (!currentPlayer.isAI)
        {
            UndoEnabled(true);
        }
        callback(movingUnitGameObjects);
    }

    /// <summary>
    /// Reverses the defenders' step back: each model walks 2 units forwards, the area's defending
    /// flags are reset, and the models turn back to 180 degrees. Afterwards the defending side is
    /// recorded and the area refreshes its unit models.
    /// </summary>
    public IEnumerator MoveWinningUnitsBackToCenter(GameState gs, MapArea selectedMapArea, Defines.Side defendingSide)
    {
        for (int i = 0; i < selectedMapArea.mapUnitModelList.Count; i++)
        {
            GameObject mo = selectedMapArea.mapUnitModelList[i];
            if (!skipAnimations)
            {
                mo.GetComponent<UnitData>().SetWalking(true);
            }
            List<Vector3> positions = new List<Vector3>();
            positions.Add(mo.transform.position);
            Vector3 targetPosition = mo.transform.position + (mo.transform.forward * 2);
            positions.Add(targetPosition);
            mo.transform.DOPath(positions.ToArray(), skipAnimations ? 0f : 0.5f).SetEase(Ease.Linear);
        }
        selectedMapArea.defendersMoved = false;
        selectedMapArea.currentAnimatedDefendingSide = Defines.Side.Neutral;
        // This half-second wait also runs when animations are skipped, even though the tweens then
        // finish at once.
        yield return new WaitForSeconds(0.5f);
        for (int i = 0; i < selectedMapArea.mapUnitModelList.Count; i++)
        {
            GameObject mo = selectedMapArea.mapUnitModelList[i];
            mo.GetComponent<UnitData>().SetWalking(false);
        }
        float speed = 0.002f;
        float totalUnitRotationTime = 0;
        for (int i = 0; i < selectedMapArea.mapUnitModelList.Count; i++)
        {
            Vector3 euler = new Vector3(0, 180, 0);
            Quaternion q1 = selectedMapArea.mapUnitModelList[i].transform.rotation;
            Vector3 diff = q1.eulerAngles;
            float rot = Mathf.Abs(diff.y - euler.y);
            if (rot > 180.0f)
            {
                rot = 360.0f - rot;
            }
            float time = speed * rot;
            if (time > totalUnitRotationTime)
            {
                totalUnitRotationTime = time;
            }
            if (skipAnimations)
            {
                // With animations skipped, the turn time is forced to 0, so both the turns and the
                // wait below finish at once.
                totalUnitRotationTime = 0;
            }
            selectedMapArea.mapUnitModelList[i].transform.DORotate(euler, skipAnimations ? 0f : totalUnitRotationTime);
        }
        yield return new WaitForSeconds(totalUnitRotationTime);
        selectedMapArea.defendingSide = defendingSide;
        selectedMapArea.UpdateMapUnits();
    }

    /// <summary>
    /// Opens the bundled manual, a file URL inside the Android app's assets, in the mobile web
    /// view, showing it over 0.4 seconds with no edge transition.
    /// </summary>
    public void ShowGameManual()
    {
        mobileBrowser.SetActive(true);
        gameManual.SetActive(true);
        // Load URL
        UniWebView webView = mobileBrowser.GetComponent<UniWebView>();
        webView.url = "file:///android_asset/manual/index.html";
        webView.Load();
        webView.Show(false, UniWebViewTransitionEdge.None, .4f);
    }

    /// <summary>
    /// The web view is hidden before its GameObject is deactivated.
    /// </summary>
    public void HideGameManual()
    {
        UniWebView webView = mobileBrowser.GetComponent<UniWebView>();
        webView.Hide(false, UniWebViewTransitionEdge.None, .4f);
        mobileBrowser.SetActive(false);
        gameManual.SetActive(false);
    }

    /// <summary>
    /// Unity's time scale also scales WaitForSeconds and DOTween's default tweens, so a value of 2
    /// halves every movement animation and pause in the coroutines above.
    /// </summary>
    public void SetTimeScale(float timeScale)
    {
        Time.timeScale = timeScale;
    }
}
