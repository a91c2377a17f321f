/*
 * A MonoBehaviour whose empty Start adds no behaviour.
 */
using UnityEngine;

public class Map : MonoBehaviour
{
    private void Start()
    {
    }
}
