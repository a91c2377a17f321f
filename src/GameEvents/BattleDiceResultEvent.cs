/*
 * Logs one side's dice roll as a list of faces, each tinted by the unit type that rolled it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleDiceResultEvent : BaseEvent
{
    public Defines.Side sourceSide;
    public List<DiceResult> diceResults;

    public BattleDiceResultEvent() : base() { }

    public BattleDiceResultEvent(Defines.Faction sourceFaction, Defines.Side sourceSide, List<DiceResult> diceResults) : base(sourceFaction)
    {
        this.sourceSide = sourceSide;
        this.diceResults = diceResults;
    }

    public override string ToString()
    {
        String result = GetColoredSideName(sourceSide) + " rolled ";
        // Each die adds its face name plus ", ", and the Substring then removes the separator
        // after the last die, e.g. two dice give "rolled Hit, Flee".
        for(int i=0; i< diceResults.Count; i++)
        {
            DiceResult diceResult = diceResults[i];
            result += GetColoredUnitTypeString(diceResult.unitType, diceResult.diceSide.ToString().ToWords()) + ", ";
        }
        result = result.Substring(0, result.Length - 2);
        return result;
    }
}
