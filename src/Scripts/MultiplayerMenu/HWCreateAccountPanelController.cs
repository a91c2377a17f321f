using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class HWCreateAccountPanelController : MonoBehaviour
{
    private HWMultiplayerManager multiplayerManager;

    public InputField usernameInput;

    public InputField passwordInput;

    public InputField displayNameInput;

    public InputField emailInput;

    public Toggle mailinglistToggle;

    private void Start()
    {
        multiplayerManager = GameObject.Find("LorreDorMP").GetComponent<HWMultiplayerManager>();
    }

    public void Show()
    {
        base.gameObject.GetComponent<Visible>().SetVisible(true);
    }

    public void Hide()
    {
        base.gameObject.GetComponent<Visible>().SetVisible(false);
    }

    public void CreateAccount()
    {
        base.gameObject.GetComponent<CanvasGroup>().interactable = false;
        WWWForm wWWForm = new WWWForm();
        wWWForm.AddField("username", usernameInput.text);
        wWWForm.AddField("password", passwordInput.text);
        wWWForm.AddField("displayname", displayNameInput.text);
        wWWForm.AddField("email", emailInput.text);
        wWWForm.AddField("joinlist", mailinglistToggle.isOn ? 1 : 0);
        StartCoroutine(NetworkController.Send("login/register", wWWForm, CreateAccountCallback));
    }

    public void CreateAccountCallback(LitJson.JsonData jsonResult)
    {
        base.gameObject.GetComponent<CanvasGroup>().interactable = true;
        if ((int)jsonResult["success"] != 1)
        {
            multiplayerManager.ShowError(jsonResult["error"].ToString());
            return;
        }
        NetworkData.id = (int)jsonResult["id"];
        NetworkData.key = jsonResult["key"].ToString();
        Hide();
        multiplayerManager.username = usernameInput.text;
        multiplayerManager.gameListPanel.Show();
    }
}
