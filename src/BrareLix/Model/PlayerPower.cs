/*
 * Lists a player's power and its cooldown, and builds the stat rows shown for that power's upgrade
 * screen. GetUpgradeInfos finds the power's definition through the fight-entity controller, picks
 * the modifier lists for the current and following level, and turns each modifier into UpgradeInfo
 * rows. A row's Bonus is the following level's value minus the current one. Buff modifiers and the
 * "shield" and "loco" invocations produce rows; debuffs and "EMP" produce none. GetInfos reuses
 * the same list with every bonus cleared.
 */
using System.Collections.Generic;
using BrareLix.Controller;

namespace BrareLix.Model
{
    public class PlayerPower : PlayerFightEntity
    {
        /// <summary>
        /// Backing store for Definition; the setter only ever replaces it with a non-null
        /// PowerDefinition.
        /// </summary>
        public PowerDefinition Power;

        public float Cooldown;

        public override FightEntityDefinition Definition
        {
            get
            {
                return this.Power;
            }
            set
            {
                // The cast is direct, so assigning a definition of another type throws; assigning
                // null casts to null and is ignored by the next line.
                var d = (PowerDefinition)value;

                if (d == null) return;

                this.Power = d;
            }
        }

        /// <summary>
        /// Only the cooldown is cleared; Power and the inherited state stay as they are.
        /// </summary>
        public void ResetStats()
        {
            this.Cooldown = 0;
        }

        public override string GetBuildingName()
        {
            return "research_center";
        }

        /// <summary>
        /// Returns null when the controller is not a FightEntityController. Levels are 1-based
        /// here: level L reads index L-1 of each per-level list.
        /// </summary>
        public override List<UpgradeInfo> GetUpgradeInfos(InitializationControllerListener pController)
        {
            FightEntityController controller = pController as FightEntityController;
            if (controller == null) return null;

            List<UpgradeInfo> upgradeInfos = new List<UpgradeInfo>();
            PowerDefinition powerDefinition =
                controller.GetFightEntityDefinition<PowerDefinition>(this.FightEntity.Id);

            // Example: with three levels and Lvl 2, the current modifiers come from index 1 and
            // the following ones from index 2.
            List<ModifierDefinition> modifiersForActualLevel = powerDefinition.ModifierPerLevel[this.FightEntity.Lvl - 1].modifiers;
            // At the last level the current list is reused, so every Bonus computed from it comes
            // out 0.
            List<ModifierDefinition> modifierForNextLevel = this.FightEntity.Lvl < powerDefinition.ModifierPerLevel.Count
                ? powerDefinition.ModifierPerLevel[this.FightEntity.Lvl].modifiers
                : modifiersForActualLevel;

            // Every stat name gets this prefix, e.g. "$stat_energycost".
            string statNamePrefix = "$stat_";

            // Energy cost and cooldown come from the definition itself, not from the per-level
            // modifiers, so their Bonus is fixed at 0.
            upgradeInfos.Add(new UpgradeInfo
                                 {
                                     StatName = statNamePrefix + "energycost",
                                     Bonus = 0,
                                     CurrentValue = powerDefinition.EnergyCost
                                 });

            upgradeInfos.Add(new UpgradeInfo
            {
                StatName = statNamePrefix + "powercooldown",
                Bonus = 0,
                CurrentValue = powerDefinition.Cooldown
            });

            for (int i = 0; i < modifiersForActualLevel.Count; i++)
            {
                ModifierDefinition currentModifier = modifiersForActualLevel[i];
                // Modifiers are paired by position, so the following level's list needs at least
                // as many entries as the current one or this index throws.
                ModifierDefinition nextModifier = modifierForNextLevel[i];

                switch (currentModifier.Category)
                {
                    case ModifierCategory.Buff:
                        if (currentModifier.Duration > 0)
                        {
                            upgradeInfos.Add(new UpgradeInfo
                            {
                                StatName = statNamePrefix + "powerduration",
                                Bonus = nextModifier.Duration - currentModifier.Duration,
                                CurrentValue = currentModifier.Duration
                            });
                        }

                        // A subtracting buff is shown as a negative value: Value 10 with
                        // Operand.Sub gives CurrentValue -10, while Bonus keeps the raw
                        // difference.
                        float init = 1;
                        if (currentModifier.Buff.Operand == Operand.Sub)
                        {
                            init = -1;
                        }

                        // The buffed stat's own name, lowercased, becomes the row name.
                        upgradeInfos.Add(new UpgradeInfo
                        {
                            StatName = statNamePrefix + currentModifier.Buff.StatName.ToLower(),
                            Bonus = nextModifier.Buff.Value - currentModifier.Buff.Value,
                            CurrentValue = currentModifier.Buff.Value * init,
                            IsPercent = currentModifier.Buff.IsPercent
                        });
                        break;
                    // Debuffs add no rows.
                    case ModifierCategory.Debuff:
                        break;
                    case ModifierCategory.Invocation:
                        // Only the "shield" and "loco" prefab names add rows; any other name adds
                        // none.
                        switch (currentModifier.InvocationInfo.InvocationPrefabName)
                        {
                             case "shield":
                                 // Shield stats come from the global per-level table, using the
                                 // same Lvl-1 current index and last-row fallback as the
                                 // modifiers.
                                 Stats actualShieldStat =
                                     GameController.Instance.DataController.ShieldDataPerLevel[this.FightEntity.Lvl - 1];
                                 Stats nextShieldStat =
                                     this.FightEntity.Lvl < GameController.Instance.DataController.ShieldDataPerLevel.Count
                                         ? GameController.Instance.DataController.ShieldDataPerLevel[this.FightEntity.Lvl]
                                         : actualShieldStat;
                                 // Per-key difference; a key missing on one side counts as 0.
                                 Stats shieldBonus = nextShieldStat - actualShieldStat ;

                                PlayerFightEntity
                                         .getUpgrateInfo(upgradeInfos, actualShieldStat, shieldBonus, statNamePrefix);

                                // Lifetime gets its own row here, built from the shield stats and
                                // their bonus.
                                if (actualShieldStat.HasStat(StatType.lifeTime.ToString()))
                                    {
                                        var lifeTime = shieldBonus.GetStat(StatType.lifeTime);
                                        upgradeInfos.Add(new UpgradeInfo
                                        {
                                            StatName = statNamePrefix + StatType.lifeTime.ToString().ToLower(),
                                            Bonus = lifeTime,
                                            CurrentValue = actualShieldStat.GetStat(StatType.lifeTime)
                                        });
                                    }
                                break;
                            case "EMP" :
                                break;
                            case "loco" :
                                 MissileDefinition missileDefinition = controller.GetFightEntityDefinition<MissileDefinition>("loco");
                                 // In this branch actualLocoStat holds the following level's row
                                 // (or the current one at the last level) and nextLocoStat holds
                                 // the current one. With Lvl 1 and three rows, they read indexes 1
                                 // and 0.
                                 Stats actualLocoStat = missileDefinition.BaseStatsPerLevel[this.FightEntity.Lvl < missileDefinition.BaseStatsPerLevel.Count ? this.FightEntity.Lvl : this.FightEntity.Lvl - 1];
                                 Stats nextLocoStat = missileDefinition.BaseStatsPerLevel[this.FightEntity.Lvl-1];
                                 // Following minus current, so at the last level every bonus is 0.
                                 Stats locoBonus = actualLocoStat - nextLocoStat;

                                PlayerFightEntity
                                         .getUpgrateInfo(upgradeInfos, nextLocoStat, locoBonus, statNamePrefix);

                                 // Same level selection, applied to the missile's explosion stats;
                                 // their rows get the "explosion_" prefix.
                                 actualLocoStat = missileDefinition.ExplosionData[this.FightEntity.Lvl < missileDefinition.ExplosionData.Count ? this.FightEntity.Lvl : this.FightEntity.Lvl - 1].stats;
                                 nextLocoStat = missileDefinition.ExplosionData[this.FightEntity.Lvl - 1].stats;
                                 locoBonus = actualLocoStat - nextLocoStat;

                                 PlayerFightEntity
                                     .getUpgrateInfo(upgradeInfos, nextLocoStat, locoBonus, statNamePrefix + "explosion_");

                                // This lifetime row comes from the explosion stats, yet it uses
                                // the plain prefix, not the "explosion_" one.
                                if (nextLocoStat.HasStat(StatType.lifeTime.ToString()))
                                {
                                    var lifetime = locoBonus.GetStat(StatType.lifeTime);
                                    upgradeInfos.Add(new UpgradeInfo
                                    {
                                        StatName = statNamePrefix + StatType.lifeTime.ToString().ToLower(),
                                        Bonus = lifetime,
                                        CurrentValue = nextLocoStat.GetStat(StatType.lifeTime)
                                    });
                                }

                                break;
                        }
                        break;
                }
            }

            return upgradeInfos;
        }

        /// <summary>
        /// Returns the same rows as GetUpgradeInfos with every Bonus set to 0, for showing current
        /// values only; returns null when the controller is not a FightEntityController.
        /// </summary>
        public override List<UpgradeInfo> GetInfos(
            InitializationControllerListener pController)
        {
            FightEntityController controller = pController as FightEntityController;
            if (controller == null) return null;

            var upgradeInfos = new List<UpgradeInfo>();

            upgradeInfos = this.GetUpgradeInfos(controller);


            // The rows are new objects made by GetUpgradeInfos, so clearing them here affects no
            // other list.
            for (int i = 0; i < upgradeInfos.Count; i++)
            {
                upgradeInfos[i].Bonus = 0;
            }

            return upgradeInfos;
        }


        /// <summary>
        /// The action keys and sound names returned below are fixed strings for power upgrades.
        /// </summary>
        public override string GetUpgradeAction()
        {
            return "UPGRADE_POWER";
        }

        public override string GetUpgradingTimeAction()
        {
            return "UPGRADING_POWER";
        }

        public override string GetUpgradeStartSound()
        {
            return "production_power_start";
        }

        public override string GetUpgradeOverSound()
        {
            return "production_power_over";
        }
    }
}
