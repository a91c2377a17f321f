/*
 * Shows a scenario's name, history and victory text in one panel. Closing the panel hides it and
 * then ends the current game round through GameState.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScenarioInfoPanelController : MonoBehaviour
{
    public Text scenarioName;

    public Text history;

    public Text victoryConditions;

    public void Show(string scenarioName, string history, string victoryConditions)
    {
        this.scenarioName.text = scenarioName;
        this.history.text = history;
        this.victoryConditions.text = victoryConditions;
        gameObject.GetComponent<Visible>().SetVisible(true);
    }

    public void OnClose()
    {
        gameObject.GetComponent<Visible>().SetVisible(false);
        GameState.currentGameState.EndGameRound();
    }
}
