using UnityEngine;

// Shows and hides a panel through its CanvasGroup, keeping the panel's scripts running.
public class Visible : MonoBehaviour
{
	public bool visible = true;

	public void SetVisible(bool visible)
	{
		this.visible = visible;
		CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
		if (canvasGroup == null)
		{
			canvasGroup = gameObject.AddComponent<CanvasGroup>();
		}
		canvasGroup.alpha = visible ? 1f : 0f;
		canvasGroup.interactable = visible;
		canvasGroup.blocksRaycasts = visible;
	}
}
