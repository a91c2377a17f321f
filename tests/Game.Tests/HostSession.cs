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
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", this.dataDir);
		Engine.Reset();
		Scenes.Register();
		SceneManager.LoadScene("MainMenu");
		commands = new Commands(output);
	}

	// Runs a command and returns what it printed.
	public string Do(string command)
	{
		output.GetStringBuilder().Clear();
		commands.Execute(command);
		return output.ToString();
	}

	public string Show()
	{
		return Do("show");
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
