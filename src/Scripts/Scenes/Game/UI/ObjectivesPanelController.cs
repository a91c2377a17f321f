using UnityEngine;
using UnityEngine.UI;

public class ObjectivesPanelController : MonoBehaviour
{
	public Text victoryConditions;

	public void Show()
	{
		GameState gs = GameState.currentGameState;
		if (victoryConditions != null && gs != null && gs.scenario != null)
		{
			victoryConditions.text = gs.scenario.victoryConditions;
		}
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
