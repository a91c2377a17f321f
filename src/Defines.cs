/*
 * Holds the shared game vocabulary: enums for factions, unit types, sides, colonies, turn phases
 * and their stages, cards, status effects, dice faces, settings and AI options, plus per-unit-type
 * dice tables and tutorial bit flags. The Dice static constructor fills both tables the first time
 * any Dice member is touched, so callers need no setup call. Other code uses enum values as array
 * indexes, e.g. BaseEvent casts Side, Faction and UnitType to int to pick history colors, so
 * reordering members changes those lookups.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-unit-type dice rules kept in two static dictionaries keyed by UnitType; each of the seven
/// unit types has an entry in both.
/// </summary>
public class Dice
{
    /// <summary>
    /// How many dice a unit type may roll: 3 for the two militia types, 2 for every other type.
    /// </summary>
    public static Dictionary<Defines.UnitType, int> maxDiceByUnitType;
    /// <summary>
    /// Six face results per unit type, one per side of a die, so the count of each result sets its
    /// odds, e.g. British Regulars hit on 3 of 6 faces, Loyalist Militia on 2 of 6.
    /// </summary>
    public static Dictionary<Defines.UnitType, Defines.DiceSide[]> diceValueLookupByUnitType;

    /// <summary>
    /// Runs once, before the first access to either dictionary; a unit type added to the enum but
    /// not listed here would throw KeyNotFoundException on indexed lookup.
    /// </summary>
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

        // Face mixes as Hit/Flee/CommandDecision counts: British Regulars 3/0/3, Loyalist Militia
        // 2/2/2, Continental Army 3/1/2, Patriot Militia 2/2/2, Hessians 3/1/2, French 3/0/3,
        // Native Americans 2/1/3.
        diceValueLookupByUnitType[Defines.UnitType.BritishRegulars] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
        diceValueLookupByUnitType[Defines.UnitType.LoyalistMilitia] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Flee, Defines.DiceSide.Flee, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
        diceValueLookupByUnitType[Defines.UnitType.ContinentalArmy] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Flee, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
        diceValueLookupByUnitType[Defines.UnitType.PatriotMilitia] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Flee, Defines.DiceSide.Flee, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
        diceValueLookupByUnitType[Defines.UnitType.Hessians] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Flee, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
        diceValueLookupByUnitType[Defines.UnitType.French] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
        diceValueLookupByUnitType[Defines.UnitType.NativeAmericans] = new Defines.DiceSide[] { Defines.DiceSide.Hit, Defines.DiceSide.Hit, Defines.DiceSide.Flee, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision };
    }
}

public static class Defines
{
    // Shares its values with the UnitType of the same name.
    public enum Faction { BritishRegulars = 0, LoyalistMilitia = 1, ContinentalArmy = 2, PatriotMilitia = 3 }
    /// <summary>
    /// Hessians, French and NativeAmericans (4 to 6) have no Faction counterpart; BaseEvent indexes
    /// unitTypeHistoryColors by these values, so that array needs seven entries.
    /// </summary>
    public enum UnitType { BritishRegulars = 0, LoyalistMilitia = 1, ContinentalArmy = 2, PatriotMilitia = 3, Hessians = 4, French = 5, NativeAmericans = 6 }
    /// <summary>
    /// Cast to int to index sideHistoryColors, so that array needs an entry for Neutral as well.
    /// </summary>
    public enum Side { British = 0, American = 1, Neutral = 2 }
    /// <summary>
    /// None takes value 0, so a default-initialized Colony reads as None.
    /// </summary>
    public enum Colony { None, Quebec, NovaScotia, Maine, NewHampshire, Massachusetts, RhodeIsland, Connecticut, NewYork, NewJersey, Pennsylvania, Delaware, Maryland, Virginia, NorthCarolina, SouthCarolina, Georgia }
    public enum AIDifficulty { Human, Easy, Normal, Hard }
    public enum AICamera { Normal, FarZoom, NoZoom, Static }
    public enum CameraStyle { Perspective, TopDown }
    /// <summary>
    /// Reinforcements, Movement and Battle each have a stage enum below.
    /// </summary>
    public enum Phase { AdditionalUnits, Reinforcements, Movement, Battle }
    public enum ReinforcementsPhaseStage { PlaceReinforcements, Spawn, RedistributeCreateArmy, RedistributeMoveArmy }
    public enum MovementPhaseStage { Pick, CreateArmy, MoveArmy }
    public enum BattlePhaseStage { Pick, RollDice, AssignHits, CommandDecision, FollowUpCreateArmy, FollowUpMoveArmy }
    public enum CardType { Movement, Event }
    public enum CardSubType { LandMovement, BoatMovement, WarshipMovement, StatusEffect, Spawn, Replace, Redistribute, MovementBonus, ArmyBonus, Flee }
    // The first five are described, in this order, by StatusEffectController.
    public enum StatusEffect { MoveFriendlyAreasLikeBoats, FreeAttackRoll, AllowMoveAfterBattle, PatriotsIgnoreFlee, FleeingLoyalistsBecomePatriots, AddMovementCount }
    /// <summary>
    /// Hit is the first member, so a DiceSide that was never assigned reads as Hit.
    /// </summary>
    public enum DiceSide { Hit, Flee, CommandDecision }
    public enum MovementType { Land, Water, Both }
    public enum FlagType { Colony, MapArea }
    public enum GameEndType { Fixed, Variable }
    public enum VictoryType { ColonyControl, VictoryPoints, NativeAmericanConquest }
    public enum Stat { BattlesWon, UnitsDefeated }
    public enum UnitStyle { Models, Cubes }
    public enum Setting { MasterVolume, MusicVolume, EffectVolume, PanSpeed, ZoomSpeed, CameraStyle, AICamera, AISpeed, SkipAnimations, SkipDiceRolling, UnitStyle, Tutorial }
}

public enum AISpeed { Slowest, Slower, Normal, Faster, Fastest }

public enum AITarget { Colony, NoColony, Natives }

public class AITargetWeight
{
    public AITarget target;
    public int weight;

    public AITargetWeight(AITarget target, int weight)
    {
        this.target = target;
        this.weight = weight;
    }
}

public class Tutorial
{
    /// <summary>
    /// Each flag is a distinct bit, so several can be combined with | and tested with &amp;; the
    /// eighteen flags use bits 0 to 17 of an int.
    /// </summary>
    [System.Flags]
    public enum TutorialFlags
    {
        None = 0,
        EventCards = 1 << 0, LandMovementCards = 1 << 1, GameManual = 1 << 2, VictoryTypeColonyControl = 1 << 3,
        VictoryTypeVictoryPoints = 1 << 4, EndTurn = 1 << 5, PlayACard = 1 << 6, CreatingArmies = 1 << 7,
        CommandDecisions = 1 << 8, BoatMovement = 1 << 9, WarshipMovement = 1 << 10, PlaceReinforcements = 1 << 11,
        TruceCards = 1 << 12, AllyCards = 1 << 13, RollDiceButton = 1 << 14, FledUnits = 1 << 15,
        Hits = 1 << 16, AdditionalUnits = 1 << 17
    }
}
