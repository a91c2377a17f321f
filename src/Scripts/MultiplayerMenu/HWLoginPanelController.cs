/*
 * Handles multiplayer login and password-reminder requests. Show prefills the fields from
 * PlayerPrefs, and Login posts the credentials. A successful reply stores the account id and key
 * in NetworkData, records the username on HWMultiplayerManager and opens the game-list panel.
 * Failed replies go to the shared modal.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class HWLoginPanelController : MonoBehaviour
{
	private HWMultiplayerManager multiplayerManager;

	public InputField usernameInput;
	public InputField passwordInput;
	public Toggle rememberMeToggle;

	void Start()
	{
		multiplayerManager = GameObject.Find("LorreDorMP").
			GetComponent<HWMultiplayerManager>();
	}

	public void Show()
	{
		gameObject.GetComponent<Visible>().SetVisible(true);

		// Keys missing from PlayerPrefs leave the fields as they are.
		if (PlayerPrefs.HasKey("LorreDorMP_username")) {
			usernameInput.text = PlayerPrefs.GetString("LorreDorMP_username");
		}
		if (PlayerPrefs.HasKey("LorreDorMP_password")) {
			passwordInput.text = PlayerPrefs.GetString("LorreDorMP_password");
		}
	}

	public void Hide()
	{
		gameObject.GetComponent<Visible>().SetVisible(false);
	}

	public void Login()
	{
		gameObject.GetComponent<CanvasGroup>().interactable = false;

		// With the toggle on, only the username is kept for Show; the stored password is blanked
		// in both branches.
		if (rememberMeToggle.isOn) {
			PlayerPrefs.SetString ("LorreDorMP_username", usernameInput.text);
			PlayerPrefs.SetString ("LorreDorMP_password", string.Empty);
		} else {
			PlayerPrefs.SetString ("LorreDorMP_username", string.Empty);
			PlayerPrefs.SetString ("LorreDorMP_password", string.Empty);
		}

		var wForm = new WWWForm();
		wForm.AddField("username", usernameInput.text);
		wForm.AddField("password", passwordInput.text);

		StartCoroutine(NetworkController.Send("login", wForm, LoginCallback));
	}

	public void LoginCallback(JsonData jsonResult)
	{
		gameObject.GetComponent<CanvasGroup>().interactable = true;

		if ((int)jsonResult["success"] != 1)
		{
			multiplayerManager.ShowError(jsonResult["error"].ToString());
			return;
		}

		// HWGameListPanelController compares against this id to find this account's turn and
		// opponent.
		NetworkData.id = (int)jsonResult["id"];
		NetworkData.key = jsonResult["key"].ToString();

		Hide();
		// Set before the game list is shown so that its Show can print the logged-in name.
		multiplayerManager.username = usernameInput.text;
		multiplayerManager.gameListPanel.Show();
	}

	public void ForgotPassword()
	{
		gameObject.GetComponent<CanvasGroup>().interactable = false;

		var wForm = new WWWForm();
		wForm.AddField("username", usernameInput.text);

		StartCoroutine(NetworkController.Send("login/forgotten", wForm, ForgotPasswordCallback));
	}

	public void ForgotPasswordCallback(JsonData jsonResult)
	{
		gameObject.GetComponent<CanvasGroup>().interactable = true;

		if ((int)jsonResult["success"] != 1)
		{
			multiplayerManager.ShowError(jsonResult["error"].ToString());
			return;
		}

		multiplayerManager.ShowInfo(jsonResult["msg"].ToString());
	}

}
