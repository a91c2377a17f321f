/*
 * Plain data for one movement plan: the card and armies, the source and target areas used,
 * reinforcement counts by area, and tallies of areas, colonies, battles and event cards.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MovementPlanning {
    public Card card;
    public List<Army> armies = new List<Army>();
    public List<MapArea> consumedSourceMapAreas = new List<MapArea>();
    public List<MapArea> consumedTargetMapAreas = new List<MapArea>();
    public int reinforcementsUsed;
    public int movementsRemaining;
    public Dictionary<MapArea, int> reinforcementMapAreaLookup = new Dictionary<MapArea, int>();
    public MapArea fixedTargetMapArea;
    public int targetColonyAreasTaken;
    public int coloniesTaken;
    public int totalBattles;
    public List<Card> eventCardsPlayed = new List<Card>();
}
