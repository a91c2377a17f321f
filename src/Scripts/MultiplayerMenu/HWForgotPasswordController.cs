/*
 * Requests a password reset. ForgotPassword locks the panel and posts the username to
 * login/forgotten. The callback unlocks it, then shows the server's error, or shows its message
 * and returns to the login panel.
 */
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HWForgotPasswordController : MonoBehaviour
{
    private HWMultiplayerManager multiplayerManager;

    public InputField usernameInput;

    private EventSystem system;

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

    public void ForgotPassword()
    {
        gameObject.GetComponent<CanvasGroup>().interactable = false;
        WWWForm wForm = new WWWForm();
        wForm.AddField("username", usernameInput.text);
        StartCoroutine(NetworkController.Send("login/forgotten", wForm, ForgotPasswordCallback));
    }

    public void ForgotPasswordCallback(JsonData jsonResult)
    {
        // The panel is unlocked before the result is checked, so a failed request leaves the form
        // usable for another try.
        gameObject.GetComponent<CanvasGroup>().interactable = true;
        if ((int)jsonResult["success"] != 1)
        {
            multiplayerManager.ShowError(jsonResult["error"].ToString());
            return;
        }
        multiplayerManager.ShowInfo(jsonResult["msg"].ToString());
        Hide();
        multiplayerManager.loginPanel.Show();
    }
}
