/*
 * Logs which side won the battle in a map area.
 */
using UnityEngine;

public class BattleResultEvent : BaseEvent
{
    public Defines.Side winningSide;
    public MapArea mapArea;

    public BattleResultEvent(Defines.Faction sourceFaction, Defines.Side winningSide, MapArea mapArea) : base(sourceFaction)
    {
        this.winningSide = winningSide;
        this.mapArea = mapArea;
    }

    /// <summary>
    /// The text names only winningSide; sourceFaction is not printed.
    /// </summary>
    public override string ToString()
    {
        return GetColoredSideName(winningSide) + " side were victorious in " + mapArea.ToString().ToWords();
    }
}
