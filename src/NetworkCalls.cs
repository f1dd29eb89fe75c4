/*
 * Queues PlayFab client requests and sends them one at a time. Add first tries to fold a request
 * into a NetworkCallMerger, which collects user data, statistics, net currency changes and two
 * kinds of cloud script call. A request the merger refuses, or any Critical request, first pushes
 * the pending batch onto the list as one "UpdateUserMultipleData" cloud script call, then queues
 * itself and calls Consume. Consume takes the head of the list, sets _isFlushing and hands the
 * request to doCall. Each success handler clears the flag and runs the request's delegate, but
 * none of them calls Consume, so the next item goes out only on a later Consume call.
 */
using System;
using PlayFab.ClientModels;
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using BrareLix.Core;
using System.Linq;

using NetworkRunScriptDelegate = BrareLix.Controller.NetworkController.NetworkRunScriptDelegate;
    
public class NetworkCalls
{
    /// <summary>
    /// When false, Add drops every request at once. The field is static, so the setting covers all
    /// instances.
    /// </summary>
    public static bool IsEnable = true; 

    /// <summary>
    /// One queued request, with its type and an optional delegate that the success handler runs
    /// through DynamicInvoke.
    /// </summary>
    class NetworkCallObject
    {
        public NetworkCallType type;
        public object Request;
        public Delegate Callback;

        public override string ToString()
        {
            return string.Format("[{0}] {1} - Callback:{2}",type,Request.ToString(),Callback == null ? "NO" : "YES");
        }

        /// <summary>
        /// True only for the PlayerStats and UserData types.
        /// </summary>
        internal bool IsMergePossile()
        {
            return type == NetworkCallType.PlayerStats ||
                   type == NetworkCallType.UserData;
        }
    }

    /// <summary>
    /// Accumulates mergeable requests in _currentCalls until Flush. MergedCount counts the requests
    /// it accepted and Callbacks collects their delegates for the batch call.
    /// </summary>
    class NetworkCallMerger
    {
        /// <summary>
        /// Payload of the batch cloud script call, passed as its FunctionParameter. UserDataCalls
        /// keeps the latest value per key, PlayerStatsCalls the latest update per statistic,
        /// CurrencyChange the net change per currency, and UserReadOnlyDataCalls the parameter
        /// objects per function name.
        /// </summary>
        public struct Data
        {
            public Dictionary<string, string> UserDataCalls;
            public UpdatePlayerStatisticsRequest PlayerStatsCalls;
            public Dictionary<string, float> CurrencyChange;
            public Dictionary<string, List<object>> UserReadOnlyDataCalls;
        }

        Data _currentCalls;

        /// <summary>
        /// After each Flush this holds exactly one entry, the set that was just replaced. For the
        /// Flush run by the constructor, that entry is a default Data with null fields.
        /// </summary>
        List<Data> _history;

        public int MergedCount;

        public List<Delegate> Callbacks;

        public NetworkCallMerger()
        {
            _history = new List<Data>();
            Flush();
        }

        /// <summary>
        /// Moves the current set into _history before replacing it, then starts empty collections.
        /// It also replaces Callbacks with a new list instead of clearing it, so a list taken
        /// earlier keeps its delegates.
        /// </summary>
        public void Flush()
        {
            _history.Clear();
            _history.Add(_currentCalls);

            _currentCalls = new Data();

            _currentCalls.UserDataCalls = new Dictionary<string, string>();
            _currentCalls.PlayerStatsCalls = null;
            _currentCalls.CurrencyChange = new Dictionary<string, float>();
            _currentCalls.UserReadOnlyDataCalls = new Dictionary<string, List<object>>();

            MergedCount = 0;
            Callbacks = new List<Delegate>();
        }

        /// <summary>
        /// Returns true when the request was folded in. On false, MergedCount and Callbacks are
        /// unchanged and the caller must send the request on its own.
        /// </summary>
        public bool MergeCall(NetworkCallType pType, object pRequest, Delegate pCallback = null)
        {
     
            switch (pType)
            {
                case NetworkCallType.UserData:
                    // A later value for the same key overwrites the earlier one. For example,
                    // "a"="1" and then "a"="2" leaves "2".
                    foreach (var kvp in ((UpdateUserDataRequest)pRequest).Data)
                    {
                        if (!_currentCalls.UserDataCalls.ContainsKey(kvp.Key))
                        {
                            _currentCalls.UserDataCalls.Add(kvp.Key,kvp.Value);
                            continue;
                        }

                        _currentCalls.UserDataCalls[kvp.Key] = kvp.Value;
                    }
                    break;

                case NetworkCallType.PlayerStats:
                    // The statistics request is created lazily, on the first PlayerStats merge
                    // after a Flush.
                    if (_currentCalls.PlayerStatsCalls == null)
                    {
                        _currentCalls.PlayerStatsCalls = new UpdatePlayerStatisticsRequest();
                        _currentCalls.PlayerStatsCalls.Statistics = new List<StatisticUpdate>();
                    }
                    foreach (var stat in ((UpdatePlayerStatisticsRequest)pRequest).Statistics)
                    {
                        // Removes any earlier update for this statistic name before appending.
                        // Only the newest update per name survives, and it moves to the end of the
                        // list.
                        _currentCalls.PlayerStatsCalls.Statistics.RemoveAll(s => s.StatisticName == stat.StatisticName);
                        _currentCalls.PlayerStatsCalls.Statistics.Add(stat);
                    }
                    break;

                case NetworkCallType.PayCurrency:

                    // A payment is stored as a negative amount. Paying 30 and then 20 of the same
                    // currency leaves -50.
                    int iAmountToSub = ((SubtractUserVirtualCurrencyRequest)pRequest).Amount;
                    string sCurrencyType =((SubtractUserVirtualCurrencyRequest)pRequest).VirtualCurrency;

                    if (!_currentCalls.CurrencyChange.ContainsKey(sCurrencyType))
                    {
                        _currentCalls.CurrencyChange.Add(sCurrencyType,-iAmountToSub);
                        break;
                    }

                    _currentCalls.CurrencyChange[sCurrencyType] -= iAmountToSub;
                    break;

                // Rewards share the dictionary with payments, so they net out. After the payments
                // above, a reward of 100 leaves +50.
                case NetworkCallType.RewardCurrency:
                    int iAmountToAdd = ((AddUserVirtualCurrencyRequest)pRequest).Amount;
                    string sCurrencyTyp = ((AddUserVirtualCurrencyRequest)pRequest).VirtualCurrency;

                    if (!_currentCalls.CurrencyChange.ContainsKey(sCurrencyTyp))
                    {
                        _currentCalls.CurrencyChange.Add(sCurrencyTyp, iAmountToAdd);
                        break;
                    }

                    _currentCalls.CurrencyChange[sCurrencyTyp] += iAmountToAdd;
                    break;


                // Only changeStateEntity and moveEntity merge; any other function name returns
                // false. Each list keeps one parameter per (mapType, id) pair, and a later call
                // replaces the earlier one in place.
                case NetworkCallType.ScriptCall:
                    var already = (ExecuteCloudScriptRequest)pRequest;
                    int entity_id = -1;
                    int map_type = -1;

                    if (already.FunctionName == "changeStateEntity")
                    {
                        entity_id = ((CmdParamDoActionOnEntity)already.FunctionParameter).id;
                        map_type = ((CmdParamDoActionOnEntity)already.FunctionParameter).mapType;

                        if (!_currentCalls.UserReadOnlyDataCalls.ContainsKey(already.FunctionName))
                        {
                            _currentCalls.UserReadOnlyDataCalls.Add(already.FunctionName, new List<object> { already.FunctionParameter });
                        }
                        else if (_currentCalls.UserReadOnlyDataCalls.Count > 0)
                        {
                            // Looks for an earlier parameter object with the same mapType and id.
                            // -1 means this entity has no pending entry yet, so the parameter is
                            // appended.
                            int index = _currentCalls.UserReadOnlyDataCalls[already.FunctionName].FindIndex((obj) => ((CmdParamDoActionOnEntity)obj).mapType == map_type &&
                                                                                                                    ((CmdParamDoActionOnEntity)obj).id == entity_id);
                            if (index != -1)
                            {
                                _currentCalls.UserReadOnlyDataCalls[already.FunctionName][index] = already.FunctionParameter;
                            }
                            else
                            {
                                _currentCalls.UserReadOnlyDataCalls[already.FunctionName].Add(already.FunctionParameter);
                            }
                        }
                    }
                    else if (already.FunctionName == "moveEntity")
                    {
                        entity_id = ((CmdParamMoveEntity)already.FunctionParameter).id;
                        map_type = ((CmdParamMoveEntity)already.FunctionParameter).mapType;

                        if (!_currentCalls.UserReadOnlyDataCalls.ContainsKey(already.FunctionName))
                        {
                            _currentCalls.UserReadOnlyDataCalls.Add(already.FunctionName, new List<object> { already.FunctionParameter });
                        }
                        else if (_currentCalls.UserReadOnlyDataCalls.Count > 0)
                        {
                            int index = _currentCalls.UserReadOnlyDataCalls[already.FunctionName].FindIndex((obj) => ((CmdParamMoveEntity)obj).mapType == map_type &&
                                                                                                                    ((CmdParamMoveEntity)obj).id == entity_id);
                            if (index != -1)
                            {
                                _currentCalls.UserReadOnlyDataCalls[already.FunctionName][index] = already.FunctionParameter;
                            }
                            else
                            {
                                _currentCalls.UserReadOnlyDataCalls[already.FunctionName].Add(already.FunctionParameter);
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                                      
                    break;

                case NetworkCallType.PurchaseAndConsumeItem:
                    return false; // Should not be merged

                case NetworkCallType.ConsumeItem:
                    return false; // Should not be merged

                default: // For all unmanaged cases
                    return false;                    
            }

            // Counts each accepted request, even one that only replaced an earlier value.
            // PutWaitiginDataToCallstack relies on this count to decide whether a batch exists.
            MergedCount ++;
            if (pCallback != null)
            {
                Callbacks.Add(pCallback);
            }
            return true;
        }

        /// <summary>
        /// Builds the batch from copies of the current collections, so Flush's fresh collections
        /// don't change it. The copies are shallow: the inner lists of UserReadOnlyDataCalls and
        /// the StatisticUpdate objects are shared with the set that Flush moves into _history.
        /// </summary>
        public NetworkCallObject GetNetworkCallObject(bool pFlush = true)
        {
            // Create the cloud script call
            var result = new Data();

            result.CurrencyChange = _currentCalls.CurrencyChange.Count > 0
                                        ? new Dictionary<string, float>(_currentCalls.CurrencyChange)
                                        : new Dictionary<string, float>();

            result.UserDataCalls = _currentCalls.UserDataCalls.Count > 0
                                ? new Dictionary<string, string>(_currentCalls.UserDataCalls)
                                : new Dictionary<string, string>();

            // The result always has a statistics request, with an empty list when no statistics
            // were merged.
            result.PlayerStatsCalls = new UpdatePlayerStatisticsRequest();
            result.PlayerStatsCalls.Statistics = _currentCalls.PlayerStatsCalls != null
                                                     ? new List<StatisticUpdate>(_currentCalls.PlayerStatsCalls.Statistics)
                                                     : new List<StatisticUpdate>();

            result.UserReadOnlyDataCalls = _currentCalls.UserReadOnlyDataCalls != null
                                                     ? new Dictionary<string, List<object>>(_currentCalls.UserReadOnlyDataCalls)
                                                     : new Dictionary<string, List<object>>();

            // Callback is left null here; PutWaitiginDataToCallstack attaches the delegate that
            // fans out to the merged callbacks.
            var cloudScriptCall = new NetworkCallObject()
                                      {
                                          type = NetworkCallType.ScriptCall,
                                          Request =
                                              new ExecuteCloudScriptRequest()
                                                  {
                                                      FunctionName = "UpdateUserMultipleData",
                                                      FunctionParameter = result,
                                                      GeneratePlayStreamEvent = true
                                                  }
                                      };
            
            // With pFlush false, the pending set stays in place, so a later call would build a
            // batch from the same requests again.
            if (pFlush)
            {
                Flush();
            }

            return cloudScriptCall;
        }
    }

    /// <summary>
    /// Used first in, first out: Consume always takes index 0 and Add appends at the end.
    /// </summary>
    private List<NetworkCallObject> _callStack;
    private NetworkCallMerger networkCallMerger;

    /// <summary>
    /// Busy is raised each time Consume dequeues an item. Idle is raised when Consume finds the
    /// list empty while nothing is in flight.
    /// </summary>
    private Action onNetworkBusy_Internal;
    public event Action OnNetworkBusy { add { onNetworkBusy_Internal += value; } remove { onNetworkBusy_Internal -= value; } }
    private Action onNetworkIdle_Internal;
    public event Action OnNetworkIdle { add { onNetworkIdle_Internal += value; } remove { onNetworkIdle_Internal -= value; } }

    public NetworkCalls()
    {
        _callStack = new List<NetworkCallObject>();
        networkCallMerger = new NetworkCallMerger();
    }

    /// <summary>
    /// True from the moment a request is dispatched until its PlayFab success handler runs. While
    /// it is true, Consume returns false without dequeuing.
    /// </summary>
    bool _isFlushing;
    public bool IsBusy
    {
        get { return _isFlushing; }
    }

    public void OnCloudScriptMergeResult(object result)
    {
        
    }

    /// <summary>
    /// Callbacks is read before GetNetworkCallObject(true) because Flush then replaces it with a
    /// new list; the closure keeps the old one. A merged delegate with no parameters is invoked
    /// with none, and any other gets the cloud script FunctionResult as its single argument.
    /// </summary>
    public void PutWaitiginDataToCallstack()
    {
        if (networkCallMerger.MergedCount > 0)
        {
            var mergedCallbacks = networkCallMerger.Callbacks;
            var mergeCall = networkCallMerger.GetNetworkCallObject(true);
            mergeCall.Callback = new NetworkRunScriptDelegate((r) =>
            {
                this.OnCloudScriptMergeResult(r);
                foreach (var c in mergedCallbacks)
                {
                    c.DynamicInvoke(c.Method.GetParameters().Length == 0 ? new object[0] : new object[] { r });
                }
            });
            _callStack.Add(mergeCall);

            Debug.Log("Merged network calls added to callstack");
        }
        else
        {
            Debug.Log("No network call to process");
        }
    }

    /// <summary>
    /// Pending merged requests are queued ahead of this one, so the server receives them before it,
    /// in the order they were added.
    /// </summary>
    public void Add(NetworkCallType pType, object pRequest, Delegate pCallback = null, NetworkCallPriority pPriority = NetworkCallPriority.Normal)
    {
        if (!IsEnable) return;

        // Because of the short-circuit, a Critical request never reaches MergeCall, even when its
        // type could merge.
        if (pPriority == NetworkCallPriority.Critical || !networkCallMerger.MergeCall(pType, pRequest, pCallback))
        {
            PutWaitiginDataToCallstack();
            _callStack.Add(new NetworkCallObject { type = pType, Request = pRequest, Callback = pCallback });
            // When a request is already in flight, this Consume returns at once and the new item
            // waits in the list.
            Consume();
        }
    }

    public bool Consume()
    {
        if (_isFlushing)
        {
            return false;
        }

        if (_callStack.Count == 0)
        {
            if (onNetworkIdle_Internal != null)
                onNetworkIdle_Internal();

            // An empty list raises the idle event and returns false.
            return false; // Nothing left to flush
        }

        if (onNetworkBusy_Internal != null)
            onNetworkBusy_Internal();

        NetworkCallObject firstRequest = _callStack.First();
        _callStack.RemoveAt(0);

        // A null entry is skipped by trying the next item.
        if (firstRequest == null)
        {
            return Consume();
        }

        // Set before doCall runs. The PurchaseAndConsumeItem branch calls Add, whose Consume must
        // find the flag set so that the consume request waits instead of being sent at the same
        // time.
        _isFlushing = true;

        CustomDebug.LogFormat("flushing network call of type '{0}'", firstRequest.type);
        doCall(firstRequest);

        return true;
    }

    void doCall(NetworkCallObject pFirst)
    {
        UnityEngine.Debug.LogFormat("[NetworkCallObject] Type:{0}, Request:{1}, Callback:{2}", pFirst.type.ToString(), pFirst.Request == null ? "NULL" : pFirst.Request.ToString(), pFirst.Callback == null ? "NULL" : pFirst.Callback.GetDelegateName());
        switch (pFirst.type)
        {
            // Payment, reward, user data and statistics requests invoke their delegate with no
            // arguments after clearing the flag.
            case NetworkCallType.PayCurrency:
                PlayFab.PlayFabClientAPI.SubtractUserVirtualCurrency(
                    (SubtractUserVirtualCurrencyRequest)pFirst.Request, (result) =>
                    {
                        _isFlushing = false;

                        if (pFirst.Callback != null)
                        {
                            pFirst.Callback.DynamicInvoke();
                        }

                    }, GameController.Instance.NetworkController.OnErrorCallback);
                break;

            case NetworkCallType.RewardCurrency:
                PlayFab.PlayFabClientAPI.AddUserVirtualCurrency(
                	(AddUserVirtualCurrencyRequest)pFirst.Request, (result) =>
                	{
						_isFlushing = false;
						
						if (pFirst.Callback != null)
						{
							pFirst.Callback.DynamicInvoke();
						}

                	}, GameController.Instance.NetworkController.OnErrorCallback);
                break;


            case NetworkCallType.UserData:

                PlayFab.PlayFabClientAPI.UpdateUserData(
                    (UpdateUserDataRequest)pFirst.Request, (result) =>
                    {
                    
                   	 _isFlushing = false;

                        if (pFirst.Callback != null)
                        {
                            pFirst.Callback.DynamicInvoke();
                        }

                    }, GameController.Instance.NetworkController.OnErrorCallback);

                break;

            case NetworkCallType.PlayerStats:

                PlayFab.PlayFabClientAPI.UpdatePlayerStatistics(
                    (UpdatePlayerStatisticsRequest)pFirst.Request, (result) =>
                    {

                    	_isFlushing = false;

                    	if (pFirst.Callback != null)
                    	{
                    	    pFirst.Callback.DynamicInvoke();
                    	}

                    }, GameController.Instance.NetworkController.OnErrorCallback);

                break;

            case NetworkCallType.ScriptCall:

                var request = (ExecuteCloudScriptRequest)pFirst.Request;

                // A ServerScriptVersion of -1 selects the latest cloud script revision; any other
                // value pins the call to that revision.
                if (TitleData.Instance.Current.ServerScriptVersion == -1)
                {
                    request.RevisionSelection = CloudScriptRevisionOption.Latest;
                }
                else
                {
                    request.RevisionSelection = CloudScriptRevisionOption.Specific;
                    request.SpecificRevision = TitleData.Instance.Current.ServerScriptVersion;
                }

                CustomDebug.LogFormat("flushing script call with action '{0}'",request.FunctionName);

                PlayFab.PlayFabClientAPI.ExecuteCloudScript(
                    request,
                    (result) =>
                    {
                        _isFlushing = false;

                        if (pFirst.Callback != null)
                        {
                            // Script calls pass FunctionResult to the delegate, which the
                            // merged-batch delegate then hands on to each collected callback.
                            pFirst.Callback.DynamicInvoke(result.FunctionResult);
                        }

                    }, GameController.Instance.NetworkController.OnErrorCallback
                );
                break;

            case NetworkCallType.PurchaseAndConsumeItem:

                // Before sending the purchase, this queues a ConsumeItem request for one unit,
                // with the purchase's ItemId as ItemInstanceId. Add can't merge that type, so any
                // merged batch is queued first, and the consume request waits behind it.
                var purchase = (PurchaseItemRequest) pFirst.Request;
                var itemId = purchase.ItemId;

                var consume = new ConsumeItemRequest
                {
                    ConsumeCount = 1,
                    ItemInstanceId = itemId
                };

                Add(NetworkCallType.ConsumeItem, consume);

                PlayFab.PlayFabClientAPI.PurchaseItem((PurchaseItemRequest)pFirst.Request, (purchaseResult) =>
                    {
                        _isFlushing = false;

                        if (pFirst.Callback != null)
                        {
                            pFirst.Callback.DynamicInvoke();
                        }
                    }, GameController.Instance.NetworkController.OnErrorCallback);

                break;

            case NetworkCallType.ConsumeItem:

                PlayFab.PlayFabClientAPI.ConsumeItem((ConsumeItemRequest)pFirst.Request, resultConsume =>
                    {
                        _isFlushing = false;

                        if (pFirst.Callback != null)
                        {
                            pFirst.Callback.DynamicInvoke();
                        }
                    },GameController.Instance.NetworkController.OnErrorCallback);

                break;
            // Chains three reads: user data, then read-only user data added into the same
            // dictionary, then player statistics. The flag is cleared only after the third call
            // succeeds. The combined result goes to the NetworkController's OnSynchInternalInvoke
            // rather than to pFirst.Callback.
            case NetworkCallType.Sync:

                CmdResultSync resultSync = new CmdResultSync();
                
                PlayFab.PlayFabClientAPI.GetUserData(new GetUserDataRequest(),
                    result =>
                    {
                        resultSync.UserData = new Dictionary<string, UserDataRecord>();

                        foreach (var item in result.Data)
                        {
                            resultSync.UserData.Add(item.Key, item.Value);
                        }

                        PlayFab.PlayFabClientAPI.GetUserReadOnlyData(new GetUserDataRequest(), 
                            result2 =>
                            {

                                foreach (var item in result2.Data)
                                {
                                    resultSync.UserData.Add(item.Key, item.Value);
                                }

                            PlayFab.PlayFabClientAPI.GetPlayerStatistics(new GetPlayerStatisticsRequest(),
                                result3 =>
                                {
                                    _isFlushing = false;

                                    resultSync.Stats = result3.Statistics;
                                    GameController.Instance.NetworkController.OnSynchInternalInvoke(resultSync);

                                }, GameController.Instance.NetworkController.OnErrorCallback);

                }, GameController.Instance.NetworkController.OnErrorCallback);

                }, GameController.Instance.NetworkController.OnErrorCallback);

                break;
        }
    }
}
