/*
 * Drives the battle screen. It titles the battle and builds one side panel for each side, then
 * forwards dice, flee and unit steps to the panel of the side named in each call. Init must run
 * before any forwarding method, because those methods index panelBySide and only Init fills it; an
 * unset side makes the dictionary indexer throw KeyNotFoundException. Each coroutine wrapper
 * starts the panel's own coroutine and yields on it, so a caller waiting on the wrapper resumes
 * only when the panel's step has finished. The button handlers send clicks back to the BattlePhase
 * held by the current game state.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class BattlePanelController : MonoBehaviour {
    public GameObject rollDiceButton;
    public GameObject commandDecisionDoneButton;
    
    public GameObject attackerContainer;
    public GameObject defenderContainer;
    public Image battleSideImage;
    public Defines.Side attackingSide = Defines.Side.American;
    public Text battleName;
    public GameObject battleUnitPrefab;

    // New Battle Panel
    [Header("New Battle Panel UI")]
    public GameObject attackerAnchor;
    public GameObject defenderAnchor;
    public GameObject americanPanelPrefab;
    public GameObject britishPanelPrefab;
    public GameObject hitSelector;
    public GameObject hitSelectorContainer;
    public GameObject hitSelectorPrefab;
    public Text helpText;

    [Header("Fled Counters")]
    public RectTransform fledCounterContinentalArmy;
    public RectTransform fledCounterPatriotMilitia;
    public RectTransform fledCounterNativeAmericans;
    public RectTransform fledCounterLoyalistMilitia;
    public RectTransform fledCounterHessians;

    /// <summary>
    /// After Init this holds exactly one entry each for American and British, and every forwarding
    /// method looks up its panel here by side.
    /// </summary>
    public Dictionary<Defines.Side, BattleSidePanel> panelBySide = new Dictionary<Defines.Side, BattleSidePanel>();
    /// <summary>
    /// Start fills this once with the five counters assigned in the inspector; a unit type outside
    /// those five has no entry.
    /// </summary>
    public Dictionary<Defines.UnitType, RectTransform> fledCounterRectTransformLookup = new Dictionary<Defines.UnitType, RectTransform>();
    public Dictionary<Defines.UnitType, RectTransform> battlePanelUnitRectTransformLookup = new Dictionary<Defines.UnitType, RectTransform>();

    void Start() {
        fledCounterRectTransformLookup.Add(Defines.UnitType.ContinentalArmy, fledCounterContinentalArmy);
        fledCounterRectTransformLookup.Add(Defines.UnitType.PatriotMilitia, fledCounterPatriotMilitia);
        fledCounterRectTransformLookup.Add(Defines.UnitType.NativeAmericans, fledCounterNativeAmericans);
        fledCounterRectTransformLookup.Add(Defines.UnitType.LoyalistMilitia, fledCounterLoyalistMilitia);
        fledCounterRectTransformLookup.Add(Defines.UnitType.Hessians, fledCounterHessians);
    }

    public void Init(MapArea mapArea, Defines.Side attackingSide) {
        
        // An area with a city is titled as a siege of that city. Otherwise the title is the
        // colony's enum name passed through ToWords.
        if (mapArea.hasCity) {
            battleName.text = "Siege of " + mapArea.cityName;
        } else {
            battleName.text = "Battle of " + mapArea.colony.ToString().ToWords();
        }

        panelBySide.Clear();
        // The American panel always goes under the attacker anchor and the British panel under the
        // defender anchor, whichever side is attacking.
        panelBySide[Defines.Side.American] = Utils.Instantiate2D(americanPanelPrefab, attackerAnchor).GetComponent<BattleSidePanel>();
        panelBySide[Defines.Side.British] = Utils.Instantiate2D(britishPanelPrefab, defenderAnchor).GetComponent<BattleSidePanel>();

        panelBySide[Defines.Side.American].Init(this, Defines.Side.American);
        panelBySide[Defines.Side.British].Init(this, Defines.Side.British);

        hitSelector.SetActive(false);
    }

    public void ShowHitSelector(Defines.Side oppositeSide) {
        // Unity's Destroy is deferred until the end of the frame, so removing children while
        // enumerating the transform does not disturb the loop.
        foreach (Transform t in hitSelectorContainer.transform) {
            Destroy(t.gameObject);
        }

        panelBySide[oppositeSide].ShowHitSelector();
        hitSelector.SetActive(true);
    }

    public void SetHelpText(string text) {
        helpText.text = text;
    }

    public void SetRollDiceButtonActive(bool state) {
        rollDiceButton.SetActive(state);
    }

    /// <summary>
    /// After the side's dice preparation completes, this waits a further three pip-move times
    /// before the caller resumes.
    /// </summary>
    public IEnumerator PrepareBattle(Defines.Side currentSide) {
        yield return StartCoroutine(panelBySide[currentSide].PrepareDice());
        yield return new WaitForSeconds(BattleSidePanel.diceMoveTimePerBattlePip * 3);
    }

    public void SpinDice(Defines.Side currentSide) {
        panelBySide[currentSide].SpinDice();
    }

    public IEnumerator ShowDiceResults(Defines.Side currentSide, List<DiceResult> diceResult) {
        yield return StartCoroutine(panelBySide[currentSide].ShowDiceResults(diceResult));
    }

    public IEnumerator ProcessFleeResults(MapArea selectedMapArea, Defines.Side currentSide, Defines.Side oppositeSide) {
        yield return StartCoroutine(panelBySide[currentSide].ProcessFleeResults(selectedMapArea, currentSide, oppositeSide));
    }

    public IEnumerator RemoveBattlePip(Defines.Side currentSide, Defines.DiceSide diceSide, Defines.UnitType? unitType = null, bool replace = true) {
        yield return StartCoroutine(panelBySide[currentSide].RemoveBattlePip(currentSide, diceSide, unitType, replace));
    }

    /// <summary>
    /// The panel is chosen by the unit's own side rather than by a side argument.
    /// </summary>
    public IEnumerator Add(MapUnit m) {
        yield return StartCoroutine(panelBySide[m.side].Add(m));
    }

    public IEnumerator Remove(MapUnit m) {
        yield return StartCoroutine(panelBySide[m.side].Remove(m));
    }

    /// <summary>
    /// The cast requires the Battle entry in phaseLookup to be a BattlePhase, otherwise it throws
    /// InvalidCastException.
    /// </summary>
    public void OnRollDiceClick() {
        ((BattlePhase)GameState.currentGameState.phaseLookup[Defines.Phase.Battle]).RollDice();
    }

    /// <summary>
    /// CommandDecisionsDone is a coroutine, so it is started here and the click handler returns at
    /// once.
    /// </summary>
    public void OnCommandDecisionsDoneClick() {
        StartCoroutine(((BattlePhase)GameState.currentGameState.phaseLookup[Defines.Phase.Battle]).CommandDecisionsDone());
    }
}
