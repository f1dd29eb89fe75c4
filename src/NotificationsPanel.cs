/*
 * Singleton panel that turns scheduled, locally created and push notifications into on-screen
 * cards. Every source appends Notification records to one schedule list. Each Update moves every
 * record whose fire time has passed into a pending queue of inactive views. It then activates
 * pending views in order while fewer than MaxNumOfDisplayedNotification are shown, and registers
 * each with the smooth layout controller. Nothing runs until init, which waits for the game
 * controller to be ready, and Update pauses while a fight view exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Lang;
using BrareLix.Model;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NotificationsPanel : SingletonMonoBehaviour<NotificationsPanel> {

    /// <summary>
    /// Upper bound on cards visible at once; further due notifications wait in the pending queue.
    /// </summary>
    public int MaxNumOfDisplayedNotification = 4;

    private GameObject _notificationModel;
    private List<NotificationView> _pendingNotification;
    private List<NotificationView> _displayedNotification;
    public SmoothUILayoutController SmoothUIController;

    private List<BaseNotificationController.Notification> _scheduleNotifs;
    private BaseNotificationController _notifController;
    /// <summary>
    /// Set at the end of init; Update does nothing before then, since the lists have not been
    /// created yet.
    /// </summary>
    private bool                       _isInit;


    private void Start()
    {
        // init needs the notification and asset bundle controllers, so it is deferred to
        // OnGameReady when the game controller is not yet initialized.
        if (GameController.IsInitialized)
            init();
        else
            GameController.Instance.OnGameReady += init;
    }

    private void init()
    {
        _notifController = GameController.Instance.NotificationController;
        _scheduleNotifs = _notifController.GetScheduledNotifications();
        _notificationModel = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "Notification");
        _displayedNotification = new List<NotificationView>(MaxNumOfDisplayedNotification);
        _pendingNotification = new List<NotificationView>();
        _notifController.OnNotificationCancelled += onNotifCancelled;
        _notifController.OnNotificationCreated += onNotifScheduled;
        _notifController.OnPushNotificationsUpdated += onPushNotifUpdated;

        SceneManager.sceneLoaded += onSceneLoaded;

        GameController.Instance.NotificationController.InitRemoteNotification(true);

        _isInit = true;
    }
    
    private void onSceneLoaded(Scene pLoadedScene, LoadSceneMode pLoadSceneMode)
    {
        if (pLoadedScene.name == "Fight")
        {
            // Walks backwards so RemoveAt does not shift entries still to be visited; displayed
            // cards are kept, and the panel is hidden until Map loads.
            for (int i = _pendingNotification.Count-1; i >= 0; --i)
            {
                if (_pendingNotification[i] != null)
                    Destroy(_pendingNotification[i].gameObject);
                _pendingNotification.RemoveAt(i);
            }

            gameObject.SetActive(false);
        }
        else if (pLoadedScene.name == "Map")
        {
            gameObject.SetActive(true);
        }
    }
    
    private void onNotifScheduled(string pId, string pMessage, long pDelayTicks)
    {
        // The fire date is server time plus the delay, in ticks; cards from this event display for
        // 2 seconds.
        long date = TimeProvider.GetServersNow().AddTicks(pDelayTicks).Ticks;
        _scheduleNotifs.Add(new BaseNotificationController.Notification{ id = pId, message = pMessage, fireDateTicks = date, timerDisplay = 2, type = NotificationType.local});
    }

    /// <summary>
    /// Schedules a caller-defined notification the same way and returns the record, so the caller
    /// can later pass it to DestroyNotification.
    /// </summary>
    public BaseNotificationController.Notification CreateFakeNotification(string pId, string pMessage, float pTimerDisplay, NotificationType pType, long pDelayTicks = 0)
    {
        BaseNotificationController.Notification notif = new BaseNotificationController.Notification
        {
            id = pId,
            message = pMessage,
            fireDateTicks = TimeProvider.GetServersNow().AddTicks(pDelayTicks).Ticks,
            timerDisplay = pTimerDisplay,
            type = pType
        };
        _scheduleNotifs.Add(notif);

        return notif;
    }

    private void onPushNotifUpdated()
    {
        PushNotifications pNotif = _notifController.GetPushNotifications();
        if(pNotif == null || pNotif.requests == null)
            return;
        foreach (var request in pNotif.requests)
        {
            BaseNotificationController.Notification model = new BaseNotificationController.Notification{ type = request.type, SenderPlayFabID = request.args.PlayFabID};
            switch (model.type)
            {
                case NotificationType.friendship:
                    model.message = string.Format(LocalizationManager.ToLocalized("$friend_request_notification_message"), request.args.Username);
                    break;
                case NotificationType.fight:
                    model.message = string.Format(LocalizationManager.ToLocalized("$friendly_duel_notification_message"), request.args.Username);
                    break;
            }
            
            // Milliseconds since the Unix epoch, matching request.timestamp; the remaining seconds
            // are the friendly fight timeout minus the request's age, so a 60 second timeout and a
            // request 15000 ms old leave 45 seconds.
            double serverNow = (TimeProvider.GetServersNow() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            double maxTimeSeconds = GameController.CustomConfig.TimeOutDelayFriendlyFight - (serverNow - request.timestamp) / 1000d;
            model.timerDisplay = (float)maxTimeSeconds;
            // Requests already past their timeout are dropped; the others display for the time
            // they have left.
            if (maxTimeSeconds > 0)
            {
                _scheduleNotifs.Add(model);
            }
        }
    }

    private void onNotifCancelled(string pId)
    {
        // Only the first record with that id is removed, and only while it is still scheduled;
        // cards already created are not affected.
        int index = _scheduleNotifs.FindIndex(n => n.id == pId);
        if(index > -1)
            _scheduleNotifs.RemoveAt(index);
    }
	
	// Update is called once per frame
	private void Update () {

        if (!_isInit || SingletonMonoBehaviour<FightView>.IsInstantiated)
            return;
        long serverCurrentTicks = TimeProvider.GetServersNow().Ticks;

	    for (int i = 0; i < _scheduleNotifs.Count; ++i)
	    {
	        var notif = _scheduleNotifs[i];
            // Entries not yet due stay in place; due entries are consumed even when no view is
            // created for them.
            if (notif == null || notif.fireDateTicks > serverCurrentTicks)
                continue;

            NotificationView notifView = createNotification(notif);
            if(notifView != null)
                _pendingNotification.Add(notifView);
            // Consumed entries are set to null and purged after the loop, so indices stay valid
            // during iteration.
            _scheduleNotifs[i] = null;
	    }
	    _scheduleNotifs.RemoveAll(n => n == null);

	    int count = _displayedNotification.Count;
        // Destroyed card objects compare equal to null under Unity's object equality, so they are
        // purged here, and the layout is refreshed only when something was removed.
        _displayedNotification.RemoveAll(n => n == null);
        if(count != _displayedNotification.Count)
            SmoothUIController.RefreshAll(false);

		while (_displayedNotification.Count < MaxNumOfDisplayedNotification
            && _pendingNotification.Count != 0)
        {
            // Pending cards are shown first in, first out; their GameObjects were created
            // inactive.
            NotificationView notif = _pendingNotification[0];
            _pendingNotification.RemoveAt(0);
            if( notif == null)
                continue;

            notif.gameObject.SetActive(true);
            _displayedNotification.Add(notif);
            SmoothUIController.AddElement(notif.GetComponent<SmoothUILayoutElement>());
        }
	}

    private NotificationView createNotification(BaseNotificationController.Notification pNotif)
    {
        // Returns null, and the caller drops the record, when the prefab did not load or the
        // display time is about zero.
        if (_notificationModel == null || Mathf.Approximately(pNotif.timerDisplay, 0))
            return null;
        GameObject notif = GameObject.Instantiate(_notificationModel);
        notif.SetActive(false);
        NotificationView notifView = notif.GetComponent<NotificationView>();
        notifView.Init(pNotif);
        Button action = notif.GetComponent<Button>();
        // The click handler captures this record and view, so each card routes to
        // notificationAction with its own data.
        action.onClick.AddListener(() => notificationAction(pNotif, notifView));
        return notifView;
    }

    private void notificationAction(BaseNotificationController.Notification pNotif, NotificationView pView)
    {
        // Friendship cards do nothing on click; fight cards start a friendly duel with the
        // sender's id before dismissing.
        switch (pNotif.type)
        {
            case NotificationType.WaitingForDuelResponse:
                SingletonMonoBehaviour<FriendlyDuelManager>.Instance.ShowCancelDuelConfirmationDialog(null, null);
                break;
            case NotificationType.local:
                pView.DestroyNotif();
                break;
            case NotificationType.friendship:
                break;
            case NotificationType.fight:
                SingletonMonoBehaviour<FriendlyDuelManager>.Instance.Init(pNotif.SenderPlayFabID, false, string.Empty);
                pView.DestroyNotif();
                break;
        }
    }

    public void DestroyNotification(BaseNotificationController.Notification pNotificationToDestroy)
    {
        // Visible cards are only told to play their destroy animation; pending ones were never
        // shown, so their object is destroyed at once.
        NotificationView notifView = _displayedNotification.Find(notif => notif.Notification == pNotificationToDestroy);
        if (notifView != null)
        {
            _displayedNotification.Remove(notifView);
            notifView.DestroyNotif();
        }
        else
        {
            notifView = _pendingNotification.Find(notif => notif.Notification == pNotificationToDestroy);
            if (notifView != null)
            {
                _pendingNotification.Remove(notifView);
                notifView.DestroyNotif();
                Destroy(notifView.gameObject);
            }
        }
    }

    private void OnDestroy()
    {
        // The handlers exist only once init has run, which a non-null controller indicates.
        if (_notifController != null)
        {
            _notifController.OnNotificationCancelled -= onNotifCancelled;
            _notifController.OnNotificationCreated -= onNotifScheduled;
            _notifController.OnPushNotificationsUpdated -= onPushNotifUpdated;
            SceneManager.sceneLoaded -= onSceneLoaded;           
        }
    }
}
