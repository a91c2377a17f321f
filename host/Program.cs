using System;
using UnityEngine;
using UnityEngine.SceneManagement;

// The start of the program: plays Unity's part for the game's scripts.
public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.Register();
		SceneManager.LoadScene("MainMenu");
		Commands commands = new Commands(Console.Out);
		commands.Execute("show");
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			commands.Execute(line);
		}
		return 0;
	}
}
