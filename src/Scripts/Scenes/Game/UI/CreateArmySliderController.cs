/*
 * Slider for one unit group that adds its change into the panel's shared totalUnitsMoving.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateArmySliderController : MonoBehaviour
{
	public CreateArmyPanelController createArmyPanelController;
	public int startingUnitsOnArea = 0;
	public int startingUnitsToMove = 0;
	public Text unitsOnArea;
	public Text unitsToMove;
	public int previousValue = 0;

	public void OnValueChanged(float v)
	{
		Slider slider = gameObject.GetComponent<Slider>();
		
		int newValue = (int)v;
		// Only the change is added, so several sliders can share one total. For example, going
		// from 2 to 5 adds 3.
		int difference = newValue - previousValue;
		createArmyPanelController.totalUnitsMoving += difference;
		previousValue = newValue;
		
		unitsOnArea.text = (slider.maxValue - slider.value).ToString();
		unitsToMove.text = slider.value.ToString();
		
		MovementPhase mp = (MovementPhase)GameState.currentGameState.phaseLookup[Defines.Phase.Movement];
		// A selected boat movement card applies MovementPhase.boatUnitLimit; otherwise 0 is
		// passed, meaning no limit.
		if(mp.selectedCard != null && mp.selectedCard.subType == Defines.CardSubType.BoatMovement)
		{
			createArmyPanelController.UpdateMovementLimit(MovementPhase.boatUnitLimit);
		}
		else
		{
			createArmyPanelController.UpdateMovementLimit(0);
		}
	}
}
