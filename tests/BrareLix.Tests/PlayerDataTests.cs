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
            stats.XP += 50;

            Dictionary<string, int> update = stats.ConvertToUpdateList().ToDictionary(u => u.StatisticName, u => u.Value);
            Assert.Equal(1250, update[PlayerStatistics.XP_KEY]);
            Assert.Equal(7, update[PlayerStatistics.RANK_KEY]);
            Assert.Equal(9, update[PlayerStatistics.BEST_RANK_KEY]);
            Assert.Equal(3, update[PlayerStatistics.TOTAL_WIN_KEY]);
            Assert.False(update.ContainsKey(PlayerStatistics.MISSILE_AMOUNT_PREFIX + "rocket"));
        }
    }
}
