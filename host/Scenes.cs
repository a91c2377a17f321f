using UnityEngine;

// The two scenes the scripts load by name.
public static class Scenes
{
	public static void Register()
	{
		Engine.RegisterScene("MainMenu", MainMenuLayout.Build);
		Engine.RegisterScene("Game", GameLayout.Build);
	}
}
