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

    private List<MapUnit> units = new List<MapUnit>();

    public string planningDebug = string.Empty;

    public void ClearUnits()
    {
        units.Clear();
    }

    public void AddUnit(MapUnit mapUnit)
    {
        for (int i = 0; i < units.Count; i++)
        {
            MapUnit mapUnit2 = units[i];
            if (mapUnit2.type == mapUnit.type)
            {
                mapUnit2.count += mapUnit.count;
                return;
            }
        }
        units.Add(mapUnit);
    }

    public void RemoveUnit(MapUnit mapUnit)
    {
        for (int i = 0; i < units.Count; i++)
        {
            MapUnit mapUnit2 = units[i];
            if (mapUnit2.type == mapUnit.type)
            {
                mapUnit2.count -= mapUnit.count;
                if (mapUnit2.count <= 0)
                {
                    units.Remove(mapUnit2);
                }
                return;
            }
        }
    }

    public void AddUnits(List<MapUnit> mapUnitList)
    {
        for (int i = 0; i < mapUnitList.Count; i++)
        {
            MapUnit mapUnit = mapUnitList[i];
            bool found = false;
            for (int j = 0; j < units.Count; j++)
            {
                MapUnit mapUnit2 = units[j];
                if (mapUnit2.type == mapUnit.type)
                {
                    mapUnit2.count += mapUnit.count;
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

    public int GetUnitCount()
    {
        int num = 0;
        for (int i = 0; i < units.Count; i++)
        {
            num += units[i].count;
        }
        return num;
    }

    public List<MapUnit> GetUnits()
    {
        return units;
    }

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
