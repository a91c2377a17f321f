/*
 * Enables the create-army button according to the shared totalUnitsMoving count and an optional
 * unit limit.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateArmyPanelController : MonoBehaviour
{
	public Text mapAreaText;
	public GameObject factionPanelContainer;
	public Text specialText;
	public Button createButton;
	public int totalUnitsMoving = 0;

	public void OnCreateClick()
	{
		GameState.currentGameState.phaseLookup[GameState.currentGameState.currentPhase].CreateArmy();
	}

	/// <summary>
	/// A limit of 0 means no limit: the button is enabled when totalUnitsMoving is above zero.
	/// Otherwise it must lie between 1 and limit; with limit 3 and 4 moving, the text reads "Unit
	/// Limit: 4 / 3" and the button is disabled.
	/// </summary>
	public void UpdateMovementLimit(int limit)
	{
		if(limit == 0)
		{
			if(totalUnitsMoving <= 0)
			{
				createButton.interactable = false;
			}
			else
			{
				createButton.interactable = true;
			}
			specialText.text = string.Empty;
		}
		else
		{
			specialText.text = "Unit Limit: " + totalUnitsMoving + " / " + limit;
			if(totalUnitsMoving > limit || totalUnitsMoving <= 0)
			{
				createButton.interactable = false;
			}
			else
			{
				createButton.interactable = true;
			}
		}
	}
}
