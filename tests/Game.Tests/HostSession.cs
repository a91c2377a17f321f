using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the host does, in a data folder of its own, and types commands.
public class HostSession : IDisposable
{
	public readonly string dataDir;
	private readonly StringWriter output = new StringWriter();
	private Commands commands;

	public HostSession(string dataDir = null)
	{
		this.dataDir = dataDir ?? Directory.CreateTempSubdirectory("game-test").FullName;
		// The data folder goes through a process-wide environment variable, which is why the
		// assembly turns off parallel tests: two sessions at once would share it.
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", this.dataDir);
		Engine.Reset();
		Scenes.Register();
		// This only queues the scene, which loads at the next frame step, so the menu is not there
		// yet when the Commands object is made.
		SceneManager.LoadScene("MainMenu");
		commands = new Commands(output);
	}

	// Runs a command and returns what it printed.
	public string Do(string command)
	{
		// Emptied first so the result holds only this command's output.
		output.GetStringBuilder().Clear();
		commands.Execute(command);
		return output.ToString();
	}

	public string Show()
	{
		return Do("show");
	}

	// Starts a new game from the main menu: the scenario's toggle (Scenario1775, Scenario1775Short, ScenarioQuebec)
	// and the player type of each faction (0 Human, 1 Easy, 2 Normal, 3 Hard; order BR, LM, CA, PM).
	public void StartGame(string scenario, params int[] playerTypes)
	{
		Do("press MainMenu NewGame");
		Do("set " + scenario + " on");
		string[] factions = { "BritishRegulars", "LoyalistMilitia", "ContinentalArmy", "PatriotMilitia" };
		// Types beyond the fourth have no faction and throw.
		for (int i = 0; i < playerTypes.Length; i++) Do("set Player" + factions[i] + " " + playerTypes[i]);
		Do("press NewGamePanel StartGame");
	}

	// As a player who has seen every tutorial: they no longer pause the game.
	public static void SeeAllTutorials()
	{
		PlayerPrefs.SetInt(Defines.Setting.Tutorial.ToString(), -1);
	}

	public static T Find<T>(string name) where T : Component
	{
		return Commands.Find(name).GetComponent<T>();
	}

	public void Dispose()
	{
		Engine.Reset();
	}
}
