// Stand-in for the game's CloudScript functions on the PlayFab server (no part of the SDK). The
// parameter arrives as JSON (as the SDK would send it) and the answer is a JSON object, whose
// ToString() is the text the game's callbacks parse with JsonUtility. Functions whose answer the
// game reads compute it from the account store; the others succeed with an empty object.
// Buildings live in the read-only data: one map per key ({"entitiesOnMap":[PlayerEntity...]})
// and "nextID", the highest entity id given so far.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Account = PlayFab.PlayFabServer.Account;

namespace PlayFab
{
    internal static class CloudScript
    {
        static readonly Dictionary<string, string> MapKeys = new Dictionary<string, string>
        {
            { "City", "cityMap" }, { "Def", "defMap" }, { "Mine", "mineMap" }, { "Manta", "mantaMap" }, { "Whale", "whaleMap" }
        };

        const int FRIENDSHIP = 1, FIGHT = 2;

        static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });

        internal static JObject Run(Account pMe, string pName, object pParameter)
        {
            JToken args = pParameter == null ? new JObject() : JToken.FromObject(pParameter, Serializer);
            string map = MapKeys.Keys.FirstOrDefault(k => pName == "add" + k + "Building" || pName == "remove" + k + "Building");
            if (map != null && pName.StartsWith("add")) return AddBuilding(pMe, MapKeys[map], (JObject)args);
            if (map != null) return new JObject { ["hasBeenRemoved"] = RemoveBuilding(pMe, MapKeys[map], (int)args["id"]) };

            switch (pName)
            {
                case "helloWorld":
                    return new JObject { ["messageValue"] = "Hello " + pMe.PlayFabId, ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
                case "startNewGame":
                    PlayFabServer.StartNewGame(pMe);
                    break;
                case "moveEntity":
                    MoveEntity(pMe, args);
                    break;
                case "changeStateEntity":
                    ChangeStateEntity(pMe, args);
                    break;
                case "UpdateUserMultipleData":
                    UpdateUserMultipleData(pMe, args);
                    break;
                case "getFriendsStatistics":
                    return FriendsStatistics(args);
                case "addFriend":
                    return AddFriend(pMe, (string)args["FriendPlayFabId"]);
                case "removeFriendRequest":
                    pMe.Requests.RemoveAll(r => IsRequest(r, FRIENDSHIP, (string)args["FriendPlayFabId"]));
                    break;
                case "removeFriend":
                    RemoveFriend(pMe, (string)args["FriendPlayFabId"]);
                    break;
                case "sendFightRequest":
                    return SendFightRequest(pMe, (string)args["Item1"]);
                case "getNotifications":
                    return new JObject { ["requests"] = new JArray(pMe.Requests) };
            }
            // Any function name not handled above, and the handled ones that break out of the
            // switch, get an empty object here, while PlayFab itself answers a call to a function
            // that has no handler with a CloudScriptNotFound error in the result.
            return new JObject();
        }

        #region Buildings
        static JObject Map(Account pAccount, string pKey)
        {
            string json;
            return pAccount.ReadOnlyData.TryGetValue(pKey, out json) && !string.IsNullOrEmpty(json)
                ? JObject.Parse(json) : new JObject { ["entitiesOnMap"] = new JArray() };
        }

        static JArray Entities(JObject pMap)
        {
            if (!(pMap["entitiesOnMap"] is JArray)) pMap["entitiesOnMap"] = new JArray();
            return (JArray)pMap["entitiesOnMap"];
        }

        static void SetMap(Account pAccount, string pKey, JObject pMap)
        {
            pAccount.ReadOnlyData[pKey] = pMap.ToString(Formatting.None);
        }

        static JObject AddBuilding(Account pMe, string pKey, JObject pEntity)
        {
            int id = (int)pEntity["id"];
            JObject map = Map(pMe, pKey);
            JArray entities = Entities(map);
            foreach (JToken same in entities.Where(e => (int)e["id"] == id).ToList()) same.Remove();
            entities.Add(pEntity);
            SetMap(pMe, pKey, map);
            int nextId;
            string stored;
            if (!pMe.ReadOnlyData.TryGetValue("nextID", out stored) || !int.TryParse(stored, out nextId) || nextId < id)
                pMe.ReadOnlyData["nextID"] = id.ToString();
            return new JObject { ["idcheck"] = id };
        }

        static bool RemoveBuilding(Account pMe, string pKey, int pId)
        {
            JObject map = Map(pMe, pKey);
            List<JToken> found = Entities(map).Where(e => (int)e["id"] == pId).ToList();
            found.ForEach(e => e.Remove());
            SetMap(pMe, pKey, map);
            return found.Count > 0;
        }

        /// <summary>Applies pChange to the entity with that id (ids are unique over all maps) and stores its map.</summary>
        static void UpdateEntity(Account pMe, int pId, Action<JObject> pChange)
        {
            foreach (string key in MapKeys.Values)
            {
                JObject map = Map(pMe, key);
                var entity = Entities(map).FirstOrDefault(e => (int)e["id"] == pId) as JObject;
                if (entity == null) continue;
                pChange(entity);
                SetMap(pMe, key, map);
                return;
            }
        }

        static void MoveEntity(Account pMe, JToken pArgs)
        {
            UpdateEntity(pMe, (int)pArgs["id"], e => e["coordonates"] = pArgs["coordonates"]);
        }

        static void ChangeStateEntity(Account pMe, JToken pArgs)
        {
            UpdateEntity(pMe, (int)pArgs["id"], e =>
            {
                e["currentNode"] = pArgs["newStateNodeID"];
                e["timestamp"] = pArgs["timestamp"];
            });
        }

        /// <summary>The client's merged calls: user data, statistics, currency changes and entity updates.</summary>
        static void UpdateUserMultipleData(Account pMe, JToken pArgs)
        {
            var currencies = pArgs["CurrencyChange"] as JObject;
            if (currencies != null)
                PlayFabServer.ChangeCurrencies(pMe, currencies.Properties().ToDictionary(p => p.Name, p => (int)Math.Round((double)p.Value)));
            var data = pArgs["UserDataCalls"] as JObject;
            if (data != null)
                foreach (JProperty p in data.Properties()) PlayFabServer.SetUserData(pMe, p.Name, (string)p.Value, null);
            var stats = pArgs["PlayerStatsCalls"] is JObject ? pArgs["PlayerStatsCalls"]["Statistics"] as JArray : null;
            if (stats != null)
                foreach (JToken s in stats) pMe.Statistics[(string)s["StatisticName"]] = (int)s["Value"];
            var entityCalls = pArgs["UserReadOnlyDataCalls"] as JObject;
            if (entityCalls != null)
            {
                foreach (JToken call in entityCalls["moveEntity"] ?? new JArray()) MoveEntity(pMe, call);
                foreach (JToken call in entityCalls["changeStateEntity"] ?? new JArray()) ChangeStateEntity(pMe, call);
            }
        }
        #endregion

        #region Friends and requests
        static JObject FriendsStatistics(JToken pArgs)
        {
            var names = pArgs["Stats"] is JArray ? pArgs["Stats"].Select(s => (string)s).ToList() : null;
            var players = new JArray();
            foreach (string id in ((string)pArgs["PlayFabId"] ?? "").Split(','))
            {
                Account player = PlayFabServer.Find(id.Trim());
                if (player == null) continue;
                players.Add(new JObject
                {
                    ["PlayFabId"] = player.PlayFabId,
                    ["TitleDisplayName"] = player.DisplayName,
                    ["Statistics"] = new JArray(player.Statistics.Where(s => names == null || names.Contains(s.Key))
                        .Select(s => new JObject { ["StatisticName"] = s.Key, ["Value"] = s.Value, ["Version"] = 0 }))
                });
            }
            return new JObject { ["playerStatistics"] = players };
        }

        static bool IsRequest(JObject pRequest, int pType, string pFrom)
        {
            return (int)pRequest["type"] == pType && (string)pRequest["args"]["PlayFabID"] == pFrom;
        }

        static void AddRequest(Account pTo, Account pFrom, int pType)
        {
            pTo.Requests.RemoveAll(r => IsRequest(r, pType, pFrom.PlayFabId));
            pTo.Requests.Add(new JObject
            {
                ["type"] = pType,
                ["args"] = new JObject { ["PlayFabID"] = pFrom.PlayFabId, ["Username"] = pFrom.DisplayName },
                ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            });
        }

        /// <summary>Accepts the other's pending request, or else sends one: {isNowFriend, Error}.</summary>
        static JObject AddFriend(Account pMe, string pFriendId)
        {
            Account friend = PlayFabServer.Find(pFriendId);
            if (friend == null || friend == pMe) return new JObject { ["isNowFriend"] = false, ["Error"] = "AccountNotFound" };
            if (!pMe.Friends.Contains(friend.PlayFabId) && pMe.Requests.RemoveAll(r => IsRequest(r, FRIENDSHIP, friend.PlayFabId)) == 0)
            {
                AddRequest(friend, pMe, FRIENDSHIP);
                return new JObject { ["isNowFriend"] = false };
            }
            if (!pMe.Friends.Contains(friend.PlayFabId)) pMe.Friends.Add(friend.PlayFabId);
            if (!friend.Friends.Contains(pMe.PlayFabId)) friend.Friends.Add(pMe.PlayFabId);
            return new JObject { ["isNowFriend"] = true };
        }

        static void RemoveFriend(Account pMe, string pFriendId)
        {
            pMe.Friends.Remove(pFriendId);
            Account friend = PlayFabServer.Find(pFriendId);
            if (friend != null) friend.Friends.Remove(pMe.PlayFabId);
        }

        static JObject SendFightRequest(Account pMe, string pFriendId)
        {
            Account friend = PlayFabServer.Find(pFriendId);
            if (friend == null) return new JObject { ["Success"] = false, ["Error"] = "AccountNotFound" };
            AddRequest(friend, pMe, FIGHT);
            return new JObject { ["Success"] = true };
        }
        #endregion
    }
}
