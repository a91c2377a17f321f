/*
 * Passes a cancel click to the current phase's OnCancel.
 */
using UnityEngine;
using UnityEngine.UI;

public class CancelButtonController : MonoBehaviour
{

	public void OnClick()
	{
		GameState gs = GameState.currentGameState;
		gs.phaseLookup[gs.currentPhase].OnCancel();
		
	}
}
