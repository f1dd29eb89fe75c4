using BrareLix.Controller;
using BrareLix.Error;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Permet de gérer les éléments d'interface en mettant à disposition différents layers (zones d'apparition des éléments).
/// </summary>
public partial class UserInterfaceManager {

    public delegate bool CheckIfAllowedToGotoScreenDelegate(string pScreenName);

    public Transform MainRoot;

    Dictionary<string, UILayer> _layers;

    public UserInterfaceManager(Transform pRoot) {
        MainRoot = pRoot;
        _layers = new Dictionary<string, UILayer>();
    }

    /// <summary>
    /// create a new Layer. You must specify the name (unique name that you will use to get this layer) and the priority (the higher it is, the colse to the user the layer will be)
    /// </summary>
    /// <param name="pLayerName"></param>
    /// <param name="pPriority"></param>
    public void CreateNewLayer(string pLayerName, int pPriority) {
        if (!_layers.ContainsKey(pLayerName)) {
            var layerGO = new GameObject(pLayerName + "_Layer", typeof(RectTransform));
            layerGO.transform.SetParent(MainRoot, false);
            var layerRT = layerGO.transform as RectTransform;
            layerRT.anchorMax = Vector2.one;
            layerRT.anchorMin = Vector2.zero;
            layerRT.offsetMin = Vector2.zero;
            layerRT.offsetMax = Vector2.zero;


            var layer = new UILayer(GameController.Instance.AssetBundleController, pLayerName, layerGO.transform, pPriority);
            _layers[pLayerName] = layer;
            layerGO.transform.SetSiblingIndex(pPriority);
            foreach (var other in _layers.Values) {
                int otherIndex = other.Root.GetSiblingIndex();
                int index = layerGO.transform.GetSiblingIndex();
                if (other.Priority > pPriority && otherIndex < index) {
                    layerGO.transform.SetSiblingIndex(otherIndex);
                } else if (other.Priority <= pPriority && otherIndex > index) {
                    layerGO.transform.SetSiblingIndex(otherIndex);
                }
            }

        } else {
            Debug.LogError(string.Format("[UserInterfaceManager] the layer {0} already exist", pLayerName));
        }
    }


    #region Callbacks
    /// <summary>
    /// Called after a screen is closed
    /// </summary>
    public void AddCallOnScreenClosed(Action<BaseScreenScript> pCallback) {
        foreach (string key in _layers.Keys) {
            _layers[key].OnScreenClosed += pCallback;
        }
    }

    public void RemoveCallOnScreenClosed(Action<BaseScreenScript> pCallback) {
        foreach (string key in _layers.Keys) {
            _layers[key].OnScreenClosed -= pCallback;
        }
    }

    /// <summary>
    /// Called after a new screen has opened
    /// </summary>
    public void AddCallOnScreenOpened(Action<BaseScreenScript> pCallback) {
        foreach (string key in _layers.Keys) {
            _layers[key].OnScreenOpened += pCallback;
        }
    }

    public void RemoveCallOnScreenOpened(Action<BaseScreenScript> pCallback) {
        foreach (string key in _layers.Keys) {
            _layers[key].OnScreenOpened -= pCallback;
        }
    }

    /// <summary>
    /// add a call on a specific layer to ask it if it's allowed to go on the screen
    /// </summary>
    /// <param name="pLayerName"></param>
    /// <param name="pMethodChecking"></param>
    public void AddCallForCheckIfAllowedToGotoScreen(string pLayerName, Func<string, bool> pMethodChecking) {
        if (_layers.ContainsKey(pLayerName) == true) {
            _layers[pLayerName].CheckIfAllowedToGoTo += pMethodChecking;
        } else {
            Debug.LogError(string.Format("[UserInterfaceManager:AddCallForCheckIfAllowedToGotoScreen] The layer {0} has never been created", pLayerName));
        }
    }

    /// <summary>
    /// remove a call on a specific layer to ask it if it's allowed to go on the screen
    /// </summary>
    /// <param name="pLayerName"></param>
    /// <param name="pMethodChecking"></param>
    public void RemoveCallForCheckIfAllowedToGotoScreen(string pLayerName, Func<string, bool> pMethodChecking) {
        if (_layers.ContainsKey(pLayerName) == true) {
            _layers[pLayerName].CheckIfAllowedToGoTo -= pMethodChecking;
        } else {
            Debug.LogError(string.Format("[UserInterfaceManager:RemoveCallForCheckIfAllowedToGotoScreen] The layer {0} has never been created", pLayerName));
        }
    }
   
    #endregion

    /// <summary>
    /// Permet d'afficher un élément sur un layer donné
    /// Deux cas sont pris en compte :
    /// 1) Si pElementName == string vide, supprime l'élément courant s'il y en a un. Si un ancien élément est présent dans l'historique, celui ci s'affiche
    /// 2) sinon affiche l'élement en essayant de récupérer le prefab correspondant dans l'asset bundle "screens"
    /// </summary>
    /// <param name="pLayerName"></param>
    /// <param name="pScreenName"></param>
    /// <param name="pKeepCurrentInHistory">Si oui, le dialog sera gardé en historique pour pouvoir y revenir avec un "GotoScreenOnLayer(pLayerName, string.Empty);"</param>
    public BaseScreenScript GotoScreenOnLayer(string pLayerName, string pScreenName, bool pKeepCurrentInHistory = false) {
        if (_layers.ContainsKey(pLayerName)) {
            return _layers[pLayerName].GotoScreen(pScreenName, pKeepCurrentInHistory);
        }

        Debug.LogError(string.Format("[UserInterfaceManager:GotoScreenOnLayer] The layer {0} has never been created", pLayerName));
        return null;
    }

    /// <summary>
    /// Returns the current screen on the layer pName. If not screen is open on this layer,
    /// NULL is returned.
    /// </summary>
    /// <param name="pLayerName"></param>
    /// <returns></returns>
    public BaseScreenScript GetCurrentScreenOnLayer(string pLayerName) {
        if (_layers.ContainsKey(pLayerName)) {
            return _layers[pLayerName].GetCurrentScreen();
        }

        Debug.LogError(string.Format("[UserInterfaceManager:GetCurrentScreenOnLayer] The layer {0} has never been created", pLayerName));
        return null;
    }

    /// <summary>
    /// vide l'historique du layer
    /// </summary>
    /// <param name="pLayerName"></param>
    public void ClearLayerHistory(string pLayerName) {
        if (_layers.ContainsKey(pLayerName)) {
            _layers[pLayerName].ClearHistory();
            return;
        }

        Debug.LogError(string.Format("[UserInterfaceManager:ClearLayerHistory] The layer {0} has never been created", pLayerName));
    }

    public string GetPreviousScreenNameOnLayer(string pLayerName) {
        if (_layers.ContainsKey(pLayerName)) {
            return _layers[pLayerName].GetPreviousScreenName();
        }

        Debug.LogError(string.Format("[UserInterfaceManager:GetPreviousScreenNameOnLayer] The layer {0} has never been created", pLayerName));
        return string.Empty;
    }
}
