using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

// What the Game scene shows beside its texts: the camera, the music, the board, and the cards in hand and the ally's while shown.
public static class GameScreen
{
	public static void Show(TextWriter output)
	{
		GameState gs = GameState.currentGameState;
		if (gs == null || gs.gc == null || gs.players == null) return;
		// The camera: its orbit's place over the board (x, z) and the camera's distance along it (the zoom); the music playing.
		CameraController camera = gs.gc.cameraController;
		output.WriteLine("camera: position " + new Vector2(camera.cameraOrbit.position.x, camera.cameraOrbit.position.z) + ", zoom " + camera.mainCamera.transform.localPosition.z.ToString("F1", CultureInfo.InvariantCulture)
			+ " (" + camera.zoomMin + " to " + camera.zoomMax + ")");
		MusicController music = Object.FindObjectOfType<MusicController>();
		if (music != null) output.WriteLine("music: " + (music.audioSource.isPlaying ? music.audioSource.clip.name : "none") + ", volume " + music.audioSource.effectiveVolume.ToString("0.####", CultureInfo.InvariantCulture));
		output.WriteLine("board:");
		foreach (MapArea area in gs.gc.GetMapAreas())
		{
			if (!area.isUsed) continue;
			string units = string.Join(", ", area.mapUnits.Select(u => u.count + " " + u.type.ToString().ToWords()));
			string moving = string.Join(", ", area.movingUnits.Select(u => u.count + " " + u.type.ToString().ToWords()));
			// A victory-point city names the side holding it; other areas their colony's control.
			string control = area.victoryPoints > 0 ? area.victoryPoints + " VP, held by " + area.controlledBy : gs.colonyControl[area.colony].ToString();
			output.WriteLine("  " + area.name + (area.highlighted ? " *" : "") + " (" + area.colony.ToString().ToWords() + ", " + control + ")"
				+ (units.Length > 0 ? ": " + units : "") + (moving.Length > 0 ? "; moving: " + moving : ""));
		}
		ShowBattle(output, gs);
		Army army = CurrentArmy(gs);
		if (gs.gc.currentArmyPanel.activeInHierarchy && army != null)
		{
			output.WriteLine("army to move: " + string.Join(", ", army.GetUnits().Select(u => u.count + " " + u.type.ToString().ToWords())));
		}
		output.WriteLine("fled: " + string.Join(", ", gs.gc.fled.mapUnits.Select(u => u.count + " " + u.type.ToString().ToWords())));
		Player player = gs.GetCurrentPlayer();
		if (player == null) return; // the game is over
		if (gs.gc.allyCardsPanel.activeInHierarchy)
		{
			output.WriteLine("ally cards:");
			foreach (Card card in gs.gc.allyCardsContainer.GetComponentsInChildren<CardController>().Select(cc => cc.card)) output.WriteLine("  " + card.uid + ": " + Describe(card));
		}
		if (!gs.gc.cardHandContainer.activeInHierarchy) return; // the hand is hidden
		output.WriteLine("hand of " + player.faction.ToString().ToWords() + (player.isAI ? " (computer)" : "") + ":");
		// The cards on screen are the hand's copies (press them as CardHand/<name>).
		foreach (CardController cc in player.activeCardObjects.Select(o => o.GetComponent<CardController>()))
		{
			output.WriteLine("  " + cc.name + (cc.highlighted ? " *" : "") + (player.selectedCard == cc.gameObject ? " (selected)" : "") + ": " + Describe(cc.card)
				+ (cc.uiInfo.text.Length > 0 && cc.card.type != Defines.CardType.Movement ? " [" + cc.uiInfo.text + "]" : ""));
		}
		if (player.activeCardObjects.Count == 0)
		{
			foreach (Card card in player.cardsInHand) output.WriteLine("  " + card.uid + ": " + Describe(card));
		}
	}

	// The army the current phase is moving (the current army panel).
	private static Army CurrentArmy(GameState gs)
	{
		switch (gs.currentPhase)
		{
			case Defines.Phase.Reinforcements: return ((ReinforcementsPhase)gs.phaseLookup[gs.currentPhase]).currentArmy;
			case Defines.Phase.Movement: return ((MovementPhase)gs.phaseLookup[gs.currentPhase]).currentArmy;
			case Defines.Phase.Battle: return ((BattlePhase)gs.phaseLookup[gs.currentPhase]).currentArmy;
		}
		return null;
	}

	private static string Describe(Card card)
	{
		string kind = card.isTruce ? "Truce, " : card.type == Defines.CardType.Event ? "Event, " : "";
		string text = card.type == Defines.CardType.Movement ? card.ToString() : card.title + " - " + card.info;
		return "(" + kind + card.phase.ToString().ToWords() + " phase) " + text;
	}

	// The battle panel: both sides' units, the last roll of this battle, hits to assign and command decisions left.
	private static void ShowBattle(TextWriter output, GameState gs)
	{
		BattlePhase battle = (BattlePhase)gs.phaseLookup[Defines.Phase.Battle];
		if (!gs.gc.battlePanel.activeInHierarchy || battle.selectedMapArea == null) return;
		output.WriteLine("battle in " + battle.selectedMapArea.name + " (" + battle.attackerSide + " attacking), " + battle.currentSide + " to act:");
		foreach (Defines.Side side in new[] { battle.attackerSide, battle.defenderSide })
		{
			output.WriteLine("  " + side + ": " + string.Join(", ", battle.selectedMapArea.mapUnits.Where(u => u.side == side).Select(u => u.count + " " + u.type.ToString().ToWords())));
		}
		int start = gs.events.FindLastIndex(e => e is BattleEvent);
		BattleDiceResultEvent roll = gs.events.Skip(start).OfType<BattleDiceResultEvent>().LastOrDefault();
		if (roll != null)
		{
			output.WriteLine("  last roll (" + roll.sourceSide + "): " + string.Join(", ", roll.diceResults.Select(d => d.unitType.ToString().ToWords() + " " + d.diceSide.ToString().ToWords())));
		}
		if (battle.stage == Defines.BattlePhaseStage.AssignHits && battle.hitsToAssign > 0) output.WriteLine("  hits to assign: " + battle.hitsToAssign);
		foreach (KeyValuePair<Defines.UnitType, int> decision in battle.commandDecisions)
		{
			output.WriteLine("  command decisions: " + decision.Value + " " + decision.Key.ToString().ToWords());
		}
	}
}
