/*
 * Shows the player's friend list as a column of cartouches and handles adding, removing and
 * challenging friends. On enable it rebuilds the list only when the game controller's
 * FriendListLastRefresh is newer than the stored _lastRefresh; otherwise it just lays out the
 * existing items again. A rebuild drops cartouches whose PlayFab ID is no longer in
 * BaseSocialController.FriendsList, joins up to MAX_NUMBER_FRIEND IDs into one comma list and
 * fetches their stats. It then creates or updates one cartouche per returned entry. A typed name
 * that contains '#' and is not already shown is looked up on the server and shown as one SEARCHED
 * cartouche above the list; any other search filters the cartouches already shown.
 */
using System;
using System.Linq;
using BrareLix.Lang;
using BrareLix.Model;
using BrareLix.Controller;
using PlayFab.ClientModels;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class FriendListMenuScript : FriendMenuScript
{
  #region Public Attributes

  /// <summary>
  /// Incoming request menu; the accepted player's request is removed from it when an add request
  /// makes both players friends at once.
  /// </summary>
  public FriendRequestMenuScript RequestMenu;
  /// <summary>
  /// Connect prompt, hidden when its OnConnected event fires, or on enable when the main social
  /// platform is "facebook" and already authenticated.
  /// </summary>
  public SocialButtonScript FacebookInsert;
  public Text PlayerFullName;
  public GameObject RefreshButton ;
	/// <summary>
	/// Cooldown in seconds between two manual refreshes; a press hides the button, and OnEnable
	/// shows it again once the cooldown has passed.
	/// </summary>
	public double RefreshButtonTimer = 60;

  #endregion

  #region Private Attributes

  /// <summary>
  /// Searched cartouche whose add request is in flight; set before sending and cleared in the
  /// result callback, so null means the result is not for an add started here.
  /// </summary>
  private FriendItemScript _friendRequestSent;
  /// <summary>
  /// UTC time of the last accepted refresh press; the DateTime default lets the first press
  /// through.
  /// </summary>
  private DateTime _timeRefreshButtonHit;

  #endregion

  #region Public Methods

  #endregion

  #region MonoBehavior Methods

  protected override void Awake()
  {
    base.Awake();

    // The title display name is tried first; the network controller's _namedRequest is used only
    // when that name is null or empty.
    PlayerFullName.text = BrareLix.Controller.Singleton<GameController>.Instance.PlayerData.AccountInfo.TitleInfo.DisplayName;

    if (String.IsNullOrEmpty(PlayerFullName.text) && !String.IsNullOrEmpty (BrareLix.Controller.Singleton<GameController>.Instance.NetworkController._namedRequest)) {
      PlayerFullName.text = BrareLix.Controller.Singleton<GameController>.Instance.NetworkController._namedRequest;
    }

    FacebookInsert.OnConnected += () =>
    {
      FacebookInsert.gameObject.SetActive (false);
    };

  }

  protected void OnEnable()
  {
    // A newer timestamp on the game controller means the friend list changed while this menu was
    // hidden.
    bool result = BrareLix.Controller.Singleton<GameController>.Instance.FriendListLastRefresh > _lastRefresh;

    // If nothing has changed since the last refresh, just refresh the position
    if (result)
    {
      launchRefresh ();
    }
    else
    {
      refreshPosition (true);

      // Example: with the default 60 s timer, a press made 45 s ago keeps the button hidden, and
      // one made 60 s or more ago shows it.
      if (_timeRefreshButtonHit + TimeSpan.FromSeconds (RefreshButtonTimer) <= System.DateTime.UtcNow) {
        RefreshButton.SetActive (true);
      }
    }

    if (BrareLix.Controller.Singleton<GameController>.Instance.MainSocialController.GetPlateformName () == "facebook" && BrareLix.Controller.Singleton<GameController>.Instance.MainSocialController.IsAuthenticated ()) {
      FacebookInsert.gameObject.SetActive (false);
    } else {
      FacebookInsert.gameObject.SetActive (true);
    }
  }

  public override void OnButtonRefresh()
  {
    // Presses inside the cooldown are ignored entirely, so no loading text or request is started.
    if (_timeRefreshButtonHit + TimeSpan.FromSeconds (RefreshButtonTimer) > System.DateTime.UtcNow)
      return;

    enableLoadingText (true, true, LocalizationManager.ToLocalized ("$loading"));

    _timeRefreshButtonHit = DateTime.UtcNow;

    BrareLix.Controller.Singleton<GameController>.Instance.MainSocialController.LoadGameFriendList();
    // launchRefresh runs when the social controller reports the list filled, and it unsubscribes
    // itself, so each accepted press adds a one-shot handler.
    BrareLix.Controller.Singleton<GameController>.Instance.MainSocialController.OnFriendListFilled += launchRefresh;

    RefreshButton.SetActive (false);

    base.OnButtonRefresh ();
  }

  protected void launchRefresh()
  {
    // Removing the handler first stops a handler added by OnButtonRefresh from running again on
    // later fills.
    BrareLix.Controller.Singleton<GameController>.Instance.MainSocialController.OnFriendListFilled -= launchRefresh;

    List<SocialFriend> friendList = BaseSocialController.FriendsList;

    // Cartouches whose PlayFabID matches no friend id are collected first and removed afterwards,
    // so _cartouches is not changed while it is being searched.
    List<FriendItemScript> toRemove = _cartouches.FindAll(
      delegate (FriendItemScript f) {
        return (friendList.Find (delegate (SocialFriend f2) {
         return f.PlayFabID == f2.id;
        }) == null);
      });

    // Records which refresh this list now reflects, so OnEnable skips the rebuild until the
    // controller's timestamp moves again.
    _lastRefresh = BrareLix.Controller.Singleton<GameController>.Instance.FriendListLastRefresh;

    enableLoadingText (true, true, LocalizationManager.ToLocalized ("$loading"));

    // Stale cartouches are removed locally only, without a server call, and with the hide
    // animation.
    toRemove.ForEach (r => RemoveCartouche (r, false, false));
    loadFriendsStats (friendList);
  }

  #endregion

  private void loadFriendsStats (List<SocialFriend> pFriends)
  {
    string ids = string.Empty;

    // Example: friends a, b and c give "a,b,c"; with 25 friends only the first 20 IDs are joined,
    // and no comma follows the 20th.
    for (int it = 0; it < pFriends.Count && it < MAX_NUMBER_FRIEND; ++it) {
      ids += pFriends [it].id;

      if (it + 1 < pFriends.Count && it + 1 < MAX_NUMBER_FRIEND) {
        ids += ",";
      }
    }

    // An empty friend list skips the request and goes straight to the empty state through
    // refreshFriends(null).
    if (!String.IsNullOrEmpty (ids)) {
      _networkController.FindFriendStats (refreshFriends, ids);
    } else {
      refreshFriends (null);
    }
  }

  private void refreshFriends (object pFriendsStats)
  {
    //If the stats equals to null, the list is just empty. Return
    enableLoadingText (true, false, LocalizationManager.ToLocalized ("$nothing_to_display"));
    if (pFriendsStats == null)
      return;

    // The result's string form is parsed as JSON into StatsFriends; a missing or empty
    // playerStatistics array leaves the nothing-to-display text visible.
    StatsFriends statFriends = new StatsFriends ();
    JsonUtility.FromJsonOverwrite (pFriendsStats.ToString (), statFriends);

    if (statFriends.playerStatistics == null || statFriends.playerStatistics.Length == 0)
      return;

    float pWaitDuration = 0;
    // enableImage flips after every returned entry, so the background Image is on for the 1st,
    // 3rd, 5th… rows and off for the others.
    bool enableImage = true;

    foreach(StatsFriend stats in statFriends.playerStatistics)
    {
      FriendItemScript item = _cartouches.Find (delegate (FriendItemScript f) {
        return f.PlayFabID == stats.PlayFabId;
      });

      // Create if doesn t exist
      if (item == null) {
        // pWaitDuration grows only when a cartouche is created, so new items get increasing delays
        // while updated ones add none.
        FriendItemScript friend = addFriendItem (stats, FriendItemScript.FriendStatus.FRIEND, pWaitDuration);
        putCartoucheInView (friend);

        friend.GetComponent<Image> ().enabled = enableImage;

        pWaitDuration += WaitDurationBetweenEachItem;
      }
      else // Refresh
      {
        updateCartoucheDescription (item, stats);
        item.GetComponent<Image> ().enabled = enableImage;
      }

      enableImage = !enableImage;
    }

    // Hides the loading text and snaps every item to its layout slot instantly.
    enableLoadingText (false, false);
    refreshPosition(true);
  }
    
  protected override void onCartoucheButtonPressed(FriendItemScript pCartouche)
  {
    // SEARCHED cartouches send a friend request, which is refused once Friends holds
    // MAX_NUMBER_FRIEND (20) entries; any other status starts a friendly duel.
    if (pCartouche.Status == FriendItemScript.FriendStatus.SEARCHED) {
      if (BaseSocialController.Friends.Count >= MAX_NUMBER_FRIEND) {
        BrareLix.Controller.Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog (LocalizationManager.ToLocalized ("$friend_limit_title"),
          LocalizationManager.ToLocalized ("$friend_limit_desc"),
          null,
          true);
        
			} else {
				_friendRequestSent = pCartouche;

				sendFriendRequest (pCartouche.PlayFabID);
			}
		} else {
			// A connected Photon client already in a room is treated as a pending duel, so a
			// second one is refused.
			if (PhotonNetwork.connected && PhotonNetwork.room != null) {
					BrareLix.Controller.Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog (LocalizationManager.ToLocalized("$friendly_duel_sending_title"),
						LocalizationManager.ToLocalized("$friendly_duel_already_pending"),
						null,
						true);

					return;
			}

			sendFightRequest (pCartouche.PlayFabID, pCartouche.Name.text);
		}
  }

  protected override void onCartoucheCrossButtonPressed(FriendItemScript pCartouche)
  {
    // A search result is only dismissed locally; a real friend goes through the confirmation popup
    // and is then removed on the server.
    if (pCartouche.Status == FriendItemScript.FriendStatus.SEARCHED) {
      RemoveCartouche (pCartouche, false);
    } else {
      AskForRemovingFriend (pCartouche);
    }
  }

  #region Send Requests

  private void sendFriendRequest(string pPlayfabID)
  {
    // The notification text is the localized request message, formatted with the localized
    // $PLAYER_NAME string.
    _networkController.SendAddFriendRequest(friendRequestResultCallback, pPlayfabID, string.Format(LocalizationManager.ToLocalized("$friend_request_notification_message"), LocalizationManager.ToLocalized("$PLAYER_NAME")));
  }

  void friendRequestResultCallback(object pResult)
  {
    // A null result is treated as a failed request and shows the generic error dialog.
    if (pResult != null)
    {
      FriendRequestResult friendRequestSuccessResult = new FriendRequestResult();
      JsonUtility.FromJsonOverwrite(pResult.ToString(), friendRequestSuccessResult);

      Debug.Log("[FriendListMenuScript] Error : " + friendRequestSuccessResult.Error);

      //It s an add friend request
      //If the request if for updating or removing as a friend, _friendSent is null
      if (_friendRequestSent != null)
      {
        // When the result says the pair are now friends, the matching incoming request is dropped
        // and closing the dialog reloads the friend list.
        if (friendRequestSuccessResult.isNowFriend)
        {
          RequestMenu.RemoveRequest (_friendRequestSent.PlayFabID);
          BrareLix.Controller.Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog(LocalizationManager.ToLocalized("$friend_request_title"),
                                                             LocalizationManager.ToLocalized("$friend_request_desc"),
                                                             delegate {
                                                              BrareLix.Controller.Singleton<GameController>.Instance.MainSocialController.LoadGameFriendList ();
                                                            },
                                                             true);
        }
        else
        {
          BrareLix.Controller.Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog(LocalizationManager.ToLocalized("$friend_request_title"),
                                                             LocalizationManager.ToLocalized("$friend_request_desc"),
                                                             null,
                                                             true);
        }

        // The searched cartouche is removed in both branches, and the field is cleared so a later
        // result is not applied to it.
        RemoveCartouche(_friendRequestSent, false);
        _friendRequestSent = null;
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
    
  private void sendFightRequest(string pPlayfabID, string pOpponentName)
  {
    // Hands the duel to the FriendlyDuelManager singleton with the target's ID and shown name.
    SingletonMonoBehaviour<FriendlyDuelManager>.Instance.Init(pPlayfabID, true, pOpponentName);
  }

  #endregion

  protected override void removeFromServer (string pPlayfabID)
  {
    // Sent with a null callback; the local Friends collection is updated at once, without waiting
    // for the server.
    _networkController.SendRemoveFriend (null, pPlayfabID);
    BaseSocialController.Friends.Remove (pPlayfabID);
  }

  #region User Research Methods

  public override void OnSearchUserPressed()
  {
    string name = InputName.text;
    // Blank input, a repeat of the last local search and the player's own display name are
    // ignored; _lastSearch is set only by searchInCartouches.
    if (string.IsNullOrEmpty(name) || _lastSearch == name || name == BrareLix.Controller.Singleton<GameController>.Instance.PlayerData.AccountInfo.TitleInfo.DisplayName)
      return;

    // Example: "Bob#12" with no such cartouche triggers GetAccountInfoByDisplayName, while "Bob"
    // only filters the shown cartouches.
    if (name.Contains ("#") && _cartouches.Find (c => c.Name.text == name) == null) {
      _networkController.GetAccountInfoByDisplayName (InputName.text, searchUserSuccessCallback, searchUserFailedCallback);
    } else {
      searchInCartouches (name);
    }
  }

  private void searchUserFailedCallback(PlayFabError pError)
  {
    ErrorText.ErrorText.text = LocalizationManager.ToLocalized("$no_user_found");
    ErrorText.StartDisplay();
  }

  private void searchUserSuccessCallback(UserAccountInfo pResult)
  {
    // The found account's stats are requested with its single PlayFab ID.
    _networkController.FindFriendStats (findUserStatsSuccessCallback, pResult.PlayFabId);
  }

  private void findUserStatsSuccessCallback(object pStats)
  {
    if (pStats == null)
      return;

    StatsFriends statFriends = new StatsFriends ();
    JsonUtility.FromJsonOverwrite (pStats.ToString (), statFriends);

    if (statFriends.playerStatistics == null || statFriends.playerStatistics.Length == 0)
      return;

    // Only the first statistics entry is used, since only one ID was requested.
    createUserSearchedItem (statFriends.playerStatistics[0]);

    enableLoadingText (false, false);
  }

  private void createUserSearchedItem(StatsFriend pStats)
  {
    // An existing search item is removed first, and the new one is created from the old item's
    // OnDestroyDelegate; by then _friendSearchItem is null, so that call takes the else branch.
    if (_friendSearchItem != null) {
      _friendSearchItem.OnDestroyDelegate += () => createUserSearchedItem (pStats);

      RemoveCartouche (_friendSearchItem, false);
      _friendSearchItem = null;

    }
    else {
      // SEARCHED items are not added to _cartouches, so they are tracked only through
      // _friendSearchItem and placed first in the layout.
      _friendSearchItem = addFriendItem(pStats, FriendItemScript.FriendStatus.SEARCHED);
      putCartoucheInView (_friendSearchItem);

      refreshPosition (false);
    }   
  }



  #endregion
}
