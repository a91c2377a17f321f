/*
 * Logs a fleeing unit of one type replaced by a unit of another type in a map area, credited to
 * the acting faction.
 */
using UnityEngine;

public class BattleFleeingUnitReplacedEvent : BaseEvent
{
    public Defines.UnitType sourceUnitType;
    public Defines.UnitType targetUnitType;
    public MapArea mapArea;

    public BattleFleeingUnitReplacedEvent(Defines.Faction sourceFaction, Defines.UnitType sourceUnitType, Defines.UnitType targetUnitType, MapArea mapArea) : base(sourceFaction)
    {
        this.sourceUnitType = sourceUnitType;
        this.targetUnitType = targetUnitType;
        this.mapArea = mapArea;
    }

    /// <summary>
    /// Both unit types are colored by their own type, so the text shows which type left and which
    /// took its place.
    /// </summary>
    public override string ToString()
    {
        return GetColoredFactionName(sourceFaction) + " unit " + GetColoredUnitTypeName(sourceUnitType) + " that was fleeing was replaced by " + GetColoredUnitTypeName(targetUnitType) + " in " + mapArea.ToString().ToWords();
    }
}
