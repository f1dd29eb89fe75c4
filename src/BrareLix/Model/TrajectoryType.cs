/*
 * How a missile's path is given: drawn straight, straight without drag in attack, a custom drawn
 * path, or locked on a target.
 */
namespace BrareLix.Model
{
    public enum TrajectoryType
    {
        Straight,
        Straight_NoDragInAttack,
        Custom,
        TargetLock
    }
}
