/*
 * Names of the stats a Stats bag holds: each name is also the stat's key (Stats.EnumStatsToString),
 * except damage, which is kept under "damageVsMissile". The first five are the stats a building
 * shows; Count is the number of stat types.
 */
namespace BrareLix.Model
{
    public enum StatType
    {
        hitpoint,
        damage,
        radius,
        cooldown,
        speed,
        damageVsMissile,
        lifeTime,
        fightTimer,
        blackHatCooldownDelay,
        Count
    }
}
