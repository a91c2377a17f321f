/*
 * Icon linked to one battle area; a click passes that area to the current phase.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleSelectorIconController : MonoBehaviour
{
	public Tooltip tooltip;
	MapArea battleMapArea;

	public void Init(MapArea battleMapArea, string tooltip)
	{
		this.battleMapArea = battleMapArea;
		this.tooltip.tip = tooltip;
	}

	public void OnClick()
	{
		GameState gs = GameState.currentGameState;
		gs.phaseLookup[gs.currentPhase].OnMapAreaClick(battleMapArea);
	}
}
