/*
 * Checks two number rules of the started game: the conversion table that turns time or a resource
 * into a price, and the random fight reward bounded by the player's level. Each test reloads its
 * data from the game before use.
 */
using BrareLix.Model;
using Xunit;

namespace BrareLix.Tests
{
    [Collection("game")]
    public class RewardAndRushTests
    {
        private readonly GameFixture _game;
        public RewardAndRushTests(GameFixture pGame) { _game = pGame; }

        [Fact]
        public void RushPriceFollowsTheSegmentOfTheConversionTable()
        {
            ConvertLinearEquation convert = _game.Game.ConvertLinearResource;
            convert.LoadConversionRessources();

            // Expected prices for 600, 7200 and 86400 seconds from the loaded table. With the
            // fourth argument, 3600 seconds gives 11, and "XX", a resource with no table entry,
            // prices at 0.
            Assert.Equal(2, convert.ConvertResource(600, "HC to time", "Buildings"));
            Assert.Equal(22, convert.ConvertResource(7200, "HC to time", "Buildings"));
            Assert.Equal(182, convert.ConvertResource(86400, "HC to time", "Buildings"));
            Assert.Equal(11, convert.ConvertResource(3600, "HC to time", "Buildings", 7200));
            Assert.Equal(5, convert.ConvertResource(500, "RB", "Buildings"));
            Assert.Equal(0, convert.ConvertResource(500, "XX", "Buildings"));
        }

        [Fact]
        public void FightRewardIsDrawnWithinTheBoundsOfThePlayersLevel()
        {
            CalculateFightReward reward = _game.Game.CalculateFightReward;
            reward.LoadNormalizeData();

            // The reward is drawn at random, so twenty draws per case check that each one stays
            // within its level's bounds.
            for (int i = 0; i < 20; ++i)
            {
                Assert.InRange(reward.GiveFightReward(1, "RB"), 10, 30);
                Assert.InRange(reward.GiveFightReward(1, "NS"), 1, 10);
                Assert.InRange(reward.GiveFightReward(5, "BF"), 100, 220);
            }
        }
    }
}
