/*
 * Opens the multiplayer menu by either initializing the multiplayer manager or showing its game
 * list, and returns to the main menu panel on cancel.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class MultiplayerMenuController : MonoBehaviour
{
    public GameObject mainMenuPanel;

    public void Init ()
    {
        HWMultiplayerManager multiplayerManager = GameObject.Find ("LorreDorMP").GetComponent <HWMultiplayerManager> ();
        // Only an id of -1 triggers manager initialization; any other id skips straight to the
        // game list.
        if (NetworkData.id == -1)
        {
            multiplayerManager.Init ();
        }
        else
        {
            multiplayerManager.gameListPanel.Show ();
        }
    }

    public void Cancel ()
    {
        // Hides this menu and then shows the main menu panel.
        gameObject.GetComponent <Visible> ().SetVisible (false);
        mainMenuPanel.GetComponent <Visible> ().SetVisible (true);
    }
}
