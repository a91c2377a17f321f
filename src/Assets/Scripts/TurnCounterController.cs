/*
 * Shows one image slot per turn. Clear resets every slot to the empty sprite, and SetTurnImage
 * puts the given faction's sprite in one slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class TurnCounterController : MonoBehaviour
{
    public Sprite emptyTurnSprite;

    public Sprite[] factionTurnSprites = new Sprite[4];

    public Image[] turnImage = new Image[4];

    public void Clear()
    {
        for (int i = 0; i < turnImage.Length; i++)
        {
            turnImage[i].sprite = emptyTurnSprite;
        }
    }

    public void SetTurnImage(int turn, Defines.Faction faction)
    {
        // The faction enum's integer value picks the sprite, so factionTurnSprites must be ordered
        // like the enum, and turn must be a valid index into turnImage.
        turnImage[turn].sprite = factionTurnSprites[(int)faction];
    }
}
