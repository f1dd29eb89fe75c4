/*
 * Runs a friendly duel from the challenge to the start of the fight, working through the sibling
 * Matchmaking component. Init either sends a challenge (screen, eligibility checks, server
 * request, locking defense buildings) or shows the received-challenge dialog. The server callback
 * and the dialog answer start matchmaking. From then on Update polls matchmaking every frame: an
 * abort cancels the duel, and readiness zooms the camera out and creates the fight context. Once
 * the zoom-out ends, Update moves to the fight doors. setState sets the text, the exit button and
 * canClose, which OnClose reads. OnDestroy undoes the subscriptions, the notification and the
 * building locks.
 */
using BrareLix.Controller;
using BrareLix.Lang;
using BrareLix.Model;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Guarantees a Matchmaking component on the same object, so the GetComponent call in Awake never
/// comes back empty.
/// </summary>
[RequireComponent(typeof(Matchmaking))]
public class FriendlyDuelManager : SingletonMonoBehaviour<FriendlyDuelManager>
{
    /// <summary>
    /// NotInitialized is the enum default, so a fresh manager starts there and IsWaitingForDuel
    /// reports false until a state is set.
    /// </summary>
    private enum State
    {
        NotInitialized,

        Sending,
        SendingSucceeded,
        SendingFailed,

        StartingDuel_Animating,

        AlreadyWaitingForAnotherDuel,
    }


    /// <summary>
    /// Can be set in the inspector, but initSending replaces it with the Text found on the sending
    /// screen; setState writes to it only when it is not null.
    /// </summary>
    public Text Details;
    public Button ExitBackground;


    private State _currentState;

    private BaseNotificationController.Notification _fakeNotification;
    /// <summary>
    /// Becomes true once CreateFightContext succeeds, which switches Update from starting the fight
    /// to waiting for the zoom-out; while it is false and matchmaking stays ready, every frame
    /// repeats the zoom-out and the creation attempt.
    /// </summary>
    private bool _isFightContextCreated;

    /// <summary>
    /// Written only by setState and read by OnClose: true destroys the manager, false keeps it
    /// alive with its children hidden; it stays false until setState grants it.
    /// </summary>
    private bool canClose;

    private string OpponentPlayerName;

    private BaseScreenScript _cancelConfirmationScreen;

    private Matchmaking _matchmaking;

    /// <summary>
    /// Defense buildings locked by the sending path; stays null on the reception path, and
    /// OnDestroy makes each entry movable again.
    /// </summary>
    private List<EntityDefinitionModel> _previouslyMovableBuildings;

    protected override void Awake()
    {
        base.Awake();
        _matchmaking = GetComponent<Matchmaking>();
        // Init sets this type again, so both entry paths agree.
        _matchmaking.SelectedMatchmakingType = MatchmakingType.FriendlyDuel;
    }


    /// <summary>
    /// The order of checks matters: an abort is handled even during the door animation, and the
    /// animating state then blocks every later step.
    /// </summary>
    private void Update()
    {
        // Abort duel process
        if (_matchmaking.ShouldAbord)
        {
            CancelFriendlyDuel();
            return;
        }

        // Fight is started, wait for some trigger to display the fake fight
        if (_currentState == State.StartingDuel_Animating)
        {
            return;
        }


        // Wait for the end of the zoom out to get the hand of the player for the zoom
        if (_isFightContextCreated)
        {
            if (CameraController.Instance.IsZoomOutDone())
            {
                NewFightTransitionScreen.NextDestination = NewFightTransitionScreen.TransitionDestination.Fight;
                GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.DOORS, "FightEntryDoors");
                // The animating state sets canClose and makes later frames return early, even
                // though _isFightContextCreated stays true.
                setState(State.StartingDuel_Animating);
            }

            return;
        }

        // Start Matchmaking (not the battle scene !)
        if (_matchmaking.IsReady)
        {
            // Aborting any pending confirmation about leaving this fight, because it's too late anyway
            if (_cancelConfirmationScreen != null)
            {
                // The pending leave-the-fight confirmation is closed here so the player can't
                // cancel after matchmaking is ready.
                _cancelConfirmationScreen.GetComponent<BaseScreenScript>().CloseScreen();
                Destroy(_cancelConfirmationScreen);
            }

            var camera = CameraController.Instance;
            camera.StartZoomOut();

            _isFightContextCreated = CreateFightContext.StartFight<FriendlyFight>();
            if (_isFightContextCreated == true)
            {
                // Cancel any screen confirmation, dialog, ...
                GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, string.Empty, false, ScreenManager.LayerName.SUBSCREENS, ScreenManager.LayerName.CONFIRMATION, ScreenManager.LayerName.DOORS);

                // Allow all button click (display screens, fake opponents base, ...)
                BoomizInputModule.AddAllowedButton("dummy");
            }
        }
    }

    /// <summary>
    /// Each cleanup step is guarded so that destruction can't reach singletons or lists that were
    /// never created or are already gone.
    /// </summary>
    private void OnDestroy()
    {
        if (_fakeNotification != null && NotificationsPanel.IsInstantiated == true)
        {
            NotificationsPanel.Instance.DestroyNotification(_fakeNotification);
        }


        // Undoes the AddAllowedButton call made in Update.
        BoomizInputModule.ClearAllowedButtons();

        // Removing a handler that was never added leaves a C# event unchanged, so the reception
        // path can reach this safely.
        if (Singleton<GameController>.IsInitialized == true)
        {
            // Unsubscribe events
            GameController.Instance.ScreenManager.OnCheckIfAllowedToGotoScreen -= onCheckIfAllowedToGotoScreen;
            GameController.Instance.MapController.OnEntityUpdate -= onEntityUpdate;
        }

        // Reset the state of the defense (buildings can be moved)
        if (_previouslyMovableBuildings != null)
        {
            foreach (var building in _previouslyMovableBuildings)
            {
                // Entries come unchecked from GetEntityModel, so nulls are skipped here.
                if (building == null)
                {
                    continue;
                }

                building.IsMovable = true;
            }

            _previouslyMovableBuildings.Clear();
            _previouslyMovableBuildings = null;
        }
    }

    /// <summary>
    /// Precondition: no Photon connection; otherwise it logs and returns, leaving the state at
    /// NotInitialized. pOpponentName is used only in the waiting notification text.
    /// </summary>
    public void Init(string pFriendPlayfabID, bool pIsSending, string pOpponentName = "")
    {
        if (PhotonNetwork.connected ==  true)
        {
            CustomDebug.LogWarning("[FriendlyDuelManager] Asking for initialization while already connected to photon! Aborting this init...");
            return;
        }

        OpponentPlayerName = pOpponentName;

        _matchmaking.IsChallenging = pIsSending;
        _matchmaking.OpponentPlayfabId = pFriendPlayfabID;
        _matchmaking.SelectedMatchmakingType = MatchmakingType.FriendlyDuel;

        if (pIsSending == true)
        {
            initSending(pFriendPlayfabID);
        }
        else
        {
            initReception();
        }
    }

    /// <summary>
    /// On the sending screen canClose depends on the state; on the reception path it is never set,
    /// so accepting a challenge always takes the hide-children branch below.
    /// </summary>
    public void OnClose()
    {
        // Close the screens that have been opened
        GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, string.Empty);

        // Can close the fight window only if the player can't do anything
        if (canClose == true)
        {
            Destroy(gameObject);
            return;
        }

        // The manager stays active so that Update keeps polling matchmaking after its UI is
        // hidden.
        gameObject.SetActive(true);

        // If the main window can't be closed, it means the player is waiting for the beginning of the fight...
        // Disable all child, the fight UI will handle the display from now
        {
            var childrenCount = transform.childCount;
            for (int i = 0; i < childrenCount; ++i)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Cancel the duel : Stop asking for matchmaking and close the windows.
    /// </summary>
    public void CancelFriendlyDuel()
    {
        if (_matchmaking != null)
        {
            _matchmaking.CancelMatchmaking();
        }

        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.LeaveRoom();
        }

        // NotInitialized falls to setState's default branch, which writes "Unhandled state." and
        // sets canClose before the object is destroyed.
        setState(State.NotInitialized);
        Destroy(gameObject);
    }

    // Called by photon when the room is full (2 players)
    public void OnPhotonJoinRoomFailed(object[] pCodeAndMessage)
    {
        GameController.Instance.ScreenManager.ShowSimpleDialog(string.Empty, "$friendly_duel_canceled");
        CancelFriendlyDuel();
    }

    /// <summary>
    /// True in Sending, SendingSucceeded, StartingDuel_Animating and AlreadyWaitingForAnotherDuel.
    /// </summary>
    public bool IsWaitingForDuel()
    {
        return _currentState != State.NotInitialized
               && _currentState != State.SendingFailed;
    }
    #region internal Methods
    private void initSending(string pFriendPlayfabID)
    {
        // Display Screen
        var screen = GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "FriendlyDuelSending");
        if (screen != null)
        {
            // Expects the sending screen to hold a Panel child with a Details child that carries a
            // Text.
            Details = screen.transform.FindChild("Panel").FindChild("Details").GetComponent<Text>();
        }

        // Can't create a new friendly duel while one is already waiting
        if (PhotonNetwork.connected == true
                && PhotonNetwork.room != null)
        {
            // An open Photon room means a duel is already pending: only the message changes, and
            // no request is sent.
            setState(State.AlreadyWaitingForAnotherDuel);
            return;
        }
        else // Can fight (need defense and/or attack)
        {
            var canFightStatus = GameController.Instance.PlayerData.CanFight();
            if (canFightStatus == CanFightResult.AttackMissing)
            {
                // The warning returns leave the state, canClose and the buildings untouched, and
                // no request goes out.
                GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "WarningNomissile");
                return;
            }
            else if (canFightStatus == CanFightResult.DefenseMissing)
            {
                GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "WarningBunkerMissing");
                return;
            }
        }

        // Send requet
        GameController.Instance.NetworkController.SendFightRequest(onFightRequest_Callback, pFriendPlayfabID, string.Format(LocalizationManager.ToLocalized("$friendly_duel_notification_message"), LocalizationManager.ToLocalized("$PLAYER_NAME")));

        // Update state
        setState(State.Sending);
        // The player can move his defense while waiting, this can break the fight
        GameController.Instance.ScreenManager.OnCheckIfAllowedToGotoScreen += onCheckIfAllowedToGotoScreen;

        // Locks every defense entity already on the map and records it so OnDestroy can make it
        // movable again.
        _previouslyMovableBuildings = new List<EntityDefinitionModel>();
        foreach (var entity in GameController.Instance.PlayerData.defenseMapData.entitiesOnMap)
        {
            var building = SingletonMonoBehaviour<MapView>.Instance.GetEntityModel(entity);
            building.IsMovable = false;
            _previouslyMovableBuildings.Add(building);
        }
        // Also locks defense entities that are updated later, through onEntityUpdate.
        GameController.Instance.MapController.OnEntityUpdate += onEntityUpdate;
    }

    /// <summary>
    /// Ignores entities outside the defense map. An entity updated several times is added again
    /// each time, which is harmless because OnDestroy only sets the flag back to true.
    /// </summary>
    private void onEntityUpdate(EntityActionArgs pArgs)
    {
        if (GameController.Instance.PlayerData.defenseMapData.entitiesOnMap.Contains(pArgs.TargetEntity) == false)
        {
            return;
        }

        var building = SingletonMonoBehaviour<MapView>.Instance.GetEntityModel(pArgs.TargetEntity);
        building.IsMovable = false;
        _previouslyMovableBuildings.Add(building);
    }
    /// <summary>
    /// The early return means that setting the same state twice rewrites nothing. Example: Sending
    /// disables the exit button and sets canClose false; SendingSucceeded enables the button but
    /// still keeps canClose false.
    /// </summary>
    private void setState(State pNewState)
    {
        // Do not update the text if there is no changes
        if (_currentState == pNewState)
        {
            return;
        }

        _currentState = pNewState;

        switch (_currentState)
        {
            case State.Sending:
                if (Details != null)
                {
                    Details.text = LocalizationManager.ToLocalized("$friendly_duel_sending");
                }

                if (ExitBackground != null)
                {
                    ExitBackground.interactable = false;
                }

                canClose = false;

                break;
            case State.SendingFailed:
                if (Details != null)
                {
                    Details.text = LocalizationManager.ToLocalized("$friendly_duel_sending_failed");
                }

                if (ExitBackground != null)
                {
                    ExitBackground.interactable = true;
                }

                canClose = true;

                break;
            case State.SendingSucceeded:
                if (Details != null)
                {
                    Details.text = LocalizationManager.ToLocalized("$friendly_duel_sending_succeeded");
                }

                if (ExitBackground != null)
                {
                    ExitBackground.interactable = true;
                }

                // The button works, but with canClose false, OnClose hides the children instead of
                // destroying the manager, so matchmaking keeps running.
                canClose = false;

                break;
            case State.AlreadyWaitingForAnotherDuel:
                if (Details != null)
                {
                    Details.text = LocalizationManager.ToLocalized("$friendly_duel_sending_already_sent");
                }

                if (ExitBackground != null)
                {
                    ExitBackground.interactable = true;
                }

                canClose = true;
                break;
            case State.StartingDuel_Animating:
                canClose = true;
                break;
            default:
                if (Details != null)
                {
                    Details.text = "Unhandled state.";
                }

                if (ExitBackground != null)
                {
                    ExitBackground.interactable = true;
                }

                canClose = true;

                break;
        }
    }

    /// <summary>
    /// A null answer throws. Otherwise the answer's string form is parsed as JSON, and Success
    /// decides between starting matchmaking and SendingFailed.
    /// </summary>
    private void onFightRequest_Callback(object pServerAnswer)
    {
        if (pServerAnswer == null)
        {
            throw new System.Exception("[FriendlyDuelScreenBase] The server answer was null.");
        }

        CmdResultFightRequest serverAnswer = JsonUtility.FromJson<CmdResultFightRequest>(pServerAnswer.ToString());
        if (serverAnswer.Success == true)
        {
            setState(State.SendingSucceeded);
            _matchmaking.StartMatchmaking();

            var message = LocalizationManager.ToLocalized("$friendly_duel_waiting") + "\n" + "(" + OpponentPlayerName + ")";
            // The notification lasts for the configured friendly-fight timeout and is removed
            // again in OnDestroy.
            _fakeNotification = NotificationsPanel.Instance.CreateFakeNotification(LocalizationManager.ToLocalized("$friendly_duel_sending_title"), message, GameController.CustomConfig.TimeOutDelayFriendlyFight, NotificationType.WaitingForDuelResponse);
        }
        else
        {
            setState(State.SendingFailed);
            CustomDebug.LogWarningFormat("[FriendlyDuelScreenBase] Failed to challenge a friend: {0}", serverAnswer.Error);
        }
    }

    /// <summary>
    /// Subscribed while a challenge is pending: returning false blocks navigation to the two
    /// arsenal editing screens and shows a dialog instead; any other screen is allowed.
    /// </summary>
    private bool onCheckIfAllowedToGotoScreen(string pScreenName)
    {
        if (pScreenName == "ArsenalEditAttackMenu" || pScreenName == "ArsenalEditDefenseMenu")
        {
            GameController.Instance.ScreenManager.ShowSimpleDialog(string.Empty, "$cannot_edit_arsenal_waiting_duel");
            return false;
        }

        return true;
    }
    #endregion
    #region reception Methods

    private void initReception()
    {
        // Yes goes to onDuelResponseYes; No calls CancelFriendlyDuel, which destroys the manager.
        GameController.Instance.ScreenManager.ShowYesNoDialog("$friendly_duel_received_title",
                                                         "$friendly_duel_received_details",
                                                         onDuelResponseYes,
                                                         CancelFriendlyDuel);

    }

    /// <summary>
    /// Only Ok starts matchmaking and hides the UI. The warning cases open a screen and leave the
    /// manager alive without matchmaking.
    /// </summary>
    private void onDuelResponseYes()
    {
        var canFightStatus = GameController.Instance.PlayerData.CanFight();

        switch (canFightStatus)
        {
            case CanFightResult.Ok:
                _matchmaking.StartMatchmaking();
                OnClose();
                break;
            case CanFightResult.DefenseMissing:
                GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "WarningBunkerMissing");
                break;
            case CanFightResult.AttackMissing:
                GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "WarningNomissile");
                break;
        }
    }

    /// <summary>
    /// This will trigger a confirmation then call the callback in case of approval.
    /// </summary>
    /// <param name="pCallback">The delegate to invoke if the duel is cancelled</param>
    /// <param name="pSender">The target of the delegate</param>
    public void ShowCancelDuelConfirmationDialog(UnityEngine.Events.UnityAction pCallback, MonoBehaviour pSender)
    {
        // Kept so that Update can close the dialog if matchmaking becomes ready before the player
        // answers; the No branch passes null.
        _cancelConfirmationScreen = GameController.Instance.ScreenManager.ShowYesNoDialog(string.Empty,
                                                                  "$friendly_duel_confirm_cancel",
                                                                  () =>
                                                                  {
                                                                      CancelFriendlyDuel();


                                                                      if (pCallback != null)
                                                                      {
                                                                          // The callback is scheduled on pSender by name after
                                                                          // the smallest positive delay, instead of on this
                                                                          // manager, which CancelFriendlyDuel has just
                                                                          // destroyed.
                                                                          pSender.Invoke(pCallback.GetDelegateName(), float.Epsilon);
                                                                      }
                                                                  },
                                                                  null);

    }
    #endregion
}
