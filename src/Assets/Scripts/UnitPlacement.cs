/*
 * An XML record of a map area name and its units, serialized as mapUnits and mapUnit elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class UnitPlacement
{
    public string mapArea;

    [XmlArray("mapUnits")]
    [XmlArrayItem("mapUnit")]
    public List<MapUnit> mapUnits;
}
