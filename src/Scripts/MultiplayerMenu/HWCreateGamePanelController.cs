/*
 * Creates a multiplayer game. Show offers the southern scenario only when its DLC is owned.
 * CreateGame locks the panel and posts a game type and side to games/create. The callback unlocks
 * the panel and shows either the error, or a success message followed by the game list.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class HWCreateGamePanelController : MonoBehaviour
{
    private HWMultiplayerManager multiplayerManager;

    public DLCManager dlcManager;

    public Toggle scenario1775;

    public Toggle scenario1775Short;

    public Toggle scenarioQuebec;

    public Toggle scenarioSouthern;

    public Toggle sideAmerican;

    public Toggle sideBritish;

    public Toggle ranked;

    public InputField joinPasswordInput;

    private void Start()
    {
        multiplayerManager = GameObject.Find("LorreDorMP").GetComponent<HWMultiplayerManager>();
    }

    public void Show()
    {
        // The toggle is disabled first, so it stays off unless the purchase check passes.
        scenarioSouthern.interactable = false;
        if (dlcManager.IsPurchased(DLCManager.dlcSouthernScenario))
        {
            scenarioSouthern.interactable = true;
        }
        gameObject.GetComponent<Visible>().SetVisible(true);
    }

    public void Hide()
    {
        gameObject.GetComponent<Visible>().SetVisible(false);
    }

    public void CreateGame()
    {
        gameObject.GetComponent<CanvasGroup>().interactable = false;
        // Later checks override earlier ones. The type is 0 when none of the three toggles is on,
        // 1 for the short 1775 scenario, 2 for Quebec and 3 for southern. With Quebec and southern
        // both on, 3 is sent.
        int gameTypeId = 0;
        if (scenario1775Short.isOn)
        {
            gameTypeId = 1;
        }
        if (scenarioQuebec.isOn)
        {
            gameTypeId = 2;
        }
        if (scenarioSouthern.isOn)
        {
            gameTypeId = 3;
        }
        WWWForm wForm = new WWWForm();
        wForm.AddField("gametypeid", gameTypeId);
        // Side is 1 when the American toggle is on and 0 otherwise.
        wForm.AddField("side", sideAmerican.isOn ? 1 : 0);
        StartCoroutine(NetworkController.Send("games/create", wForm, CreateGameCallback));
    }

    public void CreateGameCallback(JsonData jsonResult)
    {
        gameObject.GetComponent<CanvasGroup>().interactable = true;
        if ((int)jsonResult["success"] != 1)
        {
            multiplayerManager.ShowError(jsonResult["error"].ToString());
            return;
        }
        Hide();
        multiplayerManager.ShowInfo("Game Created Successfully!");
        multiplayerManager.gameListPanel.Show();
    }
}
