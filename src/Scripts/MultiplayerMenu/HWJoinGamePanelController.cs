/*
 * Lists open multiplayer games from the server and joins one on request. Show fetches the list,
 * the callback builds one row per game, and JoinGame posts the choice. On success the panel hands
 * over to HWMultiplayerManager's game-list panel. Interaction on the panel's CanvasGroup is
 * disabled during each request and restored in its callback.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class HWJoinGamePanelController : MonoBehaviour
{
	private HWMultiplayerManager multiplayerManager;
	public DLCManager dlcManager;

	public GameObject gameList;
	public GameObject joinGameRowPrefab;
	public GameObject spinner;

	void Start()
	{
		multiplayerManager = GameObject.Find("LorreDorMP").GetComponent<HWMultiplayerManager>();
	}

	public void Show()
	{
		FetchJoinGameList();

		gameObject.GetComponent<Visible>().SetVisible(true);
	}

	public void Hide()
	{
		gameObject.GetComponent<Visible>().SetVisible(false);
	}

	public void FetchJoinGameList()
	{
		gameObject.GetComponent<CanvasGroup>().interactable = false;
		spinner.SetActive(true);

		// Clear the previous list
		foreach (Transform child in gameList.transform) {
			Destroy(child.gameObject);
		}

		var wForm = new WWWForm();
		
		StartCoroutine(NetworkController.Send("games/open", wForm, FetchJoinGameListCallback));
	}

	public void FetchJoinGameListCallback(JsonData jsonResult)
	{
		spinner.SetActive(false);
		gameObject.GetComponent<CanvasGroup>().interactable = true;

		if ((int)jsonResult["success"] != 1)
		{
			multiplayerManager.ShowError(jsonResult["error"].ToString());
			return;
		}

		// The purchase is checked once per reply rather than once per row.
		bool southernDLC = false;
		if (dlcManager.IsPurchased(DLCManager.dlcSouthernScenario)) {
			southernDLC = true;
		}
		
		JsonData gameList = jsonResult["gamelist"];

		for (int i = 0; i < gameList.Count; i++)
		{
			JsonData game = gameList[i];

			GameObject row = Utils.Instantiate2D(joinGameRowPrefab, this.gameList);

			Transform t = row.transform;

			// The row keeps the game id and Player 1's side for the join request.
			row.GetComponent<HWJoinGameData>().gameId = (int)game["ID"];
			row.GetComponent<HWJoinGameData>().opponentSide = (int)game["Player1Side"];
			
			int scenario = (int)game["GameTypeID"];

			t.FindChild("Scenario").GetComponent<Text>().text = Scenario.scenarioList[scenario];
			t.FindChild("Opponent").GetComponent<Text>().text = game["Player1DisplayName"].ToString();

			if ( (!southernDLC) && (scenario == 3) ) { // Scenario 3 is Southern 
				// Set the Join Button to non-interactible if we don't have the DLC
				t.FindChild("ButtonContainer/JoinButton").GetComponent<Button>().interactable = false;
			}
		}
	}

	public void JoinGame(int gameId, int opponentSide)
	{
		gameObject.GetComponent<CanvasGroup>().interactable = false;

		var wForm = new WWWForm();
		wForm.AddField("gameid", gameId);
		// The joiner takes the other side: opponentSide 1 gives 0, and any other value gives 1.
		// startside is 0 or 1, because Random.Range's int maximum is exclusive.
		wForm.AddField("side", (opponentSide == 1) ? 0 : 1);
		wForm.AddField("startside", Random.Range(0, 2));

		StartCoroutine(NetworkController.Send("games/join", wForm, JoinGameCallback));
	}

	public void JoinGameCallback(JsonData jsonResult)
	{
		gameObject.GetComponent<CanvasGroup>().interactable = true;

		if ((int)jsonResult["success"] != 1)
		{
			multiplayerManager.ShowError(jsonResult["error"].ToString());
			return;
		}

		// Success closes this panel and opens the game list, whose Show fetches the account's
		// current games.
		Hide();
		multiplayerManager.ShowInfo("Game Joined Successfully!");
		multiplayerManager.gameListPanel.Show();
	}

}
