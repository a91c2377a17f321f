/*
 * Holds the display names and rule text for six status effects as two static arrays. Entry i of
 * statusEffectName goes with entry i of statusEffectInfo. It also holds references to a help panel
 * with icon, name and info fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusEffectController : MonoBehaviour
{
	public GameObject helpPanel;
	public Image iconImage;
	public Text nameText;
	public Text infoText;
	
	/// <summary>
	/// Order matters: any entry added or moved here must also be added or moved at the same index
	/// in statusEffectInfo.
	/// </summary>
	public static string[] statusEffectName =
	{
		"Movement Ignores Enemies",
		"Free Attack Roll",
		"Allow Move After Battle",
		"Patriots Ignore Flee",
		"Fleeing Loyalists Become Patriots",
		"Extra Movement",
	};
	
	public static string[] statusEffectInfo =
	{
		"All armies do not need to stop when moving into enemy and Independent Native American areas this turn. This card cannot be played with Warship Movement.",
		"1 free attack roll before each battle this turn. Execute only Hit results for this roll.",
		"An army in 1 area that won a battle may move to an adjacent area. This may result in another battle.",
		"During all battles this turn, Patriots ignore Flee results.",
		"All Loyalists that flee in all battles this turn are replaced with Patriots, which stay in the battle.",
		"Plus 1 movement to all armies moved this turn. This card cannot be played with Warship Movement.",
	};
	
}
