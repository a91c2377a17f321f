/*
 * A serializable record of a unit, a map area name and a flag; printing it shows only the unit.
 */
using System;

[Serializable]
public class UnitSpawn
{
    public MapUnit mapUnit;

    public string mapArea;

    public bool addFled;

    public override string ToString()
    {
        return mapUnit.ToString();
    }
}
