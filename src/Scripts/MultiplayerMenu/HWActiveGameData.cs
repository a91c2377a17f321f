/*
 * Holds per-row data for an active multiplayer game. PlayGame and CancelGame forward its gameId to
 * the game list panel, which Start finds by name.
 */
using UnityEngine;

public class HWActiveGameData : MonoBehaviour
{
    public int gameId;

    public HWGameListPanelController gameListPanelController;

    private void Start()
    {
        gameListPanelController = GameObject.Find("HWGameListPanel").GetComponent<HWGameListPanelController>();
    }

    public void PlayGame()
    {
        gameListPanelController.PlayGame(gameId);
    }

    public void CancelGame()
    {
        gameListPanelController.CancelGame(gameId, null);
    }
}
