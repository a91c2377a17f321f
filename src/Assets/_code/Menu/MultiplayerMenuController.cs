using System;

using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class MultiplayerMenuController : MonoBehaviour
{
    public GameObject mainMenuPanel;

    public void Init ()
    {
        if (NetworkData.id == -1)
        {
        }
    }

    public void Cancel ()
    {
        gameObject.GetComponent <Visible> ().SetVisible (false);
        mainMenuPanel.GetComponent <Visible> ().SetVisible (true);
    }
}
