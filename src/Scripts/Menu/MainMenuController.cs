/*
 * Routes main-menu buttons to the other menu panels, the game manual and application exit. Each
 * panel method calls that panel's Init first, then hides this panel and shows the target through
 * Visible, so the target is refreshed before it appears. Sub-panels come back by reshowing this
 * panel from their own Cancel. The manual is shown through a UniWebView rather than by a panel
 * swap.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenuController : MonoBehaviour
{
	public CanvasScaler canvasScaler;

	public GameObject settingsPanel;
	public GameObject mobileSettingsPanel;
	public GameObject loadGamePanel;
	public GameObject newGamePanel;
	public GameObject multiplayerPanel;
	public GameObject gameManual;
	public GameObject creditsPanel;

	public RectTransform mainMenuPanelRectTransform;

	public GameObject exitButton;

	// Web views for the game manual
	public GameObject desktopBrowser;
	public GameObject mobileBrowser;

	public void Awake()
	{
		// Awake runs before any Start in the scene, so the GameState flag is set while the menu is
		// still initialising.
		GameState.mainMenuSceneLoaded = true;
	}

	public void Start()
	{
		gameObject.GetComponent<Visible>().SetVisible(true);
	}

	public void Hide()
	{
		gameObject.GetComponent<Visible>().SetVisible(false);
	}

	public void NewGame()
	{
		newGamePanel.GetComponent<NewGameMenuController>().Init();

		gameObject.GetComponent<Visible>().SetVisible(false);
		newGamePanel.GetComponent<Visible>().SetVisible(true);
	}

	public void LoadGame()
	{
		loadGamePanel.GetComponent<LoadGameMenuController>().Init();

		gameObject.GetComponent<Visible>().SetVisible(false);
		loadGamePanel.GetComponent<Visible>().SetVisible(true);
	}

	public void Settings()
	{
		mobileSettingsPanel.GetComponent<SettingsMenuController>().Init();

		gameObject.GetComponent<Visible>().SetVisible(false);
		mobileSettingsPanel.GetComponent<Visible>().SetVisible(true);
	}

	public void Multiplayer()
	{
		multiplayerPanel.GetComponent<MultiplayerMenuController>().Init();
		
		gameObject.GetComponent<Visible>().SetVisible(false);
		multiplayerPanel.GetComponent<Visible>().SetVisible(true);
	}

	public void ShowGameManual()
	{
		// The objects are activated before the UniWebView is loaded and shown; HideGameManual
		// hides the view first and deactivates them afterwards.
		mobileBrowser.SetActive(true);
		gameManual.SetActive(true);

		// Configure the WebView
		UniWebView webView = mobileBrowser.GetComponent<UniWebView>();
		webView.url = "file:///android_asset/manual/index.html";
		webView.Load();
		webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
	}

	public void HideGameManual()
	{
		UniWebView webView = mobileBrowser.GetComponent<UniWebView> ();
		webView.Hide (false, UniWebViewTransitionEdge.None, 0.4f, null);
		mobileBrowser.SetActive(false);
		gameManual.SetActive (false);
	}

	public void Credits()
	{
		creditsPanel.GetComponent<CreditsController>().Init();

		gameObject.GetComponent<Visible>().SetVisible(false);
		creditsPanel.GetComponent<Visible>().SetVisible(true);
	}

    public void ExitGame()
    {
        //quit
        Application.Quit();
    }

}
