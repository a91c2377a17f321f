/*
 * UI tests of the Game scene that work through a HostSession. Most tests start with
 * StartHumanGame, then press buttons, send keys, clicks, drags, scrolls and pinches, or wait, all
 * through host.Do. They check the outcome both on scene objects, found with Commands.Find or
 * HostSession.Find, and on the text screen from host.Show. Settings travel through PlayerPrefs,
 * which some tests write directly before the code that reads them runs. Tests that need time to
 * pass step the engine or wait inside loops with a bound.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

// The Game scene's buttons and panels beside the phases: side panels, key U, in-game settings, tutorials,
// turn and fled counters, the camera and the music.
public class PanelTests
{
	// A short game of four human players, the tutorials already seen, at the first player's turn,
	// its tap-to-start screen tapped away unless asked to stay.
	private static HostSession StartHumanGame(bool keepTapToStart = false)
	{
		HostSession host = new HostSession();
		HostSession.SeeAllTutorials();
		// The four zeros make every seat a human player.
		host.StartGame("Scenario1775Short", 0, 0, 0, 0);
		host.Do("press ScenarioInfoPanel OnClose");
		// The tap-to-start screen is the FactionChangeButton, so clicking it puts the screen away.
		if (!keepTapToStart) host.Do("click FactionChangeButton");
		return host;
	}

	[Theory]
	[InlineData("ObjectivesButton", "ObjectivesPanel", "Objectives")]
	[InlineData("EventHistoryButton", "EventHistoryPanel", "Event history")]
	[InlineData("AllyCardsButton", "AllyCardsPanel", "Ally cards")]
	[InlineData("CityNamesButton", "CityNames", "City names")]
	[InlineData("ToggleCardsButton", "CardHandContainer", "Cards")]
	public void EachSideButtonOpensAndClosesItsPanel(string button, string panel, string sprite)
	{
		using HostSession host = StartHumanGame();
		// The starting state is read from the scene, so the test holds whether the panel begins
		// shown or hidden.
		bool shown = Commands.Find(panel).activeSelf;
		// The screen names the button's sprite and its state; a hidden objectives panel gives
		// "ObjectivesButton: (button) <Objectives off>".
		Assert.Contains(button + ": (button) <" + sprite + (shown ? " on>" : " off>"), host.Show());
		host.Do("press " + button);
		Assert.Equal(!shown, Commands.Find(panel).activeSelf);
		Assert.Contains(button + ": (button) <" + sprite + (shown ? " off>" : " on>"), host.Show());
		host.Do("press " + button);
		Assert.Equal(shown, Commands.Find(panel).activeSelf);
	}

	[Fact]
	public void PanelsShowTheirContent()
	{
		using HostSession host = StartHumanGame();
		GameState gs = GameState.currentGameState;
		host.Do("press ObjectivesButton");
		Assert.Contains("VictoryConditions: " + gs.scenario.victoryConditions, host.Show());
		host.Do("press CityNamesButton");
		Assert.Contains("CityNameBoston: Boston", host.Show());
		// Scaled with the camera's zoom.
		Assert.True(Commands.Find("CityNameBoston").transform.localScale.x < 1f);

		// The ally's hand, as copies of its cards.
		host.Do("press AllyCardsButton");
		// allyOf[f] is the ally of faction f. The players list is indexed by faction as well.
		Defines.Faction[] allyOf = { Defines.Faction.LoyalistMilitia, Defines.Faction.BritishRegulars, Defines.Faction.PatriotMilitia, Defines.Faction.ContinentalArmy };
		Player ally = gs.players[(int)allyOf[(int)gs.GetCurrentPlayer().faction]];
		// The container's children are named by card uid plus "(Clone)", the name Unity gives
		// instantiated copies.
		string[] shownCards = Commands.Find("AllyCardsContainer").transform.Cast<Transform>().Select(t => t.name).ToArray();
		Assert.Equal(ally.cardsInHand.Select(c => c.uid + "(Clone)"), shownCards);
		string screen = host.Show();
		// The ally list runs from "ally cards:" up to "hand of". Its first line is the heading,
		// and each later non-empty line starts with a uid before a colon.
		string allyList = screen.Substring(screen.IndexOf("ally cards:"), screen.IndexOf("hand of") - screen.IndexOf("ally cards:"));
		Assert.Equal(ally.cardsInHand.Select(c => c.uid), allyList.Split('\n').Skip(1).Where(l => l.Length > 0).Select(l => l.Trim().Split(':')[0]));
		// A hidden hand is not listed.
		host.Do("press ToggleCardsButton");
		Assert.DoesNotContain("hand of", host.Show());
	}

	[Fact]
	public void EventHistoryShowsTheNewestFiftyNewestFirstWhileOpen()
	{
		using HostSession host = StartHumanGame();
		host.Do("press EventHistoryButton");
		// Sixty events are added while the panel is open.
		for (int i = 1; i <= 60; i++) GameState.currentGameState.AddEvent(new DebugEvent("event " + i));
		string[] lines = HostSession.Find<Text>("EventHistoryText").text.TrimEnd('\n').Split('\n');
		// Only 50 lines are kept, newest first: event 60 down to event 11.
		Assert.Equal(50, lines.Length);
		Assert.Equal("Debug: event 60", lines[0]);
		Assert.Equal("Debug: event 11", lines[49]);
	}

	[Fact]
	public void ColonyViewColoursAreasByColonyAndBack()
	{
		using HostSession host = StartHumanGame();
		MapArea boston = HostSession.Find<MapArea>("Boston");
		// Kept to compare with once the colony view is switched off again.
		Color32? control = boston.currentClearColor;
		host.Do("press ToggleColonyViewButton");
		Assert.Equal(ColonyData.colonyColors[Defines.Colony.Massachusetts], boston.currentClearColor);
		Assert.Equal("Colony view on", HostSession.Find<Image>("ToggleColonyViewButton/Icon").sprite.name);
		host.Do("press ToggleColonyViewButton");
		Assert.Equal(control, boston.currentClearColor);
		Assert.Equal("Colony view off", HostSession.Find<Image>("ToggleColonyViewButton/Icon").sprite.name);
	}

	[Fact]
	public void KeyUHidesAndShowsTheUIAndTheMapOverlays()
	{
		using HostSession host = StartHumanGame();
		host.Do("key U");
		Assert.False(Commands.Find("Canvas").activeSelf);
		Assert.False(Commands.Find("MapOverlays").activeSelf);
		Assert.DoesNotContain("EndPhaseButton", host.Show());
		host.Do("key U");
		Assert.True(Commands.Find("Canvas").activeSelf);
		Assert.True(Commands.Find("MapOverlays").activeSelf);
	}

	[Fact]
	public void InGameSettingsLoadSetTheMixerSaveAndQuit()
	{
		using HostSession host = StartHumanGame();
		// Written before the panel opens, so the panel loads 40.
		PlayerPrefs.SetInt(Defines.Setting.MasterVolume.ToString(), 40);
		host.Do("press SettingsButton");
		string screen = host.Show();
		Assert.Contains("MasterVolume: 40 of 0..100", screen);
		Assert.Contains("MasterVolumeValue: 40", screen);
		Assert.Contains("PanSpeed: 5 of 1..10", screen);
		// The settings button stays locked while the panel is open.
		Assert.Contains("SettingsButton: (button) (locked)", screen);

		host.Do("set MusicVolume 25");
		AudioMixer mixer = HostSession.Find<InGameSettingsController>("InGameSettingsPanel").audioMixer;
		mixer.GetFloat("MusicVolume", out float music);
		// A value of 25 sets the mixer's MusicVolume to -60 dB.
		Assert.Equal(-60f, music);
		host.Do("set ZoomSpeed 8");
		host.Do("set CameraStyle TopDown");
		host.Do("press InGameSettingsPanel SaveAndHide");
		Assert.Equal(25, PlayerPrefs.GetInt(Defines.Setting.MusicVolume.ToString()));
		Assert.Equal(8, PlayerPrefs.GetInt(Defines.Setting.ZoomSpeed.ToString()));
		Assert.Equal(Defines.CameraStyle.TopDown, HostSession.Find<CameraController>("CameraController").cameraStyle);
		Assert.DoesNotContain("InGameSettingsPanel buttons", host.Show());
		// Reads the second comma-separated part of the screen's "music:" line, such as "volume 1".
		string Volume() => host.Show().Split('\n').First(l => l.StartsWith("music:")).Split(", ")[1].TrimEnd();
		string volume = Volume();
		Assert.NotEqual("volume 1", volume);

		// Recorded so the test can see that quitting left another object in its place, or none.
		GameObject newGameParams = GameObject.Find(NewGameParams.gameObjectName);
		host.Do("press SettingsButton");
		host.Do("press InGameSettingsPanel QuitToMainMenu");
		// NotSame also passes when no such object is left.
		Assert.NotSame(newGameParams, GameObject.Find(NewGameParams.gameObjectName));
		Assert.Contains("MainMenu buttons:", host.Show());
		host.StartGame("Scenario1775Short", 0, 0, 0, 0);
		host.Do("wait");
		Assert.Contains("ScenarioInfoPanel", host.Show());
		// The mixer is one for the run: the next game's music keeps the volume set.
		Assert.Equal(volume, Volume());
		Assert.Equal(0, Debug.errorCount);
	}

	[Fact]
	public void ATutorialShowsOncePerKindAcrossGamesAndPausesTheGame()
	{
		// The second session reuses the first one's data directory, where the tutorial must be
		// recorded as seen.
		string dataDir;
		using (HostSession host = new HostSession())
		{
			dataDir = host.dataDir;
			host.StartGame("Scenario1775Short", 0, 0, 0, 0);
			host.Do("press ScenarioInfoPanel OnClose");
			Assert.True(Commands.Find("TutorialPlaceReinforcements").activeSelf);
			// A timeScale of 0 pauses the game while the tutorial is open.
			Assert.Equal(0f, Time.timeScale);
			float paused = Time.unscaledTime;
			host.Do("wait");
			// A wait must not run on through the pause; less than one unscaled second may pass.
			Assert.True(Time.unscaledTime - paused < 1f, "a wait went on through the pause");
			// The tutorial takes every click on what is drawn under it until its OK.
			Assert.Contains("! SettingsButton is under ", host.Do("press SettingsButton"));
			host.Do("press TutorialPlaceReinforcements OnOk");
			Assert.Equal(1f, Time.timeScale);
			Assert.False(Commands.Find("TutorialPlaceReinforcements").activeSelf);
		}
		using (HostSession host = new HostSession(dataDir))
		{
			host.StartGame("Scenario1775Short", 0, 0, 0, 0);
			host.Do("press ScenarioInfoPanel OnClose");
			Assert.False(Commands.Find("TutorialPlaceReinforcements").activeSelf);
			Assert.Equal(1f, Time.timeScale);
		}
	}

	[Fact]
	public void TurnCounterFollowsThePlayerOrder()
	{
		using HostSession host = new HostSession();
		HostSession.SeeAllTutorials();
		host.StartGame("Scenario1775Short", 1, 1, 1, 1);
		host.Do("press ScenarioInfoPanel OnClose");
		GameState gs = GameState.currentGameState;
		// With four computer players, waits until the fourth player is up, for at most 600 waits
		// of 1.
		for (int i = 0; i < 600 && gs.playerOrderIndex < 3; i++) host.Do("wait 1");
		Assert.Equal(3, gs.playerOrderIndex);
		for (int i = 0; i < 4; i++)
		{
			// Turn1 to Turn4 show the factions in player order, each sprite named by its faction
			// in words.
			Assert.Equal(gs.playerOrder[i].ToString().ToWords(), HostSession.Find<Image>("Turn" + (i + 1)).sprite.name);
		}
	}

	[Fact]
	public void FledCountersFollowUnitsFleeingAndReturning()
	{
		using HostSession host = StartHumanGame();
		MapArea fled = GameState.currentGameState.gc.fled;
		MapUnit militia = new MapUnit(Defines.Side.American, Defines.UnitType.PatriotMilitia, 2);
		fled.AddMapUnit(militia);
		Assert.Contains("PM: 2", host.Show());
		// Two militia fled and one came back, so the PM counter falls from 2 to 1.
		fled.RemoveMapUnit(new MapUnit(Defines.Side.American, Defines.UnitType.PatriotMilitia, 1));
		Assert.Contains("PM: 1", host.Show());
	}

	[Fact]
	public void TapToStartHidesOnAClick()
	{
		using HostSession host = StartHumanGame(true);
		string faction = GameState.currentGameState.GetCurrentPlayer().faction.ToString().ToWords();
		Assert.Contains("Text: Tap to start your turn...", host.Show());
		// The screen takes every click on what is drawn under it.
		Assert.Contains("! SettingsButton is under FactionChangeButton", host.Do("press SettingsButton"));
		Assert.Contains("FactionNameText: " + faction, host.Show());
		// The first highlighted area is one where the player can place.
		MapArea area = GameState.currentGameState.gc.GetMapAreas().First(a => a.highlighted);
		int events = GameState.currentGameState.events.Count;
		host.Do("click " + area.name);
		Assert.DoesNotContain("Tap to start your turn", host.Show());
		// The screen took the click: nothing was placed on the board.
		Assert.Equal(events, GameState.currentGameState.events.Count);
		host.Do("click " + area.name);
		// The second click places, which adds exactly one event.
		Assert.Equal(events + 1, GameState.currentGameState.events.Count);
	}

	[Theory]
	[InlineData(Defines.AICamera.FarZoom)]
	[InlineData(Defines.AICamera.Static)]
	public void TheCameraGoesToAComputerPlayersArea(Defines.AICamera style)
	{
		using HostSession host = new HostSession();
		HostSession.SeeAllTutorials();
		// Written before StartGame, so the new game uses this camera style.
		PlayerPrefs.SetString(Defines.Setting.AICamera.ToString(), style.ToString());
		host.StartGame("Scenario1775Short", 1, 1, 1, 1);
		host.Do("press ScenarioInfoPanel OnClose");
		CameraController camera = HostSession.Find<CameraController>("CameraController");
		GameState gs = GameState.currentGameState;
		// The first computer player's reinforcements and moves, until its battles (which show each battle's area).
		MapArea area = null;
		// Steps until the camera has moved to an area or the battle phase begins, for at most 4000
		// steps.
		for (int i = 0; i < 4000 && area == null; i++)
		{
			Engine.Step();
			if (gs.currentPhase == Defines.Phase.Battle) break;
			area = camera.lastMapAreaMovedTo;
		}
		if (style == Defines.AICamera.Static)
		{
			Assert.Equal(Defines.Phase.Battle, gs.currentPhase);
			Assert.Null(area);
			return;
		}
		Assert.NotNull(area);
		// Waits for the camera's lerp time so that it arrives.
		Engine.RunSeconds(camera.lerpSpeedInSeconds);
		// The target is the area's position clamped into xClamp and zClamp, with height ignored;
		// the orbit must come within 1 unit of it.
		Vector3 expected = new Vector3(Mathf.Clamp(area.transform.position.x, camera.xClamp.x, camera.xClamp.y), 0f,
			Mathf.Clamp(area.transform.position.z, camera.zClamp.x, camera.zClamp.y));
		Vector3 orbit = camera.cameraOrbit.position;
		Assert.True(Vector3.Distance(expected, new Vector3(orbit.x, 0f, orbit.z)) < 1f, area.name + " " + expected + " " + orbit);
	}

	[Fact]
	public void ScrollAndPinchZoomAndDragPansTheCameraWithinItsClamps()
	{
		using HostSession host = StartHumanGame();
		// Returns the screen's "camera:" line, with trailing spaces trimmed.
		string Camera() => host.Show().Split('\n').Select(l => l.TrimEnd()).First(l => l.StartsWith("camera:"));
		// The board follows the finger, right after a click: a drag to the right moves the camera left.
		host.Do("drag 100 0");
		Assert.StartsWith("camera: position (-", Camera());
		Assert.EndsWith("zoom -225.0 (-390 to -60)", Camera());
		host.Do("scroll 1");
		// One scroll step moves the zoom from -225 to -210.
		Assert.EndsWith("zoom -210.0 (-390 to -60)", Camera());
		// A pinch zooms by the Zoom speed setting: at twice the speed, twice as far.
		Transform zoom = HostSession.Find<CameraController>("CameraController").mainCamera.transform;
		float before = zoom.localPosition.z;
		host.Do("pinch 400");
		float slow = zoom.localPosition.z - before;
		// The zoom speed is raised only after the first pinch has been measured.
		PlayerPrefs.SetInt(Defines.Setting.ZoomSpeed.ToString(), 10);
		before = zoom.localPosition.z;
		host.Do("pinch 400");
		Assert.True(slow > 0f);
		// The second pinch must move between 1.8 and 2.2 times as far as the first.
		Assert.InRange(zoom.localPosition.z - before, 1.8f * slow, 2.2f * slow);
		// A scroll and a drag this large push the zoom and the position to their clamps: zoom
		// -390, position (-60, 70).
		host.Do("scroll -100");
		host.Do("drag 5000 -5000");
		Assert.Equal("camera: position (-60.0, 70.0), zoom -390.0 (-390 to -60)", Camera());
		// The arrow keys pan the camera.
		Input.SetAxis("Horizontal", 1f);
		host.Do("wait 0.5");
		Input.SetAxis("Horizontal", 0f);
		Assert.StartsWith("camera: position (-", Camera());
		// The arrow key must move the camera off that clamped corner.
		Assert.NotEqual("camera: position (-60.0, 70.0), zoom -390.0 (-390 to -60)", Camera());
	}

	[Fact]
	public void ABoatMoveIsFollowedByTheCamera()
	{
		using HostSession host = StartHumanGame();
		GameController gc = GameState.currentGameState.gc;
		Army army = new Army();
		army.sourceMapArea = HostSession.Find<MapArea>("Boston");
		army.targetMapArea = HostSession.Find<MapArea>("Halifax");
		army.AddUnit(new MapUnit(Defines.Side.British, Defines.UnitType.BritishRegulars, 1));
		CameraController camera = gc.cameraController;
		GameObject followed = null;
		bool done = false;
		// Runs the boat move as a coroutine, and its callback marks it done.
		gc.StartCoroutine(gc.ProcessMovement(Defines.Side.British, Defines.CardSubType.BoatMovement, army, units => done = true));
		for (int i = 0; i < 2000 && !done; i++)
		{
			Engine.Step();
			// Remembers any object the camera follows during the move; once the move is done, the
			// follow must be cleared.
			if (camera.followObject != null) followed = camera.followObject;
		}
		Assert.True(done);
		Assert.NotNull(followed);
		Assert.Null(camera.followObject);
	}

	[Fact]
	public void MusicPlaysARandomTrackThenTheNext()
	{
		using HostSession host = StartHumanGame();
		MusicController music = HostSession.Find<MusicController>("Music");
		AudioSource source = music.audioSource;
		Assert.True(source.isPlaying);
		int index = System.Array.IndexOf(music.musicList, source.clip);
		Assert.True(index >= 0);
		// Jumps to one second before the end of the clip. After a wait of 2, the next track in
		// musicList must be playing, wrapping round; the last of five tracks, index 4, is followed
		// by index 0.
		source.time = source.clip.length - 1f;
		host.Do("wait 2");
		Assert.True(source.isPlaying);
		Assert.Equal(music.musicList[(index + 1) % music.musicList.Length], source.clip);
	}

	[Fact]
	public void TheMusicVolumeSliderSetsTheVolumeOfTheTrackPlaying()
	{
		using HostSession host = StartHumanGame();
		string track = HostSession.Find<MusicController>("Music").audioSource.clip.name;
		string Music() => host.Show().Split('\n').Select(l => l.TrimEnd()).First(l => l.StartsWith("music:"));
		Assert.Equal("music: " + track + ", volume 1", Music());
		host.Do("press SettingsButton");
		// Half way is -40 dB on the mixer's Music group.
		host.Do("set MusicVolume 50");
		// -40 dB is 0.01 as a linear amplitude, since 10 to the power of -40/20 is 0.01.
		Assert.Equal("music: " + track + ", volume 0.01", Music());
	}
}
