/*
 * Logs a faction starting a battle in a map area, recording the attacking and defending sides.
 */
using UnityEngine;

public class BattleEvent : BaseEvent
{
    public Defines.Side sourceSide;
    public Defines.Side targetSide;
    public MapArea mapArea;

    public BattleEvent(Defines.Faction sourceFaction, Defines.Side sourceSide, Defines.Side targetSide, MapArea mapArea) : base(sourceFaction)
    {
        this.sourceSide = sourceSide;
        this.targetSide = targetSide;
        this.mapArea = mapArea;
    }

    /// <summary>
    /// Only the source faction and the area appear in the text; the two stored sides are not
    /// printed.
    /// </summary>
    public override string ToString()
    {
        return GetColoredFactionName(sourceFaction) + " inititated a battle in " + mapArea.ToString().ToWords();
    }
}
