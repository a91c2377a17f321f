/*
 * Tests that play whole games through a HostSession and check what they leave behind. Each test
 * starts a game with NewGame or StartGame and then compares the text screen from host.Show with
 * the static GameState.currentGameState. Some tests let computer players run, frame by frame or
 * through host waits, inside loops with a fixed bound so that a stuck game fails instead of
 * hanging. Others set fields of the state, a phase or an AI by hand and call their methods
 * directly. Several tests end by requiring Debug.errorCount to still be zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class NewGameTests
{
	/// <summary>
	/// Player-type values passed for each seat to NewGame and StartGame: 0 for a human player and 1
	/// for an easy computer player.
	/// </summary>
	const int Human = 0, Easy = 1;

	// A new game from the main menu, with tutorials seen, the computer at its fastest and a fixed seed.
	static HostSession NewGame(string scenario, int seed, bool skipDice, params int[] playerTypes)
	{
		HostSession host = new HostSession();
		// Marked seen before the game starts, because an open tutorial sets Time.timeScale to 0
		// and stops play until its OK is pressed.
		HostSession.SeeAllTutorials();
		// The settings are set through the main menu's own settings panel, before StartGame builds
		// the game.
		host.Do("press MainMenu Settings");
		host.Do("set SkipDiceRolling " + (skipDice ? "on" : "off"));
		host.Do("set SkipAnimations on");
		host.Do("set AISpeed Fastest");
		host.Do("set AICamera Static");
		host.Do("press SettingsPanel Back");
		// Seeded right before StartGame, so the random draws from setup onwards start from the
		// test's seed.
		UnityEngine.Random.InitState(seed);
		host.StartGame(scenario, playerTypes);
		return host;
	}

	// Lets the game run until the game-over panel shows, and returns the screen.
	static string PlayToTheEnd(HostSession host)
	{
		// At most 20 waits of 300 each. A game that is still running after them fails, and the
		// last screen goes into the message.
		for (int i = 0; i < 20; i++)
		{
			host.Do("wait 300");
			string screen = host.Show();
			if (screen.Contains("Result: ")) return screen;
		}
		throw new Exception("the game did not end:\n" + host.Show());
	}

	static string Line(string screen, string label)
	{
		// Takes the first screen line that starts with the label and returns the rest of it,
		// trimmed; "Result: Draw!" with "Result:" gives "Draw!". First throws when no line
		// matches, so a missing label fails the test.
		return screen.Split('\n').First(l => l.StartsWith(label)).Substring(label.Length).Trim();
	}

	[Theory]
	[InlineData("Scenario1775", "1775 Campaign Scenario")]
	[InlineData("Scenario1775Short", "1775 Short Scenario")]
	[InlineData("ScenarioQuebec", "Siege of Quebec")]
	public void ANewGameShowsItsScenarioUnitsCardsAndFlags(string toggle, string name)
	{
		using HostSession host = NewGame(toggle, 1, true, Human, Easy, Human, Easy);
		GameState gs = GameState.currentGameState;
		string screen = host.Show();
		Assert.Contains("ScenarioName: " + name, screen);
		Assert.Contains("History: " + gs.scenario.history, screen);
		Assert.Contains("VictoryConditions: " + gs.scenario.victoryConditions, screen);
		// The two Contains checks would also pass for empty texts, so the lengths are checked as
		// well.
		Assert.True(gs.scenario.history.Length > 20 && gs.scenario.victoryConditions.Length > 20);

		foreach (UnitPlacement placement in gs.scenario.unitPlacements)
		{
			MapArea area = gs.gc.GetMapArea(placement.mapArea);
			foreach (MapUnit unit in placement.mapUnits)
			{
				// After setup, each listed unit's count must equal what its area holds of that
				// unit type for that side.
				Assert.Equal(unit.count, area.GetUnitTypeCount(unit.type, unit.side));
			}
		}
		foreach (Player player in gs.players)
		{
			Assert.True(player.cardsInHand.Count >= 3, player.faction + " holds " + player.cardsInHand.Count + " cards");
			Assert.Contains(player.cardsInHand, c => c.type == Defines.CardType.Movement);
			// With Human, Easy, Human, Easy, only the BritishRegulars and ContinentalArmy factions
			// may be human; every other faction must be played by the computer.
			Assert.Equal(player.faction != Defines.Faction.BritishRegulars && player.faction != Defines.Faction.ContinentalArmy, player.isAI);
		}
		// Each flag shows the side that holds its colony (1775) or its victory-point area (Quebec).
		List<KeyValuePair<Defines.Side, FlagData>> flags = gs.flagByColony.Select(f => KeyValuePair.Create(gs.colonyControl[f.Key], f.Value))
			.Concat(gs.flagByMapArea.Select(f => KeyValuePair.Create(f.Key.controlledBy, f.Value))).ToList();
		// Colony flags and area flags together must number as many as the scenario lists.
		Assert.Equal(gs.scenario.flags.Count, flags.Count);
		// At least one flag belongs to a side, so the colour check below covers more than the
		// neutral cloth.
		Assert.Contains(flags, f => f.Key != Defines.Side.Neutral);
		foreach (KeyValuePair<Defines.Side, FlagData> flag in flags)
		{
			// American picks flagUS, British picks flagGB, and any other side picks flagNeutral.
			Material expected = flag.Key == Defines.Side.American ? flag.Value.flagUS : flag.Key == Defines.Side.British ? flag.Value.flagGB : flag.Value.flagNeutral;
			Assert.Same(expected, flag.Value.flagCloth.GetComponent<Renderer>().material);
		}
	}

	[Fact]
	public void ClosingTheScenarioPanelStartsTheRoundAndAComputerPlayerPlaysItsPhases()
	{
		using HostSession host = NewGame("Scenario1775", 2, true, Easy, Easy, Easy, Easy);
		GameState gs = GameState.currentGameState;
		// Pressed here and not through the host, which would let the game run on before the next line.
		HostSession.Find<ScenarioInfoPanelController>("ScenarioInfoPanel").OnClose();
		// One frame lets the closing take effect before the screen is read.
		Engine.RunFrames(1);
		string screen = host.Show();
		Assert.Contains("Round: 0", screen);
		Assert.Contains("FactionText: " + gs.playerOrder[0].ToString().ToWords(), screen);
		// The order holds four different factions, so each player takes exactly one turn per
		// round.
		Assert.Equal(4, gs.playerOrder.Distinct().Count());
		// Kept because the order is read again after round 1 has begun, and the assertions then
		// use that later order.
		Defines.Faction firstOfRound0 = gs.playerOrder[0];

		// Round 0 is the Additional Units phase of each player; then the first player of round 1 plays its three phases.
		List<string> seen = new List<string>();
		// Runs until the second player of round 1 is up, for at most 20000 frames.
		for (int frame = 0; frame < 20000 && !(gs.round == 1 && gs.playerOrderIndex == 1); frame++)
		{
			// Math.Min keeps the lookup inside the four-entry order when playerOrderIndex goes
			// past the last player.
			string now = gs.round + " " + gs.playerOrder[Math.Min(gs.playerOrderIndex, 3)] + " " + gs.currentPhase;
			// Only changes are recorded, so seen lists each state once per run of frames, such as
			// "0 ContinentalArmy AdditionalUnits".
			if (seen.Count == 0 || seen[seen.Count - 1] != now) seen.Add(now);
			Engine.RunFrames(1);
		}
		Defines.Faction first = gs.playerOrder[0];
		Assert.Equal(1, gs.round);
		Assert.Contains("0 " + firstOfRound0 + " AdditionalUnits", seen);
		Assert.Contains("0 " + gs.playerOrder.Last() + " AdditionalUnits", seen);
		Assert.Contains("1 " + first + " Reinforcements", seen);
		Assert.Contains("1 " + first + " Movement", seen);
		Assert.Contains("1 " + first + " Battle", seen);
		// Once the first player's three phases are done, the faction text names the second player.
		Assert.Equal(gs.playerOrder[1].ToString().ToWords(), Line(host.Show(), "FactionText:"));
		Assert.Equal(0, Debug.errorCount);
	}

	[Theory]
	[InlineData("Scenario1775Short", 2, Easy)]
	[InlineData("ScenarioQuebec", 1, Easy)]
	[InlineData("Scenario1775", 1, Easy)]
	public void FourComputerPlayersPlayTheGameToItsEnd(string scenario, int seed, int level)
	{
		using HostSession host = NewGame(scenario, seed, true, level, level, level, level);
		// Closing the scenario panel starts the first round.
		host.Do("press ScenarioInfoPanel OnClose");
		string screen = PlayToTheEnd(host);
		GameState gs = GameState.currentGameState;
		// A fixed end at its round; a variable end once a side has played both truce cards, or at the last round.
		bool truce = gs.players.GroupBy(p => p.side).Any(side => side.Count(p => p.truceCardPlayed) == 2);
		// A fixed ending must stop exactly at gameEndTurn. A variable ending stops at gameMaxTurn,
		// or earlier at or after gameEndTurn once a truce is in play.
		if (gs.scenario.gameEndType == Defines.GameEndType.Fixed) Assert.Equal(gs.scenario.gameEndTurn, gs.round);
		else Assert.True(gs.round == gs.scenario.gameMaxTurn || (gs.round >= gs.scenario.gameEndTurn && truce));

		int american = int.Parse(Line(screen, "AmericanScore:")), british = int.Parse(Line(screen, "BritishScore:"));
		// The higher score wins and equal scores draw; 12 to 9 gives "American Victory!".
		string result = american > british ? "American Victory!" : british > american ? "British Victory!" : "Draw!";
		Assert.Equal(result, Line(screen, "Result:"));
		// The board stays listed; in a victory-point scenario its cities' holders add up to the score.
		Assert.Contains("board:", screen);
		if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints)
		{
			// Sums the numbers of every "N VP, held by Side)" on the screen; 3 and 2 held by
			// American give 5.
			int Held(string side) => Regex.Matches(screen, @"(\d+) VP, held by " + side + @"\)").Sum(m => int.Parse(m.Groups[1].Value));
			Assert.Equal((american, british), (Held("American"), Held("British")));
		}
		Assert.Contains("Side: American", screen);
		Assert.Contains("Side: British", screen);
		Assert.Contains("Stat: Battles Won", screen);
		Assert.Contains(gs.events, e => e is BattleHitEvent);
		// Each of the four factions placed units at least once.
		Assert.Equal(4, gs.events.OfType<UnitPlacedEvent>().Select(e => e.sourceFaction).Distinct().Count());
		Assert.Contains(gs.events, e => e is GameResultEvent);
		Assert.Equal(0, Debug.errorCount);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void BattlesEndInRealRolls(bool skipDice)
	{
		using HostSession host = NewGame("Scenario1775Short", 4, skipDice, Easy, Easy, Easy, Easy);
		host.Do("press ScenarioInfoPanel OnClose");
		GameState gs = GameState.currentGameState;
		List<DiceResult> rolls = new List<DiceResult>();
		// Waits in steps of 10, up to 200 times, until the battle events hold 12 dice results. The
		// list is rebuilt from all events on each pass.
		for (int i = 0; i < 200 && rolls.Count < 12; i++)
		{
			host.Do("wait 10");
			rolls = gs.events.OfType<BattleDiceResultEvent>().SelectMany(e => e.diceResults).ToList();
		}
		Assert.True(rolls.Count >= 12, "only " + rolls.Count + " dice rolled");
		// Every face rolled must belong to the die of that unit type.
		foreach (DiceResult roll in rolls) Assert.Contains(roll.diceSide, Dice.diceValueLookupByUnitType[roll.unitType]);
		// More than one distinct face shows that the rolls are not fixed.
		Assert.True(rolls.Select(r => r.diceSide).Distinct().Count() > 1);
		Assert.Contains(gs.events, e => e is BattleResultEvent);
		Assert.Equal(0, Debug.errorCount);
	}

	[Theory]
	[InlineData(Defines.Side.American, Easy, true)]
	[InlineData(Defines.Side.British, Easy, false)]
	[InlineData(Defines.Side.American, Human, false)]
	public void AHuman1775WinAgainstTheComputerReportsItsAchievement(Defines.Side winner, int britishRegulars, bool reported)
	{
		using HostSession host = NewGame("Scenario1775", 4, true, britishRegulars, Easy, Human, Easy);
		GameState gs = GameState.currentGameState;
		// Cleared so that only reports from this game count.
		Social.reported.Clear();
		// The winner gets 9 colonies and the other side 3; 1 minus the winner's index gives the
		// other side.
		gs.colonyCountValue[(int)winner] = 9;
		gs.colonyCountValue[1 - (int)winner] = 3;
		gs.EndGame();
		// Only the first case is reported: an American win while the BritishRegulars seat is
		// played by the computer. A British win, or an American win against a human
		// BritishRegulars player, reports nothing.
		Assert.Equal(reported, Social.reported.Any(r => r.Key == AchievementManager.americanWin && r.Value == 100.0));
		Assert.DoesNotContain(Social.reported, r => r.Key == AchievementManager.britishWin);
	}

	// A computer player reckons with what each side holds: in a simulated battle the natives' hits fall on the other side,
	// an army bonus card adds to a movement card's weight, an army takes no unit its area lacks, a boat army holds at most
	// three units, and of the areas that can send a boat army to the boat card's fixed target the best weighted sends it.
	[Fact]
	public void AComputerPlayerWeighsBattlesCardsAndArmiesByWhatTheyHold()
	{
		using HostSession host = NewGame("Scenario1775", 6, true, Human, Human, Human, Human);
		host.Do("press ScenarioInfoPanel OnClose");
		GameState gs = GameState.currentGameState;
		Player player = gs.GetCurrentPlayer();
		// The game has four humans, so the current player is turned into a FullAI computer player
		// here.
		BaseAI ai = player.ai = new FullAI(gs);
		player.isAI = true;
		List<MapUnit> units = new List<MapUnit> { new MapUnit(Defines.Side.American, Defines.UnitType.French, 1), new MapUnit(Defines.Side.British, Defines.UnitType.NativeAmericans, 4) };
		Assert.True(ai.GetSimulatedCombatSuccessChance(Defines.Side.American, units, 100) < 1);

		Army army = new Army();
		// Picks an area that holds units of the player's side but none of the player's own unit
		// type.
		army.sourceMapArea = gs.gc.GetMapAreas().First(a => a.GetUnitTypeCount(player.side) > 0 && a.GetUnitTypeCount((Defines.UnitType)player.faction) == 0);
		ai.AddOptimizedUnits(army);
		Assert.DoesNotContain(army.GetUnits(), u => u.type == (Defines.UnitType)player.faction);

		gs.currentPhase = Defines.Phase.Movement;
		MovementPhase phase = (MovementPhase)gs.phaseLookup[Defines.Phase.Movement];
		phase.SetupPhase(false);
		Card card = player.cardsInHand.First(c => c.type == Defines.CardType.Movement);
		// The same seed before both calls means both weighings draw the same random numbers and
		// differ only by the bonus card.
		UnityEngine.Random.InitState(7);
		int weight = ai.GetMovementCardWeight(phase, card);
		UnityEngine.Random.InitState(7);
		Assert.True(ai.GetMovementCardWeight(phase, card, CardDeck.fullCardDeck.GetCardByUID("BR13")) > weight);

		Card boat = CardDeck.fullCardDeck.GetCardByUID("BR08");
		phase.selectedCard = boat;
		phase.stage = Defines.MovementPhaseStage.CreateArmy;
		phase.UpdateMovementNumbers();
		phase.fixedTargetMapArea = gs.gc.GetMapArea("NewHaven");
		phase.HighlightCreateArmyMapAreas(boat, gs.gc.mapColorClear);
		// Six more of the player's units in every area that can form an army, so each has more
		// than a boat can carry.
		foreach (MapArea area in phase.validArmyCreateMapAreaList) area.AddMapUnit(new MapUnit(player.faction, 6));
		player.aiDifficulty = Defines.AIDifficulty.Easy;
		// A single MoveNext runs the coroutine only up to its first yield, which is far enough for
		// the army to be formed.
		ai.ProcessMovementPhase().MoveNext();
		Assert.True(phase.currentArmy.GetUnitCount() <= MovementPhase.boatUnitLimit);
		player.aiDifficulty = Defines.AIDifficulty.Hard;
		// The best area is worked out with the AI's own weights under Hard, before the phase is
		// run on.
		MapArea best = phase.validArmyCreateMapAreaList.OrderByDescending(a => ai.GetWeightedArmy(boat, a, phase.fixedTargetMapArea).weight).First();
		phase.UpdatePhase();
		// Runs at most 2000 frames, until the first army move is recorded.
		for (int frame = 0; frame < 2000 && !gs.events.OfType<MoveArmyEvent>().Any(); frame++) Engine.RunFrames(1);
		Assert.Same(best, gs.events.OfType<MoveArmyEvent>().First().army.sourceMapArea);
	}

	[Fact]
	public void AHumanSideWinningThreeBattlesInATurnReportsItsAchievement()
	{
		using HostSession host = NewGame("Scenario1775Short", 5, true, Human, Human, Human, Human);
		host.Do("press ScenarioInfoPanel OnClose");
		GameState gs = GameState.currentGameState;
		// enemy is the other of the two sides.
		Defines.Side side = gs.GetCurrentPlayer().side, enemy = side == Defines.Side.American ? Defines.Side.British : Defines.Side.American;
		gs.currentPhase = Defines.Phase.Battle;
		BattlePhase battle = (BattlePhase)gs.phaseLookup[Defines.Phase.Battle];
		battle.SetupPhase(false);
		Social.reported.Clear();

		// A battle lost, then three won: the achievement comes with the third win.
		List<MapArea> areas = gs.gc.GetMapAreas().Where(a => a.GetUnitTypeCount(enemy) > 0 && a.GetUnitTypeCount(side) == 0).Take(1)
			.Concat(gs.gc.GetMapAreas().Where(a => a.GetUnitTypeCount(side) > 0 && a.GetUnitTypeCount(enemy) == 0).Take(3)).ToList();
		for (int i = 0; i < areas.Count; i++)
		{
			battle.selectedMapArea = areas[i];
			// Each chosen area holds only one side's units, so its battle counts as resolved at
			// once.
			Assert.True(battle.CheckResolved());
			// The first area is a loss, so the achievement must appear at index 3, the third win,
			// and not before.
			Assert.Equal(i == 3, Social.reported.Any(r => r.Key == AchievementManager.decimate));
		}
	}

	[Fact]
	public void TheGameSceneStartedWithoutTheMenuSetsUpTheFullScenarioForComputerPlayers()
	{
		using HostSession host = new HostSession();
		// Without the menu's NewGameParams object, loading the Game scene must fall back to the
		// full campaign with computer players only.
		UnityEngine.Object.DestroyImmediate(GameObject.Find(NewGameParams.gameObjectName));
		SceneManager.LoadScene("Game");
		Engine.RunFrames(1);
		Assert.Contains("ScenarioName: 1775 Campaign Scenario", host.Show());
		Assert.All(GameState.currentGameState.players, p => Assert.True(p.isAI));
		Assert.Equal(0, Debug.errorCount);
	}

	[Fact]
	public void AClickWhereAComputerPlayerPlacesItsSpawnCardsUnitsLeavesThemToIt()
	{
		using HostSession host = new HostSession();
		HostSession.SeeAllTutorials();
		UnityEngine.Random.InitState(6);
		host.StartGame("Scenario1775Short", Human, Human, Easy, Human);
		host.Do("wait");
		GameState gs = GameState.currentGameState;
		// Seat 2's first card is replaced by CA11 before play starts.
		gs.players[2].cardsInHand[0] = CardDeck.fullCardDeck.GetCardByUID("CA11");
		HostSession.Find<ScenarioInfoPanelController>("ScenarioInfoPanel").OnClose();
		Assert.Equal(Defines.Faction.ContinentalArmy, gs.playerOrder[0]);
		ReinforcementsPhase phase = (ReinforcementsPhase)gs.phaseLookup[Defines.Phase.Reinforcements];
		// Runs until the reinforcements phase reaches its Spawn stage and an area is highlighted,
		// for at most 1000 frames.
		for (int i = 0; i < 1000 && (phase.stage != Defines.ReinforcementsPhaseStage.Spawn || !gs.gc.GetMapAreas().Any(a => a.highlighted)); i++) Engine.RunFrames(1);
		// The click lands while the computer player is placing, and it must not make any error get
		// logged.
		host.Do("click " + gs.gc.GetMapAreas().First(a => a.highlighted).name);
		host.Do("wait 20");
		Assert.Equal(0, Debug.errorCount);
	}
}
