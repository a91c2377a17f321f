/*
 * Plays human turns through the host's text commands and checks the game state that results. Each
 * test gets a fresh HostSession from Start, which reseeds Unity's random generator until the
 * wanted faction opens the turn order. Helpers then click areas, set sliders and press buttons,
 * and each command fails the test if its output holds "! " or an error was logged. Some tests also
 * set state directly to force a case: they add units, give cards or load the dice. LoadDice
 * overwrites the shared Dice table, and Dispose restores it from the copy taken when the test
 * object is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Human turns: every phase played by hand through the host's commands.
public class HumanTurnTests : IDisposable
{
	/// <summary>
	/// Replaced on each seed tried by Start and null until then, which is why Dispose and Start use
	/// ?. on it.
	/// </summary>
	private HostSession session;
	/// <summary>
	/// A copy of the table's entries taken at construction. LoadDice puts in new arrays instead of
	/// writing into the old ones, so the arrays kept here still hold the real faces when Dispose
	/// puts them back.
	/// </summary>
	private readonly Dictionary<Defines.UnitType, Defines.DiceSide[]> dieFaces = new Dictionary<Defines.UnitType, Defines.DiceSide[]>(Dice.diceValueLookupByUnitType);

	/// <summary>
	/// Read anew on every use, so after Start replaces the session it refers to the new game rather
	/// than a disposed one.
	/// </summary>
	private static GameState gs { get { return GameState.currentGameState; } }
	private static Player player { get { return gs.GetCurrentPlayer(); } }

	// A new game in which the given faction plays first (the order is drawn at random: the draw is seeded until it
	// comes out so), past the scenario panel and the "tap to start your turn" button. Types: 0 Human, 1 Easy, ...
	private void Start(string scenario, Defines.Faction first, params int[] types)
	{
		// There is no upper bound: the loop ends only when the seeded draw puts the wanted faction
		// first. Each try disposes the previous session and starts over, and the seed is set just
		// before StartGame so the same seed always gives the same order.
		for (int seed = 0; ; seed++)
		{
			session?.Dispose();
			session = new HostSession();
			HostSession.SeeAllTutorials();
			UnityEngine.Random.InitState(seed);
			// With no types given, all four factions are human.
			session.StartGame(scenario, types.Length > 0 ? types : new[] { 0, 0, 0, 0 });
			session.Do("press ScenarioInfoPanel OnClose");
			if (gs.playerOrder[0] == first) break;
		}
		// Goes through the checking Do, unlike the commands inside the loop, whose output is not
		// checked.
		Do("click FactionChangeButton");
	}

	/// <summary>
	/// Fails the test on any command whose output contains "! " or after which Debug.errorCount is
	/// not zero. Commands that are expected to be refused go to session.Do directly instead.
	/// </summary>
	private string Do(string command)
	{
		string output = session.Do(command);
		Assert.DoesNotContain("! ", output);
		Assert.Equal(0, Debug.errorCount);
		return output;
	}

	/// <summary>
	/// In the order GetMapAreas gives, which callers rely on when they take the first or last
	/// entry.
	/// </summary>
	private static List<MapArea> Highlighted()
	{
		return gs.gc.GetMapAreas().Where(a => a.highlighted).ToList();
	}

	private static int Count(string area, Defines.UnitType type)
	{
		return gs.gc.GetMapArea(area).GetUnitTypeCount(type);
	}

	private static string Help()
	{
		return gs.gc.helpText.text;
	}

	// Puts cards of the deck in the current player's hand (in place of the first ones) and lets the phase highlight them.
	private static void GiveCard(params string[] uids)
	{
		player.HideCards();
		// Slots are written from index 0, so giving three cards replaces the first three in hand,
		// and a second GiveCard writes over the first one's cards.
		for (int i = 0; i < uids.Length; i++) player.cardsInHand[i] = CardDeck.fullCardDeck.GetCardByUID(uids[i]);
		player.ShowCards();
		gs.phaseLookup[gs.currentPhase].UpdatePhase();
		// One frame step lets the refreshed highlights take effect before the next command looks
		// at them.
		Engine.RunFrames(1);
	}

	// Selects a card in hand and uses it, as its tick does.
	private void UseCard(string uid)
	{
		// The card object is found by its uid with "(Clone)" appended. OnCardClick selects the
		// card, and OnTickClick then plays it.
		Do("press CardHand/" + uid + "(Clone) OnCardClick");
		Do("press CardHand/" + uid + "(Clone) OnTickClick");
	}

	// The faction (British Regulars unless told) in its Movement phase, reinforcements placed.
	private void StartMovement(Defines.Faction faction = Defines.Faction.BritishRegulars)
	{
		Start("Scenario1775Short", faction);
		// The phase ends only after every reinforcement is placed, so EndPhaseButton moves on to
		// Movement.
		PlaceAll();
		Do("press EndPhaseButton");
		Assert.Equal(Defines.Phase.Movement, gs.currentPhase);
	}

	// Picks a highlighted area's units (the slider of the type to the given count) and moves them to a highlighted area.
	private void MoveArmy(string from, int count, string to, string slider = "BritishRegularsSlider")
	{
		Do("click " + from);
		Do("set " + slider + " " + count);
		Do("press CreateButton");
		// The destination must be highlighted before it is clicked, so a move to a wrong area
		// fails here instead of passing with nothing moved.
		Assert.Contains(gs.gc.GetMapArea(to), Highlighted());
		Do("click " + to);
		// The wait lets the move finish before the caller checks the counts.
		Do("wait");
	}

	// British Regulars in their Battle phase with one battle: their army moved from Boston into Western Massachusetts,
	// made bigger for a longer fight.
	private void StartBritishBattle(params string[] cards)
	{
		StartMovement();
		GiveCard("BR02");
		UseCard("BR02");
		// Two regulars moved in and four added make six British Regulars in Western Massachusetts.
		// BattleWithRollingDice relies on this when it expects four to remain after two hits.
		MoveArmy("Boston", 2, "WesternMassachusetts");
		// The units are added straight to the area and not by a card, so the later EndPhaseButton
		// finds one battle there.
		gs.gc.GetMapArea("WesternMassachusetts").AddMapUnit(new MapUnit(Defines.Side.British, Defines.UnitType.BritishRegulars, 4));
		Do("press EndPhaseButton");
		// Cards given after the end of Movement are in hand during the Battle phase, where battle
		// cards can be played.
		if (cards.Length > 0) GiveCard(cards);
	}

	// An American faction in its Battle phase with one battle in Boston: its units from Western Massachusetts and more.
	private void StartAmericanBattle(Defines.Faction faction, string slider, Defines.UnitType type)
	{
		StartMovement(faction);
		GiveCard(faction == Defines.Faction.PatriotMilitia ? "PM02" : "CA02");
		// This is the card GiveCard just put in slot 0.
		UseCard(player.cardsInHand[0].uid);
		MoveArmy("WesternMassachusetts", 2, "Boston", slider);
		gs.gc.GetMapArea("Boston").AddMapUnit(new MapUnit(Defines.Side.American, type, 4));
		Do("press EndPhaseButton");
		Assert.Equal(Defines.Phase.Battle, gs.currentPhase);
	}

	// Fights the open battle by the battle panel's buttons: rolls the dice, assigns each hit to the first unit type
	// offered, uses a command decision on the first highlighted area once (then finishes them).
	private void Fight()
	{
		BattlePanelController panel = gs.gc.battlePanel.GetComponent<BattlePanelController>();
		bool moved = false;
		// The checks run in a fixed order: roll, assign a hit, make one command decision, finish
		// the decisions, else wait out an animation. Highlighted().Count > 1 is needed because the
		// battle area itself is also highlighted, so another area must be offered before a move is
		// tried. The cap of 100 steps stops a battle that never closes from looping forever.
		for (int i = 0; i < 100 && gs.gc.battlePanel.activeSelf; i++)
		{
			if (panel.rollDiceButton.activeInHierarchy) Do("press RollDiceButton");
			else if (panel.hitSelector.activeInHierarchy && panel.hitSelectorContainer.transform.childCount > 0) Do("press " + panel.hitSelectorContainer.transform.GetChild(0).name);
			else if (panel.commandDecisionDoneButton.activeInHierarchy && !moved && Highlighted().Count > 1)
			{
				Do("click " + Highlighted().First(a => a != ((BattlePhase)gs.phaseLookup[Defines.Phase.Battle]).selectedMapArea).name);
				moved = true;
			}
			else if (panel.commandDecisionDoneButton.activeInHierarchy) Do("press CommandDecisionDoneButton");
			else Do("wait");
		}
		// One more step after the panel closes, so the battle's end is processed before the caller
		// checks anything.
		Do("wait");
	}

	// Lets the computer players play until a human's turn (or the game's end), doing what they leave to the human
	// side in their battles: rolling its dice, assigning its hits, its command decisions.
	private void PlayUntilHumanTurn()
	{
		for (int i = 0; i < 50 && !gs.gc.gameOverPanel.activeSelf; i++)
		{
			// The battle panel is checked before the player type, because a computer player's
			// battle can stop on a step that falls to the human side.
			if (gs.gc.battlePanel.activeSelf) Fight();
			else if (!player.isAI) break;
			else Do("wait");
		}
	}

	// Resolves every battle of the Battle phase through the battle selector.
	private void ResolveBattles()
	{
		// Presses the first battle button left each time, since a fought battle leaves the
		// selector. The cap of 10 bounds the loop.
		for (int i = 0; i < 10 && gs.gc.battleSelector.battleSelectorContainer.childCount > 0 && gs.gc.battleSelector.gameObject.activeSelf; i++)
		{
			Do("press " + gs.gc.battleSelector.battleSelectorContainer.GetChild(0).name);
			Fight();
			// A cancel button still shown after a fight, such as the Done of an optional follow-up
			// move, is dismissed so the next battle can be chosen.
			if (gs.gc.cancelButton.activeSelf) Do("press CancelButton");
		}
	}

	// A whole human turn by commands: all reinforcements placed, one army moved with the first usable movement card,
	// the battles fought.
	private void PlayHumanTurn()
	{
		// A human turn that follows a computer turn starts behind the "tap to start your turn"
		// button.
		if (gs.gc.factionChangeButton.activeSelf) Do("click FactionChangeButton");
		PlaceAll();
		Do("press EndPhaseButton");
		// Only a highlighted movement card is used. With none, the turn goes straight to Battle
		// without a move.
		CardController card = player.activeCardObjects.Select(o => o.GetComponent<CardController>()).FirstOrDefault(c => c.highlighted && c.card.type == Defines.CardType.Movement);
		if (card != null)
		{
			UseCard(card.card.uid);
			if (Highlighted().Count > 0)
			{
				Do("click " + Highlighted()[0].name);
				// The slider is found by the faction's name followed by "Slider", for example
				// BritishRegularsSlider.
				Slider slider = Commands.Find(player.faction + "Slider").GetComponent<Slider>();
				// Takes the slider's maximum, so the whole army in the first highlighted area
				// moves.
				Do("set " + slider.name + " " + slider.maxValue);
				Do("press CreateButton");
				// With no destination offered, the move is cancelled.
				if (Highlighted().Count > 0) Do("click " + Highlighted().Last().name);
				else Do("press CancelButton");
				Do("wait");
			}
		}
		Do("press EndPhaseButton");
		ResolveBattles();
		Do("press EndPhaseButton");
	}

	// Clicks highlighted areas until the phase stops highlighting (all units placed).
	private void PlaceAll(int max = 20)
	{
		// The cap of 20 clicks ends the loop in a phase that keeps some area highlighted.
		for (int i = 0; i < max && Highlighted().Count > 0; i++) Do("click " + Highlighted()[0].name);
	}

	// Every die of the type shows this side, whichever face comes up (the real dice come back in Dispose).
	private static void LoadDice(Defines.UnitType type, Defines.DiceSide side)
	{
		// All six faces are the same side, so every roll of that type gives it whatever face comes
		// up.
		Dice.diceValueLookupByUnitType[type] = Enumerable.Repeat(side, 6).ToArray();
	}

	private static int Fled(Defines.UnitType type)
	{
		return gs.gc.fled.GetUnitTypeCount(type);
	}

	public void Dispose()
	{
		// The dice are restored first, so even a test that fails partway leaves the real faces for
		// the next test.
		foreach (KeyValuePair<Defines.UnitType, Defines.DiceSide[]> faces in dieFaces) Dice.diceValueLookupByUnitType[faces.Key] = faces.Value;
		session?.Dispose();
	}

	[Fact]
	public void AdditionalUnitsArePlacedInHighlightedAreasAndUndone()
	{
		Start("Scenario1775", Defines.Faction.BritishRegulars);
		Assert.Equal(0, gs.round);
		Assert.Equal(Defines.Phase.AdditionalUnits, gs.currentPhase);
		// Scenario1775 opens in round 0 with 2 additional units for the British Regulars.
		Assert.Contains("2 additional units available.", session.Show());
		Assert.DoesNotContain(gs.gc.GetMapArea("Hartford"), Highlighted());
		Do("click Hartford");
		// Hartford is not highlighted, and the test expects it still to hold 2 Continental Army
		// after the click.
		Assert.Equal(2, Count("Hartford", Defines.UnitType.ContinentalArmy));

		MapArea area = Highlighted()[0];
		int before = area.GetUnitTypeCount(Defines.UnitType.BritishRegulars);
		Do("click " + area.name);
		Assert.Equal(before + 1, area.GetUnitTypeCount(Defines.UnitType.BritishRegulars));
		Assert.Contains("1 additional units available.", Help());
		Do("press UndoButton");
		Assert.Equal(before, area.GetUnitTypeCount(Defines.UnitType.BritishRegulars));
		// With a unit still to place after the undo, the phase cannot end yet.
		Assert.False(gs.gc.endPhaseButton.interactable);

		Do("click " + area.name);
		Do("click " + area.name);
		Assert.Equal(before + 2, area.GetUnitTypeCount(Defines.UnitType.BritishRegulars));
		Assert.Equal("All additional units placed", Help());
		Do("press EndPhaseButton");
		// Ending the Additional Units phase hands the turn to the Loyalist Militia.
		Assert.Equal(Defines.Faction.LoyalistMilitia, player.faction);
	}

	[Fact]
	public void ReinforcementsThenFledUnitsArePlacedAndUndone()
	{
		Start("Scenario1775Short", Defines.Faction.ContinentalArmy);
		Assert.Equal(Defines.Phase.Reinforcements, gs.currentPhase);
		// A unit that fled in an earlier battle, there when the phase begins.
		gs.gc.fled.AddMapUnit(new MapUnit(Defines.Side.American, Defines.UnitType.ContinentalArmy, 1));
		// The phase is set up again so it counts the fled unit added after it began.
		gs.phaseLookup[gs.currentPhase].SetupPhase(true);
		Assert.Contains("(3 reinforcements, 1 fled units)", session.Show());
		Assert.DoesNotContain(gs.gc.GetMapArea("Boston"), Highlighted());

		MapArea area = Highlighted()[0];
		int before = area.GetUnitTypeCount(Defines.UnitType.ContinentalArmy);
		// The three reinforcements go first, and the fled unit is placed only after them.
		for (int i = 0; i < 3; i++) Do("click " + area.name);
		Assert.Contains("(0 reinforcements, 1 fled units)", Help());
		Do("click " + area.name);
		Assert.Equal("All reinforcements and fled units placed", Help());
		// The undo takes back only the last placement, the fled unit, and leaves the three
		// reinforcements in place, which gives before + 3.
		Do("press UndoButton");
		Assert.Contains("(0 reinforcements, 1 fled units)", Help());
		Assert.Equal(before + 3, area.GetUnitTypeCount(Defines.UnitType.ContinentalArmy));
		Do("click " + area.name);
		Assert.Equal(before + 4, area.GetUnitTypeCount(Defines.UnitType.ContinentalArmy));
		Do("press EndPhaseButton");
		Assert.Equal(Defines.Phase.Movement, gs.currentPhase);
	}

	[Fact]
	public void ReinforcementsWithoutValidAreasOnlyEndThePhase()
	{
		Start("Scenario1775Short", Defines.Faction.ContinentalArmy);
		// With every colony under British control, the Continental Army has no area to reinforce.
		// The pool is read before SetupPhase runs again and takes units from it.
		foreach (Defines.Colony colony in gs.colonyControl.Keys.ToList()) gs.colonyControl[colony] = Defines.Side.British;
		int pool = gs.gc.reinforcements.GetUnitTypeCount(Defines.UnitType.ContinentalArmy);
		gs.phaseLookup[gs.currentPhase].SetupPhase(true);
		Assert.Contains("HelpText: No valid locations to add reinforcements", session.Show());
		Assert.Empty(Highlighted());
		Do("press EndPhaseButton");
		Assert.Equal(Defines.Phase.Movement, gs.currentPhase);
		// The reinforcements the phase took and could not place go back to the pool.
		Assert.Equal(pool, gs.gc.reinforcements.GetUnitTypeCount(Defines.UnitType.ContinentalArmy));
	}

	[Fact]
	public void SpawnCardPlacesItsUnitsPlusAllFledAndIsUndone()
	{
		Start("Scenario1775Short", Defines.Faction.ContinentalArmy);
		gs.gc.fled.AddMapUnit(new MapUnit(Defines.Side.American, Defines.UnitType.ContinentalArmy, 2));
		GiveCard("CA11");
		Assert.Contains("CA11(Clone) *: (Event, Reinforcements phase) Winter Recruiting", session.Show());
		Assert.Contains("plus all fled Continental Army", session.Show());
		UseCard("CA11");
		Assert.Equal("Add 4 Continental Army reinforcements", Help());
		// Playing the card takes in both fled units, and the undo gives back both the card and the
		// two fled units.
		Assert.Equal(0, gs.gc.fled.GetUnitTypeCount(Defines.UnitType.ContinentalArmy));
		Do("press UndoButton");
		Assert.Contains(player.cardsInHand, c => c.uid == "CA11");
		Assert.Equal(2, gs.gc.fled.GetUnitTypeCount(Defines.UnitType.ContinentalArmy));

		UseCard("CA11");
		MapArea area = Highlighted()[0];
		int before = area.GetUnitTypeCount(Defines.UnitType.ContinentalArmy);
		Do("click " + area.name);
		// Each click places one unit, so the count falls from 4 to 3, and an undo raises it back
		// to 4.
		Assert.Equal("Add 3 Continental Army reinforcements", Help());
		Do("press UndoButton");
		Assert.Equal(before, area.GetUnitTypeCount(Defines.UnitType.ContinentalArmy));
		Assert.Equal("Add 4 Continental Army reinforcements", Help());
		PlaceAll();
		Assert.Equal("All reinforcements and fled units placed", Help());
	}

	[Fact]
	public void LoyalistCardsRedistributeWithCancelAndSpawnInAChosenCity()
	{
		Start("Scenario1775Short", Defines.Faction.LoyalistMilitia);
		GiveCard("LM12");
		UseCard("LM12");
		Assert.Equal("Select a map area to redistribute units", Help());
		Do("click Montreal");
		// The slider's range 0..2 shows the two Loyalist Militia in Montreal. The cancel closes
		// the panel and returns to choosing a source area.
		Assert.Contains("LoyalistMilitiaSlider: 0 of 0..2", session.Show());
		Do("press CancelButton");
		Assert.Equal("Select a map area to redistribute units", Help());
		Assert.False(gs.gc.createArmyPanel.gameObject.activeSelf);

		int before = Count("QuebecCity", Defines.UnitType.LoyalistMilitia);
		Do("click Montreal");
		Do("set LoyalistMilitiaSlider 2");
		Do("press CreateButton");
		Assert.Equal("Select redistribution destination", Help());
		// Only the source and the one neighbour are offered, in this order.
		Assert.Equal(new[] { "Montreal", "QuebecCity" }, Highlighted().Select(a => a.name));
		Do("click QuebecCity");
		// Montreal empties because the slider took all its 2 units.
		Assert.Equal(0, Count("Montreal", Defines.UnitType.LoyalistMilitia));
		Assert.Equal(before + 2, Count("QuebecCity", Defines.UnitType.LoyalistMilitia));
		Do("press CancelButton");
		// The cancel ends the redistribution and returns to the placement prompt.
		Assert.StartsWith("3 units available.", Help());

		// A spawn card into any one occupied city: all its units go where the player clicks.
		GiveCard("LM11");
		UseCard("LM11");
		Assert.EndsWith("reinforcements to any one City", Help());
		int halifax = Count("Halifax", Defines.UnitType.LoyalistMilitia);
		Do("click Halifax");
		// The test checks only that Halifax gained units, not how many.
		Assert.True(Count("Halifax", Defines.UnitType.LoyalistMilitia) > halifax);
		Assert.StartsWith("3 units available.", Help());
	}

	[Fact]
	public void LandMovementCardMovesArmiesWithCancelAndUndo()
	{
		StartMovement();
		GiveCard("BR02");
		Assert.Contains("BR02(Clone) *: (Movement phase) Move 2 armies up to 2 land areas each.", session.Show());
		Do("press CardHand/BR02(Clone) OnCardClick");
		// OnCrossClick drops the selection without playing the card.
		Do("press CardHand/BR02(Clone) OnCrossClick");
		Assert.Null(player.selectedCard);
		UseCard("BR02");
		Assert.Equal("Select an area to move an army from [2 armies left]", Help());
		int boston = Count("Boston", Defines.UnitType.BritishRegulars);
		Do("click Boston");
		// The slider starts at 1 and ranges up to all the regulars in Boston.
		Assert.Contains("BritishRegularsSlider: 1 of 1.." + boston, session.Show());
		Do("set BritishRegularsSlider 2");
		Do("press CreateButton");
		Assert.Equal("Select where to move the army", Help());
		Assert.Contains("army to move: 2 British Regulars", session.Show());
		// Cancelling the chosen army returns to source selection without using one of the card's
		// armies.
		Do("press CancelButton");
		Assert.Equal("Select an area to move an army from [2 armies left]", Help());

		MoveArmy("Boston", 2, "WesternMassachusetts");
		Assert.Equal("Select an area to move an army from [1 armies left]", Help());
		Assert.Equal(boston - 2, Count("Boston", Defines.UnitType.BritishRegulars));
		// The undo restores both the count of armies left and Boston's regulars.
		Do("press UndoButton");
		Assert.Equal("Select an area to move an army from [2 armies left]", Help());
		Assert.Equal(boston, Count("Boston", Defines.UnitType.BritishRegulars));

		MoveArmy("Boston", 2, "WesternMassachusetts");
		Do("press EndPhaseButton");
		Assert.Equal(Defines.Phase.Battle, gs.currentPhase);
		Assert.Contains("BattleWesternMassachusetts: (button)", session.Show());
	}

	[Fact]
	public void MovementEventCardsAddToAMovementCard()
	{
		StartMovement();
		GiveCard("BR13", "BR14", "BR09");
		UseCard("BR14");
		// BR14 only adds a status effect and leaves the movement card to be chosen.
		Assert.Contains(Defines.StatusEffect.MoveFriendlyAreasLikeBoats, gs.activeStatusEffects);
		// A warship card can't be played with fishing-boat moves (the status effect).
		Assert.False(Commands.Find("CardHand/BR09(Clone)").GetComponent<CardController>().highlighted);
		// This GiveCard writes over slots 0 and 1, so BR13 and BR02 replace the earlier cards.
		GiveCard("BR13", "BR02");
		UseCard("BR13");
		UseCard("BR02");
		// BR02 alone gives 2 armies, as LandMovementCardMovesArmiesWithCancelAndUndo shows, so
		// BR13 played first adds a third.
		Assert.Equal("Select an area to move an army from [3 armies left]", Help());
	}

	[Fact]
	public void WarshipCardCarriesAnArmyAlongTheCoast()
	{
		StartMovement();
		GiveCard("BR09");
		UseCard("BR09");
		// Charleston is reached by a single move under this card.
		MoveArmy("Boston", 2, "Charleston");
		Assert.Equal(2, Count("Charleston", Defines.UnitType.BritishRegulars));
		Assert.Equal("Select an area to move an army from [1 armies left]", Help());
	}

	[Fact]
	public void BoatCardRefusesMoreThanTheBoatLimit()
	{
		StartMovement();
		GiveCard("BR08", "BR09");
		UseCard("BR08");
		Do("click Boston");
		// 4 is above the card's limit of 3, so the panel shows the excess and refuses to create
		// the army.
		Do("set BritishRegularsSlider 4");
		Assert.Contains("SpecialText: Unit Limit: 4 / 3", session.Show());
		// Called on the session directly, since the refused press would fail Do's checks on the
		// output.
		Assert.Contains("CreateButton is locked", session.Do("press CreateButton"));
		MoveArmy("Boston", 3, "Portsmouth");
		Assert.Equal(3, Count("Portsmouth", Defines.UnitType.BritishRegulars));

		Do("press EndPhaseButton");
		Assert.Equal(Defines.Phase.Battle, gs.currentPhase);
	}

	[Fact]
	public void BattleWithRollingDiceFleesAssignsHitsAndEndsThePhase()
	{
		StartBritishBattle();
		// In this game the dice animation runs, and the "wait" commands let it finish.
		Assert.False(gs.gc.skipDiceRolling);
		LoadDice(Defines.UnitType.ContinentalArmy, Defines.DiceSide.Flee);
		LoadDice(Defines.UnitType.PatriotMilitia, Defines.DiceSide.Hit);
		LoadDice(Defines.UnitType.BritishRegulars, Defines.DiceSide.Hit);
		Do("press BattleWesternMassachusetts");
		Assert.Contains("battle in WesternMassachusetts (British attacking), American to act:", session.Show());
		Do("press RollDiceButton");
		Do("wait");
		// The Americans act first here. Their two Continental Army flees put 2 units in the fled
		// pool, and their two Patriot Militia hits take 6 regulars down to 4.
		Assert.Contains("last roll (American): Continental Army Flee, Continental Army Flee, Patriot Militia Hit, Patriot Militia Hit", session.Show());
		Assert.Equal(2, Fled(Defines.UnitType.ContinentalArmy));
		Assert.Equal(4, Count("WesternMassachusetts", Defines.UnitType.BritishRegulars));

		// This second roll is the British one, whose hits the American side then assigns one at a
		// time through the hit buttons.
		Do("press RollDiceButton");
		Do("wait");
		string screen = session.Show();
		Assert.Contains("hits to assign: 2", screen);
		Assert.Contains("HitPatriotMilitia: (button)", screen);
		Do("press HitPatriotMilitia");
		Assert.Contains("hits to assign: 1", session.Show());
		Do("press HitContinentalArmy");
		Assert.Equal(0, Count("WesternMassachusetts", Defines.UnitType.ContinentalArmy));
		Fight();
		Assert.False(gs.gc.battlePanel.activeSelf);
		Assert.Equal(0, gs.gc.GetMapArea("WesternMassachusetts").GetUnitTypeCount(Defines.Side.American));
		Assert.Equal("All battles resolved", Help());

		Assert.Equal(2, player.cardsInHand.Count);
		// Ending the Battle phase gives the British a third card and passes the turn to the second
		// faction in the order, which starts in Reinforcements.
		Do("press EndPhaseButton");
		Assert.Equal(3, gs.players.First(p => p.faction == Defines.Faction.BritishRegulars).cardsInHand.Count);
		Assert.Equal(1, gs.playerOrderIndex);
		Assert.Equal(Defines.Phase.Reinforcements, gs.currentPhase);
	}

	[Fact]
	public void BattleWithoutDiceAnimationUsesCommandDecisions()
	{
		StartBritishBattle();
		// With the animation skipped, the roll resolves at once and needs no wait.
		gs.gc.skipDiceRolling = true;
		LoadDice(Defines.UnitType.ContinentalArmy, Defines.DiceSide.CommandDecision);
		LoadDice(Defines.UnitType.PatriotMilitia, Defines.DiceSide.CommandDecision);
		Do("press BattleWesternMassachusetts");
		Do("press RollDiceButton");
		Assert.Contains("command decisions: 2 Continental Army", session.Show());
		Assert.Equal("Use command decision for Continental Army [2 available]", gs.gc.battlePanel.GetComponent<BattlePanelController>().helpText.text);
		// The battle area itself is highlighted as well, so another highlighted area is taken as
		// the destination.
		MapArea neighbour = Highlighted().First(a => a.name != "WesternMassachusetts");
		int before = neighbour.GetUnitTypeCount(Defines.UnitType.ContinentalArmy);
		Do("click " + neighbour.name);
		Do("wait");
		// The moved unit is not in the neighbour yet. The test finds it there only after both sets
		// of decisions are done.
		Assert.Equal(2, Count("WesternMassachusetts", Defines.UnitType.ContinentalArmy));
		Do("press CommandDecisionDoneButton");
		Assert.Contains("command decisions: 2 Patriot Militia", session.Show());
		Do("press CommandDecisionDoneButton");
		Assert.Equal("Rolling dice for: British", gs.gc.helpText2.text);
		Assert.Equal(before + 1, neighbour.GetUnitTypeCount(Defines.UnitType.ContinentalArmy));

		// A Continental Army roll of a Flee before a Command Decision: the decision takes the die that shows it.
		LoadDice(Defines.UnitType.BritishRegulars, Defines.DiceSide.CommandDecision);
		Do("press RollDiceButton");
		Do("press CommandDecisionDoneButton");
		// The Continental Army's real faces come back while the other loaded dice stay, and the
		// seed fixes which real faces come up. The assertion that follows names them.
		Dice.diceValueLookupByUnitType[Defines.UnitType.ContinentalArmy] = dieFaces[Defines.UnitType.ContinentalArmy];
		UnityEngine.Random.InitState(17);
		Do("press RollDiceButton");
		Assert.Contains("last roll (American): Continental Army Flee, Continental Army Command Decision, Patriot Militia", session.Show());
		Assert.Equal("Use command decision for Continental Army [1 available]", gs.gc.battlePanel.GetComponent<BattlePanelController>().helpText.text);
		Do("press CommandDecisionDoneButton");
		BattleSidePanel american = gs.gc.battlePanel.GetComponent<BattlePanelController>().panelBySide[Defines.Side.American];
		// Once the decision is done, no Continental Army dice remain shown on the American side.
		Assert.Empty(american.battleDiceContainerByUnitType[(int)Defines.UnitType.ContinentalArmy].GetComponentsInChildren<BattlePip>());
	}

	[Fact]
	public void FreeAttackRollCardLetsTheAttackerRollFirst()
	{
		StartBritishBattle("BR11");
		UseCard("BR11");
		Assert.Contains(Defines.StatusEffect.FreeAttackRoll, gs.activeStatusEffects);
		// Carriage returns are removed so the pattern's "\n" line breaks match on any platform.
		Assert.Matches("FreeAttackRoll: \\(button\\)\n(  .*\n)*  Name: Free Attack Roll", session.Show().Replace("\r", ""));
		// The effect's button shows and hides what it does.
		Do("press FreeAttackRoll");
		Assert.Contains("Info: 1 free attack roll before each battle this turn.", session.Show());
		Do("press FreeAttackRoll");
		Assert.DoesNotContain("Info: 1 free attack roll", session.Show());
		Do("press BattleWesternMassachusetts");
		// The free roll goes to the attacker before the normal order of the battle.
		Assert.Equal("Free attack roll for: British", gs.gc.helpText2.text);
		LoadDice(Defines.UnitType.BritishRegulars, Defines.DiceSide.Hit);
		Do("press RollDiceButton");
		Do("wait");
		// All the loaded regulars' dice show Hit, so the Americans have hits to assign right after
		// the free roll.
		Assert.Contains("hits to assign: 2", session.Show());
	}

	[Fact]
	public void PatriotCardsIgnoreFleeAndTurnFleeingLoyalists()
	{
		StartAmericanBattle(Defines.Faction.PatriotMilitia, "PatriotMilitiaSlider", Defines.UnitType.PatriotMilitia);
		GiveCard("PM11", "PM12");
		UseCard("PM11");
		UseCard("PM12");
		LoadDice(Defines.UnitType.BritishRegulars, Defines.DiceSide.Hit);
		LoadDice(Defines.UnitType.LoyalistMilitia, Defines.DiceSide.Flee);
		LoadDice(Defines.UnitType.PatriotMilitia, Defines.DiceSide.Flee);
		int loyalists = Count("Boston", Defines.UnitType.LoyalistMilitia);
		int patriots = Count("Boston", Defines.UnitType.PatriotMilitia);
		Do("press BattleBoston");
		Do("press RollDiceButton");
		Do("wait");
		// The loyalist's flee made a patriot; the two regulars' hits took two.
		Assert.Equal(0, Count("Boston", Defines.UnitType.LoyalistMilitia));
		// patriots + loyalists - 2 means every loyalist who fled turned into a patriot, and the
		// two hits each removed one patriot.
		Assert.Equal(patriots + loyalists - 2, Count("Boston", Defines.UnitType.PatriotMilitia));
		Do("press RollDiceButton");
		Do("wait");
		// The second roll shows Flee on every Patriot Militia die, yet none flee under PM11 and
		// PM12, and the count stays the same.
		Assert.Equal(0, Fled(Defines.UnitType.PatriotMilitia));
		Assert.Equal(patriots + loyalists - 2, Count("Boston", Defines.UnitType.PatriotMilitia));
	}

	[Fact]
	public void MoveAfterBattleCardGivesTheWinnerAFollowUpMove()
	{
		StartAmericanBattle(Defines.Faction.ContinentalArmy, "ContinentalArmySlider", Defines.UnitType.ContinentalArmy);
		GiveCard("CA15");
		UseCard("CA15");
		LoadDice(Defines.UnitType.BritishRegulars, Defines.DiceSide.CommandDecision);
		LoadDice(Defines.UnitType.LoyalistMilitia, Defines.DiceSide.Flee);
		LoadDice(Defines.UnitType.ContinentalArmy, Defines.DiceSide.Hit);
		Do("press BattleBoston");
		Fight();
		// With British Command Decision faces, fleeing loyalists and American hits, the fight
		// leaves Boston free of British units.
		Assert.Equal(0, gs.gc.GetMapArea("Boston").GetUnitTypeCount(Defines.Side.British));
		Assert.Equal("Optional follow up move", gs.gc.helpText2.text);
		Assert.Equal("Done", gs.gc.cancelButtonText.text);
		int boston = Count("Boston", Defines.UnitType.ContinentalArmy);
		// The winner moves one Continental Army out of Boston as its follow-up move.
		MoveArmy("Boston", 1, "Portsmouth", "ContinentalArmySlider");
		Assert.Equal(boston - 1, Count("Boston", Defines.UnitType.ContinentalArmy));
		Assert.Equal(1, Count("Portsmouth", Defines.UnitType.ContinentalArmy));
		// The move can't be undone, and the spent card is not given back.
		Assert.Contains("is locked", session.Do("press UndoButton"));
	}

	[Fact]
	public void BothTruceCardsOfASideEndA1775GameAtTheVariableEndTurn()
	{
		Start("Scenario1775", Defines.Faction.BritishRegulars, 0, 1, 1, 1);
		// The British turn is human and the three other factions are Easy computer players, which
		// PlayUntilHumanTurn plays through to the next British turn.
		PlaceAll();
		Do("press EndPhaseButton");
		PlayUntilHumanTurn();
		Assert.Equal(1, gs.round);
		Assert.Equal(Defines.Faction.BritishRegulars, player.faction);
		// The round jumps to the scenario's end turn, and the Loyalists' truce is marked as
		// already played, so BR10 gives the British side both of its truce cards.
		gs.round = gs.scenario.gameEndTurn;
		gs.players.First(p => p.faction == Defines.Faction.LoyalistMilitia).truceCardPlayed = true;
		Do("click FactionChangeButton");
		PlaceAll();
		Do("press EndPhaseButton");
		GiveCard("BR10");
		Assert.Contains("BR10(Clone) *: (Truce, Movement phase)", session.Show());
		UseCard("BR10");
		Assert.Contains("TruceBritishRegulars: British Regulars played its truce card", session.Show());
		Do("press EndPhaseButton");
		ResolveBattles();
		Do("press EndPhaseButton");
		PlayUntilHumanTurn();
		// The game ends in the round it was set to, without going past it.
		Assert.True(gs.gc.gameOverPanel.activeInHierarchy);
		Assert.Equal(gs.scenario.gameEndTurn, gs.round);
	}

	[Fact]
	public void OneHumanFactionPerSidePlaysAWholeRoundByCommands()
	{
		Start("Scenario1775Short", Defines.Faction.BritishRegulars, 0, 1, 0, 1);
		// The British Regulars and the Continental Army are human and the two militias are Easy
		// computer players. The loop runs at most 4 turns and stops once round 1 is over.
		for (int turn = 0; turn < 4 && gs.round == 1; turn++)
		{
			PlayUntilHumanTurn();
			if (gs.round == 1) PlayHumanTurn();
		}
		PlayUntilHumanTurn();
		Assert.Equal(2, gs.round);
		foreach (Defines.Faction human in new[] { Defines.Faction.BritishRegulars, Defines.Faction.ContinentalArmy })
		{
			// Each human faction must have both placed units and moved an army by its own commands
			// during the round.
			Assert.Contains(gs.events, e => e is UnitPlacedEvent && e.sourceFaction == human);
			Assert.Contains(gs.events, e => e is MoveArmyEvent && e.sourceFaction == human);
		}
		Assert.Equal(0, Debug.errorCount);
	}
}
