/*
 * Describes a scenario stored as an XML text resource and builds the starting game from it. Load
 * deserializes the asset into the public fields. Setup then writes this data into the
 * GameController and GameState in a fixed order: colony data, starting units, victory points, map
 * area state, flags, an initial control or capture check, players and their decks, multiplayer
 * sides, the reinforcement stockpile, and last the scenario info panel.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

[XmlRoot("scenario")]
public class Scenario
{
	/// <summary>
	/// Parallel arrays: the display name at index i goes with the resource name at the same index
	/// in scenarioXML.
	/// </summary>
	public static string[] scenarioList = new string[] { "1775", "1775 (Short)", "Siege of Quebec", "Southern Theatre" };
	public static string[] scenarioXML = new string[] { "1775Full", "1775Short", "Quebec", "Southern" };

	public string name;
	public string history;
	public string victoryConditions;
	public Defines.GameEndType gameEndType;
	public int gameEndTurn;
	public int gameMaxTurn;
	public Defines.VictoryType victoryType;
	
	[XmlArray("colonies")]
	[XmlArrayItem("colony")]
	public List<Defines.Colony> colonies = new List<Defines.Colony>();
	
	[XmlArray("flags")]
	[XmlArrayItem("flag")]
	public List<Flag> flags = new List<Flag>();
	
	[XmlArray("unitPlacements")]
	[XmlArrayItem("unitPlacement")]
	public List<UnitPlacement> unitPlacements = new List<UnitPlacement>();

	[XmlArray("additionalUnits")]
	[XmlArrayItem("unit")]
	public List<MapUnit> additionalUnits = new List<MapUnit>();

	[XmlArray("reinforcements")]
	[XmlArrayItem("unit")]
	public List<MapUnit> reinforcements = new List<MapUnit>();

	[XmlArray("victoryPoints")]
	[XmlArrayItem("victoryPoint")]
	public List<VictoryPoint> victoryPoints = new List<VictoryPoint>();
	
	[XmlArray("cards")]
	[XmlArrayItem("card")]
	public List<string> cards = new List<string>();
	/// <summary>
	/// This list has no XmlArray attributes, so it is read using the serializer's default element
	/// names.
	/// </summary>
	public List<string> disabledMapAreas = new List<string>();
	
	public Scenario()
	{
	}
	
	/// <summary>
	/// Loads the TextAsset from Resources by path, then hands it to the TextAsset overload to
	/// deserialize.
	/// </summary>
	public static Scenario Load(string resourcePath)
	{
		Debug.Log("resourcePath = " + resourcePath);
		TextAsset textAsset = (TextAsset)Resources.Load(resourcePath, typeof(TextAsset));
		if (textAsset == null)
		{
			Debug.LogError("Could not load text asset " + resourcePath);
		}
		return Load(textAsset);
	}
	
	// Here we deserialize it back into its original form
	public static Scenario Load(TextAsset textAsset)
	{
		XmlDocument document = new XmlDocument();
		// The XmlResolver is set to null here and on the reader below, so external resources that
		// the XML refers to are not resolved.
		document.XmlResolver = null;
		document.Load(new StringReader(textAsset.text));
		
		XmlSerializer serializer = new XmlSerializer(typeof(Scenario));
		StringReader reader = new StringReader (textAsset.ToString());
		XmlTextReader xmlReader = new XmlTextReader(reader);
		xmlReader.XmlResolver = null;
		Scenario scenario = serializer.Deserialize(xmlReader) as Scenario;
		xmlReader.Close();
		reader.Close();

		return scenario;
	}

	public void Setup(GameState gs, NewGameParams newGameParams)
	{
		GameController gc = gs.gc;

		Debug.Log("# Scenario Setup: Colonies");
		Debug.Log("colonies.Count = " + colonies.Count);
		// Colony data is created before units are placed, and before the control checks further
		// down read it.
		for(int i = 0; i < colonies.Count; i++)
		{
			Defines.Colony colony = colonies[i];
			gc.colonyData[colony] = new ColonyData(gs, colony);
			Debug.Log("  Colony: " + colony);
		}
		
		Debug.Log("# Scenario Setup: Adding Initial Units");
		for(int i = 0; i < unitPlacements.Count; i++)
		{
			UnitPlacement unitPlacement = unitPlacements[i];
			MapArea mapArea = gc.GetMapArea(unitPlacement.mapArea);
			for(int j = 0; j < unitPlacement.mapUnits.Count; j++)
			{
				mapArea.AddMapUnit(unitPlacement.mapUnits[j]);
			}
		}

		Debug.Log("# Scenario Setup: Setting Victory Points");
		for(int i = 0; i < victoryPoints.Count; i++)
		{
			VictoryPoint victoryPoint = victoryPoints[i];
			MapArea mapArea = gc.GetMapArea(victoryPoint.mapArea);
			mapArea.victoryPoints = victoryPoint.value;
		}

		Debug.Log("# Scenario Setup: Enabling Map Areas");
		List<MapArea> mapAreas = gc.GetMapAreas();
		for(int i = 0; i < mapAreas.Count; i++)
		{
			MapArea mapArea = mapAreas[i];
			// Every map area starts under Neutral control. It is enabled unless its name appears
			// in disabledMapAreas.
			mapArea.controlledBy = Defines.Side.Neutral;
			if(disabledMapAreas.Contains(mapArea.name))
			{
				mapArea.SetUsed(false);
			}
			else
			{
				mapArea.SetUsed(true);
			}
		}
		
		Debug.Log("# Scenario Setup: Setting Up Flags");
		for(int i = 0; i < flags.Count; i++)
		{
			flags[i].Init(gs);
		}
		GameState.currentGameState.gc.cameraController.GetCameraLOD().UpdateLodObjects();
		// These checks run after units and flags are in place, so the starting control and
		// captures follow the scenario's placements.
		if(victoryType == Defines.VictoryType.ColonyControl)
		{
			gs.UpdateColonyControl();
		}

		if(victoryType == Defines.VictoryType.VictoryPoints)
		{
			gs.CheckVictoryPointCapture(Defines.Faction.BritishRegulars);
			gs.CheckVictoryPointCapture(Defines.Faction.LoyalistMilitia);
			gs.CheckVictoryPointCapture(Defines.Faction.ContinentalArmy);
			gs.CheckVictoryPointCapture(Defines.Faction.PatriotMilitia);
		}

		Debug.Log("# Scenario Setup: Preparing Card Decks");
		// Players are indexed by faction value, so Faction values must run from 0 to count-1. The
		// same index selects newGameParams.playerType and the deck that receives each card.
		int factionCount = Enum.GetNames(typeof(Defines.Faction)).Length;
		gs.players = new Player[factionCount];
		ColonyAI colonyAI = new ColonyAI(gs);
		FullAI fullAI = new FullAI(gs);
		QuebecAI quebecAI = new QuebecAI(gs);
		for(int i = 0; i < factionCount; i++)
		{
			Defines.Faction faction = (Defines.Faction)i;
			Defines.Side side;
			if(faction == Defines.Faction.BritishRegulars || faction == Defines.Faction.LoyalistMilitia)
			{
				side = Defines.Side.British;
			}
			else
			{
				side = Defines.Side.American;
			}
			// With no newGameParams, every faction is played by the full AI on Normal.
			if(newGameParams == null)
			{
				gs.players[i] = new Player(gc, side, faction, fullAI, Defines.AIDifficulty.Normal);
			}
			else
			{
				// && binds tighter than ||, so a faction is human if it is marked Human, or if
				// this is multiplayer and its side is mpSide. Other factions get fullAI in
				// ColonyControl scenarios and quebecAI otherwise.
				if(newGameParams.playerType[i] == Defines.AIDifficulty.Human || newGameParams.isMultiplayer && side == newGameParams.mpSide)
				{
					gs.players[i] = new Player(gc, side, faction, null, Defines.AIDifficulty.Human);
				}
				else if(gs.scenario.victoryType == Defines.VictoryType.ColonyControl)
				{
					gs.players[i] = new Player(gc, side, faction, fullAI, newGameParams.playerType[i]);
				}
				else
				{
					// For Quebec
					gs.players[i] = new Player(gc, side, faction, quebecAI, newGameParams.playerType[i]);
				}
			}
		}
		Debug.Log("# Scenario Setup: Assigning Cards");
		for(int i = 0; i < cards.Count; i++)
		{
			// Each UID is looked up in the full card deck, and the card goes to the player whose
			// index equals the card's faction.
			Card card = CardDeck.fullCardDeck.GetCardByUID(cards[i]);
			gs.players[(int)card.faction].cardDeck.Add(card);
		}
		Debug.Log("# Scenario Setup: Shuffling Cards");
		for(int i = 0; i < factionCount; i++)
		{
			gs.players[i].cardDeck.cards.Shuffle();
		}
		Debug.Log("# Scenario Setup: Drawing Cards");
		for(int i = 0; i < gs.players.Length; i++)
		{
			// Hands are still empty, so CheckCards makes the opening draw. A deck with a Movement
			// card gives three cards; a deck without one leaves the hand empty.
			gs.players[i].CheckCards();
		}

		gs.isMultiplayer = newGameParams != null && newGameParams.isMultiplayer;
		if(gs.isMultiplayer)
		{
			gs.mpFirstSide = newGameParams.mpSide;
			gs.mpCurrentSide = gs.mpFirstSide;
		}

		Debug.Log("# Setup the reinforcement stockpile");
		gs.gc.CreateReinforcementStockpile();

		Debug.Log("# Showing Game Start Panel");
		gs.gc.scenarioInfoPanel.Show(name, history, victoryConditions);
	}
}
