/*
 * Runs the sign-in, the title-version gate, the catalog, friends, the leaderboard and display
 * names against the PlayFab client API as the started game uses it. Other players are made by
 * AsOtherDevice, which signs in under a new custom id, acts as that player, then signs this device
 * back in. Server answers arrive only as frames tick, so most checks wait through Until, Answer or
 * Script, which tick up to 900 frames. A wait that runs out leaves the value null or the condition
 * false, and the next assertion fails. Unique keeps names and device ids distinct between runs.
 */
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
            // CreateAccount makes a fresh account for a new device id. The returned id is whatever
            // the callback stored, or null if it had not answered.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = pDevice, CreateAccount = true }, r => id = r.PlayFabId, null);
            pAct();
            // Signing back in with this device's id restores the game's own session for the rest
            // of the test.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = SystemInfo.deviceUniqueIdentifier }, r => { }, null);
            Program.Tick(1);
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
            // The caller's PlayerData goes to a new controller, so the shared game's controller
            // isn't used. pOnLogin is hooked before the sign-in so a success can't be missed.
            var network = new NetworkController();
            network.InitConnexion(pData);
            if (pOnLogin != null) network.OnGameLoginSucceed += pOnLogin;
            network.LogInWith("default", true);
            Program.Tick(10);
            return network;
        }

        /// <summary>Ticks frames (the queued server calls go out on their delay) until pDone holds.</summary>
        static void Until(Func<bool> pDone)
        {
            // Stops after 900 frames even if pDone is still false, so a call that never answers
            // fails the following assertion instead of hanging.
            for (int i = 0; i < 900 && !pDone(); ++i)
                Program.Tick(1);
        }

        static T Answer<T>(Action<Action<T>> pCall) where T : class
        {
            T answer = null;
            // Returns whatever the callback received, or null if nothing came within Until's
            // frames.
            pCall(a => answer = a);
            Until(() => answer != null);
            return answer;
        }

        static T Script<T>(Action<NetworkController.NetworkRunScriptDelegate> pCall) where T : new()
        {
            var result = new T();
            // The script's answer is turned into text and overwritten onto a new T, so fields
            // missing from the answer keep T's defaults.
            JsonUtility.FromJsonOverwrite(Answer<object>(done => pCall(r => done(r))).ToString(), result);
            return result;
        }

        /// <summary>
        /// Appends six hex characters of a new Guid.
        /// </summary>
        static string Unique(string pBase) { return pBase + Guid.NewGuid().ToString("N").Substring(0, 6); }

        /// <summary>The friends the server lists for this player, fetched as the game fetches them.</summary>
        static List<string> ServerFriends(NetworkController pNetwork)
        {
            pNetwork.LoadFriends("default");
            Until(() => pNetwork.FriendResult != null);
            // FriendResult is cast to the friends-list result, so LoadFriends must have filled it
            // with that type.
            return ((GetFriendsListResult)pNetwork.FriendResult).Friends.Select(f => f.FriendPlayFabId).ToList();
        }

        static List<string> FriendRequesters(GameController pGame)
        {
            bool updated = false;
            Action done = () => updated = true;
            // Subscribed before the refresh and removed after it, so this refresh's update ends
            // the wait.
            pGame.NotificationController.OnPushNotificationsUpdated += done;
            pGame.NotificationController.RefreshPushNotifications();
            Until(() => updated);
            pGame.NotificationController.OnPushNotificationsUpdated -= done;
            return pGame.NotificationController.GetPushNotificationRequests(NotificationType.friendship).Select(r => r.args.PlayFabID).ToList();
        }

        static void SetRank(int pRank)
        {
            PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = "Rank", Value = pRank } } }, r => { }, null);
        }

        [Fact]
        public void DefaultSignInCreatesTheAccountAndStartsTheNewGame()
        {
            GameController game = _game.Game;
            // The fixture's start signed in with the default platform: the platform name is saved
            // in PlayerPrefs, the account id matches the network session, and the new city holds a
            // townhall.
            Assert.Equal("default", game.MainSocialController.GetPlateformName());
            Assert.True(game.MainSocialController.IsInitialized);
            Assert.Equal("default", PlayerPrefs.GetString(BaseSocialController.PLATEFORM_NAME_KEY));
            Assert.Equal(game.NetworkController.PlayFabId, game.PlayerData.AccountInfo.PlayFabId);
            Assert.Contains(game.PlayerData.cityMapData.entitiesOnMap, e => e.gameDefinitionId == "townhall");
        }

        [Fact]
        public void ADeprecatedVersionStopsTheSignIn()
        {
            // A temp copy of the server's data whose only version entry matches the app's version
            // and is marked Deprecate.
            string file = Path.Combine(Path.GetTempPath(), "brarelix-title-" + Guid.NewGuid().ToString("N") + ".json");
            JObject server = JObject.Parse(File.ReadAllText(PlayFabServer.DataPath));
            VersionInfo app = GameController.CustomConfig.version;
            try
            {
                server["TitleData"]["versions"] = JArray.FromObject(new[] { new { Status = "Deprecate", SerializedCacheInfos = "", ServerScriptVersion = -1,
                    Bin = new { Major = app.Major, Minor = app.Minor, Build = app.Build } } });
                File.WriteAllText(file, server.ToString());
                // Pointing PlayFabServer.DataPath at the copy makes the next sign-in read it.
                // Finally resets it to null, deletes the file and re-inits the game's title data
                // with the app version.
                PlayFabServer.DataPath = file;

                var data = new PlayerData();
                bool loggedIn = false;
                // The second sign-in meets the deprecated status, so the login callback never runs
                // and neither the player data nor the network controller gets initialized.
                NetworkController network = SignInAgain(data, () => loggedIn = true);
                Assert.Equal("Deprecate", network.TitleData.Current.Status.ToString());
                Assert.False(loggedIn);
                Assert.False(data.IsInit);
                Assert.False(network.IsInitialized);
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
            // Placeable items are the catalog items whose class starts with "Building:", compared
            // as sorted lists of ids.
            Assert.Equal(served.Where(i => i.ItemClass.StartsWith("Building:")).Select(i => i.ItemId).OrderBy(i => i),
                shop.GetAllPlacableCatalogItems().Select(i => i.ItemId).OrderBy(i => i));
            Assert.Equal(100u, shop.GetCatalogItem("bunker").VirtualCurrencyPrices["BF"]);
            Assert.Equal(new[] { "hc_pack_1" }, shop.GetItemsWithClass("IAP").Select(i => i.ItemId));
        }

        [Fact]
        public void APlayerFoundByNameAndAskedBecomesAFriendOnHisAcceptAndIsRemoved()
        {
            GameController game = _game.Game;
            NetworkController network = game.NetworkController;
            string name = Unique("Rival") + "#1";
            string device = Unique("device-");
            string rival = AsOtherDevice(device, () => SetName(name));

            // The rival is found by display name, then its stats by account id, and that id must
            // be the one its sign-in returned.
            UserAccountInfo found = Answer<UserAccountInfo>(done => network.GetAccountInfoByDisplayName(name, done, e => { }));
            StatsFriends stats = Script<StatsFriends>(done => network.FindFriendStats(done, found.PlayFabId));
            Assert.Equal(rival, stats.playerStatistics.Single().PlayFabId);
            Assert.Equal(name, stats.playerStatistics[0].TitleDisplayName);

            // The first request only asks; the rival becomes a friend only after its own device
            // runs addFriend back to this player.
            Assert.False(Script<FriendRequestResult>(done => network.SendAddFriendRequest(done, rival, "hello")).isNowFriend);
            Assert.DoesNotContain(rival, ServerFriends(network));
            AsOtherDevice(device, () => CloudScript("addFriend", new CmdResultAddFriend { FriendPlayFabId = network.PlayFabId }));

            // Once the friendship loads into the static Friends map, removal is sent to the server
            // and mirrored locally. The wait ends when the server list drops the rival.
            game.MainSocialController.LoadGameFriendList();
            Until(() => BaseSocialController.Friends.ContainsKey(rival));
            Assert.Contains(rival, BaseSocialController.Friends.Keys);
            network.SendRemoveFriend(null, rival);
            BaseSocialController.Friends.Remove(rival);
            Until(() => !ServerFriends(network).Contains(rival));
            Assert.DoesNotContain(rival, ServerFriends(network));
        }

        [Fact]
        public void FriendRequestsReceivedAreAcceptedOrRefused()
        {
            GameController game = _game.Game;
            NetworkController network = game.NetworkController;
            var asking = new CmdResultAddFriend { FriendPlayFabId = network.PlayFabId };
            // Two other players ask this one to be a friend through the addFriend cloud script.
            string accepted = AsOtherDevice(Unique("device-"), () => CloudScript("addFriend", asking));
            string refused = AsOtherDevice(Unique("device-"), () => CloudScript("addFriend", asking));

            // Sending a request to a player who already asked completes the friendship at once,
            // while removing the other player's request refuses it.
            Assert.True(Script<FriendRequestResult>(done => network.SendAddFriendRequest(done, accepted, "hello")).isNowFriend);
            network.SendRemoveFriendRequest(null, refused);

            // Neither player is left among the pending friendship requests, and only the accepted
            // one is in the server's friends list. That friendship is removed afterwards.
            Assert.Empty(FriendRequesters(game).Intersect(new[] { accepted, refused }));
            List<string> friends = ServerFriends(network);
            Assert.Contains(accepted, friends);
            Assert.DoesNotContain(refused, friends);
            network.SendRemoveFriend(null, accepted);
            Until(() => !ServerFriends(network).Contains(accepted));
        }

        [Fact]
        public void TheLeaderboardListsThePlayersByRank()
        {
            NetworkController network = _game.Game.NetworkController;
            // Two fresh names with the highest rank values, so they lead the board in that order.
            string first = Unique("Top") + "#1", second = Unique("Top") + "#1";
            AsOtherDevice(Unique("device-"), () => { SetName(second); SetRank(int.MaxValue - 1); });
            AsOtherDevice(Unique("device-"), () => { SetName(first); SetRank(int.MaxValue); });
            int raised = 0;
            Action done = () => raised++;

            // As LeaderBoardView does: the call first, then the subscription to its answer.
            network.GetLeaderBoard("Rank", 2, 0);
            network.OnGetLeaderBoardSuccess += done;
            Until(() => raised == 1);
            // The default GetLeaderBoard call raises the event a second time, and the list it
            // leaves includes this player's own display name.
            Assert.Equal(new[] { first, second }, _game.Game.PlayerData.LeaderBoardList.Select(e => e.DisplayName));
            network.GetLeaderBoard();
            Until(() => raised == 2);
            network.OnGetLeaderBoardSuccess -= done;
            Assert.Equal(2, raised);
            Assert.Contains(Answer<UserAccountInfo>(network.GetAccountInfo).TitleInfo.DisplayName, _game.Game.PlayerData.LeaderBoardList.Select(e => e.DisplayName));
        }

        [Fact]
        public void ATakenDisplayNameNameHashNIsRetriedWithTheNextNumber()
        {
            NetworkController network = _game.Game.NetworkController;
            // The player's current name is saved and set back in finally.
            string mine = Answer<UserAccountInfo>(network.GetAccountInfo).TitleInfo.DisplayName;
            string name = Unique("Ace");
            AsOtherDevice(Unique("device-"), () => SetName(name + "#1"));
            AsOtherDevice(Unique("device-"), () => SetName(name));
            try
            {
                // Name#1 is taken, so the game retries with #2, which becomes the display name.
                // Asking for the bare name, which is also taken, leaves #2 in place.
                network.AddingPlayerNameToData(name + "#1"); Program.Tick(5);
                Assert.Equal(name + "#2", network._namedRequest);
                Assert.Equal(name + "#2", Answer<UserAccountInfo>(network.GetAccountInfo).TitleInfo.DisplayName);
                network.AddingPlayerNameToData(name); Program.Tick(5);
                Assert.Equal(name + "#2", Answer<UserAccountInfo>(network.GetAccountInfo).TitleInfo.DisplayName);
            }
            finally
            {
                network.AddingPlayerNameToData(mine); Program.Tick(5);
            }
        }
    }
}
