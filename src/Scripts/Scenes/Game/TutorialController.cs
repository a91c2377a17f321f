/*
 * Shows each tutorial panel at most once across sessions. The panels already shown are kept as a
 * bitmask of Tutorial.TutorialFlags in PlayerPrefs. Awake loads the mask and maps each single flag
 * to its panel. Show pauses the game, opens the panel, sets the flag and saves at once, so the
 * panel stays hidden in later sessions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialController : MonoBehaviour
{
	// Tutorial Panels
	[Header("Tutorial Panels")]
	public GameObject tutorialEventCards;
	public GameObject tutorialLandMovementCards;
	public GameObject tutorialGameManual;
	public GameObject tutorialVictoryTypeColonyControl;
	public GameObject tutorialVictoryTypeVictoryPoints;
	public GameObject tutorialEndTurn;
	public GameObject tutorialPlayACard;
	public GameObject tutorialCreatingArmies;
	public GameObject tutorialCommandDecisions;
	public GameObject tutorialBoatMovement;
	public GameObject tutorialWarshipMovement;
	public GameObject tutorialPlaceReinforcements;
	public GameObject tutorialTruceCards;
	public GameObject tutorialAllyCards;
	public GameObject tutorialRollDiceButton;
	public GameObject tutorialFledUnits;
	public GameObject tutorialHits;
	public GameObject tutorialAdditionalUnits;

	/// <summary>
	/// Bitmask of tutorials already shown; 0, the stored default, means none have been shown yet.
	/// </summary>
	Tutorial.TutorialFlags flags;

	public Dictionary<Tutorial.TutorialFlags, GameObject> tutorialLookup = new Dictionary<Tutorial.TutorialFlags, GameObject>();

	/// <summary>
	/// Set in Awake, so the most recently awakened instance is the one returned.
	/// </summary>
	public static TutorialController Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
		// The same PlayerPrefs key is used for reading here and for writing in Save.
		flags = (Tutorial.TutorialFlags)PlayerPrefs.GetInt(Defines.Setting.Tutorial.ToString(), 0);
		tutorialLookup.Add(Tutorial.TutorialFlags.EventCards, tutorialEventCards);
		tutorialLookup.Add(Tutorial.TutorialFlags.LandMovementCards, tutorialLandMovementCards);
		tutorialLookup.Add(Tutorial.TutorialFlags.GameManual, tutorialGameManual);
		tutorialLookup.Add(Tutorial.TutorialFlags.VictoryTypeColonyControl, tutorialVictoryTypeColonyControl);
		tutorialLookup.Add(Tutorial.TutorialFlags.VictoryTypeVictoryPoints, tutorialVictoryTypeVictoryPoints);
		tutorialLookup.Add(Tutorial.TutorialFlags.EndTurn, tutorialEndTurn);
		tutorialLookup.Add(Tutorial.TutorialFlags.PlayACard, tutorialPlayACard);
		tutorialLookup.Add(Tutorial.TutorialFlags.CreatingArmies, tutorialCreatingArmies);
		tutorialLookup.Add(Tutorial.TutorialFlags.CommandDecisions, tutorialCommandDecisions);
		tutorialLookup.Add(Tutorial.TutorialFlags.BoatMovement, tutorialBoatMovement);
		tutorialLookup.Add(Tutorial.TutorialFlags.WarshipMovement, tutorialWarshipMovement);
		tutorialLookup.Add(Tutorial.TutorialFlags.PlaceReinforcements, tutorialPlaceReinforcements);
		tutorialLookup.Add(Tutorial.TutorialFlags.TruceCards, tutorialTruceCards);
		tutorialLookup.Add(Tutorial.TutorialFlags.AllyCards, tutorialAllyCards);
		tutorialLookup.Add(Tutorial.TutorialFlags.RollDiceButton, tutorialRollDiceButton);
		tutorialLookup.Add(Tutorial.TutorialFlags.FledUnits, tutorialFledUnits);
		tutorialLookup.Add(Tutorial.TutorialFlags.Hits, tutorialHits);
		tutorialLookup.Add(Tutorial.TutorialFlags.AdditionalUnits, tutorialAdditionalUnits);
	}

	/// <summary>
	/// Example: with flags 0, Show(EndTurn) opens that panel and sets flags to EndTurn; a second
	/// Show(EndTurn) returns at once. The lookup is keyed by single flags, so a combination of
	/// flags that is not yet fully set finds no panel.
	/// </summary>
	public void Show(Tutorial.TutorialFlags tutorial)
	{
		if((flags & tutorial) == tutorial)
		{
			return;
		}
		// Time.timeScale is set to zero to pause the game; nothing in this class sets it back.
		Time.timeScale = 0.0f;
		tutorialLookup[tutorial].SetActive(true);
		flags |= tutorial;
		Save();
	}

	public void Save()
	{
		PlayerPrefs.SetInt(Defines.Setting.Tutorial.ToString(), (int)flags);
	}
}
