/*
 * Loads the card deck from an XML text resource into one shared static deck that other code
 * searches by uid. Add and Remove treat the card list as a plain pile.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot("cardDeck")]
public class CardDeck
{
	public static CardDeck fullCardDeck;

	[XmlArray("cards")]
	[XmlArrayItem("card")]
	public List<Card> cards = new List<Card>();

	public CardDeck()
	{
	}

	// Reads the deck resource into fullCardDeck and builds one card object per card under gc.cardsContainer
	public static void Load(GameController gc, string resourceName)
	{
		TextAsset textAsset = (TextAsset)Resources.Load(resourceName, typeof(TextAsset));
		if (textAsset == null)
		{
			Debug.LogError("Could not load text asset " + resourceName);
			return;
		}

		XmlSerializer serializer = new XmlSerializer(typeof(CardDeck));
		StringReader reader = new StringReader(textAsset.text);
		XmlTextReader xmlReader = new XmlTextReader(reader);
		// With no resolver set, the reader does not fetch external entities or DTDs that the text
		// refers to.
		xmlReader.XmlResolver = null;
		fullCardDeck = serializer.Deserialize(xmlReader) as CardDeck;
		xmlReader.Close();
		reader.Close();

		for (int i = 0; i < fullCardDeck.cards.Count; i++)
		{
			// Setup runs only after the whole list has been read, and it runs once for each card
			// in file order.
			fullCardDeck.cards[i].Setup(gc);
		}
	}

	public void Add(Card card)
	{
		cards.Add(card);
	}

	public Card Remove(int index)
	{
		Card card = cards[index];
		cards.RemoveAt(index);
		return card;
	}

	/// <summary>
	/// Linear scan that returns the first card with a matching uid, so with duplicate uids the
	/// earlier card wins. Returns null when no card matches.
	/// </summary>
	public Card GetCardByUID(string uid)
	{
		for (int i = 0; i < cards.Count; i++)
		{
			if (cards[i].uid == uid)
			{
				return cards[i];
			}
		}
		return null;
	}
}
