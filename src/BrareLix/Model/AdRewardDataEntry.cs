/*
 * One CSV row of ad rewards: a temple level, up to three rewards and a probability weight used for
 * weighted random selection.
 */
using BrareLix.Tools;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BrareLix.Model
{
    [CSVSerializable(',', ';')]
    public class AdRewardDataEntry
    {
        [DataMember(Name = "Temple lvl")]
        public int LevelTemple;

        [DataMember(Name = "Reward 1")]
        public CostAndReward Reward1;

        [DataMember(Name = "Reward 2")]
        public CostAndReward Reward2;

        [DataMember(Name = "Reward 3")]
        public CostAndReward Reward3;

        [DataMember(Name = "Probability weight")]
        public float Weight;

        public AdRewardDataEntry() { }

        public List<CostAndReward> ToList()
        {
            var list = new List<CostAndReward>();

            // Skips null rewards and those with an amount of 0 or less, and adds the Clone result
            // of each remaining reward rather than the stored instance.
            if (Reward1 != null && Reward1.amount > 0) { list.Add(Reward1.Clone()); }
            if (Reward2 != null && Reward2.amount > 0) { list.Add(Reward2.Clone()); }
            if (Reward3 != null && Reward3.amount > 0) { list.Add(Reward3.Clone()); }

            return list;
        }
    }
}
