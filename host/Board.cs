using System.Collections.Generic;
using UnityEngine;

// One area of the board: its name (the GameObject name the scenarios and cards use), colony, city,
// its place on the table (x east, z north) and whether it lies on the coast.
public class BoardArea
{
	public string name;
	public Defines.Colony colony;
	public string city;
	public float x;
	public float z;
	public bool coastal;

	public BoardArea(string name, Defines.Colony colony, string city, float x, float z, bool coastal)
	{
		this.name = name;
		this.colony = colony;
		this.city = city;
		this.x = x;
		this.z = z;
		this.coastal = coastal;
	}

	public bool hasCity { get { return city != null; } }
	public Vector3 position { get { return new Vector3(x, 0f, z); } }
}

// The small board: the colonies of 1775 from Quebec and Nova Scotia in the north to Georgia in the south
// (with three Native American lands on the western frontier of New York, Virginia and North Carolina),
// and the land borders. Every colony but None has areas.
public static class Board
{
	public static readonly BoardArea[] areas = new BoardArea[]
	{
		new BoardArea("Montreal", Defines.Colony.Quebec, "Montreal", -10, 60, true),
		new BoardArea("QuebecCity", Defines.Colony.Quebec, "Quebec", 5, 66, true),
		new BoardArea("Halifax", Defines.Colony.NovaScotia, "Halifax", 40, 50, true),
		new BoardArea("AnnapolisRoyal", Defines.Colony.NovaScotia, null, 30, 44, true),
		new BoardArea("NorthernMaine", Defines.Colony.Maine, null, 15, 52, false),
		new BoardArea("Falmouth", Defines.Colony.Maine, "Falmouth", 22, 40, true),
		new BoardArea("NorthernNewHampshire", Defines.Colony.NewHampshire, null, 5, 46, false),
		new BoardArea("Portsmouth", Defines.Colony.NewHampshire, "Portsmouth", 14, 34, true),
		new BoardArea("Boston", Defines.Colony.Massachusetts, "Boston", 14, 26, true),
		new BoardArea("WesternMassachusetts", Defines.Colony.Massachusetts, null, 2, 28, false),
		new BoardArea("Newport", Defines.Colony.RhodeIsland, "Newport", 16, 18, true),
		new BoardArea("Hartford", Defines.Colony.Connecticut, "Hartford", 4, 18, false),
		new BoardArea("NewHaven", Defines.Colony.Connecticut, "New Haven", 4, 10, true),
		new BoardArea("Ticonderoga", Defines.Colony.NewYork, "Fort Ticonderoga", -8, 44, false),
		new BoardArea("Albany", Defines.Colony.NewYork, "Albany", -8, 30, false),
		new BoardArea("MohawkValley", Defines.Colony.NewYork, null, -20, 28, false),
		new BoardArea("NewYorkCity", Defines.Colony.NewYork, "New York", -4, 2, true),
		new BoardArea("PerthAmboy", Defines.Colony.NewJersey, "Perth Amboy", -8, -6, true),
		new BoardArea("Trenton", Defines.Colony.NewJersey, "Trenton", -16, -4, false),
		new BoardArea("Philadelphia", Defines.Colony.Pennsylvania, "Philadelphia", -18, -12, true),
		new BoardArea("Lancaster", Defines.Colony.Pennsylvania, "Lancaster", -28, -6, false),
		new BoardArea("FortPitt", Defines.Colony.Pennsylvania, null, -42, -4, false),
		new BoardArea("Wilmington", Defines.Colony.Delaware, "Wilmington", -16, -20, true),
		new BoardArea("Baltimore", Defines.Colony.Maryland, "Baltimore", -24, -24, true),
		new BoardArea("Frederick", Defines.Colony.Maryland, null, -34, -20, false),
		new BoardArea("Williamsburg", Defines.Colony.Virginia, "Williamsburg", -24, -34, true),
		new BoardArea("Norfolk", Defines.Colony.Virginia, "Norfolk", -18, -40, true),
		new BoardArea("Shenandoah", Defines.Colony.Virginia, null, -38, -34, false),
		new BoardArea("NewBern", Defines.Colony.NorthCarolina, "New Bern", -20, -50, true),
		new BoardArea("Hillsborough", Defines.Colony.NorthCarolina, null, -34, -48, false),
		new BoardArea("Charleston", Defines.Colony.SouthCarolina, "Charleston", -30, -62, true),
		new BoardArea("NinetySix", Defines.Colony.SouthCarolina, null, -42, -58, false),
		new BoardArea("Savannah", Defines.Colony.Georgia, "Savannah", -38, -74, true),
		new BoardArea("Augusta", Defines.Colony.Georgia, null, -48, -70, false),
		new BoardArea("IroquoisLands", Defines.Colony.NewYork, null, -26, 44, false),
		new BoardArea("OhioCountry", Defines.Colony.Virginia, null, -50, -18, false),
		new BoardArea("CherokeeLands", Defines.Colony.NorthCarolina, null, -54, -54, false),
	};

	// Land borders, each listed once.
	public static readonly string[,] landBorders = new string[,]
	{
		{ "Montreal", "QuebecCity" }, { "Montreal", "Ticonderoga" }, { "Montreal", "IroquoisLands" }, { "Montreal", "NorthernNewHampshire" },
		{ "QuebecCity", "NorthernMaine" }, { "QuebecCity", "NorthernNewHampshire" },
		{ "Halifax", "AnnapolisRoyal" }, { "AnnapolisRoyal", "NorthernMaine" },
		{ "NorthernMaine", "Falmouth" }, { "NorthernMaine", "NorthernNewHampshire" }, { "Falmouth", "Portsmouth" },
		{ "NorthernNewHampshire", "Portsmouth" }, { "NorthernNewHampshire", "WesternMassachusetts" }, { "NorthernNewHampshire", "Ticonderoga" },
		{ "Portsmouth", "Boston" },
		{ "Boston", "WesternMassachusetts" }, { "Boston", "Newport" }, { "Boston", "Hartford" },
		{ "WesternMassachusetts", "Hartford" }, { "WesternMassachusetts", "Albany" }, { "WesternMassachusetts", "Ticonderoga" },
		{ "Newport", "Hartford" }, { "Hartford", "NewHaven" }, { "Hartford", "Albany" }, { "NewHaven", "NewYorkCity" },
		{ "Ticonderoga", "Albany" }, { "Ticonderoga", "IroquoisLands" },
		{ "Albany", "MohawkValley" }, { "Albany", "NewYorkCity" },
		{ "MohawkValley", "IroquoisLands" }, { "MohawkValley", "Lancaster" },
		{ "IroquoisLands", "FortPitt" },
		{ "NewYorkCity", "PerthAmboy" }, { "PerthAmboy", "Trenton" },
		{ "Trenton", "Philadelphia" }, { "Trenton", "Lancaster" },
		{ "Philadelphia", "Lancaster" }, { "Philadelphia", "Wilmington" },
		{ "Lancaster", "FortPitt" }, { "Lancaster", "Frederick" }, { "Lancaster", "Baltimore" },
		{ "FortPitt", "OhioCountry" }, { "FortPitt", "Frederick" },
		{ "Wilmington", "Baltimore" },
		{ "Baltimore", "Frederick" }, { "Baltimore", "Williamsburg" },
		{ "Frederick", "OhioCountry" }, { "Frederick", "Shenandoah" },
		{ "Williamsburg", "Norfolk" }, { "Williamsburg", "Shenandoah" },
		{ "Norfolk", "NewBern" },
		{ "Shenandoah", "OhioCountry" }, { "Shenandoah", "Hillsborough" }, { "Shenandoah", "CherokeeLands" },
		{ "NewBern", "Hillsborough" }, { "NewBern", "Charleston" },
		{ "Hillsborough", "CherokeeLands" }, { "Hillsborough", "NinetySix" },
		{ "Charleston", "NinetySix" }, { "Charleston", "Savannah" },
		{ "NinetySix", "CherokeeLands" }, { "NinetySix", "Augusta" },
		{ "Savannah", "Augusta" }, { "Augusta", "CherokeeLands" },
	};

	public static List<string> LandNeighbours(string name)
	{
		return Neighbours(landBorders, name);
	}

	// One sea (with the St. Lawrence up to Montreal) joins every coastal area to every other, so a boat card
	// reaches any coast in one move.
	public static List<string> WaterNeighbours(BoardArea area)
	{
		List<string> result = new List<string>();
		if (!area.coastal) return result;
		foreach (BoardArea other in areas)
		{
			if (other != area && other.coastal) result.Add(other.name);
		}
		return result;
	}

	// The boat's way out of a coastal area: from the shore out to the open sea (east, or north on the St. Lawrence).
	// GameController.ProcessMovement sails along the inner points of the source path and back in along the target's.
	public static Vector3[] BoatPath(BoardArea area)
	{
		Vector3 outward = area.colony == Defines.Colony.Quebec ? new Vector3(0f, 0f, 1f) : new Vector3(1f, 0f, 0f);
		Vector3[] path = new Vector3[4];
		for (int i = 0; i < path.Length; i++)
		{
			path[i] = area.position + outward * (2f + 3f * i);
		}
		return path;
	}

	private static List<string> Neighbours(string[,] pairs, string name)
	{
		List<string> result = new List<string>();
		for (int i = 0; i < pairs.GetLength(0); i++)
		{
			if (pairs[i, 0] == name) result.Add(pairs[i, 1]);
			else if (pairs[i, 1] == name) result.Add(pairs[i, 0]);
		}
		return result;
	}
}
