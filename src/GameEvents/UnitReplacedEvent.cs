/*
 * Logs a faction replacing a unit of one type with a unit of another type in a map area.
 */
using UnityEngine;

public class UnitReplacedEvent : BaseEvent
{
    public Defines.UnitType sourceUnitType;
    public Defines.UnitType targetUnitType;
    public MapArea mapArea;

    public UnitReplacedEvent(Defines.Faction sourceFaction, Defines.UnitType sourceUnitType, Defines.UnitType targetUnitType, MapArea mapArea) : base(sourceFaction)
    {
        this.sourceUnitType = sourceUnitType;
        this.targetUnitType = targetUnitType;
        this.mapArea = mapArea;
    }

    /// <summary>
    /// Both unit types are colored by their own type; the faction name is colored by the acting
    /// faction.
    /// </summary>
    public override string ToString()
    {
        return GetColoredFactionName(sourceFaction) + " replaced " + GetColoredUnitTypeName(sourceUnitType) + " with " + GetColoredUnitTypeName(targetUnitType) + " in " + mapArea.ToString().ToWords();
    }
}
