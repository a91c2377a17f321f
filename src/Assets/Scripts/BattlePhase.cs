/*
 * Runs one player's battle phase as a state machine keyed on `stage`. UpdatePhase reads the stage
 * and either prompts a human or starts the matching AI coroutine. Each action handler then changes
 * the stage and calls UpdatePhase again. A battle starts in SelectBattle and moves through dice
 * rolls (RollDice, RollDiceDone), hit assignment (AssignHitToUnit) and command decisions
 * (MoveCurrentUnitWithCommandDecision, CommandDecisionsDone), with the rolling side switching
 * between rounds. It ends when CheckResolved finds one side without non-native units, after which
 * play returns to Pick or an optional follow-up move. EndPhase refills the hand and hands control
 * to the next player or ends the round.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class BattlePhase : BasePhase
{
    /// <summary>
    /// Current step of the state machine. UpdatePhase, OnMapAreaClick, OnCancel and
    /// OnBattleUnitClick all branch on it, so any handler that changes it must call UpdatePhase
    /// afterwards for the new step to run.
    /// </summary>
    public Defines.BattlePhaseStage stage;
    public MapArea selectedMapArea;
    /// <summary>
    /// Seconds each die takes to shrink to zero in RollDiceDone; the same delay is passed to
    /// Destroy so the object disappears just as the tween ends.
    /// </summary>
    float diceShrinkTime = 0.5f;
    /// <summary>
    /// Uniform local scale applied to every die prefab instantiated in RollDice.
    /// </summary>
    float diceScale = 0.04f;
    /// <summary>
    /// Dice objects spawned for the roll in progress. RollDice clears the list at the start of each
    /// roll, FindDice searches it, and RollDiceDone shrinks and destroys its entries.
    /// </summary>
    public List<GameObject> diceList = new List<GameObject>();
    /// <summary>
    /// Rebuilt by HighlightBattleMapAreas each time Pick is shown; it feeds the battle selector
    /// list for human players.
    /// </summary>
    public List<MapArea> battleMapAreaList = new List<MapArea>();
    /// <summary>
    /// Filled by HighlightCommandDecisionMapAreas only while the acting side is AI-controlled,
    /// because a human sees highlighted areas instead.
    /// </summary>
    public List<MapArea> commandDecisionMapAreaList = new List<MapArea>();
    /// <summary>
    /// Neighbours of the battle area offered to an AI for a follow-up move; for a human the same
    /// areas are highlighted instead.
    /// </summary>
    public List<MapArea> validFollowUpMapAreaList = new List<MapArea>();
    /// <summary>
    /// Follow-up army built from the create-army panel in CreateArmy. MoveFollowUpUnits and
    /// OnCancel set it back to null.
    /// </summary>
    public Army currentArmy;
    public int battlesRemaining;
    /// <summary>
    /// While this is zero, battle-phase cards can still be played (see HighlightValidCards and the
    /// Pick help text); resolving any battle closes that window.
    /// </summary>
    public int battlesCompleted;
    /// <summary>
    /// Number of Hit dice in the last roll still waiting for a target; AssignHitToUnit decrements
    /// it by one per unit removed.
    /// </summary>
    public int hitsToAssign;
    public Defines.Side attackerSide;
    public Defines.Side defenderSide;
    /// <summary>
    /// Side whose turn it is to roll and to use command decisions. The side taking hits is always
    /// the other one of attackerSide/defenderSide.
    /// </summary>
    public Defines.Side currentSide;
    /// <summary>
    /// Reset to zero when a battle is selected and incremented each time rolling passes to the
    /// other side.
    /// </summary>
    int round;
    /// <summary>
    /// Unused CommandDecision dice from the last roll, counted per unit type. While it has any
    /// entry, CheckResolved refuses to end the battle.
    /// </summary>
    public Dictionary<Defines.UnitType, int> commandDecisions = new Dictionary<Defines.UnitType, int>();
    /// <summary>
    /// Unit type whose command decisions are being handled now; it is taken from whichever key the
    /// dictionary enumerates first.
    /// </summary>
    public Defines.UnitType? commandDecisionUnitType;
    GameObject activeDice;
    /// <summary>
    /// Set in SelectBattle when the FreeAttackRoll status effect is active, which makes the
    /// attacker roll first. For that roll, flee processing is skipped and only Hit dice count.
    /// RollDiceDone clears it after that one roll.
    /// </summary>
    bool isFreeAttackRoll;
    /// <summary>
    /// Splits FollowUpCreateArmy into two sub-steps: false waits for a click on the battle area,
    /// true opens the army dialog.
    /// </summary>
    bool followUpAreaSelected;
    /// <summary>
    /// Unit GameObjects reported by ProcessMovement callbacks during this phase; EndPhase destroys
    /// them all.
    /// </summary>
    List<GameObject> movedUnitsToRemove = new List<GameObject>();
    public static float unitFadeTime = 1.0f;
    CameraController cameraController;
    /// <summary>
    /// Set for the whole duration of AssignHitToUnit so a second click cannot start another hit
    /// before the first one finishes.
    /// </summary>
    bool assigningHit;
    /// <summary>
    /// Side that most recently moved a unit with a command decision. CheckResolved falls back to it
    /// as the winner when neither side has non-native units left.
    /// </summary>
    Defines.Side lastCommandDecisionSide;
    /// <summary>
    /// Battles the human current player has won this phase; reaching three unlocks an achievement
    /// in CheckResolved.
    /// </summary>
    int victories;
    /// <summary>
    /// Card that Undo can return to the hand. It is cleared when a battle is selected, so a card
    /// can only be undone before combat starts.
    /// </summary>
    Card lastCardUsed;

    public BattlePhase()
    {
    }

    public override void Init(GameState gameState)
    {
        base.Init(gameState);
    }

    /// <summary>
    /// Resets the per-phase counters and starts at Pick. For a human player it also saves the game
    /// to slot 0 first. Passing updatePhase as false lets the caller delay the first UpdatePhase.
    /// </summary>
    public override void SetupPhase(bool updatePhase)
    {
        Player player = gs.GetCurrentPlayer();
        gc.endPhaseButtonGlow.SetActive(false);

        stage = Defines.BattlePhaseStage.Pick;
        battlesCompleted = 0;
        selectedMapArea = null;
        battlesRemaining = 0;
        victories = 0;
        movedUnitsToRemove.Clear();
        lastCardUsed = null;

        if (player.isAI)
        {
            player.ai.InitBattlePhase();
        }

        if (!player.isAI)
        {
            gc.saveGameController.Save(0, true);
        }

        gc.UndoEnabled(false);

        if (updatePhase)
        {
            UpdatePhase();
        }
    }

    /// <summary>
    /// Returns the last die in diceList whose unit type and face match the result; the loop does
    /// not stop early, so later matches overwrite earlier ones. Returns null if no die matches.
    /// </summary>
    public GameObject FindDice(DiceResult diceResult)
    {
        GameObject result = null;

        for (int i = 0; i < diceList.Count; i++)
        {
            DiceController diceController = diceList[i].GetComponent<DiceController>();

            if (diceController.unitType == diceResult.unitType && diceController.GetValue() == diceResult.diceSide)
            {
                result = diceController.gameObject;
            }
        }

        return result;
    }

    /// <summary>
    /// Same search, but matches any unit type that belongs to the given side according to
    /// GameController.unitTypeListBySide.
    /// </summary>
    public GameObject FindDice(Defines.Side side, Defines.DiceSide diceSide)
    {
        GameObject result = null;

        for (int i = 0; i < diceList.Count; i++)
        {
            DiceController diceController = diceList[i].GetComponent<DiceController>();

            if (GameController.unitTypeListBySide[side].Contains(diceController.unitType) && diceController.GetValue() == diceSide)
            {
                result = diceController.gameObject;
            }
        }

        return result;
    }

    /// <summary>
    /// Central dispatcher, called again after nearly every action. It resets common UI, then runs
    /// the branch for the current stage. Several branches change the stage and call themselves
    /// recursively so that steps with nothing to do are skipped in the same frame.
    /// </summary>
    public override void UpdatePhase()
    {
        Player player = gs.GetCurrentPlayer();

        gc.SaveEnabled(true);
        gc.AllyCardsEnabled(true);
        gc.battleSelector.gameObject.SetActive(false);
        gc.SetHelpText("Select a battle to resolve", string.Empty);

        if (player.isAI)
        {
            gc.SaveEnabled(false);
            gc.AllyCardsEnabled(false);
            gc.SetHelpText("Computer is playing...", string.Empty);
        }

        GameObject battlePanel = gc.battlePanel;
        BattlePanelController battlePanelController = battlePanel.GetComponent<BattlePanelController>();

        if (!player.isAI)
        {
            HighlightValidCards();
        }

        // Pick.
        if (stage == Defines.BattlePhaseStage.Pick)
        {
            // Control and victory state is refreshed first so that map colours and highlights
            // reflect the battles resolved so far.
            if (gs.scenario.victoryType == Defines.VictoryType.ColonyControl)
            {
                gs.UpdateColonyControl();
            }
            else if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints)
            {
                gs.CheckVictoryPointNeutral();
            }

            gc.UpdateMapControlColors();

            MapArea.ClearAllHighlights();
            // An area counts as a battle when both sides have at least one unit there, Native
            // Americans included.
            battlesRemaining = HighlightBattleMapAreas();

            if (!player.isAI)
            {
                // No battles remaining.
                if (battlesRemaining == 0)
                {
                    gc.SetHelpText("All battles resolved", string.Empty);
                }
                // Multiple battles remaining.
                else
                {
                    // Cards are offered only before the first battle is resolved; after that the
                    // hand is hidden for the rest of the phase.
                    if (battlesCompleted == 0)
                    {
                        gc.SetHelpText("Use a card or select a battle to resolve [" + battlesRemaining + " remaining]", "Choose to battle in any territory highlighted red.");
                        player.ShowCards();
                    }
                    else
                    {
                        gc.SetHelpText("Select a battle to resolve [" + battlesRemaining + " remaining]", "Choose to battle in any territory highlighted red.");
                        player.HideCards();
                    }

                    BattleSelectorController battleSelector = gc.battleSelector;
                    battleSelector.Clear();

                    for (int i = 0; i < battleMapAreaList.Count; i++)
                    {
                        battleSelector.AddBattle(battleMapAreaList[i]);
                    }

                    battleSelector.gameObject.SetActive(true);
                }

                // The phase can be ended only when no contested areas remain.
                gc.endPhaseButton.interactable = battlesRemaining == 0;

                if (gc.endPhaseButton.interactable)
                {
                    gc.endPhaseButtonGlow.SetActive(true);
                }
            }
            else
            {
                // The AI coroutine drives Pick itself and eventually calls SelectBattle.
                StartCoroutine(player.ai.ProcessBattlePhase());
            }
        }
        else if (stage == Defines.BattlePhaseStage.RollDice)
        {
            gc.SaveEnabled(false);

            // CheckResolved returns true after switching the stage to Pick or FollowUpCreateArmy.
            // The recursive call then shows that stage, and the return stops another roll from
            // being prepared.
            if (CheckResolved())
            {
                UpdatePhase();
                return;
            }

            if (!player.isAI)
            {
                player.HideCards();
            }

            string subTitle = "Rolling dice for: " + currentSide;

            if (isFreeAttackRoll)
            {
                subTitle = "Free attack roll for: " + currentSide;
            }

            gc.SetHelpText("Resolving combat in: " + selectedMapArea.colony.ToString().ToWords(), subTitle);

            // The sprite for the rolling side is loaded from Resources by the side's integer enum
            // value.
            Texture2D texture = (Texture2D)Resources.Load("Sprites/Sides/" + (int)currentSide);
            Sprite side = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));

            battlePanelController.battleSideImage.sprite = side;

            MapArea.ClearAllHighlights();
            selectedMapArea.SetHighlighted(true, gc.mapColorSelected);
            StartCoroutine(PrepareBattle(currentSide));
        }
        else if (stage == Defines.BattlePhaseStage.AssignHits)
        {
            gc.SaveEnabled(false);

            if (CheckResolved())
            {
                UpdatePhase();
                return;
            }

            // A roll with no hits goes straight to command decisions.
            if (hitsToAssign <= 0)
            {
                stage = Defines.BattlePhaseStage.CommandDecision;
                UpdatePhase();
                return;
            }

            // Hits are taken by the side that did not roll.
            Defines.Side oppositeSide;

            if (currentSide == defenderSide)
            {
                oppositeSide = attackerSide;
            }
            else
            {
                oppositeSide = defenderSide;
            }
            
            // Surplus hits are dropped once the opposing side has nothing left in the area.
            if (selectedMapArea.GetUnitTypeCount(oppositeSide) <= 0)
            {
                stage = Defines.BattlePhaseStage.CommandDecision;
                UpdatePhase();
                return;
            }

            if (!player.isAI)
            {
                player.HideCards();
            }

            gc.SetHelpText("Resolving combat in: " + selectedMapArea.colony.ToString().ToWords(), "Choose " + hitsToAssign + " " + oppositeSide + " unit(s) to remove.");
            battlePanelController.SetHelpText("Assign Hits");
            gc.endPhaseButton.interactable = false;
            gc.endPhaseButtonGlow.SetActive(false);

            // The side receiving hits picks which units to lose, so an AI-controlled opposite side
            // runs its own coroutine even when the current player is human.
            if (gs.IsSideAIControlled(oppositeSide))
            {
                StartCoroutine(gs.GetAIBySide(oppositeSide).ProcessBattlePhase());
            }
            else
            {
                TutorialController.Instance.Show(Tutorial.TutorialFlags.Hits);

                // The loop checks whether every opposing unit in the area shares one type. The
                // first opposing unit sets uniqueType, and any later opposing unit of a different
                // type clears the flag. For example, British regulars plus British militia gives
                // false, while British regulars alone gives true.
                bool onlyOneTypeAvailable = true;
                Defines.UnitType? uniqueType = null;

                for (int i = 0; i < selectedMapArea.mapUnits.Count; i++)
                {
                    MapUnit mapUnit = selectedMapArea.mapUnits[i];

                    if (mapUnit.side != oppositeSide)
                    {
                        continue;
                    }

                    if (uniqueType.HasValue && (mapUnit.type != uniqueType.Value || !uniqueType.HasValue))
                    {
                        onlyOneTypeAvailable = false;
                        break;
                    }

                    if (!uniqueType.HasValue)
                    {
                        uniqueType = mapUnit.type;
                    }
                }

                // When there is no real choice (hits at least equal to opposing units, or only one
                // type present), the first opposing unit's type is hit automatically. Because that
                // path calls UpdatePhase again, it repeats until hitsToAssign reaches zero. For
                // example, 2 hits against 2 units removes both without prompting.
                if (hitsToAssign >= selectedMapArea.GetUnitTypeCount(oppositeSide) || onlyOneTypeAvailable)
                {
                    MapUnit firstMapUnit = null;

                    for (int i = 0; i < selectedMapArea.mapUnits.Count; i++)
                    {
                        if (selectedMapArea.mapUnits[i].side == oppositeSide)
                        {
                            firstMapUnit = selectedMapArea.mapUnits[i];
                            break;
                        }
                    }

                    OnBattleUnitClick(oppositeSide, firstMapUnit.type);
                }
                else
                {
                    battlePanelController.ShowHitSelector(oppositeSide);
                }
            }
        }
        else if (stage == Defines.BattlePhaseStage.CommandDecision)
        {
            gc.SaveEnabled(false);

            // With no command decisions left, the rolling side changes and the next round starts.
            if (!(commandDecisions.Keys.Count > 0))
            {
                List<MapArea> mapAreaList = gc.GetMapAreas();

                foreach (MapArea mapArea in mapAreaList)
                {
                    // Each area's movingUnits are moved into its regular units before the next
                    // roll. Index 0 is taken each pass until the list is empty.
                    while (mapArea.movingUnits.Count > 0)
                    {
                        mapArea.AddMapUnit(mapArea.movingUnits[0]);
                        mapArea.RemoveMovingUnit(mapArea.movingUnits[0]);
                    }
                }

                round++;
                currentSide = currentSide == defenderSide ? attackerSide : defenderSide;
                stage = Defines.BattlePhaseStage.RollDice;
                battlePanelController.commandDecisionDoneButton.SetActive(false);
                UpdatePhase();
                return;
            }
            else
            {
                // Command decisions can move the last units out of the area, so resolution is
                // checked again here.
                if (CheckResolved())
                {
                    UpdatePhase();
                    return;
                }

                commandDecisionUnitType = null;
                int availableCommandDecisions = 0;

                // Only the first entry is handled per pass. After it is used up and removed, the
                // next UpdatePhase picks the next type.
                foreach (KeyValuePair<Defines.UnitType, int> unitType in commandDecisions)
                {
                    commandDecisionUnitType = unitType.Key;
                    availableCommandDecisions = unitType.Value;
                    break;
                }

                int amountOnMapArea = 0;

                if (commandDecisionUnitType.HasValue)
                {
                    amountOnMapArea = selectedMapArea.GetUnitTypeCount(commandDecisionUnitType.Value);
                }

                // Decisions are capped at the number of units of that type still in the area. For
                // example, 3 militia decisions with 2 militia present become 2; if none are
                // present the value becomes 0 and the type is discarded.
                if (amountOnMapArea < availableCommandDecisions)
                {
                    commandDecisions[commandDecisionUnitType.Value] = amountOnMapArea;
                    availableCommandDecisions = commandDecisions[commandDecisionUnitType.Value];

                    if (availableCommandDecisions <= 0)
                    {
                        StartCoroutine(CommandDecisionsDone());
                        return;
                    }
                }

                // If no neighbour can receive a unit, the remaining decisions of this type are
                // discarded.
                int numberOfCommandDecisionMapAreas = HighlightCommandDecisionMapAreas();

                if (numberOfCommandDecisionMapAreas <= 0)
                {
                    StartCoroutine(CommandDecisionsDone());
                    return;
                }

                battlePanelController.SetHelpText("Use command decision for " + commandDecisionUnitType.ToString().ToWords() + " [" + availableCommandDecisions + " available]");

                // A human clicks a highlighted area (handled in OnMapAreaClick) or presses the
                // done button; an AI side runs its coroutine.
                if (!gs.IsSideAIControlled(currentSide))
                {
                    TutorialController.Instance.Show(Tutorial.TutorialFlags.CommandDecisions);

                    battlePanelController.commandDecisionDoneButton.SetActive(true);
                    string commandDecisionHelpText = commandDecisionUnitType.ToString().ToWords() + " command decision (Move up to " + availableCommandDecisions + " unit(s))";

                    gc.SetHelpText("Resolving combat in: " + selectedMapArea, commandDecisionHelpText);
                    gc.endPhaseButton.interactable = false;
                    gc.endPhaseButtonGlow.SetActive(false);
                }
                else
                {
                    StartCoroutine(gs.GetAIBySide(currentSide).ProcessBattlePhase());
                }
            }
        }
        else if (stage == Defines.BattlePhaseStage.FollowUpMoveArmy)
        {
            gc.SaveEnabled(false);
            gc.ShowCurrentArmyPanel(currentArmy);

            if (!player.isAI)
            {
                player.HideCards();
                gc.HideCancelButton();
                gc.endPhaseButton.interactable = false;
                gc.endPhaseButtonGlow.SetActive(false);
                gc.SetHelpText("Select redistribution destination", string.Empty);
            }

            HighlightMapAreaNeighbours(selectedMapArea);

            if (player.isAI)
            {
                StartCoroutine(player.ai.ProcessBattlePhase());
            }
        }
        else if (stage == Defines.BattlePhaseStage.FollowUpCreateArmy)
        {
            gc.SaveEnabled(false);

            if (!followUpAreaSelected)
            {
                MapArea.ClearAllHighlights();
                selectedMapArea.SetHighlighted(true, gc.mapColorSelectable, true);

                if (!player.isAI)
                {
                    player.HideCards();
                    gc.ShowCancelButton("Done");
                    gc.SetHelpText("Resolving combat in: " + selectedMapArea, "Optional follow up move");
                    gc.endPhaseButton.interactable = false;
                    gc.endPhaseButtonGlow.SetActive(false);
                }
                else
                {
                    StartCoroutine(gs.GetAIBySide(player.side).ProcessBattlePhase());
                }
            }
            else
            {
                MapArea.ClearAllHighlights();

                if (!player.isAI)
                {
                    player.HideCards();
                    gc.ShowCancelButton("Cancel");
                    gc.SetHelpText("Resolving combat in: " + selectedMapArea, "Select units to follow up (optional)");
                    gc.endPhaseButton.interactable = false;
                    gc.endPhaseButtonGlow.SetActive(false);
                    gc.ShowArmyCreateDialog(selectedMapArea, 0, true);
                }
                else
                {
                    StartCoroutine(gs.GetAIBySide(player.side).ProcessBattlePhase());
                }
            }
        }
    }

    /// <summary>
    /// Decides whether the selected battle is over. If it is, this method performs all
    /// end-of-battle bookkeeping and sets the next stage, so callers only need to call UpdatePhase.
    /// </summary>
    public bool CheckResolved()
    {
        Player player = gs.GetCurrentPlayer();

        // Check to see if there is a battle remaining.
        int numberOfAmericanUnits = selectedMapArea.GetUnitTypeCount(Defines.Side.American);
        int numberOfBritishUnits = selectedMapArea.GetUnitTypeCount(Defines.Side.British);

        int numberOfAmericanNativeUnits = selectedMapArea.GetUnitTypeCount(Defines.UnitType.NativeAmericans, Defines.Side.American);
        int numberOfBritishNativeUnits = selectedMapArea.GetUnitTypeCount(Defines.UnitType.NativeAmericans, Defines.Side.British);

        // Native Americans are left out of the count, so a side that has only natives left cannot
        // keep the battle going.
        numberOfAmericanUnits -= numberOfAmericanNativeUnits;
        numberOfBritishUnits -= numberOfBritishNativeUnits;

        if (numberOfBritishUnits > 0 && numberOfAmericanUnits > 0)
        {
            return false;
        }

        // Pending command decisions keep the battle open even when one side is already gone, so
        // those moves can still be made.
        if (commandDecisions.Count > 0)
        {
            return false;
        }

        GameObject battlePanel = gc.battlePanel;
        battlePanel.SetActive(false);
        ClearDice();

        battlesCompleted++;

        // Remember who won.
        Defines.Side victoriousSide = lastCommandDecisionSide;

        if (numberOfAmericanUnits > 0)
        {
            victoriousSide = Defines.Side.American;
        }
        else if (numberOfBritishUnits > 0)
        {
            victoriousSide = Defines.Side.British;
        }

        // Only a human current player's wins count toward the achievement.
        if (!player.isAI && player.side == victoriousSide)
        {
            victories++;
        }

        if (victories >= 3)
        {
            AchievementManager.Unlock(AchievementManager.decimate);
        }

        gs.AdjustStat(victoriousSide, Defines.Stat.BattlesWon, 1);
        gs.AddEvent(new BattleResultEvent(player.faction, victoriousSide, selectedMapArea));

        for (int i = 0; i < selectedMapArea.mapUnits.Count; i++)
        {
            MapUnit mapUnit = selectedMapArea.mapUnits[i];

            // Natives join the side that holds the area. If neither side does, they become
            // neutral.
            if (mapUnit.type == Defines.UnitType.NativeAmericans)
            {
                if (numberOfAmericanUnits > 0)
                {
                    mapUnit.side = Defines.Side.American;
                }
                else if (numberOfBritishUnits > 0)
                {
                    mapUnit.side = Defines.Side.British;
                }
                else
                {
                    mapUnit.side = Defines.Side.Neutral;
                }
            }
        }

        StartCoroutine(gc.MoveWinningUnitsBackToCenter(gs, selectedMapArea, victoriousSide));

        // A follow-up move is offered only while the AllowMoveAfterBattle effect is active and the
        // current player's faction unit type is still in the area; otherwise play returns to Pick.
        if (gs.activeStatusEffects.Contains(Defines.StatusEffect.AllowMoveAfterBattle) && selectedMapArea.GetUnitTypeCount((Defines.UnitType)player.faction, player.side) > 0)
        {
            stage = Defines.BattlePhaseStage.FollowUpCreateArmy;
        }
        else
        {
            stage = Defines.BattlePhaseStage.Pick;
        }

        return true;
    }

    /// <summary>
    /// Triggers the shoot animation on every unit model belonging to the rolling side, then waits
    /// for the shared animation length.
    /// </summary>
    public IEnumerator PlayShootingAnimation()
    {
        for (int i = 0; i < selectedMapArea.mapUnitModelList.Count; i++)
        {
            GameObject unitGameObject = selectedMapArea.mapUnitModelList[i];

            if (unitGameObject.GetComponent<UnitData>().side != currentSide)
            {
                continue;
            }

            UnitData unitData = unitGameObject.GetComponent<UnitData>();
            unitData.Shoot();
        }

        yield return new WaitForSeconds(UnitData.shootAnimationLength);
    }

    /// <summary>
    /// Turns off every card's highlight, then re-highlights Battle-phase cards only during Pick
    /// before any battle is resolved. OnCardUse accepts only highlighted cards.
    /// </summary>
    public void HighlightValidCards()
    {
        Player player = gs.GetCurrentPlayer();

        for (int i = 0; i < player.activeCardObjects.Count; i++)
        {
            CardController cardController = player.activeCardObjects[i].GetComponent<CardController>();
            Card card = cardController.card;

            cardController.Highlight(false);

            if (stage == Defines.BattlePhaseStage.Pick && battlesCompleted == 0 && card.phase == Defines.Phase.Battle)
            {
                cardController.Highlight(true);
            }
        }

        player.UpdateCards();
    }

    /// <summary>
    /// Recomputes battleMapAreaList from scratch and highlights each contested area. The returned
    /// count becomes battlesRemaining.
    /// </summary>
    public int HighlightBattleMapAreas()
    {
        int numberOfBattles = 0;
        battleMapAreaList.Clear();

        MapArea.ClearAllHighlights();
        List<MapArea> mapAreaList = gc.GetMapAreas();

        for (int i = 0; i < mapAreaList.Count; i++)
        {
            MapArea mapArea = mapAreaList[i];
            int numberOfAmericans = mapArea.GetUnitTypeCount(Defines.Side.American);
            int numberOfBritish = mapArea.GetUnitTypeCount(Defines.Side.British);

            if (numberOfAmericans > 0 && numberOfBritish > 0)
            {
                battleMapAreaList.Add(mapArea);
                mapArea.SetHighlighted(true, gc.mapColorCombat, true);
                numberOfBattles++;
            }
        }

        return numberOfBattles;
    }

    /// <summary>
    /// Counts land neighbours that can receive a command-decision move: those that already hold the
    /// acting side's units, and empty ones marked isUsed. AI sides get them in
    /// commandDecisionMapAreaList; humans get highlights.
    /// </summary>
    public int HighlightCommandDecisionMapAreas()
    {
        int numberOfCommandDecisionMapAreas = 0;
        MapArea.ClearAllHighlights();

        if (gs.IsSideAIControlled(currentSide))
        {
            commandDecisionMapAreaList.Clear();
        }

        for (int i = 0; i < selectedMapArea.landNeighbours.Count; i++)
        {
            MapArea mapArea = selectedMapArea.landNeighbours[i].gameObject.GetComponent<MapArea>();
            int numberOfUnitType = mapArea.GetUnitTypeCount(currentSide);
            // Only American and British are treated as opposites here.
            int numberOfUnitTypeOpposite = mapArea.GetUnitTypeCount(currentSide == Defines.Side.American ? Defines.Side.British : Defines.Side.American);

            // Highlight map areas that currently have this unit type, or if the neighbour is empty and previously had the unit type.
            if (numberOfUnitType > 0 || (numberOfUnitType == 0 && numberOfUnitTypeOpposite == 0 && mapArea.isUsed))
            {
                if (gs.IsSideAIControlled(currentSide))
                {
                    commandDecisionMapAreaList.Add(mapArea);
                }
                else
                {
                    mapArea.SetHighlighted(true, gc.mapColorSelectable, true);
                }

                numberOfCommandDecisionMapAreas++;
            }
        }

        return numberOfCommandDecisionMapAreas;
    }

    /// <summary>
    /// Destroys every die under the container's holder. Unity destroys objects at the end of the
    /// frame, so they are still visible during the current frame.
    /// </summary>
    public void ClearDice()
    {
        DiceContainerController diceContainerController = gc.diceContainer.GetComponent<DiceContainerController>();

        foreach (Transform child in diceContainerController.diceHolder.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Builds this side's roll. Each unit stack gives one die per unit, up to the type's maximum in
    /// Dice.maxDiceByUnitType. For example, 5 units of a type capped at 3 roll 3 dice.
    /// </summary>
    public void RollDice()
    {
        GameObject battlePanel = gc.battlePanel;
        BattlePanelController battlePanelController = battlePanel.GetComponent<BattlePanelController>();

        diceList.Clear();
        ClearDice();

        battlePanelController.SetHelpText("Rolling Dice");
        battlePanelController.rollDiceButton.SetActive(false);
        battlePanelController.SpinDice(currentSide);

        List<DiceResult> diceResults = new List<DiceResult>();

        for (int i = 0; i < selectedMapArea.mapUnits.Count; i++)
        {
            MapUnit mapUnit = selectedMapArea.mapUnits[i];

            if (mapUnit.side != currentSide)
            {
                continue;
            }

            int mapUnitCount = mapUnit.count;

            if (mapUnitCount >= Dice.maxDiceByUnitType[mapUnit.type])
            {
                mapUnitCount = Dice.maxDiceByUnitType[mapUnit.type];
            }

            for (int j = 0; j < mapUnitCount; j++)
            {
                // With skipDiceRolling, no dice are spawned. A face is picked uniformly from the
                // type's face table (Random.Range with ints excludes the upper bound), and
                // RollDiceDone starts directly.
                if (gc.skipDiceRolling)
                {
                    Defines.DiceSide[] diceSides = Dice.diceValueLookupByUnitType[mapUnit.type];
                    diceResults.Add(new DiceResult(mapUnit.type, diceSides[UnityEngine.Random.Range(0, diceSides.Length)]));
                    continue;
                }

                // Otherwise one die prefab per unit type is loaded by enum value and rolled by the
                // dice container, and diceResults stays empty on this path.
                GameObject dice = Utils.Instantiate((GameObject)Resources.Load("Prefabs/Dice/" + (int)mapUnit.type), gc.diceContainer.transform.Find("DiceHolder").gameObject);
                dice.transform.localScale = new Vector3(diceScale, diceScale, diceScale);

                diceList.Add(dice);
            }
        }

        StartCoroutine(PlayShootingAnimation());

        if (gc.skipDiceRolling)
        {
            StartCoroutine(RollDiceDone(diceResults));
        }
        else
        {
            gc.diceContainer.GetComponent<DiceContainerController>().RollDice();
        }
    }

    /// <summary>
    /// Turns a finished roll into hits and command decisions. Both tallies are reset first, because
    /// each roll replaces the previous one. The results are shown and logged, the dice shrink away,
    /// and fleeing is handled before the stage moves to AssignHits.
    /// </summary>
    public IEnumerator RollDiceDone(List<DiceResult> diceResults)
    {
        Player currentPlayer = gs.GetCurrentPlayer();

        yield return new WaitForSeconds(0.5f);

        hitsToAssign = 0;
        commandDecisions.Clear();

        GameObject battlePanel = gc.battlePanel;
        BattlePanelController battlePanelController = battlePanel.GetComponent<BattlePanelController>();

        battlePanelController.SetHelpText("Checking Dice Results...");
        yield return StartCoroutine(battlePanelController.ShowDiceResults(currentSide, diceResults));

        battlePanelController.SetHelpText("Checking for Fled Units...");

        gs.AddEvent(new BattleDiceResultEvent(currentPlayer.faction, currentSide, diceResults));

        yield return new WaitForSeconds(!gc.skipAnimations ? 1f : 0f);

        for (int i = 0; i < diceList.Count; i++)
        {
            diceList[i].transform.DOScale(0f, !gc.skipAnimations ? diceShrinkTime : 0f);
            GameObject.Destroy(diceList[i], !gc.skipAnimations ? diceShrinkTime : 0f);
        }

        yield return new WaitForSeconds(!gc.skipAnimations ? diceShrinkTime : 0f);

        Defines.Side oppositeSide;

        if (currentSide == defenderSide)
        {
            oppositeSide = attackerSide;
        }
        else
        {
            oppositeSide = defenderSide;
        }
        
        // Flee results apply only to a normal roll; a free attack roll skips them.
        if (!isFreeAttackRoll)
        {
            yield return StartCoroutine(battlePanelController.ProcessFleeResults(selectedMapArea, currentSide, oppositeSide));
        }
        else
        {
            battlePanelController.SetHelpText("Removing non-hits for Free Attack Roll");
        }

        // Tally example: Hit, Hit, CommandDecision (militia) and one other face give hitsToAssign
        // 2 and commandDecisions {militia: 1}. On a free attack roll the same dice give 2 hits,
        // and the other two pips are removed from the panel instead of being counted.
        for (int i = 0; i < diceResults.Count; i++)
        {
            DiceResult diceResult = diceResults[i];

            if (diceResult.diceSide == Defines.DiceSide.Hit)
            {
                hitsToAssign++;
            }
            else if (diceResult.diceSide == Defines.DiceSide.CommandDecision)
            {
                if (!isFreeAttackRoll)
                {
                    if (commandDecisions.ContainsKey(diceResult.unitType))
                    {
                        commandDecisions[diceResult.unitType]++;
                    }
                    else
                    {
                        commandDecisions.Add(diceResult.unitType, 1);
                    }
                }
                else
                {
                    yield return StartCoroutine(battlePanelController.RemoveBattlePip(currentSide, diceResult.diceSide, diceResult.unitType));
                }
            }
            else
            {
                if (isFreeAttackRoll)
                {
                    yield return StartCoroutine(battlePanelController.RemoveBattlePip(currentSide, diceResult.diceSide, diceResult.unitType));
                }
            }
        }

        isFreeAttackRoll = false;
        stage = Defines.BattlePhaseStage.AssignHits;

        UpdatePhase();
    }

    /// <summary>
    /// Ignores clicks outside AssignHits, clicks on the rolling side's own units, clicks on
    /// AI-controlled units, and clicks while a hit is still playing out.
    /// </summary>
    public void OnBattleUnitClick(Defines.Side side, Defines.UnitType unitType)
    {
        if (stage != Defines.BattlePhaseStage.AssignHits || side == currentSide || gs.IsSideAIControlled(side) || assigningHit)
        {
            return;
        }

        StartCoroutine(AssignHitToUnit(side, unitType, true));
    }

    /// <summary>
    /// Removes one unit of the given type: a hit pip and the unit's panel entry, then an animation
    /// on the first model of that type, then the map data. The unit is sent to the reinforcements
    /// pool, and natives become neutral there.
    /// </summary>
    public IEnumerator AssignHitToUnit(Defines.Side side, Defines.UnitType unitType, bool updatePhase = false)
    {
        assigningHit = true;
        
        GameObject battlePanel = gc.battlePanel;
        BattlePanelController battlePanelController = battlePanel.GetComponent<BattlePanelController>();
        MapUnit mapUnit = new MapUnit(side, unitType);
        yield return StartCoroutine(battlePanelController.RemoveBattlePip(currentSide, Defines.DiceSide.Hit));
        yield return StartCoroutine(battlePanelController.Remove(new MapUnit(side, unitType)));

        for (int i = 0; i < selectedMapArea.mapUnitModelList.Count; i++)
        {
            GameObject unitGameObject = selectedMapArea.mapUnitModelList[i];

            if (unitGameObject.GetComponent<UnitData>().type != unitType)
            {
                continue;
            }

            // A death animation plays when this is the last unit of that type in the area;
            // otherwise a hit animation plays.
            if (selectedMapArea.GetUnitTypeCount(unitType) == 1)
            {
                unitGameObject.GetComponent<UnitData>().Death();
                yield return new WaitForSeconds(UnitData.deathAnimationLength);
            }
            else
            {
                unitGameObject.GetComponent<UnitData>().Hit();
                yield return new WaitForSeconds(UnitData.hitAnimationLength);
            }

            break;
        }

        Player currentPlayer = gs.GetCurrentPlayer();
        gs.AddEvent(new BattleHitEvent(currentPlayer.faction, mapUnit.side, mapUnit.type, selectedMapArea));
        gs.AdjustStat(currentSide, Defines.Stat.UnitsDefeated, 1);

        selectedMapArea.RemoveMapUnit(mapUnit);

        if (mapUnit.type == Defines.UnitType.NativeAmericans)
        {
            mapUnit.side = Defines.Side.Neutral;
        }
        
        gc.reinforcements.AddMapUnit(mapUnit);
        // When called from OnBattleUnitClick, updatePhase is true, so UpdatePhase runs AssignHits
        // again until no hits remain.
        hitsToAssign--;

        assigningHit = false;
        battlePanelController.hitSelector.SetActive(false);

        if (updatePhase)
        {
            UpdatePhase();
        }
    }

    /// <summary>
    /// Moves one unit of the current command-decision type from the battle area to the clicked
    /// neighbour as a one-unit land army, then uses up one decision of that type.
    /// </summary>
    public IEnumerator MoveCurrentUnitWithCommandDecision(MapArea mapArea)
    {
        Player currentPlayer = gs.GetCurrentPlayer();

        GameObject battlePanel = gc.battlePanel;
        BattlePanelController battlePanelController = battlePanel.GetComponent<BattlePanelController>();

        // Recorded as the fallback winner for CheckResolved.
        lastCommandDecisionSide = currentSide;

        MapArea.ClearAllHighlights();

        MapUnit mapUnit = new MapUnit(currentSide, commandDecisionUnitType.Value);
        
        Army army = new Army();
        army.sourceMapArea = selectedMapArea;
        army.targetMapArea = mapArea;
        army.AddUnit(mapUnit);

        yield return StartCoroutine(battlePanelController.RemoveBattlePip(currentSide, Defines.DiceSide.CommandDecision, commandDecisionUnitType.Value, false));
        yield return StartCoroutine(gc.ProcessMovement(currentSide, Defines.CardSubType.LandMovement, army, ProcessMovementCommandDecisionCallback));
        gc.UndoEnabled(false);
        
        Defines.UnitType commandDecision = commandDecisionUnitType.Value;

        // Continues only once the type is a key in commandDecisions, waiting if it has been
        // removed in the meantime.
        yield return new WaitUntil(() => commandDecisions.ContainsKey(commandDecision));

        commandDecisions[commandDecision]--;

        // Removing the key at zero makes the next UpdatePhase move on to another type, or to the
        // next roll if none remain.
        if (commandDecisions[commandDecision] <= 0)
        {
            commandDecisions.Remove(commandDecision);
        }

        gs.AddEvent(new BattleCommandDecisionEvent(currentPlayer.faction, currentSide, mapUnit.type, selectedMapArea, mapArea));

        UpdatePhase();
    }

    /// <summary>
    /// Collects unit objects reported by the movement so EndPhase can destroy them.
    /// </summary>
    public void ProcessMovementCommandDecisionCallback(List<GameObject> movedUnitsToRemove)
    {
        this.movedUnitsToRemove.AddRange(movedUnitsToRemove);
    }

    /// <summary>
    /// Discards the remaining decisions of the current type. One pip is removed per leftover
    /// decision; for example, 2 left removes two pips. The key is then dropped and UpdatePhase
    /// handles the next type. The caller must have set commandDecisionUnitType to a key that is
    /// present.
    /// </summary>
    public IEnumerator CommandDecisionsDone()
    {
        GameObject battlePanel = gc.battlePanel;
        BattlePanelController battlePanelController = battlePanel.GetComponent<BattlePanelController>();

        battlePanelController.commandDecisionDoneButton.SetActive(false);

        for (int i = 0; i < commandDecisions[commandDecisionUnitType.Value]; i++)
        {
            yield return StartCoroutine(battlePanelController.RemoveBattlePip(currentSide, Defines.DiceSide.CommandDecision, commandDecisionUnitType.Value));
        }

        commandDecisions.Remove(commandDecisionUnitType.Value);
        UpdatePhase();
    }

    /// <summary>
    /// Offers every land neighbour as a follow-up destination with no filter: highlighted for a
    /// human, listed for the AI.
    /// </summary>
    public void HighlightMapAreaNeighbours(MapArea mapArea)
    {
        Player player = gs.GetCurrentPlayer();

        validFollowUpMapAreaList.Clear();

        for (int i = 0; i < mapArea.landNeighbours.Count; i++)
        {
            MapArea mapAreaNeighbour = mapArea.landNeighbours[i].GetComponent<MapArea>();

            if (!player.isAI)
            {
                mapAreaNeighbour.SetHighlighted(true, gc.mapColorSelectable, true);
            }
            else
            {
                validFollowUpMapAreaList.Add(mapAreaNeighbour);
            }
        }
    }

    /// <summary>
    /// Called when the army dialog is confirmed. It builds the follow-up army from the battle area
    /// and moves on to choosing its destination.
    /// </summary>
    public override void CreateArmy()
    {
        currentArmy = gc.CreateArmyFromPanel(selectedMapArea);
        gc.createArmyPanel.gameObject.SetActive(false);

        stage = Defines.BattlePhaseStage.FollowUpMoveArmy;

        UpdatePhase();
    }

    /// <summary>
    /// Draws from the front of the deck until the hand holds three cards or the deck is empty. For
    /// example, 1 card in hand and 5 in the deck draws 2.
    /// </summary>
    public override void EndPhase()
    {
        gs.GetCurrentPlayer().HideCards();
        Player player = gs.GetCurrentPlayer();

        while (player.cardsInHand.Count < 3 && player.cardDeck.cards.Count > 0)
        {
            Card card = player.cardDeck.Remove(0);
            player.cardsInHand.Add(card);
        }

        player.CheckCards();

        gs.playerOrderIndex += 1;
        gc.HideAllyCardsPanel();
        gc.HideObjectivesPanel();

        // Unit objects left behind by command-decision and follow-up movements are destroyed only
        // here, at the end of the phase.
        for (int i = 0; i < movedUnitsToRemove.Count; i++)
        {
            GameObject.Destroy(movedUnitsToRemove[i]);
        }

        // End of the round.
        if (gs.playerOrderIndex > gs.players.Length - 1)
        {
            gs.EndGameRound();
        }
        else
        {
            gs.currentPhase = Defines.Phase.Reinforcements;
            gs.SetupCurrentPhase(true);
        }
    }

    /// <summary>
    /// Starts a battle in the chosen area. The current player attacks, and the defender rolls first
    /// unless a free attack roll gives the attacker the first roll. The stage is set to RollDice
    /// before the final UpdatePhase.
    /// </summary>
    public IEnumerator SelectBattle(MapArea mapArea)
    {
        Player currentPlayer = gs.GetCurrentPlayer();

        gc.UndoEnabled(false);
        lastCardUsed = null;

        GameObject battlePanel = gc.battlePanel;
        BattlePanelController battlePanelController = battlePanel.GetComponent<BattlePanelController>();

        selectedMapArea = mapArea;
        stage = Defines.BattlePhaseStage.RollDice;
        round = 0;
        Destroy(mapArea.currentUnitAttackingSymbolOverlay);

        attackerSide = currentPlayer.side;
        defenderSide = currentPlayer.side == Defines.Side.American ? Defines.Side.British : Defines.Side.American;

        currentSide = defenderSide;
        battlePanelController.Init(selectedMapArea, attackerSide);

        if (gs.activeStatusEffects.Contains(Defines.StatusEffect.FreeAttackRoll))
        {
            isFreeAttackRoll = true;
            currentSide = attackerSide;
        }

        battlePanel.SetActive(true);
        battlePanelController.SetRollDiceButtonActive(false);
        battlePanelController.commandDecisionDoneButton.SetActive(false);

        int americanNativeAmericans = selectedMapArea.GetUnitTypeCount(Defines.UnitType.NativeAmericans, Defines.Side.American);
        int britishNativeAmericans = selectedMapArea.GetUnitTypeCount(Defines.UnitType.NativeAmericans, Defines.Side.British);
        int amountToRemove = 0;

        // Natives on opposite sides cancel out pairwise. For example, 3 American and 1 British
        // natives remove 1 from each side, add 2 neutral natives to the fled pool, and leave 2
        // American natives.
        if (americanNativeAmericans > 0 && britishNativeAmericans > 0)
        {
            amountToRemove = Mathf.Min(americanNativeAmericans, britishNativeAmericans);
        }

        if (amountToRemove > 0)
        {
            selectedMapArea.RemoveMapUnit(new MapUnit(Defines.Side.American, Defines.UnitType.NativeAmericans, amountToRemove));
            selectedMapArea.RemoveMapUnit(new MapUnit(Defines.Side.British, Defines.UnitType.NativeAmericans, amountToRemove));

            gc.fled.AddMapUnit(new MapUnit(Defines.Side.Neutral, Defines.UnitType.NativeAmericans, amountToRemove * 2));

            Destroy(selectedMapArea.currentUnitAttackingSymbolOverlay);
        }

        // Each unit stack is added to the battle panel one at a time, then there is a wait for the
        // pips to finish moving.
        for (int i = 0; i < selectedMapArea.mapUnits.Count; i++)
        {
            MapUnit mapUnit = selectedMapArea.mapUnits[i];
            yield return StartCoroutine(battlePanelController.Add(mapUnit));
        }

        yield return new WaitForSeconds(BattleSidePanel.reserveBattlePipMoveTime);

        gs.AddEvent(new BattleEvent(currentPlayer.faction, attackerSide, defenderSide, mapArea));

        if (isFreeAttackRoll)
        {
            gs.AddEvent(new BattleFreeAttackEvent(currentPlayer.faction, currentSide, mapArea));
        }

        // The dice container is moved onto the battle area so the dice roll there.
        gc.diceContainer.transform.position = mapArea.transform.position;

        UpdatePhase();
    }

    /// <summary>
    /// The parameter, not the field of the same name, decides which side is prepared. A fully
    /// AI-controlled side rolls at once; otherwise the roll button is shown.
    /// </summary>
    public IEnumerator PrepareBattle(Defines.Side currentSide)
    {
        Player currentPlayer = gs.GetCurrentPlayer();

        GameObject battlePanel = gc.battlePanel;
        BattlePanelController battlePanelController = battlePanel.GetComponent<BattlePanelController>();

        battlePanelController.SetHelpText("Preparing battle...");
        yield return StartCoroutine(battlePanelController.PrepareBattle(currentSide));

        battlePanelController.SetHelpText("Roll the dice...");

        if (gs.IsSideFullyAIControlled(currentSide))
        {
            RollDice();
        }
        else
        {
            battlePanelController.SetRollDiceButtonActive(true);
            TutorialController.Instance.Show(Tutorial.TutorialFlags.RollDiceButton);
        }

        if (!currentPlayer.isAI)
        {
            gc.endPhaseButton.interactable = false;
            gc.endPhaseButtonGlow.SetActive(false);
        }
    }

    /// <summary>
    /// Sends the follow-up army to the clicked area. Its units move from the target's moving list
    /// into its regular units, and the phase returns to Pick.
    /// </summary>
    public IEnumerator MoveFollowUpUnits(MapArea targetMapArea)
    {
        Player currentPlayer = gs.GetCurrentPlayer();
        MapArea.ClearAllHighlights();
        currentArmy.targetMapArea = targetMapArea;

        yield return StartCoroutine(gc.ProcessMovement(currentPlayer.side, Defines.CardSubType.LandMovement, currentArmy, MoveFollowUpUnitsCallback));
        gc.UndoEnabled(false);

        List<MapUnit> mapUnitList = currentArmy.GetUnits();

        for (int i = 0; i < mapUnitList.Count; i++)
        {
            MapUnit mapUnit = mapUnitList[i];

            currentArmy.targetMapArea.AddMapUnit(mapUnit);
            currentArmy.targetMapArea.RemoveMovingUnit(mapUnit);
        }

        targetMapArea.UpdateMapUnits();
        gs.AddEvent(new MoveArmyEvent(currentPlayer.faction, currentArmy));
        currentArmy = null;

        if (!currentPlayer.isAI)
        {
            gc.HideCancelButton();
            gc.currentArmyPanel.SetActive(false);
        }

        followUpAreaSelected = false;
        stage = Defines.BattlePhaseStage.Pick;
        // Removing the effect means later battles this phase do not offer another follow-up unless
        // it is added again.
        gs.activeStatusEffects.Remove(Defines.StatusEffect.AllowMoveAfterBattle);
        gs.UpdateStatusEffects();

        UpdatePhase();
    }

    public void MoveFollowUpUnitsCallback(List<GameObject> movedUnitsToRemove)
    {
        this.movedUnitsToRemove.AddRange(movedUnitsToRemove);
    }

    /// <summary>
    /// Only highlighted areas respond. What a click does depends on the stage: it selects a battle
    /// (human, Pick only), makes a command-decision move (human side only), confirms the follow-up
    /// area, or chooses the follow-up destination.
    /// </summary>
    public override void OnMapAreaClick(MapArea mapArea)
    {
        Player player = gs.GetCurrentPlayer();

        if (!mapArea.highlighted)
        {
            return;
        }

        gc.SaveEnabled(false);

        if (stage == Defines.BattlePhaseStage.Pick && !player.isAI)
        {
            // The camera moves only if it is not already at this area.
            if (gc.cameraController.lastMapAreaMovedTo != mapArea)
            {
                gc.cameraController.LerpToMapArea(mapArea, Defines.AICamera.FarZoom);
            }

            StartCoroutine(SelectBattle(mapArea));
        }
        else if (stage == Defines.BattlePhaseStage.CommandDecision && !gs.IsSideAIControlled(currentSide) )
        {
            StartCoroutine(MoveCurrentUnitWithCommandDecision(mapArea));
        }
        else if (stage == Defines.BattlePhaseStage.FollowUpCreateArmy && mapArea.highlighted)
        {
            followUpAreaSelected = true;
            UpdatePhase();
        }
        else if (stage == Defines.BattlePhaseStage.FollowUpMoveArmy && mapArea.highlighted)
        {
            StartCoroutine(MoveFollowUpUnits(mapArea));
        }
    }

    public override void OnCardSelect(GameObject cardObject)
    {
    }

    public override void OnCardDeselect(GameObject cardObject)
    {
    }

    /// <summary>
    /// Only cards highlighted by HighlightValidCards can be used. The card leaves the hand before
    /// UseCard runs.
    /// </summary>
    public override void OnCardUse(GameObject cardObject)
    {
        CardController cardController = cardObject.GetComponent<CardController>();

        if (cardController.highlighted)
        {
            Player player = gs.GetCurrentPlayer();

            player.cardsInHand.Remove(cardController.card);
            player.activeCardObjects.Remove(cardObject);

            StartCoroutine(UseCard(cardController, true));
        }
    }

    /// <summary>
    /// Logs the card use before playing it and remembers the card so Undo can return it. The card
    /// object is destroyed afterwards.
    /// </summary>
    public override IEnumerator UseCard(CardController cardController, bool updatePhase)
    {
        Player currentPlayer = gs.GetCurrentPlayer();
        gs.AddEvent(new UseCardEvent(currentPlayer.faction, cardController.card));

        yield return StartCoroutine(cardController.Use());
        lastCardUsed = cardController.card;
        gc.UndoEnabled(true);
        Destroy(cardController.gameObject);

        if (updatePhase)
        {
            UpdatePhase();
        }
    }

    /// <summary>
    /// Cancelling army creation skips the follow-up and returns to Pick. Cancelling the destination
    /// goes back to army creation, which starts again at choosing the area.
    /// </summary>
    public override void OnCancel()
    {
        if (stage == Defines.BattlePhaseStage.FollowUpCreateArmy)
        {
            gc.HideCancelButton();
            stage = Defines.BattlePhaseStage.Pick;
            followUpAreaSelected = false;
            UpdatePhase();
        }
        else if (stage == Defines.BattlePhaseStage.FollowUpMoveArmy)
        {
            gc.HideCancelButton();
            gc.currentArmyPanel.SetActive(false);
            currentArmy = null;
            stage = Defines.BattlePhaseStage.FollowUpCreateArmy;
            followUpAreaSelected = false;
            UpdatePhase();
        }
    }

    /// <summary>
    /// Drops the last event (the UseCardEvent logged by UseCard), removes the card's status effect
    /// and returns the card to the hand. Hiding and then showing the cards refreshes the displayed
    /// hand.
    /// </summary>
    public override void Undo()
    {
        Player player = gs.GetCurrentPlayer();

        if (lastCardUsed != null)
        {
            gs.RemoveEvents(1);
            gs.activeStatusEffects.Remove(lastCardUsed.statusEffect);
            player.cardsInHand.Add(lastCardUsed);

            lastCardUsed = null;
            player.HideCards();
            player.ShowCards();
        }

        gs.UpdateStatusEffects();
        gc.UndoEnabled(false);
        UpdatePhase();
    }

    /// <summary>
    /// Writes the stage and the two battle counters under fixed keys. Load reads the counters back
    /// by the same keys, so the key strings must stay identical in both methods.
    /// </summary>
    public override void Save(ES2Writer writer)
	{
        writer.Write<Defines.BattlePhaseStage>(stage, "battlePhase_stage");
		writer.Write<int>(battlesRemaining, "battlePhase_battlesRemaining");
		writer.Write<int>(battlesCompleted, "battlePhase_battlesCompleted");
	}

    /// <summary>
    /// Reads only the two counters; the stage is not read here.
    /// </summary>
    public override void Load(ES2Reader reader)
    {
		battlesRemaining = reader.Read<int>("battlePhase_battlesRemaining");
		battlesCompleted = reader.Read<int>("battlePhase_battlesCompleted");
    }
}
