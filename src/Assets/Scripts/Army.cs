/*
 * Groups map units into one force moving from a source area to a target area. AddUnit and AddUnits
 * merge counts into an existing entry of the same unit type, RemoveUnit subtracts and drops
 * entries at zero or below, and GetUnitCount sums what remains. Matching compares type alone, so
 * side is never compared. GetUnits hands out the live list, so edits made through it skip the
 * merge rule.
 */
using System.Collections.Generic;

[System.Serializable]
public class Army
{
    public MapArea sourceMapArea;

    public MapArea targetMapArea;

    public int weight;

    public double successChance;

    public bool reinforcementsAdded;

    public int reinforcementsAddedCount;

    /// <summary>
    /// Holds at most one entry per unit type, as long as entries arrive only through AddUnit or
    /// AddUnits.
    /// </summary>
    private List<MapUnit> units = new List<MapUnit>();

    public string planningDebug = string.Empty;

    public void ClearUnits()
    {
        units.Clear();
    }

    /// <summary>
    /// Merges by type: with 3 infantry held, adding 2 infantry leaves a single entry of 5. A type
    /// not yet held is appended as given.
    /// </summary>
    public void AddUnit(MapUnit mapUnit)
    {
        for (int i = 0; i < units.Count; i++)
        {
            MapUnit existingUnit = units[i];
            if (existingUnit.type == mapUnit.type)
            {
                existingUnit.count += mapUnit.count;
                return;
            }
        }
        units.Add(mapUnit);
    }

    /// <summary>
    /// A type that is not held is ignored. Holding 5 and removing 7 gives -2, so the entry is
    /// dropped instead of keeping a negative count.
    /// </summary>
    public void RemoveUnit(MapUnit mapUnit)
    {
        for (int i = 0; i < units.Count; i++)
        {
            MapUnit existingUnit = units[i];
            if (existingUnit.type == mapUnit.type)
            {
                existingUnit.count -= mapUnit.count;
                if (existingUnit.count <= 0)
                {
                    units.Remove(existingUnit);
                }
                return;
            }
        }
    }

    /// <summary>
    /// Applies the AddUnit merge to each element in turn. Duplicates of one type inside the input
    /// also collapse, because an element appended earlier is matched by later ones.
    /// </summary>
    public void AddUnits(List<MapUnit> mapUnitList)
    {
        for (int i = 0; i < mapUnitList.Count; i++)
        {
            MapUnit mapUnit = mapUnitList[i];
            bool found = false;
            for (int j = 0; j < units.Count; j++)
            {
                MapUnit existingUnit = units[j];
                if (existingUnit.type == mapUnit.type)
                {
                    existingUnit.count += mapUnit.count;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                units.Add(mapUnit);
            }
        }
    }

    /// <summary>
    /// Sums across all types, so 5 infantry plus 2 cavalry gives 7.
    /// </summary>
    public int GetUnitCount()
    {
        int count = 0;
        for (int i = 0; i < units.Count; i++)
        {
            count += units[i].count;
        }
        return count;
    }

    /// <summary>
    /// Returns the internal list itself, not a copy, so callers' changes show up in the army.
    /// </summary>
    public List<MapUnit> GetUnits()
    {
        return units;
    }

    /// <summary>
    /// Builds a multi-line report: a header, one 'type ( side ): count' line per entry, then both
    /// areas and the planning text.
    /// </summary>
    public override string ToString()
    {
        string text = string.Empty;
        text = text + "Army Composition" + System.Environment.NewLine;
        for (int i = 0; i < units.Count; i++)
        {
            text = text + units[i].type + " ( " + units[i].side + " ): " + units[i].count + System.Environment.NewLine;
        }
        text = text + "Source MapArea: " + sourceMapArea + System.Environment.NewLine;
        text = text + "Target MapArea: " + targetMapArea + System.Environment.NewLine;
        return text + "Planning Debug: " + planningDebug + System.Environment.NewLine;
    }
}
