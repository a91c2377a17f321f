/*
 * Runs a turn's movement phase as a stage machine. The player picks one movement card (Pick) and
 * may add event cards before or after it. The player then repeatedly chooses a source area and its
 * units (CreateArmy) and a destination (MoveArmy) until no armies are left or no source can reach
 * a target. UpdatePhase redraws help text, buttons and highlights from the current stage and is
 * called after every change. A computer player is handed to its ai coroutine instead.
 * UpdateMovementNumbers and GetMovementCount combine the card with the event cards. Only the
 * latest card use or army move can be undone, and Save and Load keep the state as card uids and
 * area names.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MovementPhase : BasePhase
{
    /// <summary>
    /// Largest army a boat movement card may carry. It is passed to the create-army dialog and
    /// checked again in CreateArmy.
    /// </summary>
    public static int boatUnitLimit = 3;

    public Defines.MovementPhaseStage stage = Defines.MovementPhaseStage.Pick;
    public Card selectedCard = null;
    public bool movementCardPicked = false;
    /// <summary>
    /// Armies still allowed to move, which is the card's armies after bonuses minus armiesMoved.
    /// Only UpdateMovementNumbers sets it, and it drops to zero when no card is selected.
    /// </summary>
    public int movementArmies = 0;
    /// <summary>
    /// Range for each army, from GetMovementCount for the selected card.
    /// </summary>
    public int movementCount = 0;
    public Army currentArmy = null;
    /// <summary>
    /// Set by the first army moved with a boat card, after which later boat armies may only go to
    /// this same area. It is cleared when a new movement card is used or when undo brings
    /// armiesMoved back to 0.
    /// </summary>
    public MapArea fixedTargetMapArea = null;
    public MapArea selectedMapArea = null;
    public List<MapArea> validArmyCreateMapAreaList = new List<MapArea>();
    public List<MapArea> validArmyMoveMapAreaList = new List<MapArea>();

    //event cards played with the movement card this phase
    public List<Card> eventCards = new List<Card>();
    /// <summary>
    /// Armies moved with the current movement card. While it is above zero, CanUseCard refuses
    /// every card.
    /// </summary>
    public int armiesMoved = 0;

    //areas an army moved from or into this phase: no source for another army
    private List<MapArea> usedMapAreas = new List<MapArea>();

    //used by Undo
    private Card lastCardUsed = null;
    private UseCardEvent lastUseCardEvent = null;
    private MoveArmyEvent lastMoveArmyEvent = null;
    /// <summary>
    /// Unit objects created by the latest move only. Undo destroys them.
    /// </summary>
    private List<GameObject> lastMovedUnits = new List<GameObject>();

    /// <summary>
    /// Every unit object created by moves this phase, destroyed in EndPhase. Undo takes its own
    /// objects out of this list before destroying them, so nothing is destroyed twice.
    /// </summary>
    List<GameObject> movedUnitsToRemove = new List<GameObject>();

    public override void Init(GameState gameState)
    {
        base.Init(gameState);
    }

    /// <summary>
    /// Resets the stage and per-phase fields for a new movement phase. With updatePhase false the
    /// state is reset but nothing is redrawn.
    /// </summary>
    public override void SetupPhase(bool updatePhase)
    {
        gc.endPhaseButtonGlow.SetActive(false);
        movedUnitsToRemove.Clear();

        Player player = gs.GetCurrentPlayer();

        stage = Defines.MovementPhaseStage.Pick;
        selectedCard = null;
        movementCardPicked = false;
        movementArmies = 0;
        movementCount = 0;
        currentArmy = null;
        fixedTargetMapArea = null;
        selectedMapArea = null;
        eventCards.Clear();
        armiesMoved = 0;
        usedMapAreas.Clear();
        validArmyCreateMapAreaList.Clear();
        validArmyMoveMapAreaList.Clear();
        lastCardUsed = null;
        lastMoveArmyEvent = null;

        if (player.isAI)
        {
            player.ai.InitMovementPhase();
        }

        //save state before we start making changes
        if (!player.isAI)
        {
            gc.saveGameController.Save(0, true);
        }

        // Undo starts off and is offered again only after UseCard or MoveArmy records something to
        // take back.
        gc.UndoEnabled(false);

        if (updatePhase)
        {
            UpdatePhase();
        }
    }

    public override void UpdatePhase()
    {
        gc.UpdateMapControlColors();

        Player player = gs.GetCurrentPlayer();

        // Runs before the computer branch so that validArmyCreateMapAreaList is refreshed for the
        // ai as well. The list reflects usedMapAreas and the current status effects.
        if (stage == Defines.MovementPhaseStage.CreateArmy)
        {
            HighlightCreateArmyMapAreas(selectedCard, gc.mapColorSelectable);
        }

        // For a computer player the controls are locked and its coroutine drives the phase. The
        // return skips all the human UI below.
        if (player.isAI)
        {
            gc.SetHelpText("Computer is playing...", string.Empty);
            gc.SaveEnabled(false);
            gc.AllyCardsEnabled(false);
            StartCoroutine(player.ai.ProcessMovementPhase());
            return;
        }

        // True only while nothing is half-done: in Pick, or in CreateArmy before an area is
        // clicked. Saving is allowed only then, and undo additionally needs a recorded card or
        // move.
        bool choosing = stage == Defines.MovementPhaseStage.Pick || (stage == Defines.MovementPhaseStage.CreateArmy && selectedMapArea == null);
        gc.SaveEnabled(choosing);
        gc.UndoEnabled(choosing && (lastCardUsed != null || lastMoveArmyEvent != null));
        gc.AllyCardsEnabled(true);
        gc.endPhaseButton.interactable = false;
        gc.endPhaseButtonGlow.SetActive(false);

        player.ShowCards();
        HighlightValidCards();

        if (stage == Defines.MovementPhaseStage.Pick)
        {
            MapArea.ClearAllHighlights();
            TutorialController.Instance.Show(Tutorial.TutorialFlags.PlayACard);

            // A hand with no movement card leaves ending the phase as the only step, so the end
            // button is lit.
            if (player.cardsInHand.Exists(card => card.type == Defines.CardType.Movement))
            {
                gc.SetHelpText("Use a movement card", "Select a movement card, and optionally a movement event card, then use it.");
            }
            else
            {
                gc.SetHelpText("No movement card to use", string.Empty);
                gc.endPhaseButton.interactable = true;
                gc.endPhaseButtonGlow.SetActive(true);
            }
        }
        else if (stage == Defines.MovementPhaseStage.CreateArmy && selectedMapArea == null)
        {
            gc.HideCancelButton();
            gc.endPhaseButton.interactable = true;

            // Stops when the armies are used up or when no remaining source area reaches any
            // target.
            if (movementArmies <= 0 || validArmyCreateMapAreaList.Count <= 0)
            {
                MapArea.ClearAllHighlights();
                gc.SetHelpText(movementArmies <= 0 ? "All armies moved" : "No more armies can move", string.Empty);
                TutorialController.Instance.Show(Tutorial.TutorialFlags.EndTurn);
                gc.endPhaseButtonGlow.SetActive(true);
            }
            else
            {
                gc.SetHelpText("Select an area to move an army from [" + movementArmies + " armies left]", selectedCard.ToString());
            }
        }
        else if (stage == Defines.MovementPhaseStage.CreateArmy)
        {
            MapArea.ClearAllHighlights();
            selectedMapArea.SetHighlighted(true, gc.mapColorSelected);
            gc.ShowCancelButton("Cancel");
            gc.SetHelpText("Select units to move [" + movementArmies + " armies left]", selectedCard.ToString());

            int limit = selectedCard.subType == Defines.CardSubType.BoatMovement ? boatUnitLimit : 0;
            gc.ShowArmyCreateDialog(selectedMapArea, limit, true);
        }
        else if (stage == Defines.MovementPhaseStage.MoveArmy)
        {
            gc.ShowCurrentArmyPanel(currentArmy);
            HighlightMoveArmyMapAreas(movementCount);

            // Empty when the chosen units can reach nothing; Cancel then returns to choosing
            // units.
            if (validArmyMoveMapAreaList.Count > 0)
            {
                gc.SetHelpText("Select where to move the army", selectedCard.ToString());
            }
            else
            {
                gc.SetHelpText("No area in range", "Cancel and pick other units.");
            }
        }
    }

    public void HighlightValidCards()
    {
        Player player = gs.GetCurrentPlayer();

        for (int i = 0; i < player.activeCardObjects.Count; i++)
        {
            CardController cardController = player.activeCardObjects[i].GetComponent<CardController>();
            cardController.Highlight(CanUseCard(cardController.card));
        }

        player.UpdateCards();
    }

    /// <summary>
    /// No card may be used once an army has moved, while an area is chosen, or during MoveArmy.
    /// Only one movement card per phase is allowed, and it must suit every event card already
    /// played. An event card needs only to suit the picked movement card, and with none picked yet
    /// it is always allowed.
    /// </summary>
    public bool CanUseCard(Card card)
    {
        if (card.phase != Defines.Phase.Movement || armiesMoved > 0 || selectedMapArea != null || stage == Defines.MovementPhaseStage.MoveArmy)
        {
            return false;
        }

        if (card.type == Defines.CardType.Movement)
        {
            if (movementCardPicked)
            {
                return false;
            }
            for (int i = 0; i < eventCards.Count; i++)
            {
                if (!CanPlayTogether(card, eventCards[i]))
                {
                    return false;
                }
            }
            return true;
        }

        return selectedCard == null || CanPlayTogether(selectedCard, card);
    }

    //the limits printed on the event cards
    public bool CanPlayTogether(Card movementCard, Card eventCard)
    {
        switch (eventCard.subType)
        {
            case Defines.CardSubType.MovementBonus:
                return movementCard.subType != Defines.CardSubType.BoatMovement;
            case Defines.CardSubType.ArmyBonus:
                if (eventCard.armyBonus > 0 && movementCard.subType == Defines.CardSubType.WarshipMovement)
                {
                    return false;
                }
                return eventCard.armyMultiplier <= 0 || movementCard.subType != Defines.CardSubType.BoatMovement;
            case Defines.CardSubType.StatusEffect:
                return eventCard.statusEffect != Defines.StatusEffect.MoveFriendlyAreasLikeBoats || movementCard.subType != Defines.CardSubType.WarshipMovement;
        }
        return true;
    }

    //movement range of a card with the bonus cards and status effects played this phase
    public int GetMovementCount(Card card)
    {
        // Example: movementCount 2, one MovementBonus of 1 and AddMovementCount active gives 2 + 1
        // + 1 = 4. The status effect adds 1 however many times it is listed.
        int count = card.movementCount;
        for (int i = 0; i < eventCards.Count; i++)
        {
            if (eventCards[i].subType == Defines.CardSubType.MovementBonus)
            {
                count += eventCards[i].movementBonus;
            }
        }
        if (gs.activeStatusEffects.Contains(Defines.StatusEffect.AddMovementCount))
        {
            count++;
        }
        return count;
    }

    public void UpdateMovementNumbers()
    {
        if (selectedCard == null)
        {
            movementArmies = 0;
            movementCount = 0;
            return;
        }

        // Army bonus cards apply in play order, each multiplying the running total first and then
        // adding its bonus. Example: a card with 2 armies and one bonus card with multiplier 2 and
        // bonus 1 gives 2 * 2 + 1 = 5, and with one army moved movementArmies is 4.
        int armies = selectedCard.movementArmies;
        for (int i = 0; i < eventCards.Count; i++)
        {
            if (eventCards[i].subType == Defines.CardSubType.ArmyBonus)
            {
                if (eventCards[i].armyMultiplier > 0)
                {
                    armies *= eventCards[i].armyMultiplier;
                }
                armies += eventCards[i].armyBonus;
            }
        }

        movementArmies = armies - armiesMoved;
        movementCount = GetMovementCount(selectedCard);
    }

    //reachable areas for an army from sourceMapArea: by land, or by water for boat and warship cards
    public void GetMoveTargets(List<MapArea> output, MapArea sourceMapArea, Card card, int count)
    {
        Player player = gs.GetCurrentPlayer();

        bool byWater = card.subType == Defines.CardSubType.BoatMovement || card.subType == Defines.CardSubType.WarshipMovement;
        bool ignoreEnemies = byWater || gs.activeStatusEffects.Contains(Defines.StatusEffect.MoveFriendlyAreasLikeBoats);

        // Water movement for boat and warship cards, land otherwise. A range of 0 or less is
        // raised to 1.
        gc.GetMapAreasInRange(output, sourceMapArea, byWater ? Defines.MovementType.Water : Defines.MovementType.Land, player.side, ignoreEnemies, Mathf.Max(count, 1));

        // After the first boat army, only fixedTargetMapArea stays in the list, and the list is
        // empty if that area is out of range.
        if (card.subType == Defines.CardSubType.BoatMovement && fixedTargetMapArea != null)
        {
            output.RemoveAll(mapArea => mapArea != fixedTargetMapArea);
        }
    }

    /// <summary>
    /// A source must be in use, not yet in usedMapAreas, hold units of the type cast from
    /// player.faction on the player's side, and reach at least one target with this card. The list
    /// is filled for every player, but areas are highlighted only for humans.
    /// </summary>
    public void HighlightCreateArmyMapAreas(Card card, Color color)
    {
        Player player = gs.GetCurrentPlayer();

        validArmyCreateMapAreaList.Clear();
        if (!player.isAI)
        {
            MapArea.ClearAllHighlights();
        }

        // Range is worked out once for the card and reused for every area.
        int count = GetMovementCount(card);
        List<MapArea> targets = new List<MapArea>();
        List<MapArea> mapAreaList = gc.GetMapAreas();
        foreach (MapArea mapArea in mapAreaList)
        {
            if (!mapArea.isUsed || usedMapAreas.Contains(mapArea) || mapArea.GetUnitTypeCount((Defines.UnitType)player.faction, player.side) <= 0)
            {
                continue;
            }

            targets.Clear();
            GetMoveTargets(targets, mapArea, card, count);
            if (targets.Count > 0)
            {
                validArmyCreateMapAreaList.Add(mapArea);
                if (!player.isAI)
                {
                    mapArea.SetHighlighted(true, color, true);
                }
            }
        }
    }

    /// <summary>
    /// Targets are measured from the current army's source with the given range. Highlighting is
    /// for human players only.
    /// </summary>
    public void HighlightMoveArmyMapAreas(int count)
    {
        Player player = gs.GetCurrentPlayer();

        validArmyMoveMapAreaList.Clear();
        GetMoveTargets(validArmyMoveMapAreaList, currentArmy.sourceMapArea, selectedCard, count);

        if (!player.isAI)
        {
            MapArea.ClearAllHighlights();
            currentArmy.sourceMapArea.SetHighlighted(true, gc.mapColorSelected);
            for (int i = 0; i < validArmyMoveMapAreaList.Count; i++)
            {
                validArmyMoveMapAreaList[i].SetHighlighted(true, gc.mapColorSelectable, true);
            }
        }
    }

    public override void OnMapAreaClick(MapArea mapArea)
    {
        Player player = gs.GetCurrentPlayer();

        // Clicks count only for human players and only on highlighted areas, which are the ones
        // UpdatePhase marked as valid.
        if (player.isAI || !mapArea.highlighted)
        {
            return;
        }

        if (stage == Defines.MovementPhaseStage.CreateArmy && selectedMapArea == null && validArmyCreateMapAreaList.Contains(mapArea))
        {
            selectedMapArea = mapArea;
            UpdatePhase();
        }
        else if (stage == Defines.MovementPhaseStage.MoveArmy && validArmyMoveMapAreaList.Contains(mapArea))
        {
            MoveCurrentArmyToMapArea(mapArea);
        }
    }

    //the create-army panel's Done
    public override void CreateArmy()
    {
        // An empty army, or a boat army over boatUnitLimit, returns without hiding the panel, so
        // the player can change the selection.
        Army army = gc.CreateArmyFromPanel(selectedMapArea);
        int unitCount = army.GetUnitCount();
        if (unitCount <= 0 || (selectedCard.subType == Defines.CardSubType.BoatMovement && unitCount > boatUnitLimit))
        {
            return;
        }

        gc.createArmyPanel.gameObject.SetActive(false);
        currentArmy = army;
        CreateArmyDone();
    }

    public void CreateArmyDone()
    {
        selectedMapArea = null;
        stage = Defines.MovementPhaseStage.MoveArmy;
        UpdatePhase();
    }

    public void MoveCurrentArmyToMapArea(MapArea mapArea)
    {
        StartCoroutine(MoveArmy(mapArea));
    }

    /// <summary>
    /// Clears the previous undo record first, because only this move can be undone after it. Units
    /// join the target only after the movement coroutine ends, and the move event is recorded only
    /// when the army has units.
    /// </summary>
    public IEnumerator MoveArmy(MapArea targetMapArea)
    {
        Player player = gs.GetCurrentPlayer();
        Army army = currentArmy;

        MapArea.ClearAllHighlights();
        gc.HideCancelButton();
        gc.UndoEnabled(false);
        lastCardUsed = null;
        lastMoveArmyEvent = null;
        lastMovedUnits.Clear();

        army.targetMapArea = targetMapArea;

        if (army.GetUnitCount() > 0)
        {
            // Waits for the movement coroutine, during which MoveArmyCallback collects the unit
            // objects it reports.
            yield return StartCoroutine(gc.ProcessMovement(player.side, selectedCard.subType, army, MoveArmyCallback));

            List<MapUnit> mapUnitList = army.GetUnits();
            for (int i = 0; i < mapUnitList.Count; i++)
            {
                MapUnit mapUnit = mapUnitList[i];
                targetMapArea.AddMapUnit(mapUnit);
                targetMapArea.RemoveMovingUnit(mapUnit);
            }
            targetMapArea.UpdateMapUnits();

            lastMoveArmyEvent = new MoveArmyEvent(player.faction, army);
            gs.AddEvent(lastMoveArmyEvent);
        }

        // Both areas are marked even for an empty army, so neither can be a source again this
        // phase.
        usedMapAreas.Add(army.sourceMapArea);
        usedMapAreas.Add(targetMapArea);
        if (selectedCard.subType == Defines.CardSubType.BoatMovement)
        {
            fixedTargetMapArea = targetMapArea;
        }

        // Raising armiesMoved and recomputing lowers movementArmies by one, and the stage goes
        // back to choosing a source.
        armiesMoved++;
        UpdateMovementNumbers();
        currentArmy = null;

        if (!player.isAI)
        {
            gc.currentArmyPanel.SetActive(false);
        }

        stage = Defines.MovementPhaseStage.CreateArmy;
        UpdatePhase();
    }

    /// <summary>
    /// The parameter shares the field's name, hence this. The objects go both to the undo list and
    /// to the end-of-phase list.
    /// </summary>
    public void MoveArmyCallback(List<GameObject> movedUnitsToRemove)
    {
        lastMovedUnits.AddRange(movedUnitsToRemove);
        this.movedUnitsToRemove.AddRange(movedUnitsToRemove);
    }

    /// <summary>
    /// Closes every panel, destroys the unit objects collected by this phase's moves, then sets up
    /// the Battle phase.
    /// </summary>
    public override void EndPhase()
    {
        MapArea.ClearAllHighlights();
        gc.createArmyPanel.gameObject.SetActive(false);
        gc.currentArmyPanel.SetActive(false);
        gc.HideCancelButton();
        gc.UndoEnabled(false);

        for (int i = 0; i < movedUnitsToRemove.Count; i++)
        {
            Destroy(movedUnitsToRemove[i]);
        }

        gc.SetHelpText(string.Empty, string.Empty);

        gs.currentPhase = Defines.Phase.Battle;

        gs.SetupCurrentPhase(true);
    }

    public override void OnCardSelect(GameObject cardObject)
    {
    }

    public override void OnCardDeselect(GameObject cardObject)
    {
    }

    /// <summary>
    /// Acts only on a highlighted card, meaning CanUseCard allowed it. All cards are unhighlighted
    /// and this one leaves the hand before the coroutine runs.
    /// </summary>
    public override void OnCardUse(GameObject cardObject)
    {
        CardController cardController = cardObject.GetComponent<CardController>();
        if (cardController.highlighted)
        {
            Player player = gs.GetCurrentPlayer();
            for (int i = 0; i < player.activeCardObjects.Count; i++)
            {
                player.activeCardObjects[i].GetComponent<CardController>().Highlight(false);
            }

            player.cardsInHand.Remove(cardController.card);
            player.activeCardObjects.Remove(cardObject);
            player.selectedCard = null;

            StartCoroutine(UseCard(cardController));
        }
    }

    /// <summary>
    /// The use event is recorded before the card's own Use runs, and the card object is destroyed
    /// after it. A movement card restarts the army count and fixed target and moves to CreateArmy.
    /// An event card joins eventCards, so it also counts when played before the movement card.
    /// </summary>
    public override IEnumerator UseCard(CardController cardController, bool updatePhase = true)
    {
        Player currentPlayer = gs.GetCurrentPlayer();
        Card card = cardController.card;

        lastUseCardEvent = new UseCardEvent(currentPlayer.faction, card);
        gs.AddEvent(lastUseCardEvent);

        yield return StartCoroutine(cardController.Use());

        Destroy(cardController.gameObject);

        if (card.type == Defines.CardType.Movement)
        {
            selectedCard = card;
            movementCardPicked = true;
            armiesMoved = 0;
            fixedTargetMapArea = null;
            stage = Defines.MovementPhaseStage.CreateArmy;
        }
        else
        {
            eventCards.Add(card);
        }
        UpdateMovementNumbers();

        //only the cards whose whole effect is known here can be taken back
        lastCardUsed = null;
        lastMoveArmyEvent = null;
        // Any other subtype leaves lastCardUsed null, so Undo is not offered after it. Both
        // MoveArmy and UseCard clear the other record, so at most one is set.
        if (card.type == Defines.CardType.Movement || card.subType == Defines.CardSubType.MovementBonus || card.subType == Defines.CardSubType.ArmyBonus || card.subType == Defines.CardSubType.StatusEffect)
        {
            lastCardUsed = card;
        }
        //a computer player goes on by itself after its movement card (it may play event cards first)
        if (updatePhase && !(currentPlayer.isAI && card.type == Defines.CardType.Movement))
        {
            UpdatePhase();
        }
    }

    /// <summary>
    /// With an area chosen, goes back to picking an area. During MoveArmy, drops the current army
    /// and goes back to CreateArmy.
    /// </summary>
    public override void OnCancel()
    {
        if (stage == Defines.MovementPhaseStage.CreateArmy && selectedMapArea != null)
        {
            gc.HideCancelButton();
            gc.createArmyPanel.gameObject.SetActive(false);
            selectedMapArea = null;
            UpdatePhase();
        }
        else if (stage == Defines.MovementPhaseStage.MoveArmy)
        {
            gc.HideCancelButton();
            gc.currentArmyPanel.SetActive(false);
            currentArmy = null;
            stage = Defines.MovementPhaseStage.CreateArmy;
            UpdatePhase();
        }
    }

    /// <summary>
    /// Takes back the latest move if one is recorded, otherwise the latest card. The move's units
    /// go from the target back to the source, and its objects are destroyed. If the target's
    /// defenders were moved and none of the player's units remain there, they are moved back to the
    /// area's centre.
    /// </summary>
    public override void Undo()
    {
        Player player = gs.GetCurrentPlayer();
        gc.UndoEnabled(false);

        if (lastMoveArmyEvent != null)
        {
            Army army = lastMoveArmyEvent.army;
            List<MapUnit> mapUnitList = army.GetUnits();
            for (int i = 0; i < mapUnitList.Count; i++)
            {
                army.targetMapArea.RemoveMapUnit(mapUnitList[i]);
                army.sourceMapArea.AddMapUnit(mapUnitList[i]);
            }
            for (int i = 0; i < lastMovedUnits.Count; i++)
            {
                movedUnitsToRemove.Remove(lastMovedUnits[i]);
                Destroy(lastMovedUnits[i]);
            }
            lastMovedUnits.Clear();
            if (army.targetMapArea.defendersMoved && army.targetMapArea.GetUnitTypeCount(player.side) <= 0)
            {
                StartCoroutine(gc.MoveWinningUnitsBackToCenter(gs, army.targetMapArea, army.targetMapArea.defendingSide));
            }

            gs.RemoveEvent(lastMoveArmyEvent);
            usedMapAreas.Remove(army.sourceMapArea);
            usedMapAreas.Remove(army.targetMapArea);
            // At zero, a boat card may again send its first army anywhere.
            armiesMoved--;
            if (armiesMoved == 0)
            {
                fixedTargetMapArea = null;
            }
            lastMoveArmyEvent = null;
        }
        else if (lastCardUsed != null)
        {
            // A movement card returns the phase to Pick and resets the truce flag if the card set
            // it. An event card leaves eventCards, and a status effect card removes one occurrence
            // of its effect. Either way the card goes back into the hand.
            gs.RemoveEvent(lastUseCardEvent);

            if (lastCardUsed.type == Defines.CardType.Movement)
            {
                selectedCard = null;
                movementCardPicked = false;
                stage = Defines.MovementPhaseStage.Pick;
                if (lastCardUsed.isTruce)
                {
                    player.truceCardPlayed = false;
                    gs.UpdateTruceIndicators();
                }
            }
            else
            {
                eventCards.Remove(lastCardUsed);
                if (lastCardUsed.subType == Defines.CardSubType.StatusEffect)
                {
                    gs.activeStatusEffects.Remove(lastCardUsed.statusEffect);
                    gs.UpdateStatusEffects();
                }
            }

            player.cardsInHand.Add(lastCardUsed);
            player.HideCards();
            lastCardUsed = null;
        }

        // Numbers are recomputed from the restored card and event cards, then the phase is
        // redrawn.
        UpdateMovementNumbers();
        UpdatePhase();
    }

    public override void Save(ES2Writer writer)
    {
        // MoveArmy is saved as CreateArmy because the current army is not written, so after
        // loading the army is chosen again. An empty string stands for no card or no area, and
        // undo state stays out of the save.
        writer.Write(stage == Defines.MovementPhaseStage.MoveArmy ? Defines.MovementPhaseStage.CreateArmy : stage, "movementPhase_stage");
        writer.Write(movementCardPicked, "movementPhase_movementCardPicked");
        writer.Write(selectedCard != null ? selectedCard.uid : string.Empty, "movementPhase_selectedCard");
        List<string> eventCardUids = new List<string>();
        for (int i = 0; i < eventCards.Count; i++)
        {
            eventCardUids.Add(eventCards[i].uid);
        }
        writer.Write(eventCardUids, "movementPhase_eventCards");
        writer.Write(armiesMoved, "movementPhase_armiesMoved");
        writer.Write(fixedTargetMapArea != null ? fixedTargetMapArea.name : string.Empty, "movementPhase_fixedTargetMapArea");
        List<string> usedMapAreaNames = new List<string>();
        for (int i = 0; i < usedMapAreas.Count; i++)
        {
            usedMapAreaNames.Add(usedMapAreas[i].name);
        }
        writer.Write(usedMapAreaNames, "movementPhase_usedMapAreas");
    }

    public override void Load(ES2Reader reader)
    {
        // Reads the same keys that Save writes. movementArmies and movementCount are recomputed at
        // the end rather than stored.
        stage = reader.Read<Defines.MovementPhaseStage>("movementPhase_stage");
        movementCardPicked = reader.Read<bool>("movementPhase_movementCardPicked");
        string selectedCardUid = reader.Read<string>("movementPhase_selectedCard");
        selectedCard = selectedCardUid.Length > 0 ? CardDeck.fullCardDeck.GetCardByUID(selectedCardUid) : null;
        eventCards.Clear();
        List<string> eventCardUids = reader.ReadList<string>("movementPhase_eventCards");
        for (int i = 0; i < eventCardUids.Count; i++)
        {
            eventCards.Add(CardDeck.fullCardDeck.GetCardByUID(eventCardUids[i]));
        }
        armiesMoved = reader.Read<int>("movementPhase_armiesMoved");
        string fixedTargetName = reader.Read<string>("movementPhase_fixedTargetMapArea");
        fixedTargetMapArea = fixedTargetName.Length > 0 ? gc.GetMapArea(fixedTargetName) : null;
        usedMapAreas.Clear();
        List<string> usedMapAreaNames = reader.ReadList<string>("movementPhase_usedMapAreas");
        for (int i = 0; i < usedMapAreaNames.Count; i++)
        {
            usedMapAreas.Add(gc.GetMapArea(usedMapAreaNames[i]));
        }
        UpdateMovementNumbers();
    }
}
