using System.Collections.Generic;
using UnityEngine;

public class Dice
{
    public static Dictionary<Defines.UnitType, int> maxDiceByUnitType;
    public static Dictionary<Defines.UnitType, Defines.DiceSide[]> diceValueLookupByUnitType;

    static Dice()
    {
        maxDiceByUnitType = new Dictionary<Defines.UnitType, int>();
        diceValueLookupByUnitType = new Dictionary<Defines.UnitType, Defines.DiceSide[]>();

        maxDiceByUnitType[Defines.UnitType.BritishRegulars] = 2;
        maxDiceByUnitType[Defines.UnitType.LoyalistMilitia] = 3;
        maxDiceByUnitType[Defines.UnitType.ContinentalArmy] = 2;
        maxDiceByUnitType[Defines.UnitType.PatriotMilitia] = 3;
        maxDiceByUnitType[Defines.UnitType.Hessians] = 2;
        maxDiceByUnitType[Defines.UnitType.French] = 2;
        maxDiceByUnitType[Defines.UnitType.NativeAmericans] = 2;

        diceValueLookupByUnitType[Defines.UnitType.BritishRegulars] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
        diceValueLookupByUnitType[Defines.UnitType.LoyalistMilitia] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Flee, Defines.DiceSide.Flee, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
        diceValueLookupByUnitType[Defines.UnitType.ContinentalArmy] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Flee, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
        diceValueLookupByUnitType[Defines.UnitType.PatriotMilitia] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Flee, Defines.DiceSide.Flee, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
        diceValueLookupByUnitType[Defines.UnitType.Hessians] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Flee, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
        diceValueLookupByUnitType[Defines.UnitType.French] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
        diceValueLookupByUnitType[Defines.UnitType.NativeAmericans] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Flee, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
    }
}
