/*
 * Tests saving and loading end to end through a HostSession, which drives the game with named
 * presses, clicks and waits and returns a text dump of the screen. Most tests start a four-human
 * game with HumanGame, save through the save panel or the phase autosave in slot 0, and read the
 * save files in the session's data directory. Load tests keep that directory, dispose the first
 * session and open a second HostSession on it. The restored GameState is then compared with the
 * one captured before the save. Other tests cover overwrite confirmation, refusal of a save from
 * another version, and when saving is locked.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class SaveLoadTests
{
	// A new game with four human players, past the scenario's info panel and the tap-to-start screen.
	private static HostSession HumanGame(string scenario = "Scenario1775Short")
	{
		HostSession host = new HostSession();
		HostSession.SeeAllTutorials();
		// The four numbers set each player's control; 0 is a human seat here, and
		// ComputerPlayersPlayOnAfterALoad shows 1 giving a FullAI player.
		host.StartGame(scenario, 0, 0, 0, 0);
		host.Do("wait");
		host.Do("press ScenarioInfoPanel OnClose");
		host.Do("click FactionChangeButton");
		return host;
	}

	private static string SavePath(HostSession host, int slot)
	{
		// Each slot is its own file in the data directory, for example slot 1 is "1.save"; slot 0
		// is the one the phase autosave writes.
		return Path.Combine(host.dataDir, slot + ".save");
	}

	private static string SavedPhase(HostSession host, int slot)
	{
		// Reads the phase name stored under gameState.currentPhase in that slot's save.
		return (string)JsonNode.Parse(File.ReadAllText(SavePath(host, slot)))["gameState"]["currentPhase"];
	}

	[Fact]
	public void TheSaveButtonOpensThePanelAndAnEmptySlotIsWritten()
	{
		using HostSession host = HumanGame();
		host.Do("press SaveGameButton");
		Assert.Contains("SaveGamePanel buttons:", host.Show());
		// Slot 1 starts empty, so the next press must write at once without an overwrite prompt.
		Assert.False(File.Exists(SavePath(host, 1)));

		host.Do("press SaveSlot1");
		Assert.True(File.Exists(SavePath(host, 1)));
		string screen = host.Show();
		Assert.DoesNotContain("Are you sure", screen);
		string slot = screen.Substring(screen.IndexOf("SaveSlot1:"));
		// The slot entry must show a time and date, the scenario's display name and the round
		// text, whose label itself begins with "Round:".
		Assert.Matches(@"^SaveSlot1: \(button\)\s+Time: \d+:\d\d.* \S+\s+ScenarioName: 1775 Short Scenario\s+Round: Round: 1", slot);
		// Carriage returns are stripped so the newline match works whatever line endings the dump
		// uses.
		Assert.StartsWith("SaveSlot2: (button)\n  NoSave: Empty", screen.Substring(screen.IndexOf("SaveSlot2:")).Replace("\r", ""));
	}

	[Fact]
	public void SavingToAUsedSlotAsksToConfirmTheOverwrite()
	{
		using HostSession host = HumanGame();
		host.Do("press SaveGameButton");
		host.Do("press SaveSlot2");
		DateTime old = new DateTime(2000, 1, 1);
		// Backdating the file lets the test tell whether a later press rewrote it, without
		// depending on clock resolution.
		File.SetLastWriteTime(SavePath(host, 2), old);

		host.Do("press SaveSlot2");
		Assert.Contains("SaveText: Are you sure you want to overwrite 'Save 2'", host.Show());
		host.Do("press SaveConfirmPanel OnCancelButton");
		Assert.DoesNotContain("Are you sure", host.Show());
		// Cancelling must leave the earlier save untouched.
		Assert.Equal(old, File.GetLastWriteTime(SavePath(host, 2)));

		host.Do("press SaveSlot2");
		host.Do("press SaveConfirmPanel OnConfirmButton");
		Assert.DoesNotContain("Are you sure", host.Show());
		Assert.NotEqual(old, File.GetLastWriteTime(SavePath(host, 2)));
	}

	[Theory]
	[InlineData("Scenario1775Short", "Reinforcements")]
	[InlineData("Scenario1775", "AdditionalUnits")]
	public void AHumanPlayersPhaseWritesTheAutoSave(string scenario, string phase)
	{
		using HostSession host = HumanGame(scenario);
		// Simply starting the game writes the autosave, and the first human phase it records
		// depends on the scenario.
		Assert.Equal(phase, SavedPhase(host, 0));
		host.Do("press SaveGameButton");
		Assert.Contains("SaveSlot0: (button)\n  Time:", host.Show().Replace("\r", ""));
	}

	[Fact]
	public void AHumanPlayersBattlePhaseWritesTheAutoSave()
	{
		using HostSession host = HumanGame();
		// Deleting the autosave first means the check below passes only if entering Battle writes
		// a new one.
		File.Delete(SavePath(host, 0));
		GameState gs = GameState.currentGameState;
		gs.currentPhase = Defines.Phase.Battle;
		gs.SetupCurrentPhase(true);
		Assert.Equal("Battle", SavedPhase(host, 0));
	}

	// The Reinforcements phase starts a turn without status effects; in the Battle phase they are kept.
	[Fact]
	public void StatusEffectsComeBackWithTheBattlePhase()
	{
		string dataDir;
		using (HostSession host = HumanGame())
		{
			dataDir = host.dataDir;
			GameState gs = GameState.currentGameState;
			gs.currentPhase = Defines.Phase.Battle;
			gs.SetupCurrentPhase(true);
			// Added after the phase setup, so the effect is live when the save is made.
			gs.activeStatusEffects.Add(Defines.StatusEffect.FreeAttackRoll);
			host.Do("press SaveGameButton");
			host.Do("press SaveSlot1");
		}
		// A second session on the same directory stands in for restarting the game and loading
		// from disk.
		using (HostSession host = new HostSession(dataDir))
		{
			host.Do("press MainMenu LoadGame");
			host.Do("press LoadSlot1");
			host.Do("wait");
			Assert.Contains("PhaseImage: <Battle Phase>", host.Show());
			Assert.Equal(new[] { Defines.StatusEffect.FreeAttackRoll }, GameState.currentGameState.activeStatusEffects);
			// The status effect panel must hold exactly one child after the load.
			Assert.Equal(1, GameState.currentGameState.gc.statusEffectPanel.transform.childCount);
		}
	}

	[Theory]
	[InlineData("Scenario1775Short")]
	[InlineData("ScenarioQuebec")]
	public void LoadGameListsTheSlotsAndRestoresTheGame(string scenario)
	{
		string dataDir, before, history;
		GameState saved;
		int reinforcements;
		using (HostSession host = HumanGame(scenario))
		{
			dataDir = host.dataDir;
			// Some of everything a save holds: a placed reinforcement and a moved army (events), moving and fled units,
			// and a played truce card.
			GameState gs = GameState.currentGameState;
			// A highlighted area is a valid placement target in the opening Reinforcements phase,
			// and clicking it places a unit.
			MapArea placed = gs.gc.GetMapAreas().First(a => a.highlighted);
			host.Do("click " + placed.name);
			// The army goes from the placed area to that area's first land neighbour.
			Army moved = new Army { sourceMapArea = placed, targetMapArea = placed.landNeighbours[0].GetComponent<MapArea>() };
			moved.AddUnit(new MapUnit(Defines.Side.American, Defines.UnitType.ContinentalArmy, 2));
			gs.AddEvent(new MoveArmyEvent(Defines.Faction.ContinentalArmy, moved));
			placed.AddMovingUnit(new MapUnit(Defines.Side.British, Defines.UnitType.Hessians, 2));
			gs.gc.fled.AddMapUnit(new MapUnit(Defines.Side.Neutral, Defines.UnitType.NativeAmericans, 3));
			gs.players[2].truceCardPlayed = true;
			gs.UpdateTruceIndicators();
			host.Do("press SaveGameButton");
			host.Do("press SaveSlot2");
			host.Do("press SaveCancelButton");
			host.Do("press EventHistoryButton");
			before = host.Show();
			history = gs.gc.eventHistoryText.text;
			// Kept so the loaded state can be checked as a different instance with equal contents.
			saved = gs;
			reinforcements = gs.gc.reinforcements.GetUnitTypeCount((Defines.UnitType)gs.GetCurrentPlayer().faction);
		}

		using (HostSession host = new HostSession(dataDir))
		{
			host.Do("press MainMenu LoadGame");
			string slots = host.Show().Replace("\r", "");
			// Slot 1 was never written here, so its load entry is locked and empty.
			Assert.Contains("LoadSlot1: (button) (locked)\n  NoSave: Empty", slots);
			Assert.Contains("LoadSlot2: (button)\n  Time:", slots);
			host.Do("press LoadSlot2");
			host.Do("wait");
			host.Do("press EventHistoryButton");
			string after = host.Show();
			GameState gs = GameState.currentGameState;
			Assert.NotSame(saved, gs);
			// The same screen: round, phase and its state, colony control or victory points, truce indicators, board, hand,
			// history; only the undo of the placements made before the save is gone. The music starts a random track on each load.
			after = after.Replace(after.Split('\n').First(l => l.StartsWith("music:")), before.Split('\n').First(l => l.StartsWith("music:")));
			// Compares everything from the round text down, after the undo button is treated as
			// unlocked.
			Assert.Equal(before.Substring(before.IndexOf("RoundText:")), after.Substring(after.IndexOf("RoundText:")).Replace("UndoButton: (button) (locked)", "UndoButton: (button)"));
			foreach (string text in new[] { "RoundText: Round: 1", "PhaseImage: <Reinforcements Phase>", "units available. (",
				"Continental Army played its truce card", "fled: 3 Native Americans", "; moving: 2 Hessians" })
			{
				Assert.Contains(text, after);
			}
			Assert.Equal(saved.playerOrder, gs.playerOrder);
			Assert.Equal(saved.playerOrderIndex, gs.playerOrderIndex);
			Assert.Equal(reinforcements, gs.gc.reinforcements.GetUnitTypeCount((Defines.UnitType)gs.GetCurrentPlayer().faction));
			Assert.Equal(saved.colonyControl, gs.colonyControl);
			// Hands and decks must match card by card, by uid, for all four players.
			for (int i = 0; i < 4; i++)
			{
				Assert.Equal(saved.players[i].cardsInHand.Select(c => c.uid), gs.players[i].cardsInHand.Select(c => c.uid));
				Assert.Equal(saved.players[i].cardDeck.cards.Select(c => c.uid), gs.players[i].cardDeck.cards.Select(c => c.uid));
			}
			// Events are new objects after a load, so they are compared by type and order.
			Assert.Equal(saved.events.Select(e => e.GetType()), gs.events.Select(e => e.GetType()));
			Assert.NotEmpty(gs.events);
			Assert.Equal(history, gs.gc.eventHistoryText.text);
			Assert.Contains(" moved 2 x ", history);
			// The load must log no errors.
			Assert.Equal(0, Debug.errorCount);
		}
	}

	[Fact]
	public void ComputerPlayersPlayOnAfterALoad()
	{
		string dataDir;
		using (HostSession host = new HostSession())
		{
			dataDir = host.dataDir;
			HostSession.SeeAllTutorials();
			// Player 0 is human and players 1 to 3 are computers.
			host.StartGame("Scenario1775", 0, 1, 1, 1);
			host.Do("wait");
			host.Do("press ScenarioInfoPanel OnClose");
			host.Do("wait");
			Assert.Equal("AdditionalUnits", SavedPhase(host, 0));
		}
		using (HostSession host = new HostSession(dataDir))
		{
			host.Do("press MainMenu LoadGame");
			host.Do("press LoadSlot0");
			host.Do("wait");
			GameState gs = GameState.currentGameState;
			Assert.All(gs.players.Skip(1), p => Assert.Equal("FullAI", p.ai.GetType().Name));
			Assert.Null(gs.players[0].ai);
			// Places units for up to five clicks until the end phase button shows without the
			// locked mark.
			for (int i = 0; i < 5 && !host.Show().Contains("EndPhaseButton: (button)\n"); i++)
			{
				host.Do("click " + gs.gc.GetMapAreas().First(a => a.highlighted).name);
			}
			host.Do("press EndPhaseButton");
			// Gives the computer players time to take their turns; the game must go on without
			// errors and still be in round 1.
			host.Do("wait 30");
			Assert.Equal(1, gs.round);
			Assert.Equal(0, Debug.errorCount);
		}
	}

	[Fact]
	public void ASaveOfAnotherVersionIsRefused()
	{
		using HostSession host = new HostSession();
		// Writes slot 1's save directly, with a version one above the current one, so it can be
		// listed but must not load.
		using (ES2Writer writer = ES2Writer.Create("1.save"))
		{
			writer.Write(NewGameParams.saveVersion + 1, "saveVersion");
			writer.Write("10:00 1/1/2000", "time");
			writer.Write("1775 Short Scenario", "scenarioName");
			writer.Write(2, "round");
			writer.Save();
		}
		host.Do("press MainMenu LoadGame");
		Assert.Contains("ScenarioName: 1775 Short Scenario", host.Show());
		host.Do("press LoadSlot1");
		host.Do("wait");
		// The refused save is deleted, and the panel stays open with the slot now shown as empty.
		Assert.False(File.Exists(SavePath(host, 1)));
		string screen = host.Show();
		Assert.Contains("This save was made by another version of the game", screen);
		Assert.Contains("LoadSlot1: (button)\n  NoSave: Empty", screen.Replace("\r", ""));
		Assert.Contains("LoadGamePanel buttons:", screen);
	}

	[Fact]
	public void SaveIsDisabledDuringAComputerTurnAndInMultiplayer()
	{
		using HostSession host = new HostSession();
		HostSession.SeeAllTutorials();
		// All four seats are computers, so the current turn is a computer's and saving is locked.
		host.StartGame("Scenario1775Short", 1, 1, 1, 1);
		host.Do("press ScenarioInfoPanel OnClose");
		Assert.Contains("SaveGameButton: (button) (locked)", host.Show());
		Assert.Contains("is locked", host.Do("press SaveGameButton"));

		GameState gs = GameState.currentGameState;
		gs.isMultiplayer = true;
		// With multiplayer set, asking to enable saving must still leave the button off.
		gs.gc.SaveEnabled(true);
		Assert.False(gs.gc.saveGameButton.interactable);
		// A direct call to Save must write nothing in multiplayer either.
		gs.gc.saveGameController.Save(3, true);
		Assert.False(File.Exists(SavePath(host, 3)));
	}
}
