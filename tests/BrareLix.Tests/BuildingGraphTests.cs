/*
 * Tests the building model without the running game. JsonUtility reads a JSON definition into an
 * EntityDefinition, and the test queries that building's state graph. Stats arithmetic is checked
 * level against level. A StatsHandler applies buff and debuff modifiers to a missile's speed, and
 * the test traces the resulting numbers step by step.
 */
using BrareLix.Model;
using UnityEngine;
using Xunit;

namespace BrareLix.Tests
{
    public class BuildingGraphAndStatsTests
    {
        /// <summary>
        /// In this graph, construction leads to lvl_1 through a fixed 60 delay. From lvl_1, a 3600
        /// cycle produces 10 of type 2 under a 500 global stock cap, and an UPGRADE interaction
        /// costing 100 leads to upgrading_2. From upgrading_2, a dynamic 120 delay leads to lvl_2.
        /// lvl_2 has only a 1800 production cycle back to itself.
        /// </summary>
        const string GameDefinition = @"{""serializedGraphs"":[{""GraphID"":""gold_mine"",""mapType"":3,""sizeOnMap"":2,""Nodes"":[
            {""Id"":""construction"",""Value"":{""stateId"":""construction""},""Edges"":[
                {""Target"":""lvl_1"",""Value"":{""actionId"":""UPGRADING"",""actionType"":""FixedTime"",""delay"":60}}]},
            {""Id"":""lvl_1"",""Value"":{""stateId"":""lvl_1"",""globalStockMax"":[{""type"":2,""amount"":500}]},""Edges"":[
                {""Target"":""lvl_1"",""Value"":{""actionId"":""PRODUCE"",""actionType"":""Cycle"",""delay"":3600,""rewards"":[{""type"":2,""amount"":10}]}},
                {""Target"":""upgrading_2"",""Value"":{""actionId"":""UPGRADE"",""actionType"":""Interaction"",""costs"":[{""type"":2,""amount"":100}]}}]},
            {""Id"":""upgrading_2"",""Value"":{""stateId"":""upgrading""},""Edges"":[
                {""Target"":""lvl_2"",""Value"":{""actionId"":""UPGRADING"",""actionType"":""DynamicTime"",""delay"":120}}]},
            {""Id"":""lvl_2"",""Value"":{""stateId"":""lvl_2""},""Edges"":[
                {""Target"":""lvl_2"",""Value"":{""actionId"":""PRODUCE"",""actionType"":""Cycle"",""delay"":1800}}]}]}]}";

        [Fact]
        public void GameDefinitionJsonGivesTheBuildingStateGraph()
        {
            var definition = ScriptableObject.CreateInstance<EntityDefinition>();
            JsonUtility.FromJsonOverwrite(GameDefinition, definition);
            EntityDefinitionSerializer serialized = definition.serializedGraphs[0];
            EntityDefinitionModel mine = serialized.GetCurrentGraph();

            Assert.Equal("gold_mine", serialized.GraphID);
            Assert.Equal(MapType.Mine, serialized.mapType);
            // FindNodeOrEntry falls back to the entry node when nothing matches, so "unknown"
            // yields construction.
            Assert.Equal("construction", mine.FindNodeOrEntry(n => n.Id == "unknown").Id);
            EntityDefinitionNode level1 = mine.FindNodeOrEntry(n => n.Id == "lvl_1");
            EntityDefinitionNode level2 = mine.FindNode(n => n.Id == "lvl_2");
            Assert.Equal(500, level1.Value.globalStockMax[0].amount);
            Assert.True(level1.HasCycleAction());
            // lvl_1 still has an UPGRADE edge, while lvl_2 has only its own PRODUCE loop, so only
            // lvl_2 counts as the last upgrade.
            Assert.False(level1.IsLastUpgrade());
            Assert.True(level2.IsLastUpgrade());
            // The predicate excludes lvl_1 to skip its self-loop, so the search reaches lvl_2 two
            // steps away, through upgrading_2.
            Assert.Same(level2, level1.FindNodeInChildren(n => n != level1 && n.Value.stateId.StartsWith("lvl_")));
            EntityDefinitionNode upgrading = level1.Edges.Find(e => e.Value.actionId == EntityAction.ACTION_NAME_UPGRADE).TargetNode;
            Assert.True(upgrading.IsUpgradingAction());
            Assert.Equal(120, upgrading.GetTimeAction().delay);
            // Entry is construction, whose only edge is the FixedTime upgrade.
            Assert.True(mine.Entry.IsFixedTimeAction());
        }

        [Fact]
        public void UpgradeGainIsTheDifferenceOfTheStatsOfBothLevels()
        {
            var level1 = new Stats();
            level1.SetStat(StatType.hitpoint, 100);
            level1.SetStat(StatType.damage, 10);
            var level2 = new Stats();
            level2.SetStat(StatType.hitpoint, 150);
            level2.SetStat(StatType.damage, 12);
            level2.SetStat(StatType.speed, 3);

            // Subtraction works stat by stat: hitpoint 150−100=50, damage 12−10=2 (read here
            // through the DAMAGE_TO_MISSILE name), and speed 3−0=3, since level1 never set speed.
            Stats gain = level2 - level1;
            Assert.Equal(50, gain.GetStat(StatType.hitpoint));
            Assert.Equal(2, gain.GetStat(Stats.DAMAGE_TO_MISSILE));
            Assert.Equal(3, gain.GetStat(StatType.speed));
            // The other operators also work stat by stat: damage 10+12=22, hitpoint 150×2=300 by
            // scalar, and 100×150=15000 when two Stats are multiplied.
            Assert.Equal(22, (level1 + level2).GetStat(StatType.damage));
            Assert.Equal(300, (level2 * 2f).GetStat("hitpoint"));
            Assert.Equal(15000, (level1 * level2).GetStat(StatType.hitpoint));
        }

        /// <summary>
        /// Every buff built here targets SPEED for a duration of 10, and the test varies only its
        /// type, operand, value and percent flag.
        /// </summary>
        static ModifierDefinition Buff(ModifierType pType, Operand pOperand, float pValue, bool pIsPercent)
        {
            return new ModifierDefinition { Category = ModifierCategory.Buff, Type = pType, Duration = 10,
                Buff = new ModifierOperation { StatName = Stats.SPEED, Operand = pOperand, Value = pValue, IsPercent = pIsPercent } };
        }

        [Fact]
        public void BuffsApplyOnTheBaseStatAndADebuffRemovesTheDebuffableOnes()
        {
            var missile = new GameObject("missile").AddComponent<StatsHandler>();
            missile.SetBaseStat(StatType.speed, 10);

            // The percent bonus applies after the flat ones: (10)×1.5=15, and then (10+2)×1.5=18
            // once the flat +2 is added.
            missile.AddModifierFromDefinition("power_increasespeed", Buff(ModifierType.Debuffable, Operand.Add, 50, true));
            Assert.Equal(15, missile.GetCurrentStat(StatType.speed));
            missile.AddModifierFromDefinition("power_timer", Buff(ModifierType.NonDebuffable, Operand.Add, 2, false));
            Assert.Equal(18, missile.GetCurrentStat(StatType.speed));
            // A Punctual modifier changes the base stat permanently instead of adding an active
            // power: base 10×2=20.
            missile.AddModifierFromDefinition("power_reducespeed", Buff(ModifierType.Punctual, Operand.Mult, 2, false));
            Assert.Equal(20, missile.GetBaseStat(StatType.speed));

            missile.AddModifierFromDefinition("power_iem", new ModifierDefinition { Category = ModifierCategory.Debuff });
            // The debuff removes only the Debuffable +50%, which leaves (20+2)=22. activePowers
            // records 0 for the removed power and 1 for the one kept.
            Assert.Equal(22, missile.GetCurrentStat(StatType.speed));
            Assert.Equal(0, missile.activePowers["power_increasespeed"]);
            Assert.Equal(1, missile.activePowers["power_timer"]);
            // A percent Mult of 150 scales the base by 1.5, so 20 becomes 30.
            missile.AddModifierFromDefinition("power_boost", Buff(ModifierType.Punctual, Operand.Mult, 150, true));
            Assert.Equal(30, missile.GetBaseStat(StatType.speed));
            Object.Destroy(missile.gameObject);
        }
    }
}
