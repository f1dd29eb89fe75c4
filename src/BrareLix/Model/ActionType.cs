/*
 * How an action on an entity graph's edge is triggered: by the player (Interaction), as a
 * production cycle (Cycle, EndCycle), or after a delay (FixedTime, DynamicTime).
 */
namespace BrareLix.Model
{
    public enum ActionType
    {
        Interaction,
        Cycle,
        EndCycle,
        FixedTime,
        DynamicTime
    }
}
