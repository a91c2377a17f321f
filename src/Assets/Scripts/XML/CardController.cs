using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CardController : MonoBehaviour
{
	// Hand layout: three slots in the player's hand, and in the ally cards panel
	public static Vector2[] cardHandOffsets = { new Vector2(-110f, 0f), new Vector2(0f, 10f), new Vector2(110f, 0f) };
	public static Vector2[] cardAllyHandOffsets = { new Vector2(-240f, 0f), new Vector2(0f, 0f), new Vector2(240f, 0f) };
	public static Vector3[] cardHandRotations = { new Vector3(0f, 0f, 8f), new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, -8f) };
	public static Vector3 cardHandScale = new Vector3(0.33f, 0.33f, 0.33f);

	// How far a selected card rises out of the hand, and how long it takes
	public static float selectedRaise = 80f;
	public static float moveTime = 0.2f;

	[Header("Card UI")]
	public Text uiTitle;
	public Text uiFluff;
	public Text uiInfo;
	public Text uiType;
	public Text uiUID;
	public Text uiPhase;
	public Text uiMovementValue;
	public RawImage uiArmies;
	public RawImage uiArmies2;
	public Image uiBackground;
	public Image uiGlow;

	[Header("Buttons")]
	public GameObject tickButton;
	public GameObject crossButton;

	public Card card;
	public int slotId;
	public bool highlighted;
	public bool disableClick;

	bool selected = false;
	bool moving = false;
	bool waitSkipped = false;

	public void Highlight(bool highlight)
	{
		highlighted = highlight;
		uiGlow.gameObject.SetActive(highlight);
		if (highlight)
		{
			uiGlow.color = GameController.cardGlowColorByFaction[card.faction];
		}
		UpdateTickCrossState();
	}

	// 1 raises the card out of the hand (selected), -1 puts it back in its slot
	public void SetMoving(int direction)
	{
		selected = direction > 0;
		UpdateTickCrossState();

		RectTransform rt = GetComponent<RectTransform>();
		float y = cardHandOffsets[slotId].y + (selected ? selectedRaise : 0f);

		if (GameState.currentGameState.gc.skipAnimations)
		{
			rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, y);
			moving = false;
			return;
		}
		StartCoroutine(Move(rt, y));
	}

	IEnumerator Move(RectTransform rt, float y)
	{
		moving = true;
		yield return rt.DOAnchorPosY(y, moveTime).WaitForCompletion();
		moving = false;
	}

	public bool IsMoving()
	{
		return moving;
	}

	// The tick (use) shows while the card is selected and usable in this phase, the cross (deselect) while it is selected
	public void UpdateTickCrossState()
	{
		tickButton.SetActive(selected && highlighted && !disableClick);
		crossButton.SetActive(selected && !disableClick);
	}

	// A computer player's card stays on screen until its time is up or it is clicked
	public bool IsWaitSkipped()
	{
		return waitSkipped;
	}

	// The card's own button
	public void OnCardClick()
	{
		if (disableClick)
		{
			waitSkipped = true;
			return;
		}

		Player player = GameState.currentGameState.GetCurrentPlayer();
		if (player.isAI || !player.activeCardObjects.Contains(gameObject))
		{
			return;
		}
		player.OnCardClick(gameObject);
	}

	// The tick: use the selected card in the current phase
	public void OnTickClick()
	{
		GameState gs = GameState.currentGameState;
		Player player = gs.GetCurrentPlayer();
		if (disableClick || player.isAI || player.selectedCard != gameObject || !highlighted)
		{
			return;
		}

		gs.phaseLookup[gs.currentPhase].OnCardUse(gameObject);
		if (!player.activeCardObjects.Contains(gameObject))
		{
			player.selectedCard = null;
		}
	}

	// The cross: put the selected card back in the hand
	public void OnCrossClick()
	{
		Player player = GameState.currentGameState.GetCurrentPlayer();
		if (disableClick || player.selectedCard != gameObject)
		{
			return;
		}
		player.DeselectCard();
	}

	// Plays the card: does what the card says that the phase using it does not do itself
	public IEnumerator Use()
	{
		GameState gs = GameState.currentGameState;
		Player player = gs.players[(int)card.faction];

		if (card.isTruce)
		{
			player.truceCardPlayed = true;
			gs.UpdateTruceIndicators();
		}

		switch (card.subType)
		{
			case Defines.CardSubType.StatusEffect:
				gs.activeStatusEffects.Add(card.statusEffect);
				gs.UpdateStatusEffects();
				break;
			case Defines.CardSubType.Spawn:
				Spawn(gs, player);
				break;
			case Defines.CardSubType.Redistribute:
				ReinforcementsPhase rp = (ReinforcementsPhase)gs.phaseLookup[Defines.Phase.Reinforcements];
				rp.eventCard = card;
				rp.selectedMapArea = null;
				rp.stage = Defines.ReinforcementsPhaseStage.RedistributeCreateArmy;
				break;
			case Defines.CardSubType.Replace:
				Replace(gs, player);
				break;
			case Defines.CardSubType.Flee:
				Flee(gs, player);
				break;
		}
		yield break;
	}

	// Units into the card's map area now; units for any occupied city or for the reinforcements are placed by the phase
	void Spawn(GameState gs, Player player)
	{
		GameController gc = gs.gc;
		ReinforcementsPhase rp = (ReinforcementsPhase)gs.phaseLookup[Defines.Phase.Reinforcements];

		rp.eventCard = card;
		rp.spawnUnitList = new List<UnitSpawn>();
		rp.spawnUnitListIndex = 0;
		rp.spawnUndoFledAdded.Clear();
		rp.undoEventCount = 0;

		for (int i = 0; i < card.unitSpawnList.Length; i++)
		{
			UnitSpawn spawn = ObjectCopier.Clone<UnitSpawn>(card.unitSpawnList[i]);
			int fledCount = 0;

			if (spawn.addFled)
			{
				fledCount = gc.fled.GetUnitTypeCount(spawn.mapUnit.type, spawn.mapUnit.side);
				if (fledCount > 0)
				{
					gc.fled.RemoveMapUnit(new MapUnit(spawn.mapUnit.side, spawn.mapUnit.type, fledCount));
				}
				rp.spawnUndoFledAdded[spawn.mapUnit.type] = fledCount;
			}

			if (card.allowAnyOccupiedCity || spawn.mapArea == "Reinforcements")
			{
				spawn.mapUnit.count += fledCount;
				rp.spawnUnitList.Add(spawn);
				continue;
			}

			MapArea mapArea = gc.GetMapArea(spawn.mapArea);
			Defines.Side enemySide = spawn.mapUnit.side == Defines.Side.British ? Defines.Side.American : Defines.Side.British;
			if (mapArea.GetUnitTypeCount(enemySide) > 0 && !mapArea.defendersMoved)
			{
				mapArea.currentAnimatedDefendingSide = enemySide;
				mapArea.defendersMoved = true;
			}

			gc.reinforcements.RemoveMapUnit(spawn.mapUnit);
			mapArea.AddMapUnit(new MapUnit(spawn.mapUnit.side, spawn.mapUnit.type, spawn.mapUnit.count + fledCount));
			gs.AddEvent(new UnitPlacedEvent(player.faction, spawn.mapUnit.type, spawn.mapUnit.count + fledCount, mapArea));
			rp.undoEventCount++;
		}

		if (rp.spawnUnitList.Count > 0)
		{
			rp.stage = Defines.ReinforcementsPhaseStage.Spawn;
		}
	}

	// In the one area that holds most of the old units: old units back to the reinforcements, new units from them
	void Replace(GameState gs, Player player)
	{
		GameController gc = gs.gc;

		for (int i = 0; i < card.unitReplaceList.Length; i++)
		{
			UnitReplace ur = card.unitReplaceList[i];

			MapArea mapArea = null;
			int most = 0;
			List<MapArea> mapAreaList = gc.GetMapAreas();
			for (int j = 0; j < mapAreaList.Count; j++)
			{
				int count = mapAreaList[j].GetUnitTypeCount(ur.oldUnit.type, ur.oldUnit.side);
				if (mapAreaList[j].isUsed && count > most)
				{
					mapArea = mapAreaList[j];
					most = count;
				}
			}
			if (mapArea == null)
			{
				continue;
			}

			MapUnit oldUnit = new MapUnit(ur.oldUnit.side, ur.oldUnit.type, Mathf.Min(ur.oldUnit.count, most));
			mapArea.RemoveMapUnit(oldUnit);
			gc.reinforcements.AddMapUnit(oldUnit);

			MapUnit newUnit = new MapUnit(ur.newUnit.side, ur.newUnit.type, ur.newUnit.count);
			gc.reinforcements.RemoveMapUnit(newUnit);
			mapArea.AddMapUnit(newUnit);

			gs.AddEvent(new UnitReplacedEvent(player.faction, oldUnit.type, newUnit.type, mapArea));
		}
	}

	// The card's units in its colony flee, all but the number it leaves in each area
	void Flee(GameState gs, Player player)
	{
		GameController gc = gs.gc;
		UnitFlee unitFlee = card.unitFlee;

		List<MapArea> mapAreaList = gc.GetMapAreasByColony(unitFlee.colony);
		for (int i = 0; i < mapAreaList.Count; i++)
		{
			MapArea mapArea = mapAreaList[i];
			int count = mapArea.GetUnitTypeCount(unitFlee.unitType, unitFlee.side) - unitFlee.amountToLeavePerArea;
			if (count <= 0)
			{
				continue;
			}

			MapUnit mapUnit = new MapUnit(unitFlee.side, unitFlee.unitType, count);
			mapArea.RemoveMapUnit(mapUnit);
			gc.fled.AddMapUnit(mapUnit);
			gs.AddEvent(new BattleFleeEvent(player.faction, unitFlee.side, unitFlee.unitType, mapArea));
		}
	}
}
