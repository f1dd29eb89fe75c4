/*
 * Checks the model helpers on their own. They parse an amount followed by a code as a cost and map
 * currency codes to types and back. They also build condition text in a given context, write
 * remaining time in chosen units, find where two lines cross and handle the key@value dictionary
 * text.
 */
using System.Collections.Generic;
using BrareLix.Core;
using BrareLix.Lang;
using BrareLix.Model;
using BrareLix.Tools;
using UnityEngine;
using Xunit;

namespace BrareLix.Tests
{
    [Collection("static")]
    public class ModelTests
    {
        [Fact]
        public void ParsesCostsAndMapsCurrencyCodes()
        {
            // Parse reads the leading number and then the code, so 10HC gives 10 hard currency.
            CostAndReward hc = CostAndReward.Parse("10HC");
            Assert.Equal(CostAndRewardType.HardCurrency, hc.type);
            Assert.Equal(10, hc.amount);
            Assert.True(hc.IsCurrency());

            // BT parses to an entry carrying the bonus-time id. It is not a currency, yet it still
            // maps back to the BT code.
            CostAndReward bonus = CostAndReward.Parse("50BT");
            Assert.Equal(CostAndReward.BONUS_TIME_REDUCED, bonus.id);
            Assert.False(bonus.IsCurrency());
            Assert.Equal("BT", CostAndReward.GetVirtualCurrencyCode(bonus));
            Assert.Equal("NS", CostAndReward.GetVirtualCurrencyCode(new CostAndReward { type = CostAndRewardType.NukeNSoda }));
            Assert.Equal(CostAndRewardType.RedBar, CostAndReward.GetCodeVirtualCurToEnum("RB"));
            Assert.False(CostAndReward.IsCurrency(CostAndRewardType.Experience));

            // A non-numeric amount or an unknown code gives null instead of throwing.
            Assert.Null(CostAndReward.Parse("xxHC"));
            Assert.Null(CostAndReward.Parse("10ZZ"));
        }

        [Fact]
        public void ConditionTextUsesTheContextKeyOrTheDescription()
        {
            // The context key is the description key plus _upgrade. The context Upgrade picks that
            // key, while shop has no key of its own and falls back to the plain description.
            LocalizationManager.InitLocalization(new[] { "townhallatlevelormore_description=Town hall level {0}",
                "townhallatlevelormore_description_upgrade=Needs town hall {0} to upgrade" }, true);
            var condition = new Condition { Type = ConditionType.TownHallAtLevelOrMore, Amount = 3 };

            Assert.Equal("Town hall level 3", condition.ToString());
            Assert.Equal("Needs town hall 3 to upgrade", condition.ToString("Upgrade"));
            Assert.Equal("Town hall level 3", condition.ToString("shop"));
        }

        [Fact]
        public void WritesRemainingTimeInTheSelectedUnits()
        {
            LocalizationManager.InitLocalization(new[] { "day=d", "hr=h", "min=m", "sec=s" }, true);
            // 90061 s is 1 day (86400 s) + 1 h (3600 s) + 1 min (60 s) + 1 s.
            long ticks = 90061 * TimeProvider.TICKS_IN_SECOND;

            Assert.Equal("1d 1h 1m 1s ", Utils.RemainingTimeToString(ticks, DateDisplay.Days | DateDisplay.Hours | DateDisplay.Minutes | DateDisplay.Seconds));
            // With only hours selected, the day folds into them and gives 25h.
            Assert.Equal("25h ", Utils.RemainingTimeToString(ticks, DateDisplay.Hours));
            // Units whose value is zero are left out, so 3600 s shows only 1h.
            Assert.Equal("1h ", Utils.RemainingTimeToString(3600 * TimeProvider.TICKS_IN_SECOND, DateDisplay.Days | DateDisplay.Hours | DateDisplay.Minutes));
            Assert.Equal("", Utils.RemainingTimeToString(0, DateDisplay.Seconds));

            // Another language translates the unit keys again, not the labels of the last one.
            LocalizationManager.Language = "fr";
            LocalizationManager.InitLocalization(new[] { "hr=heure" }, true);
            try
            {
                // Only hr was loaded for fr, and the hours label now reads heure.
                Assert.Equal("25heure ", Utils.RemainingTimeToString(ticks, DateDisplay.Hours));
            }
            finally
            {
                LocalizationManager.Language = "en";
            }
        }

        [Fact]
        public void FindsWhereTwoLinesCrossAndNoPointForParallelLines()
        {
            Vector3 point = Vector3.zero;
            // The diagonals of the square from 0 to 2 meet at 1,1.
            Assert.True(Utils.TryToFindIntersectionPointBetweenLines(new Vector3(0, 0, 0), new Vector3(2, 2, 0), new Vector3(0, 2, 0), new Vector3(2, 0, 0), ref point));
            Assert.Equal(new Vector3(1, 1, 0), point);
            // Both lines have slope 1, so they never cross and the method returns false.
            Assert.False(Utils.TryToFindIntersectionPointBetweenLines(new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0), new Vector3(1, 2, 0), ref point));
        }

        [Fact]
        public void WritesAndReadsTheDictionaryTextFormat()
        {
            string text = Utils.SerializeDictionary(new Dictionary<string, int> { { "gamedata", 3 }, { "lang", 12 } });

            Assert.Equal("gamedata@3,lang@12", text);
            // A trailing comma is ignored when reading.
            Assert.Equal(new Dictionary<string, int> { { "gamedata", 3 }, { "lang", 12 } }, Utils.DeserializeDictionary<int>(text + ",", int.Parse));
            // Only the first @ splits the key from the value, so a value may hold further @ signs.
            Assert.Equal("file://a@b", Utils.DeserializeDictionary("url@file://a@b,k@v")["url"]);
        }
    }
}
