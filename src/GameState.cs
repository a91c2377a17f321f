using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The GameState class is the main container for all variables relating
/// to the state of the game. It is serializable so that it can be
/// saved and loaded.
/// </summary>
[Serializable]
public class GameState
{
    /// <summary>
    /// The game state currently in use.
    /// </summary>
    public static GameState currentGameState;

    /// <summary>
    /// Is the main menu scene loaded?
    /// </summary>
    public static bool mainMenuSceneLoaded;

    /// <summary>
    /// Local copy of game controller for convenience.
    /// </summary>
    public GameController gc;

    /// <summary>
    /// The XML file name that was used for the scenario.
    /// </summary>
    public string scenarioXMLName;

    /// <summary>
    /// The current scenario for the game.
    /// </summary>
    public Scenario scenario;

    /// <summary>
    /// All the players in the game.
    /// </summary>
    public Player[] players;

    /// <summary>
    /// List of player references of Factions in game which defines the turn order.
    /// </summary>
    public List<Defines.Faction> playerOrder;

    /// <summary>
    /// What is the previous player order index? Used for tracking
    /// actions by player.
    /// </summary>
    public int lastPlayerOrderIndex = -1;

    /// <summary>
    /// The index for the current Faction in the playerOrder list.
    /// </summary>
    public int playerOrderIndex;

    /// <summary>
    /// The current round of the game. Only gets updated once
    /// all players have done their reinforcement, movement and battle phases.
    /// </summary>
    public int round = -1;

    /// <summary>
    /// The current phase that the game is in.
    /// </summary>
    public Defines.Phase currentPhase;

    /// <summary>
    /// The status effects in play for the current turn.
    /// </summary>
    public List<Defines.StatusEffect> activeStatusEffects = new List<Defines.StatusEffect>();

    /// <summary>
    /// Is this is a multiplayer game?
    /// </summary>
    public bool isMultiplayer;

    /// <summary>
    /// Which player is first in multiplayer?
    /// </summary>
    public Defines.Side mpFirstSide;

    /// <summary>
    /// Which side is playing in multiplayer?
    /// </summary>
    public Defines.Side mpCurrentSide;

    /// <summary>
    /// Is the game ended in multiplayer?
    /// </summary>
    public bool mpGameEnded;

    /// <summary>
    /// Show how many colonies each player owns at the game state.
    /// </summary>
    public static Text[] colonyCountText = new Text[Enum.GetNames(typeof(Defines.Side)).Length];

    /// <summary>
    /// Contains references to all of the CL Phases.
    /// </summary>
    public Dictionary<Defines.Phase, BasePhase> phaseLookup = new Dictionary<Defines.Phase, BasePhase>();

    /// <summary>
    /// Returns who currently owns the controlled colony.
    /// </summary>
    public Dictionary<Defines.Colony, Defines.Side> colonyControl = new Dictionary<Defines.Colony, Defines.Side>();

    /// <summary>
    /// The current count of how many colonies both sides own.
    /// </summary>
    public int[] colonyCountValue = new int[Enum.GetNames(typeof(Defines.Side)).Length];

    /// <summary>
    /// This list keeps track of all events for post game review.
    /// </summary>
    public List<BaseEvent> events = new List<BaseEvent>();

    /// <summary>
    /// Flags for each colony on the battle field.
    /// </summary>
    public Dictionary<Defines.Colony, FlagData> flagByColony = new Dictionary<Defines.Colony, FlagData>();

    /// <summary>
    /// Flags for each map area on the battle field.
    /// </summary>
    public Dictionary<MapArea, FlagData> flagByMapArea = new Dictionary<MapArea, FlagData>();

    /// <summary>
    /// Tracks statistics for each side.
    /// </summary>
    public Dictionary<Defines.Side, Dictionary<Defines.Stat, int>> stats = new Dictionary<Defines.Side, Dictionary<Defines.Stat, int>>();

    public void Init()
    {
        // Needs scene objects with these exact names. Each text is indexed by its Side value.
        colonyCountText[(int)Defines.Side.American] = GameObject.Find("AmericanColonyCount").GetComponent<Text>();
        colonyCountText[(int)Defines.Side.British] = GameObject.Find("BritishColonyCount").GetComponent<Text>();

        // Grab a local copy of our game controller.
        gc = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();

        // Setup an easy lookup for the game phases.
        phaseLookup[Defines.Phase.AdditionalUnits] = GameObject.Find("Phases").GetComponent<AdditionalUnitsPhase>();
        // Each phase is stored before Init runs. All four phase components are read from the one
        // "Phases" object.
        phaseLookup[Defines.Phase.AdditionalUnits].Init(this);
        phaseLookup[Defines.Phase.Reinforcements] = GameObject.Find("Phases").GetComponent<ReinforcementsPhase>();
        phaseLookup[Defines.Phase.Reinforcements].Init(this);
        phaseLookup[Defines.Phase.Movement] = GameObject.Find("Phases").GetComponent<MovementPhase>();
        phaseLookup[Defines.Phase.Movement].Init(this);
        phaseLookup[Defines.Phase.Battle] = GameObject.Find("Phases").GetComponent<BattlePhase>();
        phaseLookup[Defines.Phase.Battle].Init(this);

        // Created only when missing, so stats already in a loaded state are kept. Only American
        // and British get entries.
        if (!stats.ContainsKey(Defines.Side.American))
        {
            stats[Defines.Side.American] = new Dictionary<Defines.Stat, int>();
            stats[Defines.Side.British] = new Dictionary<Defines.Stat, int>();
        }

        // Every colony is reset to Neutral. The cast of 0..n-1 relies on Colony values running
        // from 0 with no gaps.
        colonyControl.Clear();
        for (int i = 0; i < Enum.GetNames(typeof(Defines.Colony)).Length; i++)
        {
            colonyControl.Add((Defines.Colony)i, Defines.Side.Neutral);
        }
    }

    /// <summary>
    /// Adjust a value in the stats dictionary by paramenters passed in.
    /// </summary>
    /// <param name="side">The side</param>
    /// <param name="stat">The stat we're updating.</param>
    /// <param name="change">The amount by which we're updating.</param>
    public void AdjustStat(Defines.Side side, Defines.Stat stat, int change)
    {
        // The first change to a stat becomes its starting value. A side without a stats entry,
        // such as Neutral, makes stats[side] throw.
        if (stats[side].ContainsKey(stat))
        {
            stats[side][stat] += change;
        }
        else
        {
            stats[side].Add(stat, change);
        }
    }

    /// <summary>
    /// Function that operates at the end of a game round. Usually this is after the last
    /// player has finished their Battle phase.
    /// </summary>
    public void EndGameRound()
    {
        // Control is recalculated before the victory check, so the final result counts the round
        // that just ended.
        if (scenario.victoryType == Defines.VictoryType.NativeAmericanConquest)
        {
            UpdateColonyControl();
        }

        // Stop here if the victory conditions are met.
        if (CheckVictoryConditions())
        {
            return;
        }

        // Increment round.
        round++;
        // Single player games without additional units skip round 0.
        if (round == 0 && !isMultiplayer && scenario.additionalUnits.Count == 0)
        {
            UpdateTruceIndicators();
            round++;
        }

        // Reset UI display counter.
        gc.turnCounterController.Clear();

        int numOfFactions = Enum.GetNames(typeof(Defines.Faction)).Length;

        playerOrder = new List<Defines.Faction>();

        // The first ever player order.
        if (round == 0)
        {
            UpdateTruceIndicators();
            // Randomly decide who goes first, the Americans or the British.
            Defines.Side side = (Defines.Side)UnityEngine.Random.Range(0, 2);
            // Multiplayer ignores the draw and uses mpFirstSide instead.
            if (isMultiplayer)
            {
                side = mpFirstSide;
            }
            List<Defines.Faction> americanList = new List<Defines.Faction>();
            List<Defines.Faction> britishList = new List<Defines.Faction>();
            // Each side's two factions are ordered by their own coin, and in round 0 both factions
            // of a side play one after the other.
            int coin = UnityEngine.Random.Range(0, 2);
            if (coin == 0)
            {
                americanList.Add(Defines.Faction.ContinentalArmy);
                americanList.Add(Defines.Faction.PatriotMilitia);
            }
            else
            {
                americanList.Add(Defines.Faction.PatriotMilitia);
                americanList.Add(Defines.Faction.ContinentalArmy);
            }
            coin = UnityEngine.Random.Range(0, 2);
            if (coin == 0)
            {
                britishList.Add(Defines.Faction.BritishRegulars);
                britishList.Add(Defines.Faction.LoyalistMilitia);
            }
            else
            {
                britishList.Add(Defines.Faction.LoyalistMilitia);
                britishList.Add(Defines.Faction.BritishRegulars);
            }
            // Add the first side's factions, then the other side's.
            if (side == Defines.Side.American)
            {
                playerOrder.AddRange(americanList);
                playerOrder.AddRange(britishList);
            }
            else
            {
                playerOrder.AddRange(britishList);
                playerOrder.AddRange(americanList);
            }
        }
        else
        {
            // Go through all the players, add them to a list and shuffle it.
            for (int i = 0; i < numOfFactions; i++)
            {
                playerOrder.Add((Defines.Faction)i);
            }
            playerOrder.Shuffle();
        }

        // Setup the current phase if this is a new game.
        if (round == 0)
        {
            // Only round 0 opens with AdditionalUnits; every later round opens with
            // Reinforcements.
            currentPhase = Defines.Phase.AdditionalUnits;
        }
        else
        {
            currentPhase = Defines.Phase.Reinforcements;
        }

        // Always start with the very beginning of the playerOrder List.
        playerOrderIndex = 0;

        // Update the round counter.
        gc.roundText.text = "Round: " + round;

        // Set the last index to a default number.
        lastPlayerOrderIndex = -1;

        // Setup the new turn for the first time.
        SetupCurrentPhase(true);
    }

    /// <summary>
    /// Runs the current phase being worked on by the current player.
    /// </summary>
    /// <param name="updatePhase">should it update to the next phase?</param>
    public void SetupCurrentPhase(bool updatePhase)
    {
        Player player = GetCurrentPlayer();

        // Once a multiplayer game has ended, setting up a phase sends the flow back through
        // EndGameRound.
        if (isMultiplayer && mpGameEnded)
        {
            EndGameRound();
            return;
        }

        // When play passes to the other side in multiplayer, the new side is recorded and the turn
        // is sent. No local phase setup happens here.
        if (isMultiplayer && player.side != mpCurrentSide)
        {
            mpCurrentSide = player.side;
            gc.SendMultiplayerTurn(false);
            return;
        }

        // Show the player info panel and disable the end phase button.
        gc.playerInfoPanel.SetActive(true);
        gc.endPhaseButton.interactable = false;

        // Runs only when the faction changes, not when the same faction moves to its next phase.
        // Camera reset, city captures and the faction banner happen once per faction turn.
        if (playerOrderIndex != lastPlayerOrderIndex)
        {
            gc.cameraController.ResetPosition();
            if (scenario.victoryType == Defines.VictoryType.VictoryPoints)
            {
                CheckVictoryPointCapture(GetCurrentPlayer().faction);
            }
            if (!player.isAI)
            {
                gc.factionChangeButton.SetActive(true);
                gc.factionChangeButton.transform.FindChild("FactionNameText").GetComponent<Text>().text =
                    playerOrder[playerOrderIndex].ToString().ToWords();
            }
        }
        lastPlayerOrderIndex = playerOrderIndex;

        // Update the UI to show the current faction.
        gc.factionText.text = playerOrder[playerOrderIndex].ToString().ToWords();
        // Casts the faction to UnitType, so the two enums must share values.
        gc.factionCube.color = GameController.colorByUnitType[(Defines.UnitType)playerOrder[playerOrderIndex]];

        // Update the turn counter to reflect the current Player's turn.
        gc.turnCounterController.SetTurnImage(playerOrderIndex, playerOrder[playerOrderIndex]);
        // phaseImages is indexed by the Phase value.
        gc.phaseImage.sprite = gc.phaseImages[(int)currentPhase];

        // Clear the help text before each phase.
        gc.SetHelpText(string.Empty, string.Empty);

        // Run the selected phase with the current Player.
        phaseLookup[currentPhase].SetupPhase(updatePhase);
    }

    /// <summary>
    /// Gets a reference to the current Player based on the playerOrderIndex
    /// of the current playerOrder.
    /// </summary>
    /// <returns>The Player object.</returns>
    public Player GetCurrentPlayer()
    {
        // Returns null before the first player order exists or when the index is outside it.
        // players is indexed by Faction value.
        if (playerOrder == null)
        {
            return null;
        }
        else if (playerOrderIndex < 0 || playerOrderIndex >= playerOrder.Count)
        {
            return null;
        }

        return players[(int)playerOrder[playerOrderIndex]];
    }

    /// <summary>
    /// A side counts as AI only when both of its factions are AI. Any side other than American is
    /// checked as British.
    /// </summary>
    public bool IsSideAIControlled(Defines.Side side)
    {
        if (side == Defines.Side.American)
        {
            return players[(int)Defines.Faction.ContinentalArmy].isAI && players[(int)Defines.Faction.PatriotMilitia].isAI;
        }
        return players[(int)Defines.Faction.BritishRegulars].isAI && players[(int)Defines.Faction.LoyalistMilitia].isAI;
    }

    /// <summary>
    /// Updates the colony count and stores it in the current game state.
    /// </summary>
    public void UpdateVictoryPoints()
    {
        // In victory-point games, colonyCountValue holds points rather than colonies, and EndGame
        // compares those points.
        gc.toggleColonyViewButtonImage.transform.parent.gameObject.GetComponent<Button>().interactable = false;

        int americanCount = 0;
        int britishCount = 0;

        List<MapArea> mapAreas = gc.GetMapAreas();
        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea m = mapAreas[i];
            if (m.controlledBy == Defines.Side.American)
            {
                americanCount += m.victoryPoints;
            }
            else if (m.controlledBy == Defines.Side.British)
            {
                britishCount += m.victoryPoints;
            }
        }
        colonyCountText[(int)Defines.Side.American].text = americanCount.ToString();
        colonyCountText[(int)Defines.Side.British].text = britishCount.ToString();
        colonyCountValue[(int)Defines.Side.American] = americanCount;
        colonyCountValue[(int)Defines.Side.British] = britishCount;
    }

    /// <summary>
    /// Checks to see if a captured city should be reverted back to neutral.
    /// </summary>
    public void CheckVictoryPointNeutral()
    {
        List<MapArea> mapAreas = gc.GetMapAreas();
        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea m = mapAreas[i];
            // A non-neutral city reverts to Neutral when it is empty, or when only the opposing
            // side has units there. It stays held if the holder has units, or if the units present
            // belong to neither side. A city taken by the enemy goes Neutral first, then
            // CheckVictoryPointCapture can give it to the occupier.
            if (m.victoryPoints > 0 && m.controlledBy != Defines.Side.Neutral)
            {
                if (m.mapUnits.Count > 0)
                {
                    if (m.GetUnitTypeCount(m.controlledBy) > 0)
                    {
                        continue;
                    }
                    else if (m.GetUnitTypeCount((m.controlledBy == Defines.Side.American) ?
                                Defines.Side.British :
                                Defines.Side.American) <= 0)
                    {
                        continue;
                    }
                }
                m.controlledBy = Defines.Side.Neutral;
            }
        }
        // Update User Interface to reflect changes.
        UpdateVictoryPoints();
    }

    /// <summary>
    /// Checks to see if any cities were captured.
    /// </summary>
    public void CheckVictoryPointCapture(Defines.Faction faction)
    {
        List<MapArea> mapAreas = gc.GetMapAreas();
        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea m = mapAreas[i];
            // Only neutral cities can be captured. The faction's own unit type must be present.
            // Every victory-point area needs an entry in flagByMapArea, or the indexer throws.
            if (m.victoryPoints > 0 && m.controlledBy == Defines.Side.Neutral)
            {
                if (m.GetUnitTypeCount((Defines.UnitType)faction) > 0)
                {
                    Defines.Side newSide = GameController.sideByFaction[faction];
                    m.controlledBy = newSide;
                    Debug.Log("Setting flag for -> " + m);
                    flagByMapArea[m].SetSide(newSide);
                }
            }
        }
        // Update User Interface to reflect changes.
        UpdateVictoryPoints();
    }

    /// <summary>
    /// Colony totals are rebuilt from scratch on each call.
    /// </summary>
    public void UpdateColonyControl()
    {
        int americanCount = 0;
        int britishCount = 0;

        List<MapArea> mapAreas = gc.GetMapAreas();

        for (int c = 0; c < Enum.GetNames(typeof(Defines.Colony)).Length; c++)
        {
            Defines.Colony colony = (Defines.Colony)c;
            // Colonies without ColonyData keep their previous control value and are left out of
            // both totals.
            if (!gc.colonyData.ContainsKey(colony))
            {
                continue;
            }
            // Expected counts when all map areas in colony are added.
            int expectedAmericanCount = 0;
            int expectedBritishCount = 0;

            for (int i = 0; i < mapAreas.Count; i++)
            {
                MapArea m = mapAreas[i];
                if (m.colony == colony)
                {
                    int americanUnitCount = 0;
                    // French units count for the Americans, and Hessians for the British.
                    americanUnitCount += m.GetUnitTypeCount(Defines.UnitType.ContinentalArmy);
                    americanUnitCount += m.GetUnitTypeCount(Defines.UnitType.PatriotMilitia);
                    americanUnitCount += m.GetUnitTypeCount(Defines.UnitType.French);

                    int britishUnitCount = 0;
                    britishUnitCount += m.GetUnitTypeCount(Defines.UnitType.BritishRegulars);
                    britishUnitCount += m.GetUnitTypeCount(Defines.UnitType.LoyalistMilitia);
                    britishUnitCount += m.GetUnitTypeCount(Defines.UnitType.Hessians);

                    int natUnitCount = 0;
                    natUnitCount += m.GetUnitTypeCount(Defines.UnitType.NativeAmericans);

                    expectedAmericanCount += americanUnitCount;
                    expectedBritishCount += britishUnitCount;

                    // Nat Americans are neutral so colonies they
                    // occupy are unable to be claimed.
                    if (natUnitCount > 0 && britishUnitCount == 0 && americanUnitCount == 0)
                    {
                        expectedAmericanCount = 0;
                        expectedBritishCount = 0;
                        break;
                    }
                }
            }

            // A colony is held only when exactly one side has units anywhere in it. For example, 3
            // American and 0 British gives American; 3 and 1 gives Neutral.
            if (expectedBritishCount == 0 && expectedAmericanCount > 0)
            {
                // Americans were the only side with units in the colony
                // during this turn and so control it.
                colonyControl[colony] = Defines.Side.American;
                if (flagByColony.ContainsKey(colony))
                {
                    flagByColony[colony].SetSide(Defines.Side.American);
                }
                americanCount++;
            }
            else if (expectedBritishCount > 0 && expectedAmericanCount == 0)
            {
                // British were the only side with units in the colony
                // during this turn and so control it.
                colonyControl[colony] = Defines.Side.British;
                if (flagByColony.ContainsKey(colony))
                {
                    flagByColony[colony].SetSide(Defines.Side.British);
                }
                britishCount++;
            }
            else
            {
                // Either neutrals or both sides were present during the turn
                // so no one controls this colony this turn.
                colonyControl[colony] = Defines.Side.Neutral;
                if (flagByColony.ContainsKey(colony))
                {
                    flagByColony[colony].SetSide(Defines.Side.Neutral);
                }
            }
        }
        // Update the UI to show the colony counts.
        colonyCountText[(int)Defines.Side.American].text = americanCount.ToString();
        colonyCountText[(int)Defines.Side.British].text = britishCount.ToString();
        colonyCountValue[(int)Defines.Side.American] = americanCount;
        colonyCountValue[(int)Defines.Side.British] = britishCount;
    }

    /// <summary>
    /// Checks to see if victory conditions have been met based on the scenario definitions.
    /// </summary>
    public bool CheckVictoryConditions()
    {
        bool endGame = false;

        // Reaching gameMaxTurn ends every game, whatever gameEndType is.
        if (round >= scenario.gameMaxTurn)
        {
            endGame = true;
        }
        else if (scenario.gameEndType == Defines.GameEndType.Fixed)
        {
            // A fixed game ends only on the exact end turn.
            if (round == scenario.gameEndTurn)
            {
                endGame = true;
            }
        }
        else if (scenario.gameEndType == Defines.GameEndType.Variable)
        {
            // A variable game can end from gameEndTurn onward, once both factions of one side have
            // played a truce card.
            if (round >= scenario.gameEndTurn)
            {
                int americanTruceCount = 0;
                int britishTruceCount = 0;
                endGame = false;
                for (int i = 0; i < players.Length; i++)
                {
                    Player p = players[i];

                    if (p.truceCardPlayed)
                    {
                        if (p.side == Defines.Side.American)
                        {
                            americanTruceCount++;
                        }
                        else if (p.side == Defines.Side.British)
                        {
                            britishTruceCount++;
                        }
                    }
                    // Both truce cards of a side played so end the game.
                    if (americanTruceCount >= 2 || britishTruceCount >= 2)
                    {
                        endGame = true;
                    }
                }
            }
        }
        if (endGame) EndGame();
        return endGame;
    }

    /// <summary>
    /// When the game is over, display the final results and let the user see the board.
    /// </summary>
    public void EndGame()
    {
        // Disable the UI so the user cannot alter the game outside of
        // the camera controls.
        gc.endPhaseButton.interactable = false;
        gc.endPhaseButtonGlow.SetActive(false);

        gc.UndoEnabled(false);

        // Turn is handed to the other side, and mpGameEnded is set before the turn is sent, so the
        // receiver sees the game as over.
        mpCurrentSide = (mpCurrentSide == Defines.Side.American) ? Defines.Side.British : Defines.Side.American;
        mpGameEnded = true;

        if (isMultiplayer) gc.SendMultiplayerTurn(true);

        gc.playerInfoPanel.SetActive(false);
        GameObject gameOverPanel = gc.gameOverPanel;
        gameOverPanel.GetComponent<GameOverPanelController>().Init(this);
        gameOverPanel.SetActive(true);

        int americanColoniesCount = colonyCountValue[(int)Defines.Side.American];
        int britishColoniesCount = colonyCountValue[(int)Defines.Side.British];

        // The result is recorded with the final counts from colonyCountValue.
        AddEvent(new GameResultEvent(Defines.Faction.ContinentalArmy, americanColoniesCount, britishColoniesCount));

        bool wonAsAmerican = false;
        bool wonAsBritish = false;

        // Higher count wins. A tie leaves both flags false, so no achievement is unlocked.
        if (americanColoniesCount > britishColoniesCount)
        {
            wonAsAmerican = true;
        }
        else if (britishColoniesCount > americanColoniesCount)
        {
            wonAsBritish = true;
        }

        if (isMultiplayer)
        {
            if (gc.newGameParams.mpSide == Defines.Side.American)
            {
                if (wonAsAmerican) AchievementManager.Unlock(AchievementManager.multiplayerWin);
            }
            else
            {
                if (wonAsBritish) AchievementManager.Unlock(AchievementManager.multiplayerWin);
            }
        }
        else
        {
            // Uses the side of the first human player found.
            Defines.Side? playerSide = null;
            for (int i = 0; i < players.Length; i++)
            {
                if (!players[i].isAI)
                {
                    playerSide = players[i].side;
                    break;
                }
            }

            if (playerSide != null)
            {
                // Only this exact scenario name can unlock side achievements, and only when no
                // human played on the losing side.
                if (scenario.name == "1775 Campaign Scenario")
                {
                    if (wonAsAmerican)
                    {
                        if (playerSide == Defines.Side.American)
                        {
                            bool noHumanOpponent = true;
                            for (int i = 0; i < players.Length; i++)
                            {
                                Player player = players[i];
                                if (player.side == Defines.Side.British && player.isAI == false)
                                {
                                    noHumanOpponent = false;
                                    break;
                                }
                            }
                            if (noHumanOpponent)
                            {
                                AchievementManager.Unlock(AchievementManager.americanWin);
                            }
                        }
                    }
                    else if (wonAsBritish)
                    {
                        if (playerSide == Defines.Side.British)
                        {
                            bool noHumanOpponent = true;
                            for (int i = 0; i < players.Length; i++)
                            {
                                Player player = players[i];
                                if (player.side == Defines.Side.American && player.isAI == false)
                                {
                                    noHumanOpponent = false;
                                    break;
                                }
                            }
                            if (noHumanOpponent)
                            {
                                AchievementManager.Unlock(AchievementManager.britishWin);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Update the status effect icons for the current turn within the main UI.
    /// </summary>
    public void UpdateStatusEffects()
    {
        // Out with the old...
        for (int i = 0; i < gc.statusEffectPanel.transform.childCount; i++)
        {
            // Destroy is deferred until the end of the frame, so the children stay in place while
            // this index loop runs.
            UnityEngine.Object.Destroy(gc.statusEffectPanel.transform.GetChild(i).gameObject);
        }

        // In with the new!
        for (int i = 0; i < activeStatusEffects.Count; i++)
        {
            GameObject newStatusEffect = Utils.Instantiate2D((GameObject)Resources.Load("Prefabs/UI/StatusEffect"), gc.statusEffectPanel);
            int index = (int)activeStatusEffects[i];

            StatusEffectController sec = newStatusEffect.GetComponentInChildren<StatusEffectController>();
            sec.nameText.text = StatusEffectController.statusEffectName[index];
            sec.infoText.text = StatusEffectController.statusEffectInfo[index];

            // Icon textures are loaded by the effect's integer value. Name and info arrays are
            // indexed the same way.
            Texture2D tex = (Texture2D)Resources.Load("Textures/StatusEffects/" + (int)activeStatusEffects[i]);
            sec.iconImage.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }

    public void AddEvent(BaseEvent theEvent)
    {
        events.Add(theEvent);
        // The history panel is rebuilt only while it is visible.
        if (gc.eventHistoryPanel.activeSelf) gc.RefreshEventHistoryPanel();
    }

    public void RemoveEvent(BaseEvent theEvent)
    {
        events.Remove(theEvent);
        if (gc.eventHistoryPanel.activeSelf) gc.RefreshEventHistoryPanel();
    }

    public void RemoveEvents(int count)
    {
        // Removes the last count events. A count of 0 changes nothing, and a count larger than the
        // list throws.
        events.RemoveRange(events.Count - count, count);
        if (gc.eventHistoryPanel.activeSelf) gc.RefreshEventHistoryPanel();
    }

    /// <summary>
    /// Here "controlled" means the side has units in the city now, not the area's controlledBy
    /// value.
    /// </summary>
    public List<MapArea> GetControlledCityList(Defines.Side side)
    {
        List<MapArea> allMapAreas = gc.GetMapAreas();
        List<MapArea> controlledCities = new List<MapArea>();    // The list to return.

        // Iterate through every map area.
        for (int i = 0; i < allMapAreas.Count; i++)
        {
            MapArea m = allMapAreas[i];
            if (m.hasCity && m.GetUnitTypeCount(side) > 0)
            {
                controlledCities.Add(m);
            }
        }
        return controlledCities;
    }

    /// <summary>
    /// Updates the UI to reflect which player.Factions have played the truce card.
    /// </summary>
    public void UpdateTruceIndicators()
    {
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].truceCardPlayed)
            {
                // Indicators are indexed by Faction value.
                gc.truceIndicators[(int)players[i].faction].SetActive(true);
            }
            else
            {
                gc.truceIndicators[(int)players[i].faction].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the regulars' or Continental player's AI if that player is AI. Otherwise it returns
    /// the militia player's ai field without checking isAI. Any side other than British is treated
    /// as American.
    /// </summary>
    public BaseAI GetAIBySide(Defines.Side side)
    {
        if (side == Defines.Side.British)
        {
            if (players[(int)Defines.Faction.BritishRegulars].isAI)
            {
                return players[(int)Defines.Faction.BritishRegulars].ai;
            }
            else
            {
                return players[(int)Defines.Faction.LoyalistMilitia].ai;
            }
        }
        else
        {
            if (players[(int)Defines.Faction.ContinentalArmy].isAI)
            {
                return players[(int)Defines.Faction.ContinentalArmy].ai;
            }
            else
            {
                return players[(int)Defines.Faction.PatriotMilitia].ai;
            }
        }
    }

    /// <summary>
    /// Same test as IsSideAIControlled, except that here a side other than British is checked as
    /// American.
    /// </summary>
    public bool IsSideFullyAIControlled(Defines.Side side)
    {
        if (side == Defines.Side.British)
        {
            return players[(int)Defines.Faction.BritishRegulars].isAI && players[(int)Defines.Faction.LoyalistMilitia].isAI;
        }
        else
        {
            return players[(int)Defines.Faction.ContinentalArmy].isAI && players[(int)Defines.Faction.PatriotMilitia].isAI;
        }
    }
}
