/*
 * A credits panel whose Back action hides it and shows the main menu panel again; Init does
 * nothing.
 */
using UnityEngine;

public class CreditsController : MonoBehaviour
{
    public GameObject mainMenuPanel;

    public void Init()
    {
    }

    public void Back()
    {
        gameObject.GetComponent<Visible>().SetVisible(false);
        mainMenuPanel.GetComponent<Visible>().SetVisible(true);
    }
}
