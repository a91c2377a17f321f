/*
 * A component that only stores a tip string on its object.
 */
using UnityEngine;

public class Tooltip : MonoBehaviour
{
	public string tip;
}
