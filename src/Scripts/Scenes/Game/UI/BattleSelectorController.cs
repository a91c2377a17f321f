/*
 * Fills a container with one clickable icon per battle area and empties it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleSelectorController : MonoBehaviour
{
	public Transform battleSelectorContainer;
	public GameObject battleSelectorIconPrefab;

	public void Clear()
	{
		foreach(Transform transform in battleSelectorContainer)
		{
			// Destroy takes effect at the end of the frame, so the children still exist for the
			// rest of this frame.
			GameObject.Destroy(transform.gameObject);
		}
	}

	public void AddBattle(MapArea battleMapArea)
	{
		GameObject go = Utils.Instantiate2D(battleSelectorIconPrefab, battleSelectorContainer.gameObject);
		BattleSelectorIconController icon = go.GetComponent<BattleSelectorIconController>();
		// The icon's tooltip is the area's colony name converted with ToWords.
		icon.Init(battleMapArea, battleMapArea.colony.ToString().ToWords());
	}
}
