/*
 * Records one building placed on the player's map and builds the stat lists shown for its current
 * level and for its next upgrade. Both info methods look up the entity's state graph through the
 * EntityDefinitionController and start from the node whose Id equals currentNode. From that node
 * they read stock limits, the production of its Cycle edge and the building stats. GetUpgradeInfos
 * also finds the next level node and reports the differences. The remaining members return fixed
 * action names, sound keys and the localized name.
 */
using System.Collections.Generic;
using UnityEngine;
using BrareLix.Error;
using BrareLix.Controller;
using BrareLix.Lang;
using System;

namespace BrareLix.Model
{
    [Serializable]
    public class PlayerEntity :IUpgradable
    {
        /// <summary>
        /// Set by PlayerMapModel.Add from the id the caller passes in. It stays -1 until then.
        /// </summary>
        public int          id = -1;                // Unic indentifier of a building placed on a map.
        public string       gameDefinitionId = string.Empty;    // -> id of the EntityDefinition (school, gold mine...)

        public long         timestamp = -1;         // Last time we've pass by the end of the current state
        public string		currentNode = string.Empty;     // Node of the associated EntityDefinition (level_01, level_02, empty ...)
        public int2			coordonates = new int2();				// X & Y position on the map

        #region Upgradable interface implementation
        public bool IsActiveDefenseEntity { get; set; }

        /// <summary>
        /// Returns null when the controller is not an EntityDefinitionController. Entries use keys
        /// such as "$max_capacity_&lt;type&gt;", where CurrentValue is the present figure and Bonus
        /// is the gain at the next level. Most kinds of entry are dropped when their gain is 0.
        /// </summary>
        public List<UpgradeInfo> GetUpgradeInfos(InitializationControllerListener pController)
        {
            EntityDefinitionController entityController = pController as EntityDefinitionController;
            if (entityController == null)
                return null;
            var UpgradeInfos = new List<UpgradeInfo>();
            var entity = entityController.GetGameDefinition(gameDefinitionId);
            var currentlvlState = entity.FindNodeOrEntry((n) => n.Id == currentNode);
            // Get the next level node
            var nextLvlNode = currentlvlState.FindNodeInChildren(
                                    (n) => n != currentlvlState && n.Value.stateId.IndexOf("lvl_") == 0);
            // The next level is the first child node other than this one whose stateId begins with
            // "lvl_". Failing that, it is the target of the UPGRADING edge of the first child that
            // has one. With neither, StateNotFoundException is thrown.
            if (nextLvlNode == null) // This means next node is an "under construction" node, after a destroy
            {
                var constructionNode = currentlvlState.FindNodeInChildren(
                    (n) => n.Edges.Find((e) => e.Value.actionId == EntityAction.TIME_ACTION_NAME_UPGRADING) != null);
                if (constructionNode != null)
                {
                    var constructionEdge = constructionNode.Edges.Find(
                        (e) => e.Value.actionId == EntityAction.TIME_ACTION_NAME_UPGRADING);
                    nextLvlNode = constructionEdge.TargetNode;
                }
                else
                {
                    throw new StateNotFoundException("next level", gameDefinitionId);
                }
            }

            // Different Building types (stock, production, decoration)
            // This part is supposed to get all stock differences
            foreach (var stock in nextLvlNode.Value.globalStockMax)
            {
                int stat = 0;
                // A stock type missing at the current level counts as 0, so the whole new amount
                // is the bonus. For example, current 500 and next 800 give Bonus 300 with
                // CurrentValue 500. Types that exist only at the current level are not reported.
                var currentstock = currentlvlState.Value.globalStockMax.Find((s) => s.type == stock.type);
                if (currentstock == null)
                    stat = stock.amount;
                else
                    stat = stock.amount - currentstock.amount;

                if (stat == 0) continue;

                UpgradeInfos.Add(new UpgradeInfo()
                {
                    StatName = "$max_capacity_" + stock.type.ToString().ToLower(),
                    CurrentValue = currentstock == null ? 0 : currentstock.amount,
                    Bonus = stat
                });
            }

            // Production is shown per hour: a Cycle edge with delay 600 runs 3600 / 600 = 6
            // cycles, so a reward of 10 yields 60 per hour.
            long oneHour = 3600; // A whole hour in seconds 
            // This part is supposed to get all production rates differences
            var production = (currentlvlState.Edges.Find((e) => e.Value.actionType == ActionType.Cycle));
            var newProduction = (nextLvlNode.Edges.Find((e) => e.Value.actionType == ActionType.Cycle));
            // When the next level node has no Cycle edge, the first child node that has one is
            // used instead. If no child has one, no production entries are added.
            if (newProduction == null)
            {
                var constructionNode = nextLvlNode.FindNodeInChildren(
                    (n) => n.Edges.Find((e) => e.Value.actionType == ActionType.Cycle) != null);
                if (constructionNode != null)
                    newProduction = constructionNode.Edges.Find(
                        (e) => e.Value.actionType == ActionType.Cycle);
            }

            if (newProduction != null)
            {
                float oldcyclerate = production == null ? 0 : (float)oneHour / production.Value.delay;
                float newcyclerate = (float)oneHour / newProduction.Value.delay;
                foreach (var reward in newProduction.Value.rewards)
                {
                    float stat = 0;
                    var type = reward.type;
                    var newresult = newProduction.Value.rewards.Find((s) => s.type == type);
                    float oldresult = 0;
                    var oldreward = production == null ? null : production.Value.rewards.Find((s) => s.type == type);
                    var oldamount = oldreward == null ? 0 : oldreward.amount;
                    if (newresult == null)
                    {
                        stat = reward.amount * newcyclerate;
                    }
                    else
                    {
                        // Bonus is the new hourly output minus the old one. Old reward 10 at delay
                        // 600 (60/h) and new reward 12 at delay 400 (108/h) give Bonus 48 with
                        // CurrentValue 60.
                        oldresult = oldamount * oldcyclerate ;
                        stat = reward.amount * newcyclerate - oldresult;
                    }
                    if (stat != 0)
                        UpgradeInfos.Add(new UpgradeInfo()
                        {
                            StatName = "$prod_rate_" + type.ToString().ToLower(),
                            Bonus = stat,
                            CurrentValue = oldresult

                        });
                    // Adding updated Max stock for production bonus
                    int oldMaxProduction = production == null ? 0 : production.Value.productionMaxValue * oldamount;
                    // The stock cap scales with the reward per cycle: cap 5 with reward 10 allows
                    // 50. This is compared with the old cap times the old amount of the same type.
                    int newMaxProduction = newProduction.Value.productionMaxValue * reward.amount;
                    int productionMaxBonus = newMaxProduction - oldMaxProduction;
                    if (productionMaxBonus != 0)
                    {
                        UpgradeInfos.Add(new UpgradeInfo()
                        {
                            StatName = "$production_max_" + type.ToString().ToLower(),
                            Bonus = productionMaxBonus,
                            CurrentValue = (float)oldMaxProduction
                        });
                    }
                }
            }
            // This part is supposed to get all special stats, as power xp for schools and barrack,
            // attack xp & % for towers, laboratory, zapper...
            Stats currentlvlStat = currentlvlState.Value.buildingStats;
            Stats newlvlStat = nextLvlNode.Value.buildingStats;

            // Stats subtraction gives a difference for each stat. Only StatType values 0 to 4 are
            // checked, and unchanged ones are skipped.
            var statdiff = (newlvlStat) - (currentlvlStat);
            for (int i = 0; i < 5; i++)
            {
                StatType type = (StatType)i;
                float stat = statdiff.GetStat(type);
                if (stat == 0) continue;

                UpgradeInfos.Add(new UpgradeInfo() { StatName = "$stat_" + type.ToString().ToLower(), Bonus = stat, CurrentValue = currentlvlStat.GetStat(type) });
            }

            // Rewards are found by following the current node's UPGRADE edge, then its target's
            // UPGRADING edge. That edge's rewards are used, or else those of the RECOLT edge
            // leaving its target. Both the UPGRADE and UPGRADING edges must exist, because the
            // lookups are dereferenced without null checks. These entries always report
            // CurrentValue 0.
            var EdgeUpgrade = currentlvlState.Edges.Find((e) => e.Value.actionId == EntityAction.ACTION_NAME_UPGRADE);

            List<CostAndReward> rewards = null;
            var edge = EdgeUpgrade.TargetNode.Edges.Find((e) => e.Value.actionId == EntityAction.TIME_ACTION_NAME_UPGRADING);
            if (edge.Value.rewards != null && edge.Value.rewards.Count > 0)
                rewards = edge.Value.rewards;
            else
            {
                edge = edge.TargetNode.Edges.Find((e) => e.Value.actionId == EntityAction.ACTION_NAME_RECOLT);
                if (edge != null && edge.Value.rewards != null && edge.Value.rewards.Count > 0)
                    rewards = edge.Value.rewards;
            }

            if (rewards != null)
            {
                foreach (var reward in rewards)
                {
                    if (reward.amount == 0)
                        continue;
                    UpgradeInfos.Add(new UpgradeInfo() { StatName = "$reward_" + reward.type.ToString().ToLower(), Bonus = reward.amount, CurrentValue = 0 });
                }
            }
            return UpgradeInfos;
        }

        /// <summary>
        /// Reports current-level values only, so every Bonus is 0. It uses the same keys and hourly
        /// rate as GetUpgradeInfos and returns null for a controller that is not an
        /// EntityDefinitionController.
        /// </summary>
        public List<UpgradeInfo> GetInfos(InitializationControllerListener pController)
        {
            EntityDefinitionController entityController = pController as EntityDefinitionController;
            if (entityController == null)
                return null;
            var UpgradeInfos = new List<UpgradeInfo>();
            var entity = entityController.GetGameDefinition(gameDefinitionId);
            var currentlvlState = entity.FindNodeOrEntry((n) => n.Id == currentNode);
            foreach (var stock in currentlvlState.Value.globalStockMax)
            {
                var currentstock = currentlvlState.Value.globalStockMax.Find((s) => s.type == stock.type);
                // Capacities of zero are left out of the list.
                if (currentstock == null || currentstock.amount == 0)
                    continue;

                UpgradeInfos.Add(new UpgradeInfo()
                {
                    StatName = "$max_capacity_" + stock.type.ToString().ToLower(),
                    CurrentValue = currentstock.amount,
                    Bonus = 0
                });
            }

            long oneHour = 3600; // A whole hour in seconds 
            // This part is supposed to get all production rates
            var production = (currentlvlState.Edges.Find((e) => e.Value.actionType == ActionType.Cycle));
            if (production != null)
            {
                float oldcyclerate = production == null ? 0 : (float)oneHour / production.Value.delay;
                foreach (var reward in production.Value.rewards)
                {
                    var type = reward.type;
                    float oldresult = 0;
                    var oldamount = reward.amount;
                    oldresult = oldamount * oldcyclerate;

                    if (oldresult != 0)
                        UpgradeInfos.Add(new UpgradeInfo()
                        {
                            StatName = "$prod_rate_" + type.ToString().ToLower(),
                            Bonus = 0,
                            CurrentValue = oldresult

                        });

                    // The maximum stored production is the cap times the reward per cycle, e.g.
                    // cap 5 and reward 10 give 50.
                    int currentMaxProduction = production.Value.productionMaxValue * oldamount;
                    if (currentMaxProduction != 0)
                    {
                        UpgradeInfos.Add(new UpgradeInfo()
                        {
                            StatName = "$production_max_" + type.ToString().ToLower(),
                            Bonus = 0,
                            CurrentValue = (float)currentMaxProduction

                        });
                    }
                }
            }

            // This part is supposed to get all special stats, as power xp for schools and barrack,
            // attack xp & % for towers, laboratory, zapper...
            Stats currentlvlStat = currentlvlState.Value.buildingStats;

            // Only nonzero values among StatType 0 to 4 are listed.
            for (int i = 0; i < 5; i++)
            {
                StatType type = (StatType)i;
                float stat = currentlvlStat.GetStat(type);
                if (stat == 0) continue;
                UpgradeInfos.Add(new UpgradeInfo() { StatName = "$stat_" + type.ToString().ToLower(), Bonus = 0, CurrentValue = stat });
            }
            return UpgradeInfos;
        }

        public string GetLocalizedName()
        {
            // Looks up the key "$<gameDefinitionId>_name" in the localization tables.
            return LocalizationManager.ToLocalized(string.Format("${0}_name", gameDefinitionId));
        }

        public string GetId()
        {
            return gameDefinitionId;
        }

        /// <summary>
        /// IUpgradable callers get the generic UPGRADE action and UPGRADING timer, which are the
        /// same names GetUpgradeInfos follows through the state graph.
        /// </summary>
        public string GetUpgradeAction()
        {
            return EntityAction.ACTION_NAME_UPGRADE;
        }
        public string GetBuildingName()
        {
            return gameDefinitionId;
        }
        #endregion
        #region End IUpgradable implementation
        public string GetUpgradingTimeAction()
        {
            return EntityAction.TIME_ACTION_NAME_UPGRADING;
        }

        public string GetUpgradeOverSound()
        {
            return "building_upgrade_over";
        }

        public string GetUpgradeStartSound()
        {
            return "building_upgrade_start";
        }
        #endregion
    }
}
