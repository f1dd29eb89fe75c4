/*
 * Checks the player model without the running game. Statistics are loaded from server values and
 * sent back, and currencies are credited up to their storage and then paid. A player is also built
 * from saved key-value data, with its maps, loadouts and missions, and its readiness to fight is
 * checked.
 */
using System.Collections.Generic;
using System.Linq;
using BrareLix.Model;
using PlayFab.ClientModels;
using Xunit;

namespace BrareLix.Tests
{
    public class PlayerDataTests
    {
        [Fact]
        public void StatisticsFromTheServerGiveXpAndRankAndGoBackUnchanged()
        {
            var stats = new PlayerStatistics();
            stats.SetData(new List<StatisticValue>
            {
                new StatisticValue { StatisticName = PlayerStatistics.XP_KEY, Value = 1200 },
                new StatisticValue { StatisticName = PlayerStatistics.RANK_KEY, Value = 7 },
                new StatisticValue { StatisticName = PlayerStatistics.BEST_RANK_KEY, Value = 9 },
                new StatisticValue { StatisticName = PlayerStatistics.MISSILE_AMOUNT_PREFIX + "rocket", Value = 4 },
                new StatisticValue { StatisticName = PlayerStatistics.TOTAL_WIN_KEY, Value = 3 },
            });
            // A local change on top of the loaded values: XP of 1200 becomes 1250 in the update.
            stats.XP += 50;

            Dictionary<string, int> update = stats.ConvertToUpdateList().ToDictionary(u => u.StatisticName, u => u.Value);
            Assert.Equal(1250, update[PlayerStatistics.XP_KEY]);
            Assert.Equal(7, update[PlayerStatistics.RANK_KEY]);
            Assert.Equal(9, update[PlayerStatistics.BEST_RANK_KEY]);
            Assert.Equal(3, update[PlayerStatistics.TOTAL_WIN_KEY]);
            // Missile amount statistics are read in but are not part of the update sent back.
            Assert.False(update.ContainsKey(PlayerStatistics.MISSILE_AMOUNT_PREFIX + "rocket"));

            // Loading again replaces every value, so a statistic missing from the new list, such
            // as total wins, reads back as 0.
            stats.SetData(new List<StatisticValue> { new StatisticValue { StatisticName = PlayerStatistics.XP_KEY, Value = 1300 } });
            update = stats.ConvertToUpdateList().ToDictionary(u => u.StatisticName, u => u.Value);
            Assert.Equal(1300, update[PlayerStatistics.XP_KEY]);
            Assert.Equal(0, update[PlayerStatistics.TOTAL_WIN_KEY]);
        }

        [Fact]
        public void CurrenciesAreCreditedUpToTheirStorageAndPaid()
        {
            var player = new PlayerData();
            player.SetVirtualCurrencyData(new Dictionary<string, int> { { "RB", 50 }, { "HC", 5 } });
            CurrencyCurrentMax redBar = player.VirtualCurrency["RB"];
            // Caps the red bar storage at 100.
            redBar.Max = 100;
            player.VirtualCurrency["RB"] = redBar;

            List<CostAndReward> credited = player.CreditRewards(new List<CostAndReward>
            {
                new CostAndReward { type = CostAndRewardType.RedBar, amount = 80 },
                new CostAndReward { type = CostAndRewardType.HardCurrency, amount = 1000 },
                new CostAndReward { type = CostAndRewardType.Experience, amount = 30 },
            });

            // Red bar is credited only up to its cap: 50 plus 80 would make 130, so 50 is credited
            // and the returned list reports 50. HC takes all 1000.
            Assert.Equal(50, credited[0].amount);
            Assert.Equal(100, player.GetCurrency("RB"));
            Assert.Equal(1005, player.GetCurrency("HC"));
            Assert.Equal(0, player.GetCurrency("NS"));
            // Experience goes to the statistics' XP, not to a currency.
            Assert.Equal(30, player.PlayerStats.XP);
            // 101 is more than the 100 held.
            Assert.False(player.HasCost(new CostAndReward { type = CostAndRewardType.RedBar, amount = 101 }));
            // Paying 40 of the 100 leaves 60.
            player.PayCosts(new List<CostAndReward> { new CostAndReward { type = CostAndRewardType.RedBar, amount = 40 } });
            Assert.Equal(60, player.GetCurrency("RB"));
        }

        [Fact]
        public void MapsLoadoutsAndMissionsComeFromTheSavedDataAndDecideWhetherThePlayerCanFight()
        {
            var player = new PlayerData();
            player.SetData(new Dictionary<string, string>
            {
                { "nextID", "2" },
                { "defMap", "{\"entitiesOnMap\":[{\"id\":1,\"gameDefinitionId\":\"bunker\",\"currentNode\":\"lvl_1\",\"coordonates\":{\"i\":2,\"j\":3}}]}" },
                { "missile_data", "{\"Infos\":[{\"Id\":\"rocket\",\"Lvl\":2}],\"Attacks\":[\"rocket\"],\"Defenses\":[\"rocket\"]}" },
                { "MissionStatus", "Build_1@3?1" },
                { "tuto", "done" },
            });
            // Ids are handed out by the player data: with nextID saved as 2, the test expects the
            // launcher to get 3.
            player.AddCityEntity(new PlayerEntity { gameDefinitionId = "missile_launcher" }, MapType.Defense);
            player.AddCityEntity(new PlayerEntity { gameDefinitionId = "attack_whale" }, MapType.Whale);

            Assert.False(player.IsInTuto);
            Assert.Equal(3, player.GetCityEntity("missile_launcher").id);
            // With no map given, the count covers every map: the bunker, the launcher and the
            // whale.
            Assert.Equal(3, player.GetAllCityEntities().Count);
            Assert.Equal(new int2 { i = 2, j = 3 }, player.GetCityEntity(1, MapType.Defense).coordonates);
            Assert.Equal(2, player.MissileData.GetFightEntityUpgradeLvl("rocket"));
            Assert.Equal(1, player.GetFightEntityMaxCapacity(FightEntityType.Missile, false));
            // The defense map reports a missing defense until its entities are marked active, and
            // then fighting is allowed.
            Assert.Equal(CanFightResult.DefenseMissing, player.CanFight());
            player.GetAllCityEntities(MapType.Defense).ForEach(e => e.IsActiveDefenseEntity = true);
            Assert.Equal(CanFightResult.Ok, player.CanFight());
            // The saved MissionStatus text restores a mission whose first objective is in
            // progress.
            Assert.Equal(MissionProgressStatus.InProgress, player.MissionsInProgress[0].objectives[0].Status);
        }
    }
}
