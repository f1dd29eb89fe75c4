/*
 * Keeps this object alive across scene loads and, once the game controller reports ready, runs
 * periodic work every frame: it flushes queued network calls, moves waiting data onto the call
 * stack, reloads the friend list and ticks the notification controller. onGameReady caches the
 * configured delays and the NetworkCalls instance and sets the started flag, and Update does
 * nothing until then. Losing focus or pausing forces a flush. On regaining focus the game reloads
 * if the time away exceeded the configured timeout, and otherwise it resyncs server time.
 */
using System;
using UnityEngine;
using BrareLix.Model;
using BrareLix.Core;
using BrareLix.Controller;
using BrareLix.Tools;

[RequireComponent (typeof (DontDestroyOnLoad))]
public class PersistantScript : MonoBehaviour {

	#region MB Overrides
	/// <summary>
	/// If the controller is already initialized the ready handler runs at once; otherwise it
	/// subscribes, and the handler unsubscribes itself so it runs once.
	/// </summary>
	private void Start () {
		DontDestroyOnLoad(gameObject);
		if (Singleton<GameController>.IsInitialized) {
			onGameReady();
		}
		else {
			Singleton<GameController>.Instance.OnGameReady += onGameReady;
		}
	}

	private void Update () {
		// _networkCalls and the delays are only set in onGameReady, so no frame work may run
		// before it.
		if(!_hasGameStarted){
			return;
		}
		updateNetworkCalls();
		refreshFriendList();
		checkNotificationController();
	}
	#endregion

	#region On events
	private void onGameReady(){
		Singleton<GameController>.Instance.OnGameReady -= onGameReady;
		_mapController = Singleton<GameController>.Instance.MapController;
		_mapController.OnEntityUpdate += onEntityUpdate;
		// These delays are compared against sums of Time.deltaTime, so they act as seconds.
		_flushDelay = GameController.CustomConfig.DelayNetworkApiCallSpeed;
		_dataSyncDelay = GameController.CustomConfig.DataSyncDelayNetworkRate;
		_friendSyncDelay = GameController.CustomConfig.DelaySyncFriendList;
		_networkCalls = Singleton<GameController>.Instance.NetworkController.NetworkCalls;
		_hasGameStarted = true;
	}

	private void OnApplicationFocus(bool pFocusStatus) {
		if (pFocusStatus) {
			if(Singleton<GameController>.IsInitialized) {
				if ((DateTime.UtcNow - _timeAppLostFocus).TotalSeconds > GameController.CustomConfig.TimeOutOnLostFocus) {
					GameController.Reload();
				}
				else {
					Singleton<GameController>.Instance.NetworkController.SyncTimeProvider();
				}
			}
		} 
		else {
			// Before the game is ready _networkCalls is still null, so there is nothing to flush;
			// the lost-focus time is recorded either way.
			if (_networkCalls != null) {
				forceFlushEverything();
			}
			TimeProvider.IsSynchingTime = true;
			_timeAppLostFocus = DateTime.UtcNow;
		}
	}

	private void OnApplicationPause(bool pauseStatus) {
		// Only pausing flushes; resuming (false) does nothing here.
		if (_networkCalls != null && pauseStatus) {
			forceFlushEverything();
		}
	}

	private void onEntityUpdate(EntityActionArgs pEntityActionArgs){
	}
	#endregion

	#region Private and protected
	private bool _hasGameStarted;
	private NetworkCalls _networkCalls;
	private DateTime _timeAppLostFocus;
	private float _timeSinceLastFlush;
	private float _timeSinceLastDataSync;
	private MapController _mapController;
	private float _timeSinceLastFriendRefresh;

	private int _friendSyncDelay;

	private float _flushDelay = 1f;
	private float _dataSyncDelay = 1f;

	private void updateNetworkCalls() {
		// The flush timer only advances while NetworkCalls is idle and resets only when Consume
		// returns true, so a failed Consume retries on the next idle frame; with _flushDelay 1, a
		// Consume is tried each idle frame from one idle second onward until one succeeds.
		if (!_networkCalls.IsBusy) {
			_timeSinceLastFlush += Time.deltaTime;
			if (_timeSinceLastFlush >= _flushDelay && _networkCalls.Consume()) {
				_timeSinceLastFlush = 0; // Success starts the wait
			}
		}
		// The data sync timer runs whether or not calls are busy, moving waiting data onto the
		// call stack that the flush step later consumes.
		_timeSinceLastDataSync += Time.deltaTime;
		if (_timeSinceLastDataSync >= _dataSyncDelay){
			_networkCalls.PutWaitiginDataToCallstack();
			_timeSinceLastDataSync = 0;
		}
	}

	private void forceFlushEverything() {
		// Waiting data is queued first so the single Consume that follows includes it.
		_networkCalls.PutWaitiginDataToCallstack();
		_networkCalls.Consume();
	}

	private void updateAssetBundle() {
		if (!Singleton<GameController>.IsInitialized) {
			return;
		}
	}

	private void refreshFriendList(){
		_timeSinceLastFriendRefresh += Time.deltaTime;
		// Strict comparison with the int delay: with 30, the list reloads once more than 30
		// accumulated seconds have passed.
		if (_timeSinceLastFriendRefresh > _friendSyncDelay){
			GameController.Instance.MainSocialController.LoadGameFriendList();
			_timeSinceLastFriendRefresh = 0;
		}
	}

	public void checkNotificationController(){
		Singleton<GameController>.Instance.NotificationController.Update();
	}
	#endregion
}
