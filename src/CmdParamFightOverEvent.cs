/*
 * Serializable fight-end payload: win flag, defender flag and opponent id.
 */
using System;

[Serializable]
public class CmdParamFightOverEvent
{
    public bool hasWon;
    public bool isDefender;
    public string opponentID;
}
