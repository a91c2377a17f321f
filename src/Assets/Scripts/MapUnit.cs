using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

/// <summary>
/// This represents a data representation of a real model that is placed in the map unit tray, it carries
/// information about the side and type of unit and how many of them there are
/// </summary>
[Serializable]
public class MapUnit : IComparable
{
	/// <summary>
	/// The side of the map unit, useful for Militia that get captured, this would be the main issue with using Faction
	/// </summary>
	public Defines.Side side;
	
	/// <summary>
	/// The type of unit, should never change once its been placed on the map (testing may suggest otherwise)
	/// </summary>
	public Defines.UnitType type;
	
	/// <summary>
	/// The faction of the unit. This is how you get sides.  Don't set it, use the constructor
	/// </summary>
	public Defines.Faction faction;
	
	/// <summary>
	/// Count of how many units this represents. The real model contains none of that data.
	/// </summary>
	public int count;

	//number of total units allowed on the board per type. Only seven types of units
	public static System.Collections.Generic.Dictionary<Defines.UnitType, int> max;

	public static string[] modelPrefabs;

	public static string[] cubePrefabs;

    public static GameObject[] unitCountOverlay;

	public static GameObject unitMovingSymbolOverlay;

	public static GameObject unitAttackingSymbolOverlay;
	
	public List<string> validSpawnMapAreas = new List<string>();
	
	public bool requiresControl = true;
	
	static MapUnit()
	{			
		max = new Dictionary<Defines.UnitType, int>();

		// Indexed by (int) UnitType, so entries must stay in the enum's order; the cube list below
		// follows the same rule.
		modelPrefabs = new string[] {	"BritishRegularPrefab",
										"LoyalistMilitiaPrefab",
										"ContinentalArmyPrefab",
										"PatriotMilitiaPrefab",
										"HessianPrefab",
										"FrenchPrefab",
		                                 "NativeAmericanPrefab"};

		cubePrefabs = new string[] {	"Cubes/CubeRed",
										"Cubes/CubeYellow",
										"Cubes/CubeBlue",
										"Cubes/CubeWhite",
										"Cubes/CubeOrange",
										"Cubes/CubePurple",
										"Cubes/CubeGreen"};

		// Board limits per unit type, with one entry for every UnitType value.
		max.Add(Defines.UnitType.BritishRegulars, 35);
		max.Add(Defines.UnitType.LoyalistMilitia, 45); 
		max.Add(Defines.UnitType.ContinentalArmy, 40);
		max.Add(Defines.UnitType.PatriotMilitia, 45);
		max.Add(Defines.UnitType.Hessians, 12);
		max.Add(Defines.UnitType.French, 10);
		max.Add(Defines.UnitType.NativeAmericans, 18);
	}

	public MapUnit()
	{
		
	}

	/// <summary>
	/// This constructor is used when making a MapUnit from a faction; the side is derived from the faction
	/// </summary>
	/// <param name="faction">Faction.</param>
	/// <param name="count">Count.</param>
	public MapUnit(Defines.Faction faction, int count)
	{
		// Every faction other than these two becomes British.
		if (faction == Defines.Faction.ContinentalArmy || faction == Defines.Faction.PatriotMilitia)
		{
			side = Defines.Side.American;
		}
		else
		{
			side = Defines.Side.British;
		}
		
		this.faction = faction;
		// Only valid while Faction and UnitType share numeric values, e.g. Faction.ContinentalArmy
		// casts to UnitType.ContinentalArmy.
		type = (Defines.UnitType) faction; //cheesy way to get types and factions in sync. They are ontop of one another in demonstrating it
		this.count = count;
	}
	
	/// <summary>
	/// This constructor is used when making a placing a MapUnit on the map
	/// </summary>
	/// <param name="side">Side.</param>
	/// <param name="type">Type.</param>
	/// <param name="count">Count.</param>
	public MapUnit(Defines.Side side, Defines.UnitType type, int count = 1)
	{
		// Faction is left at its default here.
		this.side = side;
		this.type = type;
		this.count = count;

	}
	
	public static void Init()
	{
		// One overlay per UnitType name, so the scene must hold UnitCount0 up to UnitCount(n-1) in
		// type order. Call this before any MapArea builds overlays, as these stay null until then.
		int unitTypeCount = Enum.GetNames(typeof(Defines.UnitType)).Length;
		
		unitCountOverlay = new GameObject[unitTypeCount];

		for(int i = 0; i < unitTypeCount; i++)
		{
            unitCountOverlay[i] = GameObject.Find("SpriteManager/UnitTypes/UnitCount" + i).gameObject;
		}
		
		unitMovingSymbolOverlay = GameObject.Find("SpriteManager/UnitMovingSymbol").gameObject;
		unitAttackingSymbolOverlay = GameObject.Find("SpriteManager/UnitAttackingSymbol").gameObject;
	}

	/// <summary>
	/// Compares one MapUnit to another MapUnit.  All that matters is side and type.
	/// </summary>
	/// <returns>The comparison result.</returns>
	/// <param name="obj">Object.</param>
	public int CompareTo(object obj) 
	{
	    // A null compares as smaller, so it sorts first.
	    if (obj == null) return 1;
	 
	    MapUnit otherMapUnit = obj as MapUnit;
	    // Count is ignored, so sorting groups entries by side, then type. MapArea's model layout
	    // relies on this to reset spacing when the side changes.
	    if (otherMapUnit != null)
		{
			//sort by side then type
			if (side > otherMapUnit.side)
			{
				return 1;
			}
			else if (side < otherMapUnit.side)
			{
				return -1;
			}
			else
			{
				if (type > otherMapUnit.type)
				{
					return 1;
				}
				else if (type < otherMapUnit.type)
				{
					return -1;
				}
				else
				{
					return 0;
				}
			}
		}
	    else
		{
	        throw new ArgumentException("Object is not a MapUnit");
		}
	}
	
	/// <summary>
	/// returns a english string of the mapunit
	/// </summary>
	/// <returns>
	/// A <see cref="System.String"/>
	/// </returns>
	public override string ToString ()
	{
		return count + " x " + type.ToString().ToWords();
	}

}
