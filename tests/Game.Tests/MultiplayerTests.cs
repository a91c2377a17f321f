/*
 * Tests multiplayer against a separate server process that ServerFixture starts once for the test
 * class, on a free loopback port, with its URL exported in GAME_SERVER_URL. The game client is
 * driven through HostSession, while the other players are played by posting forms straight to the
 * server with HttpClient (Post, Other, Create, Join). NetworkData.id and key are static and are
 * shared by both paths. The constructor resets them before each test, Me reads them once a session
 * has logged in, and Play sets them to switch accounts. Tests that run over several turns hand a
 * game between accounts by closing one session and opening another with Play, then compare the
 * board text across the two.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

// The server stand-in on a free loopback port for the multiplayer tests; the game points at it through GAME_SERVER_URL.
public class ServerFixture : IDisposable
{
	/// <summary>
	/// Killed and disposed in Dispose, once the test class is done.
	/// </summary>
	private readonly Process server;
	public readonly string url;

	public ServerFixture()
	{
		// Port 0 lets the OS pick a free port; the listener is stopped right away so the server
		// can bind that port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		// The server is built beside the tests: stubs/Server/bin/<configuration>/<framework>/.
		string dll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "Game.Tests"), Path.Combine("stubs", "Server")), "Server.dll");
		// DOTNET_HOST_PATH points at the dotnet executable when run under dotnet test; otherwise
		// "dotnet" is looked up on PATH. Standard output is redirected so the readiness check
		// below can read it.
		ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true };
		start.ArgumentList.Add(dll);
		start.ArgumentList.Add("--port");
		start.ArgumentList.Add(port.ToString());
		server = Process.Start(start);
		ManualResetEventSlim listening = new ManualResetEventSlim();
		// Any first line the server prints counts as the signal that it is listening.
		server.OutputDataReceived += (sender, line) => listening.Set();
		server.BeginOutputReadLine();
		Assert.True(listening.Wait(TimeSpan.FromSeconds(30)), "the server stand-in did not start");
		url = "http://127.0.0.1:" + port + "/";
		// Set for the whole test process, so every HostSession opened later reaches this server.
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
	}

	public void Dispose()
	{
		// Cleared before the kill so that nothing later in the process picks up a dead URL.
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		server.Kill();
		server.Dispose();
	}
}

public class MultiplayerTests : IClassFixture<ServerFixture>
{
	/// <summary>
	/// Shared by all tests, since the calls only differ by URL and form.
	/// </summary>
	private static readonly HttpClient client = new HttpClient();
	private readonly ServerFixture server;

	public MultiplayerTests(ServerFixture server)
	{
		this.server = server;
		// xUnit builds a new instance for each test, so every test starts logged out on the client
		// side.
		NetworkData.id = -1;
		NetworkData.key = "";
	}

	// What another player's client sends: a form post with that player's id and key.
	private JsonElement Post(string path, params object[] nameValues)
	{
		// clientversion goes in first; a later pair with the same name replaces it through the
		// indexer, which is how Create posts an older version.
		Dictionary<string, string> form = new Dictionary<string, string> { { "clientversion", HWMultiplayerManager.clientVersion.ToString() } };
		// nameValues must alternate name and value, so it has an even length; each value is sent
		// as its ToString.
		for (int i = 0; i < nameValues.Length; i += 2) form[nameValues[i].ToString()] = nameValues[i + 1].ToString();
		// Blocks on the call; the body is parsed as JSON whatever the status code.
		HttpResponseMessage response = client.PostAsync(server.url + path, new FormUrlEncodedContent(form)).Result;
		return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
	}

	private object[] Other(string name)
	{
		JsonElement account = Post("login/register", "username", name, "password", "pw", "displayname", name + " D");
		// Returns the credentials already in Post's name/value form, so callers can concatenate
		// more pairs onto them.
		return new object[] { "userid", account.GetProperty("id").GetInt32(), "key", account.GetProperty("key").GetString() };
	}

	private int Create(object[] player, int scenario, int side, int versionsBehind = 0)
	{
		// With versionsBehind 1, the game is posted as made by clientVersion minus 1, which
		// overrides the default Post adds. As the list checks show, gametypeid 0 is 1775, 1 is
		// 1775 (Short), 2 is Siege of Quebec and 3 is Southern Theatre.
		return Post("games/create", player.Concat(new object[] { "gametypeid", scenario, "side", side, "clientversion", HWMultiplayerManager.clientVersion - versionsBehind }).ToArray()).GetProperty("gameid").GetInt32();
	}

	private void Join(object[] player, int gameId, int startSide)
	{
		Post("games/join", player.Concat(new object[] { "gameid", gameId, "startside", startSide }).ToArray());
	}

	private static object[] Me()
	{
		// Holds the session's own account only after a login; before that it is the -1 and "" that
		// the constructor set.
		return new object[] { "userid", NetworkData.id, "key", NetworkData.key };
	}

	// Opens the Multiplayer panel and makes a new account there: the player is logged in and sees the game list.
	private static void Register(HostSession host, string name)
	{
		host.Do("press MainMenu Multiplayer");
		host.Do("press LoginNewAccountButton");
		host.Do("set AccountUsername " + name);
		host.Do("set AccountPassword secret");
		host.Do("set AccountDisplayName " + name + " D");
		host.Do("press AccountCreateButton");
	}

	[Fact]
	public void CreateAccount()
	{
		using HostSession host = new HostSession();
		host.Do("press MainMenu Multiplayer");
		// Before any login the panel offers only Login and ForgotPassword.
		Assert.Contains("HWLoginPanel buttons: Login, ForgotPassword\n", host.Show().Replace("\r", ""));
		Register(host, "ann");
		string screen = host.Show();
		Assert.Contains("ListLoggedInAs: Logged in as: ann", screen);
		Assert.DoesNotContain("HWLoginPanel", screen);
		// A successful account creation stores the new account's id in the static NetworkData.
		Assert.NotEqual(-1, NetworkData.id);
	}

	[Fact]
	public void LogInRemembersTheFieldsAndAWrongPasswordShowsTheError()
	{
		string dataDir;
		using (HostSession host = new HostSession())
		{
			dataDir = host.dataDir;
			Register(host, "bea");
		}
		// The id outlives the disposed session; resetting it makes the next session start logged
		// out.
		NetworkData.id = -1;
		using (HostSession host = new HostSession(dataDir))
		{
			host.Do("press MainMenu Multiplayer");
			host.Do("set LoginUsername bea");
			host.Do("set LoginPassword wrong");
			host.Do("press LoginButton");
			string screen = host.Show();
			Assert.Contains("MessageTitle: Error", screen);
			Assert.Contains("MessageText: Invalid username or password.", screen);
			host.Do("press MessageOkButton");
			host.Do("set LoginPassword secret");
			// Remember-me is what makes the third session show the username already filled in.
			host.Do("set LoginRememberMe on");
			host.Do("press LoginButton");
			Assert.Contains("Logged in as: bea", host.Show());
		}
		NetworkData.id = -1;
		using (HostSession host = new HostSession(dataDir))
		{
			host.Do("press MainMenu Multiplayer");
			string screen = host.Show();
			Assert.Contains("LoginUsername: \"bea\"", screen);
			// The password is not kept on the machine.
			Assert.Contains("LoginPassword: \"\"", screen);
			// The player's prefs file in dataDir must not hold the password in any form.
			Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(dataDir, "PlayerPrefs.txt")));
		}
	}

	[Fact]
	public void ForgottenPasswordShowsTheServersMessage()
	{
		// The account must exist on the server before a reminder can be asked for.
		Other("cid");
		using HostSession host = new HostSession();
		host.Do("press MainMenu Multiplayer");
		host.Do("press LoginForgotPasswordButton");
		host.Do("set ForgotUsername cid");
		host.Do("press ForgotSendButton");
		string screen = host.Show();
		Assert.Contains("MessageText: A password reminder has been sent to the e-mail address of cid.", screen);
		// After the message the login panel is still shown.
		Assert.Contains("HWLoginPanel buttons:", screen);
	}

	[Fact]
	public void GameListShowsThePlayersGamesAndCancelsAWaitingOne()
	{
		using HostSession host = new HostSession();
		Register(host, "dan");
		// Made by the logged-in player with no opponent, so it stays Waiting.
		int waiting = Create(Me(), 2, 1);
		object[] dan2 = Other("dan2");
		// dan2 makes this game and the player joins it; after the refresh the list shows it as the
		// player's turn.
		int mine = Create(dan2, 0, 0);
		Join(Me(), mine, 1);
		// Here the other player's turn comes first, so the play button is shown locked.
		int theirs = Create(Other("dan3"), 1, 1);
		Join(Me(), theirs, 1);
		host.Do("press ListRefreshButton");
		string screen = host.Show();
		// A waiting game shows "-" for opponent and round and offers Cancel instead of Play.
		Assert.Contains("Game" + waiting + ": #" + waiting + "\n  Scenario: Siege of Quebec\n  Ranked: No\n  Opponent: -\n  Round: -\n  Status: Waiting\n  CancelButton: (button)\n", screen);
		Assert.Contains("Game" + mine + ": #" + mine + "\n  Scenario: 1775\n  Ranked: No\n  Opponent: dan2 D\n  Round: 0\n  Status: Your Turn #" + mine + "\n  PlayButton: (button)\n", screen);
		Assert.Contains("Game" + theirs + ": #" + theirs + "\n  Scenario: 1775 (Short)\n  Ranked: No\n  Opponent: dan3 D\n  Round: 0\n  Status: Their Turn #" + theirs + "\n  PlayButton: (button) (locked)\n", screen);

		// A row's buttons are reached by the path Game<id>/ButtonContainer/<button>.
		host.Do("press Game" + waiting + "/ButtonContainer/CancelButton");
		screen = host.Show();
		Assert.Contains("MessageText: Game Cancelled", screen);
		Assert.DoesNotContain("Game" + waiting + ":", screen);
		Assert.Contains("Game" + mine + ":", screen);

		// A game cancelled by the opponent since the list came shows the server's error, and the list stays usable.
		Post("games/cancel", dan2.Concat(new object[] { "gameid", mine }).ToArray());
		host.Do("press MessageOkButton");
		host.Do("press Game" + mine + "/ButtonContainer/PlayButton");
		Assert.Contains("MessageText: This game was cancelled.", host.Show());
		host.Do("press MessageOkButton");
		// Empty output means the refresh ran with no error reported.
		Assert.Equal("", host.Do("press ListRefreshButton"));
		Assert.DoesNotContain("Game" + mine + ":", host.Show());
	}

	[Fact]
	public void CreateAGameThatASecondAccountSeesAndJoins()
	{
		// Made by another account before the player logs in, so it is listed among the open games.
		int southern = Create(Other("eve2"), 3, 0);
		int gameId;
		using (HostSession host = new HostSession())
		{
			Register(host, "eve");
			host.Do("press ListCreateGameButton");
			host.Do("set CreateQuebec on");
			host.Do("set CreateBritish on");
			host.Do("press CreateButton");
			string screen = host.Show();
			Assert.Contains("MessageText: Game Created Successfully!", screen);
			Assert.Contains("Scenario: Siege of Quebec", screen);
			// The created game's id is read from the HWActiveGameData object that the creation
			// left in the scene.
			gameId = UnityEngine.Object.FindObjectOfType<HWActiveGameData>().gameId;
		}
		NetworkData.id = -1;
		using (HostSession host = new HostSession())
		{
			Register(host, "fay");
			host.Do("press ListJoinGameButton");
			string screen = host.Show();
			Assert.Contains("OpenGame" + gameId + ": #" + gameId + "\n  Scenario: Siege of Quebec\n  Opponent: eve D\n  JoinButton: (button)\n", screen);
			// This open game is listed, but its join button is locked.
			Assert.Contains("OpenGame" + southern + ": #" + southern + "\n  Scenario: Southern Theatre\n  Opponent: eve2 D\n  JoinButton: (button) (locked)\n", screen);

			host.Do("press OpenGame" + gameId + "/ButtonContainer/JoinButton");
			screen = host.Show();
			Assert.Contains("MessageText: Game Joined Successfully!", screen);
			Assert.Contains("Game" + gameId + ": #" + gameId + "\n  Scenario: Siege of Quebec\n  Ranked: No\n  Opponent: eve D\n", screen);
		}
	}

	[Fact]
	public void AGameOfAnOlderClientVersionIsRefusedAndCancelled()
	{
		using HostSession host = new HostSession();
		Register(host, "gus");
		// Posted one client version behind the current one.
		int old = Create(Other("gus2"), 0, 0, 1);
		Join(Me(), old, 1);
		host.Do("press ListRefreshButton");
		Assert.Contains("Status: Your Turn #" + old, host.Show());

		host.Do("press Game" + old + "/ButtonContainer/PlayButton");
		string screen = host.Show();
		Assert.Contains("MessageText: Sorry, selected multiplayer game is no longer compatible with the latest game update.", screen);
		// Once refused, the game is also gone from the player's list.
		Assert.DoesNotContain("Game" + old + ":", screen);
	}

	// The player whose turn it is opens the game and plays on; the board as the screen shows it.
	private static HostSession Play(object[] player, int gameId)
	{
		// Follows the layout from Other: index 1 holds the id and index 3 the key.
		NetworkData.id = (int)player[1];
		NetworkData.key = (string)player[3];
		HostSession host = new HostSession();
		HostSession.SeeAllTutorials();
		host.Do("press MainMenu Multiplayer");
		host.Do("press Game" + gameId + "/ButtonContainer/PlayButton");
		host.Do("wait");
		return host;
	}

	// Ends the phase as its player would: a new turn's tap-to-start screen goes with a click first.
	private static void EndPhase(HostSession host)
	{
		host.Do("click FactionChangeButton");
		host.Do("press EndPhaseButton");
	}

	private static string Board(string screen)
	{
		// Takes the "board:" line and every following line that starts with two spaces. It also
		// removes each " *", so two boards compare equal when those are all that differs.
		return Regex.Match(screen, "board:\n(  .*\n)*").Value.Replace(" *", "");
	}

	// The player whose turn it is starts the new game on their side and plays until the other side's turn sends the game
	// and brings back the main menu; the other account goes on from exactly that state, the absent side played by its AI.
	[Fact]
	public void PlaySendsTheTurnAndTheOtherAccountGoesOnFromThatState()
	{
		object[] american = Other("hal"), british = Other("hal2");
		int gameId = Create(american, 1, 1);
		Join(british, gameId, 1);
		string board = null, screen;
		using (HostSession host = Play(american, gameId))
		{
			host.Do("press ScenarioInfoPanel OnClose");
			Assert.Matches("FactionText: (Patriot Militia|Continental Army)", host.Show());
			// At most four phases; the loop stops as soon as the main menu is back. board is taken
			// before each EndPhase, so it ends as the board just before the turn was sent.
			for (int i = 0; i < 4 && !(screen = host.Show()).Contains("MainMenu buttons:"); i++)
			{
				board = Board(screen);
				EndPhase(host);
			}
			Assert.Contains("MainMenu buttons:", host.Show());
		}
		using (HostSession host = Play(british, gameId))
		{
			screen = host.Show();
			Assert.Matches("FactionText: (British Regulars|Loyalist Militia)", screen);
			Assert.Contains("RoundText: Round: 0", screen);
			// The second account sees exactly the board that the first left behind.
			Assert.Equal(board, Board(screen));
			Assert.Null(UnityEngine.Debug.lastError);
			// On this machine every American player is run by a ColonyAI.
			Assert.All(GameState.currentGameState.players.Where(p => p.side == Defines.Side.American), p => Assert.True(p.isAI && p.ai is ColonyAI));
		}
	}

	// The turn that ends the game is sent as the final one: its player sees the result at once, the other account when
	// it opens the game; then the game leaves both lists. The round is set to the scenario's last before that turn.
	[Fact]
	public void TheFinalTurnIsSentAndBothAccountsSeeTheResult()
	{
		object[] american = Other("ida"), british = Other("ida2");
		int gameId = Create(american, 1, 1);
		Join(british, gameId, 1);
		using (HostSession host = Play(american, gameId))
		{
			host.Do("press ScenarioInfoPanel OnClose");
			EndPhase(host);
			EndPhase(host);
		}
		using (HostSession host = Play(british, gameId))
		{
			// Jumping to the scenario's last round makes these two phases end the game.
			GameState.currentGameState.round = GameState.currentGameState.scenario.gameMaxTurn;
			EndPhase(host);
			EndPhase(host);
			Assert.Contains("Result: American Victory!", host.Show());
		}
		// Until the American opens it, the finished game stays in their list with State 2.
		Assert.Equal(2, Post("games/current", american).GetProperty("gamelist")[0].GetProperty("State").GetInt32());
		using (HostSession host = Play(american, gameId))
		{
			string screen = host.Show();
			Assert.Contains("Result: American Victory!", screen);
			// The American's final score must be 7.
			Assert.Contains("AmericanScore: 7", screen);
			Assert.Null(UnityEngine.Debug.lastError);
		}
		// Once the American has seen the result, the game is gone from both accounts' lists.
		Assert.Equal(0, Post("games/current", american).GetProperty("gamelist").GetArrayLength());
		Assert.Equal(0, Post("games/current", british).GetProperty("gamelist").GetArrayLength());
	}

	// Seeds the draw of the next round's order (EndGameRound shuffles the factions in their enum order) so that it
	// starts with an American faction followed by a British one.
	private static void DrawAmericanThenBritish()
	{
		for (int seed = 0; ; seed++)
		{
			// Copies the shuffle that the comment above describes, on a fresh list in enum order.
			List<Defines.Faction> order = Enum.GetValues<Defines.Faction>().ToList();
			UnityEngine.Random.InitState(seed);
			order.Shuffle();
			// Relies on the enum order: factions from ContinentalArmy up are American, and those
			// up to LoyalistMilitia are British. The loop only ends once a seed gives that pair.
			if (order[0] >= Defines.Faction.ContinentalArmy && order[1] <= Defines.Faction.LoyalistMilitia)
			{
				// Reseeding with the found seed makes the game's own shuffle draw the same order.
				UnityEngine.Random.InitState(seed);
				return;
			}
		}
	}

	// In round 1 the American attacks Boston with three units: the British side, played by its AI on the American's
	// machine, rolls and decides with no British input; the British account then goes on from the board left behind.
	[Fact]
	public void TheAbsentSidesBattleDecisionsAreTakenByItsAI()
	{
		object[] american = Other("jo"), british = Other("jo2");
		int gameId = Create(american, 1, 1);
		Join(british, gameId, 1);
		// A fixed seed so that the phases below are repeatable.
		UnityEngine.Random.InitState(1);
		using (HostSession host = Play(american, gameId))
		{
			host.Do("press ScenarioInfoPanel OnClose");
			EndPhase(host);
			EndPhase(host);
		}
		using (HostSession host = Play(british, gameId))
		{
			EndPhase(host);
			// Called between the two phases so that the seed is in place when the round's order is
			// drawn.
			DrawAmericanThenBritish();
			EndPhase(host);
		}
		string board;
		using (HostSession host = Play(american, gameId))
		{
			GameState gs = GameState.currentGameState;
			Assert.All(gs.players.Where(p => p.side == Defines.Side.British), p => Assert.True(p.isAI && p.ai is ColonyAI));
			// Clicks the first highlighted map area until none is left, at most 20 times, so the
			// loop cannot hang.
			for (int i = 0; i < 20 && gs.gc.GetMapAreas().Any(a => a.highlighted); i++)
			{
				host.Do("click " + gs.gc.GetMapAreas().First(a => a.highlighted).name);
			}
			EndPhase(host);
			// The first land-movement card in hand that is not a truce.
			Card card = gs.GetCurrentPlayer().cardsInHand.First(c => c.subType == Defines.CardSubType.LandMovement && !c.isTruce);
			// Card objects in the hand are named by the card's uid plus "(Clone)".
			host.Do("press CardHand/" + card.uid + "(Clone) OnCardClick");
			host.Do("press CardHand/" + card.uid + "(Clone) OnTickClick");
			host.Do("click WesternMassachusetts");
			// The slider is named after the current faction; 3 sets how many units are moved.
			host.Do("set " + gs.GetCurrentPlayer().faction + "Slider 3");
			host.Do("press CreateButton");
			host.Do("click Boston");
			EndPhase(host);
			host.Do("press BattleBoston");
			for (int i = 0; i < 20 && gs.gc.helpText.text != "All battles resolved"; i++)
			{
				string shown = host.Show();
				// Rolls when it can, else confirms a command decision, else waits; capped at 20
				// steps.
				host.Do(shown.Contains("RollDiceButton: (button)\n") ? "press RollDiceButton" : shown.Contains("CommandDecisionDoneButton: (button)\n") ? "press CommandDecisionDoneButton" : "wait 1");
			}
			Assert.Equal("All battles resolved", gs.gc.helpText.text);
			// Dice rolls and hits from the British side are recorded, though no British command
			// was given.
			Assert.Contains(gs.events, e => e is BattleDiceResultEvent roll && roll.sourceSide == Defines.Side.British);
			Assert.Contains(gs.events, e => e is BattleHitEvent hit && hit.sourceSide == Defines.Side.British);
			board = Board(host.Show());
			EndPhase(host);
			Assert.Contains("MainMenu buttons:", host.Show());
		}
		using (HostSession host = Play(british, gameId))
		{
			string screen = host.Show();
			// The British account goes on in round 1, on the board the American left.
			Assert.Contains("RoundText: Round: 1", screen);
			Assert.Matches("FactionText: (British Regulars|Loyalist Militia)", screen);
			Assert.Equal(board, Board(screen));
			Assert.Null(UnityEngine.Debug.lastError);
		}
	}
}
