/*
 * Holds one faction's cards and how it is controlled, and shows its hand on screen. Cards move
 * between cardDeck and cardsInHand through ReplaceCards, and CheckCards keeps redrawing until the
 * hand has a Movement card. ShowCards and HideCards create and destroy the hand's card objects,
 * with cardsShown tracking which state they are in. OnCardClick and DeselectCard keep a single
 * selectedCard and report each change to the handler for the current phase.
 */
using System.Collections.Generic;
using UnityEngine;

public class Player
{
	public bool isAI;
	public BaseAI ai;
	public Defines.AIDifficulty aiDifficulty;
	public string aiType;
	public Defines.Side side;
	public Defines.Faction faction;
	public CardDeck cardDeck = new CardDeck();
	public List<Card> cardsInHand = new List<Card>();
	public bool truceCardPlayed;
	public List<GameObject> activeCardObjects = new List<GameObject>();
	public GameObject selectedCard;
	public GameController gc;

	/// <summary>
	/// Stops ShowCards from creating a second set of card objects and HideCards from running when
	/// nothing is shown.
	/// </summary>
	bool cardsShown = false;

	public Player()
	{
	}

	/// <summary>
	/// isAI and aiType both come from whether ai is null. For a human player aiDifficulty keeps its
	/// default value and the argument is ignored.
	/// </summary>
	public Player(GameController gc, Defines.Side side, Defines.Faction faction, BaseAI ai, Defines.AIDifficulty aiDifficulty)
	{
		this.gc = gc;
		this.ai = ai;
		this.aiType = (ai != null ? ai.GetType().Name : null);
		this.isAI = ai != null;
		this.side = side;
		this.faction = faction;
		if(ai != null)
		{
			this.aiDifficulty = aiDifficulty;
		}
		this.truceCardPlayed = false;
	}

	/// <summary>
	/// Does nothing unless the deck holds a Movement card, even if the hand is empty. With an empty
	/// hand and such a deck, the first pass finds no Movement card in hand, so three cards are
	/// drawn; redraws repeat until one turns up or hand and deck are both empty.
	/// </summary>
	public void CheckCards()
	{
		DebugCards();
		bool hasOffensiveCardsInDeck = false;
		for(int i = 0; i < cardDeck.cards.Count; i++)
		{
			if(cardDeck.cards[i].type == Defines.CardType.Movement)
			{
				hasOffensiveCardsInDeck = true;
				break;
			}
		}
		if(!hasOffensiveCardsInDeck)
		{
			return;
		}

		bool hasOffensiveCardsInHand = false;
		while(!hasOffensiveCardsInHand)
		{
			if(cardsInHand.Count == 0 && cardDeck.cards.Count == 0)
			{
				break;
			}

			for(int i = 0; i < cardsInHand.Count; i++)
			{
				if(cardsInHand[i].type == Defines.CardType.Movement)
				{
					hasOffensiveCardsInHand = true;
					break;
				}
			}

			if(!hasOffensiveCardsInHand)
			{
				ReplaceCards();
			}
		}
	}

	/// <summary>
	/// The whole hand goes back into the deck before the shuffle. For example, with 3 in hand and 5
	/// in deck the deck becomes 8, and after dealing 3 the deck holds 5 again.
	/// </summary>
	public void ReplaceCards()
	{
		// Add Cards in Hand back into Deck
		for(int i = 0; i < cardsInHand.Count; i++)
		{
			cardDeck.Add(cardsInHand[i]);
		}
		cardsInHand.Clear();
		
		// Shuffle Deck
		cardDeck.cards.Shuffle();
		
		// Add Cards in Deck into Hand
		for(int i = 0; i < 3 && cardDeck.cards.Count > 0; i++)
		{
			// Fewer than three cards are dealt when the deck runs out.
			Card card = cardDeck.Remove(0);
			cardsInHand.Add(card);
		}
	}

	public void DebugCards()
	{
		string text = string.Empty;
		for(int i = 0; i < cardsInHand.Count; i++)
		{
			text += cardsInHand[i].uid;
			if(i < cardsInHand.Count - 1)
			{
				text += ", ";
			}
		}
		Debug.Log(faction + " Cards in Hand: " + text);
		text = string.Empty;
		for(int i = 0; i < cardDeck.cards.Count; i++)
		{
			text += cardDeck.cards[i].uid;
			if(i < cardDeck.cards.Count - 1)
			{
				text += ", ";
			}
		}
		Debug.Log(faction + " Cards in Deck: " + text);
	}

	public void ShowCards()
	{
		if(cardsShown)
		{
			return;
		}
		for(int i = 0; i < cardsInHand.Count; i++)
		{
			Card card = cardsInHand[i];
			
			GameObject cardObject = Utils.Instantiate2D(gc.GetCardController(card.uid).gameObject, gc.cardHand);
			RectTransform cardRT = cardObject.GetComponent<RectTransform>();
			// Slot i uses the i-th entry of CardController's rotation and offset tables, so the
			// hand must not hold more cards than those tables have entries.
			cardRT.localRotation = Quaternion.Euler(CardController.cardHandRotations[i]);
			cardRT.anchoredPosition = CardController.cardHandOffsets[i];
			cardRT.localScale = CardController.cardHandScale;
			CardController cc = cardObject.GetComponent<CardController>();
			cc.card = card;
			cc.slotId = i;
			activeCardObjects.Add(cardObject);
		}
		cardsShown = true;
	}

	public void HideCards()
	{
		if(!cardsShown)
		{
			return;
		}

		for(int i = 0; i < activeCardObjects.Count; i++)
		{
			GameObject.Destroy(activeCardObjects[i]);
		}

		activeCardObjects.Clear();
		cardsShown = false;
	}

	public void UpdateCards()
	{
		for(int i = 0; i < activeCardObjects.Count; i++)
		{
			CardController cc = activeCardObjects[i].GetComponent<CardController>();
			cc.UpdateTickCrossState();
		}
	}

	/// <summary>
	/// Clicking the card that is already selected is ignored. Otherwise the clicked card is raised
	/// to the top and passed to the current phase's OnCardSelect.
	/// </summary>
	public void OnCardClick(GameObject clickedCard)
	{
		if(clickedCard == selectedCard)
		{
			return;
		}

		// Put all cards below others
		for(int i = 0; i < activeCardObjects.Count; i++)
		{
			// Sending each card to the end, in list order, restores their sibling order to match
			// activeCardObjects.
			activeCardObjects[i].transform.SetAsLastSibling();
		}

		DeselectCard();

		clickedCard.transform.SetAsLastSibling();
		CardController cc = clickedCard.GetComponent<CardController>();
		cc.SetMoving(1);

		GameState.currentGameState.gc.HideAllyCardsPanel();

		selectedCard = clickedCard;
		selectedCard.transform.SetAsLastSibling();
		GameState.currentGameState.phaseLookup[GameState.currentGameState.currentPhase].OnCardSelect(selectedCard);
	}

	public void DeselectCard()
	{
		if(selectedCard != null)
		{
			CardController cc = selectedCard.GetComponent<CardController>();
			// While the card is still moving it stays selected and no OnCardDeselect is sent.
			// SetMoving(-1) pairs with the SetMoving(1) in OnCardClick.
			if(cc.IsMoving())
			{
				return;
			}

			// Put all cards back normal
			for(int i = 0; i < activeCardObjects.Count; i++)
			{
				activeCardObjects[i].transform.SetAsLastSibling();
			}
			cc.SetMoving(-1);
			GameState.currentGameState.phaseLookup[GameState.currentGameState.currentPhase].OnCardDeselect(selectedCard);
			selectedCard = null;
		}
	}
}
