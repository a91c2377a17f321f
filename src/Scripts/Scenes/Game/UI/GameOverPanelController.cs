/*
 * Fills the game-over panel from the final GameState. It shows the colony count for each side and
 * declares the side with more colonies the winner, with equal counts a draw. It then adds one row
 * per Stat value to each side's container.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameOverPanelController : MonoBehaviour
{
	public Text americanColonyCount;
	public Text britishColonyCount;
	public Text resultText;
	
	public Transform americanStatsContainer;
	public Transform britishStatsContainer;
	
	public GameObject statRowPrefab;
	
	public void Init(GameState gs)
	{
		// colonyCountValue is indexed by the integer value of Side.
		int americanCount = gs.colonyCountValue[(int)Defines.Side.American];
		int britishCount = gs.colonyCountValue[(int)Defines.Side.British];
		americanColonyCount.text = americanCount.ToString();
		britishColonyCount.text = britishCount.ToString();

		if(americanCount > britishCount)
		{
			resultText.text = "American Victory!";
		}
		else if(britishCount > americanCount)
		{
			resultText.text = "British Victory!";
		}
		else
		{
			resultText.text = "Draw!";
		}
		
		// A stat that a side never recorded is shown as 0. Each Init call adds new rows and does
		// not remove earlier ones.
		foreach(Defines.Stat stat in Enum.GetValues(typeof(Defines.Stat)))
		{
			int value = 0;
			if(gs.stats[Defines.Side.American].ContainsKey(stat))
			{
				value = gs.stats[Defines.Side.American][stat];
			}
			
			GameObject go = Utils.Instantiate2D(statRowPrefab, americanStatsContainer.gameObject);
			StatRowController statRow = go.GetComponent<StatRowController>();
			statRow.Init(stat.ToString().ToWords(), value.ToString());
			
			value = 0;
			if(gs.stats[Defines.Side.British].ContainsKey(stat))
			{
				value = gs.stats[Defines.Side.British][stat];
			}
			
			go = Utils.Instantiate2D(statRowPrefab, britishStatsContainer.gameObject);
			statRow = go.GetComponent<StatRowController>();
			statRow.Init(stat.ToString().ToWords(), value.ToString());
		}
	}
}
