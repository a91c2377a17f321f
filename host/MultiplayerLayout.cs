/*
 * Builds the multiplayer menu inside the Multiplayer panel: a root that holds the
 * HWMultiplayerManager and seven panels, each starting hidden through its Visible component.
 * Buttons move between panels by chaining listeners that hide one panel and then show the next,
 * while the action buttons call the panel controllers' own methods. The two game-list row prefabs
 * are registered first and then loaded by path. Each row copied from them names itself after its
 * game id through HWGameRow.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static LayoutKit;

// The multiplayer part of the MainMenu scene: LorreDorMP with its manager and the HW panels (log in, new account,
// forgotten password, the player's games, create a game, join a game, the message dialog), inside the Multiplayer panel.
public static class MultiplayerLayout
{
	public static void Build(GameObject multiplayerPanel, DLCManager dlcManager, LoadingController loading)
	{
		// Registers the row builders before the Resources.Load calls below ask for the same two
		// paths.
		RegisterPrefabs();
		GameObject root = Obj("LorreDorMP", multiplayerPanel, true);
		HWMultiplayerManager manager = root.AddComponent<HWMultiplayerManager>();
		HWLoginPanelController login = Hidden<HWLoginPanelController>("HWLoginPanel", root);
		HWCreateAccountPanelController account = Hidden<HWCreateAccountPanelController>("HWCreateAccountPanel", root);
		HWForgotPasswordController forgot = Hidden<HWForgotPasswordController>("HWForgotPasswordPanel", root);
		HWGameListPanelController list = Hidden<HWGameListPanelController>("HWGameListPanel", root);
		HWCreateGamePanelController create = Hidden<HWCreateGamePanelController>("HWCreateGamePanel", root);
		HWJoinGamePanelController join = Hidden<HWJoinGamePanelController>("HWJoinGamePanel", root);
		HWModalErrorController message = Hidden<HWModalErrorController>("HWMessagePanel", root);
		// The manager is given only the login, game list and message panels; the other panels are
		// reached through the buttons wired below.
		manager.loginPanel = login;
		manager.gameListPanel = list;
		manager.modalError = message;

		login.usernameInput = Child<InputField>("LoginUsername", login.gameObject);
		login.passwordInput = Child<InputField>("LoginPassword", login.gameObject);
		login.rememberMeToggle = Child<Toggle>("LoginRememberMe", login.gameObject);
		PressButton("LoginButton", login.gameObject, login.Login);
		// Listeners run in the order they were added, so the login panel hides before the account
		// panel shows; the back buttons below undo each pair the same way.
		PressButton("LoginNewAccountButton", login.gameObject, login.Hide, account.Show);
		PressButton("LoginForgotPasswordButton", login.gameObject, login.Hide, forgot.Show);

		account.usernameInput = Child<InputField>("AccountUsername", account.gameObject);
		account.passwordInput = Child<InputField>("AccountPassword", account.gameObject);
		account.displayNameInput = Child<InputField>("AccountDisplayName", account.gameObject);
		account.emailInput = Child<InputField>("AccountEmail", account.gameObject);
		account.mailinglistToggle = Child<Toggle>("AccountMailingList", account.gameObject);
		PressButton("AccountCreateButton", account.gameObject, account.CreateAccount);
		PressButton("AccountBackButton", account.gameObject, account.Hide, login.Show);

		forgot.usernameInput = Child<InputField>("ForgotUsername", forgot.gameObject);
		PressButton("ForgotSendButton", forgot.gameObject, forgot.ForgotPassword);
		PressButton("ForgotBackButton", forgot.gameObject, forgot.Hide, login.Show);

		list.loadingPanel = loading;
		list.loggedInAsText = Label("ListLoggedInAs", list.gameObject);
		list.gameList = Obj("ListGames", list.gameObject, true);
		list.activeGameRowPrefab = Resources.Load("Prefabs/UI/HWActiveGameRow") as GameObject;
		// A label that starts switched off, unlike the panels, which stay active and are hidden
		// through Visible.
		list.spinner = Spinner("ListSpinner", list.gameObject);
		PressButton("ListCreateGameButton", list.gameObject, list.Hide, create.Show);
		PressButton("ListJoinGameButton", list.gameObject, list.Hide, join.Show);
		PressButton("ListRefreshButton", list.gameObject, list.FetchActiveGameList);

		create.dlcManager = dlcManager;
		ToggleGroup scenarios = create.gameObject.AddComponent<ToggleGroup>();
		create.scenario1775 = Choice("Create1775", create.gameObject, scenarios, true);
		create.scenario1775Short = Choice("Create1775Short", create.gameObject, scenarios, false);
		create.scenarioQuebec = Choice("CreateQuebec", create.gameObject, scenarios, false);
		create.scenarioSouthern = Choice("CreateSouthern", create.gameObject, scenarios, false);
		// A second, separate group for the side, so a game has one scenario and one side on at a
		// time; American starts selected.
		ToggleGroup sides = Obj("CreateSides", create.gameObject, true).AddComponent<ToggleGroup>();
		create.sideAmerican = Choice("CreateAmerican", create.gameObject, sides, true);
		create.sideBritish = Choice("CreateBritish", create.gameObject, sides, false);
		create.ranked = Child<Toggle>("CreateRanked", create.gameObject);
		create.joinPasswordInput = Child<InputField>("CreatePassword", create.gameObject);
		PressButton("CreateButton", create.gameObject, create.CreateGame);
		PressButton("CreateBackButton", create.gameObject, create.Hide, list.Show);

		join.dlcManager = dlcManager;
		join.gameList = Obj("JoinGames", join.gameObject, true);
		join.joinGameRowPrefab = Resources.Load("Prefabs/UI/HWJoinGameRow") as GameObject;
		join.spinner = Spinner("JoinSpinner", join.gameObject);
		PressButton("JoinRefreshButton", join.gameObject, join.FetchJoinGameList);
		PressButton("JoinBackButton", join.gameObject, join.Hide, list.Show);

		message.title = Label("MessageTitle", message.gameObject);
		message.info = Label("MessageText", message.gameObject);
		PressButton("MessageOkButton", message.gameObject, message.Hide);

		// Every panel is active here; whether it is seen is left to its Visible component.
		foreach (Transform panel in root.transform) panel.gameObject.SetActive(true);
	}

	// The rows the game lists instantiate: Scenario, Ranked, Opponent, Round, Status and the buttons in ButtonContainer.
	private static void RegisterPrefabs()
	{
		Engine.RegisterPrefab("Prefabs/UI/HWActiveGameRow", go =>
		{
			// The active-game row: prefix Game, five text parts, and Play and Cancel buttons bound
			// by index to PlayGame and CancelGame.
			HWGameRow row = Row(go, "Game", go.AddComponent<HWActiveGameData>(), "Scenario", "Ranked", "Opponent", "Round", "Status");
			GameObject buttons = Part("ButtonContainer", go);
			row.buttons = new[] { Part("PlayButton", buttons).AddComponent<Button>(), Part("CancelButton", buttons).AddComponent<Button>() };
			row.methods = new[] { "PlayGame", "CancelGame" };
			// Turned off in the prefab itself, so each copy starts without its Cancel button.
			row.buttons[1].gameObject.SetActive(false);
		});
		Engine.RegisterPrefab("Prefabs/UI/HWJoinGameRow", go =>
		{
			HWGameRow row = Row(go, "OpenGame", go.AddComponent<HWJoinGameData>(), "Scenario", "Opponent");
			row.buttons = new[] { Part("JoinButton", Part("ButtonContainer", go)).AddComponent<Button>() };
			row.methods = new[] { "JoinGame" };
		});
	}

	/// <summary>
	/// Gives the prefab root a RectTransform and the Text that HWGameRow.Start fills with the id.
	/// It then adds the row component with its prefix and data, and one Text part for each name.
	/// </summary>
	private static HWGameRow Row(GameObject go, string prefix, MonoBehaviour data, params string[] texts)
	{
		go.AddComponent<RectTransform>();
		go.AddComponent<Text>();
		HWGameRow row = go.AddComponent<HWGameRow>();
		row.prefix = prefix;
		row.data = data;
		foreach (string text in texts) Part(text, go).AddComponent<Text>();
		return row;
	}

	/// <summary>
	/// Adds each call as a listener in the order given, so a click runs them in that order.
	/// </summary>
	private static Button PressButton(string name, GameObject panel, params UnityAction[] calls)
	{
		Button button = Child<Button>(name, panel);
		foreach (UnityAction call in calls) button.onClick.AddListener(call);
		return button;
	}

	private static Toggle Choice(string name, GameObject panel, ToggleGroup group, bool isOn)
	{
		Toggle toggle = Child<Toggle>(name, panel);
		toggle.isOn = isOn;
		toggle.group = group;
		return toggle;
	}

	private static GameObject Spinner(string name, GameObject panel)
	{
		GameObject spinner = Label(name, panel, "Loading...").gameObject;
		spinner.SetActive(false);
		return spinner;
	}
}

// A row of the game lists as its prefab wires it: each button calls the row's method of the same index. When it
// starts, the row takes the name <prefix><game id> and shows the id, so that a typed command can tell the rows apart.
public class HWGameRow : MonoBehaviour
{
	/// <summary>
	/// The game data component on the same object; Start reads its gameId as HWActiveGameData or
	/// HWJoinGameData.
	/// </summary>
	public MonoBehaviour data;
	public Button[] buttons;
	/// <summary>
	/// Method names on data, one per button at the same index; the list needs at least as many
	/// entries as buttons.
	/// </summary>
	public string[] methods;
	public string prefix;

	private void Awake()
	{
		for (int i = 0; i < buttons.Length; i++)
		{
			// Binds by name to a parameterless void method on data; a name that does not match
			// throws when the row wakes. Each copy does this in its own Awake because listeners
			// added with AddListener are not copied by Instantiate.
			buttons[i].onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), data, methods[i]));
		}
	}

	/// <summary>
	/// Runs in Start rather than Awake, so a gameId set on the copy right after Instantiate is
	/// already there. For example, prefix Game and id 42 give the name Game42 and the text #42.
	/// </summary>
	private void Start()
	{
		// Any data that is not HWActiveGameData is cast to HWJoinGameData.
		int id = data is HWActiveGameData ? ((HWActiveGameData)data).gameId : ((HWJoinGameData)data).gameId;
		name = prefix + id;
		GetComponent<Text>().text = "#" + id;
	}
}
