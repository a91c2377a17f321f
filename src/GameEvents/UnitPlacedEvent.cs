/*
 * Logs a faction placing a number of units of one type in a map area.
 */
using UnityEngine;

public class UnitPlacedEvent : BaseEvent
{
    public Defines.UnitType unitType;
    public int count;
    public MapArea mapArea;

    public UnitPlacedEvent(Defines.Faction sourceFaction, Defines.UnitType unitType, int count, MapArea mapArea) : base(sourceFaction)
    {
        this.unitType = unitType;
        this.count = count;
        this.mapArea = mapArea;
    }

    /// <summary>
    /// The count is printed as given, followed by the colored unit type and the area name.
    /// </summary>
    public override string ToString()
    {
        return GetColoredFactionName(sourceFaction) + " placed " + count + " x " + GetColoredUnitTypeName(unitType) + " in " + mapArea.ToString().ToWords();
    }
}
