// Stand-in for the PlayFab client SDK's models (PlayFab.ClientModels): the requests and results of
// the PlayFabClientAPI calls the game makes, with only the members the game sets or reads. The
// older models in src/PlayFab/ClientModels/PlayerServerModel.cs are not repeated here.
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.ClientModels
{
    public enum UserDataPermission { Private, Public }

    /// <summary>
    /// This stub's enum has no Live member, while the SDK's CloudScriptRevisionOption has Live next
    /// to Latest and Specific.
    /// </summary>
    public enum CloudScriptRevisionOption { Latest, Specific }

    // Account and login
    public class UserTitleInfo
    {
        public string DisplayName { get; set; }
    }

    public class UserAccountInfo
    {
        public string PlayFabId { get; set; }
        public DateTime Created { get; set; }
        public UserTitleInfo TitleInfo { get; set; }
    }

    public class UserFacebookInfo
    {
        public string FacebookId { get; set; }
    }

    public class UserDataRecord
    {
        public string Value { get; set; }
    }

    public class StatisticValue
    {
        public string StatisticName { get; set; }
        public int Value { get; set; }
    }

    public class StatisticUpdate
    {
        public string StatisticName { get; set; }
        public int Value { get; set; }
    }

    public class ItemInstance
    {
        public string ItemInstanceId { get; set; }
        public string ItemId { get; set; }
    }

    /// <summary>
    /// This class is empty in this stub, while the SDK's class carries the recharge figures: the
    /// maximum, the time of the next recharge and the seconds until it.
    /// </summary>
    public class VirtualCurrencyRechargeTime
    {
    }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetPlayerStatistics { get; set; }
        public bool GetTitleData { get; set; }
        public bool GetUserData { get; set; }
        public bool GetUserReadOnlyData { get; set; }
        public bool GetUserAccountInfo { get; set; }
        public bool GetUserInventory { get; set; }
        public bool GetUserVirtualCurrency { get; set; }
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public UserAccountInfo AccountInfo { get; set; }
        public Dictionary<string, UserDataRecord> UserData { get; set; }
        public Dictionary<string, UserDataRecord> UserReadOnlyData { get; set; }
        public Dictionary<string, string> TitleData { get; set; }
        public List<StatisticValue> PlayerStatistics { get; set; }
        public List<ItemInstance> UserInventory { get; set; }
        public Dictionary<string, int> UserVirtualCurrency { get; set; }
    }

    public class LoginResult : PlayFabResultCommon
    {
        public string PlayFabId { get; set; }
        public string SessionTicket { get; set; }
        public bool NewlyCreated { get; set; }
        public GetPlayerCombinedInfoResultPayload InfoResultPayload { get; set; }
    }

    public class LoginWithCustomIDRequest : PlayFabRequestCommon
    {
        public string CustomId { get; set; }
        public bool? CreateAccount { get; set; }
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters { get; set; }
    }

    public class LoginWithFacebookRequest : PlayFabRequestCommon
    {
        public string AccessToken { get; set; }
        public bool? CreateAccount { get; set; }
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters { get; set; }
    }

    public class LoginWithGameCenterRequest : PlayFabRequestCommon
    {
        public string PlayerId { get; set; }
        public bool? CreateAccount { get; set; }
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters { get; set; }
    }

    public class LoginWithGoogleAccountRequest : PlayFabRequestCommon
    {
        public string AccessToken { get; set; }
        public bool? CreateAccount { get; set; }
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters { get; set; }
    }

    // Linking
    public class LinkFacebookAccountRequest : PlayFabRequestCommon { public string AccessToken { get; set; } }
    public class LinkGameCenterAccountRequest : PlayFabRequestCommon { public string GameCenterId { get; set; } }
    public class LinkGoogleAccountRequest : PlayFabRequestCommon { public string AccessToken { get; set; } }
    public class LinkAndroidDeviceIDRequest : PlayFabRequestCommon
    {
        public string AndroidDeviceId { get; set; }
        public bool? ForceLink { get; set; }
    }
    public class LinkIOSDeviceIDRequest : PlayFabRequestCommon
    {
        public string DeviceId { get; set; }
        public bool? ForceLink { get; set; }
    }
    public class LinkFacebookAccountResult : PlayFabResultCommon { }
    public class LinkGameCenterAccountResult : PlayFabResultCommon { }
    public class LinkGoogleAccountResult : PlayFabResultCommon { }
    public class LinkAndroidDeviceIDResult : PlayFabResultCommon { }
    public class LinkIOSDeviceIDResult : PlayFabResultCommon { }
    public class UnlinkFacebookAccountRequest : PlayFabRequestCommon { }
    public class UnlinkGameCenterAccountRequest : PlayFabRequestCommon { }
    public class UnlinkGoogleAccountRequest : PlayFabRequestCommon { }
    public class UnlinkFacebookAccountResult : PlayFabResultCommon { }
    public class UnlinkGameCenterAccountResult : PlayFabResultCommon { }
    public class UnlinkGoogleAccountResult : PlayFabResultCommon { }

    // Platform ids to PlayFab ids
    public class GetPlayFabIDsFromFacebookIDsRequest : PlayFabRequestCommon { public List<string> FacebookIDs { get; set; } }
    public class GetPlayFabIDsFromGameCenterIDsRequest : PlayFabRequestCommon { public List<string> GameCenterIDs { get; set; } }
    public class GetPlayFabIDsFromGoogleIDsRequest : PlayFabRequestCommon { public List<string> GoogleIDs { get; set; } }
    public class FacebookPlayFabIdPair { public string PlayFabId { get; set; } }
    public class GameCenterPlayFabIdPair { public string PlayFabId { get; set; } }
    public class GooglePlayFabIdPair { public string PlayFabId { get; set; } }
    public class GetPlayFabIDsFromFacebookIDsResult : PlayFabResultCommon { public List<FacebookPlayFabIdPair> Data { get; set; } }
    public class GetPlayFabIDsFromGameCenterIDsResult : PlayFabResultCommon { public List<GameCenterPlayFabIdPair> Data { get; set; } }
    public class GetPlayFabIDsFromGoogleIDsResult : PlayFabResultCommon { public List<GooglePlayFabIdPair> Data { get; set; } }

    // Friends
    public class FriendInfo
    {
        public string FriendPlayFabId { get; set; }
        public string Username { get; set; }
        public UserFacebookInfo FacebookInfo { get; set; }
    }
    public class GetFriendsListRequest : PlayFabRequestCommon { }
    public class GetFriendsListResult : PlayFabResultCommon { public List<FriendInfo> Friends { get; set; } }

    // Catalog and title data
    public class CatalogItemBundleInfo
    {
        public Dictionary<string, uint> BundledVirtualCurrencies { get; set; }
    }

    public class CatalogItem
    {
        public string ItemId { get; set; }
        public string ItemClass { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public List<string> Tags { get; set; }
        public Dictionary<string, uint> VirtualCurrencyPrices { get; set; }
        public CatalogItemBundleInfo Bundle { get; set; }
    }
    public class GetCatalogItemsRequest : PlayFabRequestCommon { public string CatalogVersion { get; set; } }
    public class GetCatalogItemsResult : PlayFabResultCommon { public List<CatalogItem> Catalog { get; set; } }
    public class GetTitleDataRequest : PlayFabRequestCommon { }
    public class GetTitleDataResult : PlayFabResultCommon { public Dictionary<string, string> Data { get; set; } }

    // Player data and statistics
    public class GetUserDataRequest : PlayFabRequestCommon
    {
        public List<string> Keys { get; set; }
        public string PlayFabId { get; set; }
    }
    public class GetUserDataResult : PlayFabResultCommon { public Dictionary<string, UserDataRecord> Data { get; set; } }
    public class UpdateUserDataRequest : PlayFabRequestCommon
    {
        public Dictionary<string, string> Data { get; set; }
        public UserDataPermission? Permission { get; set; }
    }
    public class UpdateUserDataResult : PlayFabResultCommon { }
    public class GetAccountInfoRequest : PlayFabRequestCommon
    {
        public string PlayFabId { get; set; }
        public string TitleDisplayName { get; set; }
    }
    public class GetAccountInfoResult : PlayFabResultCommon { public UserAccountInfo AccountInfo { get; set; } }
    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon { public string DisplayName { get; set; } }
    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon { }
    public class GetPlayerStatisticsRequest : PlayFabRequestCommon { }
    public class GetPlayerStatisticsResult : PlayFabResultCommon { public List<StatisticValue> Statistics { get; set; } }
    public class UpdatePlayerStatisticsRequest : PlayFabRequestCommon { public List<StatisticUpdate> Statistics { get; set; } }
    public class UpdatePlayerStatisticsResult : PlayFabResultCommon { }

    public class PlayerLeaderboardEntry
    {
        public int Position { get; set; }
        public int StatValue { get; set; }
        public string DisplayName { get; set; }
    }
    public class GetLeaderboardRequest : PlayFabRequestCommon
    {
        public string StatisticName { get; set; }
        public int StartPosition { get; set; }
        public int? MaxResultsCount { get; set; }
    }
    public class GetLeaderboardResult : PlayFabResultCommon { public List<PlayerLeaderboardEntry> Leaderboard { get; set; } }

    // Currencies and items
    public class AddUserVirtualCurrencyRequest : PlayFabRequestCommon
    {
        public string VirtualCurrency { get; set; }
        public int Amount { get; set; }
    }
    public class SubtractUserVirtualCurrencyRequest : PlayFabRequestCommon
    {
        public string VirtualCurrency { get; set; }
        public int Amount { get; set; }
    }
    public class ModifyUserVirtualCurrencyResult : PlayFabResultCommon { }
    public class GetUserInventoryRequest : PlayFabRequestCommon { }
    public class GetUserInventoryResult : PlayFabResultCommon
    {
        public List<ItemInstance> Inventory { get; set; }
        public Dictionary<string, int> VirtualCurrency { get; set; }
    }
    public class PurchaseItemRequest : PlayFabRequestCommon
    {
        public string ItemId { get; set; }
        public string VirtualCurrency { get; set; }
        public int Price { get; set; }
    }
    public class PurchaseItemResult : PlayFabResultCommon { }
    public class ConsumeItemRequest : PlayFabRequestCommon
    {
        public string ItemInstanceId { get; set; }
        public int ConsumeCount { get; set; }
    }
    public class ConsumeItemResult : PlayFabResultCommon { }
    public class ValidateGooglePlayPurchaseRequest : PlayFabRequestCommon
    {
        public string CurrencyCode { get; set; }
        public uint? PurchasePrice { get; set; }
        public string ReceiptJson { get; set; }
        public string Signature { get; set; }
    }
    public class ValidateGooglePlayPurchaseResult : PlayFabResultCommon { }

    // CloudScript and push
    public class ExecuteCloudScriptRequest : PlayFabRequestCommon
    {
        public string FunctionName { get; set; }
        public object FunctionParameter { get; set; }
        public CloudScriptRevisionOption? RevisionSelection { get; set; }
        public int? SpecificRevision { get; set; }
        public bool? GeneratePlayStreamEvent { get; set; }
    }
    /// <summary>FunctionResult is JSON: its ToString() gives the JSON text the callers parse.</summary>
    public class ExecuteCloudScriptResult : PlayFabResultCommon { public object FunctionResult { get; set; } }
    public class AndroidDevicePushNotificationRegistrationRequest : PlayFabRequestCommon
    {
        public string DeviceToken { get; set; }
        public bool? SendPushNotificationConfirmation { get; set; }
        public string ConfirmationMessage { get; set; }
    }
    public class AndroidDevicePushNotificationRegistrationResult : PlayFabResultCommon { }
}
