/*
 * Checks the plain-text formats quests come in: a CSV row of the quest table, read by
 * CSVSerialization into a Mission, and the progress string that PlayerMissionInProgressModel reads
 * and writes. Neither test touches the game, so the class needs no fixture.
 */
using BrareLix.Model;
using BrareLix.Tools;
using Xunit;

namespace BrareLix.Tests
{
    public class QuestTests
    {
        [Fact]
        public void QuestTableGivesMissionsWithOneObjectivePerAmount()
        {
            var missions = CSVSerialization.Deserialize<Mission>(
                "QuestID,Name,Type,Arg,Amount,Entity,Rewards,AllowedButtons\n" +
                "Build_1,build_name,UpgradeBuilding,lvl,1|2|x,townhall,10HC,\n");

            Mission mission = Assert.Single(missions);
            Assert.Equal("Build_1", mission.MissionId);
            // The Amount column "1|2|x" gives one objective per value, and the unreadable x
            // becomes 0. Every objective shares the row's type.
            Assert.Equal(new[] { 1, 2, 0 }, mission.Objectives.ConvertAll(o => o.Amount));
            Assert.All(mission.Objectives, o => Assert.Equal(MissionType.UpgradeBuilding, o.MissionT));
            Assert.Equal("townhall", mission.Objectives[0].EntityName);
            Assert.Equal(10, mission.rewards[0].amount);
            // The localization key is built from the lowercased type, the argument and the entity.
            Assert.Equal("$upgradebuilding_lvl_townhall", mission.ObjectiveToLocalize);
            Assert.Null(Objectives.Parse("Buy,x,1"));
        }

        [Fact]
        public void MissionProgressStringRoundTrips()
        {
            var progress = new PlayerMissionInProgressModel();
            // Missions are separated by commas and objectives by |, each written as amount?status
            // after the id and @. Here status 1 reads back as InProgress and 2 as Completed, and
            // writing gives back the same string.
            progress.Deserialize("Build_1@3?1|0?2,Win_A@5?3");

            Assert.Equal(2, progress.Count);
            Assert.Equal(MissionProgressStatus.InProgress, progress[0].objectives[0].Status);
            Assert.Equal(MissionProgressStatus.Completed, progress[0].objectives[1].Status);
            Assert.Equal(5, progress[1].objectives[0].Amount);
            Assert.Equal("Build_1@3?1|0?2,Win_A@5?3", progress.Serialize());
        }
    }
}
