/*
 * Button for one side's unit type in battle, coloured by that unit type.
 */
using UnityEngine;
using UnityEngine.UI;

public class HitSelectorIconController : MonoBehaviour
{
	public Image buttonImage;

	Defines.Side side;
	Defines.UnitType unitType;

	public void Init(Defines.Side side, Defines.UnitType unitType)
	{
		this.side = side;
		this.unitType = unitType;

		buttonImage.color = GameController.colorByUnitType[unitType];
	}

	public void OnClick()
	{
		// The Battle phase handler is cast to BattlePhase to get OnBattleUnitClick, whichever
		// phase is current.
		BattlePhase phase = (BattlePhase)GameState.currentGameState.phaseLookup[Defines.Phase.Battle];
		phase.OnBattleUnitClick(side, unitType);
	}
}
