// Stand-in for the game's multiplayer server: answers the client's form posts (accounts, games, turns) with JSON, keeping everything in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

public class Account
{
	public int id;
	public string username, password, displayName, email, key;
}

public class Game
{
	public const int Waiting = 0, Playing = 1, Completed = 2, Cancelled = 3;

	public int id;
	public int gameTypeId;
	public int state = Waiting;
	public int player1Id, player1Side;
	public int player2Id, player2Side;
	public int currentPlayerId;
	public int turn;
	public string gameData = "";
	public int clientVersion;
}

public static class Program
{
	private static readonly List<Account> accounts = new List<Account>();
	private static readonly List<Game> games = new List<Game>();

	public static void Main(string[] args)
	{
		int port = 5075;
		int portArg = Array.IndexOf(args, "--port");
		if (portArg >= 0 && portArg + 1 < args.Length)
		{
			port = int.Parse(args[portArg + 1]);
		}

		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("Listening on http://127.0.0.1:" + port + "/");

		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			Dictionary<string, object> answer;
			try
			{
				string path = context.Request.Url.AbsolutePath.Trim('/');
				Dictionary<string, string> form = ReadForm(context.Request);
				answer = Handle(path, form);
				Console.WriteLine(path + " -> " + (answer.ContainsKey("error") ? answer["error"] : "ok"));
			}
			catch (Exception e)
			{
				answer = Fail("Server error: " + e.Message);
			}
			byte[] body = JsonSerializer.SerializeToUtf8Bytes(answer);
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}

	private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
	{
		string body;
		using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
		{
			body = reader.ReadToEnd();
		}
		Dictionary<string, string> form = new Dictionary<string, string>();
		foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int eq = pair.IndexOf('=');
			string name = eq < 0 ? pair : pair.Substring(0, eq);
			string value = eq < 0 ? "" : pair.Substring(eq + 1);
			form[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
		}
		return form;
	}

	private static Dictionary<string, object> Handle(string path, Dictionary<string, string> form)
	{
		switch (path)
		{
			case "login/register": return Register(form);
			case "login": return Login(form);
			case "login/forgotten": return Forgotten(form);
		}

		Account user = accounts.FirstOrDefault(a => a.id.ToString() == Field(form, "userid") && a.key != null && a.key == Field(form, "key"));
		if (user == null)
		{
			return Fail("You are not logged in.");
		}
		switch (path)
		{
			case "games/create": return CreateGame(user, form);
			case "games/open": return OpenGames(user);
			case "games/join": return JoinGame(user, form);
			case "games/current": return CurrentGames(user);
			case "games/info": return GameInfo(user, form);
			case "games/cancel": return CancelGame(user, form);
			case "games/update": return UpdateGame(user, form);
		}
		return Fail("Unknown request: " + path);
	}

	private static Dictionary<string, object> Register(Dictionary<string, string> form)
	{
		string username = Field(form, "username").Trim();
		string password = Field(form, "password");
		string displayName = Field(form, "displayname").Trim();
		if (username.Length == 0 || password.Length == 0)
		{
			return Fail("Please enter a username and a password.");
		}
		if (FindAccount(username) != null)
		{
			return Fail("The username " + username + " is already taken.");
		}
		Account account = new Account
		{
			id = accounts.Count + 1,
			username = username,
			password = password,
			displayName = displayName.Length > 0 ? displayName : username,
			email = Field(form, "email").Trim(),
			key = NewKey()
		};
		accounts.Add(account);
		return Ok("id", account.id, "key", account.key);
	}

	private static Dictionary<string, object> Login(Dictionary<string, string> form)
	{
		Account account = FindAccount(Field(form, "username").Trim());
		if (account == null || account.password != Field(form, "password"))
		{
			return Fail("Invalid username or password.");
		}
		account.key = NewKey();
		return Ok("id", account.id, "key", account.key);
	}

	private static Dictionary<string, object> Forgotten(Dictionary<string, string> form)
	{
		Account account = FindAccount(Field(form, "username").Trim());
		if (account == null)
		{
			return Fail("There is no account with that username.");
		}
		return Ok("msg", "A password reminder has been sent to the e-mail address of " + account.username + ".");
	}

	private static Dictionary<string, object> CreateGame(Account user, Dictionary<string, string> form)
	{
		int gameTypeId, side;
		if (!int.TryParse(Field(form, "gametypeid"), out gameTypeId) || gameTypeId < 0 || gameTypeId > 3
			|| !int.TryParse(Field(form, "side"), out side) || (side != 0 && side != 1))
		{
			return Fail("Please choose a scenario and a side.");
		}
		int clientVersion;
		int.TryParse(Field(form, "clientversion"), out clientVersion);
		Game game = new Game
		{
			id = games.Count + 1,
			gameTypeId = gameTypeId,
			player1Id = user.id,
			player1Side = side,
			clientVersion = clientVersion
		};
		games.Add(game);
		return Ok("gameid", game.id);
	}

	private static Dictionary<string, object> OpenGames(Account user)
	{
		List<Dictionary<string, object>> rows = games
			.Where(g => g.state == Game.Waiting && g.player1Id != user.id)
			.Select(Row).ToList();
		return Ok("gamelist", rows);
	}

	private static Dictionary<string, object> JoinGame(Account user, Dictionary<string, string> form)
	{
		Game game = FindGame(form);
		if (game == null || game.state != Game.Waiting)
		{
			return Fail("This game is no longer open.");
		}
		if (game.player1Id == user.id)
		{
			return Fail("You cannot join your own game.");
		}
		int startSide;
		int.TryParse(Field(form, "startside"), out startSide);
		game.player2Id = user.id;
		game.player2Side = 1 - game.player1Side;
		game.state = Game.Playing;
		game.currentPlayerId = startSide == game.player1Side ? game.player1Id : game.player2Id;
		return Ok("gameid", game.id);
	}

	// The player's games: waiting and running ones, and a finished one until the other player has seen its last turn.
	private static Dictionary<string, object> CurrentGames(Account user)
	{
		List<Dictionary<string, object>> rows = games
			.Where(g => (g.player1Id == user.id || g.player2Id == user.id)
				&& (g.state == Game.Waiting || g.state == Game.Playing || (g.state == Game.Completed && g.currentPlayerId == user.id)))
			.Select(Row).ToList();
		return Ok("gamelist", rows);
	}

	private static Dictionary<string, object> GameInfo(Account user, Dictionary<string, string> form)
	{
		Game game = FindGame(form);
		if (game == null || (game.player1Id != user.id && game.player2Id != user.id))
		{
			return Fail("There is no such game.");
		}
		if (game.state == Game.Waiting || game.state == Game.Cancelled)
		{
			return Fail(game.state == Game.Waiting ? "Nobody has joined this game yet." : "This game was cancelled.");
		}
		Dictionary<string, object> answer = Ok(
			"gameid", game.id,
			"GameTypeID", game.gameTypeId,
			"side", game.player1Id == user.id ? game.player1Side : game.player2Side,
			"ClientVersion", game.clientVersion,
			"Turn", game.turn,
			"State", game.state,
			"gamedata", game.gameData);
		if (game.state == Game.Completed && game.currentPlayerId == user.id)
		{
			game.currentPlayerId = 0;
		}
		return answer;
	}

	private static Dictionary<string, object> CancelGame(Account user, Dictionary<string, string> form)
	{
		Game game = FindGame(form);
		if (game == null || (game.player1Id != user.id && game.player2Id != user.id)
			|| (game.state != Game.Waiting && game.state != Game.Playing))
		{
			return Fail("This game cannot be cancelled.");
		}
		game.state = Game.Cancelled;
		return Ok("gameid", game.id);
	}

	private static Dictionary<string, object> UpdateGame(Account user, Dictionary<string, string> form)
	{
		Game game = FindGame(form);
		if (game == null || game.state != Game.Playing)
		{
			return Fail("This game is not being played.");
		}
		if (game.currentPlayerId != user.id)
		{
			return Fail("It is not your turn.");
		}
		int turn;
		if (int.TryParse(Field(form, "turn"), out turn))
		{
			game.turn = turn;
		}
		game.gameData = Field(form, "gamedata");
		game.currentPlayerId = game.currentPlayerId == game.player1Id ? game.player2Id : game.player1Id;
		if (Field(form, "completing") == "1")
		{
			game.state = Game.Completed;
		}
		return Ok("gameid", game.id);
	}

	private static Dictionary<string, object> Row(Game game)
	{
		return new Dictionary<string, object>
		{
			{ "ID", game.id },
			{ "GameTypeID", game.gameTypeId },
			{ "Ranked", 0 },
			{ "State", game.state },
			{ "Player1ID", game.player1Id },
			{ "Player1Side", game.player1Side },
			{ "Player1DisplayName", DisplayName(game.player1Id) },
			{ "Player2ID", game.player2Id },
			{ "Player2DisplayName", DisplayName(game.player2Id) },
			{ "CurrentPlayerID", game.currentPlayerId },
			{ "Turn", game.turn }
		};
	}

	private static string DisplayName(int id)
	{
		Account account = accounts.FirstOrDefault(a => a.id == id);
		return account == null ? "" : account.displayName;
	}

	private static Account FindAccount(string username)
	{
		return accounts.FirstOrDefault(a => string.Equals(a.username, username, StringComparison.OrdinalIgnoreCase));
	}

	private static Game FindGame(Dictionary<string, string> form)
	{
		int id;
		return int.TryParse(Field(form, "gameid"), out id) ? games.FirstOrDefault(g => g.id == id) : null;
	}

	private static string Field(Dictionary<string, string> form, string name)
	{
		string value;
		return form.TryGetValue(name, out value) ? value : "";
	}

	private static string NewKey()
	{
		return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
	}

	private static Dictionary<string, object> Ok(params object[] nameValues)
	{
		Dictionary<string, object> answer = new Dictionary<string, object> { { "success", 1 } };
		for (int i = 0; i + 1 < nameValues.Length; i += 2)
		{
			answer[(string)nameValues[i]] = nameValues[i + 1];
		}
		return answer;
	}

	private static Dictionary<string, object> Fail(string error)
	{
		return new Dictionary<string, object> { { "success", 0 }, { "error", error } };
	}
}
