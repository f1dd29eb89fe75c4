/*
 * Friendly-duel version of the Photon fight: it grants no winner reward and marks the result
 * screen as a friendly duel.
 */
using UnityEngine;
using BrareLix.Model;
using System.Collections.Generic;
using System.Linq;

public class FriendlyFight : PhotonFight
{
    /// <summary>
    /// Game over is a handshake: the master first pings the others and waits, and once the pong
    /// flag is set, a later call broadcasts the result to all players.
    /// </summary>
    public override void NotifyGameOver()
    {
        if (IsMasterOfGame() && gameOverPongOK )
        {
            State = FightState.Exit;
            PhotonNetwork.RPC(gameObject.GetComponent<PhotonView>(),
              "gameOver", PhotonTargets.All, true, new System.Object[] { isDefenseDefeated() });

        }
        else if (IsMasterOfGame() && !gameOverPingSent && !hasAnsweredPing)
        {
            Debug.Log(" --> GameOverPing ");
            gameOverPingTimer = 0;
            gameOverPingSent = true;
            State = FightState.WaitingForResponse;
            PhotonNetwork.RPC(gameObject.GetComponent<PhotonView>(),
                "GameOverPing", PhotonTargets.Others, true);
        }
    }

    protected override List<CostAndReward> giveWinnerReward(int PlayerLevel, PlayerData pPlayerData)
    {
	
		// An empty list means the winner receives nothing.
		return new List<CostAndReward>();

    }

    protected override void setResultMatchScreenData(bool pIsDefenseDefeated, ResultMatchScript pResultMatchScript)
    {
        pResultMatchScript.IsFriendlyDuel = true;
        base.setResultMatchScreenData(pIsDefenseDefeated, pResultMatchScript);
    }

}
