/*
 * Throws every die under diceHolder at once and waits for all of them to settle before reading
 * their faces. RollDice starts the throw and the timer; Update polls each frame until no die
 * reports rolling, then CalculateDiceResult collects one DiceResult per die in child order and
 * hands the list to the battle phase's RollDiceDone coroutine. Each child of diceHolder is
 * expected to carry a DiceController.
 */
using System.Collections.Generic;
using UnityEngine;

public class DiceContainerController : MonoBehaviour
{
    public GameObject diceHolder;

    private bool awaitingDiceResult;
    private float rollStartTime;
    /// <summary>
    /// Seconds, measured with Time.time, that a throw may take before all dice are thrown again.
    /// </summary>
    private float diceMaxRollTime = 10f;

    public void RollDice()
    {
        awaitingDiceResult = true;
        foreach (Transform transform in diceHolder.transform)
        {
            DiceController dice = transform.gameObject.GetComponent<DiceController>();
            dice.Roll();
        }
        rollStartTime = Time.time;
        awaitingDiceResult = true;
    }

    private void Update()
    {
        if (awaitingDiceResult)
        {
            // Check if we exceeded the max time. Roll again
            if (Time.time - rollStartTime >= diceMaxRollTime)
            {
                // Re-throwing resets rollStartTime, so a throw that runs past 10 seconds repeats
                // until every die settles in time.
                RollDice();
                return;
            }

            // A single die still rolling is enough to wait another frame; results are read only
            // once all have stopped.
            bool allDiceFinishedRoll = true;
            foreach (Transform transform in diceHolder.transform)
            {
                DiceController dice = transform.gameObject.GetComponent<DiceController>();
                if (dice.IsRolling())
                {
                    allDiceFinishedRoll = false;
                }
            }
            if (allDiceFinishedRoll)
            {
                // Cleared before reading so each throw delivers its result once.
                awaitingDiceResult = false;
                CalculateDiceResult();
            }
        }
    }

    public void CalculateDiceResult()
    {
        List<DiceResult> diceResults = new List<DiceResult>();
        foreach (Transform transform in diceHolder.transform)
        {
            DiceController dice = transform.gameObject.GetComponent<DiceController>();
            DiceResult diceResult = new DiceResult(dice.unitType, dice.GetValue());
            diceResults.Add(diceResult);
        }

        // The battle phase is looked up through phaseLookup and cast to BattlePhase; the list goes
        // through ObjectCopier.Clone before being passed on.
        StartCoroutine(((BattlePhase)GameState.currentGameState.phaseLookup[Defines.Phase.Battle]).RollDiceDone(ObjectCopier.Clone(diceResults)));
    }
}
