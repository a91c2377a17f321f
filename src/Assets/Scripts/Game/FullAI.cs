/*
 * Drives a computer-controlled player through the additional-units, reinforcements, movement and
 * battle phases by reading and changing the current phase object taken from gs.phaseLookup. Each
 * Init method runs as a phase starts: it saves the camera position and clears or precomputes
 * per-phase state. Each call of the matching Process coroutine then handles one step for the
 * phase's current stage, with camera moves, highlights and aiDelay pauses. Control goes back to
 * the phase through UpdatePhase, EndPhase or a stage-specific call. The smarter weighted choices
 * are taken only when a 0–99 roll falls below 95 on Hard or below 60 on Normal; otherwise the
 * picks are random. Planned placements and moves are marked on map areas as adjusted units, which
 * InitReinforcementsPhase and InitMovementPhase clear across the whole map.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class FullAI : BaseAI {    
    // Members
    protected Defines.Colony             targetColony                    = Defines.Colony.None;
    protected double                     targetColonyWeight              = 0;
    /// <summary>
    /// Camera position saved by each Init method. The AI lerps back to it when a phase ends, unless
    /// the AI camera style is Static.
    /// </summary>
    protected Vector3                    lastCameraPosition              = new Vector3();
    /// <summary>
    /// Areas planned for the additional-units phase, holding one entry per unit to place. The list
    /// is sorted in InitAdditionalUnitsPhase and consumed in order through placementIndex.
    /// </summary>
    protected List<MapArea>              placementMapAreaList            = new List<MapArea>();
    protected int                        placementIndex                  = 0;
    /// <summary>
    /// Colonies passed to GetWeakestColonyVsNeighbours. The list is rebuilt from the player's
    /// faction for additional units and from the player's side for reinforcements.
    /// </summary>
    protected List<Defines.Colony>       controlledColonyList            = new List<Defines.Colony>();
    /// <summary>
    /// Set false in InitReinforcementsPhase, so the reinforcement plan is built on the first
    /// placement step and reused by every later step of the same phase.
    /// </summary>
    protected bool                       reinforcementsCalculated        = false;
    /// <summary>
    /// Areas planned for reinforcements and fled units, sorted and consumed in order through
    /// reinforcementIndex.
    /// </summary>
    protected List<MapArea>              reinforcementMapAreaList        = new List<MapArea>();
    protected int                        reinforcementIndex              = 0;
    /// <summary>
    /// True once the camera has been lerped to its default position in the current placement phase,
    /// so later steps skip that move. InitAdditionalUnitsPhase and InitReinforcementsPhase set it
    /// back to false.
    /// </summary>
    public    bool                       cameraReset                     = false;
    
	public FullAI(GameState gameState) : base(gameState) {}
    
    /// <summary>
    /// Plans where every additional unit will go before any is placed, so each
    /// ProcessAdditionalUnitsPhase call only has to take the next entry from placementMapAreaList.
    /// </summary>
    public override void InitAdditionalUnitsPhase() {
        Player player = gs.GetCurrentPlayer();
        AdditionalUnitsPhase phase = (AdditionalUnitsPhase)gs.phaseLookup[gs.currentPhase];

        Defines.AIDifficulty difficulty = GetDifficulty();

        // The old list object is emptied before the field is pointed at the freshly built list of
        // colonies for this faction.
        controlledColonyList.Clear();
        controlledColonyList = gc.GetControlledColoniesByFaction(gs, player.faction);

        lastCameraPosition = cameraController.transform.position;

        placementMapAreaList.Clear();

        MapArea placementMapArea = null;

        // The weakest colony is looked up again for each unit, after earlier units have been
        // marked on areas with AddAdjustedUnit, and each unit gets its own difficulty roll.
        for (int i = 0; i < phase.unitsToPlace; i++) {
            // This local targetColony hides the field of the same name, so the field is not
            // changed here.
            Defines.Colony targetColony = GetWeakestColonyVsNeighbours(player.side, controlledColonyList);
            ColonyData colonyData = gc.colonyData[targetColony];

            // Random.Range with int bounds returns 0 to 99, so the smart branch is taken on 95 of
            // 100 rolls on Hard and on 60 of 100 on Normal. Any other difficulty always takes the
            // random branch.
            int difficultyRoll = UnityEngine.Random.Range(0, 100);
            if ((difficultyRoll < 95 && difficulty == Defines.AIDifficulty.Hard) || (difficultyRoll < 60 && difficulty == Defines.AIDifficulty.Normal)) {
                // Pick place for reinforcement
                List<MapArea> targetMapAreaList = new List<MapArea>();
                // Only areas of the weakest colony where the player's side already has units are
                // candidates. Planned units count, because the adjusted count is read, so
                // reinforcements stack on positions that are already held.
                for (int h = 0; h < colonyData.mapAreas.Count; h++) {
                    MapArea ma = colonyData.mapAreas[h];
                    if (ma.GetAdjustedUnitTypeCount(player.side) > 0) {
                        targetMapAreaList.Add(ma);
                    }
                }
                placementMapArea = targetMapAreaList[UnityEngine.Random.Range(0, targetMapAreaList.Count)];
            } else {
                // The fallback picks uniformly from the phase's valid placement list, without
                // regard to colony strength.
                placementMapArea = phase.validPlacementList[UnityEngine.Random.Range(0, phase.validPlacementList.Count)];
            }
            placementMapAreaList.Add(placementMapArea);
            // Marks the planned unit on the area as an adjusted unit. Later iterations read these
            // counts through GetAdjustedUnitTypeCount, so an area picked once stays a candidate
            // for the next unit.
            placementMapArea.AddAdjustedUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));
        }

        // Sorting with the default comparer puts repeated picks of the same area next to each
        // other. The lastMapAreaMovedTo check in ProcessAdditionalUnitsPhase then skips the camera
        // move between them.
        placementMapAreaList.Sort();
        // The cursor restarts at the first planned area, and the camera flag is cleared so the
        // first step recenters the view.
        placementIndex = 0;
        cameraReset = false;
    }

 	/// <summary>
 	/// Places one planned unit per call, then calls phase.UpdatePhase; when no units remain it
 	/// restores the camera and ends the phase. Each call takes one entry from the plan built by
 	/// InitAdditionalUnitsPhase.
 	/// </summary>
 	public override IEnumerator ProcessAdditionalUnitsPhase() {
        AdditionalUnitsPhase phase = (AdditionalUnitsPhase)gs.phaseLookup[gs.currentPhase];

        // Runs only on the first step of the phase: the camera goes to its default view and the
        // coroutine waits for the lerp to finish.
        if (cameraReset == false && aiCameraStyle != Defines.AICamera.Static) {
            gc.cameraController.LerpToPosition(cameraController.defaultPosition);
            yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            cameraReset = true;
        }
        // This test holds exactly when unitsToPlace is at least 1. For example, with totalUnits 3
        // and unitsToPlace 3 it shows "Placing unit 1 of 3", and with unitsToPlace 1 it shows "3
        // of 3". At 0 the test is 3 >= 4, so the text is cleared.
        if (phase.totalUnits >= phase.totalUnits - phase.unitsToPlace + 1) {
            gc.SetHelpSubText("Placing unit " + (phase.totalUnits - phase.unitsToPlace + 1) + " of " + phase.totalUnits);
        } else {
            gc.SetHelpSubText("");
        }

        // With nothing left to place, the camera goes back to where it was before the phase, and
        // EndPhase passes control on.
        if (phase.unitsToPlace == 0) {
            if (aiCameraStyle != Defines.AICamera.Static) {
                cameraController.LerpToPosition(lastCameraPosition);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }
            phase.EndPhase();
            yield break;
        }

        // Takes the next planned area and advances the cursor, so the areas are placed in sorted
        // plan order, one per call.
        MapArea placementMapArea = placementMapAreaList[placementIndex++];
        // The camera moves only when the next area differs from the last area it went to, which
        // keeps consecutive placements on the same area free of camera moves.
        if (cameraController.lastMapAreaMovedTo != placementMapArea && aiCameraStyle != Defines.AICamera.Static) {
            cameraController.LerpToMapArea(placementMapArea, aiCameraStyle);
            yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
        }
        // The area stays highlighted for aiDelay before and after PlaceUnit so the placement can
        // be seen.
        placementMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
        yield return new WaitForSeconds(aiDelay);
        
        phase.PlaceUnit(placementMapArea);
        
        yield return new WaitForSeconds(aiDelay);
        placementMapArea.SetHighlighted(false, gc.mapColorClear);
        // Hands control back to the phase, which decides whether another placement step follows.
        phase.UpdatePhase();
        
        yield break; 
    }
    
    // Reinforcements 
    public override void InitReinforcementsPhase() {
        Player player = gs.GetCurrentPlayer();

        // Unlike the additional-units phase, colonies here are gathered by the player's side
        // rather than by faction.
        controlledColonyList = gc.GetControlledColonies(gs, player.side);

        lastCameraPosition = cameraController.transform.position;

        reinforcementsCalculated = false;

        // Clears adjusted units on every map area so planned marks left from earlier phases do not
        // count as units while this phase plans.
        List<MapArea> mapAreaList = gc.GetMapAreas();
        for (int i = 0; i < mapAreaList.Count; i++) {
            mapAreaList[i].ClearAdjustedUnits();
        }
        cameraReset = false;
    } 
    
	/// <summary>
	/// Places one reinforcement or fled unit per call. On the first call of the phase it builds
	/// reinforcementMapAreaList, and every call ends with phase.UpdatePhase.
	/// </summary>
	public virtual IEnumerator ProcessReinforcementsPhasePlaceReinforcements() {
        Player player = gs.GetCurrentPlayer();
        ReinforcementsPhase phase = (ReinforcementsPhase)gs.phaseLookup[gs.currentPhase];

        Defines.AIDifficulty difficulty = GetDifficulty();

        if (cameraReset == false && aiCameraStyle != Defines.AICamera.Static) {
            cameraController.LerpToPosition(cameraController.defaultPosition);
            yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            cameraReset = true;
        }

        // Calculate placement
        MapArea reinforcementMapArea = null;
        if (!reinforcementsCalculated) {
            reinforcementMapAreaList.Clear();

            // The plan covers both kinds of unit in one list. For example, 3 reinforcements and 2
            // fled units give up to 5 planned areas.
            int totalUnitsToPlace = phase.reinforcementsToPlace + phase.fledUnitsToPlace;
            // One roll decides the whole plan: either every unit goes to a city area of the
            // weakest colony, or every unit goes to a random valid placement.
            int difficultyRoll = UnityEngine.Random.Range(0, 100);
            if ((difficultyRoll < 95 && difficulty == Defines.AIDifficulty.Hard) || (difficultyRoll < 60 && difficulty == Defines.AIDifficulty.Normal)) {
                for (int i = 0; i < totalUnitsToPlace; i++) {
                    // Each iteration recomputes the weakest colony after the previous unit was
                    // marked on an area with AddAdjustedUnit.
                    Defines.Colony targetColony = GetWeakestColonyVsNeighbours(player.side, controlledColonyList);
                    ColonyData colonyData = gc.colonyData[targetColony];
                    // A colony without data is skipped, and the plan then holds fewer entries than
                    // totalUnitsToPlace.
                    if (colonyData == null) continue;
                    // Reinforcements in the smart branch go only to areas of the colony that have
                    // cities, chosen at random among them.
                    reinforcementMapArea = colonyData.mapAreasWithCities[UnityEngine.Random.Range(0, colonyData.mapAreasWithCities.Count)];
                    reinforcementMapAreaList.Add(reinforcementMapArea);
                    reinforcementMapArea.AddAdjustedUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));
                }
            } else {
                // With no valid placements, the random branch plans nothing and the plan stays
                // empty.
                if (phase.validPlacementList.Count > 0) {
                    for (int i = 0; i < totalUnitsToPlace; i++) {
                        reinforcementMapArea = phase.validPlacementList[UnityEngine.Random.Range(0, phase.validPlacementList.Count)];                        
                        reinforcementMapAreaList.Add(reinforcementMapArea);
                        reinforcementMapArea.AddAdjustedUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));
                    }
                }
            }
            
            // Sorting keeps repeated areas adjacent, so the camera check below skips moves between
            // them.
            reinforcementMapAreaList.Sort();
            reinforcementIndex = 0;
            reinforcementsCalculated = true;
        }

        // When the plan is empty nothing is placed, and the step only calls UpdatePhase.
        if (reinforcementMapAreaList.Count > 0) {
            // Reinforcements are reported before fled units. For example, with totalReinforcements
            // 4 and reinforcementsToPlace 1 the text reads "Placing reinforcement 4 of 4"; once
            // that count is 0, the fled-unit text is shown instead.
            if (phase.reinforcementsToPlace > 0) {
                gc.SetHelpSubText("Placing reinforcement " + (phase.totalReinforcements - phase.reinforcementsToPlace + 1) + " of " + phase.totalReinforcements);
            } else if (phase.fledUnitsToPlace > 0) {
                gc.SetHelpSubText("Placing fled unit " + (phase.totalFledUnits - phase.fledUnitsToPlace + 1) + " of " + phase.totalFledUnits);
            }
            
            // Consumes the next planned area; one entry is used per call.
            reinforcementMapArea = reinforcementMapAreaList[reinforcementIndex++];
            if (cameraController.lastMapAreaMovedTo != reinforcementMapArea && aiCameraStyle != Defines.AICamera.Static) {
                cameraController.LerpToMapArea(reinforcementMapArea, aiCameraStyle);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }
            
            // The phase's record of the last placed unit is emptied before PlaceUnit runs, so it
            // holds only this placement.
            phase.lastMapUnitPlaced.Clear();
            
            reinforcementMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
			yield return new WaitForSeconds(aiDelay);
            phase.PlaceUnit(reinforcementMapArea);

            yield return new WaitForSeconds(aiDelay);
            reinforcementMapArea.SetHighlighted(false, gc.mapColorClear);
        }

        // Called whether or not a unit was placed, so the phase can re-evaluate its counts and
        // stage after every step.
        phase.UpdatePhase();
    }
    
    /// <summary>
    /// Dispatches on the reinforcements phase stage. PlaceReinforcements first tries event cards
    /// and then places units, Spawn puts units from an event card onto the map, and
    /// RedistributeCreateArmy shuffles units between the areas of each controlled colony.
    /// </summary>
    public override IEnumerator ProcessReinforcementsPhase() {
        Player player = gs.GetCurrentPlayer();
        ReinforcementsPhase phase = (ReinforcementsPhase)gs.phaseLookup[gs.currentPhase];
        if (phase.stage == Defines.ReinforcementsPhaseStage.PlaceReinforcements) {
            // Event card                
            List<Card> reinforcementEventCards = GetEventCardList(Defines.Phase.Reinforcements);
            for (int i = 0; i < reinforcementEventCards.Count; i++) {
                Card eventCard = reinforcementEventCards[i];
                if (eventCard.subType == Defines.CardSubType.Spawn) {
                    // A Spawn card is played only if UpdateValidEventCardPlacements leaves at
                    // least one valid area for it.
                    phase.UpdateValidEventCardPlacements(eventCard);
                        
                    if (phase.validPlacementList.Count > 0) {
                        yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, true));
                        yield break;
                    }
                } else if (eventCard.subType == Defines.CardSubType.Redistribute) {
                    // A Redistribute card is played only when the phase reports at least one area
                    // where a redistribution can start.
                    phase.HighlightRedistributeCreateMapAreas(Color.white);
                    if (phase.validRedistributeMapAreaList.Count > 0) {
                        yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, true));
                        yield break;
                    }
                }
            }    
            
            // Reinforcements
            if (phase.validPlacementList.Count == 0 || (phase.reinforcementsToPlace == 0 && phase.fledUnitsToPlace == 0)) {
                phase.EndPhase();
                yield break;
            } else {
                yield return phase.StartCoroutine(ProcessReinforcementsPhasePlaceReinforcements());
            }
        } else if (phase.stage == Defines.ReinforcementsPhaseStage.Spawn) {
            // One random valid area is chosen per call. When units are placed one at a time,
            // successive units can land on different areas.
            MapArea mapArea = phase.validPlacementList[UnityEngine.Random.Range(0, phase.validPlacementList.Count)];

            // With allowAnyOccupiedCity set, every remaining spawn entry is placed in this call,
            // each entry with its full count and all of them on the same chosen area.
            if (phase.eventCard.allowAnyOccupiedCity == true) {
                while (phase.spawnUnitListIndex < phase.spawnUnitList.Count) {
                    UnitSpawn unitSpawn = phase.spawnUnitList[phase.spawnUnitListIndex];
                    if (cameraController.lastMapAreaMovedTo != mapArea && aiCameraStyle != Defines.AICamera.Static) {
                        cameraController.LerpToMapArea(mapArea, aiCameraStyle);
                        yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                    }
                    mapArea.SetHighlighted(true, gc.mapColorAIHighlight);
                    yield return new WaitForSeconds(aiDelay);
                    // A new MapUnit is built from the spawn entry's side, type and whole count.
                    mapArea.AddMapUnit(new MapUnit(unitSpawn.mapUnit.side, unitSpawn.mapUnit.type, unitSpawn.mapUnit.count));
                    yield return new WaitForSeconds(aiDelay);
                    mapArea.SetHighlighted(false, gc.mapColorClear);
                    phase.spawnUnitListIndex++;
                }                
                // All spawn entries are used, so the next call goes back to placing
                // reinforcements.
                phase.stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
            } else {
                // Otherwise a single unit of the current spawn entry is placed per call.
                UnitSpawn unitSpawn = phase.spawnUnitList[phase.spawnUnitListIndex];
                if (cameraController.lastMapAreaMovedTo != mapArea && aiCameraStyle != Defines.AICamera.Static) {
                    cameraController.LerpToMapArea(mapArea, aiCameraStyle);
                    yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                }
                mapArea.SetHighlighted(true, gc.mapColorAIHighlight);
                yield return new WaitForSeconds(aiDelay);
                mapArea.AddMapUnit(new MapUnit(unitSpawn.mapUnit.side, unitSpawn.mapUnit.type, 1));
                yield return new WaitForSeconds(aiDelay);
                mapArea.SetHighlighted(false, gc.mapColorClear);
                
                // The spawn entry's count is reduced in place. An entry with count 3 therefore
                // takes three calls before the index moves to the next entry, and after the last
                // entry the stage returns to PlaceReinforcements.
                unitSpawn.mapUnit.count--;
                if (unitSpawn.mapUnit.count <= 0) {
                    phase.spawnUnitListIndex++;
                    if (phase.spawnUnitListIndex >= phase.spawnUnitList.Count) {
                        phase.stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
                    }
                }
            }
            phase.UpdatePhase();           
        } else if (phase.stage == Defines.ReinforcementsPhaseStage.RedistributeCreateArmy) {
            // Each colony controlled by the player's faction is redistributed in turn, and the
            // stage then returns to PlaceReinforcements.
            List<Defines.Colony> redistributeColonyList = gc.GetControlledColoniesByFaction(gs, player.faction);
            for (int j = 0; j < redistributeColonyList.Count; j++) {
                Defines.Colony colony = redistributeColonyList[j];
                ColonyData colonyData = gc.colonyData[colony];

                // Get all units at colony
                Dictionary<Defines.UnitType, int> colonyUnits = new Dictionary<Defines.UnitType, int>();
                for (int i = 0; i < colonyData.mapAreas.Count; i++) {
                    MapArea mapArea = colonyData.mapAreas[i];
                    for (int k = 0; k < mapArea.mapUnits.Count; k++) {
                        MapUnit mapUnit = mapArea.mapUnits[k];
                        if (colonyUnits.ContainsKey(mapUnit.type) == true) {
                            colonyUnits[mapUnit.type] = colonyUnits[mapUnit.type] + mapUnit.count;
                        } else {
                            colonyUnits[mapUnit.type] = mapUnit.count;
                        }
                    }
                }                

                Dictionary<MapArea, Dictionary<Defines.UnitType, int>> newUnitsByMapArea = new Dictionary<MapArea, Dictionary<Defines.UnitType, int>>();
                bool placementsValid = false;
                // Deals the counted units out again until the deal passes the validity check
                // below, starting each attempt from empty per-area maps.
                while (placementsValid == false) {
                    // Clear mapAreaUnits 
                    newUnitsByMapArea.Clear();
                    for (int i = 0; i < colonyData.mapAreas.Count; i++) {
                        MapArea mapArea = colonyData.mapAreas[i];
                        newUnitsByMapArea[mapArea] = new Dictionary<Defines.UnitType, int>();
                    }
                    
                    // Reassign units randomly
                    foreach (KeyValuePair<Defines.UnitType, int> kvp in colonyUnits) {
                        for (int i = 0; i < kvp.Value; i++) {
                            // Every single unit is sent to a uniformly random area of the colony,
                            // so areas can also end up with no units.
                            int index = UnityEngine.Random.Range(0, colonyData.mapAreas.Count);
                            MapArea newMapArea = colonyData.mapAreas[index];
                            if (newUnitsByMapArea[newMapArea].ContainsKey(kvp.Key) == false) {
                                newUnitsByMapArea[newMapArea][kvp.Key] = 1;
                            } else {
                                newUnitsByMapArea[newMapArea][kvp.Key]++;
                            }
                        }
                    }
                    
                    // A deal is rejected when any area would hold NativeAmericans as its only unit
                    // type; an area that receives nothing is accepted.
                    placementsValid = true;
                    for (int i = 0; i < colonyData.mapAreas.Count; i++) {
                        MapArea tempMapArea = colonyData.mapAreas[i];
                        Dictionary<Defines.UnitType, int> tempUnits = newUnitsByMapArea[tempMapArea];
                        if (tempUnits.ContainsKey(Defines.UnitType.NativeAmericans) == true && tempUnits.Keys.Count == 1) {
                            placementsValid = false;
                            break;
                        }
                    }
                }
                
                // Turns the chosen deal into moves. For each source area it works out the units it
                // holds beyond its target and sends them to other areas that need them.
                for (int i = 0; i < colonyData.mapAreas.Count; i++) {
                    MapArea mapArea = colonyData.mapAreas[i];
                    Dictionary<Defines.UnitType, int> targetUnitMap = newUnitsByMapArea[mapArea];
                    Dictionary<Defines.UnitType, int> excessUnits = new Dictionary<Defines.UnitType, int>();
                    int totalExcessUnits = 0;
                    // Excess per type is what the area holds beyond its target. For example, 4
                    // units of a type with a target of 1 gives an excess of 3, and a type missing
                    // from the target is excess in full.
                    for (int k = 0; k < mapArea.mapUnits.Count; k++) {
                        MapUnit mu = mapArea.mapUnits[k];
                        if (targetUnitMap.ContainsKey(mu.type) == false) {
                            if (excessUnits.ContainsKey(mu.type) == false) {
                                excessUnits[mu.type] = mu.count;
                            } else {
                                excessUnits[mu.type] += mu.count;
                            }
                            totalExcessUnits += mu.count;
                        } else {
                            int unitExcessCount = mu.count - targetUnitMap[mu.type];
                            if (unitExcessCount > 0) {
                                if (excessUnits.ContainsKey(mu.type) == false) {
                                    excessUnits[mu.type] = unitExcessCount; 
                                } else {
                                    excessUnits[mu.type] += unitExcessCount; 
                                }
                                totalExcessUnits += unitExcessCount;
                            }
                        }
                    }
                    
                    int remainingExcessUnits = totalExcessUnits;
                    // The other areas of the colony are visited in list order, and each visit
                    // builds a separate army from the source area to that area.
                    for (int k = 0; k < colonyData.mapAreas.Count; k++) {
                        if (k == i) continue;
                        MapArea targetMapArea = colonyData.mapAreas[k];
                        Army tempArmy = new Army();
                        tempArmy.sourceMapArea = mapArea;
                        tempArmy.targetMapArea = targetMapArea;
                        // Stops visiting targets once all of this area's excess has been sent.
                        if (remainingExcessUnits <= 0) break;
                        targetUnitMap = newUnitsByMapArea[targetMapArea];
                        foreach (KeyValuePair<Defines.UnitType, int> kvp in targetUnitMap) {
                            if (excessUnits.ContainsKey(kvp.Key) == false) continue;
                            if (excessUnits[kvp.Key] <= 0) continue;
                            // Reads the count from the first matching unit entry on the target
                            // area at the time of the move.
                            int existingUnitCount = 0;
                            for (int j2 = 0; j2 < targetMapArea.mapUnits.Count; j2++) {
                                if (targetMapArea.mapUnits[j2].type == kvp.Key) {
                                    existingUnitCount = targetMapArea.mapUnits[j2].count;
                                    break;
                                }
                            }
                            // Need is the target count minus what is already there. For example, a
                            // target of 3 with 1 present needs 2; with an excess of 3 the army
                            // takes 2 and 1 stays in excess.
                            int unitCountToMove = 0;
                            if (existingUnitCount > 0) {
                                unitCountToMove = kvp.Value - existingUnitCount;
                            } else {
                                unitCountToMove = kvp.Value;
                            }
                            if (unitCountToMove > 0) {
                                int amount = Math.Min(unitCountToMove, excessUnits[kvp.Key]);
                                excessUnits[kvp.Key] -= amount;
                                remainingExcessUnits -= amount;
                                // The moved units are created with the current player's side,
                                // whatever the sides of the units that were counted.
                                tempArmy.AddUnit(new MapUnit(player.side, kvp.Key, amount));
                            }
                        }
                        if (tempArmy.GetUnitCount() > 0) {
                            // The move is animated and applied through the shared movement routine
                            // as land movement, and the phase's callback handles the moved units.
                            yield return phase.StartCoroutine(gc.ProcessMovement(player.side, Defines.CardSubType.LandMovement, tempArmy, phase.MoveRedistributedUnitsCallback));
                            List<MapUnit> tempUnits = tempArmy.GetUnits();
                            // Once the movement coroutine finishes, each moved unit is added to
                            // the target area and removed from its moving units.
                            for (int i2 = 0; i2 < tempUnits.Count; i2++) {
                                MapUnit mapUnit = tempUnits[i2];
                                tempArmy.targetMapArea.AddMapUnit(mapUnit);
                                tempArmy.targetMapArea.RemoveMovingUnit(mapUnit);
                            }
                        }
                    }
                }
            }
            // After every colony has been processed, the phase returns to placing reinforcements
            // and is updated.
            phase.stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
            phase.UpdatePhase();            
        }
    }
    
    // Movement
    public override void InitMovementPhase() {
        lastCameraPosition = cameraController.transform.position;

        List<MapArea> mapAreaList = gc.GetMapAreas();
        for (int i = 0; i < mapAreaList.Count; i++) {
            mapAreaList[i].ClearAdjustedUnits();
        }
    }
    
 	/// <summary>
 	/// Dispatches on the movement stage. Pick chooses and plays a movement card, possibly with one
 	/// event card; CreateArmy chooses a source area, units and target; MoveArmy carries out the
 	/// chosen move.
 	/// </summary>
 	public override IEnumerator ProcessMovementPhase() { 
        Player player = gs.GetCurrentPlayer();
        MovementPhase phase = (MovementPhase)gs.phaseLookup[gs.currentPhase];

        Defines.AIDifficulty difficulty = GetDifficulty();

		if (phase.stage == Defines.MovementPhaseStage.Pick) {
            int difficultyRoll = UnityEngine.Random.Range(0, 100);
            List<Card> movementCardList = GetMovementCardList();
            gc.SetHelpSubText("Picking movement card");
            Card card = null;
            Card fixedMovementEvent = null;
            List<Card> movementEventCards = GetEventCardList(Defines.Phase.Movement);
            // With a single movement card in hand, no weighing or roll is needed.
            if (movementCardList.Count == 1) {
                card = movementCardList[0];
            } else {
                if ((difficultyRoll < 95 && difficulty == Defines.AIDifficulty.Hard) || (difficultyRoll < 60 && difficulty == Defines.AIDifficulty.Normal)) {
                    // Starting at -1 means the first card whose weight is at least 0 is taken.
                    int movementCardsWeight = -1;
                    for (int i = 0; i < movementCardList.Count; i++) {
                        Card movementCard = movementCardList[i];
                        int weight = GetMovementCardWeight(phase, movementCard);
                        // Only a strictly higher weight replaces the current pick, so on ties the
                        // earlier card wins. A plain card that wins clears any event card paired
                        // earlier.
                        if (weight > movementCardsWeight) {
                            card = movementCard;
                            fixedMovementEvent = null;
                            movementCardsWeight = weight;
                        }                    

                        for (int j = 0; j < movementEventCards.Count; j++) {
                            Card eventCard = movementEventCards[j];
                            // Movement and army bonus cards are weighed together with every
                            // movement card except boat and warship cards. For example, card A
                            // alone at 5 and card B alone at 4 but B with a bonus at 7 gives B
                            // plus that bonus.
                            if (movementCard.subType != Defines.CardSubType.BoatMovement && movementCard.subType != Defines.CardSubType.WarshipMovement) { 
                                if (eventCard.subType == Defines.CardSubType.MovementBonus || eventCard.subType == Defines.CardSubType.ArmyBonus) { 
                                    weight = GetMovementCardWeight(phase, movementCard, eventCard);
                                    if (weight > movementCardsWeight) {
                                        card = movementCard;
                                        fixedMovementEvent = eventCard;
                                        movementCardsWeight = weight;
                                    }
                                }
                            }
                        }
                    }
                } else {
                    // The random branch ignores weights and never pairs an event card up front.
                    card = movementCardList[UnityEngine.Random.Range(0, movementCardList.Count)];
                }
            }

            yield return new WaitForSeconds(aiDelay);
            // The card is shown for 2.5 seconds, removed from the hand, and then played through a
            // CardController with clicks disabled. The shown object is destroyed after UseCard
            // finishes.
            GameObject cardObj = ShowCard(card);
            yield return new WaitForSeconds(2.5f);
            player.cardsInHand.Remove(card);
            CardController cardController = cardObj.GetComponent<CardController>();
            cardController.card = card;
            cardController.disableClick = true;
            yield return phase.StartCoroutine(phase.UseCard(cardController));
            GameObject.Destroy(cardObj);

            // Marks the movement card as used before any event card is played.
            phase.movementCardPicked = true;
            // An event card chosen by the weighing above is played at once, and this step ends.
            if (fixedMovementEvent != null) {
                yield return phase.StartCoroutine(ShowAndUseCard(phase, fixedMovementEvent, true));
                yield break;
            }

            // Otherwise the first event card that suits the chosen movement card is played, and
            // this step ends.
            for (int i = 0; i < movementEventCards.Count; i++) {
                Card eventCard = movementEventCards[i];
                // These skips keep bonus cards away from movement types they are not used with:
                // movement bonuses with boats, army bonuses with warships, army multipliers with
                // boats, and extra movement count with warships.
                if (eventCard.subType == Defines.CardSubType.MovementBonus && card.subType == Defines.CardSubType.BoatMovement) { 
                    continue;
                } else if (eventCard.subType == Defines.CardSubType.ArmyBonus) { 
                    if (eventCard.armyBonus > 0 && card.subType == Defines.CardSubType.WarshipMovement) {
                        continue;
                    } else if (eventCard.armyMultiplier > 0 && card.subType == Defines.CardSubType.BoatMovement) {
                        continue;
                    }
                } else if (eventCard.subType == Defines.CardSubType.StatusEffect && eventCard.statusEffect == Defines.StatusEffect.AddMovementCount && card.subType == Defines.CardSubType.WarshipMovement) {
                    continue;
                }
                if (eventCard.subType == Defines.CardSubType.MovementBonus || eventCard.subType == Defines.CardSubType.ArmyBonus) {
                    yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, true));
                    yield break;
                } else if (eventCard.subType == Defines.CardSubType.StatusEffect) { 
                    // Extra movement count is used only when the chosen card already moves more
                    // than one step.
                    if (eventCard.statusEffect == Defines.StatusEffect.AddMovementCount && card.subType != Defines.CardSubType.WarshipMovement && card.movementCount > 1) {
                        yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, true));
                        yield break;
                    }
                } else if (eventCard.subType == Defines.CardSubType.Flee) {
                    // A Flee card is played only when at least one area of the named colony holds
                    // more than one unit of the named type.
                    List<MapArea> mapAreas = gc.GetMapAreasByColony(eventCard.unitFlee.colony);
                    int areasWithMoreThanOneUnit = 0;
                    for (int k = 0; k < mapAreas.Count; k++) {
                        MapArea mapArea = mapAreas[k];
                        int unitInMapAreaCount = mapArea.GetUnitTypeCount(eventCard.unitFlee.unitType);
                        if (unitInMapAreaCount > 1) {
                            areasWithMoreThanOneUnit++;
                        }
                    }
                    if (areasWithMoreThanOneUnit >= 1) {
                        yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, true));
                        yield break;
                    }
                }
            }
            
            // With no event card played, the phase moves on to its next stage.
            phase.UpdatePhase();
        } else if (phase.stage == Defines.MovementPhaseStage.CreateArmy) {
            Army bestArmy = new Army();
            int difficultyRoll = UnityEngine.Random.Range(0, 100);
            gc.SetHelpSubText("Moving armies (Armies remaining = " + phase.movementArmies + ")");
			// The phase ends when no armies are left to move or no area can start one, and the
			// camera returns to its saved position.
			if (phase.movementArmies <= 0 || phase.validArmyCreateMapAreaList.Count <= 0) {
		        if (aiCameraStyle != Defines.AICamera.Static) {
                    cameraController.LerpToPosition(lastCameraPosition);
                    yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                }
                phase.EndPhase();
                yield break;
			}

            Debug.Log ("AI Debug: MovementPhaseStage.CreateArmy [" + difficultyRoll + "]");
            // The smart branch evaluates every valid source and destination pair with
            // GetWeightedArmy and keeps the army with the highest weight.
            if ((difficultyRoll < 95 && difficulty == Defines.AIDifficulty.Hard) || (difficultyRoll < 60 && difficulty == Defines.AIDifficulty.Normal)) {
                Army tempArmy = null;

                for (int i = 0; i < phase.validArmyCreateMapAreaList.Count; i++) {
                    MapArea mapArea = phase.validArmyCreateMapAreaList[i];
                    // A boat move with a fixed target area weighs each source only against that
                    // target, keeping strictly higher weights.
                    if (phase.selectedCard.subType == Defines.CardSubType.BoatMovement && phase.fixedTargetMapArea != null) {
                        Army boatArmy = GetWeightedArmy(phase.selectedCard, mapArea, phase.fixedTargetMapArea);
                        if (boatArmy != null && (tempArmy == null || boatArmy.weight > tempArmy.weight)) {
                            tempArmy = boatArmy;
                        }
                    } else {
                        Army fakeArmy = new Army();
                        fakeArmy.sourceMapArea = mapArea;
                        phase.currentArmy = fakeArmy;
                        phase.HighlightMoveArmyMapAreas(phase.movementCount);
                        for (int j = 0; j < phase.validArmyMoveMapAreaList.Count; j++) {
                            fakeArmy = GetWeightedArmy(phase.selectedCard, mapArea, phase.validArmyMoveMapAreaList[j]);
                            if (fakeArmy != null) {
                                // On equal weights the new army replaces the kept one on a 50 of
                                // 100 roll, so ties are broken at random rather than by list
                                // order.
                                if (tempArmy != null && fakeArmy.weight == tempArmy.weight) {
                                    if (UnityEngine.Random.Range(0, 100) < 50) {
                                        tempArmy = fakeArmy;
                                    }
                                } else if (tempArmy == null || fakeArmy.weight >= tempArmy.weight) {
                                    tempArmy = fakeArmy;
                                }
                            }
                        }
                    }
                }
                bestArmy = tempArmy;
                Debug.Log ("currentArmy.successChance = " + bestArmy.successChance);
            } else {
                Debug.Log ("Randomly picking source location");
                // The random branch picks a random source, fills the army through
                // AddOptimizedUnits, and then picks a random reachable destination.
                MapArea mapArea = phase.validArmyCreateMapAreaList[UnityEngine.Random.Range(0, phase.validArmyCreateMapAreaList.Count)];
                bestArmy.sourceMapArea = mapArea;

                // Add units
                if (phase.selectedCard.subType == Defines.CardSubType.BoatMovement) {
                    // Boat moves cap the army at the phase's boat unit limit; other moves pass no
                    // cap.
                    AddOptimizedUnits(bestArmy, (int?)MovementPhase.boatUnitLimit);
                } else {
                    AddOptimizedUnits(bestArmy, null);
                }

                // Determine army to move
                phase.currentArmy = bestArmy;
                // The chosen army is set as current before highlighting, so the reachable
                // destinations are computed from its source.
                phase.HighlightMoveArmyMapAreas(phase.selectedCard.movementCount);
                bestArmy.targetMapArea = phase.validArmyMoveMapAreaList[UnityEngine.Random.Range(0, phase.validArmyMoveMapAreaList.Count)];
            }

            // AI Path
            phase.currentArmy = bestArmy;
            if (cameraController.lastMapAreaMovedTo != phase.currentArmy.sourceMapArea && aiCameraStyle != Defines.AICamera.Static) {
                cameraController.LerpToMapArea(phase.currentArmy.sourceMapArea, aiCameraStyle);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }
            yield return new WaitForSeconds(aiDelay);
            phase.currentArmy.sourceMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
            yield return new WaitForSeconds(aiDelay);
            phase.CreateArmyDone();
        } else if (phase.stage == Defines.MovementPhaseStage.MoveArmy) {
            // AI Path
            if (cameraController.lastMapAreaMovedTo != phase.currentArmy.targetMapArea && aiCameraStyle != Defines.AICamera.Static) {
                cameraController.LerpToMapArea(phase.currentArmy.targetMapArea, aiCameraStyle);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }
            // The army's units are marked on the target as adjusted units before the move, so
            // later weighing in this phase can see them.
            MapArea mapArea = phase.currentArmy.targetMapArea;
            List<MapUnit> mapUnitList = phase.currentArmy.GetUnits();
            for (int i = 0; i < mapUnitList.Count; i++) {
                mapArea.AddAdjustedUnit(mapUnitList[i]);
            }            
            yield return new WaitForSeconds(aiDelay);
            phase.currentArmy.targetMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
            yield return new WaitForSeconds(aiDelay);
            // Carries out the move of the current army to its target through the phase.
            phase.MoveCurrentArmyToMapArea(phase.currentArmy.targetMapArea);
            yield return new WaitForSeconds(aiDelay);
        }
    }
    
    /// <summary>
    /// Only the camera position is saved; it is restored when all battles are done.
    /// </summary>
    public override void InitBattlePhase() {
        lastCameraPosition = cameraController.transform.position;
    }

    /// <summary>
    /// Dispatches on the battle stage. Pick may play event cards and then chooses the next battle;
    /// AssignHits hands out hits; CommandDecision decides whether to pull units back;
    /// FollowUpCreateArmy chooses a follow-up move after a battle.
    /// </summary>
    public override IEnumerator ProcessBattlePhase() {
        Player player = gs.GetCurrentPlayer();
        BattlePhase phase = (BattlePhase)gs.phaseLookup[gs.currentPhase];

		if (phase.stage == Defines.BattlePhaseStage.Pick) {
			// With no battles left, the camera returns to its saved position and the phase ends.
			if (phase.battlesRemaining == 0) {
				if (aiCameraStyle != Defines.AICamera.Static) {
                    cameraController.LerpToPosition(lastCameraPosition);
                    yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                }
                yield return new WaitForSeconds(aiDelay);
                phase.EndPhase();
                yield break;
            }

            // Event card
            if (phase.battlesCompleted == 0) {
                // Battle event cards are considered only before the first battle of the phase.
                // Only StatusEffect cards are checked.
                List<Card> battleEventCards = GetEventCardList(Defines.Phase.Battle);
                for (int i = 0; i < battleEventCards.Count; i++) {
                    Card eventCard = battleEventCards[i];
                    if (eventCard.subType == Defines.CardSubType.StatusEffect) {
                        // Played when there are at least two battles and any battle area holds
                        // Loyalist militia. The break here leaves only the area scan, so later
                        // event cards can still be played in the same step.
                        if (eventCard.statusEffect == Defines.StatusEffect.FleeingLoyalistsBecomePatriots) {
                            if (phase.battleMapAreaList.Count >= 2) {
                                for (int j = 0; j < phase.battleMapAreaList.Count; j++) {
                                    if (phase.battleMapAreaList[j].GetUnitTypeCount(Defines.UnitType.LoyalistMilitia) > 0) {
                                        yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, false));
                                        break;
                                    }
                                }
                            }
                        } else if (eventCard.statusEffect == Defines.StatusEffect.FreeAttackRoll) { 
                            // Played when there are at least three battles; this case and the next
                            // two end the card scan once their card is played.
                            if (phase.battleMapAreaList.Count >= 3) {
                                yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, false));
                                break;
                            }
                        } else if (eventCard.statusEffect == Defines.StatusEffect.PatriotsIgnoreFlee) {
                            // Played when there are at least two battles and at least 5 Patriot
                            // militia in total across all battle areas.
                            if (phase.battleMapAreaList.Count >= 2) {
                                int totalPatriots = 0;
                                for (int j = 0; j < phase.battleMapAreaList.Count; j++) {
                                    totalPatriots += phase.battleMapAreaList[j].GetUnitTypeCount(Defines.UnitType.PatriotMilitia);
                                }
                                if (totalPatriots >= 5) {
                                    yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, false));
                                    break;
                                }
                            }
                        } else if (eventCard.statusEffect == Defines.StatusEffect.AllowMoveAfterBattle) {
                            // Played whenever at least one battle is pending.
                            if (phase.battleMapAreaList.Count >= 1) {
                                yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, false));
                                break;
                            }
                        }
                    }
                }
            }

            // Numbers battles across the whole phase. For example, 1 completed and 2 remaining
            // reads "Resolving battle 2 of 3".
            gc.SetHelpSubText("Resolving battle " + (phase.battlesCompleted + 1) + " of " + (phase.battlesCompleted + phase.battlesRemaining));
            // The next battle is chosen at random from the pending battle areas.
            MapArea selectedMapArea = phase.battleMapAreaList[UnityEngine.Random.Range(0, phase.battleMapAreaList.Count)];
            if (cameraController.lastMapAreaMovedTo != selectedMapArea) {
                // The far-zoom camera style is always used here, including when the AI camera
                // style is Static.
                cameraController.LerpToMapArea(selectedMapArea, Defines.AICamera.FarZoom);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }            
            selectedMapArea.SetHighlighted(true, gc.mapColorCombat);
            yield return new WaitForSeconds(aiDelay);
            yield return phase.StartCoroutine(phase.SelectBattle(selectedMapArea));
        } else if (phase.stage == Defines.BattlePhaseStage.AssignHits) {        
            // Hits land on the side that is not currently acting.
            Defines.Side oppositeSide = phase.currentSide == phase.defenderSide ? phase.attackerSide : phase.defenderSide;
            int friendlyUnitCount = phase.selectedMapArea.GetUnitTypeCount(oppositeSide);
            int hitsToAssign = phase.hitsToAssign;
            // Hits are capped by the units of that side in the battle area. For example, 4 hits
            // against 2 units assigns only 2.
            if (hitsToAssign > friendlyUnitCount) {
                hitsToAssign = friendlyUnitCount;
            }
            for (int i = 0; i < hitsToAssign; i++) {
                yield return new WaitForSeconds(aiDelay);
                // Any side other than American is passed to AssignHitToUnit as British.
                yield return phase.StartCoroutine(AssignHitToUnit((oppositeSide == Defines.Side.American) ? Defines.Side.American : Defines.Side.British));
            }
            phase.UpdatePhase();
        } else if (phase.stage == Defines.BattlePhaseStage.CommandDecision) {
            if (phase.commandDecisionMapAreaList.Count > 0) {
                // The combat is simulated on a copy of the area's units, so the simulation works
                // on the copy and not on the area's own list.
                List<MapUnit> combatUnitList = ObjectCopier.Clone(phase.selectedMapArea.mapUnits);
                double combatSuccessChance = GetSimulatedCombatSuccessChance(player.side, combatUnitList, 15);
                // At a simulated success chance of 0.4 or lower, the AI moves a unit away through
                // a command decision; above that it keeps its units in place and finishes command
                // decisions.
                if (combatSuccessChance <= 0.4) {
                    MapArea bestMapArea = null;
                    for (int i = 0; i < phase.commandDecisionMapAreaList.Count; i++) {
                        // The first option is kept unless a later option lies in the same colony
                        // as the battle area; the last such option found wins.
                        if (bestMapArea == null || phase.commandDecisionMapAreaList[i].colony == phase.selectedMapArea.colony) {
                            bestMapArea = phase.commandDecisionMapAreaList[i];
                        }
                    }
                    bestMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
                    yield return new WaitForSeconds(aiDelay);
                    bestMapArea.SetHighlighted(false, gc.mapColorClear);
                    yield return phase.StartCoroutine(phase.MoveCurrentUnitWithCommandDecision(bestMapArea));
                } else {
                    yield return phase.StartCoroutine(phase.CommandDecisionsDone());
                    yield break;
                }
            } else {
                yield return phase.StartCoroutine(phase.CommandDecisionsDone());
                yield break;
            }
        } else if (phase.stage == Defines.BattlePhaseStage.FollowUpCreateArmy) {
            // The player's faction value is cast to a unit type to count this faction's units at
            // the battle area. With none left, the phase returns to Pick.
            int currentFactionUnitCount = phase.selectedMapArea.GetUnitTypeCount((Defines.UnitType)gs.GetCurrentPlayer().faction);
            if (currentFactionUnitCount == 0) {
                phase.stage = Defines.BattlePhaseStage.Pick;
                phase.UpdatePhase();
                yield break;
            }
            List<MapArea> validMapAreas = new List<MapArea>();
            // Land neighbours of the battle area are the only candidate follow-up targets.
            for (int i = 0; i < phase.selectedMapArea.landNeighbours.Count; i++) {
                validMapAreas.Add(phase.selectedMapArea.landNeighbours[i].GetComponent<MapArea>());
            }

            if (validMapAreas.Count == 0) {
                phase.stage = Defines.BattlePhaseStage.Pick;
                phase.UpdatePhase();
                yield break;
            }

            MapArea sourceMapArea = phase.selectedMapArea;
            Army bestArmy = null;

            Army tempArmy = new Army();
            tempArmy.sourceMapArea = sourceMapArea;
            phase.currentArmy = tempArmy;
            for (int i = 0; i < validMapAreas.Count; i++) {
                // A null card is passed to GetWeightedArmy, because a follow-up move is not tied
                // to a movement card.
                tempArmy = GetWeightedArmy(null, sourceMapArea, validMapAreas[i]);
                if (tempArmy != null) {
                    // Equal weights are resolved by a 50 of 100 roll, and a higher weight always
                    // replaces the kept army.
                    if (bestArmy != null && tempArmy.weight == bestArmy.weight) {
                        if (UnityEngine.Random.Range(0, 100) < 50) {
                            bestArmy = tempArmy;                        
                        }
                    } else if (bestArmy == null || tempArmy.weight >= bestArmy.weight) {
                        bestArmy = tempArmy;                        
                    }
                }
            }

            // When no neighbour produces an army, no follow-up move is made and the phase returns
            // to Pick.
            if (bestArmy == null) {
                phase.stage = Defines.BattlePhaseStage.Pick;
                phase.UpdatePhase();
                yield break;
            }

            phase.currentArmy = bestArmy;
            // The phase carries out the follow-up move of the chosen army to its target area.
            yield return phase.StartCoroutine(phase.MoveFollowUpUnits(bestArmy.targetMapArea));
            yield break;
        }
    }    
}
