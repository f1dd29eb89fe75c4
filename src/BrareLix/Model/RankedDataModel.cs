namespace BrareLix.Model
{
    using System;
    using Controller;
    using Tools;
    using System.Runtime.Serialization;
#if !NETFX_CORE && !LOW_REFLECTION
#endif



    [Serializable]
    [CSVSerializable(pUseImplicitFieldDefinition: false, pStartLineWhenImplicit: 44)]
    public class RankedDataModel
    {
        [CSVColumnIndex(0)]
        [DataMember(Name = "Rank")]
        public int Rank;
        [CSVColumnIndex(1)]
        [DataMember(Name = "Name")]
        public string Name;
        [CSVColumnIndex(2)]
        [DataMember(Name = "Stars")]
        public int Stars;
        [CSVColumnIndex(3)]
        [DataMember(Name = "RewardBonus")]
        public int RewardBonus;
        [CSVColumnIndex(4)]
        [DataMember(Name = "Icon")]
        public string Icon;
        
        public RankedDataModel Clone()
        {
            return new RankedDataModel
            {
                Rank = this.Rank,
                Name = this.Name,
                Stars = this.Stars,
                RewardBonus = this.RewardBonus,
                Icon = this.Icon,
            };
        }
        
    }
}
