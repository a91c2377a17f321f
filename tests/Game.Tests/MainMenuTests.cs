/*
 * Drives the main menu through a HostSession, a text session that takes commands such as "press
 * <object> <method>" and "set <field> <value>" and gives the printed screen back from Show. Each
 * test opens its own session in a using block, so the session is disposed when the test ends. The
 * settings test opens a second session on the first one's dataDir to check that choices survive a
 * restart. The exit test instead runs Program.Main with a scripted standard input and captures
 * what it prints.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class MainMenuTests
{
	[Fact]
	public void StartShowsTheMainMenuWithTheVersion()
	{
		using HostSession host = new HostSession();
		string screen = host.Show();
		// The shown version must be exactly NewGameParams.codeVersion.
		Assert.Contains("VersionText: " + NewGameParams.codeVersion, screen);
		// The buttons are matched as one comma-separated string, so this depends on the order in
		// which Show prints them.
		Assert.Contains("NewGame, LoadGame, Settings, Multiplayer, ShowGameManual, HideGameManual, Credits, ExitGame", screen);
		// At start no sub-panel is open.
		Assert.DoesNotContain("NewGamePanel", screen);
	}

	/// <summary>
	/// Each row gives the main-menu button that opens a panel, that panel's name, the button that
	/// closes it, and the panel's full button list as Show prints it.
	/// </summary>
	[Theory]
	[InlineData("NewGame", "NewGamePanel", "Cancel", "StartGame, ShowSouthernDLC, Cancel")]
	[InlineData("LoadGame", "LoadGamePanel", "Cancel", "Cancel")]
	[InlineData("Settings", "SettingsPanel", "Back", "Back")]
	[InlineData("Credits", "CreditsPanel", "Back", "Back")]
	public void EachPanelOpensAndGoesBack(string open, string panel, string back, string buttons)
	{
		using HostSession host = new HostSession();
		host.Do("press MainMenu " + open);
		string screen = host.Show();
		// Only what the panel's buttons call: not the Hide that the code calls.
		Assert.Contains(panel + " buttons: " + buttons + "\n", screen.Replace("\r", ""));
		// Opening a panel hides the main menu, so its buttons are no longer listed.
		Assert.DoesNotContain("MainMenu buttons:", screen);
		// A press on a hidden object is refused and reported with "is not shown" rather than run.
		Assert.Contains("is not shown", host.Do("press MainMenu NewGame"));

		// Closing the panel must bring the main menu back and hide the panel again.
		host.Do("press " + panel + " " + back);
		screen = host.Show();
		Assert.DoesNotContain(panel + " buttons:", screen);
		Assert.Contains("MainMenu buttons:", screen);
	}

	[Fact]
	public void ASettingStaysAfterReopeningAndRestarting()
	{
		// Declared outside the first using so that the second session can reuse the folder after
		// the first is disposed.
		string dataDir;
		using (HostSession host = new HostSession())
		{
			dataDir = host.dataDir;
			host.Do("press MainMenu Settings");
			host.Do("set SkipDiceRolling on");
			host.Do("set AISpeed Fastest");
			// An argument that does not fit the method is reported, and the session goes on.
			Assert.Contains("! Value was either too large or too small", host.Do("press SettingsPanel AISpeedChanged 99999999999"));
			host.Do("press SettingsPanel Back");
			host.Do("press MainMenu Settings");
			// Reopening the panel in the same session shows the value already taken.
			Assert.Contains("SkipDiceRolling: [x]", host.Show());
		}
		// A new session on the same dataDir acts as a restart of the game.
		using (HostSession host = new HostSession(dataDir))
		{
			host.Do("press MainMenu Settings");
			string screen = host.Show();
			Assert.Contains("SkipDiceRolling: [x]", screen);
			// A setting that was never changed keeps its unchecked default.
			Assert.Contains("SkipAnimations: [ ]", screen);
			Assert.Contains("AISpeed: Fastest", screen);
			// The toggle is stored as the int 1 under the enum member's name; the 0 is only the
			// default when the key is missing.
			Assert.Equal("1", PlayerPrefs.GetInt(Defines.Setting.SkipDiceRolling.ToString(), 0).ToString());
		}
	}

	[Fact]
	public void SouthernTheatreIsLockedAndTheStoreRefusesToSellIt()
	{
		using HostSession host = new HostSession();
		host.Do("press MainMenu NewGame");
		string screen = host.Show();
		Assert.Contains("ScenarioSouthern: [ ] (locked)", screen);
		Assert.Contains("SouthernImage: <locked>", screen);
		Assert.Contains("SouthernMoreInfo: (button)", screen);
		Assert.Contains("NewGamePanel buttons: StartGame, ShowSouthernDLC, Cancel\n", screen.Replace("\r", ""));
		// A locked toggle refuses to be set, and the refusal comes back as the command's output.
		Assert.Contains("is locked", host.Do("set ScenarioSouthern on"));

		host.Do("press SouthernMoreInfo");
		screen = host.Show();
		Assert.Contains("Title: Southern Theatre", screen);
		Assert.Contains("purchase this DLC for $2.99", screen);

		host.Do("press DLCPanel BuyNow");
		// Pressing BuyNow does not mark the DLC as purchased in the store.
		Assert.False(Stores.Store.IsPurchased(DLCManager.dlcSouthernScenario));
		host.Do("press DLCPanel Cancel");
		host.Do("press NewGamePanel Cancel");
		host.Do("press MainMenu NewGame");
		// The lock is still in place after both panels are closed and reopened.
		Assert.Contains("ScenarioSouthern: [ ] (locked)", host.Show());
	}

	[Fact]
	public void TheGameManualOpensAndCloses()
	{
		using HostSession host = new HostSession();
		host.Do("press MainMenu ShowGameManual");
		Assert.Contains("MobileBrowser: web page file:///android_asset/manual/index.html", host.Show());
		host.Do("press MainMenu HideGameManual");
		Assert.DoesNotContain("web page", host.Show());
	}

	[Fact]
	public void ExitGameEndsTheHost()
	{
		using HostSession host = new HostSession();
		Engine.Reset();
		StringWriter screen = new StringWriter();
		// Exit comes first; if it did not stop the command loop, Credits and show would print a
		// second screen.
		System.Console.SetIn(new StringReader("press MainMenu ExitGame\npress MainMenu Credits\nshow\n"));
		TextWriter console = System.Console.Out;
		// Output is captured only while Main runs and is restored before the asserts.
		System.Console.SetOut(screen);
		int exitCode = Program.Main(new string[0]);
		System.Console.SetOut(console);
		Assert.Equal(0, exitCode);
		// Only the screen at the start was shown: nothing after the exit ran.
		Assert.Equal(2, screen.ToString().Split("VersionText:").Length);
	}
}
