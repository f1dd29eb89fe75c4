/*
 * An editor-created asset holding build-wide settings. These cover service keys and a project id,
 * the asset bundle server location, a cache flag and a version. They also cover lobby size, fight
 * timeouts, network call and sync delays, store links and network lag thresholds. Values saved in
 * the asset take precedence over the field initializers shown here.
 */
using UnityEngine;
using BrareLix.Tools;
using BrareLix.Core;
using UnityEngine.Serialization;
using BrareLix.Controller;


[CreateAssetMenu(fileName = "CustomConfig.asset", menuName = "Boomiz/Create Custom Config File")]
public class CustomConfig : ScriptableObject
{
	//In inspector view
	public string playfabTitleData;

	[Header("Google Project ID")]
	public string GOOGLE_PROJECT_ID;

	[Header("Omniata Config")]
	public string OMNIATA_API_KEY;
	public BUILD_ANALYTICS_FLAG TypeOfBuild;

	[Header("AssetBundles config")]
	[FormerlySerializedAs("PrimaryAssetBundleServerURL")]
	public string assetBundleServerURL;
	public bool IgnoreCache;
	public VersionInfo version = (VersionInfo)"1.0.0";
	public int MinimumPlayerInLobby = 5;
	public float TimeOutDelayFightScene = 90f;
	public float TimeOutDelayFriendlyFight = 120f;
	public float TimeOutOnLostFocus = 30f;

	[Tooltip(" Delay in seconds between 2 call to the Playfab API ")]
	public int DelayNetworkApiCallSpeed = 2;

	[Tooltip("Delay in seconds between auto-saves on Playfab")]
	public int DataSyncDelayNetworkRate = 30;

	[Tooltip("Delay in seconds between refresh of the friend list")]
	public int DelaySyncFriendList = 45;

	[Header("Stores")]
	public string IOSShopLink = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
	public string AndroidShopLink = "market://details?id=YOUR_PACKAGE_ID";


	/// <summary>
	/// This is a read-only property returning a fixed literal, so Unity does not serialize it and
	/// it cannot be set in the inspector.
	/// </summary>
	public string FyberAppId
	{
		get { 			
			return "YOUR_FYBER_APP_ID";
		}
	}

	[Header("Network")]
	[Tooltip("Minimum lag value (in seconds) before trying to interpolate positions")]
	public float MinLagBeforeInterpolation = 0.1f;
	[Tooltip("Max waiting time while waiting a network response")]
	public float MaxPingResponseTime = 15f;
	[Tooltip("Max waiting time while waiting a network response")]
	public float MaxTimeoutResponseTime = 5f;


	public AssetBundleInfos assetBundleInfos = new AssetBundleInfos();


}
