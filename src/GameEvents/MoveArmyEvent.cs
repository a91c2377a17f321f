/*
 * Logs a faction moving an army, listing each unit stack and the army's source and target areas.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveArmyEvent : BaseEvent
{
    public Army army;

    public MoveArmyEvent(Defines.Faction sourceFaction, Army army) : base(sourceFaction)
    {
        this.army = army;
    }

    public override string ToString()
    {
        string units = string.Empty;
        List<MapUnit> mapUnits = army.GetUnits();
        // Each stack adds "count x type, ", and the Substring trims the separator after the last
        // one, e.g. stacks of 3 and 1 give "3 x A, 1 x B".
        for (int i = 0; i < mapUnits.Count; i++)
        {
            MapUnit unit = mapUnits[i];
            units += unit.count + " x " + GetColoredUnitTypeName(unit.type) + ", ";
        }
        units = units.Substring(0, units.Length - 2);

        return GetColoredFactionName(sourceFaction) + " moved " + units + " from " + army.sourceMapArea.ToString().ToWords() + " to " + army.targetMapArea.ToString().ToWords();
    }
}
