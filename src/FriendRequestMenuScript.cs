/*
 * Lists incoming friend requests as cartouches so the player can accept or reject them. The
 * requests come from the notification controller's friendship push requests. Up to
 * MAX_NUMBER_FRIEND sender IDs are joined into one comma list, their stats are fetched, and one
 * WAITING_FOR_RESPONSE cartouche is created or updated per entry. The list is fetched on the first
 * enable and again whenever push notifications are updated, and Pastille shows the count.
 * Accepting sends an add request, rejecting removes the request on the server, and both drop the
 * local push request.
 */
using BrareLix.Controller;
using BrareLix.Lang;
using PlayFab.ClientModels;
using PlayFab;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class FriendRequestMenuScript : FriendMenuScript
{
  #region publicAttributes

  /// <summary>
  /// Badge set to the number of returned requests and decremented on each accept, reject or
  /// RemoveRequest.
  /// </summary>
  public MapPastille Pastille;

  #endregion

  #region PrivateAttributes

  private FriendItemScript _friendRequestSent;
  /// <summary>
  /// Stays false until the first stats answer arrives, even an empty one, so OnEnable fetches again
  /// until then.
  /// </summary>
  private bool _isRefreshed;

  #endregion

  #region MonoBehaviorMethods

  protected override void Awake()
  {
    base.Awake();

    // Subscribed here and removed in OnDestroy, so a destroyed menu stops reacting to notification
    // updates.
    BrareLix.Controller.Singleton<GameController>.Instance.NotificationController.OnPushNotificationsUpdated += launchRefresh;
  }

  void OnDestroy()
  {
    BrareLix.Controller.Singleton<GameController>.Instance.NotificationController.OnPushNotificationsUpdated -= launchRefresh;
  }

  protected void OnEnable()
  {
    // Si la première fois qu on montre la page, on fait une requete au serveur pour avoir la bonne liste, sinon on se resert
    // de la liste précédente
    if (_isRefreshed == false)
      launchRefresh ();
    else
      refreshPosition (true);
  }

  #endregion

  #region DisplayIncomingFriendRequests
  protected void launchRefresh()
  {
    enableLoadingText (true, true, LocalizationManager.ToLocalized ("$loading"));

    List<Request> requests = BrareLix.Controller.Singleton<GameController>.Instance.NotificationController.GetPushNotificationRequests(NotificationType.friendship);

    string ids = string.Empty;

    // The same comma join as the friend list; example: senders x and y give "x,y".
    for (int it = 0; it < requests.Count && it < MAX_NUMBER_FRIEND; ++it) {
      ids += requests [it].args.PlayFabID;

      if (it + 1 < requests.Count && it + 1 < MAX_NUMBER_FRIEND) {
        ids += ",";
      }
    }

    if (!String.IsNullOrEmpty (ids)) {
      _networkController.FindFriendStats (refreshRequests, ids);
    } else {
      refreshRequests (null);
    }
  }

  private void refreshRequests(object pStatsFriends)
  {
    // Set before the null check, so an empty request list also counts as loaded.
    _isRefreshed = true;
    enableLoadingText (true, false, LocalizationManager.ToLocalized ("$nothing_to_display"));

    if (pStatsFriends == null)
      return;

    StatsFriends statFriends = new StatsFriends ();
    JsonUtility.FromJsonOverwrite (pStatsFriends.ToString (), statFriends);

    if (statFriends.playerStatistics == null)
      return;

    // The badge is set before the empty check, so zero returned entries set it to 0.
    Pastille.SetValue (statFriends.playerStatistics.Length);

    if (statFriends.playerStatistics.Length == 0)
      return;

    // Si la liste n'a pas encore été init, l'Init
    _cartouches = _cartouches ?? new List<FriendItemScript>();

    float pWaitDuration = 0;
    foreach(StatsFriend stats in statFriends.playerStatistics)
    {
      FriendItemScript item = _cartouches.Find (delegate (FriendItemScript f) {
        return f.PlayFabID == stats.PlayFabId;
      });

      // Create if doesn t exist
      if (item == null) {
        FriendItemScript friend = addFriendItem (stats, FriendItemScript.FriendStatus.WAITING_FOR_RESPONSE, pWaitDuration);
        putCartoucheInView (friend);

        pWaitDuration += WaitDurationBetweenEachItem;
      }
      else // Refresh
      {
        updateCartoucheDescription (item, stats);
      }
    }

    enableLoadingText (false, false);
    refreshPosition(true);
  }
    
  #endregion

  #region SendAndReceiveFriendRequest
  protected override void removeFromServer (string pPlayfabID)
  {
    _networkController.SendRemoveFriendRequest (null, pPlayfabID);
    Pastille.Decrement();
  }

  protected override void onCartoucheButtonPressed(FriendItemScript pCartouche)
  {
    // Accepting is refused at the friend cap, using the same check as the friend list menu.
    if (BaseSocialController.Friends.Count >= MAX_NUMBER_FRIEND) {
      BrareLix.Controller.Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog (LocalizationManager.ToLocalized ("$friend_limit_title"),
        LocalizationManager.ToLocalized ("$friend_limit_desc"),
        null,
        true);
    } else {
            _friendRequestSent = pCartouche;
      // The callback sets _friendRequestSent to this cartouche again, so the result applies to it
      // even if another press changed the field in the meantime.
      _networkController.SendAddFriendRequest(pResult => { _friendRequestSent = pCartouche; onAddFriendRequestCallback(pResult); }, pCartouche.PlayFabID, string.Format(LocalizationManager.ToLocalized("$friend_request_notification_message"), LocalizationManager.ToLocalized("$PLAYER_NAME")));

      List<Request> requests = BrareLix.Controller.Singleton<GameController>.Instance.NotificationController.GetPushNotificationRequests(NotificationType.friendship);
      // The sender's push request is dropped locally right after sending, without waiting for the
      // result.
      Request existing = requests.Find(r => r.args.PlayFabID == pCartouche.PlayFabID);
      if (existing != null)
      {
        BrareLix.Controller.Singleton<GameController>.Instance.NotificationController.RemovePushNotificationRequest (existing);
      }
		}
  }

  private void onAddFriendRequestCallback(object pResult)
  {
    if (pResult != null)
    {
      FriendRequestResult friendRequestSuccessResult = new FriendRequestResult();
      JsonUtility.FromJsonOverwrite(pResult.ToString(), friendRequestSuccessResult);

      if (_friendRequestSent != null)
      {

        // Both branches show the same title and text; only the now-friends case reloads the friend
        // list when the dialog closes.
        if(friendRequestSuccessResult.isNowFriend)
        {
            BrareLix.Controller.Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog(LocalizationManager.ToLocalized("$friend_request_title"),
                                                               LocalizationManager.ToLocalized("$friend_request_desc"),
                                                               delegate {
                                                                BrareLix.Controller.Singleton<GameController>.Instance.MainSocialController.LoadGameFriendList ();
                                                              },
                                                               true);
        }
        else {
          BrareLix.Controller.Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog(LocalizationManager.ToLocalized("$friend_request_title"),
                                                               LocalizationManager.ToLocalized("$friend_request_desc"),
                                                               null,
                                                               true);
        }

        // The accepted cartouche leaves with the hide animation, and the badge drops by one.
        RemoveCartouche(_friendRequestSent, false);
        _friendRequestSent = null;

        Pastille.Decrement();
      }
    }
    else
    {
      BrareLix.Controller.Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog(LocalizationManager.ToLocalized("$error_request_title"),
        LocalizationManager.ToLocalized("$error_request_desc"),
        null,
        true);
    }
  }
    

  protected override void onCartoucheCrossButtonPressed(FriendItemScript pCartouche)
  {
    // Passing true sends SendRemoveFriendRequest through removeFromServer, which also decrements
    // the badge.
    RemoveCartouche (pCartouche, true);

    var requests = BrareLix.Controller.Singleton<GameController>.Instance.NotificationController.GetPushNotificationRequests(NotificationType.friendship);
    Request existing = requests.Find(r => r.args.PlayFabID == pCartouche.PlayFabID);
    if (existing != null)
    {
      BrareLix.Controller.Singleton<GameController>.Instance.NotificationController.RemovePushNotificationRequest (existing);
    }
  }

  #endregion

  #region SearchInFriendRequestList

  public override void OnSearchUserPressed ()
  {
    // Filters only the shown requests; no server search happens here, and repeated searches are
    // not skipped.
    if (!string.IsNullOrEmpty (InputName.text)) {
      searchInCartouches (InputName.text);
    }
  }

  #endregion

  // Used when we already have a request and we want to remove it from the list of requests
  public void RemoveRequest(string pId)
  {
    // An unknown ID is ignored; a match is destroyed at once, without the hide animation or a
    // server call, and the badge drops by one.
    FriendItemScript found = _cartouches.Find (c => c.PlayFabID == pId);

    if (found != null) {
      RemoveCartouche (found, false, true);
      Pastille.Decrement ();
    }
  }
}
