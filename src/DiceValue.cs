/*
 * Tags a collider with the die face that DiceController reports when its upward ray hits it.
 */
using UnityEngine;

public class DiceValue : MonoBehaviour
{
    public Defines.DiceSide value;
}
