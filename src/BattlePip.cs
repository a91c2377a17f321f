/*
 * Shows one die face in the battle panel. It starts on the command-decision sprite; ShowSide
 * stores the rolled unit type and face, overrides the sprite and scales the pip to full size, and
 * the getters report those stored values.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

public class BattlePip : MonoBehaviour {
    public Sprite[] diceSideSprites;
    public Image icon;
    public Text overflowText;

    private Defines.UnitType unitType;
    private Defines.DiceSide diceSide;
    private bool isShowingSide;

    void Start() {
        icon.sprite = diceSideSprites[(int)Defines.DiceSide.CommandDecision];
        overflowText.text = string.Empty;
    }

    public IEnumerator ShowSide(Defines.UnitType unitType, Defines.DiceSide diceSide) {
        this.diceSide = diceSide;
        this.unitType = unitType;
        // Setting overrideSprite leaves the base sprite assigned in Start untouched underneath.
        icon.overrideSprite = diceSideSprites[(int)diceSide];
        isShowingSide = true;

        gameObject.GetComponent<RectTransform>().DOScale(1, 0.2f);
        // The wait matches the 0.2 second tween, so callers resume once the scale-up ends.
        yield return new WaitForSeconds(0.2f);
    }

    public bool IsShowingSide() {
        return isShowingSide;
    }

    public Defines.UnitType GetUnitType() {
        return unitType;
    }

    public Defines.DiceSide GetDiceSide() {
        return diceSide;
    }
}
