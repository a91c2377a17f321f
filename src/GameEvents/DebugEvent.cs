/*
 * Wraps free text for the history log, with the base faction fixed at BritishRegulars.
 */
using UnityEngine;

public class DebugEvent : BaseEvent
{
    public string info;

    public DebugEvent(string info) : base(Defines.Faction.BritishRegulars)
    {
        this.info = info;
    }

    public override string ToString()
    {
        return "Debug: " + info;
    }
}
