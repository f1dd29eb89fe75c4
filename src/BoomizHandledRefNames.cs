/*
 * Names a node's runtime reference may carry; BoomizGraphRunner maps each to a scene component.
 */
using BrareLix.FSM;

public class BoomizHandledRefNames: HandledRefNames
{
    public const string Matchmaking = "Matchmaking";
    public const string FightContext = "FightContext";
    public const string FightEntryDoors = "NewFightTransitionScreen";
    public const string CameraController = "CameraController";
}
