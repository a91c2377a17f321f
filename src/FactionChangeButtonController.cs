/*
 * Hides its game object as soon as the left mouse button is down.
 */
using UnityEngine;

public class FactionChangeButtonController : MonoBehaviour
{
    void Update()
    {
        if (Input.GetMouseButton(0)) {
            gameObject.SetActive(false);
        }
    }
}
