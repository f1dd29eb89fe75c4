/*
 * What a missile's trail acts on (TrailData.TargetType: "Ally, Enemy, Missile or none").
 */
namespace BrareLix.Model
{
    public enum TrailTargetType
    {
        None,
        Ally,
        Enemy,
        Missile
    }
}
