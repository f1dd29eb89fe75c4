/*
 * Keeps scheduled local notifications for the Unity editor as JSON in PlayerPrefs instead of
 * showing them. The constructor loads the saved list. Each schedule or cancel edits that list and
 * saves it again through writeNotifs, which first prunes entries whose fire time has passed.
 */
namespace BrareLix.Controller
{
	#region Using

	using System;
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.SocialPlatforms;

	#endregion

	public class EditorNotificationController : BaseNotificationController
	{

		#region Constants & Read-Only

		private const string PLAYERPREFS_KEY = "notifs";

		#endregion

		#region Fields & Properties

		private EditorNotifications _notifications;

		#endregion

		#region Constructors

		public EditorNotificationController()
		{
			if (PlayerPrefs.HasKey(PLAYERPREFS_KEY))
			{
				string jsonNotifs = PlayerPrefs.GetString(PLAYERPREFS_KEY);
				_notifications = JsonUtility.FromJson<EditorNotifications>(jsonNotifs);
			}
			else
			{
				_notifications = new EditorNotifications();
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Does no platform registration; it only fetches the pending push requests.
		/// </summary>
		public override void InitRemoteNotification(bool pIsAlreadyAuthorized)
		{
			Init();
		}

		public override void ScheduleLocalNotification(string pId, string pMessage, long pDelayTicks)
		{
			// Stores an absolute fire time: a delay of 100,000,000 ticks (10 s) requested at local
			// time T gives T plus 10 s, in ticks.
			long fireDateTick = DateTime.Now.AddTicks(pDelayTicks).Ticks;
			Notification notif = new Notification
			{
				id = pId,
				message = pMessage,
				fireDateTicks = fireDateTick
			};
			_notifications.scheduled.Add(notif);
			writeNotifs();

			Debug.LogFormat("[EditorNotificationController] ScheduleLocalNotification({0}, {1}, {2});", pId, pMessage, pDelayTicks);
			base.ScheduleLocalNotification(pId, pMessage, pDelayTicks);
		}

		public override void CancelNotification(string pId)
		{
			Debug.LogFormat("[EditorNotificationController] CancelNotification({0});", pId);
			_notifications.scheduled.RemoveAll((n) => n.id == pId);
			writeNotifs();
			base.CancelNotification(pId);
		}

		public override List<Notification> GetScheduledNotifications()
		{
			// Returns the live list, not a copy. It may hold entries already due until the next
			// write prunes them.
			return _notifications.scheduled;
		}

		#endregion

		#region Private & Protected Methods

		private void writeNotifs()
		{
			long nowTicks = DateTime.Now.Ticks;
			// Expired entries are pruned only here, on each save, using local time, which is the
			// same clock used when scheduling.
			_notifications.scheduled.RemoveAll((n) => n.fireDateTicks <= nowTicks);
			PlayerPrefs.SetString(PLAYERPREFS_KEY, JsonUtility.ToJson(_notifications));
		}

		public override bool IsNotificationAllowed()
		{
			return true;
		}

		#endregion
		[Serializable]
		private class EditorNotifications
		{
			public List<BaseNotificationController.Notification> scheduled = new List<BaseNotificationController.Notification>();
		}
	}
}
