using UnityEngine;
using System;
using System.Collections.Generic;
using BrareLix.Error;

namespace BrareLix.Model
{
    [Serializable]
    public class FightEntityDefinition
    {
        public string id;                           // Id, the name of this entity in the game
        public Condition UnlockCondition;           // Conditions to meet to spawn this enemy. Checks are done before each spawn OR new wave call
        public List<UpgradeData> AllLevelUpgradeData;
        public bool Hidden = false;
        public FightEntityType Type;
    }
    [Serializable]
    public class UpgradeData
    {
        public List<CostAndReward> UpgradeCosts;    // Costs for the upgrade to that level
        public List<Condition> UpgradeConditions;   // GlobalLevel, nb of Dark coins...
        public long UpgradeTimeSec;                 // Time in seconds for the upgrade to finish
        public UpgradeData()
        {
            UpgradeConditions = new List<Condition>();
            UpgradeCosts = new List<CostAndReward>();
            UpgradeTimeSec = 0;
        }
    }
}
