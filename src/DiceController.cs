/*
 * Drives one physical die: Roll drops it from a random spot with a random spin, and Update waits
 * for its Rigidbody to come to rest, then finds the face pointing up by casting a ray straight up
 * into the face markers. DiceResult pairs that face with the die's unit type for the battle phase.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DiceController : MonoBehaviour
{
    public Defines.UnitType unitType;

    public float forceAmount;
    public float torqueAmount;
    public ForceMode forceMode;
    public Text diceValueText;

    private bool isRolling;

    private Defines.DiceSide currentValue;

    /// <summary>
    /// -1 sets every bit, so by default the ray tests all layers.
    /// </summary>
    public LayerMask colliderLayer = -1;

    public void Roll()
    {
        // Start height is 9 above the holder, with x in [-1.4, 0.9] and z in [-1.4, 0], both ends
        // inclusive.
        gameObject.transform.localPosition = new Vector3(UnityEngine.Random.Range(-1.4f, 0.9f), 9f, UnityEngine.Random.Range(-1.4f, 0f));
        gameObject.transform.localRotation = UnityEngine.Random.rotation;
        Rigidbody rigidbody = gameObject.GetComponent<Rigidbody>();
        rigidbody.AddForce(UnityEngine.Random.onUnitSphere * forceAmount, forceMode);
        rigidbody.AddTorque(UnityEngine.Random.onUnitSphere * torqueAmount, forceMode);
        isRolling = true;
    }

    public void Update()
    {
        if (isRolling)
        {
            Rigidbody rigidbody = gameObject.GetComponent<Rigidbody>();
            // Sleeping means the physics engine has judged the body at rest; the nearest collider
            // above the die's center is taken as the upward face and must carry a DiceValue.
            if (rigidbody.IsSleeping())
            {
                RaycastHit hit;
                if (Physics.Raycast(transform.position, Vector3.up, out hit, Mathf.Infinity, colliderLayer))
                {
                    if (hit.collider != null)
                    {
                        currentValue = hit.collider.GetComponent<DiceValue>().value;
                    }
                }
                // Cleared even when the ray hits nothing, in which case currentValue keeps its
                // previous value, which is Hit before any read.
                isRolling = false;
            }
        }
    }

    public bool IsRolling()
    {
        return isRolling;
    }

    public Defines.DiceSide GetValue()
    {
        return currentValue;
    }
}

[Serializable]
public class DiceResult
{
    public Defines.UnitType unitType;
    public Defines.DiceSide diceSide;

    public DiceResult(Defines.UnitType unitType, Defines.DiceSide diceSide)
    {
        this.unitType = unitType;
        this.diceSide = diceSide;
    }


    public override string ToString()
    {
        return (unitType + ": " + diceSide);
    }

}
