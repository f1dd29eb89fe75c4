using System;
using System.Collections.Generic;
using BrareLix.Controller;
using TimeProvider = BrareLix.Core.TimeProvider;
using BrareLix.Model;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

namespace BrareLix.Tests
{
    /// <summary>Quests and achievements, the shop's billing, the ads reward and the timed bonuses, through the started game.</summary>
    [Collection("game")]
    public class QuestShopJobsTests
    {
        private readonly GameController _game;
        public QuestShopJobsTests(GameFixture pGame) { _game = pGame.Game; }

        private static int ServerCurrency(string pCode)
        {
            int amount = -1;
            PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), r => amount = r.VirtualCurrency[pCode], e => { });
            return amount;
        }

        private static string ServerUserData(string pKey)
        {
            string value = null;
            PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => value = r.Data.ContainsKey(pKey) ? r.Data[pKey].Value : null, e => { });
            return value;
        }

        /// <summary>The player's mission pMissionId, started afresh (first objective in progress).</summary>
        private MissionInProgress StartMission(string pMissionId)
        {
            PlayerMissionInProgressModel missions = _game.PlayerData.MissionsInProgress;
            missions.PlayerMissions.RemoveAll(m => m.Id == pMissionId);
            MissionInProgress mip = _game.QuestController.CreateMissionInProgressWith(_game.QuestController.AllMissions[pMissionId]);
            mip.objectives[0].Status = MissionProgressStatus.InProgress;
            missions.Add(mip);
            return mip;
        }

        [Fact]
        public void DailyQuestProgressesOnItsEventAndItsValidationCreditsTheRewardOnTheServer()
        {
            QuestsController quests = _game.QuestController;
            Assert.Equal(TimeProvider.GetServerDay(), _game.PlayerData.DayCreatQuest);
            Assert.NotEmpty(quests.GetPlayerMissionsInProgress());

            MissionInProgress quest = StartMission("quest_send_Q");
            int hc = ServerCurrency("HC");

            Assert.False(quests.UserAction("Send", 5, "other_missile"));
            Assert.True(quests.UserAction("Send", 3, "firefighter"));
            Assert.Equal(MissionProgressStatus.InProgress, quest.objectives[0].Status);
            Assert.True(quests.UserAction("Send", 3, "firefighter"));
            Assert.Equal(MissionProgressStatus.Completed, quest.objectives[0].Status);
            Assert.Equal(5, quest.objectives[0].Amount);

            quests.ValidateMission(quest, Vector3.zero);
            Program.Tick(1000);

            Assert.DoesNotContain(quest, _game.PlayerData.MissionsInProgress.PlayerMissions);
            Assert.Equal(hc + 10, ServerCurrency("HC"));
            Assert.DoesNotContain("quest_send_Q", ServerUserData("MissionStatus"));
        }
    }
}
