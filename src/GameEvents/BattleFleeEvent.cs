/*
 * Logs a unit of the given type from one side fleeing a map area during battle.
 */
using UnityEngine;

public class BattleFleeEvent : BaseEvent
{
    public Defines.Side sourceSide;
    public Defines.UnitType unitType;
    public MapArea mapArea;

    public BattleFleeEvent(Defines.Faction sourceFaction, Defines.Side sourceSide, Defines.UnitType unitType, MapArea mapArea) : base(sourceFaction)
    {
        this.sourceSide = sourceSide;
        this.unitType = unitType;
        this.mapArea = mapArea;
    }

    /// <summary>
    /// The side name and unit type are each colored; the area name is plain.
    /// </summary>
    public override string ToString()
    {
        return GetColoredSideName(sourceSide) + " unit " + GetColoredUnitTypeName(unitType) + " fled from " + mapArea.ToString().ToWords();
    }
}
