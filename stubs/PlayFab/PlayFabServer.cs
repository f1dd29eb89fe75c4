// Stand-in for the game's PlayFab server (no part of the SDK): one in-process account store that
// PlayFabClientAPI answers from. It keeps the accounts (found by custom id, device ids or linked
// platform ids), their user data, read-only data, statistics, virtual currencies, inventory,
// display names, friends and friend/fight requests, and writes them all to a JSON file after
// each call (StorePath), so a second start finds the same account. Title data, the catalogs and
// the new player's starting data come from a data file (DataPath, stubs/PlayFab/ServerData.json,
// copied beside the program as PlayFab/ServerData.json):
//   "TitleData": { key: value }         a value that is not a string is handed out as its JSON text
//   "Catalogs":  { version: [CatalogItem] }
//   "NewPlayer": { "DisplayName": base of "<base>#<n>", "UserData", "ReadOnlyData": { key: value },
//                  "VirtualCurrency", "Statistics": { name: int } }   (UserData and ReadOnlyData keys apart)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabServer
    {
        static string _storePath, _dataPath;
        static Store _store;
        static ServerData _data;

        /// <summary>The account store's file; setting it drops the loaded store and the session.</summary>
        public static string StorePath
        {
            get { return _storePath ?? Path.Combine(UnityEngine.Application.persistentDataPath, "PlayFabAccounts.json"); }
            set { _storePath = value; _store = null; Current = null; }
        }

        /// <summary>The title data / catalog / new player file.</summary>
        public static string DataPath
        {
            get { return _dataPath ?? Path.Combine(AppContext.BaseDirectory, "PlayFab", "ServerData.json"); }
            set { _dataPath = value; _data = null; }
        }

        /// <summary>The signed-in account, null before a login.</summary>
        internal static Account Current;

        internal static List<Account> Accounts { get { return Load().Accounts; } }

        internal static ServerData Data
        {
            get
            {
                if (_data == null)
                {
                    _data = File.Exists(DataPath) ? JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(DataPath)) : null;
                    if (_data == null) UnityEngine.Debug.LogWarning("[PlayFabServer] no server data at " + DataPath);
                    _data = _data ?? new ServerData();
                }
                return _data;
            }
        }

        static Store Load()
        {
            if (_store == null)
                _store = File.Exists(StorePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(StorePath)) ?? new Store() : new Store();
            return _store;
        }

        internal static void Save()
        {
            if (_store == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(StorePath)));
            File.WriteAllText(StorePath, JsonConvert.SerializeObject(_store, Formatting.Indented));
        }

        internal static PlayFabException Fail(PlayFabErrorCode pCode, string pMessage)
        {
            return new PlayFabException(pCode, pMessage);
        }

        /// <summary>Text of a data-file value: a string as it is, anything else as its JSON.</summary>
        internal static string Text(JToken pToken)
        {
            return pToken == null || pToken.Type == JTokenType.Null ? null
                : pToken.Type == JTokenType.String ? (string)pToken : pToken.ToString(Formatting.None);
        }

        internal static Dictionary<string, string> TitleData()
        {
            return Data.TitleData.ToDictionary(kv => kv.Key, kv => Text(kv.Value));
        }

        internal static Account Find(string pPlayFabId)
        {
            return Accounts.Find(a => a.PlayFabId == pPlayFabId);
        }

        internal static Account FindByLink(string pLink, string pId)
        {
            string id;
            return Accounts.Find(a => a.Links.TryGetValue(pLink, out id) && id == pId);
        }

        internal static Account Login(string pLink, string pId, bool? pCreate)
        {
            if (string.IsNullOrEmpty(pId)) throw Fail(PlayFabErrorCode.InvalidParams, "no " + pLink + " given");
            Account account = FindByLink(pLink, pId);
            if (account == null)
            {
                if (pCreate != true) throw Fail(PlayFabErrorCode.AccountNotFound, "no account for this " + pLink);
                account = new Account { PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(), Created = DateTime.UtcNow };
                account.VirtualCurrency = new Dictionary<string, int>(Data.NewPlayer.VirtualCurrency);
                account.Links[pLink] = pId;
                Accounts.Add(account);
            }
            Current = account;
            return account;
        }

        /// <summary>Links pId to the signed-in account; an id held by another account moves only when forced.</summary>
        internal static void Link(string pLink, string pId, bool pForce)
        {
            if (string.IsNullOrEmpty(pId)) throw Fail(PlayFabErrorCode.InvalidParams, "no " + pLink + " given");
            Account holder = FindByLink(pLink, pId);
            if (holder != null && holder != Current)
            {
                if (!pForce) throw Fail(PlayFabErrorCode.LinkedAccountAlreadyClaimed, pLink + " is linked to another account");
                holder.Links.Remove(pLink);
            }
            Current.Links[pLink] = pId;
        }

        internal static void Unlink(string pLink)
        {
            if (!Current.Links.Remove(pLink)) throw Fail(PlayFabErrorCode.AccountNotLinked, "no " + pLink + " linked");
        }

        internal static UserAccountInfo AccountInfo(Account pAccount)
        {
            return new UserAccountInfo
            {
                PlayFabId = pAccount.PlayFabId,
                Created = pAccount.Created,
                TitleInfo = new UserTitleInfo { DisplayName = pAccount.DisplayName }
            };
        }

        /// <summary>The records of pData for the keys asked (all when none) that pShown lets through.</summary>
        internal static Dictionary<string, UserDataRecord> Records(Dictionary<string, string> pData, List<string> pKeys, Func<string, bool> pShown)
        {
            return pData.Where(kv => (pKeys == null || pKeys.Count == 0 || pKeys.Contains(kv.Key)) && pShown(kv.Key))
                        .ToDictionary(kv => kv.Key, kv => new UserDataRecord { Value = kv.Value });
        }

        /// <summary>Writes a user data key; null or empty removes it. The permission stays when none is given.</summary>
        internal static void SetUserData(Account pAccount, string pKey, string pValue, UserDataPermission? pPermission)
        {
            if (string.IsNullOrEmpty(pValue))
            {
                pAccount.UserData.Remove(pKey);
                pAccount.PublicKeys.Remove(pKey);
                return;
            }
            pAccount.UserData[pKey] = pValue;
            if (pPermission == UserDataPermission.Public) pAccount.PublicKeys.Add(pKey);
            else if (pPermission == UserDataPermission.Private) pAccount.PublicKeys.Remove(pKey);
        }

        internal static List<StatisticValue> Statistics(Account pAccount)
        {
            return pAccount.Statistics.Select(kv => new StatisticValue { StatisticName = kv.Key, Value = kv.Value }).ToList();
        }

        /// <summary>Adds pChanges (code to amount) to the balances, refusing all of them if one would go below zero.</summary>
        internal static void ChangeCurrencies(Account pAccount, Dictionary<string, int> pChanges)
        {
            foreach (var kv in pChanges)
                if (Balance(pAccount, kv.Key) + kv.Value < 0)
                    throw Fail(PlayFabErrorCode.InsufficientFunds, "not enough " + kv.Key);
            foreach (var kv in pChanges)
                pAccount.VirtualCurrency[kv.Key] = Balance(pAccount, kv.Key) + kv.Value;
        }

        static int Balance(Account pAccount, string pCode)
        {
            int value;
            return pAccount.VirtualCurrency.TryGetValue(pCode, out value) ? value : 0;
        }

        internal static CatalogItem FindItem(string pItemId)
        {
            return Data.Catalogs.Values.SelectMany(c => c).FirstOrDefault(i => i.ItemId == pItemId);
        }

        internal static ItemInstance Grant(Account pAccount, string pItemId)
        {
            var instance = new ItemInstance { ItemInstanceId = (++Load().LastItemInstance).ToString("X8"), ItemId = pItemId };
            pAccount.Inventory.Add(instance);
            return instance;
        }

        /// <summary>Replaces the account's game state by the data file's new player: data, currencies, statistics, no items.
        /// (A new account already gets the new player's currencies when it is created, as the client reads them at login only.)</summary>
        internal static void StartNewGame(Account pAccount)
        {
            NewPlayer start = Data.NewPlayer;
            pAccount.UserData.Clear();
            pAccount.PublicKeys.Clear();
            pAccount.ReadOnlyData.Clear();
            pAccount.Inventory.Clear();
            foreach (var kv in start.UserData) SetUserData(pAccount, kv.Key, Text(kv.Value), null);
            foreach (var kv in start.ReadOnlyData) pAccount.ReadOnlyData[kv.Key] = Text(kv.Value);
            pAccount.VirtualCurrency = new Dictionary<string, int>(start.VirtualCurrency);
            pAccount.Statistics = new Dictionary<string, int>(start.Statistics);
            if (string.IsNullOrEmpty(pAccount.DisplayName))
            {
                int n = 1;
                while (Accounts.Exists(a => a.DisplayName == start.DisplayName + "#" + n)) n++;
                pAccount.DisplayName = start.DisplayName + "#" + n;
            }
        }

        internal class Account
        {
            public string PlayFabId;
            public DateTime Created;
            public string DisplayName;
            public string PushToken;
            /// <summary>Login ids by kind: CustomId, AndroidDevice, IOSDevice, Facebook, GameCenter, Google.</summary>
            public Dictionary<string, string> Links = new Dictionary<string, string>();
            public Dictionary<string, string> UserData = new Dictionary<string, string>();
            public HashSet<string> PublicKeys = new HashSet<string>();
            public Dictionary<string, string> ReadOnlyData = new Dictionary<string, string>();
            public Dictionary<string, int> Statistics = new Dictionary<string, int>();
            public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
            public List<ItemInstance> Inventory = new List<ItemInstance>();
            public List<string> Friends = new List<string>();
            /// <summary>Friend and fight requests received: {type, args:{PlayFabID, Username}, timestamp}.</summary>
            public List<JObject> Requests = new List<JObject>();
        }

        internal class Store
        {
            public List<Account> Accounts = new List<Account>();
            public int LastItemInstance;
        }

        internal class ServerData
        {
            public Dictionary<string, JToken> TitleData = new Dictionary<string, JToken>();
            public Dictionary<string, List<CatalogItem>> Catalogs = new Dictionary<string, List<CatalogItem>>();
            public NewPlayer NewPlayer = new NewPlayer();
        }

        internal class NewPlayer
        {
            public string DisplayName = "Player";
            public Dictionary<string, JToken> UserData = new Dictionary<string, JToken>();
            public Dictionary<string, JToken> ReadOnlyData = new Dictionary<string, JToken>();
            public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
            public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        }
    }

    internal class PlayFabException : Exception
    {
        public readonly PlayFabErrorCode Code;
        public PlayFabException(PlayFabErrorCode pCode, string pMessage) : base(pMessage) { Code = pCode; }
    }
}
