// Stand-in for the PlayFab client SDK's PlayFabClientAPI: each call the game makes is carried out at
// once by the in-process server (PlayFabServer) on its account store, and its answer comes through
// the same success or error callback on the next frame (EngineLoop.Tick), never during the call.
// Calls other than logins and title data need a signed-in account.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using Account = PlayFab.PlayFabServer.Account;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        static void Answer<T>(Action<T> pOk, Action<PlayFabError> pError, bool pNeedsLogin, Func<Account, T> pRun)
        {
            T result;
            try
            {
                // A call made before any login reaches the error callback here with
                // NotAuthenticated, unlike the SDK, which throws a PlayFabException at once from
                // the call itself when no player is logged in.
                if (pNeedsLogin && PlayFabServer.Current == null)
                    throw PlayFabServer.Fail(PlayFabErrorCode.NotAuthenticated, "no player signed in");
                result = pRun(PlayFabServer.Current);
                PlayFabServer.Save();
            }
            catch (PlayFabException e)
            {
                if (pError != null) Deliver(() => pError(new PlayFabError { Error = e.Code, ErrorMessage = e.Message }));
                return;
            }
            if (pOk != null) Deliver(() => pOk(result));
        }

        /// <summary>Runs an answer's callback on the next frame: as with the SDK, whose answers come on a later
        /// frame, never during the call.</summary>
        static void Deliver(Action pCallback)
        {
            UnityEngine.EngineLoop.NextFrame(() =>
            {
                try { pCallback(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            });
        }

        static void Login(string pLink, string pId, bool? pCreate, GetPlayerCombinedInfoRequestParams pInfo,
            Action<LoginResult> pOk, Action<PlayFabError> pError)
        {
            Answer(pOk, pError, false, none =>
            {
                bool isNew = PlayFabServer.FindByLink(pLink, pId) == null;
                Account a = PlayFabServer.Login(pLink, pId, pCreate);
                var info = pInfo ?? new GetPlayerCombinedInfoRequestParams();
                return new LoginResult
                {
                    PlayFabId = a.PlayFabId,
                    SessionTicket = a.PlayFabId + "-" + Guid.NewGuid().ToString("N"),
                    NewlyCreated = isNew,
                    InfoResultPayload = new GetPlayerCombinedInfoResultPayload
                    {
                        AccountInfo = info.GetUserAccountInfo ? PlayFabServer.AccountInfo(a) : null,
                        UserData = PlayFabServer.Records(a.UserData, null, k => info.GetUserData),
                        UserReadOnlyData = PlayFabServer.Records(a.ReadOnlyData, null, k => info.GetUserReadOnlyData),
                        TitleData = info.GetTitleData ? PlayFabServer.TitleData() : new Dictionary<string, string>(),
                        PlayerStatistics = info.GetPlayerStatistics ? PlayFabServer.Statistics(a) : new List<StatisticValue>(),
                        UserInventory = info.GetUserInventory ? new List<ItemInstance>(a.Inventory) : new List<ItemInstance>(),
                        UserVirtualCurrency = info.GetUserVirtualCurrency ? new Dictionary<string, int>(a.VirtualCurrency) : new Dictionary<string, int>()
                    }
                };
            });
        }

        #region Login and linking
        /// <summary>
        /// customData is ignored by every call in this stub, unlike the SDK, which hands it back on
        /// the result and the error as CustomData; no title id is checked either, whereas the SDK's
        /// login calls throw when PlayFabSettings.TitleId is not set.
        /// </summary>
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Login("CustomId", request.CustomId, request.CreateAccount, request.InfoRequestParameters, resultCallback, errorCallback);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Login("Facebook", request.AccessToken, request.CreateAccount, request.InfoRequestParameters, resultCallback, errorCallback);
        }

        public static void LoginWithGameCenter(LoginWithGameCenterRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Login("GameCenter", request.PlayerId, request.CreateAccount, request.InfoRequestParameters, resultCallback, errorCallback);
        }

        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Login("Google", request.AccessToken, request.CreateAccount, request.InfoRequestParameters, resultCallback, errorCallback);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => { PlayFabServer.Link("Facebook", request.AccessToken, false); return new LinkFacebookAccountResult(); });
        }

        public static void LinkGameCenterAccount(LinkGameCenterAccountRequest request, Action<LinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => { PlayFabServer.Link("GameCenter", request.GameCenterId, false); return new LinkGameCenterAccountResult(); });
        }

        public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => { PlayFabServer.Link("Google", request.AccessToken, false); return new LinkGoogleAccountResult(); });
        }

        public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => { PlayFabServer.Link("AndroidDevice", request.AndroidDeviceId, request.ForceLink == true); return new LinkAndroidDeviceIDResult(); });
        }

        public static void LinkIOSDeviceID(LinkIOSDeviceIDRequest request, Action<LinkIOSDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => { PlayFabServer.Link("IOSDevice", request.DeviceId, request.ForceLink == true); return new LinkIOSDeviceIDResult(); });
        }

        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => { PlayFabServer.Unlink("Facebook"); return new UnlinkFacebookAccountResult(); });
        }

        public static void UnlinkGameCenterAccount(UnlinkGameCenterAccountRequest request, Action<UnlinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => { PlayFabServer.Unlink("GameCenter"); return new UnlinkGameCenterAccountResult(); });
        }

        public static void UnlinkGoogleAccount(UnlinkGoogleAccountRequest request, Action<UnlinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => { PlayFabServer.Unlink("Google"); return new UnlinkGoogleAccountResult(); });
        }
        #endregion

        #region Platform ids and friends
        static List<string> PlayFabIds(string pLink, List<string> pIds)
        {
            return (pIds ?? new List<string>()).Select(id => { var a = PlayFabServer.FindByLink(pLink, id); return a == null ? null : a.PlayFabId; }).ToList();
        }

        public static void GetPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsRequest request, Action<GetPlayFabIDsFromFacebookIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => new GetPlayFabIDsFromFacebookIDsResult
            {
                Data = PlayFabIds("Facebook", request.FacebookIDs).Select(id => id == null ? null : new FacebookPlayFabIdPair { PlayFabId = id }).ToList()
            });
        }

        public static void GetPlayFabIDsFromGameCenterIDs(GetPlayFabIDsFromGameCenterIDsRequest request, Action<GetPlayFabIDsFromGameCenterIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => new GetPlayFabIDsFromGameCenterIDsResult
            {
                Data = PlayFabIds("GameCenter", request.GameCenterIDs).Select(id => id == null ? null : new GameCenterPlayFabIdPair { PlayFabId = id }).ToList()
            });
        }

        public static void GetPlayFabIDsFromGoogleIDs(GetPlayFabIDsFromGoogleIDsRequest request, Action<GetPlayFabIDsFromGoogleIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => new GetPlayFabIDsFromGoogleIDsResult
            {
                Data = PlayFabIds("Google", request.GoogleIDs).Select(id => id == null ? null : new GooglePlayFabIdPair { PlayFabId = id }).ToList()
            });
        }

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => new GetFriendsListResult
            {
                Friends = a.Friends.Select(PlayFabServer.Find).Where(f => f != null).Select(f => new FriendInfo
                {
                    FriendPlayFabId = f.PlayFabId,
                    FacebookInfo = f.Links.ContainsKey("Facebook") ? new UserFacebookInfo { FacebookId = f.Links["Facebook"] } : null
                }).ToList()
            });
        }
        #endregion

        #region Title data, account, player data and statistics
        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, false, a => new GetTitleDataResult { Data = PlayFabServer.TitleData() });
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
            {
                List<CatalogItem> items;
                // A null CatalogVersion is looked up under the empty key here, unlike the service,
                // which then returns the title's primary catalog.
                if (!PlayFabServer.Data.Catalogs.TryGetValue(request.CatalogVersion ?? "", out items))
                    throw PlayFabServer.Fail(PlayFabErrorCode.InvalidParams, "unknown catalog " + request.CatalogVersion);
                return new GetCatalogItemsResult { Catalog = new List<CatalogItem>(items) };
            });
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
            {
                Account found = !string.IsNullOrEmpty(request.PlayFabId) ? PlayFabServer.Find(request.PlayFabId)
                    : !string.IsNullOrEmpty(request.TitleDisplayName) ? PlayFabServer.Accounts.Find(x => x.DisplayName == request.TitleDisplayName)
                    : a;
                if (found == null) throw PlayFabServer.Fail(PlayFabErrorCode.AccountNotFound, "no such player");
                return new GetAccountInfoResult { AccountInfo = PlayFabServer.AccountInfo(found) };
            });
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
            {
                if (string.IsNullOrEmpty(request.DisplayName)) throw PlayFabServer.Fail(PlayFabErrorCode.InvalidParams, "empty name");
                if (PlayFabServer.Accounts.Exists(x => x != a && x.DisplayName == request.DisplayName))
                    throw PlayFabServer.Fail(PlayFabErrorCode.NameNotAvailable, request.DisplayName + " is taken");
                a.DisplayName = request.DisplayName;
                // The result comes back empty here, unlike the SDK's, which carries the
                // DisplayName that was set.
                return new UpdateUserTitleDisplayNameResult();
            });
        }

        static Account DataOwner(Account pCurrent, string pPlayFabId)
        {
            if (string.IsNullOrEmpty(pPlayFabId)) return pCurrent;
            Account owner = PlayFabServer.Find(pPlayFabId);
            if (owner == null) throw PlayFabServer.Fail(PlayFabErrorCode.AccountNotFound, "no such player");
            return owner;
        }

        /// <summary>Another player's user data shows only its public keys.</summary>
        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
            {
                Account owner = DataOwner(a, request.PlayFabId);
                return new GetUserDataResult { Data = PlayFabServer.Records(owner.UserData, request.Keys, k => owner == a || owner.PublicKeys.Contains(k)) };
            });
        }

        public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
                new GetUserDataResult { Data = PlayFabServer.Records(DataOwner(a, request.PlayFabId).ReadOnlyData, request.Keys, k => true) });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
            {
                foreach (var kv in request.Data ?? new Dictionary<string, string>())
                    PlayFabServer.SetUserData(a, kv.Key, kv.Value, request.Permission ?? UserDataPermission.Private);
                return new UpdateUserDataResult();
            });
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => new GetPlayerStatisticsResult { Statistics = PlayFabServer.Statistics(a) });
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
            {
                foreach (StatisticUpdate update in request.Statistics ?? new List<StatisticUpdate>())
                    a.Statistics[update.StatisticName] = update.Value;
                return new UpdatePlayerStatisticsResult();
            });
        }

        /// <summary>Players holding the statistic, highest value first.</summary>
        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
            {
                var ranked = PlayFabServer.Accounts.Where(x => x.Statistics.ContainsKey(request.StatisticName ?? ""))
                    .OrderByDescending(x => x.Statistics[request.StatisticName]).ToList();
                var board = new List<PlayerLeaderboardEntry>();
                for (int i = request.StartPosition; i < ranked.Count && board.Count < (request.MaxResultsCount ?? 10); i++)
                    board.Add(new PlayerLeaderboardEntry { Position = i, StatValue = ranked[i].Statistics[request.StatisticName], DisplayName = ranked[i].DisplayName });
                return new GetLeaderboardResult { Leaderboard = board };
            });
        }
        #endregion

        #region Currencies and items
        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
            {
                if (request.Amount < 0) throw PlayFabServer.Fail(PlayFabErrorCode.InvalidParams, "negative amount");
                PlayFabServer.ChangeCurrencies(a, new Dictionary<string, int> { { request.VirtualCurrency, request.Amount } });
                // The result comes back empty here and in SubtractUserVirtualCurrency, unlike the
                // SDK's, which carries the currency code, the new Balance and the BalanceChange.
                return new ModifyUserVirtualCurrencyResult();
            });
        }

        public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
            {
                if (request.Amount < 0) throw PlayFabServer.Fail(PlayFabErrorCode.InvalidParams, "negative amount");
                PlayFabServer.ChangeCurrencies(a, new Dictionary<string, int> { { request.VirtualCurrency, -request.Amount } });
                return new ModifyUserVirtualCurrencyResult();
            });
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => new GetUserInventoryResult
            {
                Inventory = new List<ItemInstance>(a.Inventory),
                VirtualCurrency = new Dictionary<string, int>(a.VirtualCurrency)
            });
        }

        /// <summary>Pays the catalog price (it must match) and grants the item; a bundle's currencies are credited.</summary>
        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
            {
                CatalogItem item = PlayFabServer.FindItem(request.ItemId);
                if (item == null) throw PlayFabServer.Fail(PlayFabErrorCode.ItemNotFound, "no item " + request.ItemId);
                uint price;
                if (item.VirtualCurrencyPrices == null || !item.VirtualCurrencyPrices.TryGetValue(request.VirtualCurrency ?? "", out price) || price != request.Price)
                    throw PlayFabServer.Fail(PlayFabErrorCode.WrongPrice, "wrong price for " + request.ItemId);
                var change = new Dictionary<string, int> { { request.VirtualCurrency, -(int)price } };
                if (item.Bundle != null && item.Bundle.BundledVirtualCurrencies != null)
                    foreach (var kv in item.Bundle.BundledVirtualCurrencies)
                        change[kv.Key] = (change.ContainsKey(kv.Key) ? change[kv.Key] : 0) + (int)kv.Value;
                PlayFabServer.ChangeCurrencies(a, change);
                PlayFabServer.Grant(a, item.ItemId);
                // The result lists no Items here, unlike the SDK's PurchaseItemResult, which holds
                // the item instances granted.
                return new PurchaseItemResult();
            });
        }

        public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
            {
                // The request's ConsumeCount is ignored: the whole instance is removed, unlike the
                // service, which takes only that many uses off the item.
                if (a.Inventory.RemoveAll(i => i.ItemInstanceId == request.ItemInstanceId) == 0)
                    throw PlayFabServer.Fail(PlayFabErrorCode.ItemNotFound, "no item instance " + request.ItemInstanceId);
                return new ConsumeItemResult();
            });
        }

        /// <summary>The store is never paid here: every receipt is refused.</summary>
        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer<ValidateGooglePlayPurchaseResult>(resultCallback, errorCallback, true, a =>
            {
                throw PlayFabServer.Fail(PlayFabErrorCode.ReceiptNotPaid, "receipt refused: no purchase was paid");
            });
        }
        #endregion

        #region CloudScript and push
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a => new ExecuteCloudScriptResult
            {
                FunctionResult = CloudScript.Run(a, request.FunctionName, request.FunctionParameter)
            });
        }

        public static void AndroidDevicePushNotificationRegistration(AndroidDevicePushNotificationRegistrationRequest request, Action<AndroidDevicePushNotificationRegistrationResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(resultCallback, errorCallback, true, a =>
            {
                if (string.IsNullOrEmpty(request.DeviceToken)) throw PlayFabServer.Fail(PlayFabErrorCode.InvalidParams, "no device token");
                a.PushToken = request.DeviceToken;
                return new AndroidDevicePushNotificationRegistrationResult();
            });
        }
        #endregion
    }
}
