/*
 * Scene component holding unit-count Image references and its GameObject name.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteManager : MonoBehaviour
{
	public static string gameObjectName = "SpriteManager";

	// Unit Types
	[Header("Unit Types")]
	public Image[] unitCount;
	
}
