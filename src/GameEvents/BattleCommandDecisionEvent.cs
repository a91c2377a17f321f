/*
 * Logs a unit that a command decision moved during battle, from one map area to another.
 */
using UnityEngine;

public class BattleCommandDecisionEvent : BaseEvent
{
    public Defines.Side sourceSide;
    public Defines.UnitType unitType;
    public MapArea sourceMapArea;
    public MapArea targetMapArea;

    public BattleCommandDecisionEvent(Defines.Faction sourceFaction, Defines.Side sourceSide, Defines.UnitType unitType, MapArea sourceMapArea, MapArea targetMapArea) : base(sourceFaction)
    {
        this.sourceSide = sourceSide;
        this.unitType = unitType;
        this.sourceMapArea = sourceMapArea;
        this.targetMapArea = targetMapArea;
    }

    /// <summary>
    /// The side and unit type are colored; the two map areas appear as their names split into
    /// words, uncolored.
    /// </summary>
    public override string ToString()
    {
        return GetColoredSideName(sourceSide) + " used Comnand Decision to move " + GetColoredUnitTypeName(unitType) + " from " + sourceMapArea.ToString().ToWords() + " to " + targetMapArea.ToString().ToWords();
    }
}
