using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareLix.Controller;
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
        private readonly GameFixture _game;
        public BootTests(GameFixture pGame) { _game = pGame; }

        [Fact]
        public void TheBootLoadsTheCoreTextsMovesTheBarLoadsTheDefinitionsThenTheMap()
        {
            GameController.Reload();
            GameController game = _game.Game;
            Assert.True(game.IsCoreLocalizationInitialized);
            Assert.Equal("Game unavailable", LocalizationManager.ToLocalized("$game_unavailable_title"));
            string sceneAtReady = null;
            game.OnGameReady += () => sceneAtReady = SceneManager.GetActiveScene().name;

            RectTransform movingBar = UnityEngine.Object.FindObjectOfType<LoadingGaugeScript>().MovingBar;
            var bar = new List<float> { movingBar.localPosition.x };
            for (int frame = 0; frame < 3000 && SceneManager.GetActiveScene().name != "Map"; ++frame)
            {
                Program.Tick(1);
                if (bar[bar.Count - 1] != movingBar.localPosition.x)
                    bar.Add(movingBar.localPosition.x);
            }

            Assert.NotNull(sceneAtReady);
            Assert.NotEqual("Map", sceneAtReady);
            Assert.True(bar.Count >= 3, string.Join(" ", bar));
            Assert.Equal(bar.OrderBy(x => x), bar);
            Assert.Equal(575f, bar[bar.Count - 1]);
            Assert.True(Singleton<GameController>.IsInitialized);
            Assert.NotNull(game.EntityDefinitionController.GetGameDefinition("bunker"));
            Assert.True(game.FightEntityController.AllMissileDefinitions.ContainsKey("firefighter"));
            Assert.Equal(2, game.DataController.GetLevelFrom(150));
            Assert.Null(UnityEngine.Object.FindObjectOfType<Initializator>());
        }

        [Fact]
        public void TitleDataMarkedUnavailableGivesTheGameUnavailableDialog()
        {
            string data = Path.Combine(Path.GetTempPath(), "brarelix-unavailable-" + Guid.NewGuid().ToString("N") + ".json");
            JObject serverData = JObject.Parse(File.ReadAllText(PlayFabServer.DataPath));
            serverData["TitleData"]["available"] = false;
            File.WriteAllText(data, serverData.ToString());
            try
            {
                PlayFabServer.DataPath = data;
                GameController.Reload();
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
                PlayFabServer.DataPath = null;
                File.Delete(data);
                GameController.Reload();
                Assert.True(Program.TickUntilReady(3000));
            }
        }
    }
}
