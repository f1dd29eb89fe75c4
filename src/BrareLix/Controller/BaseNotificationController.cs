/*
 * Base for the per-platform notification controllers. It keeps the list of pending push requests
 * fetched from the network controller and exposes events for scheduled, cancelled and received
 * notifications. Init or RefreshPushNotifications asks for the requests, and the callback
 * overwrites the shared PushNotifications object from the JSON result before raising
 * OnPushNotificationsUpdated. Subclasses do the platform work in their overrides and then call the
 * base ScheduleLocalNotification or CancelNotification to raise the matching event. Dispose drops
 * every subscriber at once.
 */
namespace BrareLix.Controller
{
	#region Using

	using BrareLix;
	using BrareLix.Core;

	using System;
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.Purchasing;

	#endregion

	public abstract class BaseNotificationController : IDisposable
	{
		private PushNotifications _pushNotifs;

		#region Public Methods

		/// <summary>
		/// Auto called handler for OnNotificationCreated
		/// </summary>
		/// <param name="pId"></param>
		/// <param name="pMessage"></param>
		/// <param name="pDelayTicks"></param>
		public event Action<string, string, long> OnNotificationCreated
		{
			add { OnNotificationCreated_Internal += value; }
			remove { OnNotificationCreated_Internal -= value; }
		}

		/// <summary>
		/// Auto called handler OnNotificationCancelled
		/// </summary>
		/// <param name="pId"></param>
		public event Action<string> OnNotificationCancelled
		{
			add { OnNotificationCancelled_Internal += value; }
			remove { OnNotificationCancelled_Internal -= value; }
		}

		public event Action<string> OnPushNotificationReceived
		{
			add { OnPushNotificationReceived_Internal += value; }
			remove { OnPushNotificationReceived_Internal -= value; }
		}

		public event Action OnPushNotificationsUpdated
		{
			add { OnPushNotificationsUpdated_Internal += value; }
			remove { OnPushNotificationsUpdated_Internal -= value; }
		}

		public void Init()
		{
			RefreshPushNotifications();
		}

		public void RefreshPushNotifications()
		{
			Singleton<GameController>.Instance.NetworkController.GetNotifications(refreshPushNotificationsCallback);
		}

		private void refreshPushNotificationsCallback(object pResult)
		{
			if (_pushNotifs == null)
			{
				_pushNotifs = new PushNotifications();
			}
			else if (_pushNotifs.requests != null)
			{
				// Clearing first matters because FromJsonOverwrite only replaces fields present in
				// the JSON; if the result lacked requests, stale entries would otherwise remain.
				_pushNotifs.requests.Clear();
			}

			// pResult is turned to text with ToString, so that text must be the JSON form of a
			// PushNotifications.
			JsonUtility.FromJsonOverwrite(pResult.ToString(), _pushNotifs);

			CustomDebug.Log("RefreshPush result : " + pResult.ToString());
			if (OnPushNotificationsUpdated_Internal != null)
			{
				OnPushNotificationsUpdated_Internal();
			}
		}

		/// <summary>
		/// Creates the holder on first access so callers never get null, though its requests list
		/// may still be null before any refresh.
		/// </summary>
		public PushNotifications GetPushNotifications()
		{
			if (_pushNotifs == null)
			{
				_pushNotifs = new PushNotifications();
			}

			return _pushNotifs;
		}

		public List<Request> GetPushNotificationRequests(NotificationType pType)
		{
			if (_pushNotifs == null || _pushNotifs.requests == null)
			{
				return new List<Request>();
			}
			// Flag match: a request is kept when every bit of its type is also set in pType. With
			// pType = A | B, requests of type A, B or A | B are kept, and a request whose type is
			// zero matches any pType.
			return _pushNotifs.requests.FindAll((req) => (pType & req.type) == req.type);
		}

		public void RemovePushNotificationRequest(Request pRequest)
		{
			// Removes by reference from the local copy only; nothing is sent to the network
			// controller.
			_pushNotifs.requests.Remove(pRequest);
		}

		public virtual void AllowNotifications()
		{
		}

		public virtual void InitRemoteNotification(bool pIsAlreadyAuthorized)
		{
		}

		public virtual void ScheduleLocalNotification(string pId, string pMessage, long pDelayTicks)
		{
			if (OnNotificationCreated_Internal != null)
			{
				OnNotificationCreated_Internal(pId, pMessage, pDelayTicks);
			}
		}

		public virtual void CancelNotification(string pEntityStateId)
		{
			if (OnNotificationCancelled_Internal != null)
			{
				OnNotificationCancelled_Internal(pEntityStateId);
			}
		}

		public abstract bool IsNotificationAllowed();
		public abstract List<Notification> GetScheduledNotifications();

		/// <summary>
		/// Subclasses wire this to their platform message callback. The refresh reports back
		/// through OnPushNotificationsUpdated, separately from the OnPushNotificationReceived
		/// raised here.
		/// </summary>
		protected void onPushNotificationReceived(string message)
		{
			Debug.LogFormat("[Notification Controller] onPushNotificationReceived({0})", message);
			RefreshPushNotifications();

			if (OnPushNotificationReceived_Internal != null)
				OnPushNotificationReceived_Internal(message);
		}

		#endregion

		private event Action<string, string, long> OnNotificationCreated_Internal;
		private event Action<string> OnNotificationCancelled_Internal;
		private event Action<string> OnPushNotificationReceived_Internal;
		private event Action OnPushNotificationsUpdated_Internal;

		/// <summary>
		/// Only drops subscribers; no other resources are released, and the controller stays
		/// usable.
		/// </summary>
		public void Dispose()
		{
			OnNotificationCancelled_Internal = null;
			OnNotificationCreated_Internal = null;
			OnPushNotificationReceived_Internal = null;
			OnPushNotificationsUpdated_Internal = null;
		}

		public virtual void Update()
		{
		}

		/// <summary>
		/// Entry for a scheduled local notification; the editor controller stores fireDateTicks as
		/// an absolute DateTime tick count.
		/// </summary>
		public class Notification
		{
			public string id;
			public string message;
			public long fireDateTicks;
			public float timerDisplay;
			public NotificationType type;
			public string SenderPlayFabID;
		}
	}

	/// <summary>
	/// These shapes are filled by JsonUtility, which maps by field name, so the field names must
	/// match the keys in the server result.
	/// </summary>
	[Serializable]
	public class PushNotifications
	{
		public List<Request> requests;
	}

	[Serializable]
	public class Request
	{
		public NotificationType type;
		public RequestArgs args;
		public Int64 timestamp;
	}

	[Serializable]
	public class RequestArgs
	{
		public string PlayFabID;
		public string Username;
	}
}
