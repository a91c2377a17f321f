/*
 * Ends the current phase when its button is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndPhaseButtonController : MonoBehaviour
{
	
	public void EndPhase()
	{
		GameState gs = GameState.currentGameState;

		// The button is disabled before EndPhase runs, so turning it back on is left to later
		// code.
		gs.gc.endPhaseButton.interactable = false;
		gs.phaseLookup[gs.currentPhase].EndPhase();
	}
}
