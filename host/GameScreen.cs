using System.IO;
using System.Linq;

// What the Game scene shows beside its texts: the board and the cards in hand.
public static class GameScreen
{
	public static void Show(TextWriter output)
	{
		GameState gs = GameState.currentGameState;
		if (gs == null || gs.gc == null || gs.players == null || gs.GetCurrentPlayer() == null) return;
		output.WriteLine("board:");
		foreach (MapArea area in gs.gc.GetMapAreas())
		{
			if (!area.isUsed) continue;
			string units = string.Join(", ", area.mapUnits.Select(u => u.count + " " + u.type.ToString().ToWords()));
			string moving = string.Join(", ", area.movingUnits.Select(u => u.count + " " + u.type.ToString().ToWords()));
			output.WriteLine("  " + area.name + (area.highlighted ? " *" : "") + " (" + area.colony.ToString().ToWords() + ", " + gs.colonyControl[area.colony] + ")"
				+ (units.Length > 0 ? ": " + units : "") + (moving.Length > 0 ? "; moving: " + moving : ""));
		}
		output.WriteLine("fled: " + string.Join(", ", gs.gc.fled.mapUnits.Select(u => u.count + " " + u.type.ToString().ToWords())));
		Player player = gs.GetCurrentPlayer();
		output.WriteLine("hand of " + player.faction.ToString().ToWords() + (player.isAI ? " (computer)" : "") + ":");
		// The cards on screen are the hand's copies (press them as CardHand/<name>).
		foreach (CardController cc in player.activeCardObjects.Select(o => o.GetComponent<CardController>()))
		{
			output.WriteLine("  " + cc.name + (cc.highlighted ? " *" : "") + (player.selectedCard == cc.gameObject ? " (selected)" : "") + ": " + Describe(cc.card));
		}
		if (player.activeCardObjects.Count == 0)
		{
			foreach (Card card in player.cardsInHand) output.WriteLine("  " + card.uid + ": " + Describe(card));
		}
	}

	private static string Describe(Card card)
	{
		return card.type == Defines.CardType.Movement ? card.ToString() : card.title + " - " + card.info;
	}
}
