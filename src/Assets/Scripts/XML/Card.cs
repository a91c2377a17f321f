/*
 * Holds one card's data as read by XmlSerializer and builds its on-screen object. Setup picks a
 * faction symbol prefix and instantiates a movement or event prefab under the game controller's
 * cards container. It fills the CardController fields, and for event cards it composes rule text
 * from the fields that match the subtype. It finishes by naming the object after uid, setting the
 * type label, background and scale, and linking the controller back to this card. ToString gives a
 * short movement sentence, or the title for other types.
 */
using System.Xml.Serialization;
using UnityEngine.UI;
using UnityEngine;

[System.Serializable]
public class Card
{
	public string title = string.Empty;
	public string uid;
	public string info = string.Empty;
	public Defines.Faction faction;

	public string backgroundSpritePath;

	public Defines.Phase phase;
	public Defines.CardType type;
	public Defines.CardSubType subType;

	public bool isTruce = false;

	/// <summary>
	/// Also appended to the faction prefix to choose the land-movement symbol. For warships, a
	/// value above 1 shows a second symbol.
	/// </summary>
	public int movementArmies;
	public int movementCount;

	[XmlArray("unitSpawnList")]
	[XmlArrayItem("unitSpawn")]
	public UnitSpawn[] unitSpawnList;
	/// <summary>
	/// When set, the spawn text names any occupied city instead of the last spawn entry's area.
	/// </summary>
	public bool allowAnyOccupiedCity;

	[XmlArray("unitReplaceList")]
	[XmlArrayItem("unitReplace")]
	public UnitReplace[] unitReplaceList;

	public Defines.StatusEffect statusEffect;

	public int movementBonus;

	public int armyBonus;
	public int armyMultiplier;

	public UnitFlee unitFlee;

	/// <summary>
	/// The instance Setup creates. Calling Setup again replaces the reference.
	/// </summary>
	private GameObject card;

	private string baseSymbolPath = "Sprites/CardSymbols/";

	public void Setup (GameController gc)
	{
		GameObject container = gc.cardsContainer;

		CardController cardController = null;
		// Factions without a case below keep this default prefix.
		string file = "BR";

		// pick file based off faction
		switch (faction) {
		case Defines.Faction.ContinentalArmy:
			{
				file = "CA";
				break;
			}
		case Defines.Faction.LoyalistMilitia:
			{
				file = "LM";
				break;
			}
		case Defines.Faction.PatriotMilitia:
			{
				file = "PM";
				break;
			}
		}

		// movement card
		if (type == Defines.CardType.Movement) {
			if (subType == Defines.CardSubType.LandMovement) {
				card = Utils.Instantiate2D (Resources.Load ("Prefabs/Cards/MovementCardPrefab") as GameObject, container);
				cardController = card.GetComponent<CardController> ();

				// For example, ContinentalArmy with 2 armies loads "Sprites/CardSymbols/CA2".
				file += movementArmies.ToString ();

				RawImage movementImage = cardController.uiArmies;
				movementImage.texture = Resources.Load (baseSymbolPath + file) as Texture;
				movementImage.SetNativeSize ();

				cardController.uiMovementValue.text = movementCount.ToString ();

				// custom truce card fluffs
				if (isTruce) {
					Text fluff = cardController.uiFluff;
					// Truce cards replace the fluff text and shift it 10 units down.
					fluff.text = "The Treaty of Paris";	
					Vector3 anchoredPos = fluff.GetComponent<RectTransform> ().anchoredPosition;
					anchoredPos.y = anchoredPos.y - 10f;
					fluff.GetComponent<RectTransform> ().anchoredPosition = anchoredPos;
				}
			} else if (subType == Defines.CardSubType.WarshipMovement) {
				card = Utils.Instantiate2D (Resources.Load ("Prefabs/Cards/WarshipMovementCardPrefab") as GameObject, container);
				cardController = card.GetComponent<CardController> ();

				cardController.uiArmies.texture = Resources.Load (baseSymbolPath + file + "Warship") as Texture;

				// show second warship symbol if movementArmies is more than 1
				if (movementArmies > 1) {
					RawImage warshipImage = cardController.uiArmies2;
					warshipImage.texture = Resources.Load (baseSymbolPath + file + "Warship") as Texture;
					warshipImage.gameObject.SetActive (true);
				}
			} else if (subType == Defines.CardSubType.BoatMovement) {
				card = Utils.Instantiate2D (Resources.Load ("Prefabs/Cards/BoatMovementCardPrefab") as GameObject, container);
				cardController = card.GetComponent<CardController> ();

				cardController.uiArmies.texture = Resources.Load (baseSymbolPath + file + "Boat") as Texture;
			}
		}

		// event card, instantiate it first
		else { 
			card = Utils.Instantiate2D (Resources.Load ("Prefabs/Cards/EventCardPrefab") as GameObject, container);
			cardController = card.GetComponent<CardController> ();
			cardController.uiTitle.text = title;
			// The phase enum name is passed through ToWords and wrapped in rich-text italics.
			cardController.uiPhase.text = "Play in the <i>" + phase.ToString ().ToWords () + "</i> Phase";
			cardController.uiFluff.text = info;

			string description = string.Empty;

			// building string description
			switch (subType) // event subTypes
			{
			case Defines.CardSubType.StatusEffect:
				{
					// The statusEffect value is used as an index into the shared info array.
					description = StatusEffectController.statusEffectInfo [(int)statusEffect];
					break;
				}

			case Defines.CardSubType.Spawn:
				{
					description = "Add ";

					UnitSpawn unitToSpawn = null;

					// putting together unit spawning string here, don't reinstantiate every loop
					for (int i = 0; i < unitSpawnList.Length; i++) {
						if (i > 0) {
							description += " and ";
						}

						unitToSpawn = unitSpawnList [i];

						description += unitToSpawn.mapUnit.count;
						description += " " + unitToSpawn.mapUnit.type.ToString ().ToWords ();

						if (unitToSpawn.addFled) {
							description += " plus all fled " + unitToSpawn.mapUnit.type.ToString ().ToWords ();
						}
					}
						
					if (allowAnyOccupiedCity) {
						description += " to any one City Area occupied by your side's and/or allied units.";
					} else if (unitToSpawn.mapArea == "Reinforcements") {
						description += " to your Reinforcements.";
					} else {
						// Any other area name is resolved through the game controller to get its
						// city and colony.
						MapArea ma = gc.GetMapArea(unitToSpawn.mapArea);
						description += " into " + ma.cityName + ", " + ma.colony.ToString ().ToWords () + " - even if enemy occupied.";
					}

					break;
				}
			case Defines.CardSubType.Replace:
				{
					description = "Replace ";

					UnitReplace ur = null;

					// putting together replace string here, don't reinstantiate every loop
					for (int i = 0; i < unitReplaceList.Length; i++) {
						if (i > 0) {
							description += " and ";
						}

						ur = unitReplaceList [i];

						description += ur.oldUnit.count + " " + ur.oldUnit.type.ToString ().ToWords ();
						description += " with " + ur.newUnit.count + " "
						+ ur.newUnit.type.ToString ().ToWords ();
					}
					description += " in any one area.";

					break;
				}

			case Defines.CardSubType.Redistribute:
				{
					description = "May redistribute all units within each Colony that your side controls. Includes allied Native Americans";
					break;
				}
			case Defines.CardSubType.MovementBonus:
				{
					description += "Plus " + movementBonus
					+ " movement to all armies moved this turn. This card cannot be played with Boat Movement.";
					break;
				}
			case Defines.CardSubType.Flee:
				{
					description += "Flee all " + unitFlee.unitType.ToString ().ToWords ()
					+ " in the province of " + unitFlee.colony.ToString ().ToWords ()
					+ ", except " + unitFlee.amountToLeavePerArea + " unit per area.";
					break;
				}
			case Defines.CardSubType.ArmyBonus:
				{
					// Free Movement & Unlimited Movement
					if (armyBonus > 0) {
						description += "Move " + armyBonus
						+ " more Armies than the number depicted on this turn's movement card. This card cannot be played with Warship Movement.";
					} else {
						description += "Move up to " + armyMultiplier
						+ "x the number of armies depicted on this turn's Movement Card. This card cannot be played with Boat Movement.";
					}
					break;
				}
			}
			cardController.uiInfo.text = description;
		}

		// The object is named by uid, so a uid can locate the card object by name.
		card.name = uid;
		cardController.uiUID.text = this.uid.ToString ();

		// A truce label overrides the type. Movement cards show their subtype name through
		// ToWords, and everything else shows "Event".
		if (isTruce) {
			cardController.uiType.text = "Truce";
		} else {
			if (type == Defines.CardType.Movement) {
				cardController.uiType.text = subType.ToString ().ToWords ();
			} else {
				cardController.uiType.text = "Event";
			}
		}
		// The background comes from a scene object at SpriteManager/Cards/ plus
		// backgroundSpritePath, which must exist and carry an Image.
		cardController.uiBackground.sprite = GameObject.Find ("SpriteManager/Cards/" + backgroundSpritePath).GetComponent<Image> ().sprite;
		card.transform.localScale = new Vector3 (.35f, .35f, .35f);

		cardController = card.GetComponent<CardController> ();
		// The link back lets the controller reach this card's data.
		cardController.card = this;
	}

	public override string ToString ()
	{
		if (type == Defines.CardType.Movement) {
			// For example, 2 armies with LandMovement and movementCount 1 give "Move 2 armies up
			// to 1 land area each."
			string result = "Move " + movementArmies + " ";

			// build the description
			if (movementArmies == 1) {
				result += "army ";
			} else {
				result += "armies ";
			}

			if (subType == Defines.CardSubType.LandMovement) {
				if (movementCount == 1) {
					result += "up to " + movementCount + " land area each.";
				} else {
					result += "up to " + movementCount + " land areas each.";
				}
			} else if (subType == Defines.CardSubType.BoatMovement) {
				result += "by Fishing Boat.";
			} else if (subType == Defines.CardSubType.WarshipMovement) {
				result += "by Warship.";
			}

			return result;
		}
		return title;
	}
}
