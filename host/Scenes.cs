using UnityEngine;

// The two scenes the scripts load by name, and the assets they share for the run.
public static class Scenes
{
	public static void Register()
	{
		GameLayout.audioMixer = new UnityEngine.Audio.AudioMixer { name = "AudioMixer" };
		Engine.RegisterScene("MainMenu", MainMenuLayout.Build);
		Engine.RegisterScene("Game", GameLayout.Build);
	}
}
