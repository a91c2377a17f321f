/*
 * Runs the computer player for one side through the additional-units, reinforcements, movement and
 * battle phases. Each round it makes a weighted random plan, per side, to aim at a colony, at no
 * colony or at natives. PlanMovements turns that plan into candidate area lists. It scores one
 * MovementPlanning per movement card and per event-card prefix through CalculateMovementPlan,
 * CalculateArmiesFromAreaList and AddArmyToMovementPlan, then keeps the best one in
 * selectedMovementPlan. The reinforcement placement and the movement phase later replay that
 * stored plan. Each Process coroutine handles one step of a phase per call, moving the camera and
 * waiting between steps, and hands control back through UpdatePhase or EndPhase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ColonyAI : BaseAI
{
    #region Public Fields

    /// <summary>
    /// Added on top of the total colony weight when the target type is rolled. With a total colony
    /// weight of 30 the die runs from 1 to 32: 1–30 gives Colony, 31 gives NoColony and 32 gives
    /// Natives.
    /// </summary>
    public static readonly int noColonyWeight = 1;
    /// <summary>
    /// Last band of the target-type roll, so Natives wins exactly one value of the die whatever the
    /// colony weights are.
    /// </summary>
    public static readonly int nativesWeight = 1;

    /// <summary>
    /// Set to false by InitAdditionalUnitsPhase and to true after the first camera move, so the
    /// camera returns to its default position only once per additional-units phase.
    /// </summary>
    public bool cameraReset;
    /// <summary>
    /// Position in selectedMovementPlan.armies of the next army to execute. InitMovementPhase
    /// resets it and each CreateArmy step advances it.
    /// </summary>
    public int armyIndex;

    #endregion Public Fields

    #region Protected Fields

    /// <summary>
    /// Camera position saved when a phase starts and restored when that phase ends, unless the AI
    /// camera style is Static.
    /// </summary>
    protected Vector3 lastCameraPosition;
    /// <summary>
    /// Read cursor into placementMapAreaList. It is reset to zero after the list is rebuilt and
    /// advances by one for each unit placed.
    /// </summary>
    protected int placementIndex = 0;
    /// <summary>
    /// One entry per unit to place, filled by InitAdditionalUnitsPhase and consumed by
    /// ProcessAdditionalUnitsPhase. An area appears once for each unit it will receive.
    /// </summary>
    protected List<MapArea> placementMapAreaList = new List<MapArea>();
    /// <summary>
    /// Replaced by the list that GetControlledColoniesByFaction returns each time the
    /// additional-units phase starts. It feeds the weakest-colony choice.
    /// </summary>
    protected List<Defines.Colony> controlledColonyList = new List<Defines.Colony>();

    #endregion Protected Fields

    #region Private Fields

    /// <summary>
    /// Holds only the British and American keys, which the constructor creates. Looking up any
    /// other side throws KeyNotFoundException.
    /// </summary>
    private Dictionary<Defines.Side, RoundPlanning> roundPlanningBySide = new Dictionary<Defines.Side, RoundPlanning>();
    /// <summary>
    /// Base attractiveness of each colony as a round target; a higher value makes the colony more
    /// likely to be rolled. SetupRoundPlan reads it with the indexer, so any colony in a scenario
    /// that is missing here would throw.
    /// </summary>
    private Dictionary<Defines.Colony, int> colonyWeights = new Dictionary<Defines.Colony, int> {

        {Defines.Colony.Delaware, 4},
        {Defines.Colony.RhodeIsland, 4},
        {Defines.Colony.Connecticut, 3},
        {Defines.Colony.Georgia, 3},
        {Defines.Colony.Massachusetts, 3},
        {Defines.Colony.NewHampshire, 3},
        {Defines.Colony.NewJersey, 3},
        {Defines.Colony.Maine, 2},
        {Defines.Colony.Maryland, 2},
        {Defines.Colony.NewYork, 1},
        {Defines.Colony.NorthCarolina, 1},
        {Defines.Colony.NovaScotia, 1},
        {Defines.Colony.SouthCarolina, 1},
        {Defines.Colony.Pennsylvania, 1},
        {Defines.Colony.Quebec, 1},
        {Defines.Colony.Virginia, 1},
    };

    /// <summary>
    /// The outer key is a colony the current side controls, and the inner entries are bonuses added
    /// to other colonies' target weights. The bonuses are not symmetric: Rhode Island adds 1 to
    /// Massachusetts, while Massachusetts adds 2 to Rhode Island. SetupRoundPlan reads
    /// gs.colonyControl for every outer key, so each of these colonies must have an entry there
    /// even if the scenario does not use it.
    /// </summary>
    private Dictionary<Defines.Colony, Dictionary<Defines.Colony, int>> colonyControlModifiers = new Dictionary<Defines.Colony, Dictionary<Defines.Colony, int>> {

        // Delaware increases Maryland and New Jersey
        {
            Defines.Colony.Delaware, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.Maryland, 1 },
                { Defines.Colony.NewJersey, 1 },
            }
        },
        // Rhode Island increases Connecticut and Massachusetts
        {
            Defines.Colony.RhodeIsland, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.Connecticut, 2 },
                { Defines.Colony.Massachusetts, 1 },
            }
        },
        // Connecticut increases Rhode Island, Massachusetts and New Jersey
        {
            Defines.Colony.Connecticut, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.RhodeIsland, 2 },
                { Defines.Colony.Massachusetts, 1 },
                { Defines.Colony.NewJersey, 1 },
            }
        },
        // Georgia increases South Carolina
        {
            Defines.Colony.Georgia, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.SouthCarolina, 3 },
            }
        },
        // Massachusetts increases Rhode Island, New Hampshire and New York
        {
            Defines.Colony.Massachusetts, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.RhodeIsland, 2 },
                { Defines.Colony.NewHampshire, 2 },
                { Defines.Colony.NewYork, 1 },
            }
        },
        // New Hampshire increases Maine, Massachusetts and Quebec
        {
            Defines.Colony.NewHampshire, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.Maine, 3 },
                { Defines.Colony.Massachusetts, 1 },
                { Defines.Colony.Quebec, 1 },
            }
        },
        // New Jersey increases Connecticut and Maryland
        {
            Defines.Colony.NewJersey, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.Connecticut, 1 },
                { Defines.Colony.Maryland, 1 },
            }
        },
        // Maine increases New Hampshire and Nova Scotia
        {
            Defines.Colony.Maine, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.NewHampshire, 3 },
                { Defines.Colony.NovaScotia, 1 },
            }
        },
        // Maryland increases Delaware, New Jersey and Virginia
        {
            Defines.Colony.Maryland, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.Delaware, 1 },
                { Defines.Colony.NewJersey, 1 },
                { Defines.Colony.Virginia, 1 },
            }
        },
        // New York increases Connecticut, Massachusetts, New Hampshire and New Jersey
        {
            Defines.Colony.NewYork, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.Connecticut, 1 },
                { Defines.Colony.Massachusetts, 1 },
                { Defines.Colony.NewHampshire, 1 },
                { Defines.Colony.NewJersey, 1 },
            }
        },
        // North Carolina increases South Carolina
        {
            Defines.Colony.NorthCarolina, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.SouthCarolina, 3 },
            }
        },
        // Nova Scotia increases Maine
        {
            Defines.Colony.NovaScotia, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.Maine, 1 },
            }
        },
        // South Carolina increases Georgia and North Carolina
        {
            Defines.Colony.SouthCarolina, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.Georgia, 3 },
                { Defines.Colony.NorthCarolina, 2 },
            }
        },
        // Pennsylvania increases nothing
        {
            Defines.Colony.Pennsylvania, new Dictionary<Defines.Colony, int>()
        },
        // Quebec increases New Hampshire and Maine
        {
            Defines.Colony.Quebec, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.NewHampshire, 2 },
                { Defines.Colony.Maine, 1 },
            }
        },
        // Virginia increases Maryland
        {
            Defines.Colony.Virginia, new Dictionary<Defines.Colony, int> {

                { Defines.Colony.Maryland, 3 },
            }
        },
    };

    /// <summary>
    /// Null from InitReinforcementsPhase until PlanMovements fills it during the reinforcements
    /// phase. Reinforcement placement and every movement-phase stage read it without a null check.
    /// </summary>
    private MovementPlanning selectedMovementPlan;
    #endregion Private Fields

    #region Public Constructors

    /// <summary>
    /// Logs both weight tables and creates an empty RoundPlanning for each of the two playable
    /// sides. Planning state therefore lasts as long as this AI instance.
    /// </summary>
    public ColonyAI(GameState gameState) : base(gameState)
    {
        gc.WriteDebug("COLONY WEIGHTS");
        
        foreach(KeyValuePair<Defines.Colony, int> kvp in colonyWeights)
        {
            gc.WriteDebug(kvp.Key + " = " + kvp.Value);
        }

        gc.WriteDebug("=============");
        gc.WriteDebug("COLONY MODIFIERS");

        // Writes each controlling colony followed by the bonus it gives every affected colony, for
        // example "Georgia =>" then "  SouthCarolina: +3".
        foreach (KeyValuePair<Defines.Colony, Dictionary<Defines.Colony, int>> outerKVP in colonyControlModifiers)
        {
            gc.WriteDebug(outerKVP.Key + " => ");

            foreach(KeyValuePair<Defines.Colony, int> innerKVP in outerKVP.Value)
            {
                gc.WriteDebug("  " + innerKVP.Key + ": +" + innerKVP.Value);
            }             
        }

        gc.WriteDebug("=============");

        // Neutral gets no entry, so the AI can only be driven for the British or American side.
        roundPlanningBySide[Defines.Side.British] = new RoundPlanning();
        roundPlanningBySide[Defines.Side.American] = new RoundPlanning();

    }

    #endregion Public Constructors

    #region Public Methods

    /// <summary>
    /// Chooses what the current side goes after this round and stores the choice in its
    /// RoundPlanning. It weights every unowned scenario colony, rolls a target type against those
    /// weights plus the two fixed weights, rolls a specific colony if the type is Colony, and
    /// records the round so that InitReinforcementsPhase does not plan again until the round
    /// changes.
    /// </summary>
    public void SetupRoundPlan()
    {
        Player player = gs.GetCurrentPlayer();
        RoundPlanning rpPlanning = roundPlanningBySide[player.side];

        gc.WriteDebug("CREATING PLAN FOR ROUND FOR [" + player.side + "]");       
        gc.WriteDebug("=============");
        gc.WriteDebug("CALCULATE MODIFIED WEIGHTS");

        // Calculate modified weights
        int totalWeight = 0;
        // Only colonies the side does not own get an entry here, so owned colonies can never be
        // rolled as a target.
        Dictionary<Defines.Colony, int> modifiedWeights = new Dictionary<Defines.Colony, int>();

        gc.WriteDebug("Total Colonies = " + gs.scenario.colonies.Count);

        // Walks the scenario's colony list rather than the weight table, so only colonies used in
        // this scenario are weighed.
        for (int j = 0; j < gs.scenario.colonies.Count; j++)
        {
            Defines.Colony colony = gs.scenario.colonies[j];

            // Do not change control of already owned colonies.
            if (gs.colonyControl[colony] == player.side)
            {
                gc.WriteDebug("# " + colony + ": 0 (owned)");
            }
            else
            {
                // Throws KeyNotFoundException if the scenario contains a colony with no base
                // weight.
                int baseWeight = colonyWeights[colony];
                int modifierIncrease = 0;

                // Every owned colony that lists this colony adds its bonus. For example, a side
                // owning Rhode Island and New York gives Massachusetts 3 + 1 + 1 = 5.
                foreach (KeyValuePair<Defines.Colony, Dictionary<Defines.Colony, int>> kvp in colonyControlModifiers)
                {
                    // Other colonies can modifier weights of this colony
                    if (gs.colonyControl[kvp.Key] == player.side)
                    {
                        if (kvp.Value.ContainsKey(colony))
                        {
                            modifierIncrease += kvp.Value[colony];
                        }
                    }                     
                }

                // The modified weight is never below the base weight, because every bonus in the
                // table is positive.
                baseWeight += modifierIncrease;
                gc.WriteDebug("# " + colony + ": " + baseWeight + " (+" + modifierIncrease + " applied)");
                // totalWeight becomes the width of the Colony band in the target-type roll. It is
                // zero when the side owns every scenario colony.
                totalWeight += baseWeight;
                modifiedWeights.Add(colony, baseWeight);
            }
        }

        gc.WriteDebug("=============");
        gc.WriteDebug("DETERMINE TARGET TYPE");

        // Determine Target Type
        {
            // Builds cumulative upper bounds: Colony up to totalWeight, then NoColony one higher,
            // then Natives one higher again. When totalWeight is 0 the Colony bound is 0 and
            // cannot be reached by a roll of at least 1.
            int currentWeight = 0;
            List<AITargetWeight> aiTargetWeights = new List<AITargetWeight>();

            currentWeight += totalWeight;
            aiTargetWeights.Add(new AITargetWeight(AITarget.Colony, currentWeight));

            currentWeight += noColonyWeight;
            aiTargetWeights.Add(new AITargetWeight(AITarget.NoColony, currentWeight));

            currentWeight += nativesWeight;
            aiTargetWeights.Add(new AITargetWeight(AITarget.Natives, currentWeight));

            for (int j = 0; j < aiTargetWeights.Count; j++)
            {
                AITargetWeight tar = aiTargetWeights[j];
                gc.WriteDebug("Target Weight [" + tar.target + "]:" + tar.weight);
            }

            gc.WriteDebug("Dice Range = 1 to " + currentWeight);

            // Unity's integer Random.Range excludes its upper bound, so adding one gives a roll
            // from 1 to currentWeight inclusive.
            int rollResult = UnityEngine.Random.Range(1, currentWeight + 1);

            gc.WriteDebug("Target Selection Dice Result = " + rollResult);

            // The first band whose bound is at least the roll wins. The last bound equals
            // currentWeight, so some band is always chosen.
            for (int j = 0; j < aiTargetWeights.Count; j++)
            {
                if (rollResult <= aiTargetWeights[j].weight)
                {
                    rpPlanning.targetType = aiTargetWeights[j].target;
                    break;
                }
            }

            gc.WriteDebug("Target Selection Complete = " + rpPlanning.targetType);

            // Perform some checks to make last target type was valid
            rpPlanning.targetColony = null;

            // A specific colony is rolled only for the Colony type. For NoColony and Natives,
            // targetColony stays null.
            if (rpPlanning.targetType == AITarget.Colony)
            {
                gc.WriteDebug("=============");
                gc.WriteDebug("SELECT COLONY TARGET");

                // Determine Colony Targets
                currentWeight = 0;
                // This local hides the field of the same name and holds running totals rather than
                // base weights. Modified weights Delaware 4 and Georgia 3 become bounds 4 and 7,
                // so a roll of 5 picks Georgia.
                List<KeyValuePair<Defines.Colony, int>> colonyWeights = new List<KeyValuePair<Defines.Colony, int>>();

                foreach (KeyValuePair<Defines.Colony, int> kvp in modifiedWeights)
                {
                    currentWeight += kvp.Value;
                    colonyWeights.Add(new KeyValuePair<Defines.Colony, int>(kvp.Key, currentWeight));
                }

                for (int j = 0; j < colonyWeights.Count; j++)
                {
                    KeyValuePair<Defines.Colony, int> tar = colonyWeights[j];
                    gc.WriteDebug("Target Weight [" + tar.Key + "]:" + tar.Value);
                }

                gc.WriteDebug("Dice Range = 1 to " + currentWeight);

                // The roll covers 1 to the sum of all modified weights, so each colony's chance is
                // its weight divided by that sum.
                rollResult = UnityEngine.Random.Range(1, currentWeight + 1);

                gc.WriteDebug("Colony Selection Dice Result = " + rollResult);

                // The pick uses the same first-bound-at-least-the-roll rule as the target-type
                // roll.
                for (int j = 0; j < colonyWeights.Count; j++)
                {
                    if (rollResult <= colonyWeights[j].Value)
                    {
                        rpPlanning.targetColony = colonyWeights[j].Key;
                        break;
                    }
                }

                gc.WriteDebug("Colony Selection Complete = " + rpPlanning.targetColony);

                // No legal target colony, so change the target type
                if (rpPlanning.targetColony == null)
                {
                    // Falls back to NoColony so PlanMovements never builds list A around a null
                    // colony.
                    rpPlanning.targetType = AITarget.NoColony;
                }
            }

            // InitReinforcementsPhase compares against this value, so the plan is made once per
            // side per round.
            rpPlanning.lastRoundPlanned = gs.round;
        }
    }

    /// <summary>
    /// Processing of the "Additional Units" Phase.  We are placing as many units as specified into a
    /// valid range.  In later phases the AI should consider a more stratetgic placement of units for
    /// attack or defence related scanirios.
    /// </summary>
    public override void InitAdditionalUnitsPhase()
    {
        Player player = gs.GetCurrentPlayer();
        AdditionalUnitsPhase phase = (AdditionalUnitsPhase) gs.phaseLookup[gs.currentPhase];
        Defines.AIDifficulty difficulty = GetDifficulty();

        // Collect all of the colonies that this player either controls or holds one ore more cities in.
        controlledColonyList.Clear();
        // The list is replaced by the returned one, so the Clear above only empties the old list
        // object.
        controlledColonyList = gc.GetControlledColoniesByFaction(gs, player.faction);

        // Aggregate additional Units for the placement.
        lastCameraPosition = cameraController.transform.position;
        // Placements from any earlier additional-units phase are discarded before new ones are
        // chosen.
        placementMapAreaList.Clear();

        MapArea chosenForPlacement = null;

        // Add placements for the player to make.
        for (int i = 0; i < phase.unitsToPlace; i++)
        {
            // The weakest colony is recomputed for every unit, so placements made earlier in this
            // loop can change the choice for later ones.
            Defines.Colony weakestColony = GetWeakestColonyVsNeighbours(player.side, controlledColonyList);
            ColonyData colonyData = gc.colonyData[weakestColony];

            // The roll runs from 0 to 99. Hard enters the weakest-colony branch for 95 of those
            // values and Normal for 60. Any other difficulty always takes the random branch.
            int placementRoll = UnityEngine.Random.Range(0, 100);

            // On Hard there is a 95% chance (60% on Normal) that we place into the weakest colony.
            if ((placementRoll < 95 && difficulty == Defines.AIDifficulty.Hard) ||
                (placementRoll < 60 && difficulty == Defines.AIDifficulty.Normal))
            {
                // Loop through all possible areas, flagging those with the possibility of unit placement.
                List<MapArea> weakestColonyPossibles = new List<MapArea>();

                // Only areas of the weakest colony where the side already has an adjusted unit
                // count above zero are candidates. These counts include units planned earlier in
                // this loop.
                for (int j = 0; j < colonyData.mapAreas.Count; j++)
                {
                    MapArea area = colonyData.mapAreas[j];
                    if (area.GetAdjustedUnitTypeCount(player.side) > 0)
                    {
                        weakestColonyPossibles.Add(area);
                    }
                }

                // Picks uniformly among the candidate areas. The index would be out of range if no
                // area of the weakest colony qualified.
                chosenForPlacement = weakestColonyPossibles[UnityEngine.Random.Range(0, weakestColonyPossibles.Count)];
            }
            // Randomly choose placement of the remaining placements
            else
            {
                // Any valid placement can be chosen again, so several units may go to the same
                // area.
                chosenForPlacement = phase.validPlacementList[UnityEngine.Random.Range(0, phase.validPlacementList.Count)];
            }


            // The area is recorded once per unit. ProcessAdditionalUnitsPhase replays these
            // entries in order, one per call.
            placementMapAreaList.Add(chosenForPlacement);
            // Marks one planned unit on the area as an adjusted unit, which later weakest-colony
            // and candidate checks in this loop can see. InitMovementPhase clears adjusted units
            // from every map area.
            chosenForPlacement.AddAdjustedUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));
        }

        // Sorting uses MapArea's own comparison, so units are placed in that order rather than in
        // the order they were chosen.
        placementMapAreaList.Sort();
        placementIndex = 0;
        cameraReset = false;
    }

    /// <summary>
    /// Processing of the "Additional Units" Phase.  We are placing as many units as specified into a
    /// valid range.  In later phases the AI should consider a more stratetgic placement of units for
    /// attack or defence related scanirios.
    /// </summary>
    public override IEnumerator ProcessAdditionalUnitsPhase()
    {
        // Places one unit per call. It resets the camera once, updates the help text, ends the
        // phase when nothing is left, and otherwise moves to the next planned area, highlights it,
        // places the unit and calls UpdatePhase so the phase can call this coroutine again.
        AdditionalUnitsPhase phase = (AdditionalUnitsPhase)gs.phaseLookup[gs.currentPhase];

        // cameraReset stops this default-position move from repeating on later calls in the same
        // phase.
        if ( !cameraReset && aiCameraStyle != Defines.AICamera.Static )
        {
            gc.cameraController.LerpToPosition(cameraController.defaultPosition);
            yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            cameraReset = true;
        }

        // The test holds whenever unitsToPlace is at least 1. With totalUnits 5 and unitsToPlace 5
        // the text reads "Placing unit 1 of 5". When nothing is left the text is cleared.
        if ( phase.totalUnits - phase.unitsToPlace + 1 <= phase.totalUnits)
        {
            gc.SetHelpSubText("Placing unit " + (phase.totalUnits - phase.unitsToPlace + 1) + " of " + phase.totalUnits);
        }
        else
        {
            gc.SetHelpSubText(string.Empty);
        }

        // The phase ends here rather than after a placement, so the last placement's UpdatePhase
        // triggers one more call that finishes the phase.
        if (phase.unitsToPlace == 0)
        {
            if (aiCameraStyle != Defines.AICamera.Static)
            {
                cameraController.LerpToPosition(lastCameraPosition);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }

            // End the phase
            phase.EndPhase();
            yield break;
        }

        // Manover the camera to the area where the unit needs to be placed
        MapArea placementMapArea = placementMapAreaList[placementIndex++];

        // placementMapAreaList holds one entry per unit counted at init, so placementIndex stays
        // in step with unitsToPlace as long as each call places exactly one unit. The camera moves
        // only if it is not already over this area.
        if (cameraController.lastMapAreaMovedTo != placementMapArea && aiCameraStyle != Defines.AICamera.Static)
        {
            cameraController.LerpToMapArea(placementMapArea, aiCameraStyle);
            yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
        }

        // The highlight and the two aiDelay waits make each AI placement visible before and after
        // PlaceUnit runs.
        placementMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
        yield return new WaitForSeconds(aiDelay);

        phase.PlaceUnit(placementMapArea);
        yield return new WaitForSeconds(aiDelay);

        placementMapArea.SetHighlighted(false, gc.mapColorClear);

        // Hands control back to the phase, which decides whether this coroutine runs again.
        phase.UpdatePhase();
    }

    /// <summary>
    /// Calculates the movements (if any) that can be performed from the selected move area list criteria.
    /// </summary>
    public void CalculateArmiesFromAreaList(
                            string listName,
                            MovementPlanning movementPlanning,
                            List<MapArea> areaList,
                            Defines.MovementType movementType,
                            int movementRange,
                            int totalUnitsToReinforce,
                            int? maxUnits,
                            bool checkEmptyAreas,
                            Defines.CardSubType cardSubType,
                            bool movementIgnoreEnemies)
    {
        // Removes entries from areaList as it goes, so callers pass a copy. It keeps adding armies
        // to movementPlanning until the list is empty or no movements remain. Consumed areas,
        // reinforcementsUsed and the boat's fixed target are shared with every other pass that
        // uses the same plan.
        Player player = gs.GetCurrentPlayer();
        Defines.Side enemySide = player.side == Defines.Side.American ? Defines.Side.British : Defines.Side.American;
        RoundPlanning rpPlanning = roundPlanningBySide[player.side];

        // Loop through the list to collect the targets that we can hit
        // Loop until we run out of targets to try or hit our movement limit
        while (areaList.Count > 0 && movementPlanning.movementsRemaining > 0)
        {
            // movementsRemaining drops by one inside AddArmyToMovementPlan each time an army is
            // accepted, which is what ends this loop early.
            gc.WriteDebug(listName + " Options Remaining: " + areaList.Count);

            // Pick an option from the potential list of target areas
            int optionIndex = UnityEngine.Random.Range(0, 2);

            // If we have only one item left, then always pick it!
            if (areaList.Count == 1)
            {
                // Only the first two entries can be picked on each pass, and each has an even
                // chance. PlanMovements sorts its lists with the easiest targets first, so the
                // choice leans toward the front: from [X, Y, Z], Z is reachable only after X or Y
                // has been removed.
                optionIndex = 0;
            }

            gc.WriteDebug(listName + " option selected: " + optionIndex);

            // The target is removed from the list before any checks, so a target that fails a
            // check is dropped for the rest of this pass.
            MapArea targetMapArea = areaList[optionIndex];

            // Remove the option from the list.  If we cannot use it then it is discarded.
            areaList.RemoveAt(optionIndex);


            // Are we using a boat movement card which forces a specific target?
            if (cardSubType == Defines.CardSubType.BoatMovement && movementPlanning.fixedTargetMapArea != null && movementPlanning.fixedTargetMapArea != targetMapArea)
            {

                // AddArmyToMovementPlan sets fixedTargetMapArea for every accepted army. Only boat
                // cards honour it, so after the first boat army every later boat army must share
                // that target.
                continue;
            }

            gc.WriteDebug(listName + " MapArea: " + targetMapArea);
            gc.WriteDebug("Building list of all map areas in range (using the selected movement card)");

            // If this area is already consumed then skip it and pick the next item!
            if (movementPlanning.consumedTargetMapAreas.Contains(targetMapArea))
            {
                gc.WriteDebug(listName + " MapArea is already consumed");
                // A target area gets at most one army from this method per plan.
                continue;
            }

            // Determine what the movement of the card would dictate, and if any of those
            // areas can be impacted.
            gc.WriteDebug("Friendly Side: " + player.side);
            List<MapArea> inMovementRange = new List<MapArea>();
            // The range search starts at the target, so the areas it returns are the possible
            // sources of an army that can reach it with this card's movement type and range.
            gc.GetMapAreasInRange(inMovementRange, targetMapArea, movementType, player.side, movementIgnoreEnemies, movementRange, true);

            for (int i = 0; i < inMovementRange.Count; i++)
            {
                gc.WriteDebug("  # " + inMovementRange[i]);
            }

            gc.WriteDebug("Building potential army list");

            // We determine which of the areas that are to be impacted by the card have the best combination possible of
            // units that can (presented in some sort of preference order) in order to provide the maximum attack strategy.
            List<Army> potentialArmyList = new List<Army>();

            // Builds one candidate army per unused source. Each candidate is used only to rank
            // sources, and the army that is finally accepted is rebuilt from scratch.
            for (int i = 0; i < inMovementRange.Count; i++)
            {
                MapArea sourceMapArea = inMovementRange[i];

                // Check if the source area is already used
                if (movementPlanning.consumedSourceMapAreas.Contains(sourceMapArea))
                {
                    continue;
                }

                // Begin construction of potential army
                Army potentialArmy = new Army();
                potentialArmy.sourceMapArea = sourceMapArea;
                potentialArmy.targetMapArea = targetMapArea;

                // Counts all of the side's units in the source and decides below whether the
                // source needs reinforcements to be usable.
                int friendlyUnitCount = sourceMapArea.GetUnitTypeCount(player.side);

                gc.WriteDebug("  # " + sourceMapArea.name + " Friendly Unit Count: " + friendlyUnitCount);
                gc.WriteDebug("  # Max Units: " + (maxUnits.HasValue ? maxUnits.ToString() : "N/A"));                

                // Set when the source has none of the faction unit type ((Defines.UnitType)
                // player.faction) but could receive reinforcements because it is a city in a
                // colony the side controls.
                bool requiresReinforcing = false;

                // If there are no forts then it is invalid
                if (sourceMapArea.GetUnitTypeCount((Defines.UnitType) player.faction) == 0)
                {
                    // If the area is not owned or doesn't have a city then it is invalid
                    if (gs.colonyControl[sourceMapArea.colony] != player.side || !sourceMapArea.hasCity)
                    {
                        // A source with no faction-type unit stays usable only if reinforcements
                        // can reach it, that is, if it is a city in a colony the side controls.
                        gc.WriteDebug("    # Cannot be reinforced so ignoring");
                        continue;
                    }
                    else
                    {
                        gc.WriteDebug("    # Requires reinforcement to be valid");
                        requiresReinforcing = true;
                    }                    
                }

                // Sources with fewer than three friendly units face the same city-and-control
                // test. For example, two units in an area of an unowned colony are dropped, while
                // three units including a faction-type unit are kept.
                if (friendlyUnitCount < 3 || requiresReinforcing)
                {
                    gc.WriteDebug("    # Check if this area can be reinforced");

                    // If the area is not owned or doesn't have a city then it is invalid
                    if (gs.colonyControl[sourceMapArea.colony] != player.side || !sourceMapArea.hasCity)
                    {
                        gc.WriteDebug("    # Cannot be reinforced so ignoring");
                        continue;
                    }
                }

                // Every reinforceable source gets all the reinforcements still unplanned, added as
                // one faction-type unit. With 4 to reinforce and 1 already used, that unit has a
                // count of 3. It only raises the source's ranking.
                if (gs.colonyControl[sourceMapArea.colony] == player.side && sourceMapArea.hasCity)
                {
                    gc.WriteDebug("    # Can be reinforced");
                    potentialArmy.reinforcementsAdded = true;
                    potentialArmy.AddUnit(new MapUnit(player.side, (Defines.UnitType) player.faction, totalUnitsToReinforce - movementPlanning.reinforcementsUsed));
                }

                // AddOptimizedUnits picks which of the source's units join the army, and receives
                // maxUnits, which holds the boat limit or is null.
                AddOptimizedUnits(potentialArmy, maxUnits);

                gc.WriteDebug("  # Potential Army: " + potentialArmy);

                potentialArmyList.Add(potentialArmy);
            }

            // No usable source can reach this target, so the loop moves on. The target has already
            // been removed from the list.
            if ( potentialArmyList.Count == 0 )
            {
                continue;
            }

            gc.WriteDebug("# Order the areas by which can take the most Units into battle");

            // Sorts descending by unit count, so the sources that can send the most units come
            // first.
            potentialArmyList.Sort((a, b) => b.GetUnitCount().CompareTo(a.GetUnitCount()));            

            for ( int i = 0; i < potentialArmyList.Count; i++ )
            {
                Army army = potentialArmyList[i];
                gc.WriteDebug("  #" + army.sourceMapArea + ": " + army.GetUnitCount());
            }

            // When we are assessing empty areas
            if ( checkEmptyAreas)
            {
                // Only list B passes checkEmptyAreas as true. Because the native branch below is
                // the else of this test, native-held targets in list B go on to the enemy check
                // instead.
                if (targetMapArea.mapUnits.Count == 0)
                {
                    gc.WriteDebug("# Target area is empty");

                    // Choose a random combination and move into the target map area!
                    Army potentialArmy = potentialArmyList[UnityEngine.Random.Range(0, potentialArmyList.Count)];
                    // A fresh army takes only the randomly chosen source. This leaves out the
                    // hypothetical reinforcement unit added while ranking, and no reinforcements
                    // are recorded for an empty target.
                    Army army = new Army();
                    army.sourceMapArea = potentialArmy.sourceMapArea;
                    army.targetMapArea = targetMapArea;
                    army.planningDebug = listName + ": Check Empty Areas";

                    AddOptimizedUnits(army, maxUnits);

                    gc.WriteDebug("# Final Army: " + army);

                    // An empty target is taken without simulating a battle and without counting
                    // one.
                    AddArmyToMovementPlan(movementPlanning, army);

                    continue;
                }
            }
            // At this point we know that we have moved a unit into this area and have enough
            // units within that area either from this move or previous moves to take it.
            else if ( targetMapArea.GetUnitTypeCount(Defines.Side.Neutral) > 0)
            {
                // Native-held targets are accepted without a battle simulation. Any source that
                // reached this point will do, and one is chosen at random.
                gc.WriteDebug("# Target area is native controlled");

                // Choose a random combination and move into the target map area!
                Army potentialArmy = potentialArmyList[UnityEngine.Random.Range(0, potentialArmyList.Count)];
                Army army = new Army();
                army.sourceMapArea = potentialArmy.sourceMapArea;
                army.targetMapArea = targetMapArea;
                army.planningDebug = listName + ": [1]";

                AddOptimizedUnits(army, maxUnits);

                gc.WriteDebug("# Final Army: " + army);

                AddArmyToMovementPlan(movementPlanning, army);

                continue;
            }

            // Targets holding enemy units are accepted only when a simulated battle is likely
            // enough to be won. Targets with neither natives nor enemies, reached outside list B,
            // add nothing.
            if (targetMapArea.GetUnitTypeCount(enemySide) > 0)
            {
                // Check if the AI can win the battle and provide possible improvements to add units.
                // To do this we will simulate the battle.
                bool foundPotential = false;

                // Keeps trying candidates, again choosing only between the first two, until one
                // passes the simulation or the candidates run out. A failed candidate is removed
                // at the end of each pass.
                while (potentialArmyList.Count > 0 && !foundPotential)
                {
                    gc.WriteDebug("# Potential Army Options Remaining: " + potentialArmyList.Count);

                    // Pick an option from the potential list of army areas
                    optionIndex = UnityEngine.Random.Range(0, 2);

                    // If we have only one item left, then always pick it!
                    if (potentialArmyList.Count == 1)
                    {
                        optionIndex = 0;
                    }

                    gc.WriteDebug("# Potential Army option selected: " + optionIndex);

                    // The candidate list is sorted largest first, so the choice is between the two
                    // biggest candidates still left.
                    Army potentialArmy = potentialArmyList[optionIndex];

                    // Check if the source area from which we attempt to conquer is already used
                    if (movementPlanning.consumedSourceMapAreas.Contains(potentialArmy.sourceMapArea))
                    {
                        // Sources used by armies accepted earlier in this plan cannot send a
                        // second army.
                        potentialArmyList.Remove(potentialArmy);
                        continue;
                    }

                    // If we can reinforce then to do this we need to get the minimum number of units we can place in that
                    // area to take it.  Then the units needed for reinforcement are the bare minimum and thus we take the area
                    //  without the rest of the units we need to reinforce and can instead use them elsewhere.
                    if (potentialArmy.reinforcementsAdded && (totalUnitsToReinforce - movementPlanning.reinforcementsUsed > 0))
                    {
                        gc.WriteDebug("# Reinforcements can be added so we need to find the minimum that is required to take.");

                        // The test army holds the source's own units and no reinforcements. The
                        // loop below adds reinforcements one at a time to find the fewest needed.
                        Army testArmy = new Army();
                        testArmy.sourceMapArea = potentialArmy.sourceMapArea;
                        testArmy.targetMapArea = targetMapArea;
                        AddOptimizedUnits(testArmy, maxUnits);

                        gc.WriteDebug("# Test Army: " + testArmy);

                        // Now we take the test army and see the minimum amount of units we can add to that area to take it.
                        // We start with 1 reinforced unit and see if the simulated battle will allow us to take the area.
                        int i = 0;
                        // Tries reinforcement counts from 0 up to the number still unplanned and
                        // stops at the first count that gives a win chance of at least 0.95. With
                        // 3 left and success first at 2, the army gets 2 and the other 1 stays
                        // free for later armies. If no count succeeds, foundPotential stays false
                        // and the candidate is discarded.
                        for (; i <= (totalUnitsToReinforce - movementPlanning.reinforcementsUsed); i++)
                        {
                            // Check the maximum we can have (if we have a maximumj)
                            if (maxUnits.HasValue)
                            {
                                // On boat cards, counts that would push the army past maxUnits end
                                // the search.
                                if (maxUnits.HasValue && testArmy.GetUnitCount() + i > maxUnits)
                                {
                                    break;
                                }
                            }

                            List<MapUnit> combatUnitList = new List<MapUnit>();

                            // Load the test army
                            combatUnitList.AddRange(ObjectCopier.Clone(testArmy.GetUnits()));

                            // Load the enemy army
                            combatUnitList.AddRange(ObjectCopier.Clone(targetMapArea.mapUnits));

                            gc.WriteDebug("  # Testing with " + i + " reinforcements added");

                            // We do not need to add an extra unit for reinforcement to a map area with no
                            // units at the start of the list since we already know the unit being moved into
                            // that area is already win-able.
                            if ( i > 0 )
                            {
                                // With zero reinforcements the battle is simulated on the test
                                // army and the enemy alone.
                                combatUnitList.Add(new MapUnit(player.side, (Defines.UnitType) player.faction, i));
                            }                           

                            // Simulate the battle
                            double combatSuccessChance = GetSimulatedCombatSuccessChance(player.side, combatUnitList, 30);


                            // The logged percentage is rounded down, so 0.957 shows as 95%.
                            gc.WriteDebug("  # Success Chance: " + Mathf.Floor((float)combatSuccessChance * 100f) + "%");

                            // Go for this option...
                            if (combatSuccessChance >= 0.95)
                            {
                                gc.WriteDebug("  # Army Found!");
                                foundPotential = true;
                                break;
                            }
                        }

                        // We found our final solution so lets add it to the ArmyPlanning!
                        if (foundPotential)
                        {

                            // The accepted army is rebuilt from its source, and then exactly i
                            // faction-type units are added. The hypothetical reinforcement unit
                            // from the ranking step is not carried over.
                            Army army = new Army();
                            army.sourceMapArea = potentialArmy.sourceMapArea;
                            army.targetMapArea = targetMapArea;
                            army.planningDebug = listName + ": [2 with Reinforcements]";

                            AddOptimizedUnits(army, maxUnits);

                            // The unit is added even when i is 0, giving a reinforcement entry
                            // with a count of zero.
                            army.AddUnit(new MapUnit(player.side, (Defines.UnitType) player.faction, i));

                            // Dictionary.Add throws on a repeated key. Each source is consumed
                            // once accepted, so it is added here at most once per plan.
                            movementPlanning.reinforcementMapAreaLookup.Add(army.sourceMapArea, i);
                            // reinforcementsUsed lowers the reinforcements that later armies in
                            // this plan can draw on.
                            movementPlanning.reinforcementsUsed += i;

                            gc.WriteDebug("# Final Army: " + army);

                            AddArmyToMovementPlan(movementPlanning, army);

                            continue;
                        }
                    }
                    else
                    {
                        // This branch covers candidates without reinforcements and the case where
                        // none are left. It runs a single simulation against a stricter bar: the
                        // chance must be above 0.9, compared with at least 0.95 when
                        // reinforcements are searched.
                        gc.WriteDebug("# Reinforcements cannot be added so simulate the battle.");

                        List<MapUnit> combatUnitList = new List<MapUnit>();

                        // Load the potential army
                        combatUnitList.AddRange(ObjectCopier.Clone(potentialArmy.GetUnits()));

                        // Load the enemy army
                        combatUnitList.AddRange(ObjectCopier.Clone(targetMapArea.mapUnits));

                        // Simulate the battle
                        double combatSuccessChance = GetSimulatedCombatSuccessChance(player.side, combatUnitList, 30);


                        gc.WriteDebug("# Success Chance: " + Mathf.Floor((float)combatSuccessChance * 100f) + "%");

                        // If this test fails, the candidate falls through to the removal below and
                        // the loop tries another.
                        if ( combatSuccessChance > 0.9 )
                        {
                            // Rebuilt from the source so the army holds only the units
                            // AddOptimizedUnits picks and no reinforcement entry.
                            Army army = new Army();
                            army.sourceMapArea = potentialArmy.sourceMapArea;
                            army.targetMapArea = targetMapArea;
                            army.planningDebug = listName + ": [2 without Reinforcements]";

                            AddOptimizedUnits(army, maxUnits);

                            gc.WriteDebug("# Final Army: " + army);

                            AddArmyToMovementPlan(movementPlanning, army);
                            foundPotential = true;
                            continue;
                        }
                        
                    }
                    // Reached only after a candidate fails. Removing it lets the next pass choose
                    // from the remaining ones.
                    potentialArmyList.Remove(potentialArmy);
                }
            }
        }
    }

    /// <summary>
    /// Calculates the most suitable movement plan given the specified parameters.
    /// </summary>
    public MovementPlanning CalculateMovementPlan(Card card, List<Card> eventCardsPlayed, int totalUnitsToReinforce, List<MapArea> areaListA, List<MapArea> areaListB, List<MapArea> areaListC)
    {
        // Builds one complete plan for a single movement card and one set of event cards. It works
        // out movements, range, movement type and the boat limit. It then fills armies from lists
        // A, B and C in that order, and then from three fallback passes: native areas, enemy areas
        // the side can beat, and extra armies for battles already planned. Each pass runs only
        // while movements remain.
        Player player = gs.GetCurrentPlayer();
        Defines.Side enemySide = player.side == Defines.Side.American ? Defines.Side.British : Defines.Side.American;
        // Each call starts from a fresh plan, so plans for different cards share no consumed areas
        // or reinforcements.
        MovementPlanning movementPlanning = new MovementPlanning();
        movementPlanning.card = card;
        movementPlanning.eventCardsPlayed = eventCardsPlayed;

        // Check for status effects on movement
        bool movementIgnoreEnemies = false;

        // Movement event cards add extra armies and extra range, and raise the army multiplier
        // from its base of 1. For example, 2 card armies with one event of multiplier 1 and bonus
        // 1 give (2 × 2) + 1 = 5 movements.
        int extraMovementArmies = 0;
        int extraMovementRange = 0;
        int movementArmyMultiplier = 1;

        // Initial movement amount
        int movementRange = 0;

        // Every event card passed in is applied. Only MovementBonus, ArmyBonus and the
        // MoveFriendlyAreasLikeBoats status effect change the numbers.
        for (int i = 0; i < eventCardsPlayed.Count; i++)
        {
            Card eventCard = eventCardsPlayed[i];

            gc.WriteDebug("EVENT CARD [" + i + "]: " + eventCard.uid);

            if (eventCard.subType == Defines.CardSubType.MovementBonus || eventCard.subType == Defines.CardSubType.ArmyBonus)
            {
                extraMovementArmies += eventCard.armyBonus;
                extraMovementRange += eventCard.movementCount;
                movementArmyMultiplier += eventCard.armyMultiplier;
            }
            else if (eventCard.subType == Defines.CardSubType.StatusEffect)
            {
                // This status effect sets the flag that is passed to every GetMapAreasInRange call
                // in this plan.
                if (eventCard.statusEffect == Defines.StatusEffect.MoveFriendlyAreasLikeBoats)
                {
                    movementIgnoreEnemies = true;
                }
            }
        }

        // Work out movement range
        movementRange = card.movementCount + extraMovementRange;

        // Work out how many armies we can move!
        movementPlanning.movementsRemaining = (card.movementArmies * movementArmyMultiplier) + extraMovementArmies;

        // movementsRemaining now limits how many armies every pass below can add.
        gc.WriteDebug("Movement Armies: " + movementPlanning.movementsRemaining);
        gc.WriteDebug("Movement Range: " + movementRange);

        // Work out the movement type!
        Defines.MovementType movementType = Defines.MovementType.Land;

        // Is this a boat or warship movement?
        if (card.subType == Defines.CardSubType.BoatMovement || card.subType == Defines.CardSubType.WarshipMovement)
        {
            // Boat and warship cards search in water. All other cards move over land.
            movementType = Defines.MovementType.Water;
        }

        // Boat movement is limited to 3 units.
        int? maxUnits = null;
        if (card.subType == Defines.CardSubType.BoatMovement)
        {
            // Only boat cards set a unit cap. For every other card maxUnits stays null and no cap
            // applies.
            maxUnits = MovementPhase.boatUnitLimit;
        }

        // List A is always checked on Hard, 90% of the time on Normal and 60% of the time on Easy.
        int itemListAExecutionDiceRoll = UnityEngine.Random.Range(1, 100);
        // Unity's integer range excludes the top value, so the roll runs from 1 to 99. Hard always
        // runs list A, Normal runs it on 90 of the 99 values and Easy on 60. Any other difficulty
        // never runs it.
        Defines.AIDifficulty difficulty = GetDifficulty();
        gc.WriteDebug("@@@@@ difficulty = " + GetDifficulty());

        // List A!
        if (difficulty == Defines.AIDifficulty.Hard
            || (itemListAExecutionDiceRoll <= 90 && difficulty == Defines.AIDifficulty.Normal)
            || (itemListAExecutionDiceRoll <= 60 && difficulty == Defines.AIDifficulty.Easy))
        {
            gc.WriteDebug("@@@@@ ListA");

            // List A is copied because CalculateArmiesFromAreaList removes entries. The same lists
            // are reused for the next card PlanMovements tries.
            List<MapArea> listAClone = new List<MapArea>(areaListA);
            CalculateArmiesFromAreaList(
                "ListA",
                movementPlanning,
                listAClone,
                movementType,
                movementRange,
                totalUnitsToReinforce,
                maxUnits,
                false,
                card.subType,
                movementIgnoreEnemies);
        }

        // List B is always checked on Hard and Normal, and 70% of the time on Easy.
        int listBExecutionDiceRoll = UnityEngine.Random.Range(1, 100);

        // List B!
        if (difficulty == Defines.AIDifficulty.Hard || difficulty == Defines.AIDifficulty.Normal
            || (listBExecutionDiceRoll <= 70 && difficulty == Defines.AIDifficulty.Easy))
        {
            // Do we still have to check if list A depleted our movements?
            if (movementPlanning.movementsRemaining > 0)
            {
                gc.WriteDebug("@@@@@ ListB");

                // Only list B runs with checkEmptyAreas set, because PlanMovements puts every area
                // of enemy-held colonies into it, including empty ones.
                List<MapArea> listBClone = new List<MapArea>(areaListB);
                CalculateArmiesFromAreaList(
                    "ListB",
                    movementPlanning,
                    listBClone,
                    movementType,
                    movementRange,
                    totalUnitsToReinforce,
                    maxUnits,
                    true,
                    card.subType,
                    movementIgnoreEnemies);
            }
        }

        // List C!
        if (movementPlanning.movementsRemaining > 0)
        {
            // List C runs at every difficulty whenever movements are left, with the same
            // empty-area rule as list A.
            gc.WriteDebug("@@@@@ ListC");
        
            List<MapArea> listCClone = new List<MapArea>(areaListC);
            CalculateArmiesFromAreaList(
                "ListC",
                movementPlanning,
                listCClone,
                movementType,
                movementRange,
                totalUnitsToReinforce,
                maxUnits,
                false,
                card.subType,
                movementIgnoreEnemies);
        }

        gc.WriteDebug("@@@@@ MOVEMENTS STILL REMAINING");

        // If we have movements still remaining then go after something that we can win regardless, preferably not an empty area unless we have no other option...
        if (movementPlanning.movementsRemaining > 0)
        {
            // Go after native areas
            gc.WriteDebug("@@@@@ NATIVE AREAS");

            // The fallback passes scan the whole map rather than the planned lists, so they can
            // still use movements when the lists are empty, as they always are for a Natives
            // target.
            List<MapArea> nativeAreaList = new List<MapArea>();
            List<MapArea> allMapAreas = gs.gc.GetMapAreas();
            for (int i = 0; i < allMapAreas.Count; i++)
            {
                MapArea mapArea = allMapAreas[i];

                if (mapArea.GetUnitTypeCount(Defines.Side.Neutral) > 0)
                {
                    nativeAreaList.Add(mapArea);
                }
            }

            gc.WriteDebug("  @ Potential target areas");

            for (int i = 0; i < nativeAreaList.Count; i++)
            {
                gc.WriteDebug("  # " + nativeAreaList[i]);
            }

            // Shuffling the native areas lets the order of this pass vary between plans.
            nativeAreaList.Shuffle();

            for (int i = 0; i < nativeAreaList.Count; i++)
            {
                MapArea nativeArea = nativeAreaList[i];

                // If card type is boat is then we need to check if it fixed.
                if (card.subType == Defines.CardSubType.BoatMovement && movementPlanning.fixedTargetMapArea != null && movementPlanning.fixedTargetMapArea != nativeArea)
                {
                    continue;
                }

                gc.WriteDebug("  @ Examining " + nativeArea.name);

                // Check if the area is already consumed
                if (movementPlanning.consumedTargetMapAreas.Contains(nativeArea))
                {
                    gc.WriteDebug("  @ MapArea is already consumed");
                    continue;
                }

                gc.WriteDebug("  @ Finding suitable source areas");

                // Determine which of the areas affected by the card have the best combination of units that we can put in them (in some sort of preference order)...
                List<MapArea> sourceNativeAreaList = new List<MapArea>();
                sourceNativeAreaList.Shuffle();
                gc.GetMapAreasInRange(sourceNativeAreaList, nativeArea, movementType, player.side, movementIgnoreEnemies, movementRange, true);

                // Create a list of possible sources                
                List<Army> potentialArmyList = new List<Army>();

                // Sources here need a faction-type unit, and single-unit sources must also be able
                // to receive reinforcements. No battle is simulated, and the largest candidate is
                // taken.
                for (int j = 0; j < sourceNativeAreaList.Count; j++)
                {
                    MapArea sourceMapArea = sourceNativeAreaList[j];

                    // If this source map area is already used then skip it
                    if (movementPlanning.consumedSourceMapAreas.Contains(sourceMapArea))
                    {
                        continue;
                    }

                    // The candidate is used only to rank sources. The army finally accepted is
                    // rebuilt below.
                    Army candidateArmy = new Army();
                    candidateArmy.sourceMapArea = sourceMapArea;
                    candidateArmy.targetMapArea = nativeArea;

                    int friendlyUnitCount = sourceMapArea.GetUnitTypeCount(player.side);

                    gc.WriteDebug("  # " + sourceMapArea.name + " Friendly Unit Count: " + friendlyUnitCount);
                    gc.WriteDebug("  # Max Units: " + (maxUnits.HasValue ? maxUnits.ToString() : "N/A"));

                    // If there are no forts then it is invalid
                    if (sourceMapArea.GetUnitTypeCount((Defines.UnitType) player.faction) == 0)
                    {
                        // Unlike CalculateArmiesFromAreaList, a source with no faction-type unit
                        // is dropped even when it could be reinforced.
                        continue;
                    }

                    // If friendly unit count is 1 then we need to check if this unit has reinforcements available for it in it's area
                    if (friendlyUnitCount == 1)
                    {
                        // Only a source holding exactly one friendly unit must pass the
                        // city-and-control test here.
                        gc.WriteDebug("    # Check if this area can be reinforced");

                        // If the area is not owned or doesn't have a city then it is invalid
                        if (gs.colonyControl[sourceMapArea.colony] != player.side || !sourceMapArea.hasCity)
                        {
                            gc.WriteDebug("    # Cannot be reinforced so ignoring");
                            continue;
                        }

                        gc.WriteDebug("    # Can be reinforced");

                        // We can reinforce the area with our unused reinforcement units
                        candidateArmy.reinforcementsAdded = true;
                        // The remaining reinforcements only raise this source's ranking. None are
                        // recorded in the plan for native targets.
                        candidateArmy.AddUnit(new MapUnit(player.side, (Defines.UnitType) player.faction, totalUnitsToReinforce - movementPlanning.reinforcementsUsed));
                    }

                    AddOptimizedUnits(candidateArmy, maxUnits);

                    gc.WriteDebug("  # Potential Army: " + candidateArmy);

                    potentialArmyList.Add(candidateArmy);
                }

                // If there are no options for this target area we need to try another one.
                if (potentialArmyList.Count == 0)
                {
                    // No source reaches this native area, so the pass tries the next one.
                    continue;
                }

                gc.WriteDebug("# Order the areas by which can take the most Units into battle");

                potentialArmyList.Sort((a, b) => b.GetUnitCount().CompareTo(a.GetUnitCount()));

                // The largest candidate wins here, with no random choice between the top two.
                Army potentialArmy = potentialArmyList[0];

                // The accepted army gets only the units AddOptimizedUnits picks from its source.
                Army army = new Army();
                army.sourceMapArea = potentialArmy.sourceMapArea;
                army.targetMapArea = nativeArea;
                army.planningDebug = "Randomly chosen Native American target";

                // Add optimized units for the battle...

                AddOptimizedUnits(army, maxUnits);

                gc.WriteDebug("# Final Army: " + army);

                AddArmyToMovementPlan(movementPlanning, army);

                // Stops the pass as soon as the plan's movements are used up.
                if (movementPlanning.movementsRemaining == 0)
                {
                    break;
                }
            }
        }


        if (movementPlanning.movementsRemaining > 0)
        {
            // Go after areas that the AI can win!
            gc.WriteDebug("@@@@@ RANDOM BATTLES AI CAN WIN");

            // The targets are every map area with enemy units, not just those in the planned
            // lists.
            List<MapArea> enemyAreaList = new List<MapArea>();
            List<MapArea> allMapAreas = gs.gc.GetMapAreas();
            for (int i = 0; i < allMapAreas.Count; i++)
            {
                MapArea mapArea = allMapAreas[i];

                if (mapArea.GetUnitTypeCount(enemySide) > 0)
                {
                    enemyAreaList.Add(mapArea);
                }
            }

            gc.WriteDebug("  @ Potential target areas");

            for (int i = 0; i < enemyAreaList.Count; i++)
            {
                gc.WriteDebug("  # " + enemyAreaList[i]);
            }

            // Shuffled so different plans may try enemy areas in different orders.
            enemyAreaList.Shuffle();

            for (int i = 0; i < enemyAreaList.Count; i++)
            {
                // The budget is checked before each target, so a plan with no movements left adds
                // nothing more.
                if (movementPlanning.movementsRemaining == 0)
                {
                    break;
                }

                MapArea enemyArea = enemyAreaList[i];

                // If card type is boat is then we need to check if it fixed.
                if (card.subType == Defines.CardSubType.BoatMovement && movementPlanning.fixedTargetMapArea != null && movementPlanning.fixedTargetMapArea != enemyArea)
                {
                    continue;
                }

                gc.WriteDebug("  @ Examining " + enemyArea.name);

                // Check if the area is already consumed
                if (movementPlanning.consumedTargetMapAreas.Contains(enemyArea))
                {
                    gc.WriteDebug("  @ Already Consumed - skipping");
                    continue;
                }

                gc.WriteDebug("  @ Finding suitable source areas");

                // Determine which of the areas affected by the card have the best combination of units that we can put in them (in some sort of preference order)...
                List<MapArea> sourceEnemyAreaList = new List<MapArea>();
                gc.GetMapAreasInRange(sourceEnemyAreaList, enemyArea, movementType, player.side, movementIgnoreEnemies, movementRange, true);

                // Create a list of possible sources
                List<Army> potentialArmyList = new List<Army>();

                // Each source needs a faction-type unit. Reinforceable sources search for the
                // smallest reinforcement that wins. The others must send at least three units and
                // win a single simulation with a chance above 0.9.
                for (int j = 0; j < sourceEnemyAreaList.Count; j++)
                {
                    MapArea sourceMapArea = sourceEnemyAreaList[j];

                    // If this source map area is already used then skip it
                    if (movementPlanning.consumedSourceMapAreas.Contains(sourceMapArea))
                    {
                        continue;
                    }

                    Army candidateArmy = new Army();
                    candidateArmy.sourceMapArea = sourceMapArea;
                    candidateArmy.targetMapArea = enemyArea;

                    int friendlyUnitCount = sourceMapArea.GetUnitTypeCount(player.side);

                    gc.WriteDebug("  # " + sourceMapArea.name + " Friendly Unit Count: " + friendlyUnitCount);
                    gc.WriteDebug("  # Max Units: " + (maxUnits.HasValue ? maxUnits.ToString() : "N/A"));

                    // If there are no forts then it is invalid
                    if (sourceMapArea.GetUnitTypeCount((Defines.UnitType) player.faction) == 0)
                    {
                        continue;
                    }

                    // Filled only for the size check and the simulation in the non-reinforceable
                    // branch.
                    AddOptimizedUnits(candidateArmy, maxUnits);

                    // Stays at the count that won. If no count wins it ends one past the last
                    // count tried, but validArmy is then false and the value is not used.
                    int reinforcementCount = 0;
                    bool validArmy = false;

                    gc.WriteDebug("    # Check if this area can be reinforced");

                    // If the area can be reinforced then try adding increasing numbers of reinforcements and simulating the battle.
                    if (gs.colonyControl[sourceMapArea.colony] == player.side && sourceMapArea.hasCity)
                    {
                        gc.WriteDebug("    # Can be reinforced");

                        // The search starts from the source's own units with no reinforcement, the
                        // same way as in CalculateArmiesFromAreaList, but it accepts a chance of
                        // at least 0.9 instead of 0.95.
                        Army testArmy = new Army();
                        testArmy.sourceMapArea = candidateArmy.sourceMapArea;
                        testArmy.targetMapArea = enemyArea;
                        AddOptimizedUnits(testArmy, maxUnits);

                        gc.WriteDebug("# Test Army: " + testArmy);
                        // Tries 0, 1, 2 and so on up to the reinforcements still unplanned,
                        // stopping early on a boat card when the army would exceed maxUnits.
                        for (; reinforcementCount <= totalUnitsToReinforce - movementPlanning.reinforcementsUsed; reinforcementCount++)
                        {
                            // Check the maximum we can have (if we have a maximumj)
                            if (maxUnits.HasValue)
                            {
                                // maxUnits is null except on boat cards, so the cap applies only
                                // there.
                                if (maxUnits.HasValue && testArmy.GetUnitCount() + reinforcementCount > maxUnits)
                                {
                                    break;
                                }
                            }

                            List<MapUnit> combatUnitList = new List<MapUnit>();

                            // Load the test army
                            combatUnitList.AddRange(ObjectCopier.Clone(testArmy.GetUnits()));

                            // Load the enemy army
                            combatUnitList.AddRange(ObjectCopier.Clone(enemyArea.mapUnits));

                            gc.WriteDebug("  # Testing with " + reinforcementCount + " reinforcements added");

                            // Add our reinforcements
                            if (reinforcementCount > 0)
                            {
                                // A count of zero tests the source's units alone against the
                                // enemy.
                                combatUnitList.Add(new MapUnit(player.side, (Defines.UnitType) player.faction, reinforcementCount));
                            }

                            // Simulate the battle
                            double combatSuccessChance = GetSimulatedCombatSuccessChance(player.side, combatUnitList, 30);

                            // The logged percentage is rounded down; the exact value is compared
                            // below.
                            gc.WriteDebug("  # Success Chance: " + Mathf.Floor((float)combatSuccessChance * 100f) + "%");

                            // Go for this option...
                            if (combatSuccessChance >= 0.9)
                            {
                                validArmy = true;
                                gc.WriteDebug("  # Army Found! [Reinforced]");
                                break;
                            }
                        }
                    }
                    else
                    {
                        gc.WriteDebug("# Reinforcements cannot be added so simulate the battle.");

                        // A source that cannot be reinforced must field at least three units
                        // before its battle is simulated.
                        if ( candidateArmy.GetUnitCount() < 3 )
                        {
                            gc.WriteDebug("# Army too small");
                            continue;
                        }

                        List<MapUnit> combatUnitList = new List<MapUnit>();

                        // Load the potential army
                        combatUnitList.AddRange(ObjectCopier.Clone(candidateArmy.GetUnits()));

                        // Load the enemy army
                        combatUnitList.AddRange(ObjectCopier.Clone(enemyArea.mapUnits));

                        // Simulate the battle
                        double combatSuccessChance = GetSimulatedCombatSuccessChance(player.side, combatUnitList, 30);


                        gc.WriteDebug("# Success Chance: " + Mathf.Floor((float)combatSuccessChance * 100f) + "%");

                        // This is a strict test, so a chance of exactly 0.9 fails here but passes
                        // in the reinforced branch.
                        if (combatSuccessChance > 0.9)
                        {
                            validArmy = true;
                        }
                    }

                    // Only sources that passed a simulation become candidates, and each carries
                    // the reinforcement count that made it win.
                    if (validArmy)
                    {
                        Army validatedArmy = new Army();
                        validatedArmy.sourceMapArea = candidateArmy.sourceMapArea;
                        validatedArmy.targetMapArea = enemyArea;
                        validatedArmy.planningDebug = "Random battle the AI can win [Reinforcements = " + reinforcementCount + "]";

                        // The count is kept on the army so it survives the rebuild of the winning
                        // army below.
                        validatedArmy.reinforcementsAddedCount = reinforcementCount;
                        AddOptimizedUnits(validatedArmy, maxUnits);

                        // The unit is added even with a count of zero. It lets the candidate's
                        // unit count include its reinforcements when candidates are sorted.
                        validatedArmy.AddUnit(new MapUnit(player.side, (Defines.UnitType) player.faction, reinforcementCount));

                        gc.WriteDebug("  # Potential Army: " + validatedArmy);

                        potentialArmyList.Add(validatedArmy);
                    }

                }

                // If there are no options for this target area, we need to try another one.
                if (potentialArmyList.Count == 0)
                {
                    continue;
                }

                gc.WriteDebug("# Order the areas by which can take the most Units into battle");

                // Order the armies by the ones that have the highest unit count
                potentialArmyList.Sort((a, b) => b.GetUnitCount().CompareTo(a.GetUnitCount()));
                // After the descending sort this is the candidate with the most units, counting
                // its reinforcements.
                Army potentialArmy = potentialArmyList[0];
                Army army = new Army();
                army.sourceMapArea = potentialArmy.sourceMapArea;
                army.targetMapArea = enemyArea;
                army.planningDebug = "Random battle the AI can win [Reinforcements = " + potentialArmy.reinforcementsAddedCount + "]";
                // The reinforcement count is carried onto the rebuilt army. Only counts above zero
                // are added as a unit and charged against the plan.
                army.reinforcementsAddedCount = potentialArmy.reinforcementsAddedCount;

                AddOptimizedUnits(army, maxUnits);                
                // Recording the count in reinforcementMapAreaLookup is what makes the
                // reinforcement placement put those units in the source area later.
                if (army.reinforcementsAddedCount > 0)
                {
                    army.AddUnit(new MapUnit(player.side, (Defines.UnitType) player.faction, army.reinforcementsAddedCount));
                    // Dictionary.Add throws on a repeated key. Each source is consumed once per
                    // plan, which keeps it from appearing twice.
                    movementPlanning.reinforcementMapAreaLookup.Add(army.sourceMapArea, army.reinforcementsAddedCount);
                    movementPlanning.reinforcementsUsed += army.reinforcementsAddedCount;
                }

                gc.WriteDebug("# Final Army: " + army);

                AddArmyToMovementPlan(movementPlanning, army);

                if (movementPlanning.movementsRemaining == 0)
                {
                    break;
                }
            }
        }


        if (movementPlanning.movementsRemaining > 0)
        {
            // Reinforce existing battle areas
            gc.WriteDebug("@@@@@ REINFORCE EXISTING BATTLE AREAS");

            // The targets are the plan's own targets that still hold enemy units, so extra armies
            // can be sent to battles already planned.
            List<MapArea> reinforceAreaList = new List<MapArea>();
            for (int i = 0; i < movementPlanning.armies.Count; i++)
            {
                MapArea targetMapArea = movementPlanning.armies[i].targetMapArea;

                // Targets that are empty or held by natives are skipped, so only planned battles
                // get extra armies.
                if (targetMapArea.GetUnitTypeCount(enemySide) > 0)
                {
                    reinforceAreaList.Add(targetMapArea);
                }
            }

            gc.WriteDebug("  @ Potential target areas");

            for (int i = 0; i < reinforceAreaList.Count; i++)
            {
                gc.WriteDebug("  # " + reinforceAreaList[i]);
            }

            // Shuffled so that, with few movements left, a different planned battle may be
            // reinforced in different plans.
            reinforceAreaList.Shuffle();


            for (int i = 0; i < reinforceAreaList.Count; i++)
            {
                MapArea enemyArea = reinforceAreaList[i];

                // If card type is boat is then we need to check if it fixed.
                if (card.subType == Defines.CardSubType.BoatMovement && movementPlanning.fixedTargetMapArea != null && movementPlanning.fixedTargetMapArea != enemyArea)
                {
                    continue;
                }

                gc.WriteDebug("  @ Examining " + enemyArea.name);
                gc.WriteDebug("  @ Finding suitable source areas");

                // Determine which of the areas affected by the card have the best combination of units that we can put in them (in some sort of preference order)...
                List<MapArea> sourceEnemyAreaList = new List<MapArea>();
                // These targets are already consumed, and this pass does not check that, so one
                // battle can take armies from several sources. Sources must still be unused.
                gc.GetMapAreasInRange(sourceEnemyAreaList, enemyArea, movementType, player.side, movementIgnoreEnemies, movementRange, true);

                // Create a list of possible sources
                List<Army> potentialArmyList = new List<Army>();

                // The source rules match the native pass: a faction-type unit is required, and a
                // single-unit source must be a city in a colony the side controls.
                for (int j = 0; j < sourceEnemyAreaList.Count; j++)
                {
                    MapArea sourceMapArea = sourceEnemyAreaList[j];

                    // If this source map area is already used then skip it
                    if (movementPlanning.consumedSourceMapAreas.Contains(sourceMapArea))
                    {
                        continue;
                    }

                    Army candidateArmy = new Army();
                    candidateArmy.sourceMapArea = sourceMapArea;
                    candidateArmy.targetMapArea = enemyArea;

                    int friendlyUnitCount = sourceMapArea.GetUnitTypeCount(player.side);

                    gc.WriteDebug("  # " + sourceMapArea.name + " Friendly Unit Count: " + friendlyUnitCount);
                    gc.WriteDebug("  # Max Units: " + (maxUnits.HasValue ? maxUnits.ToString() : "N/A"));

                    // If there are no forts then it is invalid
                    if (sourceMapArea.GetUnitTypeCount((Defines.UnitType) player.faction) == 0)
                    {
                        continue;
                    }


                    // If friendly unit count is 1 then we need to check if this unit has reinforcements available for it in it's area
                    if (friendlyUnitCount == 1)
                    {
                        gc.WriteDebug("    # Check if this area can be reinforced");

                        // If the area is not owned or doesn't have a city then it is invalid
                        if (gs.colonyControl[sourceMapArea.colony] != player.side || !sourceMapArea.hasCity)
                        {
                            gc.WriteDebug("    # Cannot be reinforced so ignoring");
                            continue;
                        }

                        gc.WriteDebug("    # Can be reinforced");

                        // We can reinforce the area with our unused reinforcement units
                        candidateArmy.reinforcementsAdded = true;
                        // As in the native pass, the remaining reinforcements only raise the
                        // ranking. None are recorded for these extra armies.
                        candidateArmy.AddUnit(new MapUnit(player.side, (Defines.UnitType) player.faction, totalUnitsToReinforce - movementPlanning.reinforcementsUsed));
                    }

                    AddOptimizedUnits(candidateArmy, maxUnits);

                    gc.WriteDebug("  # Potential Army: " + candidateArmy);

                    potentialArmyList.Add(candidateArmy);
                }

                // If there are no options for this target area, we need to try another one.
                if (potentialArmyList.Count == 0)
                {
                    continue;
                }

                gc.WriteDebug("# Order the areas by which can take the most Units into battle");

                potentialArmyList.Sort((a, b) => b.GetUnitCount().CompareTo(a.GetUnitCount()));
                // The largest candidate joins the battle, with no battle simulation.
                Army potentialArmy = potentialArmyList[0];
                Army army = new Army();
                army.sourceMapArea = potentialArmy.sourceMapArea;
                army.targetMapArea = enemyArea;
                army.planningDebug = "Reinforce existing battle area";

                // Add optimized units for the battle...

                AddOptimizedUnits(army, maxUnits);

                gc.WriteDebug("# Final Army: " + army);

                // Because the target still holds enemy units, AddArmyToMovementPlan counts another
                // battle for each extra army sent to it.
                AddArmyToMovementPlan(movementPlanning, army);

                if (movementPlanning.movementsRemaining == 0)
                {
                    break;
                }
            }
        }

        // The plan may have fewer armies than movements allowed if no pass found a usable source
        // or target.
        return movementPlanning;
    }

    /// <summary>
    /// Collects and plans a round of AI turn actions.
    /// </summary>
    public override void InitReinforcementsPhase()
    {
        // Ensures this side's round plan belongs to the current round before anything is planned
        // in the reinforcements phase.
        Player player = gs.GetCurrentPlayer();

        gc.WriteDebug("CHECKING ROUND PLANNING FOR " + player.side + " [" + player.faction + "]");

        // Lookup by side; only British and American have entries.
        RoundPlanning rpPlanning = roundPlanningBySide[player.side];

        gc.WriteDebug("LAST ROUND PLANNED:  " + rpPlanning.lastRoundPlanned);
        gc.WriteDebug("CURRENT ROUND:  " + gs.round);

        // Different numbers mean this side has not planned this round yet, so the target type and
        // colony are rolled again. Otherwise the plan made earlier this round is kept.
        if (rpPlanning.lastRoundPlanned != gs.round)
        {
            SetupRoundPlan();
        }

        // Movements are planned once the reinforcement event cards have been handled
        selectedMovementPlan = null;
    }

    #endregion Public Methods


    
    /// <summary>
    /// Places every reinforcement and fled unit. The areas the selected plan needs come first, each
    /// with its planned count, and any units left over go to random valid areas. Each unit moves
    /// the camera if needed, highlights the area, calls PlaceUnit and waits. selectedMovementPlan
    /// must already be set, which ProcessReinforcementsPhase ensures by calling PlanMovements
    /// first.
    /// </summary>
    public System.Collections.IEnumerator ProcessReinforcementsPhasePlaceReinforcements()
    {
        // The phase is looked up by the current phase key and cast. This works only while the
        // reinforcements phase is active.
        ReinforcementsPhase phase = (ReinforcementsPhase) gs.phaseLookup[gs.currentPhase];

        // Copy the planned reinforcements
        Dictionary<MapArea, int> finalList = new Dictionary<MapArea, int>(selectedMovementPlan.reinforcementMapAreaLookup);
        // count starts as the number of units the plan already assigns to areas.
        int count = 0;

        // A copy is summed and filled, so the stored plan's lookup is left unchanged.
        foreach (KeyValuePair<MapArea, int> data in finalList)
        {
            count += data.Value;
        }

        // Fill remaining entries with random areas...
        while (count < (phase.reinforcementsToPlace + phase.fledUnitsToPlace))
        {
            // Fills the gap one unit at a time. With 2 planned and 5 to place, three random valid
            // areas each gain one, and an area already in the list has its count raised. If the
            // plan already covers the total, nothing is added.
            MapArea mapArea = phase.validPlacementList[UnityEngine.Random.Range(0, phase.validPlacementList.Count)];

            // Random picks may land on a planned area or repeat an earlier pick, so counts are
            // raised rather than added twice.
            if (finalList.ContainsKey(mapArea))
            {
                finalList[mapArea] += 1;
            }
            else
            {
                finalList.Add(mapArea, 1);
            }

            count++;
        }


        gc.WriteDebug("=============");
        gc.WriteDebug("PLACING REINFORCEMENTS");

        // Areas are placed one after another, with all of an area's units placed before the next
        // area.
        foreach (KeyValuePair<MapArea, int> data in finalList)
        {
            MapArea mapArea = data.Key;
            count = data.Value;

            gc.WriteDebug("# " + mapArea + ": " + count);

            for (int j = 0; j < count; j++)
            {
                // important to set help text here, else it gets overwritten with its original text at the end of the phase each time
                if (phase.reinforcementsToPlace > 0)
                {
                    // Reinforcements are shown before fled units. With 5 reinforcements and none
                    // placed, the text reads "Placing reinforcements 1 of 5".
                    gc.SetHelpSubText("Placing reinforcements " + ((phase.totalReinforcements - phase.reinforcementsToPlace) + 1) + " of " + phase.totalReinforcements);
                }
                else if (phase.fledUnitsToPlace > 0)
                {
                    gc.SetHelpSubText("Placing fled unit " + ((phase.totalFledUnits - phase.fledUnitsToPlace) + 1) + " of " + phase.totalFledUnits);
                }

                // The camera moves only when the area differs from the last one it moved to, so
                // consecutive units in one area skip the move.
                if (cameraController.lastMapAreaMovedTo != mapArea && aiCameraStyle != Defines.AICamera.Static)
                {
                    cameraController.LerpToMapArea(mapArea, aiCameraStyle);
                    yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                }

                phase.lastMapUnitPlaced.Clear();
                mapArea.SetHighlighted(true, gc.mapColorAIHighlight);
                yield return new WaitForSeconds(aiDelay);

                // PlaceUnit runs between two aiDelay waits so each placement stays visible.
                phase.PlaceUnit(mapArea);
                yield return new WaitForSeconds(aiDelay);

                mapArea.SetHighlighted(false, gc.mapColorClear);
            }
        }
    }
    /// <summary>
    /// Works as a state machine on phase.stage. PlaceReinforcements first plays a usable Spawn or
    /// Redistribute event card and returns; otherwise it plans movements and places all units.
    /// Spawn puts the event card's units on the board. RedistributeCreateArmy reshuffles units
    /// inside each controlled colony. Both of these stages return to PlaceReinforcements.
    /// </summary>
    public override IEnumerator ProcessReinforcementsPhase()
    {
        Player player = gs.GetCurrentPlayer();
        ReinforcementsPhase phase = (ReinforcementsPhase) gs.phaseLookup[gs.currentPhase];

        // This stage can be entered several times: once before each event card is played and once
        // more to place reinforcements.
        if (phase.stage == Defines.ReinforcementsPhaseStage.PlaceReinforcements)
        {
            // Play Spawn first...
            List<Card> reinforcementEventCards = GetEventCardList(Defines.Phase.Reinforcements);

            // Only the first usable Spawn or Redistribute card is played in a call, and this call
            // ends right after it is used. Later calls re-enter through whatever stage the phase
            // then reports.
            for (int i = 0; i < reinforcementEventCards.Count; i++)
            {
                Card eventCard = reinforcementEventCards[i];
                // A Spawn card is played only if UpdateValidEventCardPlacements leaves at least
                // one valid area.
                if (eventCard.subType == Defines.CardSubType.Spawn)
                {
                    phase.UpdateValidEventCardPlacements(eventCard);

                    // When no area is valid the card is skipped and the next event card is
                    // checked.
                    if (phase.validPlacementList.Count > 0)
                    {
                        yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, true));
                        yield break;
                    }
                }
                else if (eventCard.subType == Defines.CardSubType.Redistribute)
                {
                    // The highlight call also fills validRedistributeMapAreaList, which decides
                    // whether the Redistribute card is usable.
                    phase.HighlightRedistributeCreateMapAreas(Color.white);

                    if (phase.validRedistributeMapAreaList.Count > 0)
                    {
                        yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, true));
                        yield break;
                    }
                }
            }

            // Movements are planned after the event cards so the plan sees their effects. The null
            // check keeps the plan made earlier in this phase.
            if (selectedMovementPlan == null)
            {
                PlanMovements();
            }

            // no units to place from event cards, skip straight to placing reinforcements
            yield return phase.StartCoroutine(ProcessReinforcementsPhasePlaceReinforcements());
            // All units are placed within this single call, so the phase can end right after.
            phase.EndPhase();
            yield break;
        }
        else if (phase.stage == Defines.ReinforcementsPhaseStage.Spawn)
        {
            // One random valid area receives the spawned units in each call of this stage.
            MapArea mapArea = phase.validPlacementList[UnityEngine.Random.Range(0, phase.validPlacementList.Count)];

            if (phase.eventCard.allowAnyOccupiedCity)
            {
                // With allowAnyOccupiedCity, every remaining spawn entry is placed in full into
                // the same area in one call, and then the stage returns to placement.
                while (phase.spawnUnitListIndex < phase.spawnUnitList.Count)
                {
                    UnitSpawn unitSpawn = phase.spawnUnitList[phase.spawnUnitListIndex];

                    if (cameraController.lastMapAreaMovedTo != mapArea && aiCameraStyle != Defines.AICamera.Static)
                    {
                        cameraController.LerpToMapArea(mapArea, aiCameraStyle);
                        yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                    }

                    mapArea.SetHighlighted(true, gc.mapColorAIHighlight);
                    yield return new WaitForSeconds(aiDelay);

                    // A new MapUnit carries the spawn entry's side, type and full count into the
                    // area.
                    mapArea.AddMapUnit(new MapUnit(unitSpawn.mapUnit.side, unitSpawn.mapUnit.type, unitSpawn.mapUnit.count));
                    yield return new WaitForSeconds(aiDelay);

                    mapArea.SetHighlighted(false, gc.mapColorClear);

                    phase.spawnUnitListIndex++;
                }

                // Switching the stage back lets the next call continue with the
                // PlaceReinforcements stage.
                phase.stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
            }
            else
            {
                // Without allowAnyOccupiedCity, one unit is placed per call, and each call may
                // land in a different random area.
                UnitSpawn unitSpawn = phase.spawnUnitList[phase.spawnUnitListIndex];
                if (cameraController.lastMapAreaMovedTo != mapArea && aiCameraStyle != Defines.AICamera.Static)
                {
                    cameraController.LerpToMapArea(mapArea, aiCameraStyle);
                    yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                }

                mapArea.SetHighlighted(true, gc.mapColorAIHighlight);
                yield return new WaitForSeconds(aiDelay);

                // Only one unit of the current entry is added on each call.
                mapArea.AddMapUnit(new MapUnit(unitSpawn.mapUnit.side, unitSpawn.mapUnit.type, 1));
                yield return new WaitForSeconds(aiDelay);

                mapArea.SetHighlighted(false, gc.mapColorClear);


                // The spawn entry's own count is reduced in place. An entry of 3 takes three calls
                // (3, 2, 1, 0) before the index moves on.
                unitSpawn.mapUnit.count--;

                // When the last entry is used up, the stage returns to placement.
                if (unitSpawn.mapUnit.count <= 0)
                {
                    phase.spawnUnitListIndex++;
                    if (phase.spawnUnitListIndex >= phase.spawnUnitList.Count)
                    {
                        phase.stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
                    }
                }
            }

            phase.UpdatePhase();
        }
        else if (phase.stage == Defines.ReinforcementsPhaseStage.RedistributeCreateArmy)
        {
            // Runs through every colony the faction controls and rearranges the units in each one
            // independently.
            List<Defines.Colony> redistributeColonyList = gc.GetControlledColoniesByFaction(gs, player.faction);

            for (int i = 0; i < redistributeColonyList.Count; i++)
            {
                Defines.Colony colony = redistributeColonyList[i];
                ColonyData colonyData = gc.colonyData[colony];

                // Totals units per type across all the colony's areas. Every MapUnit in those
                // areas counts, whatever its side.
                Dictionary<Defines.UnitType, int> colonyUnits = new Dictionary<Defines.UnitType, int>();

                // Collect all of the units in the colony
                for (int j = 0; j < colonyData.mapAreas.Count; j++)
                {
                    MapArea mapArea = colonyData.mapAreas[j];
                    // Units of the same type in different areas are added together, so only type
                    // totals matter for the new layout.
                    for (int k = 0; k < mapArea.mapUnits.Count; k++)
                    {
                        MapUnit cu = mapArea.mapUnits[k];
                        if (colonyUnits.ContainsKey(cu.type))
                        {
                            colonyUnits[cu.type] += cu.count;
                        }
                        else
                        {
                            colonyUnits[cu.type] = cu.count;
                        }
                    }
                }

                // We loop until we have a valid set of unit placements.
                Dictionary<MapArea, Dictionary<Defines.UnitType, int>> newUnitsByMapArea = new Dictionary<MapArea, Dictionary<Defines.UnitType, int>>();
                // Rerolls the whole random layout until no area would hold NativeAmericans as its
                // only unit type.
                bool placementsValid = false;
                while (!placementsValid)
                {
                    // Each attempt starts from empty per-area maps so no counts carry over from a
                    // rejected layout.
                    newUnitsByMapArea.Clear();

                    for (int j = 0; j < colonyData.mapAreas.Count; j++)
                    {
                        MapArea mapArea = colonyData.mapAreas[j];
                        newUnitsByMapArea[mapArea] = new Dictionary<Defines.UnitType, int>();
                    }

                    // Place all units into random new areas.
                    foreach (KeyValuePair<Defines.UnitType, int> kvp in colonyUnits)
                    {
                        // Each unit goes independently to a uniformly random area of the colony.
                        // One area can end up with many units and another with none.
                        for (int j = 0; j < kvp.Value; j++)
                        {
                            // Pick a random map area to place this unit.
                            int rand = UnityEngine.Random.Range(0, colonyData.mapAreas.Count);
                            MapArea newMapArea = colonyData.mapAreas[rand];

                            if (!newUnitsByMapArea[newMapArea].ContainsKey(kvp.Key))
                            {
                                newUnitsByMapArea[newMapArea][kvp.Key] = 1;
                            }
                            else
                            {
                                newUnitsByMapArea[newMapArea][kvp.Key]++;
                            }
                        }
                    }

                    // Check if the new placements are valid by making sure each map area has a fort if it has
                    // Native Americans.
                    placementsValid = true;

                    // An area with no units at all is accepted. An area whose only planned type is
                    // NativeAmericans rejects the whole layout.
                    for (int j = 0; j < colonyData.mapAreas.Count; j++)
                    {
                        MapArea mapArea = colonyData.mapAreas[j];
                        Dictionary<Defines.UnitType, int> unitTypeMap = newUnitsByMapArea[mapArea];

                        // For example, NativeAmericans 2 and Militia 1 across areas P and Q: all
                        // three in P is valid, and leaving only natives in Q forces a reroll.
                        if (unitTypeMap.ContainsKey(Defines.UnitType.NativeAmericans) && unitTypeMap.Keys.Count == 1)
                        {
                            placementsValid = false;
                            break;
                        }
                    }
                }

                // Loop through all map areas to create armies to move to target map areas
                for (int j = 0; j < colonyData.mapAreas.Count; j++)
                {
                    // For each area in turn, works out what it holds beyond its new target and
                    // moves that surplus to the other areas of the colony.
                    MapArea mapArea = colonyData.mapAreas[j];
                    Dictionary<Defines.UnitType, int> targetUnitMap = newUnitsByMapArea[mapArea];

                    // Work out excess units at any source area.
                    Dictionary<Defines.UnitType, int> excessUnits = new Dictionary<Defines.UnitType, int>();
                    // Sums the surplus over all types. Moving stops early once this reaches zero.
                    int totalExcessUnits = 0;
                    // A type missing from the area's target is all surplus. Otherwise the surplus
                    // is what the area holds beyond the target: holding 4 with a target of 1 gives
                    // 3.
                    for (int k = 0; k < mapArea.mapUnits.Count; k++)
                    {
                        MapUnit mu = mapArea.mapUnits[k];
                        if (!targetUnitMap.ContainsKey(mu.type))
                        {
                            if (!excessUnits.ContainsKey(mu.type))
                            {
                                excessUnits[mu.type] = mu.count;
                            }
                            else
                            {
                                excessUnits[mu.type] += mu.count;
                            }

                            totalExcessUnits += mu.count;
                        }
                        else
                        {
                            // A negative difference means the area is short of that type. It is
                            // not counted here; shortfalls are filled when other areas pass units
                            // to it.
                            int difference = mu.count - targetUnitMap[mu.type];
                            if (difference > 0)
                            {
                                if (!excessUnits.ContainsKey(mu.type))
                                {
                                    excessUnits[mu.type] = difference;
                                }
                                else
                                {
                                    excessUnits[mu.type] += difference;
                                }

                                totalExcessUnits += difference;
                            }
                        }
                    }

                    // Process excess units out of source area.
                    int remainingExcessUnits = totalExcessUnits;
                    // Target areas are visited in the colony's list order, skipping the source
                    // itself.
                    for (int k = 0; k < colonyData.mapAreas.Count; k++)
                    {
                        if (k == j)
                        {
                            continue;
                        }

                        MapArea targetMapArea = colonyData.mapAreas[k];
                        // A new army is built for each pair of source and target, and it is moved
                        // only if it receives units.
                        Army tempArmy = new Army();
                        tempArmy.sourceMapArea = mapArea;
                        tempArmy.targetMapArea = targetMapArea;

                        // Destination will always be a colony controlled by us
                        if (remainingExcessUnits <= 0)
                            break;

                        // targetUnitMap is reused here for the receiving area's planned counts.
                        targetUnitMap = newUnitsByMapArea[targetMapArea];

                        foreach (KeyValuePair<Defines.UnitType, int> kvp in targetUnitMap)
                        {
                            if (excessUnits.ContainsKey(kvp.Key))
                            {
                                if (excessUnits[kvp.Key] > 0)
                                {
                                    // Only the first MapUnit of this type in the target is counted
                                    // when measuring how much room is left.
                                    int targetUnitCount = 0;
                                    for (int l = 0; l < targetMapArea.mapUnits.Count; l++)
                                    {
                                        if (targetMapArea.mapUnits[l].type == kvp.Key)
                                        {
                                            targetUnitCount = targetMapArea.mapUnits[l].count;
                                            break;
                                        }
                                    }

                                    // Room equals the planned count minus what is already there.
                                    // With a plan of 3 and 1 present, room is 2, so 2 of an excess
                                    // of 3 move and 1 waits for later areas.
                                    int possibleUnits = 0;
                                    if (targetUnitCount > 0)
                                    {
                                        possibleUnits = kvp.Value - targetUnitCount;
                                    }
                                    else
                                    {
                                        possibleUnits = kvp.Value;
                                    }

                                    // Targets already at or above their planned count receive
                                    // nothing of that type.
                                    if (possibleUnits > 0)
                                    {
                                        // Move units...
                                        int numberToMove = Math.Min(possibleUnits, excessUnits[kvp.Key]);
                                        excessUnits[kvp.Key] -= numberToMove;
                                        remainingExcessUnits -= numberToMove;

                                        tempArmy.AddUnit(new MapUnit(player.side, kvp.Key, numberToMove));
                                    }
                                }
                            }
                        }

                        // Empty armies are skipped, so no movement is processed for a pair with
                        // nothing to send.
                        if (tempArmy.GetUnitCount() > 0)
                        {
                            // ProcessMovement runs as land movement for the side and reports back
                            // through the phase's redistribution callback.
                            yield return phase.StartCoroutine(gc.ProcessMovement(
                                player.side,
                                Defines.CardSubType.LandMovement,
                                tempArmy,
                                phase.MoveRedistributedUnitsCallback));

                            // After the movement finishes, each unit is added to the target's
                            // units and then removed from its moving units, in that order.
                            List<MapUnit> mapUnitList = tempArmy.GetUnits();

                            for (int p = 0; p < mapUnitList.Count; p++)
                            {
                                MapUnit mapUnit = mapUnitList[p];
                                tempArmy.targetMapArea.AddMapUnit(mapUnit);
                                tempArmy.targetMapArea.RemoveMovingUnit(mapUnit);
                            }
                        }
                    }
                }
            }

            // Any surplus that no area had room for stays where it was. The stage then returns to
            // placement.
            phase.stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
            phase.UpdatePhase();
            yield break;
        }
    }

    public override void InitMovementPhase()
    {
        // Saved so the camera can come back here once every planned army has moved.
        lastCameraPosition = cameraController.transform.position;

        // Clears the adjusted units left on every map area by earlier placement planning before
        // the movement phase shows its own.
        List<MapArea> mapAreas = gc.GetMapAreas();
        for (int i = 0; i < mapAreas.Count; i++)
        {
            mapAreas[i].ClearAdjustedUnits();
        }

        // Restarts execution at the first army of the selected plan.
        armyIndex = 0;
    }

    public override IEnumerator ProcessMovementPhase()
    {
        // Carries out the plan stored during the reinforcements phase. Pick plays the plan's card
        // and its first event card, CreateArmy sets up the next planned army, and MoveArmy moves
        // it.
        MovementPhase phase = (MovementPhase) gs.phaseLookup[gs.currentPhase];
        Player player = gs.GetCurrentPlayer();

        // The card played is the one chosen while planning, not a fresh choice.
        if (phase.stage == Defines.MovementPhaseStage.Pick)
        {
            gc.SetHelpSubText("Picking movement card");

            // Play the card chosen while planning the movements
            Card selectedCard = selectedMovementPlan.card;

            // The 2.5-second wait keeps the shown card on screen before it is used.
            GameObject cardObj = ShowCard(selectedCard);
            yield return new WaitForSeconds(2.5f);

            // The card leaves the hand before UseCard runs.
            player.cardsInHand.Remove(selectedCard);

            CardController cardController = cardObj.GetComponent<CardController>();
            cardController.card = selectedCard;
            cardController.disableClick = true;

            // The card controller is flagged disableClick and bound to the selected card before
            // UseCard, and its object is destroyed afterwards.
            yield return phase.StartCoroutine(phase.UseCard(cardController, false));
            UnityEngine.Object.Destroy(cardObj);

            // The movement card is marked as picked before any event cards are played.
            phase.movementCardPicked = true;

            // Play the planned event cards
            if (selectedMovementPlan.eventCardsPlayed.Count > 0)
            {
                yield return phase.StartCoroutine(ShowAndUseCard(phase, selectedMovementPlan.eventCardsPlayed[0], true));
                yield break;
            }

            phase.UpdatePhase();
        }
        else if (phase.stage == Defines.MovementPhaseStage.CreateArmy)
        {
            // All planned armies have been moved
            if (armyIndex >= selectedMovementPlan.armies.Count)
            {
                // Reached once armyIndex passes the last planned army. The camera returns and the
                // phase ends.
                gc.WriteDebug("=============");
                gc.WriteDebug("FINISHED MOVING ARMY LIST");

                if (aiCameraStyle != Defines.AICamera.Static)
                {
                    cameraController.LerpToPosition(lastCameraPosition);
                    yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                }

                phase.EndPhase();
                yield break;
            }

            // Armies are carried out in the order the planning passes added them.
            phase.currentArmy = selectedMovementPlan.armies[armyIndex++];
            // The planned units are cleared, including any reinforcement entries, and are picked
            // again from the source as it is now. The board may have changed since planning
            // because of reinforcements and earlier moves.
            phase.currentArmy.ClearUnits();

            // Boat movement is limited to 3 units.
            int? maxUnits = null;
            // The boat cap is applied again for boat cards, so an executed army obeys the same cap
            // as in planning.
            if (selectedMovementPlan.card.subType == Defines.CardSubType.BoatMovement)
            {
                maxUnits = MovementPhase.boatUnitLimit;
            }

            // AddOptimizedUnits refills the army from its source, the same way it filled the army
            // during planning.
            AddOptimizedUnits(phase.currentArmy, maxUnits);

            gc.WriteDebug("=============");
            gc.WriteDebug("MOVING ARMY: " + phase.currentArmy);

            // Shows phase.movementArmies as the number of armies remaining.
            gc.SetHelpSubText("Moving armies (Armies remaining = " + phase.movementArmies + ")");

            // The camera moves to the source area first, and a later MoveArmy step moves it to the
            // target.
            if (cameraController.lastMapAreaMovedTo != phase.currentArmy.sourceMapArea && aiCameraStyle != Defines.AICamera.Static)
            {
                cameraController.LerpToMapArea(phase.currentArmy.sourceMapArea, aiCameraStyle);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }

            yield return new WaitForSeconds(aiDelay);

            phase.currentArmy.sourceMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
            yield return new WaitForSeconds(aiDelay);

            phase.CreateArmyDone();
        }
        else if (phase.stage == Defines.MovementPhaseStage.MoveArmy)
        {
            // The camera moves only if it is not already over the target.
            if (cameraController.lastMapAreaMovedTo != phase.currentArmy.targetMapArea && aiCameraStyle != Defines.AICamera.Static)
            {
                cameraController.LerpToMapArea(phase.currentArmy.targetMapArea, aiCameraStyle);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }

            MapArea targetMapArea = phase.currentArmy.targetMapArea;
            List<MapUnit> mapUnitList = phase.currentArmy.GetUnits();

            // The army's units are added to the target as adjusted units before
            // MoveCurrentArmyToMapArea runs.
            for (int i = 0; i < mapUnitList.Count; i++)
            {
                targetMapArea.AddAdjustedUnit(mapUnitList[i]);
            }

            yield return new WaitForSeconds(aiDelay);

            phase.currentArmy.targetMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
            yield return new WaitForSeconds(aiDelay);

            // Moves the current army into its target and then waits aiDelay.
            phase.MoveCurrentArmyToMapArea(phase.currentArmy.targetMapArea);
            yield return new WaitForSeconds(aiDelay);
        }
    }

    public override void InitBattlePhase()
    {
        // Saved so the camera can return here when the last battle is resolved.
        lastCameraPosition = cameraController.transform.position;
    }

    public override IEnumerator ProcessBattlePhase()
    {
        // Handles the battle phase stage by stage: picking and resolving battles, assigning hits,
        // retreating by command decision, and following up after a battle.
        Player player = gs.GetCurrentPlayer();
        BattlePhase phase = (BattlePhase) gs.phaseLookup[gs.currentPhase];

        // Pick runs once per battle until none remain.
        if (phase.stage == Defines.BattlePhaseStage.Pick)
        {
            // No battles left so end the phase
            if (phase.battlesRemaining == 0)
            {
                if (aiCameraStyle != Defines.AICamera.Static)
                {
                    cameraController.LerpToPosition(lastCameraPosition);
                    yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                }

                yield return new WaitForSeconds(aiDelay);

                phase.EndPhase();
                yield break;
            }

            // Play battle event cards before the first battle
            if (phase.battlesCompleted == 0)
            {
                // Event cards are considered only before the first battle, when battlesCompleted
                // is still 0.
                List<Card> battleEventCards = GetEventCardList(Defines.Phase.Battle);

                for (int i = 0; i < battleEventCards.Count; i++)
                {
                    Card eventCard = battleEventCards[i];

                    // Only StatusEffect cards are played automatically in battle, and any other
                    // subtype is skipped.
                    if (eventCard.subType != Defines.CardSubType.StatusEffect)
                    {
                        continue;
                    }

                    // Needs at least two battles and a battle area holding loyalist militia. The
                    // inner break leaves only the search, so later event cards are still checked.
                    if (eventCard.statusEffect == Defines.StatusEffect.FleeingLoyalistsBecomePatriots)
                    {
                        // With fewer than two battles this card is held back.
                        if (phase.battleMapAreaList.Count >= 2)
                        {
                            // Scans the battle areas for loyalist militia and plays the card on
                            // the first match.
                            for (int j = 0; j < phase.battleMapAreaList.Count; j++)
                            {
                                if (phase.battleMapAreaList[j].GetUnitTypeCount(Defines.UnitType.LoyalistMilitia) > 0)
                                {
                                    yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, false));
                                    break;
                                }
                            }
                        }
                    }
                    else if (eventCard.statusEffect == Defines.StatusEffect.FreeAttackRoll)
                    {
                        // Needs at least three battles. Playing it ends the event-card loop, so no
                        // further cards are used before the first battle.
                        if (phase.battleMapAreaList.Count >= 3)
                        {
                            yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, false));
                            break;
                        }
                    }
                    else if (eventCard.statusEffect == Defines.StatusEffect.PatriotsIgnoreFlee)
                    {
                        // Needs at least two battles and five or more patriot militia summed
                        // across all battle areas. For example, 3 + 2 qualifies and 2 + 2 does
                        // not.
                        if (phase.battleMapAreaList.Count >= 2)
                        {
                            int totalPatriots = 0;
                            for (int j = 0; j < phase.battleMapAreaList.Count; j++)
                            {
                                totalPatriots += phase.battleMapAreaList[j].GetUnitTypeCount(Defines.UnitType.PatriotMilitia);
                            }

                            // Playing this card also ends the event-card loop.
                            if (totalPatriots >= 5)
                            {
                                yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, false));
                                break;
                            }
                        }
                    }
                    else if (eventCard.statusEffect == Defines.StatusEffect.AllowMoveAfterBattle && phase.battleMapAreaList.Count >= 1)
                    {
                        // Played whenever at least one battle is pending, and it ends the
                        // event-card loop.
                        yield return phase.StartCoroutine(ShowAndUseCard(phase, eventCard, false));
                        break;
                    }
                }
            }

            // The total is completed plus remaining: with 1 done and 2 left, the text reads
            // "Resolving battle 2 of 3".
            gc.SetHelpSubText("Resolving battle " + (phase.battlesCompleted + 1) + " of " + (phase.battlesCompleted + phase.battlesRemaining));

            // Pick a random battle to resolve
            MapArea selectedMapArea = phase.battleMapAreaList[UnityEngine.Random.Range(0, phase.battleMapAreaList.Count)];

            // The battle camera ignores aiCameraStyle and always uses FarZoom when it has to move.
            if (cameraController.lastMapAreaMovedTo != selectedMapArea)
            {
                cameraController.LerpToMapArea(selectedMapArea, Defines.AICamera.FarZoom);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }

            // The selected battle is highlighted in the combat colour before SelectBattle runs.
            selectedMapArea.SetHighlighted(true, gc.mapColorCombat);
            yield return new WaitForSeconds(aiDelay);

            // Battles are picked at random from the remaining list, not in any fixed order.
            yield return phase.StartCoroutine(phase.SelectBattle(selectedMapArea));
        }
        else if (phase.stage == Defines.BattlePhaseStage.AssignHits)
        {
            // Picks the side opposite the one currently acting. With attacker American, defender
            // British and British acting, the hits go to the Americans.
            Defines.Side oppositeSide = phase.currentSide != phase.defenderSide ? phase.defenderSide : phase.attackerSide;
            // friendlyUnitCount is the number of units that side has in the battle area.
            int friendlyUnitCount = phase.selectedMapArea.GetUnitTypeCount(oppositeSide);

            // Cannot assign more hits than there are units
            int hitsToAssign = phase.hitsToAssign;
            // Hits beyond the units present are dropped: 4 hits against 2 units assigns 2.
            if (hitsToAssign > friendlyUnitCount)
            {
                hitsToAssign = friendlyUnitCount;
            }

            // Each hit goes through AssignHitToUnit, with an aiDelay wait before each one.
            for (int i = 0; i < hitsToAssign; i++)
            {
                yield return new WaitForSeconds(aiDelay);
                // The ternary passes American through and maps every other side to British.
                yield return phase.StartCoroutine(AssignHitToUnit(oppositeSide == Defines.Side.American ? Defines.Side.American : Defines.Side.British));
            }

            phase.UpdatePhase();
        }
        else if (phase.stage == Defines.BattlePhaseStage.CommandDecision)
        {
            // Retreats are considered only when the phase offers retreat areas.
            if (phase.commandDecisionMapAreaList.Count > 0)
            {
                // The win chance is computed from the battle area's units as they stand now.
                List<MapUnit> combatUnitList = ObjectCopier.Clone(phase.selectedMapArea.mapUnits);
                double combatSuccessChance = GetSimulatedCombatSuccessChance(player.side, combatUnitList, 30);

                // Retreat a unit if the battle looks unlikely to be won
                if (combatSuccessChance <= 0.8 && phase.commandDecisionMapAreaList.Count > 0)
                {
                    MapArea bestMapArea = null;

                    // Shuffling makes the choice among equally good retreat areas random.
                    phase.commandDecisionMapAreaList.Shuffle();

                    // Prefer an empty area
                    for (int i = 0; i < phase.commandDecisionMapAreaList.Count; i++)
                    {
                        // An area whose adjusted unit count is zero is preferred.
                        if (phase.commandDecisionMapAreaList[i].GetAdjustedUnitCount() == 0)
                        {
                            bestMapArea = phase.commandDecisionMapAreaList[i];
                            break;
                        }
                    }

                    // Otherwise an area in the same colony
                    if (bestMapArea == null)
                    {
                        // Otherwise the first area in the same colony as the battle is used.
                        for (int i = 0; i < phase.commandDecisionMapAreaList.Count; i++)
                        {
                            if (phase.commandDecisionMapAreaList[i].colony == phase.selectedMapArea.colony)
                            {
                                bestMapArea = phase.commandDecisionMapAreaList[i];
                                break;
                            }
                        }
                    }

                    // Each call moves one unit. The stage calls this again, and the odds are
                    // recomputed each time.
                    if (bestMapArea != null)
                    {
                        bestMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
                        yield return new WaitForSeconds(aiDelay);

                        bestMapArea.SetHighlighted(false, gc.mapColorClear);
                        yield return phase.StartCoroutine(phase.MoveCurrentUnitWithCommandDecision(bestMapArea));
                    }
                    else
                    {
                        // No suitable retreat area, so command decisions end.
                        yield return phase.StartCoroutine(phase.CommandDecisionsDone());
                        yield break;
                    }
                }
                else
                {
                    yield return phase.StartCoroutine(phase.CommandDecisionsDone());
                    yield break;
                }
            }
            else
            {
                yield return phase.StartCoroutine(phase.CommandDecisionsDone());
                yield break;
            }
        }
        else if (phase.stage == Defines.BattlePhaseStage.FollowUpCreateArmy)
        {
            // A follow-up needs at least one faction-type unit in the battle area. Without one,
            // control returns to Pick.
            int currentFactionUnitCount = phase.selectedMapArea.GetUnitTypeCount((Defines.UnitType) gs.GetCurrentPlayer().faction);

            // Nothing can follow up without a fort
            if (currentFactionUnitCount == 0)
            {
                // Setting the stage back to Pick and updating lets the next battle be chosen.
                phase.stage = Defines.BattlePhaseStage.Pick;
                phase.UpdatePhase();
                yield break;
            }

            // Follow-up targets are all land neighbours of the battle area, with no filtering
            // here.
            List<MapArea> validMapAreas = new List<MapArea>();
            for (int i = 0; i < phase.selectedMapArea.landNeighbours.Count; i++)
            {
                MapArea neighbour = phase.selectedMapArea.landNeighbours[i].GetComponent<MapArea>();
                validMapAreas.Add(neighbour);
            }

            if (validMapAreas.Count == 0)
            {
                phase.stage = Defines.BattlePhaseStage.Pick;
                phase.UpdatePhase();
                yield break;
            }

            // Follow-up armies always start from the area where the battle was fought.
            MapArea sourceMapArea = phase.selectedMapArea;
            Army bestArmy = null;

            // phase.currentArmy holds a source-only army while the neighbours are weighed, and is
            // replaced below by the winner.
            Army tempArmy = new Army();
            tempArmy.sourceMapArea = sourceMapArea;
            phase.currentArmy = tempArmy;

            // Pick the army with the best weight, choosing randomly between equal weights
            for (int i = 0; i < validMapAreas.Count; i++)
            {
                tempArmy = GetWeightedArmy(null, sourceMapArea, validMapAreas[i]);

                if (tempArmy != null)
                {
                    // On a tie the new army replaces the best one half the time. With three equal
                    // weights the last one wins half the time, not a third.
                    if (bestArmy != null && tempArmy.weight == bestArmy.weight)
                    {
                        if (UnityEngine.Random.Range(0, 100) < 50)
                        {
                            bestArmy = tempArmy;
                        }
                    }
                    else if (bestArmy == null || tempArmy.weight >= bestArmy.weight)
                    {
                        bestArmy = tempArmy;
                    }
                }
            }

            // GetWeightedArmy returned null for every neighbour, so no follow-up happens.
            if (bestArmy == null)
            {
                phase.stage = Defines.BattlePhaseStage.Pick;
                phase.UpdatePhase();
                yield break;
            }

            // The winning army becomes the phase's current army before MoveFollowUpUnits moves its
            // units into the target.
            phase.currentArmy = bestArmy;
            yield return phase.StartCoroutine(phase.MoveFollowUpUnits(bestArmy.targetMapArea));
        }
    }

    // Best plans first
    private static int CompareMovementPlans(MovementPlanning a, MovementPlanning b)
    {
        // Sorts plans in descending order: first by areas taken in the target colony, then
        // colonies completed, then battles, then army count. A plan with 2 target-colony areas
        // beats a plan with 1 area and 3 battles.
        int result = b.targetColonyAreasTaken.CompareTo(a.targetColonyAreasTaken);
        if (result != 0)
        {
            return result;
        }

        result = b.coloniesTaken.CompareTo(a.coloniesTaken);
        if (result != 0)
        {
            return result;
        }

        result = b.totalBattles.CompareTo(a.totalBattles);
        if (result != 0)
        {
            return result;
        }

        // Plans equal on the first three scores are split by army count, with more armies ranked
        // first.
        return b.armies.Count.CompareTo(a.armies.Count);
    }
    /// <summary>
    /// Builds the round's candidate target lists. It simulates a plan for every movement card in
    /// hand combined with each prefix of the movement event cards, counts the colonies each plan
    /// would complete, and stores the best plan in selectedMovementPlan.
    /// </summary>
    private void PlanMovements()
    {
        // The phase is read as the reinforcements phase, so this runs only while that phase is
        // active.
        ReinforcementsPhase phase = (ReinforcementsPhase)gs.phaseLookup[gs.currentPhase];
        Player player = gs.GetCurrentPlayer();
        RoundPlanning rpPlanning = roundPlanningBySide[player.side];

        gc.WriteDebug("=============");
        gc.WriteDebug("INITING FACTION DATA");

        lastCameraPosition = cameraController.transform.position;

        gc.WriteDebug("=============");
        gc.WriteDebug("PREPARE TO REINFORCE");

        // After event cards have been handled...
        int unitsToReinforce = phase.reinforcementsToPlace + phase.fledUnitsToPlace;

        // Units still to place, meaning reinforcements plus fled units after event cards, are what
        // every plan may use for reinforcement.
        gc.WriteDebug("Available units: " + unitsToReinforce);

        List<MapArea> allMapAreas = gs.gc.GetMapAreas();

        // Create lists.
        List<MapArea> listA = new List<MapArea>();
        // An empty list still works for CalculateMovementPlan: that list pass simply adds no
        // armies.
        List<MapArea> listB = new List<MapArea>();
        List<MapArea> listC = new List<MapArea>();

        // Only British and American are handled; for any other side the enemy comes out as
        // American.
        Defines.Side enemySide = player.side == Defines.Side.American ? Defines.Side.British : Defines.Side.American;

        gc.WriteDebug("List A");
        gc.WriteDebug("------");

        // Check if this list is allowed to be selected for the round
        // List [A]
        if (rpPlanning.targetType == AITarget.Colony)
        {
            // List A is built only for a Colony target and holds areas of the target colony:
            // natives-only areas first, then enemy-held areas, each sorted with the fewest
            // defenders first.
            List<MapArea> listANeutral = new List<MapArea>();
            List<MapArea> listAEnemy = new List<MapArea>();

            // Check if we can gather possible target areas
            for (int j = 0; j < allMapAreas.Count; j++)
            {
                // Areas marked unused or outside the target colony are skipped.
                MapArea area = allMapAreas[j];

                // If not in target colony then ignore...
                if (!area.isUsed || area.colony != rpPlanning.targetColony)
                {
                    continue;
                }

                // Any enemy presence sends the area to the enemy sublist, whatever else is there.
                int enemyCount = area.GetUnitTypeCount(enemySide);
                if (enemyCount > 0)
                {
                    listAEnemy.Add(area);
                    continue;
                }

                // Neutral areas qualify only when the side has no units there. Empty areas and
                // areas the side shares with natives are left out.
                int playerCount = area.GetUnitTypeCount(player.side);
                int neutralCount = area.GetUnitTypeCount(Defines.Side.Neutral);

                // An area with no player units and at least one neutral unit goes to the natives
                // sublist.
                if (playerCount == 0 && neutralCount > 0)
                {
                    listANeutral.Add(area);
                }


            }

            // Fewest neutral defenders first, which CalculateArmiesFromAreaList favours through
            // its pick from the first two entries.
            listANeutral.Sort((a, b) => a.GetUnitTypeCount(Defines.Side.Neutral).CompareTo(b.GetUnitTypeCount(Defines.Side.Neutral)));
            listAEnemy.Sort((a, b) => a.GetUnitTypeCount(enemySide).CompareTo(b.GetUnitTypeCount(enemySide)));

            // Natives-only areas come first, so the easier non-battle targets are tried before
            // enemy-held ones.
            listA.AddRange(listANeutral);
            listA.AddRange(listAEnemy);

            // Print the list of A for debug
            for (int j = 0; j < listA.Count; j++)
            {
                MapArea area = listA[j];
                gc.WriteDebug(area.name + ": [NA = " + area.GetUnitTypeCount(Defines.Side.Neutral) + ", E = " + area.GetUnitTypeCount(enemySide) + "]");
            }
        }
        else
        {
            gc.WriteDebug("[Ignoring as not AITarget.Colony]");
        }


        // Lists B and C and the colony count later all walk the scenario's colonies.
        List<Defines.Colony> colonyList = gs.scenario.colonies;

        gc.WriteDebug("List B");
        gc.WriteDebug("------");

        // List [B]
        if (rpPlanning.targetType != AITarget.Natives)
        {
            // List B, skipped for a Natives target, gathers every area of each enemy-owned colony
            // without checking isUsed, including empty areas, sorted with the fewest enemy units
            // first.
            for (int j = 0; j < colonyList.Count; j++)
            {
                Defines.Colony colony = colonyList[j];
                gc.WriteDebug("Checking [" + colony + "]");

                // If not owned by enemy then ignore....
                if (gs.colonyControl[colony] != enemySide)
                {
                    // Colonies not owned by the enemy are skipped, including ones owned by the
                    // side itself.
                    gc.WriteDebug("  Owned");
                    continue;
                }

                gc.WriteDebug("  Adding Areas");

                // Ok so it is owned by the enemy, time to colllect all the areas in this colony!
                for (int k = 0; k < allMapAreas.Count; k++)
                {
                    // Areas are matched to the colony by their colony field.
                    MapArea area = allMapAreas[k];

                    if (area.colony != colony)
                    {
                        continue;
                    }

                    // Every area of an enemy-owned colony is added, whether empty or not.
                    listB.Add(area);
                }
            }

            // Empty areas sort first because their enemy count is zero.
            listB.Sort((a, b) => a.GetUnitTypeCount(enemySide).CompareTo(b.GetUnitTypeCount(enemySide)));

            // Print the list of B for debug
            for (int j = 0; j < listB.Count; j++)
            {
                MapArea area = listB[j];
                gc.WriteDebug(area.name + ": [E = " + area.GetUnitTypeCount(enemySide) + "]");
            }
        }
        else
        {
            gc.WriteDebug("[Ignoring as not AITarget.Natives]");
        }

        // List [C]
        // A natives target skips list C
        gc.WriteDebug("List C");
        gc.WriteDebug("------");

        if (rpPlanning.targetType  != AITarget.Natives)
        { 
            // List C, skipped for a Natives target, takes any colony the side does not own that is
            // down to exactly one area with natives or enemies. Taking that area is expected to
            // complete the colony.
            for (int j = 0; j < colonyList.Count; j++)
            {
                Defines.Colony colony = colonyList[j];

                gc.WriteDebug("Checking [" + colony + "]");

                // If owned by player then skip...
                if (gs.colonyControl[colony] == player.side)
                {
                    gc.WriteDebug("  Ignored");
                    continue;
                }

                // Erh check if this is a colony that has one un-controlled area...
                int count = 0;
                // singleArea ends as the last area that still holds natives or enemies, and is
                // used only when the count is exactly 1.
                MapArea singleArea = null;
                for (int k = 0; k < allMapAreas.Count; k++)
                {
                    MapArea area = allMapAreas[k];

                    if (area.colony != colony)
                    {
                        continue;
                    }

                    // An area counts as still to take if it holds any neutral or enemy units.
                    if (area.GetUnitTypeCount(Defines.Side.Neutral) > 0 || area.GetUnitTypeCount(enemySide) > 0)
                    {
                        count++;
                        singleArea = area;
                    }
                }

                gc.WriteDebug("  Required Areas Remaining: " + count);

                // A colony with no such area, or with two or more, adds nothing.
                if (singleArea != null)
                {
                    if (count == 1)
                    {
                        listC.Add(singleArea);
                    }
                }
            }

            // Areas with natives come first, and then those with the fewest enemy units.
            listC.Sort((a, b) =>
            {
                // Only natives present or absent matters at this level, not how many natives there
                // are.
                bool aHasNatives = a.GetUnitTypeCount(Defines.Side.Neutral) > 0;
                bool bHasNatives = b.GetUnitTypeCount(Defines.Side.Neutral) > 0;

                if (aHasNatives != bHasNatives)
                {
                    return aHasNatives ? -1 : 1;
                }

                // Among areas equal on natives, the one with the fewest enemy units comes first.
                return a.GetUnitTypeCount(enemySide).CompareTo(b.GetUnitTypeCount(enemySide));
            });
        }

        for (int j = 0; j < listC.Count; j++)
        {
            MapArea area = listC[j];
            gc.WriteDebug(area.name + ": [NA = " + area.GetUnitTypeCount(Defines.Side.Neutral) + ", E = " + area.GetUnitTypeCount(enemySide) + "]");
        }



        // Every tried combination of card and event cards adds one plan here, and the best one is
        // kept.
        List<MovementPlanning> movementPlanningList = new List<MovementPlanning>();

        gc.WriteDebug("=============");
        gc.WriteDebug("SIMULATING MOVEMENT CARDS");

        // Try each of the cards that we have available to see which gives us the best result
        List<Card> cardsInHand = player.cardsInHand;

        // Collect movement event cards
        List<Card> movementEventCards = GetEventCardList(Defines.Phase.Movement);

        // Event cards are tried as cumulative prefixes of this list, so its order decides which
        // combinations exist.
        gc.WriteDebug("@@@@@ movementEventCards -> " + movementEventCards.Count);

        // Cards other than Movement cards are skipped. The same lists A, B and C are reused for
        // each card, because CalculateMovementPlan works on copies.
        for (int i = 0; i < cardsInHand.Count; i++)
        {
            Card card = cardsInHand[i];

            // Only a movement is a valid card
            if (card.type != Defines.CardType.Movement)
            {
                continue;
            }

            gc.WriteDebug("@@@@@ CARD -> " + card.uid);

            // Declared outside the prefix loop, so its value carries into the next prefix unless
            // an event card changes it.
            bool skipCard = false;

            // Go through the event cards, play combinations of them with this card
            for (int j = -1; j < movementEventCards.Count; j++)
            {
                // j = -1 gives the plan with no event cards. Each later j uses the first j + 1
                // cards, so event cards E0 and E1 give {}, {E0} and {E0, E1}.
                List<Card> eventCardsPlayed = new List<Card>();

                // We don't have any event cards
                if (j >= 0)
                {
                    // Walks the prefix and adds every compatible card to eventCardsPlayed.
                    for (int k = 0; k <= j; k++)
                    {
                        Card eventCard = movementEventCards[k];

                        // If the event subtype is replace then we cannot ever use it.
                        if (eventCard.subType == Defines.CardSubType.Replace)
                        {
                            // Replace cards are never added and leave skipCard as it was.
                            continue;
                        }

                        // If movement cards and using a boat card, not suitable.
                        if (eventCard.subType == Defines.CardSubType.MovementBonus && card.subType == Defines.CardSubType.BoatMovement)
                        {
                            // Incompatible cards are not added. The flag is set here and cleared
                            // again by any later card in the prefix that is accepted.
                            skipCard = true;
                            gc.WriteDebug("@@@@@@@ Skipping -> " + movementEventCards[k]);
                            continue;
                        }
                        // If army bonus card and using a warship or boat card,not suitable.
                        else if (eventCard.subType == Defines.CardSubType.ArmyBonus)
                        {
                            // If the armyBonus is not zero and a warship card...
                            if (eventCard.armyBonus > 0 && card.subType == Defines.CardSubType.WarshipMovement)
                            {
                                // An ArmyBonus card with a positive army bonus is not combined
                                // with a warship card.
                                skipCard = true;
                                gc.WriteDebug("@@@@@@@ Skipping -> " + movementEventCards[k]);
                                continue;
                            }
                            // If the armyMultiplier is not zero and a boat card...
                            else if (eventCard.armyMultiplier > 0 && card.subType == Defines.CardSubType.BoatMovement)
                            {
                                // An ArmyBonus card with a positive multiplier is not combined
                                // with a boat card.
                                skipCard = true;
                                gc.WriteDebug("@@@@@@@ Skipping -> " + movementEventCards[k]);
                                continue;
                            }
                        }

                        // If is a move freindly like boats on a land based card...
                        if (eventCard.subType == Defines.CardSubType.StatusEffect && eventCard.statusEffect == Defines.StatusEffect.MoveFriendlyAreasLikeBoats)
                        {
                            // The move-like-boats status effect is not combined with a warship
                            // card.
                            if (card.subType == Defines.CardSubType.WarshipMovement)
                            {
                                skipCard = true;
                                gc.WriteDebug("@@@@@@@ Skipping -> " + movementEventCards[k]);
                                continue;
                            }
                        }

                        // An accepted card clears the flag, so skipCard ends up as the last
                        // non-Replace card in the prefix left it.
                        skipCard = false;
                        eventCardsPlayed.Add(movementEventCards[k]);
                        gc.WriteDebug("@@@@@@@ Adding -> " + movementEventCards[k]);
                    }
                }

                // Skip bad events
                if (skipCard)
                {
                    // A skipped prefix produces no plan, but larger prefixes are still tried.
                    continue;
                }

                // Calculate the movement plan based on the premade lists determined above and the cards available
                // to use.
                MovementPlanning attackPlanning = CalculateMovementPlan(card, eventCardsPlayed, unitsToReinforce, listA, listB, listC);


                // Count the number of colony changes
                for (int k = 0; k < colonyList.Count; k++)
                {
                    // Counts colonies this plan would complete. Every used area that holds natives
                    // or enemies must be a target of some army, and at least one must be.
                    Defines.Colony colony = colonyList[k];

                    // Check this colony is valid in this scenario!
                    if (!gs.scenario.colonies.Contains(colony))
                    {
                        continue;
                    }

                    // foundColonyTakeover needs at least one hostile area to be targeted.
                    // colonyCompleted is cleared by any hostile area left untargeted.
                    bool foundColonyTakeover = false;
                    bool colonyCompleted = true;

                    // Unused areas, areas of other colonies and empty areas are skipped, so only
                    // occupied areas decide whether a colony falls.
                    for (int l = 0; l < allMapAreas.Count; l++)
                    {
                        MapArea area = allMapAreas[l];

                        // If the area is not in this colony then skip it!
                        if (area.colony != colony)
                        {
                            continue;
                        }

                        // If the area is not active then skip it!
                        if (!area.isUsed)
                        {
                            continue;
                        }

                        // If the area unit count is zero then skip it!
                        if (area.GetUnitCount() <= 0)
                        {
                            continue;
                        }

                        // A colony with two hostile areas counts only if the plan targets both.
                        // Targeting one leaves colonyCompleted false.
                        if (area.GetUnitTypeCount(enemySide) > 0 || area.GetUnitTypeCount(Defines.Side.Neutral) > 0)
                        {
                            bool areaTargeted = false;

                            // Check the plan to see if we are attacking this area
                            for (int m = 0; m < attackPlanning.armies.Count; m++)
                            {
                                Army army = attackPlanning.armies[m];

                                if (army.targetMapArea == area)
                                {
                                    areaTargeted = true;
                                    foundColonyTakeover = true;
                                    break;
                                }
                            }

                            // One untargeted hostile area is enough to keep the colony from
                            // counting.
                            if (!areaTargeted)
                            {
                                colonyCompleted = false;
                            }
                        }
                    }

                    // We planned a colony takeover so check off the stats!
                    if (foundColonyTakeover)
                    {
                        // A colony with no hostile areas at all is not counted, because nothing in
                        // it was targeted.
                        if (colonyCompleted)
                        {
                            attackPlanning.coloniesTaken++;
                        }
                    }
                }


                // This plan is considered as a possible option...
                movementPlanningList.Add(attackPlanning);

                gc.WriteDebug("");
                gc.WriteDebug("++++ SCORE ++++");
                gc.WriteDebug("movementPlanning.targetColonyAreasTaken: " + attackPlanning.targetColonyAreasTaken);
                gc.WriteDebug("movementPlanning.colonyChange: " + attackPlanning.coloniesTaken);
                gc.WriteDebug("movementPlanning.totalBattles: " + attackPlanning.totalBattles);
                gc.WriteDebug("movementPlanning.armies: " + attackPlanning.armies.Count);
                gc.WriteDebug("movementPlanning.fixedTargetMapArea: " + attackPlanning.fixedTargetMapArea);
                gc.WriteDebug("");
            }
        }

        // Sort the movement plans by which one gives us the biggest
        // score
        movementPlanningList.Sort(CompareMovementPlans);

        // List.Sort with CompareMovementPlans has put the highest-scoring plan at index 0.
        gc.WriteDebug("@@@@@ SORTED PLANNING LIST");

        for (int j = 0; j < movementPlanningList.Count; j++)
        {
            MovementPlanning mp = movementPlanningList[j];

            gc.WriteDebug("");
            gc.WriteDebug("++++ SCORE ++++");
            gc.WriteDebug("movementPlanning.targetColonyAreasTaken: " + mp.targetColonyAreasTaken);
            gc.WriteDebug("movementPlanning.colonyChange: " + mp.coloniesTaken);
            gc.WriteDebug("movementPlanning.totalBattles: " + mp.totalBattles);
            gc.WriteDebug("movementPlanning.armies: " + mp.armies.Count);
            gc.WriteDebug("movementPlanning.fixedTargetMapArea: " + mp.fixedTargetMapArea);
            gc.WriteDebug("");
        }

        // Save the best option for later!
        selectedMovementPlan = movementPlanningList[0];

        // Index 0 is the best plan. If the hand held no movement card, or every combination was
        // skipped, the list is empty and the indexing above throws ArgumentOutOfRangeException.
        gc.WriteDebug("SELECTED CARD: " + selectedMovementPlan.card.uid + " (" + selectedMovementPlan.card + ")");

        gc.WriteDebug("@@@@@ CARD MOVEMENT PLAN INFO");

        for (int i = 0; i < selectedMovementPlan.armies.Count; i++)
        {
            gc.WriteDebug("@ " + selectedMovementPlan.armies[i]);
        }

        // The planned reinforcement areas logged here are what
        // ProcessReinforcementsPhasePlaceReinforcements later places first.
        foreach (KeyValuePair<MapArea, int> reinforcement in selectedMovementPlan.reinforcementMapAreaLookup)
        {
            MapArea mapArea = reinforcement.Key;
            int count = reinforcement.Value;
            gc.WriteDebug("@ " + mapArea + ": " + count);
        }

        gc.WriteDebug("@@@@@ END");
        gc.WriteDebug("");
    }

    #region Private Methods

    /// <summary>
    /// Accepts an army into the plan. It consumes the army's source and target, spends one
    /// movement, fixes the boat target, and updates the two scores used by CompareMovementPlans.
    /// </summary>
    private void AddArmyToMovementPlan(MovementPlanning movementPlanning, Army army)
    {
        Player player = gs.GetCurrentPlayer();
        Defines.Side enemySide = player.side == Defines.Side.American ? Defines.Side.British : Defines.Side.American;

        // Source and target can only be used once
        movementPlanning.consumedSourceMapAreas.Add(army.sourceMapArea);
        // Later passes skip consumed sources and, except for the extra-army pass, consumed
        // targets.
        movementPlanning.consumedTargetMapAreas.Add(army.targetMapArea);
        movementPlanning.armies.Add(army);
        // Every planning loop stops once this count reaches zero.
        movementPlanning.movementsRemaining--;
        // Always overwritten with the latest target. Only boat cards check it, which keeps every
        // boat army on the first target chosen.
        movementPlanning.fixedTargetMapArea = army.targetMapArea;

        // Score the plan
        RoundPlanning rpPlanning = roundPlanningBySide[player.side];

        // targetColonyAreasTaken counts armies aimed at this round's target colony, and is the
        // first thing CompareMovementPlans compares.
        if (rpPlanning.targetType == AITarget.Colony && rpPlanning.targetColony == army.targetMapArea.colony)
        {
            movementPlanning.targetColonyAreasTaken++;
        }

        // A battle is counted for each army sent into an area that holds enemy units. Two armies
        // into one battle area count as two.
        if (army.targetMapArea.GetUnitTypeCount(enemySide) > 0)
        {
            movementPlanning.totalBattles++;
        }
    }

    #endregion Private Methods
}
