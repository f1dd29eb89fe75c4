/*
 * Runs the LocalOrPhotonFight graph in a BoomizGraphRunner, starting with no FightContext present.
 * The node id is recorded each time a state initializes. EngineLoop is ticked up to 500 frames
 * until Progress.IsDone. The run must visit matchmaking, create_local_context and load_fight in
 * that order and end with a local fight against an AI in the Fight scene. The finally block
 * destroys the runner and returns to Map.
 */
using System.Collections.Generic;
using BrareLix.FSM;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace BrareLix.Tests
{
    /// <summary>The fight-entry graph of the shipped LoadingProcesses, run by the graph runner the fight doors add.</summary>
    [Collection("game")]
    public class FightGraphTests
    {
        private readonly GameFixture _game;
        public FightGraphTests(GameFixture pGame) { _game = pGame; }

        [Fact]
        public void WithoutAFightContextMatchmakingGivesUpAndALocalFightAgainstTheAiLoadsTheFightScene()
        {
            Assert.Null(Object.FindObjectOfType<FightContext>());
            var doors = new GameObject("FightEntryDoors");
            // DontDestroyOnLoad keeps the runner alive across the Fight scene load that its own
            // graph triggers.
            Object.DontDestroyOnLoad(doors);
            GraphRunner runner = doors.AddComponent<BoomizGraphRunner>();
            var visited = new List<string>();
            runner.OnStateInit += pState => visited.Add(runner.CurrentNode.Id);
            var context = new FSMContext();
            // GraphName selects the graph to run, and Verbose is set to 0; the context is passed
            // by ref to Init before Run starts.
            context.Set("GraphName", "LocalOrPhotonFight");
            context.Set("Verbose", 0f);
            runner.Init(ref context);
            runner.Run();

            for (int frame = 0; frame < 500 && !runner.Progress.IsDone; ++frame)
                EngineLoop.Tick(1f);

            FightContext fight = Object.FindObjectOfType<FightContext>();
            try
            {
                Assert.True(runner.Progress.IsDone);
                Assert.Equal(new[] { "matchmaking", "create_local_context", "load_fight" }, visited);
                Assert.IsType<LocalFight>(fight);
                Assert.Same(_game.Game.PlayerData, fight.Player.GetPlayerData());
                Assert.IsAssignableFrom<BTAIPlayer>(fight.Opponent);
                Assert.Equal("Fight", SceneManager.GetActiveScene().name);
            }
            finally
            {
                Object.Destroy(doors);
                fight?.LoadMapScene(false);
                for (int frame = 0; frame < 300 && SceneManager.GetActiveScene().name != "Map"; ++frame)
                    Program.Tick(1);
            }
            Assert.Equal("Map", SceneManager.GetActiveScene().name);
        }
    }
}
