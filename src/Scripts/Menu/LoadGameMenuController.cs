/*
 * Refreshes the save slots on Init and, on Cancel, hides this panel and shows the main menu panel
 * again.
 */
using UnityEngine;

public class LoadGameMenuController : MonoBehaviour
{
	public GameObject mainMenuPanel;


	public void Init()
	{
		gameObject.GetComponent<SaveGameController>().RefreshSlots(true);
	}

    public void Cancel()
    {
		gameObject.GetComponent<Visible>().SetVisible(false);
        mainMenuPanel.GetComponent<Visible>().SetVisible(true);
    }
}
