/*
 * Missile form of an upgradable fight entity. It holds the missile definition, returns fixed
 * building, action and sound keys, and builds stat rows for the info and upgrade panels. Both stat
 * builders fetch the MissileDefinition through a FightEntityController. They index its per-level
 * tables with the Lvl from FightEntityInfo, reading base stats and explosion stats separately.
 */
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Lang;
using UnityEngine;

namespace BrareLix.Model
{
    public class PlayerMissile : PlayerFightEntity
    {
        public MissileDefinition Missile;

        /// <summary>
        /// The setter casts to MissileDefinition, so a definition of another type throws
        /// InvalidCastException; null leaves the current missile in place.
        /// </summary>
        public override FightEntityDefinition Definition
        {
            get { return Missile; }
            set
            {
                var usable = (MissileDefinition)value;

                if (usable == null)
                {
                    return;
                }

                Missile = usable;
            }
        }

        public override string GetBuildingName()
        {
            return "geo_lab";
        }

        public override List<UpgradeInfo> GetUpgradeInfos(InitializationControllerListener pController)
        {
            // Returns null when the controller is not a FightEntityController.
            var pFightEntityController = pController as FightEntityController;

            if (pFightEntityController == null)
                return null;

            var upgradeInfos = new List<UpgradeInfo>();
            var missileDefinition = pFightEntityController.GetFightEntityDefinition<MissileDefinition>(FightEntity.Id);

            // Level L is stored at index L - 1. So for Lvl 2, the next level is index 2 and the
            // current one is index 1. The difference keeps only the stats that change: base stats
            // first, then explosion stats under their own prefix. Lvl must stay below the table
            // length.
            var newStats = missileDefinition.BaseStatsPerLevel[FightEntity.Lvl];
            var oldStats = missileDefinition.BaseStatsPerLevel[FightEntity.Lvl - 1];
            var gainedStats = newStats - oldStats;

            getUpgrateInfo(upgradeInfos, oldStats, gainedStats, "$stat_");

            newStats = missileDefinition.ExplosionData[FightEntity.Lvl].stats;
            oldStats = missileDefinition.ExplosionData[FightEntity.Lvl - 1].stats;
            gainedStats = newStats - oldStats;

            getUpgrateInfo(upgradeInfos, oldStats, gainedStats, "$stat_explosion_");

            return upgradeInfos;
        }

        public override List<UpgradeInfo> GetInfos(InitializationControllerListener pController)
        {
            var pFightEntityController = pController as FightEntityController;

            if (pFightEntityController == null)
                return null;

            var upgradeInfos = new List<UpgradeInfo>();
            var missileDefinition = pFightEntityController.GetFightEntityDefinition<MissileDefinition>(FightEntity.Id);
            var statsToShow = missileDefinition.BaseStatsPerLevel[FightEntity.Lvl - 1];
            var explosionStatsToShow = missileDefinition.ExplosionData[FightEntity.Lvl - 1].stats;

            // Lists every stat except radius at the current level with Bonus 0; explosion stats
            // are added only when their value is above 0.
            for (int i = 0; i < (int)StatType.Count; ++i)
            {
                StatType missileStatType = (StatType)i;

                if (missileStatType == StatType.radius)
                {
                    continue;
                }

                upgradeInfos.Add(new UpgradeInfo
                {
                    StatName = "$stat_" + missileStatType.ToString().ToLower(),
                    Bonus = 0,
                    CurrentValue = statsToShow.GetStat(missileStatType)
                });

                var explosionStatValue = explosionStatsToShow.GetStat(missileStatType);

                if (explosionStatValue > 0)
                {
                    upgradeInfos.Add(new UpgradeInfo
                    {
                        StatName = "$stat_explosion_" + missileStatType.ToString().ToLower(),
                        Bonus = 0,
                        CurrentValue = explosionStatValue
                    });
                }
            }

            return upgradeInfos;
        }

        public override string GetUpgradeAction()
        {
            return "UPGRADE_BOOMY";
        }

        public override string GetUpgradingTimeAction()
        {
            return "UPGRADING_BOOMY";
        }

        public override string GetUpgradeStartSound()
        {
            return "production_missile_start";
        }

        public override string GetUpgradeOverSound()
        {
            return "production_missile_over";
        }
    }
}
