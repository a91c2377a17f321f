/*
 * Drives one side's battle panel: for each unit type it shows a column of reserve pips, moves some
 * into a battle column as dice, spins them, stamps rolled results on them and then resolves or
 * removes them. Init must run first, since every later call indexes the per-type dictionaries it
 * fills. A round runs PrepareDice, SpinDice, ShowDiceResults, then ProcessFleeResults or
 * RemoveBattlePip; PrepareDice fills activePips, which the later steps read. The reserve count per
 * type is the real unit count, while at most maxReserves pips are drawn and any excess shows as
 * "+N" on the last pip. Most methods are coroutines that pace their tweens with WaitForSeconds.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BattleSidePanel : MonoBehaviour {
    /// <summary>
    /// Left at its default of 0 here; it is the x of every newly spawned reserve pip. Being static,
    /// this and the layout values below are shared by both side panels.
    /// </summary>
    public static float reserveXOffset;

    public static float reserveBattlePipMoveTime = 0.2f;
    public static float diceClearTime = 1f;
    public static float diceMoveTimePerBattlePip = 0.2f;
    /// <summary>
    /// Cap on drawn reserve pips per unit type; units beyond it live only in reserveCountByUnitType
    /// and show as the "+N" overflow text.
    /// </summary>
    public static int maxReserves = 10;
    public static float reserveScale = 0.5f;
    /// <summary>
    /// New reserve pips start at this y and slide up to slot i at reserveYSpacing * i, so slot 2
    /// sits at -36.
    /// </summary>
    public static float spawnYOffset = -180f;
    public static float reserveYSpacing = -18f;
    /// <summary>
    /// Battle column slot j sits at battleYOffset + battleYSpacing * j, giving -15, -45 and -75 for
    /// the first three dice.
    /// </summary>
    public static float battleYOffset = -15f;
    public static float battleYSpacing = -30f;
    
    /// <summary>
    /// Both arrays are indexed by the integer value of Defines.UnitType and must be the same
    /// length, since Init walks one and reads the other.
    /// </summary>
    public GameObject[] battleDiceContainerByUnitType;
    public GameObject[] reserveContainerByUnitType;

    [Header("Prefabs")]
    public GameObject battlePipPrefab;

    private BattlePanelController battlePanelController;
    private GameObject fledEffectPrefab;
    private Defines.Side side;

    /// <summary>
    /// Drawn reserve pips per type, front first; PrepareDice and Remove take from index 0, and the
    /// last entry carries any overflow text.
    /// </summary>
    private Dictionary<Defines.UnitType, List<BattlePip>> reservePipsByUnitType =
        new Dictionary<Defines.UnitType, List<BattlePip>>();

    /// <summary>
    /// True reserve unit count per type, which can exceed the number of drawn pips.
    /// </summary>
    private Dictionary<Defines.UnitType, int> reserveCountByUnitType = new Dictionary<Defines.UnitType, int>();

    /// <summary>
    /// Pips in the battle column for each type; ShowDiceResults searches here for pips still
    /// without a side.
    /// </summary>
    private Dictionary<Defines.UnitType, List<BattlePip>> battlePipsByUnitType =
        new Dictionary<Defines.UnitType, List<BattlePip>>();

    /// <summary>
    /// Pips moved out this round, in move order; rebuilt by PrepareDice and read by the spin and
    /// result steps.
    /// </summary>
    private List<BattlePip> activePips = new List<BattlePip>();
    /// <summary>
    /// Looping spin tweens, one per active pip, kept so ShowDiceResults can kill them.
    /// </summary>
    private List<Sequence> activePipsSequences = new List<Sequence>();

    void Start() {
        fledEffectPrefab = (GameObject) Resources.Load("Prefabs/Particles/FledParticle");
    }

    /// <summary>
    /// Clears any pips left in the reserve containers and creates empty entries for each unit type.
    /// Call it once per panel: a second call throws, because Dictionary.Add rejects the existing
    /// key in reserveCountByUnitType. Destroy takes effect at frame end, so calling it while
    /// iterating the transform does not disturb the loop.
    /// </summary>
    public void Init(BattlePanelController battlePanelController, Defines.Side side) {
        this.battlePanelController = battlePanelController;
        this.side = side;

        for (var i = 0; i < battleDiceContainerByUnitType.Length; i++) {
            if (reserveContainerByUnitType[i] != null) {
                foreach (Transform transform in reserveContainerByUnitType[i].transform) {
                    Destroy(transform.gameObject);
                }
            }

            reservePipsByUnitType[(Defines.UnitType) i] = new List<BattlePip>();
            battlePipsByUnitType[(Defines.UnitType) i] = new List<BattlePip>();
            reserveCountByUnitType.Add((Defines.UnitType) i, 0);
        }
    }

    /// <summary>
    /// Spawns one hit selector icon for each unit type with at least one reserve unit, judged by
    /// the true count rather than the drawn pips.
    /// </summary>
    public void ShowHitSelector() {
        foreach (var kv in reserveCountByUnitType) {
            if (kv.Value > 0) {
                var hitSelectorObject = Utils.Instantiate2D(battlePanelController.hitSelectorPrefab,
                    battlePanelController.hitSelectorContainer);
                var hitSelectorController = hitSelectorObject.GetComponent<HitSelectorIconController>();
                hitSelectorController.Init(side, kv.Key);
            }
        }
    }

    /// <summary>
    /// For each type, moves up to Dice.maxDiceByUnitType pips, capped by the drawn pips, from the
    /// front of the reserve into the battle column one at a time. It then lowers the count and lets
    /// ReplaceReserves close the gap. Example: 12 units with 10 drawn pips showing "+2" and a
    /// 3-dice cap: three pips move, the count becomes 9, the seven left slide up and two new pips
    /// spawn.
    /// </summary>
    public IEnumerator PrepareDice() {
        activePips.Clear();
        for (var i = 0; i < battleDiceContainerByUnitType.Length; i++) {
            Defines.UnitType unitType = (Defines.UnitType) i;

            var pipsToMove = Mathf.Min(Dice.maxDiceByUnitType[unitType], reservePipsByUnitType[unitType].Count);
            for (var j = 0; j < pipsToMove; j++) {
                BattlePip battlePip = reservePipsByUnitType[unitType][0];
                reservePipsByUnitType[unitType].Remove(battlePip);
                // worldPositionStays keeps the pip where it is on screen, so the tweens that
                // follow slide it into the new column.
                battlePip.transform.SetParent(battleDiceContainerByUnitType[i].transform, true);

                RectTransform pipRectTransform = battlePip.gameObject.GetComponent<RectTransform>();
                // Centres the pivot so the battle spacing, and the later rotation, work around the
                // pip's middle.
                pipRectTransform.DOPivotY(0.5f, 0.2f);
                pipRectTransform.DOAnchorPosY(battleYOffset + (battleYSpacing * j), 0.2f);
                yield return new WaitForSeconds(0.2f);

                activePips.Add(battlePip);
                battlePipsByUnitType[unitType].Add(battlePip);
            }

            reserveCountByUnitType[unitType] -= pipsToMove;
            // Yielding here keeps types in order: the next type's dice do not move until this
            // reserve has been laid out again.
            yield return StartCoroutine(ReplaceReserves(unitType, pipsToMove));
        }
    }

    /// <summary>
    /// Starts one endless linear spin per active pip, a full turn every 0.4s in four 90-degree
    /// steps.
    /// </summary>
    public void SpinDice() {
        activePipsSequences.Clear();
        for (var i = 0; i < activePips.Count; i++) {
            var activePipRectTransform = activePips[i].GetComponent<RectTransform>();
            Ease spinEase = Ease.Linear;
            var s = DOTween.Sequence().SetLoops(-1).SetEase(spinEase);
            s.Append(activePipRectTransform.DORotate(new Vector3(0f, 0f, 90f), 0.1f));
            s.Append(activePipRectTransform.DORotate(new Vector3(0f, 0f, 180f), 0.1f));
            s.Append(activePipRectTransform.DORotate(new Vector3(0f, 0f, 270f), 0.1f));
            s.Append(activePipRectTransform.DORotate(new Vector3(0f, 0f, 0f), 0.1f));
            s.Play();
            activePipsSequences.Add(s);
        }
    }

    /// <summary>
    /// Stops the spins, turns every active pip upright over 0.1s, then hands each result to the
    /// first pip of its unit type that is not yet showing a side. A result with no such pip left is
    /// passed over, and pips already showing a side are skipped rather than overwritten.
    /// </summary>
    public IEnumerator ShowDiceResults(List<DiceResult> diceResult) {
        foreach (var sequence in activePipsSequences) {
            sequence.Kill();
        }

        for (var i = 0; i < activePips.Count; i++) {
            activePips[i].GetComponent<RectTransform>().DORotate(new Vector3(0f, 0f, 0f), 0.1f);
        }

        yield return new WaitForSeconds(0.1f);
        
        for (var i = 0; i < diceResult.Count; i++) {
            Defines.UnitType unitType = diceResult[i].unitType;
            var battlePips = battlePipsByUnitType[unitType];
            for (var j = 0; j < battlePips.Count; j++) {
                BattlePip battlePip = battlePips[j];
                if (battlePip.IsShowingSide()) {
                    continue;
                }

                yield return StartCoroutine(battlePip.ShowSide(unitType, diceResult[i].diceSide));
                // Each result is given to one pip only.
                break;
            }
        }
    }

    /// <summary>
    /// Resolves each active pip that rolled Flee, one at a time with a 0.5s pause after each. A
    /// Patriot under PatriotsIgnoreFlee goes back into this panel's reserve. A Loyalist under
    /// FleeingLoyalistsBecomePatriots is swapped on the map for an American Patriot, who is added
    /// to the opposite panel. Any other unit walks off the map, joins the fled pool and is logged
    /// as a BattleFleeEvent.
    /// </summary>
    public IEnumerator ProcessFleeResults(MapArea selectedMapArea, Defines.Side currentSide,
        Defines.Side oppositeSide) {
        var gs = GameState.currentGameState;
        var currentPlayer = gs.GetCurrentPlayer();
        var isFirstFleeDice = true;

        for (var i = 0; i < activePips.Count; i++) {
            BattlePip battlePip = activePips[i];
            if (battlePip.GetDiceSide() != Defines.DiceSide.Flee) {
                continue;
            }

            // The tutorial shows only for the first flee in this call.
            if (isFirstFleeDice) {
                TutorialController.Instance.Show(Tutorial.TutorialFlags.FledUnits);
                yield return new WaitForSeconds(0.11f);
                isFirstFleeDice = false;
            }

            battlePip.GetComponent<RectTransform>().DOScale(0f, 0.5f);
            Defines.UnitType unitType = battlePip.GetUnitType();

            // Special case for Patriots ignoring flee
            if (gs.activeStatusEffects.Contains(Defines.StatusEffect.PatriotsIgnoreFlee) &&
                unitType == Defines.UnitType.PatriotMilitia) {
                battlePanelController.SetHelpText("Patriot ignores the flee!");
                yield return new WaitForSeconds(1f);
                gs.AddEvent(new BattleIgnoredFleeEvent(currentPlayer.faction, oppositeSide, unitType, selectedMapArea));
                yield return StartCoroutine(Add(new MapUnit(currentSide, unitType, 1)));
            }
            else {
                // Special case for Fleeing Loyalists becoming Patriots
                if (gs.activeStatusEffects.Contains(Defines.StatusEffect.FleeingLoyalistsBecomePatriots) &&
                    unitType == Defines.UnitType.LoyalistMilitia) {
                    battlePanelController.SetHelpText("Fleeing Loyalist has become a Patriot!");
                    yield return new WaitForSeconds(1f);
                    MapUnit m = new MapUnit(currentSide, unitType, 1);
                    // The map area loses the Loyalist, and the replacement Patriot is added both
                    // to the map and to the other side's panel.
                    selectedMapArea.RemoveMapUnit(m);
                    m = new MapUnit(Defines.Side.American, Defines.UnitType.PatriotMilitia, 1);
                    selectedMapArea.AddMapUnit(m);
                    yield return StartCoroutine(battlePanelController.panelBySide[oppositeSide].Add(m));
                    gs.AddEvent(new BattleFleeingUnitReplacedEvent(currentPlayer.faction, unitType, m.type,
                        selectedMapArea));
                    selectedMapArea.UpdateMapUnits();
                }
                else {
                    // Normal Case for Fleeing Unit
                    MapUnit m = new MapUnit(currentSide, unitType, 1);
                    // Temporary model of the fleeing unit, a cube or a full model depending on the
                    // unit style setting, placed at the spot its type occupies in the area.
                    GameObject newMapUnit = Utils.Instantiate(
                        (GameObject) Resources.Load("Prefabs/MapUnits/" + (gs.gc.unitStyle == Defines.UnitStyle.Cubes
                                                      ? MapUnit.cubePrefabs[(int) m.type]
                                                      : MapUnit.modelPrefabs[(int) m.type])),
                        GameObject.Find("MapUnits"));
                    selectedMapArea.RemoveMapUnit(m);
                    Destroy(selectedMapArea.currentUnitAttackingSymbolOverlay);

                    // Picks 1 when the unit's side is not the side currently animated as
                    // defending, else -1.
                    newMapUnit.transform.position = selectedMapArea.GetPositionByUnitType(m.type,
                        selectedMapArea.currentAnimatedDefendingSide != m.side ? 1 : -1);
                    newMapUnit.transform.rotation = selectedMapArea.GetRotationPositionType(
                        selectedMapArea.currentAnimatedDefendingSide != m.side ? 1 : -1);
                    if (!gs.gc.skipAnimations) {
                        newMapUnit.GetComponent<UnitData>().SetWalking(true);
                    }

                    var movementSpeed = 0.15f;
                    // Four units backwards, so the two-point path is 4 long and takes 0.15 * 4 =
                    // 0.6s; the loop below just sums the segment lengths.
                    var targetPosition = newMapUnit.transform.position + newMapUnit.transform.forward * -4f;
                    List<Vector3> pointList = new List<Vector3>();
                    pointList.Add(newMapUnit.transform.position);
                    var distance = 0f;
                    pointList.Add(targetPosition);
                    for (var j = 1; j < pointList.Count; j++) {
                        distance += Vector3.Distance(pointList[j - 1], pointList[j]);
                    }

                    var thisUnitMoveTime = movementSpeed * distance;
                    Ease moveEase = Ease.Linear;
                    // With skipAnimations set, the path runs in zero time.
                    newMapUnit.transform.DOPath(pointList.ToArray(), !gs.gc.skipAnimations ? thisUnitMoveTime : 0f,
                            PathType.CatmullRom, PathMode.Full3D, 10)
                        .SetLookAt(0.01f)
                        .SetEase(moveEase);

                    // A UI particle starts on the pip and flies to this type's fled counter over
                    // 1s.
                    var fledEffect = Utils.Instantiate2D(fledEffectPrefab, GameObject.Find("Canvas"));
                    fledEffect.GetComponent<RectTransform>().position =
                        battlePip.GetComponent<RectTransform>().position;
                    fledEffect.GetComponent<Image>().color = GameController.colorByUnitType[unitType];
                    DOTween.To(() => fledEffect.GetComponent<RectTransform>().position,
                        x => fledEffect.GetComponent<RectTransform>().position = x,
                        battlePanelController.fledCounterRectTransformLookup[unitType].position, 1f);
                    
                    // The wait is at least 1s so the fled effect's 1s flight finishes before it
                    // fades; with the fixed 0.6s walk, this always raises it to 1s.
                    if (thisUnitMoveTime < 1f) {
                        thisUnitMoveTime = 1f;
                    }

                    
                    yield return new WaitForSeconds(thisUnitMoveTime);

                    fledEffect.GetComponent<Image>().DOFade(0f, !gs.gc.skipAnimations ? BattlePhase.unitFadeTime : 0f);

                    Destroy(fledEffect, 1f);
                    Destroy(newMapUnit);
                    // Native Americans enter the fled pool as Neutral rather than as the side they
                    // fought for.
                    if (m.type == Defines.UnitType.NativeAmericans) {
                        m.side = Defines.Side.Neutral;
                    }

                    gs.gc.fled.AddMapUnit(m);
                    gs.AddEvent(new BattleFleeEvent(currentPlayer.faction, currentSide, m.type, selectedMapArea));
                }
            }

            // The pip is dropped from battlePipsByUnitType only; activePips is left as is, so the
            // index loop does not shift.
            battlePipsByUnitType[unitType].Remove(battlePip);
            Destroy(battlePip.gameObject);
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Removes the first active pip that shows diceSide, and that is of unitType when one is given
    /// (null matches any type). If replace is set, one unit of its type goes back into this panel's
    /// reserve first. At most one pip is removed per call, and nothing happens if none matches.
    /// </summary>
    public IEnumerator RemoveBattlePip(Defines.Side currentSide, Defines.DiceSide diceSide,
        Defines.UnitType? unitType, bool replace) {
        for (var i = 0; i < activePips.Count; i++) {
            BattlePip battlePip = activePips[i];
            if (battlePip.GetDiceSide() != diceSide || (unitType != null && unitType != battlePip.GetUnitType())) {
                continue;
            }

            if (replace) {
                yield return StartCoroutine(Add(new MapUnit(currentSide, battlePip.GetUnitType(), 1)));
            }

            battlePip.GetComponent<RectTransform>().DOScale(0f, 0.5f);
            battlePipsByUnitType[battlePip.GetUnitType()].Remove(battlePip);
            // The destroy is delayed to match the 0.5s shrink, and the break right after keeps the
            // removal from activePips from disturbing the loop.
            Destroy(battlePip.gameObject, 0.5f);
            activePips.Remove(battlePip);
            yield return new WaitForSeconds(0.5f);

            break;
        }
    }

    /// <summary>
    /// Lays out a type's reserve again after pips have left it. It clears the old overflow text,
    /// slides each remaining pip to slot i in turn, and spawns new pips until the drawn count
    /// reaches min(true count, maxReserves). If the count is still above the cap, it sets "+N" on
    /// the new last pip. Example: a count of 15 with 7 pips left spawns three pips to reach 10, and
    /// the last reads "+5".
    /// </summary>
    public IEnumerator ReplaceReserves(Defines.UnitType unitType, int amountRemoved) {
        var moved = 0;
        if (reservePipsByUnitType[unitType].Count > 0) {
            // Cleared first because the last pip may change, or the overflow may no longer apply.
            reservePipsByUnitType[unitType][reservePipsByUnitType[unitType].Count - 1].overflowText.text = string.Empty;
        }
        
        for (var i = 0; i < reservePipsByUnitType[unitType].Count; i++) {
            BattlePip battlePip = reservePipsByUnitType[unitType][i];
            RectTransform pipRectTransform = battlePip.gameObject.GetComponent<RectTransform>();
            pipRectTransform.DOAnchorPosY(reserveYSpacing * i, reserveBattlePipMoveTime);
            yield return new WaitForSeconds(reserveBattlePipMoveTime);
            moved++;
        }
        
        // Starts at moved so the new pips fill the slots after the existing ones.
        for (var i = moved; i < reserveCountByUnitType[unitType] && i < maxReserves; i++) {
            BattlePip battlePip = Utils.Instantiate2D(battlePipPrefab, reserveContainerByUnitType[(int) unitType])
                .GetComponent<BattlePip>();
            battlePip.GetComponent<Image>().color = GameController.colorByUnitType[unitType];
            RectTransform pipRectTransform = battlePip.gameObject.GetComponent<RectTransform>();
            pipRectTransform.localScale = new Vector2(reserveScale, reserveScale);
            pipRectTransform.anchoredPosition = new Vector2(reserveXOffset, spawnYOffset);

            pipRectTransform.DOAnchorPosY(reserveYSpacing * i, reserveBattlePipMoveTime);
            yield return new WaitForSeconds(reserveBattlePipMoveTime);

            reservePipsByUnitType[unitType].Add(battlePip);
        }

        // The list is non-empty here, since filling stops only at maxReserves pips.
        if (reserveCountByUnitType[unitType] > maxReserves) {
            reservePipsByUnitType[unitType][reservePipsByUnitType[unitType].Count - 1].overflowText.text =
                "+" + (reserveCountByUnitType[unitType] - maxReserves);
        }
    }

    /// <summary>
    /// Adds m.count units to the reserve one by one. While under maxReserves, each unit gets a pip
    /// that slides into the next slot; beyond that, only the last pip's overflow text grows. On
    /// entry the drawn pips must equal min(count, maxReserves), since battlePipCount starts from
    /// the pip list.
    /// </summary>
    public IEnumerator Add(MapUnit m) {
        var unitType = (int) m.type;
        var battlePipCount = reservePipsByUnitType[m.type].Count;

        for (var i = 0; i < m.count; i++) {
            if (battlePipCount < maxReserves) {
                BattlePip battlePip = Utils.Instantiate2D(battlePipPrefab, reserveContainerByUnitType[unitType])
                    .GetComponent<BattlePip>();
                battlePip.GetComponent<Image>().color = GameController.colorByUnitType[m.type];
                RectTransform pipRectTransform = battlePip.gameObject.GetComponent<RectTransform>();
                pipRectTransform.localScale = new Vector2(reserveScale, reserveScale);
                pipRectTransform.anchoredPosition = new Vector2(reserveXOffset, spawnYOffset);

                pipRectTransform.DOAnchorPosY(reserveYSpacing * battlePipCount, 0.4f);
                // The wait is only 0.1s against a 0.4s tween, so several new pips slide up
                // together.
                yield return new WaitForSeconds(0.1f);

                reservePipsByUnitType[m.type].Add(battlePip);
            }
            else {
                yield return new WaitForSeconds(0.1f);
                reservePipsByUnitType[m.type][reservePipsByUnitType[m.type].Count - 1].overflowText.text =
                    "+" + (reserveCountByUnitType[m.type] - maxReserves + 1);
            }

            reserveCountByUnitType[m.type]++;
            battlePipCount++;
        }
    }

    /// <summary>
    /// Removes units from the front of the reserve, shrinking each pip, lowering the count and
    /// laying the column out again after each, so hidden overflow units refill it. The number
    /// removed is fixed at the start as the smaller of m.count and the drawn pips.
    /// </summary>
    public IEnumerator Remove(MapUnit m) {
        var battlePipCount = reservePipsByUnitType[m.type].Count;
        var amountToRemove = Mathf.Min(battlePipCount, m.count);
        for (var i = 0; i < amountToRemove; i++) {
            BattlePip battlePip = reservePipsByUnitType[m.type][0];
            RectTransform pipRectTransform = battlePip.gameObject.GetComponent<RectTransform>();
            pipRectTransform.DOScale(0f, 0.2f);
            yield return new WaitForSeconds(0.2f);
            reservePipsByUnitType[m.type].Remove(battlePip);

            reserveCountByUnitType[m.type]--;
            yield return StartCoroutine(ReplaceReserves(m.type, 1));
        }
    }
}
