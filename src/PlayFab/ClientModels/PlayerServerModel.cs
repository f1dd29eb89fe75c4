/*
 * Serializable request and result models for the backend's client calls: cloud script URL lookup
 * and execution, leaderboards around the current user, combined user info, user statistics and
 * event logging. Every request derives from the shared request base and every result from the
 * shared result base. Many request options are nullable, so an unset option can be told apart from
 * false or zero. Several requests and results have no members and rely only on their base types.
 */
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    [Serializable]
    public class GetCloudScriptUrlRequest : PlayFab.SharedModels.PlayFabRequestCommon
    {
        /// <summary>
        /// Nullable so a request can leave the version unspecified rather than asking for version
        /// zero.
        /// </summary>
        public int? Version {get; set; }
        public bool? Testing {get; set; }
    }

    [Serializable]
    public class GetCloudScriptUrlResult : PlayFab.SharedModels.PlayFabResultCommon
    {
        public string Url {get; set; }
    }

    [Serializable]
    public class GetFriendLeaderboardAroundCurrentUserRequest : PlayFab.SharedModels.PlayFabRequestCommon
    {
        public string StatisticName {get; set; }
        /// <summary>
        /// Nullable, so null leaves the count unset instead of asking for zero results.
        /// </summary>
        public int? MaxResultsCount {get; set; }
        /// <summary>
        /// The two friend sources are separate nullable flags, so each can be left unset on its
        /// own.
        /// </summary>
        public bool? IncludeSteamFriends { get; set; }
        public bool? IncludeFacebookFriends { get; set; } //Include all friends from Facebook that are also using the title.
    }

    [Serializable]
    public class GetFriendLeaderboardAroundCurrentUserResult : PlayFab.SharedModels.PlayFabResultCommon
    {
        /// <summary>
        /// The same list shape as the non-friend leaderboard result, so both can be handled by one
        /// code path.
        /// </summary>
        public List<PlayerLeaderboardEntry> Leaderboard {get; set; }
    }

    [Serializable]
    public class GetLeaderboardAroundCurrentUserRequest : PlayFab.SharedModels.PlayFabRequestCommon
    {
        public string StatisticName {get; set; }
        public int? MaxResultsCount {get; set; }
    }

    [Serializable]
    public class GetLeaderboardAroundCurrentUserResult : PlayFab.SharedModels.PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard {get; set; }
    }


    /// <summary>
    /// Several lookups are combined in one call; only the sections whose Get flag is set are
    /// requested, and the key lists narrow the custom and read-only data sections.
    /// </summary>
    [Serializable]
    public class GetUserCombinedInfoRequest : PlayFab.SharedModels.PlayFabRequestCommon
    {
        /// <summary> the PlayFab identifier of the user, if already known client-side </summary>
        public string PlayFabId {get; set; }
        /// <summary> the title-unique username of the user, if already known client-side </summary>
        public string Username {get; set; }
        /// <summary> the email address of the user, if already known client-side </summary>
        public string Email {get; set; }
        /// <summary> the publisher-unique player display name of the user, if already known client-side </summary>
        public string TitleDisplayName {get; set; }
        /// <summary> whether to get the player's account Info (bans, linked accounts, created, etc). Defaults to false </summary>
        public bool? GetAccountInfo {get; set; }
        /// <summary> whether to get the player's inventory. Defaults to false </summary>
        public bool? GetInventory {get; set; }
        /// <summary> whether to get the player's virtual currency balances. Defaults to false </summary>
        public bool? GetVirtualCurrency {get; set; }
        /// <summary> whether to get the player's custom data. Defaults to false </summary>
        public bool? GetUserData {get; set; }
        /// <summary> specific keys to search for in the custom user data </summary>
        public List<string> UserDataKeys {get; set; }
        /// <summary> whether to get the player's read-only data. Defaults to false </summary>
        public bool? GetReadOnlyData {get; set; }
        /// <summary> specific keys to search for in the custom user read-only data </summary>
        public List<string> ReadOnlyDataKeys {get; set; }
    }

    /// <summary>
    /// Each section matches a request flag; the two version counters are non-nullable uints, so
    /// they read 0 when not filled.
    /// </summary>
    [Serializable]
    public class GetUserCombinedInfoResult : PlayFab.SharedModels.PlayFabResultCommon
    {
        /// <summary> PlayFab unique identifier of the user whose info was requested </summary>
        public string PlayFabId {get; set; }
        /// <summary> Account details for the user whose info was requested. A null value here indicates that the user doesn't exist </summary>
        public UserAccountInfo AccountInfo {get; set; }
        /// <summary> Inventory of the user whose info was requested. </summary>
        public List<ItemInstance> Inventory {get; set; }
        /// <summary> Currency balance of the user whose info was requested. </summary>
        public Dictionary<string, int> VirtualCurrency {get; set; }
        /// <summary> Information on refilling vitual currencies. </summary>
        public Dictionary<string, VirtualCurrencyRechargeTime> VirtualCurrencyRechargeTimes { get; set; } //Information about the next time the user gets a scheduled recharge of virtual Currency.
        /// <summary> Title data for the user requested. </summary>
        public Dictionary<string, UserDataRecord> Data {get; set; }
        /// <summary> Indicates the current version of the data that has been set. This is incremented with every set call for that type of data (read-only, internal, etc). This version can be provided in Get calls to find updated data</summary>
        public uint DataVersion {get; set; }
        /// <summary> User readonly data for the user whose info was requested. </summary>
        public Dictionary<string, UserDataRecord> ReadOnlyData {get; set; }
        /// <summary> Indicates the current version of the data that has been set. This is incremented with every set call for that type of data (read-only, internal, etc). This version can be provided in Get calls to find updated data</summary>
        public uint ReadOnlyDataVersion {get; set; }
    }


    /// <summary>
    /// Has no members, so the call takes nothing beyond the common base.
    /// </summary>
    [Serializable]
    public class GetUserStatisticsRequest : PlayFab.SharedModels.PlayFabRequestCommon
    {
    }

    [Serializable]
    public class GetUserStatisticsResult : PlayFab.SharedModels.PlayFabResultCommon
    {
        /// <summary> Dictionary of statistic names and values for the user. </summary>
        public Dictionary<string, int> UserStatistics {get; set; }
    }

    [Serializable]
    public class LogEventRequest : PlayFab.SharedModels.PlayFabRequestCommon
    {
        /// <summary>
        /// Nullable so an event can be logged without an explicit time.
        /// </summary>
        public DateTime? Timestamp {get; set; }
        /// <summary> Name of the event, which can be used for segmentation and usage analysis. </summary>
        public string EventName {get; set; }
        /// <summary> Full custom event body as a json dictionary. </summary>
        public Dictionary<string, object> Body {get; set; }
        /// <summary>
        /// Non-nullable, so it always has a value and is false unless set.
        /// </summary>
        public bool ProfileSetEvent {get; set; }
    }

    /// <summary>
    /// Has no members, so a successful call returns nothing beyond the common base.
    /// </summary>
    [Serializable]
    public class LogEventResult : PlayFab.SharedModels.PlayFabResultCommon
    {
    }

    [Serializable]
    public class RunCloudScriptRequest : PlayFab.SharedModels.PlayFabRequestCommon
    {
        public string ActionId {get; set; }
        /// <summary>
        /// Typed as object so any argument shape fits; ParamsEncoded is a separate string field
        /// beside it.
        /// </summary>
        public object Params {get; set; }
        public string ParamsEncoded {get; set; }
    }

    [Serializable]
    public class RunCloudScriptResult : PlayFab.SharedModels.PlayFabResultCommon
    {
        public string ActionId {get; set; }
        public int Version {get; set; }
        public int Revision {get; set; }
        /// <summary>
        /// Typed as object, so callers must inspect or cast its runtime type; ResultsEncoded is the
        /// string field beside it.
        /// </summary>
        public object Results {get; set; }
        public string ResultsEncoded {get; set; }
        public string ActionLog {get; set; }
        /// <summary>
        /// A double, unlike the int Version and Revision counters above it.
        /// </summary>
        public double ExecutionTime {get; set; }
    }

    [Serializable]
    public class UpdateUserStatisticsRequest : PlayFab.SharedModels.PlayFabRequestCommon
    {
        /// <summary>
        /// Maps statistic names to the int values to store.
        /// </summary>
        public Dictionary<string, int> UserStatistics {get; set; }
    }

    /// <summary>
    /// Has no members; a successful update returns nothing beyond the common base.
    /// </summary>
    [Serializable]
    public class UpdateUserStatisticsResult : PlayFab.SharedModels.PlayFabResultCommon
    {
    }
}
