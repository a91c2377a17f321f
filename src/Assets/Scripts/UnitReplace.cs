/*
 * A serializable pair holding an old and a new map unit, with no logic.
 */
using System;

[Serializable]
public class UnitReplace
{
    public MapUnit oldUnit;

    public MapUnit newUnit;
}
