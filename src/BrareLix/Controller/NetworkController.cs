/*
 * Wraps the PlayFab client API, plus Photon authentication and Unity IAP receipt checks, behind
 * one object that the rest of the game uses for login, account linking, friends, player data, shop
 * and cloud-script commands. Most writes are queued through NetworkCalls with a call type and a
 * priority; reads and login calls go straight to PlayFabClientAPI. Login drives a chain:
 * loginSuccessCallback fills the PlayerData, GetCatalogs loads the shop, the first Hello sets
 * server time and Photon credentials, and OnCloudScriptingAvailable then leads either to
 * NetworkReady or to startNewGameAndSync followed by a sync. Results and errors are reported
 * through the public events, and the last result or error is kept in object-typed properties.
 */
using System;
using System.Collections.Generic;
using BrareLix.Core;
using BrareLix.Error;

using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Purchasing;

using BrareLix.Lang;

using BrareLix.Model;


namespace BrareLix.Controller {
    /// <summary>
    /// Acts as the linker, logger and friend fetcher at once. InitConnexion must run before
    /// LogInWith, because the login success path writes into the PlayerData it stores.
    /// </summary>
    public class NetworkController : InitializationControllerListener, IAccountLinker, IAccountLogger, IFriendFetcher {
        /// <summary>
        /// Alerts when an error comes from PlayFab
        /// </summary>
        public event Action<string> OnErrorReceived
        {
            add { OnErrorReceived_Internal += value; }
            remove { OnErrorReceived_Internal -= value; }
        }
        public event Action OnTitleDataSuccess
        {
            add { OnTitleDataSuccess_Internal += value; }
            remove { OnTitleDataSuccess_Internal -= value; }
        }
        public event Action OnCloudScriptingAvailable
        {
            add { OnCloudScriptingAvailable_Internal += value; }
            remove { OnCloudScriptingAvailable_Internal -= value; }
        }
        public event Action OnGetLeaderBoardSuccess
        {
            add { onGetLeaderBoardSuccess_Internal += value; }
            remove { onGetLeaderBoardSuccess_Internal -= value; }
        }
        public event Action OnLinkSucceed
        {
            add { OnLinkSucceed_Internal += value; }
            remove { OnLinkSucceed_Internal -= value; }
        }

        public event Action OnLinkFailed
        {
            add { OnLinkFailed_Internal += value; }
            remove { OnLinkFailed_Internal -= value; }
        }
        public event Action OnUnlinkSucceed
        {
            add { OnUnlinkSucceed_Internal += value; }
            remove { OnUnlinkSucceed_Internal -= value; }
        }

        public event Action OnUnlinkFailed
        {
            add { OnUnlinkFailed_Internal += value; }
            remove { OnUnlinkFailed_Internal -= value; }
        }
        public event Action OnGameLoginSucceed
        {
            add { OnGameLoginSucceed_Internal += value; }
            remove { OnGameLoginSucceed_Internal -= value; }
        }

        public event Action OnGameLoginFailed
        {
            add { OnGameLoginFailed_Internal += value; }
            remove { OnGameLoginFailed_Internal -= value; }
        }

        public event Action OnFriendsRequestSucceed
        {
            add { OnFriendsRequestSucceed_Internal += value; }
            remove { OnFriendsRequestSucceed_Internal -= value; }
        }

        public event Action OnFriendsRequestFailed
        {
            add { OnFriendsRequestFailed_Internal += value; }
            remove { OnFriendsRequestFailed_Internal -= value; }
        }

        public event Action OnConvertingIdsSucceed
        {
            add { OnConvertingIdsSucceed_Internal += value; }
            remove { OnConvertingIdsSucceed_Internal -= value; }
        }

        public event Action OnConvertingIdsFailed
        {
            add { OnConvertingIdsFailed_Internal += value; }
            remove { OnConvertingIdsFailed_Internal -= value; }
        }

        /// <summary>
        /// Raised after server player data has been applied to PlayerData. During a new-game login,
        /// NetworkReady is attached here so that initialization finishes only after the first sync.
        /// </summary>
        public event Action OnSynch
        {
            add { OnSynch_Internal += value; }
            remove { OnSynch_Internal -= value; }
        }

        #region public variables
        /// <summary>
        /// Queue that receives every NetworkCalls.Add request in this class, each tagged with a
        /// NetworkCallType and a NetworkCallPriority.
        /// </summary>
        public NetworkCalls NetworkCalls { get; private set; }
        /// <summary>
        /// Loaded once in the constructor. Its AppID is used when the Photon peer is set up after
        /// the first Hello.
        /// </summary>
        public ServerSettings PhotonConfig { get; private set; }
        /// <summary>
        /// Set to the PlayFabId on every successful login, so both properties hold the same value.
        /// </summary>
        public string PlateformID { get; private set; }
        public string SessionID { get; private set; }
        /// <summary>
        /// Set to true when PlayFab reports a newly created account, or when the account has no
        /// user data and no read-only data at all. It decides whether login goes on to the
        /// startNewGame script.
        /// </summary>
        public bool IsNewGame { get; private set; }

        /// <summary>
        /// For test purpose
        /// </summary>
        public bool PlayLocal { get; set; }

        /// <summary>
        /// Sent with every login request so that one response carries statistics, title data, user
        /// data, read-only data, account info, inventory and virtual currency. loginSuccessCallback
        /// relies on all of these being present in InfoResultPayload.
        /// </summary>
        public readonly GetPlayerCombinedInfoRequestParams PLAYFAB_INFO_REQUEST_PARAMETER =
            new GetPlayerCombinedInfoRequestParams { GetPlayerStatistics = true,
                                                    GetTitleData = true,
                                                    GetUserData = true,
                                                    GetUserReadOnlyData = true,
                                                    GetUserAccountInfo = true,
                                                    GetUserInventory = true,
                                                    GetUserVirtualCurrency = true};

        public string PlayFabId { get; private set; }

        /// <summary>
        /// Last display name requested by AddingPlayerNameToData. OnErrorNameCallback reads it to
        /// build the next candidate name.
        /// </summary>
        public string _namedRequest { get; private set; }

        /// <summary>
        /// Rebuilt on each login by checkTitleData. It tells whether the client version recorded in
        /// the config may still play.
        /// </summary>
        public BrareLix.Core.TitleData TitleData { get; private set; }

        /// <summary>
        /// Typed as object because it holds whatever the last link or unlink callback received. It
        /// is cleared at the start of each LinkPlateform or UnlinkPlateform call.
        /// </summary>
        public object LinkerError { get; private set; }
        public object LinkerResult { get; private set; }
        public object AccountResult { get; private set; }
        public object AccountError { get; private set; }
        /// <summary>
        /// Holds either a GetFriendsListResult, from LoadFriends, or a List&lt;string&gt; of
        /// PlayFab ids, from ConvertGameIds. Readers must know which request finished before they
        /// cast it.
        /// </summary>
        public object FriendResult { get; private set; }
        public object FriendError { get; private set; }

        #endregion public variables
        #region private variables
        /// <summary>
        /// Target of every server-to-client data copy in this class. It is null until InitConnexion
        /// runs and is null again after Dispose.
        /// </summary>
        private PlayerData _playerData;

        /// <summary>
        /// Backing delegates for the public events. They are private so that only this class can
        /// raise or reset them.
        /// </summary>
        private Action<string> OnErrorReceived_Internal;
        private Action OnTitleDataSuccess_Internal;
        private Action OnCloudScriptingAvailable_Internal;
        private Action onGetLeaderBoardSuccess_Internal;
        private Action OnLinkSucceed_Internal;
        private Action OnLinkFailed_Internal;
        private Action OnUnlinkSucceed_Internal;
        private Action OnUnlinkFailed_Internal;
        private Action OnGameLoginSucceed_Internal;
        private Action OnGameLoginFailed_Internal;
        private Action OnFriendsRequestSucceed_Internal;
        private Action OnFriendsRequestFailed_Internal;
        private Action OnConvertingIdsSucceed_Internal;
        private Action OnConvertingIdsFailed_Internal;
        private Action OnSynch_Internal;

        #endregion private variables

        /// <summary>
        /// Resources.Load returns null when no asset named PhotonServerSettings exists in a
        /// Resources folder. In that case the Photon setup after the first Hello would fail on
        /// PhotonConfig.AppID.
        /// </summary>
        public NetworkController() {
            PhotonConfig = Resources.Load<ServerSettings>("PhotonServerSettings");
            NetworkCalls = new NetworkCalls();
        }

        /// <summary>
        /// Points the PlayFab SDK at the title id from the game config and keeps the PlayerData.
        /// Both must be in place before any login call.
        /// </summary>
        public void InitConnexion(PlayerData pPlayerData) {
            _playerData = pPlayerData;
            PlayFabSettings.TitleId = GameController.CustomConfig.playfabTitleData;

        }

        /// <summary>
        /// Final step of the login chain. Detaching startNewGameAndSync and itself stops a later
        /// OnCloudScriptingAvailable or sync from starting a new game again or re-running this
        /// step.
        /// </summary>
        public void NetworkReady() {
            //Remove this to avoid any nasty double calls
            OnCloudScriptingAvailable -= startNewGameAndSync;
            OnSynch -= NetworkReady;
            // Flag inherited from the base listener. It marks the network layer as ready for the
            // rest of the game.
            IsInitialized = true;
        }

        /// <summary>
        /// Builds a fresh Photon peer over UDP with the PlayFab id as user id, and sets up custom
        /// authentication with that id as the username parameter. It needs PlayFabId, so it only
        /// runs after a successful login.
        /// </summary>
        private void getPhotonAuthenticationToken() {
            PhotonNetwork.networkingPeer = new NetworkingPeer(PlayFabId, ExitGames.Client.Photon.ConnectionProtocol.Udp);
            PhotonNetwork.networkingPeer.SetApp(PhotonConfig.AppID, "1.0");
            AuthenticationValues authValues = new AuthenticationValues(PlayFabId);
            authValues.AuthType = CustomAuthenticationType.Custom;
            authValues.AddAuthParameter("username", PlayFabId);
            PhotonNetwork.AuthValues = authValues;
        }

        /// <summary>
        /// Turns a Unity IAP purchase into a PlayFab Google Play receipt check. pCallback gets the
        /// product id, the price in hundredths and the currency code only when PlayFab accepts the
        /// receipt; a failure goes to OnErrorCallback.
        /// </summary>
        public void ValidatePurchase(PurchaseEventArgs e, ConfigurationBuilder builder, ShopController.IAPValidationDelegate pCallback)
        {
            var product = e.purchasedProduct;
            var metadata = product.metadata;

            var id = product.definition.id;
            var currencyCode = metadata.isoCurrencyCode;
            // Converts the localized price to an integer in hundredths of the currency unit. For
            // example, 4.99 becomes 499.
            var price = (uint)(metadata.localizedPrice * 100);
            var receipt = product.receipt;
            var transactionID = product.transactionID;

            Debug.LogFormat(
                "ValidatePurchaseRequest::\nid: '{0}'\ncurrency code: '{1}'\nprice: '{2}'\nreceipt: '{3}'\ntransactionID: '{4}'",
                id, currencyCode, price, receipt, transactionID);
            // The receipt is JSON whose "Payload" value is itself a JSON string. The inner object
            // must carry both "signature" and "json" keys, or an exception is thrown before
            // anything is sent.
            var payload = MiniJsonExtensions.HashtableFromJson(receipt);
            var payloadContent = MiniJsonExtensions.HashtableFromJson(payload["Payload"] as string);

            if (!payloadContent.ContainsKey("signature"))
            {
                CustomDebug.LogError("[ValidatePurchase] There is no signature key in payloadContent dictionnary.");
                throw new Exception("[ValidatePurchase] There is no signature key in payloadContent dictionnary.");
            }
            string signature = payloadContent["signature"] as string;

            if (!payloadContent.ContainsKey("json"))
            {
                CustomDebug.LogError("[ValidatePurchase] There is no json key in payloadContent dictionnary.");
                throw new Exception("[ValidatePurchase] There is no json key in payloadContent dictionnary.");
            }
            string json = payloadContent["json"] as string;

            // Only the inner "json" part is sent as ReceiptJson, together with its signature and
            // the price in hundredths.
            PlayFabClientAPI.ValidateGooglePlayPurchase(new ValidateGooglePlayPurchaseRequest {
                CurrencyCode = currencyCode,
                PurchasePrice = price,
                ReceiptJson = json,
                Signature = signature
                },
                result => {
                    pCallback?.Invoke(id,price,currencyCode);
                }, 
                OnErrorCallback);
        }

        /// <summary>
        /// Returns true only when title data is available and the current version entry is not
        /// marked Deprecate.
        /// </summary>
        bool checkTitleData(Dictionary<string, string> pResultData) {

            TitleData = new TitleData();

            string rawData;

            // Raw data is applied only when a "versions" key exists. Without it, the new TitleData
            // is initialized empty and its availability depends on TitleData.Init alone.
            if (pResultData.TryGetValue("versions", out rawData)) {
                TitleData.SetFromRawData(pResultData);
            }

            TitleData.Init(GameController.CustomConfig.version);

            // When this returns false, loginSuccessCallback skips all player data setup and the
            // rest of the login chain, but OnTitleDataSuccess is still raised.
            return TitleData.available && TitleData.Current.Status != TitleVersionStatus.Deprecate;
        }

        /// <summary>
        /// Second step of the login chain, reached through GetCatalogs. The shop receives the items
        /// first, and the first Hello is sent only after that.
        /// </summary>
        private void OnCatalogsReceived(List<CatalogItem> pItems) {

            Singleton<GameController>.Instance.ShopController.OnCatalogsReceived(pItems);

            Hello(onFirstHelloDone);
        }

        /// <summary>
        /// Handles the first Hello answer. It sets server time, then sets up Photon credentials,
        /// then raises OnCloudScriptingAvailable so that NetworkReady or startNewGameAndSync runs
        /// last.
        /// </summary>
        private void onFirstHelloDone(object result) {

            Debug.Log("1st Hello ok");

            //Retrieve hello world
            CmdResultHelloWorld answerHelloWorld = new CmdResultHelloWorld();
            JsonUtility.FromJsonOverwrite(result.ToString(), answerHelloWorld);

            DateTime epoch = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
            // The server timestamp is in milliseconds since the Unix epoch, in UTC. For example,
            // 86,400,000 gives a point exactly one day after the epoch.
            DateTime date = epoch + TimeSpan.FromMilliseconds(answerHelloWorld.timestamp);

            TimeProvider.SetServerTime(date);

            getPhotonAuthenticationToken();

            if (OnCloudScriptingAvailable_Internal != null) {
                OnCloudScriptingAvailable_Internal();
            }
        }

        /// <summary>
        /// Queued at Critical priority. pCallback receives the raw script answer.
        /// </summary>
        public void StartNewGame(NetworkRunScriptDelegate pCallback) {
            ExecuteCloudScriptRequest req = new ExecuteCloudScriptRequest {
                FunctionName = "startNewGame"
            };
            NetworkCalls.Add(NetworkCallType.ScriptCall, req, pCallback, NetworkCallPriority.Critical);
        }

        /// <summary>
        /// Requests each listed catalog version and merges all items into one list.
        /// pOnCatalogReceived fires once, after the last catalog arrives. Any failure goes to
        /// OnErrorCallback, and the delegate is then never called.
        /// </summary>
        public void GetCatalogs(ShopController.CatalogDelegate pOnCatalogReceived) {

            string[] catalogsToDownload = { "Common" };

            // The lambda captures this local. Each reply writes the returned count back into it,
            // so the count is shared across all replies.
            int numOfRemainingCatalog = catalogsToDownload.Length;
            List<CatalogItem> loadedItems = new List<CatalogItem>();

            for (int i = 0; i < catalogsToDownload.Length; i++) {

                GetCatalogItemsRequest request = new GetCatalogItemsRequest {
                    CatalogVersion = catalogsToDownload[i]
                };

                PlayFabClientAPI.GetCatalogItems(
                    request, 
                    (GetCatalogItemsResult result) =>
                        numOfRemainingCatalog = lockOnCatalogReceived(pOnCatalogReceived, result, numOfRemainingCatalog, loadedItems),
                    OnErrorCallback);
            }
        }

        /// <summary>
        /// Decrements the pending-catalog count, adds the reply's items to the shared list, and
        /// reports the list when the count reaches zero. With the single "Common" catalog, the
        /// count goes from 1 to 0 on the first reply.
        /// </summary>
        private static int lockOnCatalogReceived(ShopController.CatalogDelegate pOnCatalogReceived, 
            GetCatalogItemsResult result, int numOfRemainingCatalog, List<CatalogItem> loadedItems) {

            numOfRemainingCatalog--;

            loadedItems.AddRange(result.Catalog);

            if (numOfRemainingCatalog == 0) {
                pOnCatalogReceived(loadedItems);
            }

            return numOfRemainingCatalog;
        }

        /// <summary>
        /// Cheat path that is active only in god mode. pAmountToAdd is signed: -50 queues a
        /// subtraction of 50, 30 queues an addition of 30, and 0 sends nothing.
        /// </summary>
        public void SetVirtualCurrency(string pResourceCode, int pAmountToAdd) {

            if (!PlayerData.IsGodMode) {
                return;
            }

            Action nCallback = onVirtualCurrencySetByCheat;

            if (pAmountToAdd < 0) {
                SubtractUserVirtualCurrencyRequest nRequest = new SubtractUserVirtualCurrencyRequest {
                    Amount = -pAmountToAdd,
                    VirtualCurrency = pResourceCode,
                };

                NetworkCalls.Add(NetworkCallType.PayCurrency, nRequest, nCallback, NetworkCallPriority.Normal);

            } else if (pAmountToAdd > 0) {

                AddUserVirtualCurrencyRequest nRequest = new AddUserVirtualCurrencyRequest {
                    Amount = pAmountToAdd,
                    VirtualCurrency = pResourceCode,
                };

                NetworkCalls.Add(NetworkCallType.RewardCurrency, nRequest, nCallback, NetworkCallPriority.Normal);
            }

        }

        /// <summary>
        /// Lets listeners on PlayerData refresh after a cheat change to currency.
        /// </summary>
        private void onVirtualCurrencySetByCheat() {
            Singleton<GameController>.Instance.PlayerData.InvokeOnVirtualCurrencyChanged();
        }

        /// <summary>
        /// Queued at Critical priority with no request and no callback. The sync call type itself
        /// determines what is fetched.
        /// </summary>
        public void Sync() {
            NetworkCalls.Add(NetworkCallType.Sync, null, null, NetworkCallPriority.Critical);
        }

        /// <summary>
        /// Copies user data, stats, inventory and virtual currency from a sync answer into
        /// PlayerData before raising OnSynch, so listeners see the new values.
        /// </summary>
        private void onSyncDone(CmdResultSync pSyncResult) {

            _playerData.SetData(pSyncResult.UserData);
            _playerData.PlayerStats.SetData(pSyncResult.Stats);
            _playerData.SetInventoryData(pSyncResult.Inventory);
            _playerData.SetVirtualCurrencyData(pSyncResult.VirtualCurrency);

            if (OnSynch_Internal != null) {
                OnSynch_Internal();
            }
        }

        /// <summary>
        /// Unlike onSyncDone, this applies only user data and stats. Inventory and currency are
        /// left as they were before OnSynch fires.
        /// </summary>
        public void OnSynchInternalInvoke(CmdResultSync pResult) {
            _playerData.SetData(pResult.UserData);
            var nStatsData = pResult.Stats;
            _playerData.PlayerStats.SetData(nStatsData);

            if (OnSynch_Internal != null)
            {
                OnSynch_Internal();
            }
        }

        /// <summary>
        /// Queues one ConsumeItem call per item instance, each consuming a single unit.
        /// </summary>
        public void ConsumeBuilding(List<ItemInstance> items) {

            foreach (var item in items) {

                var request = new ConsumeItemRequest {
                    ItemInstanceId = item.ItemInstanceId,
                    ConsumeCount = 1
                };

                NetworkCalls.Add(NetworkCallType.ConsumeItem, request, null, NetworkCallPriority.Normal);
            }
        }

        /// <summary>
        /// Shared PlayFab error handler. An authentication error reloads the game and raises no
        /// event. Any other error is logged and passed as a localized message to OnErrorReceived. A
        /// null error produces the generic unknown-error text.
        /// </summary>
        public void OnErrorCallback(PlayFabError error) {

            if (error != null) {

                if (error.Error == PlayFabErrorCode.NotAuthenticated)
                {
                    GameController.Reload();
                    return;
                }

                // ToLocalized returns the key itself when no translation exists. That is why the
                // result is compared with the key to pick the built-in English fallback.
                string errorMsg = "$server_error_info";
                errorMsg = errorMsg.ToLocalized();

                if (errorMsg == "$server_error_info") {
                    errorMsg = "Server returns following error:\n{0}\nPress ok to restart game";
                } else {
                    // Translated strings hold a backslash followed by n as two literal characters.
                    // These are turned into real line breaks.
                    errorMsg = errorMsg.Replace("\\n", "\n");
                }

                Debug.LogErrorFormat("[{0}] {1}", error.Error, error.ErrorMessage);

                if (OnErrorReceived_Internal != null) {
                    // The message template gets the error code name in place of {0}.
                    OnErrorReceived_Internal(string.Format(errorMsg, error.Error.ToString()));
                }
            } else {
                var errorMsg = "$server_error_unknown".ToLocalized();

                if (errorMsg == "$server_error_unknown") {
                    errorMsg = "Something wrong happened";
                }
                if (OnErrorReceived_Internal != null) {
                    OnErrorReceived_Internal(errorMsg);
                }
            }
        }

        /// <summary>
        /// Used only for display name updates. When a name such as "Captain#3" is rejected, it
        /// retries with "Captain#4", and it keeps retrying while names are rejected. A name without
        /// a numeric part after '#' stops silently, with no event.
        /// </summary>
        private void OnErrorNameCallback(PlayFabError error) {

            if (error != null) {
                var s = _namedRequest.Split('#');

                int newI;
                if (s.Length > 1 && int.TryParse(s[1], out newI)) {
                    AddingPlayerNameToData(s[0] + "#" + (newI + 1));
                }
            } else {
                // Reached only when error is null, which makes OnErrorCallback report the generic
                // unknown error.
                OnErrorCallback(error);
            }
        }

        #region Remote Command

        /// <summary>
        /// Callback for cloud script commands. It receives the raw server answer, which handlers
        /// here turn into a string and parse with JsonUtility.
        /// </summary>
        public delegate void NetworkRunScriptDelegate(object pServerAnswer);

        /// <summary>
        /// General entry point for cloud script functions. pParams is sent as the function
        /// parameter, and the call is queued at the given priority, Normal by default.
        /// </summary>
        public void RunCommand(string pActionId, 
            NetworkRunScriptDelegate pCallback = null, object pParams = null, NetworkCallPriority pPriority = NetworkCallPriority.Normal) {

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
                FunctionName = pActionId,
                FunctionParameter = pParams
            };

            NetworkCalls.Add(NetworkCallType.ScriptCall, request, pCallback, pPriority);
        }

        /// <summary>
        /// Calls the helloWorld script. Its answer carries the server timestamp read by
        /// onFirstHelloDone and SyncTimeProvider.
        /// </summary>
        public void Hello(NetworkRunScriptDelegate pCallback) {

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
                FunctionName = "helloWorld"
            };

            NetworkCalls.Add(NetworkCallType.ScriptCall, request, pCallback, NetworkCallPriority.Normal);
        }
   
        #region FriendController

        //////////////////FRIEND CONTROL

        public void FindFriendStats(NetworkRunScriptDelegate pCallback,string pPlayersId) {

            // pPlayersId goes into a single PlayFabId field of the parameter object.
            var statRequest = new CmdResultStat {
                PlayFabId = pPlayersId,
            };

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
                FunctionName = "getFriendsStatistics",
                FunctionParameter = statRequest
            };

            NetworkCalls.Add(NetworkCallType.ScriptCall, request, pCallback, NetworkCallPriority.Normal);
        }

        /// <summary>
        /// pFriendId MUST be the PlayFabId !
        /// </summary>
        /// <param name="pCallback"></param>
        /// <param name="pFriendId"></param>
        /// <param name="pNotificationMessage"></param>
        public void SendAddFriendRequest(NetworkRunScriptDelegate pCallback, string pFriendId, string pNotificationMessage) {

            // The add, remove-request and remove-friend scripts all use CmdResultAddFriend as
            // their parameter. Only the add call fills NotificationMessage.
            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
                FunctionName = "addFriend",
                FunctionParameter = new CmdResultAddFriend {
                    NotificationMessage = pNotificationMessage,
                    FriendPlayFabId = pFriendId
                }
            };

            NetworkCalls.Add(NetworkCallType.ScriptCall, request, pCallback, NetworkCallPriority.Normal);
        }

        /// <summary>
        /// Sends only the friend's PlayFab id to the removeFriendRequest script.
        /// </summary>
        public void SendRemoveFriendRequest(NetworkRunScriptDelegate pCallback, string pFriendId) {

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
                FunctionName = "removeFriendRequest",
                FunctionParameter = new CmdResultAddFriend {
                    FriendPlayFabId = pFriendId
                }
            };

            NetworkCalls.Add(NetworkCallType.ScriptCall, request, pCallback, NetworkCallPriority.Normal);
        }

        /// <summary>
        /// Sends only the friend's PlayFab id to the removeFriend script.
        /// </summary>
        public void SendRemoveFriend(NetworkRunScriptDelegate pCallback, string pFriendId) {

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
                FunctionName = "removeFriend",
                FunctionParameter = new CmdResultAddFriend {
                    FriendPlayFabId = pFriendId
                }
            };

            NetworkCalls.Add(NetworkCallType.ScriptCall, request, pCallback, NetworkCallPriority.Normal);
        }

        /// <summary>
        /// The friend id and message travel as the two items of a Tuple.
        /// </summary>
        public void SendFightRequest(NetworkRunScriptDelegate pCallback, string pFriendId, string pMessage) {

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
                FunctionName = "sendFightRequest",
                FunctionParameter = new Tuple<string, string> (pFriendId, pMessage)
            };

            NetworkCalls.Add(NetworkCallType.ScriptCall, request, pCallback, NetworkCallPriority.Normal);
        }

        /// <summary>
        /// Sends no parameters. The notifications come back through pCallback as the raw script
        /// answer.
        /// </summary>
        public void GetNotifications(NetworkRunScriptDelegate pCallback) {

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
                FunctionName = "getNotifications",
            };

            NetworkCalls.Add(NetworkCallType.ScriptCall, request, pCallback, NetworkCallPriority.Normal);
        }

        #endregion FriendController

        #endregion Remote Command

        #region User Data

        /// <summary>
        /// Reads the current player's writable data and then the read-only data, and merges both
        /// into one dictionary. pKeys limits the keys; null asks for all of them. The callback runs
        /// only after both reads succeed. A failure in either read goes to OnErrorCallback.
        /// </summary>
        public void GetUserData(Action<Dictionary<string, UserDataRecord>> pOnUserDataLoaded, List<string> pKeys = null) {

            var allData = new Dictionary<string, UserDataRecord>();
            var infoRequest = new GetUserDataRequest {
                Keys = pKeys
            };

            PlayFabClientAPI.GetUserData(infoRequest, (writeResult) => {

                foreach (var res in writeResult.Data) {
                    allData.Add(res.Key, res.Value);
                }

                // Second, pull the read only account
                var readOnlyrequest = new GetUserDataRequest {
                    Keys = pKeys
                };
                PlayFabClientAPI.GetUserReadOnlyData(readOnlyrequest, (readResult) => {

                    foreach (var res in readResult.Data) {
                        // Dictionary.Add throws when a key already exists, so a key present in
                        // both the writable and the read-only data would end the merge with an
                        // exception.
                        allData.Add(res.Key, res.Value);
                    }

                    pOnUserDataLoaded(allData);

                }, OnErrorCallback);
            }, OnErrorCallback);
        }

        /// <summary>
        /// ForceLink is true, so an existing link of this device id is replaced. No error handler
        /// is passed, so pCallback runs only on success.
        /// </summary>
        public void LinkAndroidDevice(string pDeviceID, Action pCallback) {

            var request = new LinkAndroidDeviceIDRequest {
                AndroidDeviceId = pDeviceID,
                ForceLink = true
            };

            PlayFabClientAPI.LinkAndroidDeviceID(request, (result) => {
                pCallback();
            }, null);
        }

        /// <summary>
        /// Same as LinkAndroidDevice but for an iOS device id, again with a forced link and a
        /// callback that runs only on success.
        /// </summary>
        public void LinkIOSDevice(string pDeviceID, Action pCallback) {

            var request = new LinkIOSDeviceIDRequest {
                DeviceId = pDeviceID,
                ForceLink = true
            };

            PlayFabClientAPI.LinkIOSDeviceID(request, (result) => {
                pCallback();
            }, null);
        }

        /// <summary>
        /// Same two-step merge as the other GetUserData, but for the player given by pPlayfabID.
        /// </summary>
        public void GetUserData(string pPlayfabID, Action<Dictionary<string, UserDataRecord>> pOnUserDataLoaded, List<string> pKeys = null) {

            var allData = new Dictionary<string, UserDataRecord>();
            var infoRequest = new GetUserDataRequest {
                PlayFabId = pPlayfabID,
                Keys = pKeys
            };

            PlayFabClientAPI.GetUserData(infoRequest, (writeResult) => {

                foreach (var res in writeResult.Data) {
                    allData.Add(res.Key, res.Value);
                }

                // Second, pull the read only account
                var readOnlyrequest = new GetUserDataRequest {
                    PlayFabId = pPlayfabID,
                    Keys = pKeys
                };
                PlayFabClientAPI.GetUserReadOnlyData(readOnlyrequest, (readResult) => {

                    foreach (var res in readResult.Data) {
                        allData.Add(res.Key, res.Value);
                    }

                    pOnUserDataLoaded(allData);
                }, OnErrorCallback);

            }, OnErrorCallback);
        }

        /// <summary>
        /// An empty request asks for the logged-in player's own account info.
        /// </summary>
        public void GetAccountInfo(Action<UserAccountInfo> pOnAccountInfoLoaded) {

            PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest {

            }, (res) => {
                pOnAccountInfoLoaded(res.AccountInfo);
            }, OnErrorCallback);
        }

        /// <summary>
        /// Fetches another player's account info by PlayFab id.
        /// </summary>
        public void GetAccountInfo(string pPlayfabID, Action<UserAccountInfo> pOnAccountInfoLoaded) {

            PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest {
                PlayFabId = pPlayfabID
            }, (res) => {
                pOnAccountInfoLoaded(res.AccountInfo);
            }, OnErrorCallback);
        }

        /// <summary>
        /// Takes the caller's error handler instead of OnErrorCallback. An unknown display name can
        /// then be handled locally, without the global error event or a reload.
        /// </summary>
        public void GetAccountInfoByDisplayName(string pDisplayName, Action<UserAccountInfo> pOnAccountInfoLoaded, Action<PlayFabError> pErrorCallback) {

            PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest {
                TitleDisplayName = pDisplayName
            }, (res) => {
                pOnAccountInfoLoaded(res.AccountInfo);
            }, pErrorCallback);
        }

        /// <summary>
        /// By default fetches 50 entries of the "Rank" statistic, starting at position 0.
        /// </summary>
        public void GetLeaderBoard(string pName = "Rank", int pNumber = 50, int pPosition = 0) {

            GetLeaderboardRequest nRequest = new GetLeaderboardRequest {
                MaxResultsCount = pNumber,
                StartPosition = pPosition,
                StatisticName = pName
            };

            PlayFabClientAPI.GetLeaderboard(nRequest,
                OnGetLeaderBoardSuccess_Callback, OnErrorCallback);
        }

        /// <summary>
        /// Stores the entries on PlayerData before raising the event, so listeners read
        /// LeaderBoardList.
        /// </summary>
        public void OnGetLeaderBoardSuccess_Callback(GetLeaderboardResult pResult) {

            _playerData.LeaderBoardList = pResult.Leaderboard;
            if (onGetLeaderBoardSuccess_Internal != null) {
                onGetLeaderBoardSuccess_Internal();
            }
        }

        /// <summary>
        /// Stores the name for OnErrorNameCallback before sending. Success needs no handling, so
        /// the success callback is null.
        /// </summary>
        public void AddingPlayerNameToData(string pPlayerName) {

            var request = new UpdateUserTitleDisplayNameRequest();
            request.DisplayName = pPlayerName;

            _namedRequest = pPlayerName;
            PlayFabClientAPI.UpdateUserTitleDisplayName(request, null, OnErrorNameCallback);
        }

        /// <summary>
        /// Both fight data blobs are saved as public user data under separate keys, each serialized
        /// with JsonUtility.
        /// </summary>
        public void UpdateFightEntityData() {

            UpdateDataPlayer("missile_data", JsonUtility.ToJson(_playerData.MissileData), true, NetworkCallPriority.Normal);
            UpdateDataPlayer("power_data", JsonUtility.ToJson(_playerData.PowerData), true, NetworkCallPriority.Normal);
        }

        public void UpdateBonuses() {
            UpdateDataPlayer("Bonuses", JsonUtility.ToJson(_playerData.Bonuses), true, NetworkCallPriority.Normal);
        }

        /// <summary>
        /// Queues a one-key user data write. pIsPublic picks Public or Private permission for that
        /// key.
        /// </summary>
        public void UpdateDataPlayer(string pName, string pValue, bool pIsPublic, NetworkCallPriority pPriority = NetworkCallPriority.Normal) {

            var request = new UpdateUserDataRequest();

            request.Data = new Dictionary<string, string>();
            request.Data.Add(pName, pValue);
            request.Permission = pIsPublic ? UserDataPermission.Public : UserDataPermission.Private;

            NetworkCalls.Add(NetworkCallType.UserData, request, null, pPriority);
        }

        /// <summary>
        /// Sends the whole dictionary as one request, and every key gets the same permission.
        /// </summary>
        public void UpdateDataPlayer(Dictionary<string, string> pData, bool pIsPublic, NetworkCallPriority pPriority = NetworkCallPriority.Normal) {

            var request = new UpdateUserDataRequest();

            request.Data = pData;
            request.Permission = pIsPublic ? UserDataPermission.Public : UserDataPermission.Private;

            NetworkCalls.Add(NetworkCallType.UserData, request, null, pPriority);
        }

        /// <summary>
        /// Queues an update of a single statistic to pValue.
        /// </summary>
        public void UpdateUserStatistics(string pKey, int pValue) {

            var request = new UpdatePlayerStatisticsRequest();
            request.Statistics = new List<StatisticUpdate>();
            request.Statistics.Add(new StatisticUpdate {
                StatisticName = pKey,
                Value = pValue
            });

            NetworkCalls.Add(NetworkCallType.PlayerStats, request, null, NetworkCallPriority.Normal);
        }

        /// <summary>
        /// Sends every statistic that PlayerStats converts into an update list.
        /// </summary>
        public void UpdateUserStatistics() {
            UpdateUserStatistics(_playerData.PlayerStats.ConvertToUpdateList());
        }

        public void UpdateUserStatistics(List<StatisticUpdate> pStat) {

            var request = new UpdatePlayerStatisticsRequest();

            request.Statistics = pStat;
            NetworkCalls.Add(NetworkCallType.PlayerStats, request, null, NetworkCallPriority.Normal);
        }

        /// <summary>
        /// Calls PlayFab directly instead of queueing. Errors go to OnErrorCallback.
        /// </summary>
        public void GetPlayerInventory(Action<GetUserInventoryResult> pCallback) {

            PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest {

            }, pCallback, OnErrorCallback);
        }

        /// <summary>
        /// Also a direct call. The caller's callback receives the full statistics result.
        /// </summary>
        public void GetPlayerStatistics(Action<GetPlayerStatisticsResult> pCallback) {

            PlayFabClientAPI.GetPlayerStatistics(new GetPlayerStatisticsRequest {

            }, pCallback, OnErrorCallback);
        }
        #endregion

        #region BuildingAction

        public void BuyBuilding(ShopItem pShopItem) {

            // The price is looked up in the catalog item's prices under the chosen currency code.
            // An item with no price in that currency makes the dictionary lookup throw before
            // anything is queued.
            var request = new PurchaseItemRequest() {
                Price = (int)pShopItem.catalogItem.VirtualCurrencyPrices[pShopItem.currencyToUse],
                VirtualCurrency = pShopItem.currencyToUse,
                ItemId = pShopItem.catalogItem.ItemId,
            };

            NetworkCalls.Add(NetworkCallType.PurchaseAndConsumeItem, request, null, NetworkCallPriority.Normal);
        }

        #endregion BuildingAction

        /// <summary>
        /// Passes the parameters to the changeStateEntity script without a callback.
        /// </summary>
        public void ChangeStateEntity(CmdParamDoActionOnEntity pCmdParams) {

            RunCommand("changeStateEntity", null, pCmdParams);
        }

        /// <summary>
        /// Direct title data read. Errors go to OnErrorCallback.
        /// </summary>
        public void GetTitleData(Action<GetTitleDataResult> pCallback) {
            PlayFabClientAPI.GetTitleData(new GetTitleDataRequest {

            }, pCallback, OnErrorCallback);
        }

        #region WarshipEvent
        /// <summary>
        /// Chooses the cloud script by map type: City, Defense, Mine, Manta or Whale. Any other map
        /// type sends nothing.
        /// </summary>
        public void AddEntityBuilding(PlayerEntity pNewEntity, MapType targetedMap) {

            if (targetedMap == MapType.City) {

                RunCommand("addCityBuilding", onAddEntityResult, pNewEntity);

            } else if (targetedMap == MapType.Defense) {

                RunCommand("addDefBuilding", onAddEntityResult, pNewEntity);

            } else if (targetedMap == MapType.Mine) {

                RunCommand("addMineBuilding", onAddEntityResult, pNewEntity);

            } else if (targetedMap == MapType.Manta) {

                RunCommand("addMantaBuilding", onAddEntityResult, pNewEntity);

            } else if (targetedMap == MapType.Whale) {

                RunCommand("addWhaleBuilding", onAddEntityResult, pNewEntity);

            }
        }

        /// <summary>
        /// Uses the same map-type mapping as AddEntityBuilding, but sends only the entity id. Each
        /// answer is checked by onRemoveEntityResult.
        /// </summary>
        public void RemoveEntity(PlayerEntity pEntity, MapType mapType) {

            if (mapType == MapType.City) {

                RunCommand("removeCityBuilding", onRemoveEntityResult, new CmdParamRemoveEntity {
                    id = pEntity.id
                });

            } else if (mapType == MapType.Defense) {

                RunCommand("removeDefBuilding", onRemoveEntityResult, new CmdParamRemoveEntity {
                    id = pEntity.id
                });

            } else if (mapType == MapType.Mine) {

                RunCommand("removeMineBuilding", onRemoveEntityResult, new CmdParamRemoveEntity {
                    id = pEntity.id
                });

            } else if (mapType == MapType.Manta) {

                RunCommand("removeMantaBuilding", onRemoveEntityResult, new CmdParamRemoveEntity {
                    id = pEntity.id
                });

            } else if (mapType == MapType.Whale) {

                RunCommand("removeWhaleBuilding", onRemoveEntityResult, new CmdParamRemoveEntity {
                    id = pEntity.id
                });
            }
        }

        private void onRemoveEntityResult(object pAnswer) {
            var result = new CmdResultRemoveEntity();
            JsonUtility.FromJsonOverwrite(pAnswer.ToString(), result);

            Debug.Log("remove entity checked: " + result.hasBeenRemoved);
            // A removal the server did not confirm is reported as the generic unknown error,
            // through OnErrorCallback with null.
            if (!result.hasBeenRemoved) {
                OnErrorCallback(null);
            }
        }

        /// <summary>
        /// Null answers are ignored. Other answers are parsed into CmdResultAddEntity.
        /// </summary>
        private void onAddEntityResult(object pAnswer) {

            if (pAnswer != null) {

                var lCmdResultWorking = new CmdResultAddEntity();
                JsonUtility.FromJsonOverwrite(pAnswer.ToString(), lCmdResultWorking);
            }
        }

        /// <summary>
        /// Sends the entity id, the new coordinates and the map type as an int to the moveEntity
        /// script.
        /// </summary>
        public void MoveEntity(PlayerEntity pNewEntity, int2 pNewCoordonates, MapType pMapType) {
  
            string lStrCmd = "moveEntity";

            CmdParamMoveEntity lCmdParameters = new CmdParamMoveEntity();

            lCmdParameters.coordonates = pNewCoordonates;
            lCmdParameters.id = pNewEntity.id;
            lCmdParameters.mapType = (int)pMapType;

            RunCommand(lStrCmd, null, lCmdParameters);
        }
        #endregion WarshipEvent

        #region Costs & Rewards

        /// <summary>
        /// De-Crédit (pour acheter des items, que ce soit du loot ou autre
        /// </summary>
        /// <param name="pCosts"></param>
        public void PayCosts(List<CostAndReward> pCosts) {

            // Skipped when no PlayerData is set or in god mode. Each currency cost above zero
            // queues its own subtraction.
            if (_playerData == null) {
                return;
            }

            if (PlayerData.IsGodMode) {
                return;
            }

            bool needUpdateXP = false;

            // Experience costs only set a flag. After the loop, the local XP value in PlayerStats
            // is sent once, so the caller must update XP locally first.
            foreach (CostAndReward cost in pCosts) {

                if (cost.IsCurrency()) {

                    if (cost.amount > 0) {

                        var request = new SubtractUserVirtualCurrencyRequest {
                            Amount = cost.amount,
                            VirtualCurrency = CostAndReward.GetVirtualCurrencyCode(cost),
                        };
                        NetworkCalls.Add(NetworkCallType.PayCurrency, request, null, NetworkCallPriority.Normal);
                    }


                } else if (cost.type == CostAndRewardType.Experience) {

                    needUpdateXP = true;
                } else {
                    // Any type other than currency or experience throws here. Subtractions for
                    // earlier entries in the list have already been queued by then.
                    throw new NotImplementedException();
                }
            }


            if (needUpdateXP) {
                UpdateUserStatistics("Xp", _playerData.PlayerStats.XP);
            }
        }

        /// <summary>
        /// /!\ Currency is not instant: use _playerData.Resources[pCrystalType] += XXX locally to optimize
        /// 
        /// Crédit (pour vente d'item...)
        /// </summary>
        /// <param name="rewardsToCollect"></param>
        public void CreditRewards(List<CostAndReward> rewardsToCollect) {

            // Mirrors PayCosts, but adds currency. Types other than currency and experience are
            // ignored instead of throwing.
            if (_playerData == null) {
                return;
            }

            if (PlayerData.IsGodMode) {
                return;
            }

            bool needUpdateXP = false;

            foreach (var cost in rewardsToCollect) {
                if (cost.IsCurrency()) {

                    if (cost.amount > 0) {
                        var request = new AddUserVirtualCurrencyRequest {
                            Amount = cost.amount,
                            VirtualCurrency = CostAndReward.GetVirtualCurrencyCode(cost),
                        };

                        NetworkCalls.Add(NetworkCallType.RewardCurrency, request, null, NetworkCallPriority.Normal);
                    }


                } else if (cost.type == CostAndRewardType.Experience) {

                    needUpdateXP = true;
                }
            }


            // As in PayCosts, XP is taken from the local PlayerStats, not from the reward amounts.
            if (needUpdateXP) {
                UpdateUserStatistics("Xp", _playerData.PlayerStats.XP);
            }
        }

        #endregion

        #region CONTROL MISSION

        /// <summary>
        /// pMissionStatus si le contenu des missions
        /// pMissionUpdate est les missions abandonnés dans la petite tranche horaire ou les nouvelles payables autrement pourraient être ajoutés
        /// </summary>
        /// <param name="pMissionStatus"></param>
        /// <param name="pMissionUpdate"></param>
        public void UpdateMissions(bool pMissionStatus = true, bool pMissionUpdate = true) {

            // Collects the selected mission fields into one private user data write. If both flags
            // are false, nothing is sent.
            var request = new Dictionary<string, string>();

            if (pMissionStatus) {
                request.Add("MissionStatus", _playerData.MissionsInProgress.Serialize());
            }

            if (pMissionUpdate) {
                // Stored as "created,cancelled". For example, DayCreatQuest 2 and DayCancelQuest 1
                // give "2,1".
                request.Add("MissionUpdate", _playerData.DayCreatQuest.ToString() + "," + _playerData.DayCancelQuest.ToString());
            }

            if (request.Count > 0) {
                // Sent through the NetworkController held by the GameController singleton, at
                // Normal priority.
                Singleton<GameController>.Instance.NetworkController.UpdateDataPlayer(request, false);
            }

        }

        #endregion

        /// <summary>
        /// Drops the PlayerData and every event subscriber, then lets the base class clean up.
        /// </summary>
        public override void Dispose() {
            _playerData = null;

            OnCloudScriptingAvailable_Internal = null;
            OnErrorReceived_Internal = null;
            OnTitleDataSuccess_Internal = null;
            onGetLeaderBoardSuccess_Internal = null;
            OnSynch_Internal = null;
            OnLinkSucceed_Internal = null;
            OnLinkFailed_Internal = null;
            OnUnlinkSucceed_Internal = null;
            OnUnlinkFailed_Internal = null;
            OnGameLoginSucceed_Internal = null;
            OnGameLoginFailed_Internal = null;
            OnFriendsRequestSucceed_Internal = null;
            OnFriendsRequestFailed_Internal = null;
            OnConvertingIdsSucceed_Internal = null;
            OnConvertingIdsFailed_Internal = null;

            base.Dispose();
        }

        #region World battle

        /// <summary>
        /// Sends a Hello and sets server time from its timestamp, in the same way as
        /// onFirstHelloDone. It clears TimeProvider.IsSynchingTime only once the answer has been
        /// applied.
        /// </summary>
        public void SyncTimeProvider() {
            Hello((object result) => {
                CmdResultHelloWorld answerHelloWorld = new CmdResultHelloWorld();
                JsonUtility.FromJsonOverwrite(result.ToString(), answerHelloWorld);

                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime date = epoch + TimeSpan.FromMilliseconds(answerHelloWorld.timestamp);

                TimeProvider.SetServerTime(date);

                TimeProvider.IsSynchingTime = false;
            });
        }

        #endregion

        #region LoginAndLink
        /// <summary>
        /// pPlateform must be "facebook", "ios" or "google". For iOS, pAccessToken is used as the
        /// Game Center id. Any other value sends nothing and raises no event.
        /// </summary>
        public void LinkPlateform(string pPlateform, string pAccessToken = null) {
            // Both properties are cleared first, so a reader after the event does not see an error
            // left over from an earlier attempt.
            LinkerError = null;
            LinkerResult = null;

            switch (pPlateform) {
                case "facebook":

                    PlayFabClientAPI.LinkFacebookAccount(new LinkFacebookAccountRequest {
                        AccessToken = pAccessToken,
                    }, (result) => {                        
                            if(OnLinkSucceed_Internal != null) {
                                OnLinkSucceed_Internal();
                            }
                        }, linkFailedCallback, null);

                    break;

                case "ios":

                    PlayFabClientAPI.LinkGameCenterAccount(new LinkGameCenterAccountRequest {
                        GameCenterId = pAccessToken,
                    }, (result) => {
                            if(OnLinkSucceed_Internal != null) {
                                OnLinkSucceed_Internal();
                            }
                        }, linkFailedCallback, null);

                    break;

                case "google":

                    PlayFabClientAPI.LinkGoogleAccount(new LinkGoogleAccountRequest {
                        AccessToken = pAccessToken,
                    }, (result) => {
                            if (OnLinkSucceed_Internal != null) {
                                OnLinkSucceed_Internal();
                            }
                        }, linkFailedCallback, null);
                  
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Uses the same platform strings as LinkPlateform. Failures store the error and raise
        /// OnUnlinkFailed.
        /// </summary>
        public void UnlinkPlateform(string pPlateform) {
            LinkerError = null;
            LinkerResult = null;

            switch (pPlateform) {
                case "facebook":

                    PlayFabClientAPI.UnlinkFacebookAccount(new UnlinkFacebookAccountRequest { }, 
                        (result) => {
                            if(OnUnlinkSucceed_Internal != null) {
                                OnUnlinkSucceed_Internal();
                            }
                        }, 
                        unlinkFailedCallback, null);

                    break;

                case "ios":

                    PlayFabClientAPI.UnlinkGameCenterAccount(new UnlinkGameCenterAccountRequest { }, 
                        (result) => {
                            if (OnUnlinkSucceed_Internal != null) {
                                OnUnlinkSucceed_Internal();
                            }
                        }, 
                        unlinkFailedCallback, null);

                    break;

                case "google":

                    PlayFabClientAPI.UnlinkGoogleAccount(new UnlinkGoogleAccountRequest { }, 
                        (result) => {
                            if (OnUnlinkSucceed_Internal != null) {
                                OnUnlinkSucceed_Internal();
                            }
                        }, 
                        unlinkFailedCallback, null);

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stores the PlayFab error in LinkerError before raising the event, so listeners can read
        /// it.
        /// </summary>
        void unlinkFailedCallback(PlayFabError pError) {
            LinkerError = pError;

            if (OnUnlinkFailed_Internal != null) {
                OnUnlinkFailed_Internal();
            }
        }

        /// <summary>
        /// Stores the PlayFab error in LinkerError before raising the event, so listeners can read
        /// it.
        /// </summary>
        void linkFailedCallback(PlayFabError pResult) {
            LinkerError = pResult;

            if (OnLinkFailed_Internal != null) {
                OnLinkFailed_Internal();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pPlateform"></param>
        /// <param name="pAccessToken">Google, FB: VIA TOKEN; IOS: Player ID</param>
        /// <param name="pAllowAccountCreation"></param>
        public void LogInWith(string pPlateform, bool pAllowAccountCreation, string pAccessToken = null) {
            // Every branch sends the shared info request parameters, so loginSuccessCallback gets
            // all the player data at once. Both AccountError and AccountResult are cleared first.
            // An unknown platform string sends nothing.
            Debug.LogFormat("[NetworkController] LoginInWith({0}, {1});", pPlateform, pAllowAccountCreation);
            AccountError = null;
            AccountResult = null;
            switch (pPlateform) {
                case "facebook": {
                    PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest {
                        AccessToken = pAccessToken,
                        CreateAccount = pAllowAccountCreation,
                        InfoRequestParameters = PLAYFAB_INFO_REQUEST_PARAMETER,
                    } as LoginWithFacebookRequest, loginSuccessCallback, loginFailCallback);

                    break;
                }
                case "default": {

                    // The "default" platform logs in with the device's unique identifier as a
                    // PlayFab custom id, and pAccessToken is not used.
                    PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest {
                        CreateAccount = pAllowAccountCreation,
                        InfoRequestParameters = PLAYFAB_INFO_REQUEST_PARAMETER,
                        CustomId = SystemInfo.deviceUniqueIdentifier
                    }, loginSuccessCallback, loginFailCallback);

                    break;
                }
                case "ios": {

                    // For iOS, pAccessToken carries the Game Center player id.
                    PlayFabClientAPI.LoginWithGameCenter(new LoginWithGameCenterRequest {
                        CreateAccount = pAllowAccountCreation,
                        InfoRequestParameters = PLAYFAB_INFO_REQUEST_PARAMETER,
                        PlayerId = pAccessToken,
                    }, loginSuccessCallback, loginFailCallback);

                    break;
                }

                case "google": {

                    PlayFabClientAPI.LoginWithGoogleAccount(new LoginWithGoogleAccountRequest {
                        CreateAccount = pAllowAccountCreation,
                        AccessToken = pAccessToken,
                        InfoRequestParameters = PLAYFAB_INFO_REQUEST_PARAMETER,
                    }, loginSuccessCallback, loginFailCallback);

                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>
        /// Stores the error and logs its message. obj.ErrorMessage is read directly, so a null
        /// error would throw here.
        /// </summary>
        void loginFailCallback(PlayFabError obj) {
            AccountError = obj;

            Debug.LogFormat("Login error sent: {0}", obj.ErrorMessage);
            if(OnGameLoginFailed_Internal != null) {
                OnGameLoginFailed_Internal();
            }
        }
        
        /// <summary>
        /// First step of the login chain. It stores identity and session, fills PlayerData from the
        /// combined payload when the title data allows this version, picks the next step, and
        /// starts the catalog download.
        /// </summary>
        private void loginSuccessCallback(LoginResult result) {
            AccountResult = result;

            var nUserReadOnlyData = result.InfoResultPayload.UserReadOnlyData;
            var nUserData = result.InfoResultPayload.UserData;

            PlayFabId = result.PlayFabId;
            SessionID = result.SessionTicket;

            PlateformID = result.PlayFabId;
            // For example, an old account whose data and read-only data are both empty counts as a
            // new game, just like a freshly created one.
            if (result.NewlyCreated || nUserReadOnlyData.Count + nUserData.Count == 0) {
                IsNewGame = true;
            }

            //happen everytime
            _playerData.AccountInfo = result.InfoResultPayload.AccountInfo;

            // An unavailable or deprecated version stops here. No player data is loaded, no login
            // success event is raised, and no catalog is fetched.
            if (checkTitleData(result.InfoResultPayload.TitleData)) {

                // Read-only data is applied before writable data, all between BeginInitialization
                // and EndInitialization.
                _playerData.BeginInitialization();

                //Retrieve server information
                _playerData.SetData(nUserReadOnlyData);
                _playerData.SetData(nUserData);

                _playerData.PlayerStats.SetData(result.InfoResultPayload.PlayerStatistics);
                _playerData.SetInventoryData(result.InfoResultPayload.UserInventory);
                _playerData.SetVirtualCurrencyData(result.InfoResultPayload.UserVirtualCurrency);

                _playerData.EndInitialization();

                if (OnGameLoginSucceed_Internal != null) {
                    OnGameLoginSucceed_Internal();
                }

                // The handler attached here runs when the first Hello finishes. A new game first
                // runs the startNewGame script; otherwise the network is marked ready right away.
                if (IsNewGame) {
                    OnCloudScriptingAvailable += startNewGameAndSync;
                }
                else {
                    OnCloudScriptingAvailable += NetworkReady;
                }

                GetCatalogs(OnCatalogsReceived);
            }

            // Raised whether or not the title data check passed. Listeners can inspect TitleData
            // to tell the two cases apart.
            if (OnTitleDataSuccess_Internal != null) {
                OnTitleDataSuccess_Internal();
            }
        }

        /// <summary>
        /// Handler for a new game, attached to OnCloudScriptingAvailable. NetworkReady removes it
        /// again.
        /// </summary>
        private void startNewGameAndSync() {
            StartNewGame(onStartNewGame);
        }

        /// <summary>
        /// NetworkReady is attached to OnSynch before the sync is queued, so initialization
        /// completes on the sync that follows game creation.
        /// </summary>
        private void onStartNewGame(object pServerAnswer) {
            OnSynch += NetworkReady;
            Sync();
        }

        #endregion LoginAndLink

        #region Facebook

        /// <summary>
        /// Both FriendResult and FriendError are cleared first. Only the "default" platform reads
        /// the PlayFab friends list here and raises the friends events.
        /// </summary>
        public void LoadFriends(string pPlateform) {
            FriendResult = null;
            FriendError = null;

            if(pPlateform == "default") {
                PlayFabClientAPI.GetFriendsList(new GetFriendsListRequest {
                    
                }, (result) => {
                        FriendResult = result;

                        if (OnFriendsRequestSucceed_Internal != null) {
                            OnFriendsRequestSucceed_Internal();
                        }
                    }, (error) => {
                        FriendError = error;

                        if (OnFriendsRequestFailed_Internal != null) {
                            OnFriendsRequestFailed_Internal();
                        }
                    });

                return;
            }

            if(pPlateform == "facebook") {
                FB.API("/me/friends?fields=name,id", HttpMethod.GET, socialFriendResult);
            } else {
                Social.Active.localUser.LoadFriends(socialFriendResult);
            }
        }

        void socialFriendResult(IGraphResult result) {
            throw new NotImplementedException();
        }

        void socialFriendResult(bool obj) {
            if (obj) {
                
            }
        }

        /// <summary>
        /// Maps a list of Facebook, Game Center or Google ids to PlayFab ids, and stores the
        /// resulting List&lt;string&gt; in FriendResult. Any other unknown platform string sends
        /// nothing.
        /// </summary>
        public void ConvertGameIds(List<string> pListId, string pFromPlateform) {
            FriendResult = null;
            FriendError = null;

            switch (pFromPlateform) {

                case "facebook":

                    PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs(new GetPlayFabIDsFromFacebookIDsRequest { FacebookIDs = pListId },
                        (result)=> {

                            List<string> nPlayFabIDs = new List<string>();

                            for (int i = 0; i < result.Data.Count; i++) {

                                var pair = result.Data[i];
                                // Null entries are skipped. For example, three ids with one null
                                // entry in the reply yield a list of two PlayFab ids.
                                if (pair == null) {
                                    // lets make sure we only include result that came back
                                    continue;
                                }

                                nPlayFabIDs.Add(pair.PlayFabId);
                            }

                            FriendResult = nPlayFabIDs;

                            if (OnConvertingIdsSucceed_Internal != null) {
                                OnConvertingIdsSucceed_Internal();
                            }
                        }, convertIdFailCallback);
                    break;

                case "default":

                    // Device-id accounts have no external ids to convert, so this platform is
                    // rejected with an exception.
                    throw new BrarelixCustomException("ConvertGameIds should not be called by 'default' plateform!");

                case "ios":

                    PlayFabClientAPI.GetPlayFabIDsFromGameCenterIDs(new GetPlayFabIDsFromGameCenterIDsRequest {
                        GameCenterIDs = pListId,
                    }, 
                    (result)=> {

                            List<string> nPlayFabIDs = new List<string>();

                            for (int i = 0; i < result.Data.Count; i++) {

                                var pair = result.Data[i];
                                if (pair == null) {
                                    // lets make sure we only include result that came back
                                    continue;
                                }

                                nPlayFabIDs.Add(pair.PlayFabId);
                            }

                            FriendResult = nPlayFabIDs;

                            if (OnConvertingIdsSucceed_Internal != null) {
                                OnConvertingIdsSucceed_Internal();
                            }
                        }, convertIdFailCallback);
                    break;

                case "google":

                    PlayFabClientAPI.GetPlayFabIDsFromGoogleIDs(new GetPlayFabIDsFromGoogleIDsRequest {
                        GoogleIDs = pListId,
                    }, 
                    (result)=> {

                            List<string> nPlayFabIDs = new List<string>();

                            for (int i = 0; i < result.Data.Count; i++) {

                                var pair = result.Data[i];
                                if (pair == null) {
                                    // lets make sure we only include result that came back
                                    continue;
                                }

                                nPlayFabIDs.Add(pair.PlayFabId);
                            }

                            FriendResult = nPlayFabIDs;

                            if (OnConvertingIdsSucceed_Internal != null) {
                                OnConvertingIdsSucceed_Internal();
                            }
                        }, convertIdFailCallback);
                    break;

                default:
                    break;

            }
            return;
        }

        /// <summary>
        /// Stores the error in FriendError before raising OnConvertingIdsFailed.
        /// </summary>
        void convertIdFailCallback(PlayFabError obj) {
            FriendError = obj;

            if (OnConvertingIdsFailed_Internal != null) {
                OnConvertingIdsFailed_Internal();
            }
        }

        /// <summary>
        /// Does the same as the success lambda in LoadFriends: it stores the result, then raises
        /// OnFriendsRequestSucceed.
        /// </summary>
        void FriendResultCallback(GetFriendsListResult result) {
            FriendResult = result;

            if (OnFriendsRequestSucceed_Internal != null) {
                OnFriendsRequestSucceed_Internal();
            }
        }

        /// <summary>
        /// Does the same as the error lambda in LoadFriends: it stores the error, then raises
        /// OnFriendsRequestFailed.
        /// </summary>
        void FriendErrorCallback(PlayFabError error) {
            FriendError = error;

            if (OnFriendsRequestFailed_Internal != null) {
                OnFriendsRequestFailed_Internal();
            }
        }

        #endregion
    }
}
