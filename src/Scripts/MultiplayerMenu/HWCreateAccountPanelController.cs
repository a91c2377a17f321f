/*
 * Registers a multiplayer account. CreateAccount posts the form fields to the login/register
 * endpoint. The callback either shows the server's error, or stores the returned id and key,
 * remembers the username and moves on to the game list.
 */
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
        gameObject.GetComponent<Visible>().SetVisible(true);
    }

    public void Hide()
    {
        gameObject.GetComponent<Visible>().SetVisible(false);
    }

    public void CreateAccount()
    {
        // Locks the panel while the request runs so it cannot be submitted twice. The callback
        // unlocks it whatever the outcome.
        gameObject.GetComponent<CanvasGroup>().interactable = false;
        WWWForm wForm = new WWWForm();
        wForm.AddField("username", usernameInput.text);
        wForm.AddField("password", passwordInput.text);
        wForm.AddField("displayname", displayNameInput.text);
        wForm.AddField("email", emailInput.text);
        // The mailing-list toggle is sent as 1 when on and 0 when off.
        wForm.AddField("joinlist", mailinglistToggle.isOn ? 1 : 0);
        StartCoroutine(NetworkController.Send("login/register", wForm, CreateAccountCallback));
    }

    public void CreateAccountCallback(JsonData jsonResult)
    {
        gameObject.GetComponent<CanvasGroup>().interactable = true;
        if ((int)jsonResult["success"] != 1)
        {
            multiplayerManager.ShowError(jsonResult["error"].ToString());
            return;
        }
        // The id and key are kept in static NetworkData fields, which outlive this panel.
        NetworkData.id = (int)jsonResult["id"];
        NetworkData.key = jsonResult["key"].ToString();
        Hide();
        multiplayerManager.username = usernameInput.text;
        multiplayerManager.gameListPanel.Show();
    }
}
