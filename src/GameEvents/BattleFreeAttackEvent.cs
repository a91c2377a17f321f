/*
 * Logs a side receiving a free attack roll in a map area.
 */
using UnityEngine;

public class BattleFreeAttackEvent : BaseEvent
{
    public Defines.Side sourceSide;
    public MapArea mapArea;

    public BattleFreeAttackEvent(Defines.Faction sourceFaction, Defines.Side sourceSide, MapArea mapArea) : base(sourceFaction)
    {
        this.sourceSide = sourceSide;
        this.mapArea = mapArea;
    }

    /// <summary>
    /// Only the side name is colored; the area appears as its name split into words.
    /// </summary>
    public override string ToString()
    {
        return GetColoredSideName(sourceSide) + " get a Free Attack Roll in " + mapArea.ToString().ToWords();
    }
}
