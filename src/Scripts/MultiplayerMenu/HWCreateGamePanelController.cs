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
        scenarioSouthern.interactable = false;
        if (dlcManager.IsPurchased(DLCManager.dlcSouthernScenario))
        {
            scenarioSouthern.interactable = true;
        }
        base.gameObject.GetComponent<Visible>().SetVisible(true);
    }

    public void Hide()
    {
        base.gameObject.GetComponent<Visible>().SetVisible(false);
    }

    public void CreateGame()
    {
        base.gameObject.GetComponent<CanvasGroup>().interactable = false;
        int num = 0;
        if (scenario1775Short.isOn)
        {
            num = 1;
        }
        if (scenarioQuebec.isOn)
        {
            num = 2;
        }
        if (scenarioSouthern.isOn)
        {
            num = 3;
        }
        WWWForm wWWForm = new WWWForm();
        wWWForm.AddField("gametypeid", num);
        int num2 = (sideAmerican.isOn ? 1 : 0);
        wWWForm.AddField("side", num2);
        StartCoroutine(NetworkController.Send("games/create", wWWForm, CreateGameCallback));
    }

    public void CreateGameCallback(LitJson.JsonData jsonResult)
    {
        base.gameObject.GetComponent<CanvasGroup>().interactable = true;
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
