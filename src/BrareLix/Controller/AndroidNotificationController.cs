/*
 * Bridges the shared notification controller to Android. Local notifications are scheduled and
 * cancelled through static calls on a Java plugin class, while remote push goes through the
 * PlayFab Android plugin and Google Cloud Messaging. Remote setup runs as a chain of callbacks:
 * InitRemoteNotification attaches handlers and starts the plugin, OnGCMReady asks for a token, and
 * OnGCMRegistration registers that token with PlayFab and then calls Init to pull the pending push
 * requests. Incoming messages go to the base class handler, which refreshes those requests. Each
 * scheduling or cancelling override calls its base method afterwards so the matching event fires.
 */
namespace BrareLix.Controller
{
	#region Using

	using System;
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.SocialPlatforms;
	using PlayFab;
	using PlayFab.ClientModels;

	#endregion
	
	public class AndroidNotificationController : BaseNotificationController
	{

		#region Constants & Read-Only

		// Constants
		public enum NotificationExecuteMode
		{
			Inexact = 0,
			Exact,
			ExactAndAllowWhileIdle
		}

		// Read-Only
		private const string FULL_CLASS_NAME = "io.brarelix.androidnotificationforunity.UnityNotificationManager";
		/// <summary>
		/// Activity named to the plugin as the one to open when a scheduled notification is tapped.
		/// </summary>
		private const string MAIN_ACTIVITY_CLASS_NAME = "com.unity3d.player.UnityPlayerActivity";

		/// <summary>
		/// The same numeric id is passed when scheduling and when cancelling, so a cancel addresses
		/// the notification that the string id created.
		/// </summary>
		private const int NOTIFICATION_ID = 0;
		
		// actual color value "white" in int
		private const int WHITE_FROM_COLOR32_TO_INT = unchecked((int)0xFFFFFFFF);

		#endregion

		#region Fields & Properties

		// Fields

		private AndroidJavaClass _pluginJavaClass;

		#endregion

		#region Constructor

		public AndroidNotificationController(string pSenderId)
		{
			// The Java class is bound once here and reused for every static call below.
			_pluginJavaClass = new AndroidJavaClass(FULL_CLASS_NAME);

			_googleSenderId = pSenderId;
		}

		#endregion 

		private string _googleSenderId;

		/// <summary>
		/// Handlers are attached before the plugin is started, so they are in place when it reports
		/// readiness, a token or a message.
		/// </summary>
		public override void InitRemoteNotification(bool pIsAlreadyAuthorized)
		{
			PlayFabGoogleCloudMessaging._RegistrationReadyCallback += OnGCMReady;
			PlayFabGoogleCloudMessaging._RegistrationCallback += OnGCMRegistration;
			PlayFabGoogleCloudMessaging._MessageCallback += onPushNotificationReceived;

			// When the device is not yet linked, the plugin is started only from the link
			// completion callback, so registration waits for the device link to finish.
			if (pIsAlreadyAuthorized)
			{
				PlayFabAndroidPlugin.Init(_googleSenderId);
				PlayFabAndroidPlugin.UpdateRouting(false);
			}
			else
			{
				Singleton<GameController>.Instance.NetworkController.LinkAndroidDevice(SystemInfo.deviceUniqueIdentifier, () =>
				{
					PlayFabAndroidPlugin.Init(_googleSenderId);
					PlayFabAndroidPlugin.UpdateRouting(false);
				});
			}

			base.InitRemoteNotification(pIsAlreadyAuthorized);
		}

		/// <summary>
		/// An error is only logged and does not stop the method; a non-empty token still gets
		/// registered.
		/// </summary>
		private void OnGCMRegistration(string pToken, string pError)
		{
			if(!string.IsNullOrEmpty(pError))
			{
				CustomDebug.LogWarning("[Android Notification Controller] On GCM Registration error : " + pError);
			}
			
			if (!string.IsNullOrEmpty(pToken))
			{
				Debug.Log("GCM Init Success");
				AndroidDevicePushNotificationRegistrationRequest req = new AndroidDevicePushNotificationRegistrationRequest();
				req.DeviceToken = pToken;
				// Asks PlayFab to send a confirmation push carrying the message below.
				req.SendPushNotificationConfirmation = true;
				req.ConfirmationMessage = "ItWorks !";
				PlayFabClientAPI.AndroidDevicePushNotificationRegistration(req, (AndroidDevicePushNotificationRegistrationResult result) =>
				{
					CustomDebug.Log("Android Registration: Android registration to push notification SUCCEED");
				}, (PlayFabError error) =>
				{
					CustomDebug.Log("Android Registration: Android registration to push notification FAILED.");
				});

				// Runs right after the request is sent, not after it succeeds, so pending push
				// requests are fetched even if the registration fails.
				Init();
			}
			else
			{
				Debug.Log("Push Token was null or empty: " + pError);
			}
		}

		private void OnGCMReady(bool status)
		{
			if (status)
			{
				CustomDebug.Log("[Android Notification Controller] On GCM Ready TRUE !");
				// The token comes back through OnGCMRegistration.
				PlayFabGoogleCloudMessaging.GetToken();
			}
			else
			{
				CustomDebug.LogError("[Android Notification Controller] status == false");
			}
		}

		/// <summary>
		/// Cancel a notification
		/// </summary>
		/// <param name="pId"></param>
		public override void CancelNotification(string pId)
		{
			CustomDebug.LogFormat("[AndroidNotificationController] CancelNotification(pId:{0});", pId);
			_pluginJavaClass.CallStatic("CancelNotification", pId, NOTIFICATION_ID);
			base.CancelNotification(pId);
		}

		/// <summary>
		/// Schedule a notification
		/// </summary>
		/// <param name="pMessage"></param>
		/// <param name="pDelayTicks"></param>
		public override void ScheduleLocalNotification(string pId, string pMessage, long pDelayTicks)
		{
			CustomDebug.LogFormat("[AndroidNotificationController] ScheduleLocalNotification(pId:{0}, pMessage:{1}, pDelayTicks:{2});", pId, pMessage, pDelayTicks);
			// The delay is converted from .NET ticks to milliseconds by integer division:
			// 600,000,000 ticks (60 s) divided by 10,000 ticks per millisecond gives 60,000 ms,
			// and any sub-millisecond remainder is dropped.
			_pluginJavaClass.CallStatic(
				"ScheduleNotification",
				pId, // id
				NOTIFICATION_ID, // notification id
				pDelayTicks / TimeSpan.TicksPerMillisecond, // delay
				"Boomiz", // title
				pMessage, // message
				WHITE_FROM_COLOR32_TO_INT, // background color
				"app_icon", // small icon
				"android_icon_fly", // big icon
				true, // play sound
				true, // vibrate
				true, // cancel when if clicked
				1, // number of notification
				MAIN_ACTIVITY_CLASS_NAME // class activity to open
				);
			base.ScheduleLocalNotification(pId, pMessage, pDelayTicks);
		}

		/// <summary>
		/// Returns a new empty list on each call; nothing is read back from the plugin.
		/// </summary>
		public override List<Notification> GetScheduledNotifications()
		{
			return new List<Notification>();
		}

		/// <summary>
		/// Reports permission as granted unconditionally.
		/// </summary>
		public override bool IsNotificationAllowed()
		{
			return true;
		}
	}
}
