/*
 * Base for history log entries: it stores the acting faction and offers helpers that wrap text in
 * rich-text color tags. Colors come from three arrays on GameState.currentGameState.gc, indexed by
 * the int value of Side, Faction or UnitType. The Name helpers color the enum name turned into
 * words, while the String helpers color any given text.
 */
using System;
using UnityEngine;

public abstract class BaseEvent
{
    public Defines.Faction sourceFaction;

    /// <summary>
    /// Leaves sourceFaction at its default, BritishRegulars.
    /// </summary>
    public BaseEvent() { }

    public BaseEvent(Defines.Faction sourceFaction)
    {
        this.sourceFaction = sourceFaction;
    }

    /// <summary>
    /// Calls object's ToString, which yields the type name; subclasses supply the readable log
    /// line.
    /// </summary>
    public override string ToString()
    {
        return base.ToString();
    }

    public Color GetColorBySide(Defines.Side side)
    {
        return GameState.currentGameState.gc.sideHistoryColors[(int)side];
    }

    public Color GetColorByFaction(Defines.Faction faction)
    {
        return GameState.currentGameState.gc.factionHistoryColors[(int)faction];
    }

    public Color GetColorByUnitType(Defines.UnitType unitType)
    {
        return GameState.currentGameState.gc.unitTypeHistoryColors[(int)unitType];
    }

    public String GetColoredSideName(Defines.Side side)
    {
        return GetColoredSideString(side, side.ToString().ToWords());
    }

    public String GetColoredFactionName(Defines.Faction faction)
    {
        return GetColoredFactionString(faction, faction.ToString().ToWords());
    }

    public String GetColoredUnitTypeName(Defines.UnitType unitType)
    {
        return GetColoredUnitTypeString(unitType, unitType.ToString().ToWords());
    }

    public String GetColoredSideString(Defines.Side side, string str)
    {
        // ToHtmlStringRGBA gives eight hex digits without a '#', hence the prefix; e.g. opaque red
        // produces <color=#FF0000FF>text</color>.
        return "<color=#" + ColorUtility.ToHtmlStringRGBA(GetColorBySide(side)) + ">" + str + "</color>";
    }

    public String GetColoredFactionString(Defines.Faction faction, string str)
    {
        return "<color=#" + ColorUtility.ToHtmlStringRGBA(GetColorByFaction(faction)) + ">" + str + "</color>";
    }

    public String GetColoredUnitTypeString(Defines.UnitType unitType, string str)
    {
        return "<color=#" + ColorUtility.ToHtmlStringRGBA(GetColorByUnitType(unitType)) + ">" + str + "</color>";
    }

}
