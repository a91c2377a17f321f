/*
 * Replaces the full AI's unit placement. Each unit goes to the area from GetWeakestVictoryPoint
 * with a chance set by difficulty, and to a random valid area otherwise. Both phases plan every
 * pick up front, record each pick as an adjusted unit on its area, and sort the picks. The
 * reinforcement coroutine then places one planned unit per call, moving the camera and
 * highlighting the area around phase.PlaceUnit.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class QuebecAI : FullAI {
    public QuebecAI(GameState gameState) : base(gameState) {
    }

    public override void InitAdditionalUnitsPhase() {
        var player = gs.GetCurrentPlayer();
        var phase = (AdditionalUnitsPhase)gs.phaseLookup[gs.currentPhase];
        Defines.AIDifficulty difficulty = GetDifficulty();

        lastCameraPosition = cameraController.transform.position;
        placementMapAreaList.Clear();

        MapArea placementMapArea = null;

        List<MapArea> validPlacementList = phase.validPlacementList;

        // One pick is made for each unit to place, and an area may be picked more than once.
        for (int u = 0; u < phase.unitsToPlace; u++) {
            int randomNumberPrePass = UnityEngine.Random.Range(0, 100);
            
            // Because && binds tighter than ||, this reads (r < 90 and Hard) or (r < 60 and
            // Normal). With r = 75, Hard takes the victory-point branch and Normal does not; any
            // other difficulty always picks at random.
            if (randomNumberPrePass < 90 && difficulty == Defines.AIDifficulty.Hard || randomNumberPrePass < 60 && difficulty == Defines.AIDifficulty.Normal) {
                placementMapArea = GetWeakestVictoryPoint(player.side, validPlacementList);
            } 
            
            else {
                // Integer Random.Range excludes the upper bound, so the index stays in range; the
                // list must not be empty.
                placementMapArea = validPlacementList[UnityEngine.Random.Range(0, validPlacementList.Count)];
            }

            placementMapAreaList.Add(placementMapArea);
            placementMapArea.AddAdjustedUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));
        }

        placementMapAreaList.Sort();
        placementIndex = 0;
    }

    /// <summary>
    /// Only resets state. Clearing reinforcementsCalculated makes the next coroutine call plan
    /// again, and adjusted units from earlier planning are removed from every map area.
    /// </summary>
    public override void InitReinforcementsPhase() {
        lastCameraPosition = cameraController.transform.position;

        reinforcementsCalculated = false;

        List<MapArea> mapAreaList = gc.GetMapAreas();

        for (int i = 0; i < mapAreaList.Count; i++) {
            mapAreaList[i].ClearAdjustedUnits();
        }

    }

    public override IEnumerator ProcessReinforcementsPhasePlaceReinforcements() {
        Player player = gs.GetCurrentPlayer();
        ReinforcementsPhase phase = (ReinforcementsPhase)gs.phaseLookup[gs.currentPhase];
        Defines.AIDifficulty difficulty = GetDifficulty();
        MapArea reinforcementMapArea = null;

        // At the beginning of this phase, plan out all of the reinforcement placements.
        if (!reinforcementsCalculated) {
            reinforcementMapAreaList.Clear();

            int totalUnitsToPlace = phase.reinforcementsToPlace + phase.fledUnitsToPlace;
            List<MapArea> validPlacementList = phase.validPlacementList;

            // With no valid areas nothing is planned, the list stays empty, and each call only
            // runs UpdatePhase.
            if (validPlacementList.Count > 0) {

                for (int u = 0; u < totalUnitsToPlace; u++) {
                    int randomNumber = UnityEngine.Random.Range(0, 100); 
                    bool placeOnVP = false;
                    reinforcementMapArea = null;
                    
                    if (randomNumber < 90 && difficulty == Defines.AIDifficulty.Hard || randomNumber < 60 && difficulty == Defines.AIDifficulty.Normal) {
                        placeOnVP = true;
                    }

                    if (placeOnVP) {
                        Debug.Log("Trying to find weakest victory point");
                        reinforcementMapArea = GetWeakestVictoryPoint(player.side, validPlacementList);
                    }

                    // The random fallback covers both a failed victory-point roll and a null
                    // result from GetWeakestVictoryPoint.
                    if (reinforcementMapArea == null) {
                        Debug.Log("Picking random placement from the phase.validPlacementList [" + phase.validPlacementList.Count + "]");
                        int validPlacementIndex = UnityEngine.Random.Range(0, validPlacementList.Count);
                        reinforcementMapArea = phase.validPlacementList[validPlacementIndex];
                        Debug.Log("validPlacementIndex = " + validPlacementIndex);
                    }

                    reinforcementMapAreaList.Add(reinforcementMapArea);
                    Debug.Log("reinforcementMapArea = " + reinforcementMapArea);
                    reinforcementMapArea.AddAdjustedUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));
                }

            }

            reinforcementMapAreaList.Sort();
            reinforcementIndex = 0;
            reinforcementsCalculated = true;
        }

        if (reinforcementMapAreaList.Count > 0) {

            if (phase.reinforcementsToPlace > 0) {
                // The count runs upward from 1: with 5 total and 3 still to place, this shows 3 of
                // 5.
                gc.SetHelpSubText("Placing reinforcement " + (phase.totalReinforcements - phase.reinforcementsToPlace + 1) + " of " + phase.totalReinforcements);
            }

            else if (phase.fledUnitsToPlace > 0) {
                gc.SetHelpSubText("Placing fled unit " + (phase.totalFledUnits - phase.fledUnitsToPlace + 1) + " of " + phase.totalFledUnits);

            }

            // The post-increment consumes one planned pick per call. The index is not checked
            // against the list length, so calls must stop once every planned unit has been placed.
            reinforcementMapArea = reinforcementMapAreaList[reinforcementIndex++];
            
            // The camera moves only when the area differs from the last one it moved to and the
            // style is not Static, and the wait lasts for the full lerp time.
            if (cameraController.lastMapAreaMovedTo != reinforcementMapArea && aiCameraStyle != Defines.AICamera.Static) {
                cameraController.LerpToMapArea(reinforcementMapArea, aiCameraStyle);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }

            phase.lastMapUnitPlaced.Clear();
            reinforcementMapArea.SetHighlighted(true, gc.mapColorAIHighlight, false);
            yield return new WaitForSeconds(aiDelay);
            phase.PlaceUnit(reinforcementMapArea);
            yield return new WaitForSeconds(aiDelay);
            reinforcementMapArea.SetHighlighted(false, gc.mapColorClear, false);
        }

        // This runs on every call, including when no placements were planned.
        phase.UpdatePhase();
    }
}
