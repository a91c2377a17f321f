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
			output.WriteLine("  " + area.name + (area.highlighted ? " *" : "") + " (" + area.colony.ToString().ToWords() + ", " + area.controlledBy + ")"
				+ (units.Length > 0 ? ": " + units : "") + (moving.Length > 0 ? "; moving: " + moving : ""));
		}
		output.WriteLine("fled: " + string.Join(", ", gs.gc.fled.mapUnits.Select(u => u.count + " " + u.type.ToString().ToWords())));
		Player player = gs.GetCurrentPlayer();
		output.WriteLine("hand of " + player.faction.ToString().ToWords() + (player.isAI ? " (computer)" : "") + ":");
		foreach (Card card in player.cardsInHand)
		{
			CardController cc = gs.gc.GetCardController(card.uid);
			output.WriteLine("  " + card.uid + (cc.highlighted ? " *" : "") + ": " + cc.uiTitle.text + " - " + cc.uiInfo.text);
		}
	}
}
