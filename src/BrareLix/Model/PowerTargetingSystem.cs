/*
 * What the player points at to cast a power.
 */
namespace BrareLix.Model
{
    public enum PowerTargetingSystem
    {
        None,
        Area,
        Boomiz,
        Building,
        Point
    }
}
