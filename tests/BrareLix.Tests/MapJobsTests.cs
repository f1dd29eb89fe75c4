using System;
using System.Collections.Generic;
using System.Linq;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ClientModels;
using Xunit;
using TimeProvider = BrareLix.Core.TimeProvider;

namespace BrareLix.Tests
{
    /// <summary>The map's jobs through MapController, FightEntityController and ShopController, checked against the server's maps and data.</summary>
    [Collection("game")]
    public class MapJobsTests
    {
        private readonly GameFixture _game;
        public MapJobsTests(GameFixture pGame) { _game = pGame; }

        private GameController Game { get { return _game.Game; } }
        private PlayerData Player { get { return Game.PlayerData; } }

        /// <summary>Sends the queued and merged server calls, as PersistantScript does when the game loses focus.</summary>
        private void SendQueuedCalls()
        {
            NetworkCalls calls = Game.NetworkController.NetworkCalls;
            calls.PutWaitiginDataToCallstack();
            while (calls.Consume()) { }
        }

        private static Dictionary<string, string> ServerData(bool pReadOnly)
        {
            var data = new Dictionary<string, string>();
            Action<GetUserDataResult> read = r => { foreach (var kv in r.Data) data[kv.Key] = kv.Value.Value; };
            if (pReadOnly) PlayFabClientAPI.GetUserReadOnlyData(new GetUserDataRequest(), read, null);
            else PlayFabClientAPI.GetUserData(new GetUserDataRequest(), read, null);
            return data;
        }

        /// <summary>The entity with that id on the server's map, null when it is not there.</summary>
        private static JObject ServerEntity(string pMap, int pId)
        {
            return JObject.Parse(ServerData(true)[pMap])["entitiesOnMap"].FirstOrDefault(e => (int)e["id"] == pId) as JObject;
        }

        private static int ServerCurrency(string pCode)
        {
            int amount = -1;
            PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), r => amount = r.VirtualCurrency[pCode], null);
            return amount;
        }

        [Fact]
        public void UpgradingTheTownhallPaysStartsTheUpgradeAndRushingItFinishesIt()
        {
            PlayerEntity townhall = Player.GetCityEntity("townhall", MapType.City);
            int bf = ServerCurrency("BF"), hc = ServerCurrency("HC");
            var scheduled = new List<string>();
            Game.NotificationController.OnNotificationCreated += (id, message, delay) => scheduled.Add(id);

            Assert.Equal(ActionResult.ok, Game.MapController.UpgradeEntity(townhall, TimeProvider.GetServersNow().Ticks));
            SendQueuedCalls();
            Assert.Same(townhall, Game.MapController.CurrentBusyEntity);
            Assert.Equal("upgrading_02", (string)ServerEntity("cityMap", townhall.id)["currentNode"]);
            Assert.Equal(bf - 200, ServerCurrency("BF"));
            Assert.Contains(townhall.id.ToString(), scheduled);

            var rush = new List<CostAndReward> { new CostAndReward { type = CostAndRewardType.HardCurrency, amount = 5 } };
            Assert.Equal(ActionResult.ok, Game.MapController.FinishUpgrade(townhall, TimeProvider.GetServersNow().Ticks, rush));
            SendQueuedCalls();
            Assert.Null(Game.MapController.CurrentBusyEntity);
            Assert.Equal("lvl_02", (string)ServerEntity("cityMap", townhall.id)["currentNode"]);
            Assert.Equal(hc - 5, ServerCurrency("HC"));
        }
    }
}
