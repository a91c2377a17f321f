/*
 * Provides the shared base for computer-controlled players: per-phase hooks that subclasses
 * override, plus helpers that score card plays and moves, size armies, simulate battles, assign
 * hits and play cards. Static tables are built once and shared by every instance: unit weights,
 * the order in which each side loses units, and a delay for each speed setting. Each instance
 * reads its delay and camera style from player preferences when it is constructed. The scoring
 * helpers GetWeightedArmy and GetMovementCardWeight both call the randomized battle simulation on
 * lists passed through ObjectCopier.Clone. The card and hit helpers are coroutines that yield to
 * the current phase's own coroutines, so they must be driven by a Unity coroutine runner.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using DG.Tweening;
using System;

/// <summary>
/// Subclasses supply the actual per-phase behaviour by overriding the virtual Init/Process pairs;
/// the helpers below read the acting player from gs.GetCurrentPlayer() on each call rather than
/// caching it.
/// </summary>
public class BaseAI {

	/// <summary>
	/// Game state this AI acts on: the current player, the scenario victory type, colony control
	/// and the phase lookup all come from here.
	/// </summary>
	protected GameState gs;
	/// <summary>
	/// Taken from gs.gc in the constructor, so it shares the controller of the game state passed
	/// in.
	/// </summary>
	protected GameController gc;
    public Defines.AICamera aiCameraStyle;
    public CameraController cameraController;

    /// <summary>
    /// Filled once by the static constructor and shared by every instance; the value is a
    /// per-unit-type weight.
    /// </summary>
    public static Dictionary<Defines.UnitType, double> unitWeights = new Dictionary<Defines.UnitType, double>();
    /// <summary>
    /// For each side, the unit types that side loses first when hit, earliest entry first; it
    /// covers only that side's own unit types, with NativeAmericans first on both sides.
    /// </summary>
    public static Dictionary<Defines.Side, List<Defines.UnitType>> unitKillOrderBySide = new Dictionary<Defines.Side, List<Defines.UnitType>>();
    /// <summary>
    /// Seconds of delay for each speed setting; slower settings map to larger delays.
    /// </summary>
    public static Dictionary<AISpeed, float> aiSpeeds = new Dictionary<AISpeed, float>();

    /// <summary>
    /// Overwritten in the constructor from aiSpeeds, so 0.2 only holds until construction finishes.
    /// </summary>
    public float aiDelay = 0.2f;
    /// <summary>
    /// Upper bound, in seconds, on how long ShowAndUseCard keeps a played card on screen unless the
    /// wait is skipped.
    /// </summary>
    public float cardShowTime = 5f;


    public BaseAI(GameState gameState)
	{
		this.gs = gameState;
		this.gc = gs.gc;
        cameraController = gc.cameraController;
        // The saved speed name is parsed back into AISpeed and looked up in aiSpeeds; with nothing
        // saved the default "Normal" gives 0.5 seconds. Enum.Parse throws if the stored string
        // names no AISpeed member.
        aiDelay = aiSpeeds[(AISpeed)Enum.Parse(typeof(AISpeed), PlayerPrefs.GetString(Defines.Setting.AISpeed.ToString(), AISpeed.Normal.ToString()))];
        // With no saved preference the style falls back to FarZoom; as above, an unknown stored
        // name makes Enum.Parse throw.
        aiCameraStyle = (Defines.AICamera)Enum.Parse(typeof(Defines.AICamera), PlayerPrefs.GetString(Defines.Setting.AICamera.ToString(), Defines.AICamera.FarZoom.ToString()));
    }

    /// <summary>
    /// Runs once, before the first instance is built or any static member is used, so the tables
    /// are ready for every constructor call and helper.
    /// </summary>
    static BaseAI()
    {
        unitWeights.Add(Defines.UnitType.ContinentalArmy, 2.75);
        unitWeights.Add(Defines.UnitType.PatriotMilitia, 2);
        unitWeights.Add(Defines.UnitType.French, 3);
        unitWeights.Add(Defines.UnitType.BritishRegulars, 3);
        unitWeights.Add(Defines.UnitType.LoyalistMilitia, 2);
        unitWeights.Add(Defines.UnitType.Hessians, 2.75);
        unitWeights.Add(Defines.UnitType.NativeAmericans, 1.75);

        // Each side's list holds only its own four unit types, so a hit removes a unit of the side
        // being hit.
        unitKillOrderBySide[Defines.Side.American] = new List<Defines.UnitType>();
        unitKillOrderBySide[Defines.Side.American].Add(Defines.UnitType.NativeAmericans);
        unitKillOrderBySide[Defines.Side.American].Add(Defines.UnitType.PatriotMilitia);
        unitKillOrderBySide[Defines.Side.American].Add(Defines.UnitType.French);
        unitKillOrderBySide[Defines.Side.American].Add(Defines.UnitType.ContinentalArmy);

        unitKillOrderBySide[Defines.Side.British] = new List<Defines.UnitType>();
        unitKillOrderBySide[Defines.Side.British].Add(Defines.UnitType.NativeAmericans);
        unitKillOrderBySide[Defines.Side.British].Add(Defines.UnitType.LoyalistMilitia);
        unitKillOrderBySide[Defines.Side.British].Add(Defines.UnitType.Hessians);
        unitKillOrderBySide[Defines.Side.British].Add(Defines.UnitType.BritishRegulars);

        // The delay shrinks as the speed setting rises, from 0.9 s at Slowest to 0.1 s at Fastest.
        aiSpeeds[AISpeed.Slowest] = 0.9f;
        aiSpeeds[AISpeed.Slower] = 0.7f;
        aiSpeeds[AISpeed.Normal] = 0.5f;
        aiSpeeds[AISpeed.Faster] = 0.3f;
        aiSpeeds[AISpeed.Fastest] = 0.1f;
    }

    public Defines.AIDifficulty GetDifficulty()
    {
        // Reads the difficulty of whichever player is current at call time, not of a player fixed
        // at construction.
        return gs.GetCurrentPlayer().aiDifficulty;
    }

    /* AdditionalUnits */
    public virtual void InitAdditionalUnitsPhase()
    {

    }
    /// <summary>
    /// The default Process coroutines end immediately, so a subclass that overrides none of them
    /// finishes each phase without acting.
    /// </summary>
    public virtual IEnumerator ProcessAdditionalUnitsPhase()
    {
        yield break;
    }
    
    /* Reinforcements */
    public virtual void InitReinforcementsPhase()
    {

    }
    public virtual IEnumerator ProcessReinforcementsPhase()
    {
        yield break;
    }

    /* Movement */
    public virtual void InitMovementPhase()
    {

    }
    public virtual IEnumerator ProcessMovementPhase()
    {
        yield break;
    }

    /* Battle */
    public virtual void InitBattlePhase()
    {

    }
    public virtual IEnumerator ProcessBattlePhase()
    {
        yield break;
    }

    /// <summary>
    /// Clones the card's existing controller object under the centre UI element, shrinks it to 0.42
    /// scale and centres it. The caller owns the returned object and must destroy it, as
    /// ShowAndUseCard does.
    /// </summary>
    public GameObject ShowCard(Card card)
    {
        GameObject cardObj = Utils.Instantiate2D((gc.GetCardController(card.uid)).gameObject, gc.uiCenter);
        RectTransform cardRectTransform = cardObj.GetComponent<RectTransform>();
        cardRectTransform.localScale = new Vector3(0.42f, 0.42f, 1f);
        cardRectTransform.localPosition = new Vector2(0, 0);
        CardController cardController = cardObj.GetComponent<CardController>();
        cardController.disableClick = true;    // turn off submitting card usage

        return cardObj;
    }

    /* Utility Methods */
    public List<Card> GetMovementCardList()
    {
        // Keeps hand order; the result is empty when the hand holds no card that is both a
        // Movement-phase card and of Movement type.
        Player player = gs.GetCurrentPlayer();
        List<Card> cardList = new List<Card>();
        for (int i = 0; i < player.cardsInHand.Count; i++)
        {
            Card card = player.cardsInHand[i];
            if (card.phase == Defines.Phase.Movement && card.type == Defines.CardType.Movement)
            {
                cardList.Add(card);
            }
        }
        return cardList;
    }
    public List<Card> GetEventCardList(Defines.Phase phase)
    {
        // Same filter as GetMovementCardList but for Event cards of the given phase; hand order is
        // kept and an empty list is returned when none match.
        Player player = gs.GetCurrentPlayer();
        List<Card> cardList = new List<Card>();
        for (int i = 0; i < player.cardsInHand.Count; i++)
        {
            Card card = player.cardsInHand[i];
            if (card.phase == phase && card.type == Defines.CardType.Event)
            {
                cardList.Add(card);
            }
        }
        return cardList;
    }

    public double GetSimulatedCombatSuccessChance(Defines.Side attackingSide, List<MapUnit> startingUnitList, int iterations)
    {
        // Counts wins across iterations; turned into a fraction of iterations at the end.
        double successfulCombats = 0;

        // The Native American cancellation below edits counts, so it works on this cloned list
        // instead of the caller's.
        List<MapUnit> arrayCopy = ObjectCopier.Clone<List<MapUnit>>(startingUnitList);

        // Remove one NativeAmerican unit
        MapUnit us_na = arrayCopy.Find(x => x.side == Defines.Side.American && x.type == Defines.UnitType.NativeAmericans);
        MapUnit br_na = arrayCopy.Find(x => x.side == Defines.Side.British && x.type == Defines.UnitType.NativeAmericans);
        // Opposing Native American stacks cancel one for one before the fight. With 3 American and
        // 2 British, both lose 2; the American stack keeps 1 and the British entry is dropped. The
        // American entry is the one removed whenever its count reaches zero, otherwise the British
        // entry goes.
        if (us_na != null && br_na != null)
        {
            int numUnitsToRemove = Mathf.Min(us_na.count, br_na.count);
            us_na.count -= numUnitsToRemove;
            br_na.count -= numUnitsToRemove;
            if (us_na.count == 0)
            {
                arrayCopy.Remove(us_na);
            }
            else
            {
                arrayCopy.Remove(br_na);
            }
        }

        // Simulate combat, N times
        for (int x = 0; x < iterations; x++)
        {
            // Each iteration restarts from a fresh clone, because firing and hits change counts in
            // place.
            List<MapUnit> workingArray = ObjectCopier.Clone<List<MapUnit>>(arrayCopy);
            // Only American and British units take part in the simulated fight: firing is limited
            // to these two sides, and GetSideUnitCount checks only these two when deciding whether
            // to go on.
            Defines.Side defendingSide = (attackingSide == Defines.Side.American) ? Defines.Side.British : Defines.Side.American;
            Defines.Side currentSide = attackingSide;
            // Rounds continue until one of the two sides has no units left; the result depends
            // only on whether the attacker still has any.
            while (GetSideUnitCount(Defines.Side.British, workingArray) > 0 && GetSideUnitCount(Defines.Side.American, workingArray) > 0)
            {
                for (int i = 0; i < workingArray.Count; i++)
                {
                    MapUnit mapUnit = workingArray[i];
                    // In each round the units of defendingSide fire at currentSide. Since
                    // currentSide starts as the attacker, the defender fires first, then the roles
                    // swap each round.
                    if (mapUnit.side == defendingSide)
                    {
                        // Fire with dice
                        int numDice = mapUnit.count;
                        // A stack rolls one die per unit, capped at its type's maximum, so units
                        // beyond the cap add no firepower.
                        int maxDie = Dice.maxDiceByUnitType[mapUnit.type];
                        if (numDice > maxDie)
                        {
                            numDice = maxDie;
                        }

                        for (int j = 0; j < numDice; j++)
                        {
                            // Picks a uniformly random face from the unit type's dice table; the
                            // int overload of Random.Range excludes its upper bound, so every
                            // index from 0 to Length-1 is possible.
                            Defines.DiceSide diceRoll = Dice.diceValueLookupByUnitType[mapUnit.type][UnityEngine.Random.Range(0, Dice.diceValueLookupByUnitType[mapUnit.type].Length)];
                            if (diceRoll == Defines.DiceSide.Flee)
                            {
                                if (mapUnit.count > 0)
                                {
                                    // A Flee result removes one of the firing stack's own units.
                                    // The dice count was fixed before rolling, so later dice still
                                    // roll after the stack shrinks, and the guard keeps the count
                                    // from going negative.
                                    mapUnit.count--;
                                }
                            }
                            else if (diceRoll == Defines.DiceSide.Hit)
                            {
                                // Kill unit in others army
                                for (int y = 0; y < unitKillOrderBySide[currentSide].Count; y++)
                                {
                                    // Assume the AI was smart, since it can pick which units it kills first
                                    Defines.UnitType killUnitType = unitKillOrderBySide[currentSide][y];
                                    // Walks the hit side's kill order and removes one unit from
                                    // the first type that still has any. A hit with nothing left
                                    // to remove is lost.
                                    MapUnit findUnit = workingArray.Find(u => u.type == killUnitType && u.side == currentSide);
                                    if (findUnit != null && findUnit.count > 0)
                                    {
                                        findUnit.count--;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Next turn
                currentSide = defendingSide;
                // Swap roles for the next round: the side that was just hit now fires back.
                defendingSide = (defendingSide == Defines.Side.American) ? Defines.Side.British : Defines.Side.American;
            }
            // A win for the attacker means it still has units once the other side is wiped out.
            if (GetSideUnitCount(attackingSide, workingArray) > 0)
            {
                successfulCombats++;
            }
        }

        // Converts the win count to a fraction; for example 9 wins over 15 iterations gives 0.6.
        // With zero wins the 0 is returned as it is.
        if (successfulCombats > 0)
        {
            successfulCombats = successfulCombats / iterations;
        }

        return successfulCombats;
    }

    /// <summary>
    /// Sums counts over every stack of the given side, so several stacks of one type are all
    /// counted.
    /// </summary>
    public int GetSideUnitCount(Defines.Side s, List<MapUnit> unitList)
    {
        int totalCount = 0;
        for (int i = 0; i < unitList.Count; i++)
        {
            if (unitList[i].side == s)
            {
                totalCount += unitList[i].count;
            }
        }
        return totalCount;
    }

    public Defines.Colony GetWeakestColonyVsNeighbours(Defines.Side side, List<Defines.Colony> coloniesToCheck)
    {
        // The colony's own strength is measured for the current player's side, while neighbour
        // strength is measured for the opponent of the side argument.
        Player player = gs.GetCurrentPlayer();
        ColonyData weakestColonyData = null;
        double weakestColonyWeight = 0;
        for (int i=0; i<coloniesToCheck.Count; i++)
        {
            Defines.Colony colony = coloniesToCheck[i];
            ColonyData colonyData = gc.colonyData[colony];
            double cw = colonyData.GetWeight(player.side);
            double neighbourWeight = 0;
            for(int j=0; j<colonyData.landNeighbours.Count; j++)
            {
                // Neighbours with no entry in gc.colonyData are logged and skipped, adding nothing
                // to the enemy total.
                if(!gc.colonyData.ContainsKey(colonyData.landNeighbours[j]))
                {
                    Debug.Log("SKIPPING: " + colonyData.landNeighbours[j]);
                    continue;
                }
                ColonyData neighbourColonyData = gc.colonyData[colonyData.landNeighbours[j]];
                neighbourWeight += neighbourColonyData.GetWeight((side == Defines.Side.American) ? Defines.Side.British : Defines.Side.American);
            }
            // Higher means more exposed: enemy weight around the colony minus own weight inside
            // it. Enemy 8 around and own 3 inside scores 5, beating a colony at enemy 6 and own 4,
            // which scores 2.
            double cw_final = neighbourWeight - cw; 
            // The first colony is always taken, so negative scores can still win; ties keep the
            // earlier colony.
            if(weakestColonyData == null || cw_final > weakestColonyWeight)
            {
                weakestColonyData = colonyData;
                weakestColonyWeight = cw_final;
            }
        }
        // Callers must pass a non-empty list: with none, weakestColonyData stays null and this
        // dereference throws NullReferenceException.
        return weakestColonyData.colony;
    }

    public MapArea GetWeakestVictoryPoint(Defines.Side side, List<MapArea> mapAreas)
    {
        MapArea weakestMapArea = null;
        Defines.Side enemySide = (side == Defines.Side.American) ? Defines.Side.British : Defines.Side.American;
        double weakestValue = 0;
        
        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea mapArea = mapAreas[i];
            // Only areas worth victory points are considered.
            if (mapArea.victoryPoints <= 0)
            {
                continue;
            }
            
            double neighbourWeight = 0;
            for (int j = 0; j < mapArea.landNeighbours.Count; j++)
            {
                MapArea neighbourMapArea = mapArea.landNeighbours[j].GetComponent<MapArea>();
                neighbourWeight += neighbourMapArea.GetWeight(enemySide);
            }
            // Same scoring as GetWeakestColonyVsNeighbours: enemy weight in neighbouring areas
            // minus own weight here, highest score wins and ties keep the earlier area.
            double thisValue = neighbourWeight - mapArea.GetWeight(side);
            if (weakestMapArea == null || thisValue > weakestValue)
            {
                weakestMapArea = mapArea;
                weakestValue = thisValue;
            }
        }

        // Null when no area in the list has positive victory points.
        return weakestMapArea;
    }

    public Army GetWeightedArmy(Card card, MapArea sourceMapArea, MapArea targetMapArea)
    {
        Army army = null;

        Player player = gs.GetCurrentPlayer();
        ColonyData colonyData = null;
        // Only areas whose colony has an entry in gc.colonyData get colony data; later
        // colony-based bonuses are applied only when it was found.
        if (gc.colonyData.ContainsKey(targetMapArea.colony))
        {
            colonyData = gc.colonyData[targetMapArea.colony];
        }

        // The planned army is built from a clone, so removing units from the plan below leaves the
        // source area's own list alone.
        List<MapUnit> mapUnitsClone = ObjectCopier.Clone<List<MapUnit>>(sourceMapArea.mapUnits);
        Defines.Side enemySide = (player.side == Defines.Side.American) ? Defines.Side.British : Defines.Side.American;
        
        /**
        Move weight settings
        */
        
        army = new Army();
        army.sourceMapArea = sourceMapArea;
        army.targetMapArea = targetMapArea;
        // Enemy units in the target decide between the attack path and the plain move path below.
        int enemyUnitCount = targetMapArea.GetAdjustedUnitTypeCount(enemySide);

        // Victory condition checks
        if (gs.scenario.victoryType == Defines.VictoryType.ColonyControl)
        {
            if (gs.colonyControl[targetMapArea.colony] != player.side)
            {
                // A base bonus of 10 for heading into a colony the current player does not
                // control.
                army.weight += 10;

                // Counts areas in the colony held by the enemy or by neutrals. If exactly one
                // remains, taking it could win the colony, so it is worth another 10.
                int controlledMapAreaCount = colonyData.GetOccupiedMapAreaCount(enemySide);
                controlledMapAreaCount += colonyData.GetOccupiedMapAreaCount(Defines.Side.Neutral);
                if (controlledMapAreaCount == 1)
                {
                    // Push to win
                    army.weight += 10;
                }

                // Don't leave all units behind
                army.weight += sourceMapArea.GetAdjustedUnitTypeCount(player.side);
            }
        }
        else if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints)
        {
            if (targetMapArea.victoryPoints > 0)
            {
                army.weight += targetMapArea.victoryPoints;
                // An unguarded victory-point area is worth six times its points in total: 2 points
                // alone, plus 10 if the player has no units there, gives 12.
                if (targetMapArea.GetAdjustedUnitTypeCount(player.side) <= 0)
                {
                    army.weight += targetMapArea.victoryPoints * 5;
                }
            }
        }

        // Moving into an area the player already occupies costs 20, which usually outweighs the
        // bonuses above.
        if (targetMapArea.GetAdjustedUnitTypeCount(player.side) > 0)
        {
            army.weight -= 20;
        }

        if (enemyUnitCount > 0)
        {
            // Remove one unit from army to plan for losing 1 unit in battle
            for (int i = 0; i < mapUnitsClone.Count; i++)
            {
                // Removes one unit from the first stack holding more than one, so single-unit
                // stacks are never emptied by this step.
                if (mapUnitsClone[i].count > 1)
                {
                    mapUnitsClone[i].count--;
                    break;
                }
            }

            // Return all boats from boat land movement card
            if (card != null && card.subType == Defines.CardSubType.BoatMovement)
            {
                int totalArmySize = 0;
                for (int i = 0; i < mapUnitsClone.Count; i++)
                {
                    totalArmySize += mapUnitsClone[i].count;
                }
                // When the planned army is larger than the boat limit, stacks are trimmed one unit
                // at a time in round-robin order until it fits.
                if (totalArmySize > MovementPhase.boatUnitLimit)
                {
                    int index = 0;
                    while (totalArmySize > MovementPhase.boatUnitLimit)
                    {
                        // A faction stack down to its last unit is stepped over once so that unit
                        // is kept; the stack at the new index is then reduced.
                        if (mapUnitsClone[index].type == (Defines.UnitType)player.faction && mapUnitsClone[index].count <= 1)
                        {
                            // skip leaving last unit
                            index += 1;
                            if (index >= mapUnitsClone.Count)
                            {
                                index = 0;
                            }
                        }
                        // After each reduction an emptied stack is removed, and the index stays
                        // put so it points at the next stack. Otherwise the index moves on,
                        // wrapping to zero at the end.
                        mapUnitsClone[index].count--;
                        totalArmySize--;
                        if (mapUnitsClone[index].count <= 0)
                        {
                            mapUnitsClone.RemoveAt(index);
                        }
                        else
                        {
                            index += 1;
                        }
                        if (index >= mapUnitsClone.Count)
                        {
                            index = 0;
                        }
                    }
                }
            }

            // The army holds only the planned attackers; the target's units are added to the list
            // afterwards, just to build the simulated battle.
            army.AddUnits(mapUnitsClone);
            mapUnitsClone.AddRange(ObjectCopier.Clone<List<MapUnit>>(targetMapArea.mapUnits));
            // 15 iterations, with the player as attacker, against the target's cloned units.
            army.successChance = GetSimulatedCombatSuccessChance(player.side, mapUnitsClone, 15);

            if (army.successChance > 0.6)
            {
                // More points for better attack vs what is being sent
                army.weight += 4 + enemyUnitCount;

                // More points for possibly taking control of unclaimed areas
                if (colonyData != null)
                {
                    // Colonies with fewer map areas give a larger bonus: 3 areas give +7, and more
                    // than 10 areas give a penalty.
                    army.weight += 10 - colonyData.GetMapAreaCount();
                }

                // Less points for more enmies counter attacking
                if (targetMapArea.movingUnits.Count > 0)
                {
                    // Each unit moving into the target costs 2 points.
                    army.weight -= targetMapArea.movingUnits.Count * 2;
                }
            }
        }
        else
        {
            // default weight, just a little more than nothing
            army.weight += 1;

            // More points for neutral units in the target area
            if (targetMapArea.GetUnitTypeCount(Defines.Side.Neutral) > 0)
            {
                // An area with no enemy units but some neutral units gets a small extra bonus over
                // an empty one.
                army.weight += 2;
            }

            // With a boat card, the move is capped at the boat unit limit; otherwise the number of
            // units moved is limited only by the amount to leave behind.
            if (card != null && card.subType == Defines.CardSubType.BoatMovement)
            {
                // Return all boats from boat land movement card
                AddOptimizedUnits(army, (int?)MovementPhase.boatUnitLimit);
            }
            else
            {
                AddOptimizedUnits(army);
            }
        }

        // Find army with 0 units
        if (army.GetUnitCount() <= 0)
        {
            // A plan with no units is returned as null, so callers must handle null as "no army".
            return null;
        }

        return army;
    }

    public void AddUnitRange(Army army, float minPercentage, float maxPercentage, int? maxUnits = null)
    {
        Player player = gs.GetCurrentPlayer();
        int unitCount = 0;

        for (int i = 0; i < army.sourceMapArea.mapUnits.Count; i++)
        {
            MapUnit unit = army.sourceMapArea.mapUnits[i];
            if (unit.type == (Defines.UnitType)player.faction)
            {
                // The faction stack always contributes at least one unit: the amount is drawn
                // between max(1, floor(count*min)) and floor(count*max), inclusive. Count 10 with
                // 0.3 and 0.6 draws from 3 to 6. Only the first faction stack is used.
                int addCountPlayerFaction = UnityEngine.Random.Range(Math.Max(1, (int)Math.Floor((double)(unit.count * minPercentage))), (int)Math.Floor((double)(unit.count * maxPercentage)) + 1);
                if (maxUnits != null)
                {
                    if (maxUnits != null && addCountPlayerFaction >= maxUnits)
                    {
                        addCountPlayerFaction = (int)maxUnits;
                    }
                }
                gc.WriteDebug("  ) Adding: " + addCountPlayerFaction + " x " + unit.type);
                army.AddUnit(new MapUnit(unit.side, unit.type, addCountPlayerFaction));
                unitCount += addCountPlayerFaction;
                break;
            }
        }

        for (int i = 0; i < army.sourceMapArea.mapUnits.Count; i++)
        {
            MapUnit unit = army.sourceMapArea.mapUnits[i];
            if (unit.type != (Defines.UnitType)player.faction)
            {
                int addCount = 0;
                if (maxUnits != null)
                {
                    // Deal with getting limited total number of units (ex. from boats)
                    int unitsAllowed = (int)maxUnits - unitCount;
                    gc.WriteDebug("  ) unitsAllowed: " + unitsAllowed + " x " + unit.type);
                    // With a cap, both ends of the draw are held to the units still allowed; for
                    // example a cap of 6 with 4 already added leaves 2, so at most 2 of this stack
                    // are taken.
                    addCount = UnityEngine.Random.Range(Math.Min(unitsAllowed, (int)Math.Floor((double)(unit.count * minPercentage))), (int)Math.Min(unitsAllowed + 1, Math.Floor((double)(unit.count * maxPercentage)) + 1));
                    gc.WriteDebug("  ) countA: " + addCount);
                    if (addCount > unitsAllowed)
                    {
                        addCount = unitsAllowed;
                    }
                    gc.WriteDebug("  ) countB: " + addCount);
                }
                else
                {
                    // Without a cap the lower bound is floored at zero, so these stacks may
                    // contribute nothing.
                    addCount = UnityEngine.Random.Range(Math.Max(0, (int)Math.Floor((double)(unit.count * minPercentage))), (int)Math.Floor((double)(unit.count * maxPercentage)) + 1);
                }

                if (addCount > 0)
                {
                    gc.WriteDebug("  ) Adding: " + addCount + " x " + unit.type);
                    army.AddUnit(new MapUnit(unit.side, unit.type, addCount));
                    unitCount += addCount;
                }

                // With a cap, the loop stops as soon as the running total reaches it; stacks
                // further down the list are not considered.
                if (maxUnits != null)
                {
                    if (maxUnits != null && unitCount >= maxUnits)
                    {
                        break;
                    }
                }
            }
        }
    }

    public void AddOptimizedUnits(Army army, int? maxUnits = null)
    {
        // Determine how many units to leave based on number of friendly and neutral units. Leave one of each if it exists
        Player player = gs.GetCurrentPlayer();
        // By default one unit stays behind; sources holding more than 8 friendly units keep two.
        int amountToLeave = 1;
        int friendlyUnitCount = army.sourceMapArea.GetUnitTypeCount(player.side);
        if (friendlyUnitCount > 8)
        {
            amountToLeave = 2;
        }
        int nativeAmericansCount = army.sourceMapArea.GetUnitTypeCount(Defines.UnitType.NativeAmericans, player.side);
        // When the Native American count exceeds the side's total count by exactly one, nothing is
        // left behind.
        if (nativeAmericansCount-friendlyUnitCount == 1)
        {
            amountToLeave = 0;
        }

        AddOptimizedUnits(army, amountToLeave, maxUnits);
    }

    public void AddOptimizedUnits(Army army, int amountToLeave, int? maxUnits = null)
    {
        Player player = gs.GetCurrentPlayer();
        int unitCount = 0;
        int totalUnitsAvailable = army.sourceMapArea.GetUnitTypeCount(player.side);
        // The move budget is what the area holds for the player's side minus the amount left,
        // further capped by maxUnits. 7 units leaving 1 with a cap of 4 gives a budget of 4.
        int totalUnitsToAdd = totalUnitsAvailable - amountToLeave;

        if(maxUnits != null)
        {
            if (maxUnits != null && totalUnitsToAdd > maxUnits)
            {
                totalUnitsToAdd = (int)maxUnits;
            }
        }
        
        Debug.Log("AddUnitOptimized : totalUnitsAvailable = " + totalUnitsAvailable);
        Debug.Log("AddUnitOptimized : totalUnitsToAdd = " + totalUnitsToAdd);

        Dictionary<Defines.UnitType, int> mapUnitDictionary = new Dictionary<Defines.UnitType, int>();
        List<Defines.UnitType> useUnitTypeList = GameController.unitTypeListBySide[player.side];

        // Always add the player's faction if set from AI setting and held in the source area
        Defines.UnitType unitType;
        for (int i = 0; i < useUnitTypeList.Count; i++)
        {
            unitType = useUnitTypeList[i];
            // Only the player's faction type, when present in the source area, gets this
            // guaranteed first unit; every other type is skipped here.
            if(unitType != (Defines.UnitType)player.faction || army.sourceMapArea.GetUnitTypeCount(unitType) <= 0)
            {
                continue;
            }
            mapUnitDictionary.Add(unitType, 1);
            unitCount += 1;
        }

        // First loop through and add high dice value units (main attacking forces)
        for (int i = 0; i < useUnitTypeList.Count; i++)
        {
            unitType = useUnitTypeList[i];
            int maxDie = Dice.maxDiceByUnitType[unitType];
            // Native Americans are not held to a dice cap in this pass: all of them in the source
            // count as front-line units.
            if (unitType == Defines.UnitType.NativeAmericans)
            {
                maxDie = army.sourceMapArea.GetUnitTypeCount(unitType);
            }
            int currentUnitTypeCount = 0;
            if (mapUnitDictionary.ContainsKey(unitType))
            {
                currentUnitTypeCount = mapUnitDictionary[unitType];
            }

            // Takes each type up to its dice cap, minus what is already chosen, and trims the
            // amount to the remaining budget. Types earlier in GameController.unitTypeListBySide
            // get priority when the budget is short.
            int canAddThisTurn = Mathf.Min(army.sourceMapArea.GetUnitTypeCount(unitType), maxDie) - currentUnitTypeCount;
            if (unitCount + canAddThisTurn > totalUnitsToAdd)
            {
                canAddThisTurn = totalUnitsToAdd - unitCount;
            }
            if (canAddThisTurn > 0)
            {
                if(mapUnitDictionary.ContainsKey(unitType))
                {
                    mapUnitDictionary[unitType] += canAddThisTurn;
                }
                else
                {
                    mapUnitDictionary.Add(unitType, canAddThisTurn);
                }
                unitCount += canAddThisTurn;
            }
        }

        // Second loop to add any other types
        for (int i = 0; i < useUnitTypeList.Count; i++)
        {
            Defines.UnitType uType = useUnitTypeList[i];
            
            int currentUnitTypeCount = 0;
            if (mapUnitDictionary.ContainsKey(uType))
            {
                currentUnitTypeCount = mapUnitDictionary[uType];
            }
            // Tops each type up to its full count in the area in list order while budget remains.
            // For example, a type with 5 units and a cap of 3 gets 3 in the first pass and its
            // other 2 here if budget allows.
            int canAddThisTurn = army.sourceMapArea.GetUnitTypeCount(uType) - currentUnitTypeCount;
            if (unitCount + canAddThisTurn > totalUnitsToAdd)
            {
                canAddThisTurn = totalUnitsToAdd - unitCount;
            }
            if (canAddThisTurn > 0)
            {
                if (mapUnitDictionary.ContainsKey(uType))
                {
                    mapUnitDictionary[uType] += canAddThisTurn;
                }
                else
                {
                    mapUnitDictionary.Add(uType, canAddThisTurn);
                }
                unitCount += canAddThisTurn;
            }
        }

        // Add mapUnitDictionary to army
        foreach (KeyValuePair<Defines.UnitType, int> entry in mapUnitDictionary)
        {
            // Each chosen type becomes one new stack of the player's side in the army.
            army.AddUnit(new MapUnit(player.side, entry.Key, entry.Value));
        }
    }
    
    public int GetMovementCardWeight(MovementPhase phase, Card card, Card eventCard = null)
    {
        // Add all movements and determine what card is best for which you will get the highest attack / defense ratio
        Player player = gs.GetCurrentPlayer();
        int totalWeight = 0;
        // Highlighting fills phase.validArmyCreateMapAreaList with this card's possible starting
        // areas, and selectedCard is set on the phase, so calling this changes the movement
        // phase's state.
        phase.HighlightCreateArmyMapAreas(card, gc.mapColorClear);
        phase.selectedCard = card;
        for (int i = 0; i < phase.validArmyCreateMapAreaList.Count; ++i)
        {
            MapArea availableArmyMapArea = phase.validArmyCreateMapAreaList[i];
            Army workingArmy = new Army();
            workingArmy.sourceMapArea = availableArmyMapArea;
            // currentArmy is set before HighlightMoveArmyMapAreas, which then fills
            // phase.validArmyMoveMapAreaList for this source area.
            phase.currentArmy = workingArmy;

            if(eventCard != null)
            {
                // An event card's movement bonus adds to the card's movement range.
                phase.HighlightMoveArmyMapAreas(card.movementCount + eventCard.movementBonus);
            }
            else
            {
                phase.HighlightMoveArmyMapAreas(card.movementCount);
            }

            for (int j = 0; j < phase.validArmyMoveMapAreaList.Count; j++)
            {
                MapArea moveToMapArea = phase.validArmyMoveMapAreaList[j];

                // Only destinations holding units of the opposing side are simulated: 10
                // iterations, with the player as attacker, and +2 when the win chance is above
                // 0.8.
                if (moveToMapArea.GetUnitTypeCount((player.side == Defines.Side.American) ? Defines.Side.British : Defines.Side.American) > 0)
                {
                    List<MapUnit> workingArray = ObjectCopier.Clone<List<MapUnit>>(availableArmyMapArea.mapUnits);
                    workingArray.AddRange(ObjectCopier.Clone<List<MapUnit>>(moveToMapArea.mapUnits));
                    double odds = GetSimulatedCombatSuccessChance(player.side, workingArray, 10);

                    if (odds > 0.8)
                    {
                        totalWeight += 2;
                    }
                }

                // Add weight if a victory point can be obtained
                if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints)
                {
                    // The same victory-point bonus as in GetWeightedArmy is added for each
                    // reachable destination, so a destination reachable from several sources
                    // counts again for each one.
                    if (moveToMapArea.victoryPoints > 0)
                    {
                        totalWeight += moveToMapArea.victoryPoints;
                        if (moveToMapArea.GetAdjustedUnitTypeCount(player.side) <= 0)
                        {
                            totalWeight += moveToMapArea.victoryPoints * 5;
                        }
                    }
                }

            }
        }

        // Adjust total weight based on scenario stats
        totalWeight += (int)((totalWeight) * (card.movementArmies * 0.25f));

        // The lines above and below each add a quarter of the running total per extra step,
        // truncated to int. A base of 20 with 2 movement armies gives 30; an event card with
        // armyBonus 1 makes 37 (7.5 truncated); an armyMultiplier of 2 then makes 46.
        if (eventCard != null)
        {
            // add weight for extra armies and / or army multiplier
            totalWeight += (int)((totalWeight) * (eventCard.armyBonus * 0.25f));
            if (eventCard.armyMultiplier > 1)
            {
                totalWeight += (int)((totalWeight) * ((eventCard.armyMultiplier - 1) * 0.25f));
            }
        }
        return totalWeight;
    }

    public IEnumerator AssignHitToUnit(Defines.Side targetSide)
    {
        // Assumes the current phase is a BattlePhase; the cast throws InvalidCastException
        // otherwise.
        BattlePhase phase = (BattlePhase) gs.phaseLookup[gs.currentPhase];

        // Determine what units are more deadly
        for (int i = 0; i < unitKillOrderBySide[targetSide].Count; i++)
        {
            Defines.UnitType thisUnitType = unitKillOrderBySide[targetSide][i];
            // First choice is a type with more units than its dice cap, since losing one of those
            // extra units costs no dice. Types are tried in the side's kill order.
            if (phase.selectedMapArea.GetUnitTypeCount(thisUnitType, targetSide) > Dice.maxDiceByUnitType[thisUnitType])
            {
                yield return phase.StartCoroutine(phase.AssignHitToUnit(targetSide, thisUnitType));
                yield break;
            }
        }

        // Remove other unit types
        for (int i = 0; i < unitKillOrderBySide[targetSide].Count; i++)
        {
            Defines.UnitType thisUnitType = unitKillOrderBySide[targetSide][i];
            // Otherwise the hit goes to the first type in kill order that still has a unit; if
            // none has any, no hit is assigned.
            if (phase.selectedMapArea.GetUnitTypeCount(thisUnitType, targetSide) > 0)
            {
                yield return phase.StartCoroutine(phase.AssignHitToUnit(targetSide, thisUnitType));
                yield break;
            }
        }
    }

    public IEnumerator ShowAndUseCard(BasePhase phase, Card card, bool updatePhase)
    {
        Player player = gs.GetCurrentPlayer();

        // Show and Use Card
        Debug.Log("AI: Using Card -> " + card.uid);
        // The pause before showing the card follows the AI speed setting read in the constructor.
        yield return new WaitForSeconds(aiDelay);
        GameObject eventCardObj = ShowCard(card);
        CardController cardController = eventCardObj.GetComponent<CardController>();
        cardController.card = card;
        cardController.disableClick = true;
        float timeElapsed = 0f;
        // Keeps the card on screen for up to cardShowTime seconds, checking once per frame whether
        // the wait was skipped.
        while (timeElapsed <= cardShowTime)
        {
            if (cardController.IsWaitSkipped())
            {
                break;
            }
            timeElapsed += Time.deltaTime;
            yield return 0;
        }
        // The card leaves the hand before phase.UseCard runs, and the shown copy is destroyed only
        // after UseCard's coroutine has finished.
        player.cardsInHand.Remove(card);
        yield return phase.StartCoroutine(phase.UseCard(cardController, updatePhase));
        GameObject.Destroy(eventCardObj);
    }
}
