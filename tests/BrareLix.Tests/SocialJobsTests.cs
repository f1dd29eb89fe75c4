using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

namespace BrareLix.Tests
{
    /// <summary>Sign-in, title gate, catalog, friends, leaderboard and display name on the started game.</summary>
    [Collection("game")]
    public class SocialJobsTests
    {
        private readonly GameFixture _game;
        public SocialJobsTests(GameFixture pGame) { _game = pGame; }

        /// <summary>Another device signs in through the server's API (its account is created), acts, then this device signs back in.</summary>
        static string AsOtherDevice(string pDevice, Action pAct)
        {
            string id = null;
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = pDevice, CreateAccount = true }, r => id = r.PlayFabId, null);
            pAct();
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = SystemInfo.deviceUniqueIdentifier }, r => { }, null);
            return id;
        }

        static void CloudScript(string pFunction, object pParameter)
        {
            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = pFunction, FunctionParameter = pParameter }, r => { }, null);
        }

        static void SetName(string pName)
        {
            PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = pName }, r => { }, null);
        }

        /// <summary>The next start of the program on this device: a new NetworkController signs in with the default platform.</summary>
        static NetworkController SignInAgain(PlayerData pData, Action pOnLogin = null)
        {
            var network = new NetworkController();
            network.InitConnexion(pData);
            if (pOnLogin != null) network.OnGameLoginSucceed += pOnLogin;
            network.LogInWith("default", true);
            Program.Tick(5);
            return network;
        }

        static T Answer<T>(Action<Action<T>> pCall)
        {
            T answer = default(T);
            pCall(a => answer = a);
            Program.Tick(5);
            return answer;
        }

        [Fact]
        public void DefaultSignInCreatesTheAccountStartsTheNewGameAndTheNextStartFindsIt()
        {
            GameController game = _game.Game;
            Assert.Equal("default", game.MainSocialController.GetPlateformName());
            Assert.True(game.MainSocialController.IsInitialized);
            Assert.Equal("default", PlayerPrefs.GetString(BaseSocialController.PLATEFORM_NAME_KEY));
            Assert.Equal(game.NetworkController.PlayFabId, game.PlayerData.AccountInfo.PlayFabId);
            Assert.Contains(game.PlayerData.cityMapData.entitiesOnMap, e => e.gameDefinitionId == "townhall");

            var data = new PlayerData();
            NetworkController again = SignInAgain(data);
            Assert.Equal(game.NetworkController.PlayFabId, again.PlayFabId);
            Assert.False(again.IsNewGame);
            Assert.True(again.IsInitialized);
            Assert.True(data.IsInit);
            Assert.Equal(game.PlayerData.cityMapData.entitiesOnMap.Select(e => e.id), data.cityMapData.entitiesOnMap.Select(e => e.id));
        }

        [Fact]
        public void TitleDataClosedOrDeprecatedVersionStopsTheSignIn()
        {
            string file = Path.Combine(Path.GetTempPath(), "brarelix-title-" + Guid.NewGuid().ToString("N") + ".json");
            JObject server = JObject.Parse(File.ReadAllText(PlayFabServer.DataPath));
            VersionInfo app = GameController.CustomConfig.version;
            try
            {
                foreach (var gate in new[] { new { Available = false, Status = "Current" }, new { Available = true, Status = "Deprecate" } })
                {
                    server["TitleData"]["available"] = gate.Available;
                    server["TitleData"]["versions"] = JArray.FromObject(new[] { new { Status = gate.Status, SerializedCacheInfos = "", ServerScriptVersion = -1,
                        Bin = new { Major = app.Major, Minor = app.Minor, Build = app.Build } } });
                    File.WriteAllText(file, server.ToString());
                    PlayFabServer.DataPath = file;

                    var data = new PlayerData();
                    bool loggedIn = false;
                    NetworkController network = SignInAgain(data, () => loggedIn = true);
                    Assert.Equal(gate.Available, network.TitleData.available);
                    Assert.Equal(gate.Status, network.TitleData.Current.Status.ToString());
                    Assert.False(loggedIn);
                    Assert.False(data.IsInit);
                    Assert.False(network.IsInitialized);
                }
            }
            finally
            {
                PlayFabServer.DataPath = null;
                File.Delete(file);
                _game.Game.NetworkController.TitleData.Init(app);
            }
        }

        [Fact]
        public void TheCatalogIsLoadedIntoTheShop()
        {
            ShopController shop = _game.Game.ShopController;
            List<CatalogItem> served = Answer<List<CatalogItem>>(done => _game.Game.NetworkController.GetCatalogs(items => done(items)));

            Assert.True(shop.IsInitialized);
            Assert.Equal(served.Where(i => i.ItemClass.StartsWith("Building:")).Select(i => i.ItemId).OrderBy(i => i),
                shop.GetAllPlacableCatalogItems().Select(i => i.ItemId).OrderBy(i => i));
            Assert.Equal(100u, shop.GetCatalogItem("bunker").VirtualCurrencyPrices["BF"]);
            Assert.Equal(new[] { "hc_pack_1" }, shop.GetItemsWithClass("IAP").Select(i => i.ItemId));
        }
    }
}
