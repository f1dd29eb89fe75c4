/*
 * Runs developer console commands on the shared game through GodMenuScript.ExecuteCommand, then
 * ticks frames and checks what changed. The checks cover the GameController instance, the active
 * scene, server data read through PlayFabClientAPI, the AndroidJavaClass call log and
 * CustomDebug.ConsoleData. Type adds a new GodMenuScript for each command. Commands that restart
 * the game are typed with zero frames, and TickUntilRestarted then waits for the shutdown and for
 * readiness. Several tests write server state first, so each command has a visible effect to
 * check.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareLix.Controller;
using BrareLix.Model;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace BrareLix.Tests
{
    /// <summary>The developer console's commands that GameController registers, typed as the example passes them.</summary>
    [Collection("game")]
    public class ConsoleJobsTests
    {
        private readonly GameFixture _game;
        public ConsoleJobsTests(GameFixture pGame) { _game = pGame; }

        /// <summary>
        /// By default ten frames follow each command. Callers pass 0 when they want to run their
        /// own waiting loop.
        /// </summary>
        static void Type(string pLine, int pFrames = 10)
        {
            new GameObject("GodMenu").AddComponent<GodMenuScript>().ExecuteCommand(pLine);
            Program.Tick(pFrames);
        }

        /// <summary>Ticks until the game has gone down (a reload) and is ready again.</summary>
        static bool TickUntilRestarted()
        {
            // Waiting up to 3000 frames for IsInitialized to turn false first keeps the readiness
            // wait from returning on the game that is still running.
            for (int frame = 0; frame < 3000 && Singleton<GameController>.IsInitialized; ++frame)
                Program.Tick(1);
            return Program.TickUntilReady(3000);
        }

        /// <summary>
        /// A new dictionary is made on each call, and the request callback fills it during the
        /// single frame ticked afterwards.
        /// </summary>
        static Dictionary<string, int> ServerStatistics()
        {
            var stats = new Dictionary<string, int>();
            PlayFabClientAPI.GetPlayerStatistics(new GetPlayerStatisticsRequest(), r => r.Statistics.ForEach(s => stats[s.StatisticName] = s.Value), null);
            Program.Tick(1);
            return stats;
        }

        [Fact]
        public void ReloadStartsTheGameAgainOnTheSameAccount()
        {
            GameController before = _game.Game;
            // The server data is overwritten with progress saved against an older one-tier
            // definition of the achievement. After the reload, its first objective must come back
            // Validated, and three missions must be in progress.
            string account = before.NetworkController.PlayFabId;
            // A player back days later, with no quest left and the progress saved when the achievement had one tier (its definition has three now).
            PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> {
                { "MissionStatus", "ach_win_A@1?3" }, { "MissionUpdate", "0,0" } } }, null, null);

            Type("reload", 0);

            Assert.True(TickUntilRestarted());
            Assert.NotSame(before, _game.Game);
            // The same PlayFabId and IsNewGame false show that the reload logged back into the
            // existing account.
            Assert.Equal(account, _game.Game.NetworkController.PlayFabId);
            Assert.False(_game.Game.NetworkController.IsNewGame);
            Assert.Equal(MissionProgressStatus.Validated, _game.Game.QuestController.GetPlayerAchievement().Single(m => m.Id == "ach_win_A").objectives[0].Status);
            Assert.Equal(3, _game.Game.QuestController.GetPlayerMissionsInProgress().Count);
        }

        [Fact]
        public void ResetToTutoClearsTheServerStatisticsAndRestartsANewGame()
        {
            // Non-zero statistics and a spend of 20 HC give the reset something visible to undo.
            // Afterwards Xp is 0, total_win is 0 or absent, and HC equals the NewPlayer amount in
            // the server data file.
            PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate> {
                new StatisticUpdate { StatisticName = "Xp", Value = 120 }, new StatisticUpdate { StatisticName = "total_win", Value = 3 } } }, null, null);
            PlayFabClientAPI.SubtractUserVirtualCurrency(new SubtractUserVirtualCurrencyRequest { VirtualCurrency = "HC", Amount = 20 }, null, null);
            GameController before = _game.Game;

            Type("resettotuto", 0);

            Assert.True(TickUntilRestarted());
            Assert.NotSame(before, _game.Game);
            Assert.Equal(0, ServerStatistics()["Xp"]);
            Assert.Equal(0, ServerStatistics().GetValueOrDefault("total_win"));
            int startHardCurrency = (int)JObject.Parse(File.ReadAllText(PlayFabServer.DataPath))["NewPlayer"]["VirtualCurrency"]["HC"];
            Assert.Equal(startHardCurrency, _game.Game.PlayerData.VirtualCurrency["HC"].Current);
        }

        [Fact]
        public void FightAgainstIaAttackStartsALocalFightAgainstTheAiDefense()
        {
            // Without a side argument no FightContext is created. With "attack", the fight must be
            // a local one between the human attacker, using the game's PlayerData, and the AI
            // defense.
            Type("fightagainstia");
            Assert.Null(Object.FindObjectOfType<FightContext>());

            Type("fightagainstia attack");
            FightContext fight = Object.FindObjectOfType<FightContext>();
            try
            {
                Assert.IsType<LocalFight>(fight);
                Assert.IsType<HumanPlayerAttack>(fight.Player);
                Assert.Same(_game.Game.PlayerData, fight.Player.GetPlayerData());
                Assert.IsType<BTAIPlayerDefense>(fight.Opponent);
                Assert.Equal(FightState.Initializing, fight.State);
                Assert.Equal("Fight", SceneManager.GetActiveScene().name);
            }
            finally
            {
                // The fight is null if it was never created. Loading Map in finally keeps later
                // tests in the collection starting from the Map scene.
                fight?.LoadMapScene(false);
                Program.Tick(5);
            }
            Assert.Equal("Map", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void LnotifSchedulesALocalNotificationOnTheAndroidPlugin()
        {
            var created = new List<string>();
            _game.Game.NotificationController.OnNotificationCreated += (pId, pMessage, pTicks) => created.Add(pId);
            int calls = AndroidJavaClass.Calls.Count;

            // The one-word command raises no OnNotificationCreated event and makes no plugin call;
            // only the second command adds exactly one ScheduleNotification call.
            Type("lnotif title");
            Type("lnotif upgrade done -90");

            Assert.Equal(calls + 1, AndroidJavaClass.Calls.Count);
            var call = AndroidJavaClass.Calls.Last();
            Assert.Equal("ScheduleNotification", call.Method);
            Assert.Equal("upgrade", call.Args[0]);
            // For the "-90" argument, Args[2] must fall within 100 of 90000, Args[0] holds the id
            // "upgrade" and Args[4] holds "done".
            Assert.InRange((long)call.Args[2], 89900L, 90000L);
            Assert.Equal("done", call.Args[4]);
            Assert.Equal(new[] { "upgrade" }, created);
        }

        [Fact]
        public void BonusCreditsATimedBonusAndEmptyClearsThemOnTheServer()
        {
            // The bonus must exist locally as the only timed bonus, with value 50, and must be in
            // the server's Bonuses data after 1000 frames.
            Type("bonus time", 1000);
            PlayerTimedBonusModel bonus = Assert.Single(_game.Game.PlayerData.Bonuses.TimedBonuses);
            Assert.Equal(CostAndReward.BONUS_TIME_REDUCED, bonus.ID);
            Assert.Equal(50, bonus.Value);
            Assert.Contains(CostAndReward.BONUS_TIME_REDUCED, GameFixture.ServerUserData("Bonuses"));

            Type("bonus empty", 1000);
            Assert.Empty(_game.Game.PlayerData.Bonuses.TimedBonuses);
            Assert.DoesNotContain(CostAndReward.BONUS_TIME_REDUCED, GameFixture.ServerUserData("Bonuses"));
        }

        [Fact]
        public void DialogCommandsOpenTheSimpleAndTheYesNoWindows()
        {
            Type("simpleDialog");
            WarningMessage simple = Object.FindObjectOfType<WarningMessage>();
            Assert.Equal("Test", simple.Title.text);
            Assert.Equal("This has been open by the console", simple.Message.text);
            // Each window must be gone one frame after its button's click handler runs: OK closes
            // the simple dialog, and No closes the yes/no dialog.
            simple.OkButton.onClick.Invoke();
            Program.Tick(1);
            Assert.Null(Object.FindObjectOfType<WarningMessage>());

            Type("yesnodialog");
            YesOrNoDialog yesNo = Object.FindObjectOfType<YesOrNoDialog>();
            Assert.Equal("Test", yesNo.Title.text);
            yesNo.NoButton.onClick.Invoke();
            Program.Tick(1);
            Assert.Null(Object.FindObjectOfType<YesOrNoDialog>());
        }

        [Fact]
        public void RefreshPushNotifsFetchesTheFriendRequestsSentToThePlayer()
        {
            string me = _game.Game.NetworkController.PlayFabId, friend = null;
            // A second account, logged in by custom ID, sends a friend request to this player
            // through cloud script. The client then logs back in with the device ID, and the frame
            // ticked afterwards processes these calls.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "tcons-friend", CreateAccount = true }, r => friend = r.PlayFabId, null);
            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = "addFriend", FunctionParameter = new { FriendPlayFabId = me } }, null, null);
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = SystemInfo.deviceUniqueIdentifier }, null, null);
            Program.Tick(1);
            try
            {
                Type("refreshPushNotifs");

                // Exactly one friendship push request must be present, and it must come from the
                // second account.
                Request request = Assert.Single(_game.Game.NotificationController.GetPushNotificationRequests(NotificationType.friendship));
                Assert.Equal(friend, request.args.PlayFabID);
            }
            finally
            {
                // Removing the request in finally keeps it out of later runs.
                PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = "removeFriendRequest", FunctionParameter = new { FriendPlayFabId = friend } }, null, null);
            }
        }

        [Fact]
        public void GodModeStaysOffSoGodCommandsAreRefused()
        {
            int hardCurrency = _game.Game.PlayerData.VirtualCurrency["HC"].Current;

            // "iamgod" leaves god mode off here, so setresource is refused with a red console line
            // and HC stays unchanged.
            Type("iamgod");
            Type("setresource HC 9999");

            Assert.False(PlayerData.IsGodMode);
            Assert.Equal(hardCurrency, _game.Game.PlayerData.VirtualCurrency["HC"].Current);
            Assert.Contains("<color=red>The command setresource require the god mode to be activated, run 'iamgod' before using this command</color>", CustomDebug.ConsoleData);
        }

        [Fact]
        public void InviteOnTheDefaultPlatformAsksNothing()
        {
            // Clearing the console first means only lines written by "invite" are checked for a
            // red error.
            CustomDebug.ConsoleData.Clear();
            Type("invite");
            Assert.Equal("default", _game.Game.MainSocialController.GetPlateformName());
            Assert.DoesNotContain(CustomDebug.ConsoleData, l => l.Contains("color=red"));
        }
    }
}
