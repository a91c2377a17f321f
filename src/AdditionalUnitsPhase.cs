/*
 * Runs the turn step in which the current player places a scenario-given number of extra one-unit
 * pieces into map areas that already hold their side's units. SetupPhase sets the count and builds
 * the valid-area list. UpdatePhase then refreshes buttons, help text and highlights after every
 * change. A human's map click goes through PlaceUnit, which moves one unit from reinforcements
 * onto the map and logs an event. Undo reverts only the latest placement, and EndPhase passes the
 * turn to the next player in order or ends the round.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdditionalUnitsPhase : BasePhase
{
	/// <summary>
	/// Units this player still has to place; it counts down with each placement, and at zero a
	/// human gets the end-phase button.
	/// </summary>
	public int unitsToPlace;
	public int totalUnits;
	public List<MapArea> validPlacementList = new List<MapArea>();
	/// <summary>
	/// Set once the valid areas are painted, so UpdatePhase doesn't clear and repaint them on every
	/// click; Undo resets it to force a repaint.
	/// </summary>
	public bool mapAreasHighlighted;

	/// <summary>
	/// Only the latest placement is kept, so Undo can revert one step; it is cleared after setup
	/// and after each undo.
	/// </summary>
	public MapArea lastPlacementMapArea;
	public UnitPlacedEvent lastUnitPlacedEvent;

	public AdditionalUnitsPhase()
	{
	}

	public override void Init(GameState gameState)
	{
		base.Init(gameState);
	}

	public override void SetupPhase(bool updatePhase)
	{
		gc.endPhaseButtonGlow.SetActive(false);

		Player player = gs.GetCurrentPlayer();

		mapAreasHighlighted = false;
		
		// The first scenario entry whose faction matches the current player sets the count; e.g.
		// an entry of 3 makes unitsToPlace and totalUnits both 3.
		for (int i=0;i<gs.scenario.additionalUnits.Count;i++) {
			if (gs.scenario.additionalUnits[i].faction == gs.playerOrder[gs.playerOrderIndex]) {
				unitsToPlace = gs.scenario.additionalUnits[i].count;
				break;
			}
		}
		
		totalUnits = unitsToPlace;
		
		validPlacementList.Clear();
		List<MapArea> gameBoard = gc.GetMapAreas();
		for (int i=0;i<gameBoard.Count;i++) {
			MapArea mapArea = gameBoard[i];
			// Valid areas are those where the player's side already has a positive unit count.
			if (mapArea.GetUnitTypeCount(player.side) > 0) {
				validPlacementList.Add(mapArea);
			}
		}

		if (player.isAI) {
			player.ai.InitAdditionalUnitsPhase();
		}

		// If not AI make a manual save
		if (!player.isAI) {
			gc.saveGameController.Save(0, true);
		}
		
		gc.UndoEnabled(false);

		lastPlacementMapArea = null;

		if (updatePhase) {
			UpdatePhase();
		}
	}

	public override void UpdatePhase()
	{
		gc.UpdateMapControlColors();

		Player player = gs.GetCurrentPlayer();
		
		gc.SaveEnabled(true);
		gc.AllyCardsEnabled(true);

		if (player.isAI) {
			gc.SetHelpText("Computer is playing...", string.Empty);
			gc.SaveEnabled(false);
			gc.AllyCardsEnabled(false);
		} else {
			TutorialController.Instance.Show(Tutorial.TutorialFlags.AdditionalUnits);
		}

		// With nothing left to place, an AI still has its coroutine started, while a human sees
		// the end-phase button enabled and glowing.
		if (unitsToPlace == 0) {
			MapArea.ClearAllHighlights();
			if (player.isAI) {
				StartCoroutine(player.ai.ProcessAdditionalUnitsPhase());
			} else {
				gc.SetHelpText("All additional units placed", string.Empty);

				TutorialController.Instance.Show(Tutorial.TutorialFlags.EndTurn);

				gc.endPhaseButton.interactable = true;
				gc.endPhaseButtonGlow.SetActive(true);
			}
			return;
		}

		gc.endPhaseButton.interactable = false;
		gc.endPhaseButtonGlow.SetActive(false);

		if (!player.isAI) {
			gc.SetHelpText(unitsToPlace + " additional units available.", "Place units in any occupied map area highlighted green.");
		}
		
		if (!player.isAI && !mapAreasHighlighted) {
			MapArea.ClearAllHighlights();
			for (int i=0;i<validPlacementList.Count;i++) {
				validPlacementList[i].SetHighlighted(true, gc.mapColorSelectable, true);
			}
			mapAreasHighlighted = true;
		}

		if (player.isAI) {
			StartCoroutine(player.ai.ProcessAdditionalUnitsPhase());
		}
	}
	
	public override void EndPhase()
	{
		gc.SetHelpText(string.Empty, string.Empty);

		// Moving the index forward hands the phase to the next player; past the last player the
		// round ends instead.
		gs.playerOrderIndex++;
		if (gs.playerOrderIndex >= gs.playerOrder.Count) {
			gs.EndGameRound();
		} else {
			gs.SetupCurrentPhase(true);
		}
	}
	
	public override void OnMapAreaClick(MapArea mapArea)
	{
		Player player = gs.GetCurrentPlayer();
		if (!player.isAI) {
			PlaceUnit(mapArea);
			lastPlacementMapArea = mapArea;

			gc.UndoEnabled(true);

			UpdatePhase();
		}
	}
	
	public override void OnCardSelect(GameObject cardObject) 
	{
	}
	
	public override void OnCardDeselect(GameObject cardObject) 
	{
	}
	
	public override void OnCardUse(GameObject cardObject) 
	{
	}

	public override void OnCancel() 
	{
	}

	public override void CreateArmy()
	{
	}

	public void PlaceUnit(MapArea mapArea)
	{
		Player player = gs.GetCurrentPlayer();

		// The placement is one unit: it is added to the clicked area, taken from reinforcements,
		// and recorded so Undo can remove the same event.
		unitsToPlace--;
		MapUnit mapUnit = new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1);
		mapArea.AddMapUnit(mapUnit);
		gc.reinforcements.RemoveMapUnit(mapUnit);

		lastUnitPlacedEvent = new UnitPlacedEvent(
			player.faction,
			(Defines.UnitType)player.faction,
			1,
			mapArea
			);
		
		gs.AddEvent(lastUnitPlacedEvent);
	}

	public override void Undo()
	{
		// Reverses PlaceUnit: the count goes back up, one unit moves from the last area back to
		// reinforcements, and the stored event is removed.
		unitsToPlace++;
		MapUnit mapUnit = new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1);
		lastPlacementMapArea.RemoveMapUnit(mapUnit);
		gc.reinforcements.AddMapUnit(mapUnit);
		lastPlacementMapArea = null;

		gs.RemoveEvent(lastUnitPlacedEvent);

		gc.UndoEnabled(false);

		mapAreasHighlighted = false;
		
		UpdatePhase();
	}

	/// <summary>
	/// Only the two counters are written; the placement list and highlight state are not.
	/// </summary>
	public override void Save(ES2Writer writer) 
	{
		writer.Write(unitsToPlace, "additionalUnitsPhase_unitsToPlace");
		writer.Write(totalUnits, "additionalUnitsPhase_totalUnits");
	}
	
	public override void Load(ES2Reader reader) 
	{
		unitsToPlace = reader.Read<int>("additionalUnitsPhase_unitsToPlace");
		totalUnits = reader.Read<int>("additionalUnitsPhase_totalUnits");
	}
}
