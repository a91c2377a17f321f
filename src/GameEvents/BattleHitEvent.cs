/*
 * Logs a hit that a side applied to a unit of the given type in a map area during battle.
 */
using UnityEngine;

public class BattleHitEvent : BaseEvent
{
    public Defines.Side sourceSide;
    public Defines.UnitType unitType;
    public MapArea mapArea;

    public BattleHitEvent(Defines.Faction sourceFaction, Defines.Side sourceSide, Defines.UnitType unitType, MapArea mapArea) : base(sourceFaction)
    {
        this.sourceSide = sourceSide;
        this.unitType = unitType;
        this.mapArea = mapArea;
    }

    /// <summary>
    /// Here sourceSide is the side that applied the hit and unitType the unit that received it.
    /// </summary>
    public override string ToString()
    {
        return GetColoredSideName(sourceSide) + " applied hit to " + GetColoredUnitTypeName(unitType) + " in " + mapArea.ToString().ToWords();
    }
}
