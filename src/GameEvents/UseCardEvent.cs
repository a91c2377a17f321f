/*
 * Logs a faction playing a card, naming the card type and quoting the card's own ToString text,
 * with " (Truce)" added for truce cards.
 */
using UnityEngine;

public class UseCardEvent : BaseEvent
{
    public Card card;

    public UseCardEvent(Defines.Faction sourceFaction, Card card) : base(sourceFaction)
    {
        this.card = card;
    }

    public override string ToString()
    {
        string result = GetColoredFactionName(sourceFaction) + " used " + card.type.ToString().ToWords() + " card '" + card + "'";
        if (card.isTruce)
        {
            result += " (Truce)";
        }
        return result;
    }
}
