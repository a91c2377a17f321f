/*
 * Logs the final score, American first and then British, each side name shown in its side color.
 */
using UnityEngine;

public class GameResultEvent : BaseEvent
{
    public int americanScore;
    public int britishScore;

    public GameResultEvent(Defines.Faction sourceFaction, int americanScore, int britishScore) : base(sourceFaction)
    {
        this.americanScore = americanScore;
        this.britishScore = britishScore;
    }

    /// <summary>
    /// sourceFaction is not printed; only the two scores and side names are.
    /// </summary>
    public override string ToString()
    {

        return "Final score was " + GetColoredSideName(Defines.Side.American) + " " + americanScore + ", " + GetColoredSideName(Defines.Side.British) + " " + britishScore;
    }

}
