/*
 * Fills the panel with the current scenario's victory conditions when shown, and hides it by
 * deactivating its object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectivesPanelController : MonoBehaviour
{
	public Text victoryConditions;

	public void Show()
	{
		victoryConditions.text = GameState.currentGameState.scenario.victoryConditions;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
