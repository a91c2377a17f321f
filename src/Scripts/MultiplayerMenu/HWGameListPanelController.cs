/*
 * Shows the logged-in account's current multiplayer games and opens or cancels a chosen one. Each
 * action posts a form through NetworkController and finishes in a callback that reads the JSON
 * reply, restores interaction and reports failures through HWMultiplayerManager. Opening a game
 * checks its client version, writes the multiplayer fields of the persistent NewGameParams, and
 * then loads the Game scene with progress on the loading panel.
 */
using System.Collections;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class HWGameListPanelController : MonoBehaviour
{
	/// <summary>
	/// Both are found by object name in Start; newGameParams is the NewGameParams object kept
	/// across scene loads.
	/// </summary>
	private HWMultiplayerManager multiplayerManager;
	private NewGameParams newGameParams;

	public Text loggedInAsText;
	public GameObject gameList;
	public GameObject activeGameRowPrefab;
	public GameObject spinner;

	public SaveGameController saveGameController;
	public LoadingController loadingPanel;

	void Start()
	{
		multiplayerManager = GameObject.Find("LorreDorMP").
			GetComponent<HWMultiplayerManager>();
		newGameParams = GameObject.Find(NewGameParams.gameObjectName).GetComponent<NewGameParams>();
	}

	public void Show()
	{
		SetLoggedInAs(multiplayerManager.username);
		FetchActiveGameList();
		
		gameObject.GetComponent<Visible>().SetVisible(true);
	}

	public void Hide()
	{
		gameObject.GetComponent<Visible>().SetVisible(false);
	}

	public void SetLoggedInAs(string username)
	{
		loggedInAsText.text = "Logged in as: " + multiplayerManager.username;
	}

	public void FetchActiveGameList()
	{
		// Interaction stays off and the spinner stays on until the reply reaches
		// FetchActiveGameListCallback.
		gameObject.GetComponent<CanvasGroup>().interactable = false;
		spinner.SetActive(true);

		// Clear the previous list
		foreach (Transform child in gameList.transform) {
			Destroy(child.gameObject);
		}

		var wForm = new WWWForm();
		
		StartCoroutine(NetworkController.Send("games/current", wForm, FetchActiveGameListCallback));
	}

	public void FetchActiveGameListCallback(JsonData jsonResult)
	{
		spinner.SetActive(false);
		gameObject.GetComponent<CanvasGroup>().interactable = true;

		if ((int)jsonResult["success"] != 1)
		{
			multiplayerManager.ShowError(jsonResult["error"].ToString());
			return;
		}

		if (jsonResult["gamelist"] != null)
		{
			JsonData gameList = jsonResult["gamelist"];

			for (int i = 0; i < gameList.Count; i++)
			{
				JsonData game = gameList[i];

				GameObject row = Utils.Instantiate2D(activeGameRowPrefab, this.gameList);

				Transform t = row.transform;

				row.GetComponent<HWActiveGameData>().gameId = (int)game["ID"];

				// NetworkData.id is the account id saved by LoginCallback; a match with
				// CurrentPlayerID means this account has the move.
				bool hasMove = ((int)game["CurrentPlayerID"] == NetworkData.id);
				int state = (int)game["State"];

				t.FindChild("Scenario").GetComponent<Text>().text = Scenario.scenarioList[(int)game["GameTypeID"]];
				t.FindChild("Ranked").GetComponent<Text>().text = ((int)game["Ranked"] == 1) ? "Yes" : "No";

				// Waiting rows show dashes and offer Cancel instead of Play; other rows show the
				// opponent, the turn and whose move it is.
				if (state == 0) // Waiting
				{
					t.FindChild("Opponent").GetComponent<Text>().text = "-";
					t.FindChild("Round").GetComponent<Text>().text = "-";
					t.FindChild("Status").GetComponent<Text>().text = "Waiting";

					t.FindChild("ButtonContainer/PlayButton").gameObject.SetActive(false);
					t.FindChild("ButtonContainer/CancelButton").gameObject.SetActive(true);
				}
				else
				{
					// The slot that is not this account is the opponent: with NetworkData.id 42
					// and Player1ID 42, Player2DisplayName is shown.
					t.FindChild("Opponent").GetComponent<Text>().text = (int)game["Player1ID"] != NetworkData.id
						? game["Player1DisplayName"].ToString()
						: game["Player2DisplayName"].ToString();
					t.FindChild("Round").GetComponent<Text>().text = ((int)game["Turn"]).ToString();
					t.FindChild("Status").GetComponent<Text>().text =
						(hasMove ? "Your Turn" : "Their Turn") + " #" + (int)game["ID"];
					t.FindChild("ButtonContainer/PlayButton").GetComponent<Button>().interactable = hasMove;
				}
			}
		}
	}

	public void PlayGame(int gameId)
	{
		// Turned back on only by an error reply or by the cancel after a version mismatch; on
		// success LoadGameScene hides the panel instead.
		gameObject.GetComponent<CanvasGroup>().interactable = false;

		var wForm = new WWWForm();
		wForm.AddField("gameid", gameId);

		StartCoroutine(NetworkController.Send("games/info", wForm, PlayGameCallback));
	}

	public void PlayGameCallback(JsonData jsonResult)
	{
		if ((int)jsonResult["success"] != 1)
		{
			gameObject.GetComponent<CanvasGroup>().interactable = true;
			multiplayerManager.ShowError(jsonResult["error"].ToString());
			return;
		}

		int gameId = (int)jsonResult["gameid"];

		// ToString followed by int.Parse accepts a version sent as "3" or as 3; a mismatch cancels
		// the game through the silent callback, which refreshes the list.
		if (int.Parse(jsonResult["ClientVersion"].ToString()) != HWMultiplayerManager.clientVersion)
		{
			multiplayerManager.ShowError("Sorry, selected multiplayer game is no longer compatible " +
				"with the latest game update.");

			CancelGame(gameId, CancelGameSilentCallback);
			return;
		}

		Defines.Side side = (Defines.Side) ((int)jsonResult["side"]);
		int scenarioId = int.Parse(jsonResult["GameTypeID"].ToString());

		// JsonData doesn't have a good GetType(), so you can't
		// call SomeType.Deserialize(jsonResult). You need to call .ToString().
		HWTurnData gameData = null;

		// An empty gamedata string leaves mpTurnData null.
		if (jsonResult["gamedata"].ToString().Length > 0)
		{
			gameData = HWTurnData.Deserialize(jsonResult["gamedata"].ToString());
		}

		// All multiplayer fields are written before the load starts, with loadSaveId back at its
		// default of -1.
		newGameParams.loadSaveId = -1;
		newGameParams.isMultiplayer = true;
		newGameParams.mpGameId = gameId;
		newGameParams.mpSide = side;
		newGameParams.mpScenarioId = scenarioId;
		newGameParams.mpTurnData = gameData;

		StartCoroutine(LoadGameScene());
	}

	/// <summary>
	/// Without overrideCallback the reply goes to CancelGameCallback, which reports the cancel; the
	/// silent variant only refreshes the list.
	/// </summary>
	public void CancelGame(int gameId, System.Action<JsonData> overrideCallback = null)
	{
		var wForm = new WWWForm();
		wForm.AddField("gameid", gameId);

		StartCoroutine(NetworkController.Send("games/cancel", wForm,
			(overrideCallback == null ? CancelGameCallback : overrideCallback)));
	}

	public void CancelGameCallback(JsonData jsonResult)
	{
		gameObject.GetComponent<CanvasGroup>().interactable = true;

		if ((int)jsonResult["success"] != 1)
		{
			multiplayerManager.ShowError(jsonResult["error"].ToString());
			return;
		}

		multiplayerManager.ShowInfo("Game Cancelled");
		FetchActiveGameList();
	}

	public void CancelGameSilentCallback(JsonData jsonResult)
	{
		gameObject.GetComponent<CanvasGroup>().interactable = true;

		if ((int)jsonResult["success"] != 1)
		{
			multiplayerManager.ShowError(jsonResult["error"].ToString());
			return;
		}

		FetchActiveGameList();
	}

	public IEnumerator LoadGameScene()
	{
		gameObject.GetComponent<Visible>().SetVisible(false);

		loadingPanel.Init();

		// Waits one frame so the loading panel draws before LoadSceneAsync; the loop then copies
		// progress to the slider each frame.
		yield return null;

		AsyncOperation async = SceneManager.LoadSceneAsync("Game");

		while (!async.isDone)
		{
			loadingPanel.loadingSlider.value = async.progress;
			yield return null;
		}
	}

}
