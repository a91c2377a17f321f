/*
 * Entry point of the multiplayer menu: Init opens the login panel, and ShowError and ShowInfo
 * share one modal, changing only its title.
 */
using UnityEngine;

public class HWMultiplayerManager : MonoBehaviour
{
    public HWLoginPanelController loginPanel;
    public HWModalErrorController modalError;
    public HWGameListPanelController gameListPanel;

    public static int clientId = 1;
	/// <summary>
	/// Compared against each game's ClientVersion when a game is opened from the list.
	/// </summary>
	public static int clientVersion = 3;
    public string username;

    public void Init()
    {
        loginPanel.Show();
    }

    public void ShowError(string errorMessage)
    {
        modalError.SetTitle("Error");
        modalError.SetInfo(errorMessage);
        modalError.Show();
    }

    public void ShowInfo(string infoMessage)
    {
        modalError.SetTitle("Information");
        modalError.SetInfo(infoMessage);
        modalError.Show();
    }
}
