/*
 * Holds per-row data for a joinable game. JoinGame forwards its id and opponent side to the join
 * panel, which Start finds by name.
 */
using UnityEngine;

public class HWJoinGameData : MonoBehaviour
{
    public int gameId;

    public int opponentSide;

    public HWJoinGamePanelController joinGamePanelController;

    private void Start()
    {
        joinGamePanelController = GameObject.Find("HWJoinGamePanel").GetComponent<HWJoinGamePanelController>();
    }

    public void JoinGame()
    {
        joinGamePanelController.JoinGame(gameId, opponentSide);
    }
}
