/*
 * Base for game phases: every hook is a virtual no-op, so a phase overrides only the lifecycle and
 * input calls it reacts to.
 */
using UnityEngine;
using System.Collections;

public class BasePhase : MonoBehaviour
{
	protected GameState gs;
	protected GameController gc;

	public BasePhase()
	{
	}

	/// <summary>
	/// Must run before the other hooks, since it caches the game state and finds the GameController
	/// by its object name.
	/// </summary>
	public virtual void Init(GameState gameState)
	{
		gs = gameState;
		gc = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();
	}

	public virtual void SetupPhase(bool updatePhase)
	{
	}

	public virtual void UpdatePhase()
	{
	}

	public virtual void EndPhase()
	{
	}

	public virtual void OnMapAreaClick(MapArea mapArea)
	{
	}
	
	public virtual void OnCardSelect(GameObject cardObject) 
	{
	}
	
	public virtual void OnCardDeselect(GameObject cardObject) 
	{
	}
	
	public virtual void OnCardUse(GameObject cardObject) 
	{
	}

	public virtual IEnumerator UseCard(CardController cardController,  bool updatePhase)
	{
		yield break;
	}

	public virtual void OnCancel() 
	{
	}

	public virtual void CreateArmy()
	{
	}

	public virtual void Undo()
	{
	}

	public virtual void Save(ES2Writer writer) 
	{
	}
	
	public virtual void Load(ES2Reader reader) 
	{
	}
}
