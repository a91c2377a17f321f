/*
 * Logs a faction adding or removing units of one type in a map area during redistribution.
 */
using System;
using UnityEngine;

public class RedistributeEvent : BaseEvent
{
    public Defines.UnitType unitType;
    public int count;
    public MapArea mapArea;

    public RedistributeEvent(Defines.Faction sourceFaction, Defines.UnitType unitType, int count, MapArea mapArea) : base(sourceFaction)
    {
        this.unitType = unitType;
        this.count = count;
        this.mapArea = mapArea;
    }

    public override string ToString()
    {
        // A count of zero or below reads as a removal and prints its absolute value, e.g. -3 gives
        // "removed 3 x ... from", while 2 gives "added 2 x ... to".
        string action = count <= 0 ? "removed" : "added";
        string prespositon = count <= 0 ? "from" : "to";
        return GetColoredFactionName(sourceFaction) + " " + action + " " + Math.Abs(count) + " x " + GetColoredUnitTypeName(unitType) + " " + prespositon + " " + mapArea.ToString().ToWords() + " (Redistributed)";
    }
}
