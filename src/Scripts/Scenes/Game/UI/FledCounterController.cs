/*
 * Keeps per-unit-type totals of the units in the map area named "Fled" and shows each in a child
 * Text. Start finds that area, subscribes to its unit added and removed events, and sets the five
 * tracked types to zero. Each event then changes the matching total by the unit's count and
 * refreshes its text. Units added before Start are not counted.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FledCounterController : MonoBehaviour
{
	MapArea fledMapArea;
	Dictionary<Defines.UnitType, Text> fledCounterLookup = new Dictionary<Defines.UnitType, Text>();
	Dictionary<Defines.UnitType, int> fledCounterValue = new Dictionary<Defines.UnitType, int>();

	void Start()
	{
		// Requires a GameObject named "Fled" that has a MapArea component.
		fledMapArea = GameObject.Find("Fled").GetComponent<MapArea>();
		fledMapArea.OnMapUnitAdded += OnMapUnitAdded;
		fledMapArea.OnMapUnitRemoved += OnMapUnitRemoved;

		// Child Texts named CA, PM, NA, LM and Hessians must exist under this object.
		fledCounterLookup.Add(Defines.UnitType.ContinentalArmy, gameObject.transform.FindChild("CA").GetComponent<Text>());
		fledCounterLookup.Add(Defines.UnitType.PatriotMilitia, gameObject.transform.FindChild("PM").GetComponent<Text>());
		fledCounterLookup.Add(Defines.UnitType.NativeAmericans, gameObject.transform.FindChild("NA").GetComponent<Text>());
		fledCounterLookup.Add(Defines.UnitType.LoyalistMilitia, gameObject.transform.FindChild("LM").GetComponent<Text>());
		fledCounterLookup.Add(Defines.UnitType.Hessians, gameObject.transform.FindChild("Hessians").GetComponent<Text>());

		fledCounterValue[Defines.UnitType.ContinentalArmy] = 0;
		fledCounterValue[Defines.UnitType.PatriotMilitia] = 0;
		fledCounterValue[Defines.UnitType.NativeAmericans] = 0;
		fledCounterValue[Defines.UnitType.LoyalistMilitia] = 0;
		fledCounterValue[Defines.UnitType.Hessians] = 0;

		fledCounterLookup[Defines.UnitType.ContinentalArmy].text = "0";
		fledCounterLookup[Defines.UnitType.PatriotMilitia].text = "0";
		fledCounterLookup[Defines.UnitType.NativeAmericans].text = "0";
		fledCounterLookup[Defines.UnitType.LoyalistMilitia].text = "0";
		fledCounterLookup[Defines.UnitType.Hessians].text = "0";
	}

	void OnMapUnitAdded(MapUnit m)
	{
		// Example: adding a PatriotMilitia unit with count 3 shows 3, and then removing one with
		// count 1 shows 2. Unit types other than the five set up in Start are not in either
		// dictionary.
		fledCounterValue[m.type] += m.count;
		fledCounterLookup[m.type].text = fledCounterValue[m.type].ToString();
	}

	void OnMapUnitRemoved(MapUnit m)
	{
		fledCounterValue[m.type] -= m.count;
		fledCounterLookup[m.type].text = fledCounterValue[m.type].ToString();
	}
}
