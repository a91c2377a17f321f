using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// What a human player's turn needs of the Game scene: the Cancel button's click, and copies of the army panel
// rows and the battle panel's icons named after what they stand for, so a command can reach each one.
public static partial class GameLayout
{
	private static void BuildHumanTurnParts(GameController gc)
	{
		gc.cancelButton.GetComponent<Button>().onClick.AddListener(gc.cancelButton.GetComponent<CancelButtonController>().OnClick);
	}
}

// Names a copy of a prefab once the scripts have set it up: an army panel slider "<unit type>Slider"
// (e.g. ContinentalArmySlider), a hit selector icon "Hit<unit type>", a battle selector icon "Battle<map area>",
// a status effect after its name (e.g. FreeAttackRoll). The icons' buttons call their controller's OnClick, and
// a status effect's button shows and hides its help panel, as the prefabs' On Click lists do.
public class CopyNamer : MonoBehaviour
{
	private void Awake()
	{
		HitSelectorIconController hit = GetComponent<HitSelectorIconController>();
		if (hit != null) GetComponent<Button>().onClick.AddListener(hit.OnClick);
		BattleSelectorIconController battle = GetComponent<BattleSelectorIconController>();
		if (battle != null) GetComponent<Button>().onClick.AddListener(battle.OnClick);
		StatusEffectController effect = GetComponent<StatusEffectController>();
		if (effect != null) GetComponent<Button>().onClick.AddListener(() => effect.helpPanel.SetActive(!effect.helpPanel.activeSelf));
	}

	private void Start()
	{
		Slider slider = GetComponent<CreateArmySliderController>() != null ? GetComponent<Slider>() : null;
		if (slider != null)
		{
			foreach (KeyValuePair<Defines.UnitType, Slider> row in GameController.armyCreateSliderLookup)
			{
				if (row.Value == slider) name = row.Key + "Slider";
			}
		}
		HitSelectorIconController hit = GetComponent<HitSelectorIconController>();
		if (hit != null) name = "Hit" + Field(hit, "unitType");
		BattleSelectorIconController battle = GetComponent<BattleSelectorIconController>();
		if (battle != null) name = "Battle" + ((MapArea)Field(battle, "battleMapArea")).name;
		StatusEffectController effect = GetComponent<StatusEffectController>();
		if (effect != null) name = effect.nameText.text.Replace(" ", "");
	}

	private static object Field(object target, string field)
	{
		return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
	}
}
