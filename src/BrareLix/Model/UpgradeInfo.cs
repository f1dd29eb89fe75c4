/*
 * One row of an upgrade screen: a stat's localisation key, its current value and what the next
 * level adds.
 */
namespace BrareLix.Model
{
    public class UpgradeInfo
    {
        public string StatName;
        public float CurrentValue;
        public float Bonus;
        public bool IsPercent;
    }
}
