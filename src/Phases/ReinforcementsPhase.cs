/*
 * Runs the reinforcements phase of a turn for the current player. SetupPhase takes the faction's
 * scenario reinforcement count and all of its fled units out of the shared reinforcement and Fled
 * pools into counters, works out which map areas may receive them, and for a human player saves
 * the game before anything changes. UpdatePhase then acts as the dispatcher: it is re-run after
 * every click, card use, cancel and undo, and it reads the stage field to set help text,
 * highlights and buttons, or to start the AI coroutine. Clicks place one unit at a time, spawn
 * cards step through spawnUnitList, and the redistribute card cycles through the create-army and
 * move-army stages. One-step undo rests on undoType and the three parallel last* lists, and
 * EndPhase returns anything unplaced to its pool before the movement phase starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReinforcementsPhase : BasePhase
{
    /// <summary>
    /// Units still to place from the reinforcement pool. SetupPhase has already removed them from
    /// that pool, so EndPhase adds back whatever is left here.
    /// </summary>
    public int reinforcementsToPlace = 0;
    /// <summary>
    /// Starting value of reinforcementsToPlace after it is capped by what the pool holds. It is
    /// saved and loaded together with the running counter.
    /// </summary>
    public int totalReinforcements = 0;
    /// <summary>
    /// Fled units still to place. SetupPhase pulls every fled unit of the faction out of the Fled
    /// area into this counter, and EndPhase puts any remainder back.
    /// </summary>
    public int fledUnitsToPlace = 0;
    public int totalFledUnits = 0;
    public bool mapAreasHighlighted = false;
    /// <summary>
    /// Drives UpdatePhase, OnMapAreaClick and OnCancel. Each stage decides what a click means and
    /// which highlights and buttons are shown.
    /// </summary>
    public Defines.ReinforcementsPhaseStage stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
    /// <summary>
    /// Card whose rules the Spawn stage and Undo read. Those paths dereference it without a null
    /// check, so it must be set whenever the stage is Spawn or undoType is SpawnPlacement or
    /// CardUsed.
    /// </summary>
    public Card eventCard = null;
    /// <summary>
    /// Pending spawn entries for the Spawn stage. OnMapAreaClick decrements their counts in place
    /// and advances spawnUnitListIndex past the ones that are used up.
    /// </summary>
    public List<UnitSpawn> spawnUnitList = new List<UnitSpawn>();
    public int spawnUnitListIndex = 0;
    /// <summary>
    /// Null while the player is choosing an area in RedistributeCreateArmy. Once it is set,
    /// UpdatePhase opens the army dialog for that area instead of highlighting areas.
    /// </summary>
    public MapArea selectedMapArea = null;
    /// <summary>
    /// Army built from the create-army panel. It is moved during RedistributeMoveArmy and cleared
    /// after the move or on cancel.
    /// </summary>
    public Army currentArmy = null;

    /// <summary>
    /// Tells Undo which of the four kinds of last action to reverse.
    /// </summary>
    public enum ReinforcementsUndoType
    {
        ReinforcementPlace,
        FledPlace,
        SpawnPlacement,
        CardUsed
    }

    //used by LoadGame
    private List<MapArea> validReinforcementMapAreaList = new List<MapArea>();
    /// <summary>
    /// Copied from the matching scenario entry. When false, SetupPhase loosens the control test for
    /// the named spawn areas.
    /// </summary>
    private bool requiresControl = true;

    /// <summary>
    /// Targets for the AI to choose from. In the PlaceReinforcements stage only the AI gets a copy,
    /// while a human sees highlights instead. In the Spawn stage it is rebuilt for both kinds of
    /// player.
    /// </summary>
    public List<MapArea> validPlacementList = new List<MapArea>();
    /// <summary>
    /// Filled only for AI players; a human picks among highlighted areas instead. It is rebuilt by
    /// both redistribute highlighting methods.
    /// </summary>
    public List<MapArea> validRedistributeMapAreaList = new List<MapArea>();

    //used by Undo
    public List<MapArea> lastPlacementMapArea = new List<MapArea>();
    /// <summary>
    /// Kept index-aligned with lastPlacementMapArea and lastUnitPlacedEvent. Undo removes entry i
    /// from area i and withdraws event i, so all three must grow together.
    /// </summary>
    public List<MapUnit> lastMapUnitPlaced = new List<MapUnit>();
    public List<UnitPlacedEvent> lastUnitPlacedEvent = new List<UnitPlacedEvent>();
    /// <summary>
    /// Null means there is nothing to undo. It is set by each click or card use and cleared when a
    /// redistribute move starts.
    /// </summary>
    public ReinforcementsUndoType? undoType = null;
    /// <summary>
    /// Number of extra events that Undo removes, beyond the card-use event, when reversing a Spawn
    /// card.
    /// </summary>
    public int undoEventCount = 0;
    /// <summary>
    /// Value of spawnUnitListIndex just before the last spawn click. Undo compares it with the
    /// current index to tell whether that click advanced the cursor.
    /// </summary>
    public int lastSpawnIndex = -1;
    /// <summary>
    /// Per unit type, the number of fled units a spawn card added. Undo of that card returns
    /// exactly this many to the Fled area.
    /// </summary>
    public Dictionary<Defines.UnitType, int> spawnUndoFledAdded = new Dictionary<Defines.UnitType, int>();

    /// <summary>
    /// Set when a Redistribute card is used. It makes OnCancel record net unit changes as
    /// RedistributeEvents when the player finishes.
    /// </summary>
    private bool isRedistributing = false;

    /// <summary>
    /// Unit objects handed back by redistribute movements. They stay alive until EndPhase destroys
    /// them.
    /// </summary>
    List<GameObject> movedUnitsToRemove = new List<GameObject>();

    public override void Init(GameState gameState)
    {
        base.Init(gameState);
    }

    /// <summary>
    /// Resets the phase for the current player and reserves that player's units. With updatePhase
    /// false, the caller must call UpdatePhase itself before the board shows the new state.
    /// </summary>
    public override void SetupPhase(bool updatePhase)
    {
        gc.endPhaseButtonGlow.SetActive(false);
        // Unit objects left over from a previous phase run are forgotten here rather than
        // destroyed.
        movedUnitsToRemove.Clear();

        Player player = gs.GetCurrentPlayer();

        mapAreasHighlighted = false;

        stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;

        // Effects are cleared first and then recomputed, so none carry over from the previous
        // player's turn.
        gs.activeStatusEffects.Clear ();
        gs.UpdateStatusEffects ();

        if (!player.isAI)
        {
            gs.GetCurrentPlayer().ShowCards();
        }

        // If no scenario entry matches the current faction, this list stays empty and a human is
        // told there are no valid locations.
        validReinforcementMapAreaList.Clear();

        // Only the first scenario entry for the current faction is used; the break below stops the
        // search.
        for (int x = 0; x < gs.scenario.reinforcements.Count; x++)
        {
            if (gs.scenario.reinforcements[x].faction == gs.playerOrder[gs.playerOrderIndex])
            {
                reinforcementsToPlace = gs.scenario.reinforcements[x].count;
                requiresControl = gs.scenario.reinforcements[x].requiresControl;

                List<string> spawnAreaList = gs.scenario.reinforcements[x].validSpawnMapAreas;
                // A non-empty list of named areas restricts placement to those areas. An empty
                // list falls back to every city in a colony the player controls.
                if (spawnAreaList.Count > 0)
                {
                    for (int i = 0; i < spawnAreaList.Count; i++)
                    {
                        MapArea mapArea = gc.GetMapArea(spawnAreaList[i]);

                        // The empty branch accepts the area as it is. With control not required,
                        // an area holding none of the player's side's units is accepted whoever
                        // controls it. Every other area is accepted only if the player's side
                        // controls it. For example, with requiresControl false, an area controlled
                        // by the other side is accepted when it holds 0 of the player's units but
                        // skipped when it holds 2.
                        if (!requiresControl && mapArea.GetUnitTypeCount(player.side == Defines.Side.American ? Defines.Side.American : Defines.Side.British) == 0)
                        {
                        }
                        else if (mapArea.controlledBy != player.side)
                        {
                            continue;
                        }

                        validReinforcementMapAreaList.Add(mapArea);
                    }
                }
                else
                {
                    // Only used areas that have a city and sit in a colony controlled by the
                    // player's side qualify.
                    List<MapArea> mapAreaList = gc.GetMapAreas();
                    for (int i = 0; i < mapAreaList.Count; i++)
                    {
                        if (mapAreaList[i].isUsed)
                        {
                            if (mapAreaList[i].hasCity && gs.colonyControl[mapAreaList[i].colony] == player.side)
                            {
                                validReinforcementMapAreaList.Add(mapAreaList[i]);
                            }
                        }
                    }
                }

                break;
            }
        }

        // The current faction value is cast to a unit type to count that faction's units in the
        // pool.
        int reinforcementsAvailable = gc.reinforcements.GetUnitTypeCount((Defines.UnitType)gs.playerOrder[gs.playerOrderIndex]);
        // Caps the scenario count by what the pool actually holds. For example, a scenario count
        // of 5 with 3 in the pool gives 3 to place.
        if (reinforcementsAvailable < reinforcementsToPlace)
        {
            reinforcementsToPlace = reinforcementsAvailable;
        }

        totalReinforcements = reinforcementsToPlace;

        // The units are reserved up front, so placing a unit only decrements the counter and never
        // touches the pool again. EndPhase gives back what is not placed.
        gc.reinforcements.RemoveMapUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], reinforcementsToPlace));

        fledUnitsToPlace = 0;
        // The Fled area is found by object name. All of the faction's fled units become placeable
        // this phase.
        MapArea fledArea = GameObject.Find("Fled").GetComponent<MapArea>();
        int fledAvailable = fledArea.GetUnitTypeCount((Defines.UnitType)gs.playerOrder[gs.playerOrderIndex]);
        if (fledAvailable > 0)
        {
            fledUnitsToPlace = fledAvailable;

            fledArea.RemoveMapUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], fledAvailable));
        }
        totalFledUnits = fledUnitsToPlace;

        if (player.isAI)
        {
            // Called after both counters are final, so the AI sees the real numbers.
            player.ai.InitReinforcementsPhase();
        }

        spawnUnitList = new List<UnitSpawn>();

        //save state before we start making changes
        if (!player.isAI)
        {
            // Saves into slot 0 after the units are reserved, but only for human players.
            gc.saveGameController.Save(0, true);
        }

        // Undo stays off until the first placement or card use gives it something to reverse.
        gc.UndoEnabled(false);
        lastPlacementMapArea.Clear();

        if (updatePhase)
        {
            UpdatePhase();
        }
    }

    /// <summary>
    /// Rebuilds the screen for the current stage and, for AI players, restarts the AI coroutine.
    /// Nearly every handler in this class ends by calling it, so it must remain safe to re-run.
    /// </summary>
    public override void UpdatePhase()
    {
        gc.UpdateMapControlColors();

        Player player = gs.GetCurrentPlayer();

        // Save and ally cards are enabled first and then switched off again for the AI, so only
        // human turns can use them.
        gc.SaveEnabled(true);
        gc.AllyCardsEnabled(true);

        if (player.isAI)
        {
            gc.SetHelpText("Computer is playing...");

            gc.SaveEnabled(false);
            gc.AllyCardsEnabled(false);
        }
        else
        {
            TutorialController.Instance.Show(Tutorial.TutorialFlags.PlaceReinforcements);
        }

        if (!player.isAI)
        {
            // Refreshes which cards in hand are playable; OnCardUse accepts only highlighted
            // cards.
            HighlightValidCards();
        }

        if (stage == Defines.ReinforcementsPhaseStage.PlaceReinforcements)
        {
            if (!player.isAI)
            {
                player.ShowCards();
            }

            // Nothing is left to place. The AI simply continues its coroutine, while a human gets
            // round-based tutorials and an active end-phase button.
            if (reinforcementsToPlace == 0 && fledUnitsToPlace == 0)
            {
                MapArea.ClearAllHighlights();

                if (player.isAI)
                {
                    StartCoroutine(player.ai.ProcessReinforcementsPhase());
                }
                else
                {
                    // The thresholds add up: in round 3 or later, the victory-type, manual and
                    // ally-card tutorials are all requested.
                    if (gs.round >= 1)
                    {
                        if (gs.scenario.victoryType == Defines.VictoryType.ColonyControl)
                        {
                            TutorialController.Instance.Show(Tutorial.TutorialFlags.VictoryTypeColonyControl);
                        }
                        else if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints)
                        {
                            TutorialController.Instance.Show(Tutorial.TutorialFlags.VictoryTypeVictoryPoints);
                        }
                    }

                    if (gs.round >= 2)
                    {
                        TutorialController.Instance.Show(Tutorial.TutorialFlags.GameManual);
                    }
                    if (gs.round >= 3)
                    {
                        TutorialController.Instance.Show(Tutorial.TutorialFlags.AllyCards);
                    }

                    gc.SetHelpText("All reinforcements and fled units placed");
                    TutorialController.Instance.Show(Tutorial.TutorialFlags.EndTurn);

                    gc.endPhaseButton.interactable = true;
                    gc.endPhaseButtonGlow.SetActive(true);
                }
                return;
            }

            if (!player.isAI)
            {
                // For example, 2 reinforcements and 1 fled unit show as "3 units available. (2
                // reinforcements, 1 fled units)".
                int totalToPlace = reinforcementsToPlace + fledUnitsToPlace;
                if (totalToPlace > 0)
                {
                    gc.SetHelpText(totalToPlace + " units available. (" + reinforcementsToPlace + " reinforcements, " + fledUnitsToPlace + " fled units)", "Place reinforcement in any controlled area highlighted green.");
                }
            }

            MapArea.ClearAllHighlights();

            validPlacementList.Clear();


            // The AI gets the list to choose from, while a human gets the same areas highlighted
            // as clickable.
            if (player.isAI)
            {
                validPlacementList.AddRange(validReinforcementMapAreaList);
            }
            else
            {
                for (int i = 0; i < validReinforcementMapAreaList.Count; i++)
                {
                    validReinforcementMapAreaList[i].SetHighlighted(true, gc.mapColorSelectable, true);
                }
            }

            // A human with units but no valid area can still end the phase; the unplaced units go
            // back to their pools in EndPhase.
            if (!player.isAI && validReinforcementMapAreaList.Count <= 0)
            {
                gc.SetHelpText("No valid locations to add reinforcements");
                gc.endPhaseButton.interactable = true;
                gc.endPhaseButtonGlow.SetActive(true);
            }

            mapAreasHighlighted = true;

            if (player.isAI)
            {
                StartCoroutine(player.ai.ProcessReinforcementsPhase());
            }
        }
        else if (stage == Defines.ReinforcementsPhaseStage.Spawn)
        {
            if (!player.isAI)
            {
                gc.endPhaseButton.interactable = false;
                gc.endPhaseButtonGlow.SetActive(false);
                // With this card flag, the whole entry goes to one city in a single click. Without
                // it, units are placed one per click.
                if (eventCard.allowAnyOccupiedCity)
                {
                    gc.SetHelpText("Add " + spawnUnitList[spawnUnitListIndex].mapUnit.count + " " + spawnUnitList[spawnUnitListIndex].mapUnit.type.ToString().ToWords() + " reinforcements to any one City");
                }
                else
                {
                    gc.SetHelpText("Add " + spawnUnitList[spawnUnitListIndex].mapUnit.count + " " + spawnUnitList[spawnUnitListIndex].mapUnit.type.ToString().ToWords() + " reinforcements");
                }
            }

            // Rebuilds validPlacementList and the highlights from the card's rules on every
            // refresh.
            UpdateValidEventCardPlacements(eventCard);

            if (!player.isAI && validPlacementList.Count <= 0)
            {
                gc.SetHelpText("No valid locations to add reinforcements");
                gc.endPhaseButton.interactable = true;
                gc.endPhaseButtonGlow.SetActive(true);
            }

            if (player.isAI)
            {
                StartCoroutine(player.ai.ProcessReinforcementsPhase());
            }
        }
        else if (stage == Defines.ReinforcementsPhaseStage.RedistributeMoveArmy)
        {
            gc.ShowCurrentArmyPanel(currentArmy);

            if (!player.isAI)
            {
                player.HideCards();
                HighlightMoveArmyMapAreas();
                gc.HideCancelButton();
                gc.SetHelpText("Select redistribution destination");
            }
            else
            {
                // In the redistribute stages, the AI is looked up by side rather than through
                // player.ai.
                StartCoroutine(gs.GetAIBySide(player.side).ProcessReinforcementsPhase());
            }
        }
        else if (stage == Defines.ReinforcementsPhaseStage.RedistributeCreateArmy)
        {
            // This stage has two steps: first choose a source area, then choose units in the
            // dialog once selectedMapArea is set.
            if (selectedMapArea == null)
            {
                HighlightRedistributeCreateMapAreas(gc.mapColorSelectable);

                if (!player.isAI)
                {
                    player.HideCards();
                    gc.ShowCancelButton("Cancel");
                    gc.SetHelpText("Select a map area to redistribute units");

                    gc.endPhaseButton.interactable = false;
                    gc.endPhaseButtonGlow.SetActive(false);
                }
                else
                {
                    StartCoroutine(gs.GetAIBySide(player.side).ProcessReinforcementsPhase());
                }
            }
            else
            {
                if (!player.isAI)
                {
                    MapArea.ClearAllHighlights();

                    player.HideCards();
                    gc.ShowCancelButton("Cancel");
                    gc.SetHelpText("Select units to redistribute");

                    gc.endPhaseButton.interactable = false;
                    gc.endPhaseButtonGlow.SetActive(false);

                    // The dialog's result arrives through CreateArmy, which moves the stage on to
                    // RedistributeMoveArmy.
                    gc.ShowArmyCreateDialog(selectedMapArea, 0);
                }
                else
                {
                    StartCoroutine(gs.GetAIBySide(player.side).ProcessReinforcementsPhase());
                }
            }
        }
    }

    /// <summary>
    /// Collects the used city areas where the given card's units may go. The parameter hides the
    /// field of the same name. The rules are tried in order: a card allowing any occupied city
    /// accepts a city holding the player's units. Otherwise, in a colony-control scenario, a city
    /// in a colony the player controls qualifies, and in a victory-points scenario, a city holding
    /// the player's units qualifies. Any other victory type accepts nothing, unless the card allows
    /// any occupied city.
    /// </summary>
    public void UpdateValidEventCardPlacements(Card eventCard)
    {
        Player player = gs.GetCurrentPlayer();
        validPlacementList.Clear();

        MapArea.ClearAllHighlights();
        List<MapArea> mapAreaList = gc.GetMapAreas();
        foreach(MapArea mapArea in mapAreaList)
        {
            if (mapArea.isUsed)
            {
                if (mapArea.hasCity)
                {
                    if (eventCard != null && eventCard.allowAnyOccupiedCity)
                    {
                        if (mapArea.GetUnitTypeCount(player.side) > 0)
                        {
                            validPlacementList.Add(mapArea);
                            if (!player.isAI)
                            {
                                mapArea.SetHighlighted(true, gc.mapColorSelectable, true);
                            }
                        }
                    }
                    else if (gs.scenario.victoryType == Defines.VictoryType.ColonyControl && gs.colonyControl[mapArea.colony] == player.side)
                    {
                        validPlacementList.Add(mapArea);
                        if (!player.isAI)
                        {
                            mapArea.SetHighlighted(true, gc.mapColorSelectable, true);
                        }
                    }
                    else if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints && mapArea.GetUnitTypeCount(player.side) > 0)
                    {
                        validPlacementList.Add(mapArea);
                        if (!player.isAI)
                        {
                            mapArea.SetHighlighted(true, gc.mapColorSelectable, true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unhighlights every card in hand and then re-highlights only those belonging to the
    /// Reinforcements phase, and only during the PlaceReinforcements stage. Cards therefore cannot
    /// be played mid-spawn or mid-redistribute.
    /// </summary>
    public void HighlightValidCards()
    {
        Player player = gs.GetCurrentPlayer();

        for (int j = 0; j < player.activeCardObjects.Count; j++)
        {
            CardController cardController = player.activeCardObjects[j].GetComponent<CardController>();
            Card card = cardController.card;

            cardController.Highlight(false);
            if (card.phase == Defines.Phase.Reinforcements)
            {
                if (stage == Defines.ReinforcementsPhaseStage.PlaceReinforcements)
                {
                    cardController.Highlight(true);
                }
            }
        }

        player.UpdateCards();
    }

    /// <summary>
    /// Marks source areas for a redistribute move. An area qualifies when the player's side
    /// controls its colony, the area holds units of the current faction, and some area in that
    /// colony holds units of player.faction. The inner search stops at the first positive count. AI
    /// players get the list, while humans get highlights in the given color.
    /// </summary>
    public void HighlightRedistributeCreateMapAreas(Color color)
    {
        Player player = gs.GetCurrentPlayer();

        MapArea.ClearAllHighlights();

        validRedistributeMapAreaList.Clear();

        List<MapArea> mapAreaList = gc.GetMapAreas();
        foreach (MapArea mapArea in mapAreaList)
        {
            if (gs.colonyControl[mapArea.colony] == player.side && mapArea.GetUnitTypeCount((Defines.UnitType)gs.playerOrder[gs.playerOrderIndex]) > 0)
            {
                int testUnits = 0;
                foreach (MapArea testArea in mapAreaList)
                {
                    if (testArea.colony == mapArea.colony)
                    {
                        testUnits += testArea.GetUnitTypeCount((Defines.UnitType)player.faction);
                        if (testUnits > 0)
                        {
                            break;
                        }
                    }
                }

                if (testUnits > 0)
                {
                    if (player.isAI)
                    {
                        validRedistributeMapAreaList.Add(mapArea);
                    }
                    else
                    {
                        mapArea.SetHighlighted(true, color, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Takes the army chosen in the panel for selectedMapArea and clears the selection. It then
    /// switches to the move step, where UpdatePhase highlights the destinations.
    /// </summary>
    public override void CreateArmy()
    {
        currentArmy = gc.CreateArmyFromPanel(selectedMapArea);

        gc.createArmyPanel.gameObject.SetActive(false);
        selectedMapArea = null;
        stage = Defines.ReinforcementsPhaseStage.RedistributeMoveArmy;

        UpdatePhase();
    }

    /// <summary>
    /// Destinations are every other area in the same colony as the army's source. A human also sees
    /// the source marked in the selected color.
    /// </summary>
    public void HighlightMoveArmyMapAreas()
    {
        Player player = gs.GetCurrentPlayer();

        validRedistributeMapAreaList.Clear();

        if (!player.isAI)
        {
            MapArea.ClearAllHighlights();
            currentArmy.sourceMapArea.SetHighlighted(true, gc.mapColorSelected);
        }

        List<MapArea> mapAreaList = gc.GetMapAreas();
        foreach (MapArea mapArea in mapAreaList)
        {
            if (currentArmy.sourceMapArea.colony == mapArea.colony && mapArea != currentArmy.sourceMapArea)
            {
                if (player.isAI)
                {
                    validRedistributeMapAreaList.Add(mapArea);
                }
                else
                {
                    mapArea.SetHighlighted(true, gc.mapColorSelectable, true);
                }
            }
        }
    }

    /// <summary>
    /// Returns unplaced reinforcements and fled units to their pools and destroys the unit objects
    /// left by redistribute moves. It then hands over to the movement phase. For example, 2
    /// unplaced fled units go back to the Fled area.
    /// </summary>
    public override void EndPhase()
    {
        if (fledUnitsToPlace > 0)
        {
            gc.fled.AddMapUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], fledUnitsToPlace));
        }

        if (reinforcementsToPlace > 0)
        {
            gc.reinforcements.AddMapUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], reinforcementsToPlace));
        }

        for (int i = 0; i < movedUnitsToRemove.Count; i++)
        {
            Destroy(movedUnitsToRemove[i]);
        }

        if (spawnUnitList != null)
        {
            spawnUnitList.Clear();
        }
        gc.SetHelpText(string.Empty);

        gs.currentPhase = Defines.Phase.Movement;

        gs.SetupCurrentPhase(true);
    }

    /// <summary>
    /// Places one unit, drawing from reinforcements before fled units. With 2 reinforcements and 1
    /// fled unit, the first two calls use reinforcements and the third uses the fled unit. Index 0
    /// of lastMapUnitPlaced is the unit placed, so that list is expected to be empty on entry.
    /// </summary>
    public void PlaceUnit(MapArea mapArea)
    {
        Player player = gs.GetCurrentPlayer();

        if (reinforcementsToPlace > 0)
        {
            reinforcementsToPlace--;
        }
        else
        {
            // Assumes at least one fled unit remains whenever no reinforcements do.
            fledUnitsToPlace--;
        }

        lastMapUnitPlaced.Add(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));

        mapArea.AddMapUnit(lastMapUnitPlaced[0]);

        lastUnitPlacedEvent.Clear();
        lastUnitPlacedEvent.Add(new UnitPlacedEvent(player.faction, lastMapUnitPlaced[0].type, 1, mapArea));

        // The event is kept in lastUnitPlacedEvent so Undo can withdraw it.
        gs.AddEvent(lastUnitPlacedEvent[0]);
    }

    public override void OnMapAreaClick(MapArea mapArea)
    {
        Player player = gs.GetCurrentPlayer();

        // Undo history is reset to this single placement. The undo type is chosen before PlaceUnit
        // decrements, using the same test PlaceUnit applies.
        if (stage == Defines.ReinforcementsPhaseStage.PlaceReinforcements)
        {
            if (!player.isAI)
            {
                lastPlacementMapArea.Clear();
                lastMapUnitPlaced.Clear();
                lastUnitPlacedEvent.Clear();
                gc.UndoEnabled(true);
                lastPlacementMapArea.Add(mapArea);

                if (reinforcementsToPlace > 0)
                {
                    undoType = ReinforcementsUndoType.ReinforcementPlace;
                }
                else
                {
                    undoType = ReinforcementsUndoType.FledPlace;
                }

                PlaceUnit(mapArea);
                UpdatePhase();
            }
        }
        else if (stage == Defines.ReinforcementsPhaseStage.Spawn && !player.isAI)
        {
            lastPlacementMapArea.Clear();
            lastMapUnitPlaced.Clear();
            lastUnitPlacedEvent.Clear();
            undoType = ReinforcementsUndoType.SpawnPlacement;
            gc.UndoEnabled(true);
            // Recorded before the cursor moves, so Undo can tell whether this click finished an
            // entry.
            lastSpawnIndex = spawnUnitListIndex;
            // Places every remaining entry, in full, into the clicked city. For example, entries
            // of 3 and 2 units starting at index 0 put 5 units in one area, leave the index at 2,
            // and record two undo entries.
            if (eventCard.allowAnyOccupiedCity)
            {
                while (spawnUnitListIndex < spawnUnitList.Count)
                {
                    UnitSpawn spawn = spawnUnitList[spawnUnitListIndex];
                    lastPlacementMapArea.Add(mapArea);


                    MapUnit mapUnit = new MapUnit(spawn.mapUnit.side, spawn.mapUnit.type, spawn.mapUnit.count);
                    // Spawned units come out of the reinforcement pool, and Undo puts them back
                    // there.
                    gc.reinforcements.RemoveMapUnit(mapUnit);
                    mapArea.AddMapUnit(mapUnit);
                    lastMapUnitPlaced.Add(mapUnit);

                    UnitPlacedEvent unitPlaceEvent = new UnitPlacedEvent(player.faction, spawn.mapUnit.type, spawn.mapUnit.count, mapArea);
                    lastUnitPlacedEvent.Add(unitPlaceEvent);
                    gs.AddEvent(unitPlaceEvent);

                    spawnUnitListIndex++;
                }

                // All entries are now used up, so placement of the phase's own units resumes.
                stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
            }
            else
            {
                // Places one unit of the current entry. An entry of 2 takes two clicks, and the
                // cursor advances only when its count reaches 0.
                UnitSpawn spawn = spawnUnitList[spawnUnitListIndex];
                lastPlacementMapArea.Add(mapArea);

                MapUnit mapUnit = new MapUnit(spawn.mapUnit.side, spawn.mapUnit.type, 1);
                gc.reinforcements.RemoveMapUnit(mapUnit);
                mapArea.AddMapUnit(mapUnit);
                lastMapUnitPlaced.Add(mapUnit);

                UnitPlacedEvent unitPlaceEvent = new UnitPlacedEvent(player.faction, spawn.mapUnit.type, 1, mapArea);
                lastUnitPlacedEvent.Add(unitPlaceEvent);
                gs.AddEvent(unitPlaceEvent);

                // Decrements the entry's count in place; Undo restores it when this click is
                // reversed.
                spawn.mapUnit.count--;

                if (spawn.mapUnit.count <= 0)
                {
                    spawnUnitListIndex++;
                    if (spawnUnitListIndex >= spawnUnitList.Count)
                    {
                        stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
                    }
                }
            }

            UpdatePhase();
        }
        else if (stage == Defines.ReinforcementsPhaseStage.RedistributeCreateArmy)
        {
            // Only areas highlighted by HighlightRedistributeCreateMapAreas are accepted as
            // sources.
            if (mapArea.highlighted)
            {
                selectedMapArea = mapArea;
                UpdatePhase();
            }
        }
        else if (stage == Defines.ReinforcementsPhaseStage.RedistributeMoveArmy)
        {
            // The army can only go to a highlighted area other than the selected one. Undo is
            // turned off, because a move cannot be reversed.
            if (mapArea.highlighted && (mapArea != selectedMapArea))
            {
                gc.UndoEnabled(false);
                undoType = null;
                StartCoroutine(MoveRedistributedUnits(mapArea));
            }
        }
    }

    /// <summary>
    /// Sends the army to the target through the shared movement routine and waits for it to finish.
    /// It then adds each unit to the target's units and removes it from the target's moving units.
    /// Afterwards it returns to RedistributeCreateArmy, so more groups can be moved until the
    /// player cancels.
    /// </summary>
    public IEnumerator MoveRedistributedUnits(MapArea targetMapArea)
    {
        Player currentPlayer = gs.GetCurrentPlayer();

        MapArea.ClearAllHighlights();

        currentArmy.targetMapArea = targetMapArea;

        // The callback collects unit objects that are only destroyed at EndPhase.
        yield return StartCoroutine(gc.ProcessMovement(currentPlayer.side, Defines.CardSubType.LandMovement, currentArmy, MoveRedistributedUnitsCallback));

        List<MapUnit> mapUnitList = currentArmy.GetUnits();
        for (int i = 0; i < mapUnitList.Count; i++)
        {
            MapUnit mapUnit = mapUnitList[i];
            currentArmy.targetMapArea.AddMapUnit(mapUnit);
            currentArmy.targetMapArea.RemoveMovingUnit(mapUnit);
        }

        currentArmy = null;

        if (!currentPlayer.isAI)
        {
            gc.HideCancelButton();
            gc.currentArmyPanel.SetActive(false);
        }

        stage = Defines.ReinforcementsPhaseStage.RedistributeCreateArmy;

        UpdatePhase();
    }

    /// <summary>
    /// Appends to the field rather than replacing it, so several moves in one phase accumulate.
    /// </summary>
    public void MoveRedistributedUnitsCallback(List<GameObject> movedUnitsToRemove)
    {
        this.movedUnitsToRemove.AddRange(movedUnitsToRemove);
    }

    /// <summary>
    /// Selecting a card has no effect in this phase; only using it does.
    /// </summary>
    public override void OnCardSelect(GameObject cardObject)
    {
        return;
    }

    public override void OnCardDeselect(GameObject cardObject)
    {
        return;
    }

    /// <summary>
    /// Only a card highlighted by HighlightValidCards can be used. Every highlight is then cleared
    /// so no second card can be played while this one resolves, and the card leaves the hand before
    /// its effect runs.
    /// </summary>
    public override void OnCardUse(GameObject cardObject)
    {
        CardController cardController = cardObject.GetComponent<CardController>();
        if (cardController.highlighted)
        {
            Player player = gs.GetCurrentPlayer();
            for (int i = 0; i < player.activeCardObjects.Count; i++)
            {
                CardController otherCardController = player.activeCardObjects[i].GetComponent<CardController>();
                otherCardController.Highlight(false);
            }

            player.cardsInHand.Remove(cardController.card);
            player.activeCardObjects.Remove(cardObject);

            StartCoroutine(UseCard(cardController));
        }
    }

    /// <summary>
    /// Records the card-use event, runs the card's own effect, and destroys the card object. A
    /// Redistribute card also snapshots every area's units into tempMapUnits as clones, so later
    /// moves cannot change the snapshot. OnCancel compares against that snapshot.
    /// </summary>
    public override IEnumerator UseCard(CardController cardController, bool updatePhase = true)
    {
        Player currentPlayer = gs.GetCurrentPlayer();

        gs.AddEvent(new UseCardEvent(currentPlayer.faction, cardController.card));

        yield return StartCoroutine(cardController.Use());

        Destroy(cardController.gameObject);

        if (cardController.card.subType == Defines.CardSubType.Redistribute)
        {
            isRedistributing = true;
            List<MapArea> mapAreaList = gc.GetMapAreas();

            foreach (MapArea mapArea in mapAreaList)
            {
                mapArea.tempMapUnits.Clear();
                for (int i = 0; i < mapArea.mapUnits.Count; i++)
                {
                    mapArea.tempMapUnits.Add(ObjectCopier.Clone<MapUnit>(mapArea.mapUnits[i]));
                }
            }
        }

        // Undo of a used card reads eventCard, not cardController.card, to decide what to reverse.
        undoType = ReinforcementsUndoType.CardUsed;
        gc.UndoEnabled(true);

        if (updatePhase)
        {
            UpdatePhase();
        }
    }

    /// <summary>
    /// In create-army with no area chosen, cancel ends redistribution and returns to placement.
    /// With an area chosen, it only closes the dialog. In move-army, it drops the army and returns
    /// to choosing a source.
    /// </summary>
    public override void OnCancel()
    {
        if (stage == Defines.ReinforcementsPhaseStage.RedistributeCreateArmy)
        {
            gc.HideCancelButton();

            if (selectedMapArea == null)
            {
                if (isRedistributing)
                {
                    Player player = gs.GetCurrentPlayer();

                    List<MapArea> mapAreaList = gc.GetMapAreas();
                    foreach (MapArea mapArea in mapAreaList)
                    {
                        //tempMapUnits are units moved back for cancel, mapUnits are after redistribution

                        for (int i = 0; i < mapArea.mapUnits.Count; i++)
                        {
                            // For each unit now in an area, logs the net change against the
                            // snapshot. For example, 4 before and 1 after logs -3, while a type
                            // absent before logs its full count.
                            MapUnit mapUnitAfter = mapArea.mapUnits[i];
                            bool found = false;
                            for (int j = 0; j < mapArea.tempMapUnits.Count; j++)
                            {
                                MapUnit mapUnitBefore = mapArea.tempMapUnits[j];
                                if (mapUnitBefore.side == mapUnitAfter.side && mapUnitBefore.type == mapUnitAfter.type)
                                {
                                    found = true;
                                    int count = mapUnitAfter.count - mapUnitBefore.count;
                                    if (count != 0)
                                    {
                                        gs.AddEvent(new RedistributeEvent(player.faction, mapUnitAfter.type, count, mapArea));
                                    }
                                }
                            }
                            if (!found)
                            {
                                gs.AddEvent(new RedistributeEvent(player.faction, mapUnitAfter.type, mapUnitAfter.count, mapArea));
                            }
                        }
                    }


                    // Types that were in the snapshot but are gone now are logged as negative
                    // counts. For example, 2 units that all left an area log -2.
                    foreach (MapArea mapArea in mapAreaList)
                    {
                        for (int i = 0; i < mapArea.tempMapUnits.Count; i++)
                        {
                            bool found = false;
                            MapUnit mapUnitBefore = mapArea.tempMapUnits[i];
                            for (int j = 0; j < mapArea.mapUnits.Count; j++)
                            {
                                MapUnit mapUnitAfter = mapArea.mapUnits[j];
                                if (mapUnitBefore.side == mapUnitAfter.side && mapUnitBefore.type == mapUnitAfter.type)
                                {
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                gs.AddEvent(new RedistributeEvent(player.faction, mapUnitBefore.type, -mapUnitBefore.count, mapArea));
                            }
                        }
                    }
                }

                // The area is set after any events are logged, so placement resumes with a human's
                // cards shown again by UpdatePhase.
                stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
            }
            else
            {
                selectedMapArea = null;
                gc.createArmyPanel.gameObject.SetActive(false);
            }

            UpdatePhase();
        }
        else if (stage == Defines.ReinforcementsPhaseStage.RedistributeMoveArmy)
        {
            gc.HideCancelButton();
            gc.currentArmyPanel.SetActive(false);
            currentArmy = null;
            stage = Defines.ReinforcementsPhaseStage.RedistributeCreateArmy;
            UpdatePhase();
        }
    }

    /// <summary>
    /// Reverses the single action named by undoType, then turns undo off, so only one step can be
    /// undone.
    /// </summary>
    public override void Undo()
    {
        gc.UndoEnabled(false);
        if (undoType == ReinforcementsUndoType.ReinforcementPlace || undoType == ReinforcementsUndoType.FledPlace)
        {
            if (undoType == ReinforcementsUndoType.ReinforcementPlace)
            {
                reinforcementsToPlace++;
            }
            else if (undoType == ReinforcementsUndoType.FledPlace)
            {
                fledUnitsToPlace++;
            }

            // Removes the one unit PlaceUnit recorded. The counter restored above returns it to
            // the right pool at EndPhase.
            lastPlacementMapArea[0].RemoveMapUnit(lastMapUnitPlaced[0]);

            gs.RemoveEvent(lastUnitPlacedEvent[0]);
        }
        else if (undoType == ReinforcementsUndoType.SpawnPlacement)
        {
            stage = Defines.ReinforcementsPhaseStage.Spawn;

            // The cursor is rolled back by the number of entries placed if the click advanced it.
            // For example, an any-city click that took the index from 0 to 2 with two units placed
            // returns it to 0. A one-unit click that finished an entry steps it back by 1.
            if (lastSpawnIndex != spawnUnitListIndex)
            {
                spawnUnitListIndex -= lastMapUnitPlaced.Count;
            }

            // In one-unit mode, the entry gets back the unit taken. For example, an entry left at
            // 1 returns to 2, and one at 0 returns to 1.
            if (!eventCard.allowAnyOccupiedCity)
            {
                spawnUnitList[spawnUnitListIndex].mapUnit.count++;
            }

            // Each placement is reversed newest first, returning units to the reinforcement pool
            // and withdrawing their events.
            for (int i = lastMapUnitPlaced.Count - 1; i >= 0; i--)
            {
                gc.reinforcements.AddMapUnit(lastMapUnitPlaced[i]);
                lastPlacementMapArea[i].RemoveMapUnit(lastMapUnitPlaced[i]);

                gs.RemoveEvent(lastUnitPlacedEvent[i]);
            }
        }
        else if (undoType == ReinforcementsUndoType.CardUsed)
        {
            Player currentPlayer = gs.GetCurrentPlayer();

            // Removes the most recent event.
            gs.RemoveEvents(1);

            switch (eventCard.subType)
            {
                case Defines.CardSubType.Redistribute:
                    isRedistributing = false;
                    gc.HideCancelButton();
                    break;
                case Defines.CardSubType.Spawn:
                    // A Spawn card also withdraws the undoEventCount further events recorded for
                    // it.
                    gs.RemoveEvents(undoEventCount);

                    if (eventCard.allowAnyOccupiedCity)
                    {
                        spawnUnitList = null;
                    }
                    else
                    {
                        UnitSpawn spawn = null;
                        // Each entry is cloned, so adjusting counts leaves the card definition
                        // untouched. Every addFled type must have a key in spawnUndoFledAdded, or
                        // the dictionary lookup throws.
                        for (int i = 0; i < eventCard.unitSpawnList.Length; i++)
                        {
                            spawn = ObjectCopier.Clone<UnitSpawn>(eventCard.unitSpawnList[i]);
                            if (spawn.addFled)
                            {
                                MapArea fledMapArea = GameObject.Find("/Fled").GetComponent<MapArea>();
                                int amount = spawnUndoFledAdded[spawn.mapUnit.type];
                                fledMapArea.AddMapUnit(new MapUnit(currentPlayer.side, spawn.mapUnit.type, amount));
                                // The fled share goes back to the Fled area and only the rest is
                                // moved. For example, an entry of 3 with 1 fled added returns 1 to
                                // Fled and 2 to reinforcements.
                                spawn.mapUnit.count -= amount;
                            }
                            MapArea mapArea = null;
                            if (spawn.mapArea == "Reinforcements")
                            {
                                spawnUnitList = null;
                            }
                            else
                            {

                                mapArea = gc.GetMapArea(spawn.mapArea);
                                gc.reinforcements.AddMapUnit(spawn.mapUnit);
                                mapArea.RemoveMapUnit(spawn.mapUnit);

                                mapArea.UpdateMapUnits();

                                // If defenders had moved out of place in the area, its units are
                                // animated back to the centre.
                                if (mapArea.defendersMoved)
                                {
                                    StartCoroutine(gc.MoveWinningUnitsBackToCenter(gs, mapArea, mapArea.defendingSide));
                                }
                            }
                        }
                    }
                    break;
            }

            // The card goes back into the hand, and hiding then showing the cards rebuilds their
            // objects.
            stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
            currentPlayer.cardsInHand.Add(eventCard);
            currentPlayer.HideCards();
            currentPlayer.ShowCards();
        }

        UpdatePhase();
    }

    /// <summary>
    /// Optional values are written only when present, each with a flag under its own key that Load
    /// checks. Map areas are stored by name, because the objects themselves only exist in the
    /// scene.
    /// </summary>
    public override void Save(ES2Writer writer)
    {
        writer.Write(reinforcementsToPlace, "reinforcementsPhase_reinforcementsToPlace");
        writer.Write(totalReinforcements, "reinforcementsPhase_totalReinforcements");
        writer.Write(fledUnitsToPlace, "reinforcementsPhase_fledUnitsToPlace");
        writer.Write(totalFledUnits, "reinforcementsPhase_totalFledUnits");
        writer.Write(mapAreasHighlighted, "reinforcementsPhase_mapAreasHighlighted");
        writer.Write(stage, "reinforcementsPhase_stage");
        bool hasEventCard = false;
        if (eventCard != null)
        {
            hasEventCard = true;
            writer.Write(eventCard, "reinforcementsPhase_eventCard");
        }
        writer.Write(hasEventCard, "reinforcementsPhase_hasEventCard");
        writer.Write(spawnUnitList, "reinforcementsPhase_spawnUnitList");
        writer.Write(spawnUnitListIndex, "reinforcementsPhase_spawnUnitListIndex");
        bool hasSelectedMapArea = false;
        if (selectedMapArea != null)
        {
            hasSelectedMapArea = true;
            writer.Write(selectedMapArea.name, "reinforcementsPhase_selectedMapArea");
        }
        writer.Write(hasSelectedMapArea, "reinforcementsPhase_hasSelectedMapArea");
        bool hasCurrentArmy = false;
        if (currentArmy != null)
        {
            hasCurrentArmy = true;
            writer.Write(currentArmy, "reinforcementsPhase_currentArmy");
        }
        writer.Write(hasCurrentArmy, "reinforcementsPhase_hasCurrentArmy");
        List<string> validReinforcementMapAreaNameList = new List<string>();
        for (int i = 0; i < validReinforcementMapAreaList.Count; i++)
        {
            validReinforcementMapAreaNameList.Add(validReinforcementMapAreaList[i].name);
        }
        writer.Write(validReinforcementMapAreaNameList, "reinforcementsPhase_validReinforcementMapAreaNameList");
        writer.Write(requiresControl, "reinforcementsPhase_requiresControl");
    }

    /// <summary>
    /// Restores the counters and stage written by Save. It re-resolves map areas by name and takes
    /// the event card from the deck by its uid.
    /// </summary>
    public override void Load(ES2Reader reader)
    {
        // the setup run before a load took these again from the saved reinforcements
        if (reinforcementsToPlace > 0)
        {
            gc.reinforcements.AddMapUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], reinforcementsToPlace));
        }
        reinforcementsToPlace = reader.Read<int>("reinforcementsPhase_reinforcementsToPlace");
        totalReinforcements = reader.Read<int>("reinforcementsPhase_totalReinforcements");
        fledUnitsToPlace = reader.Read<int>("reinforcementsPhase_fledUnitsToPlace");
        totalFledUnits = reader.Read<int>("reinforcementsPhase_totalFledUnits");
        mapAreasHighlighted = reader.Read<bool>("reinforcementsPhase_mapAreasHighlighted");
        stage = reader.Read<Defines.ReinforcementsPhaseStage>("reinforcementsPhase_stage");
        bool hasEventCard = reader.Read<bool>("reinforcementsPhase_hasEventCard");
        if (hasEventCard)
        {
            eventCard = reader.Read<Card>("reinforcementsPhase_eventCard");
            // The deserialized card is replaced by the deck's own instance with the same uid, so
            // later comparisons and hand operations use that object.
            eventCard = CardDeck.fullCardDeck.GetCardByUID(eventCard.uid);
        }
        spawnUnitList = reader.ReadList<UnitSpawn>("reinforcementsPhase_spawnUnitList");
        spawnUnitListIndex = reader.Read<int>("reinforcementsPhase_spawnUnitListIndex");
        bool hasSelectedMapArea = reader.Read<bool>("reinforcementsPhase_hasSelectedMapArea");
        if (hasSelectedMapArea)
        {
            string selectedMapAreaName = reader.Read<string>("reinforcementsPhase_selectedMapArea");
            selectedMapArea = gc.GetMapArea(selectedMapAreaName);
        }
        bool hasCurrentArmy = reader.Read<bool>("reinforcementsPhase_hasCurrentArmy");
        if (hasCurrentArmy)
        {
            currentArmy = reader.Read<Army>("reinforcementsPhase_currentArmy");
        }
        // Cleared before refilling, so the areas computed by the setup that ran before this load
        // are replaced by the saved ones.
        validReinforcementMapAreaList.Clear();
        List<string> validReinforcementMapAreaNameList = reader.ReadList<string>("reinforcementsPhase_validReinforcementMapAreaNameList");
        for (int i = 0; i < validReinforcementMapAreaNameList.Count; i++)
        {
            validReinforcementMapAreaList.Add(gc.GetMapArea(validReinforcementMapAreaNameList[i]));
        }
        requiresControl = reader.Read<bool>("reinforcementsPhase_requiresControl");
    }
}
