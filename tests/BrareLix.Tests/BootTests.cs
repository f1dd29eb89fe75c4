/*
 * Runs the boot and lifecycle paths of the game held by GameFixture and advances them with
 * Program.Tick. The xUnit "game" collection stops these tests from running in parallel with the
 * other tests that share that game. The first test reloads, then checks the order of localization,
 * loading bar movement, definitions and the Map scene. The second drives focus and pause through
 * EngineLoop and checks the server side through PlayFabClientAPI and GameFixture.ServerUserData.
 * The third points PlayFabServer.DataPath at a copy of the server data marked unavailable, then
 * restores the path and reloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareLix.Controller;
using BrareLix.Model;
using BrareLix.Lang;
using Newtonsoft.Json.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace BrareLix.Tests
{
    /// <summary>The boot path, run again through the game's own restart (GameController.Reload loads the first scene).</summary>
    [Collection("game")]
    public class BootTests
    {
        /// <summary>
        /// xUnit injects the shared fixture, and _game.Game can refer to a new GameController after
        /// a reload, which is why later assertions compare instances.
        /// </summary>
        private readonly GameFixture _game;
        public BootTests(GameFixture pGame) { _game = pGame; }

        [Fact]
        public void TheBootLoadsTheCoreTextsMovesTheBarLoadsTheDefinitionsThenTheMap()
        {
            Assert.True(_game.Ready);
            // Core localization must be usable right after Reload returns, before any frame is
            // ticked.
            GameController.Reload();
            GameController game = _game.Game;
            Assert.True(game.IsCoreLocalizationInitialized);
            Assert.Equal("Game unavailable", LocalizationManager.ToLocalized("$game_unavailable_title"));
            string sceneAtReady = null;
            // The handler records which scene was active when OnGameReady fired; the later asserts
            // require that it fired and that the scene was not yet Map.
            game.OnGameReady += () => sceneAtReady = SceneManager.GetActiveScene().name;

            RectTransform movingBar = UnityEngine.Object.FindObjectOfType<LoadingGaugeScript>().MovingBar;
            var bar = new List<float> { movingBar.localPosition.x };
            // Ticks one frame at a time, for at most 3000 frames, until Map is active. The x
            // position is recorded only when it changes, so bar lists the bar's distinct positions
            // in the order they appeared.
            for (int frame = 0; frame < 3000 && SceneManager.GetActiveScene().name != "Map"; ++frame)
            {
                Program.Tick(1);
                if (bar[bar.Count - 1] != movingBar.localPosition.x)
                    bar.Add(movingBar.localPosition.x);
            }

            Assert.NotNull(sceneAtReady);
            Assert.NotEqual("Map", sceneAtReady);
            // At least three distinct positions in sorted order means the bar moved forward in
            // several steps, never back, and it must end at 575.
            Assert.True(bar.Count >= 3, string.Join(" ", bar));
            Assert.Equal(bar.OrderBy(x => x), bar);
            Assert.Equal(575f, bar[bar.Count - 1]);
            Assert.True(Singleton<GameController>.IsInitialized);
            Assert.NotNull(game.EntityDefinitionController.GetGameDefinition("bunker"));
            Assert.True(game.FightEntityController.AllMissileDefinitions.ContainsKey("firefighter"));
            Assert.Equal(2, game.DataController.GetLevelFrom(150));
            // Once boot is complete, no Initializator is left in the scene.
            Assert.Null(UnityEngine.Object.FindObjectOfType<Initializator>());
        }

        /// <summary>The player leaves the game and comes back, as the Unity player tells the behaviours (PersistantScript).</summary>
        [Fact]
        public void LeavingTheGameSendsTheQueuedChangesAndComingBackSyncsTheTimeOrAfterTheTimeoutReloads()
        {
            GameController game = _game.Game;
            GodMenuScript console = new GameObject("GodMenu").AddComponent<GodMenuScript>();
            // After one frame the timed bonus exists, but it is not yet in the server's Bonuses
            // data.
            console.ExecuteCommand("bonus time");
            Program.Tick(1);
            Assert.DoesNotContain(CostAndReward.BONUS_TIME_REDUCED, GameFixture.ServerUserData("Bonuses") ?? "");
            // Two statistic updates queued together (an XP reward, then the rank as a fight sends it) both reach the server.
            game.CreditRewardAndUpdateServer(new List<CostAndReward> { new CostAndReward { type = CostAndRewardType.Experience, amount = 10 } });
            game.NetworkController.UpdateUserStatistics("Rank", game.PlayerData.PlayerStats.RANK);

            // Losing focus and then pausing sends the queued changes: the bonus is on the server
            // right away, and the Xp statistic read back equals the local XP.
            EngineLoop.Focus(false);
            EngineLoop.Pause(true);
            Assert.Contains(CostAndReward.BONUS_TIME_REDUCED, GameFixture.ServerUserData("Bonuses"));
            var stats = new Dictionary<string, int>();
            // The callback fills stats, and the values are read only after the following
            // Program.Tick.
            PlayFabClientAPI.GetPlayerStatistics(new PlayFab.ClientModels.GetPlayerStatisticsRequest(), r => r.Statistics.ForEach(s => stats[s.StatisticName] = s.Value), null);
            Program.Tick(1);
            Assert.Equal(game.PlayerData.PlayerStats.XP, stats["Xp"]);
            Assert.True(BrareLix.Core.TimeProvider.IsSynchingTime);

            // Coming back within the timeout ends the time sync within five frames and keeps the
            // same GameController instance.
            EngineLoop.Pause(false);
            EngineLoop.Focus(true);
            Program.Tick(5);
            Assert.False(BrareLix.Core.TimeProvider.IsSynchingTime);
            Assert.Same(game, _game.Game);

            // CustomConfig is static and shared with other tests, so the original timeout is
            // restored in finally.
            float timeout = GameController.CustomConfig.TimeOutOnLostFocus;
            try
            {
                // With a timeout of 0, the emptied bonuses are on the server as soon as the game
                // pauses. Coming back then shuts the GameController down at once, and
                // TickUntilReady must produce a new instance.
                console.ExecuteCommand("bonus empty");
                GameController.CustomConfig.TimeOutOnLostFocus = 0f;
                EngineLoop.Focus(false);
                EngineLoop.Pause(true);
                Assert.DoesNotContain(CostAndReward.BONUS_TIME_REDUCED, GameFixture.ServerUserData("Bonuses"));
                EngineLoop.Pause(false);
                EngineLoop.Focus(true);
                Assert.False(Singleton<GameController>.IsInitialized);
            }
            finally
            {
                GameController.CustomConfig.TimeOutOnLostFocus = timeout;
            }
            Assert.True(Program.TickUntilReady(3000));
            Assert.NotSame(game, _game.Game);
        }

        [Fact]
        public void TitleDataMarkedUnavailableGivesTheGameUnavailableDialog()
        {
            // A unique temporary file is used, so the shared server data file is never modified.
            string data = Path.Combine(Path.GetTempPath(), "brarelix-unavailable-" + Guid.NewGuid().ToString("N") + ".json");
            JObject serverData = JObject.Parse(File.ReadAllText(PlayFabServer.DataPath));
            serverData["TitleData"]["available"] = false;
            File.WriteAllText(data, serverData.ToString());
            try
            {
                PlayFabServer.DataPath = data;
                GameController.Reload();
                // After 300 frames the unavailable dialog is shown, neither the GameController nor
                // the asset bundles are initialized, and scene "0" is still active.
                Program.Tick(300);

                WarningMessage dialog = UnityEngine.Object.FindObjectOfType<WarningMessage>();
                Assert.Equal("Game unavailable", dialog.Title.text);
                Assert.Equal("The game is not available right now. Please come back later.", dialog.Message.text);
                Assert.False(Singleton<GameController>.IsInitialized);
                Assert.False(_game.Game.AssetBundleController.IsInitialized);
                Assert.Equal("0", SceneManager.GetActiveScene().name);
            }
            finally
            {
                // The finally block restores DataPath, deletes the copy and reloads until ready,
                // so later tests in the collection get a running game.
                PlayFabServer.DataPath = null;
                File.Delete(data);
                GameController.Reload();
                Assert.True(Program.TickUntilReady(3000));
            }
        }
    }
}
