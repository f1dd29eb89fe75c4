using UnityEngine;
using System;
using System.Collections.Generic;


namespace BrareLix.Model
{
    [Serializable]
	public class MissileDefinition : FightEntityDefinition
	{
        public string explosionID;                              // ID of a particleweapon explosion prefab
		public List<ExplosionData> ExplosionData;               // Content of the LEVELS for the explosion stat & informations
		[SpriteSelection]
		public string trailID;                                  // ID of a weapon trail prefab
		public List<TrailData> TrailData;                       // Content of the LEVELS for the trail stat & informations
		public List<Stats> BaseStatsPerLevel;                   // List of base level per weapon level

        public TrajectoryType trajectoryType = TrajectoryType.Straight;
        public MissileDefinition()
        {
            Type = FightEntityType.Missile;
        }
    }
    [Serializable]
    public class TrailData
    {
        public Stats trailStats = null;           // Stats of the direct ally of the missile
        public ModifierDefinition Modifier = null;                  // Modifier definition
        public TrailTargetType TargetType;   // Ally, Enemy, Missile or none
    }
    [Serializable]
    public class ExplosionData
    {
        public Stats stats = null;
    }
}
