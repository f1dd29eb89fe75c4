/*
 * Runs one layer of UI screens under a root transform, with at most one of them open at a time.
 * Each screen is built on first use from the prefab of that name in the "screens" asset bundle,
 * then cached and reused. GotoScreen is the one path for opening, switching and closing. A name
 * stack records screens to come back to, and an empty name closes the open screen and reopens the
 * last one kept. A shared background behind the open screen can take a click as that same back
 * step, and listeners can refuse a move or hear of openings and closings.
 */
using BrareLix.Controller;
using BrareLix.Error;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class UserInterfaceManager
{

    private class UILayer
    {

        public Transform Root;

        private int _priority;
        /// <summary>
        /// Screens built so far, by prefab name; an entry whose object Unity has destroyed compares
        /// equal to null, and GotoScreen then rebuilds it.
        /// </summary>
        private Dictionary<string, BaseScreenScript> _uiElements;
        /// <summary>
        /// Used as a stack: the last entry is the screen that an empty-name GotoScreen reopens.
        /// </summary>
        private List<string> _previousElements;
        /// <summary>
        /// Empty while no screen is open.
        /// </summary>
        private string _currentElement;
        AssetBundleController _assetBundles;

        public UILayer(AssetBundleController pAssetBundleController, string pName, Transform pRoot, int pPriority)
        {
            Name = pName;
            _assetBundles = pAssetBundleController;
            Root = pRoot;
            Priority = pPriority;
            _uiElements = new Dictionary<string, BaseScreenScript>();
            _previousElements = new List<string>();

            // Uses _assetBundles and Root, so it must run after they are set.
            createExitBackground();
        }

        public string Name { get; private set; }

        public int Priority
        {
            get { return _priority; }
            private set { _priority = value; }
        }

        #region Callbacks
        /// <summary>
        /// Called after a screen is closed
        /// </summary>
        public event Action<BaseScreenScript> OnScreenClosed
        {
            add { _onScreenClosed_Internal += value; }
            remove { _onScreenClosed_Internal -= value; }
        }

        /// <summary>
        /// Called after a new screen has opened
        /// </summary>
        public event Action<BaseScreenScript> OnScreenOpened
        {
            add { _onScreenOpened_Internal += value; }
            remove { _onScreenOpened_Internal -= value; }
        }
        Action<BaseScreenScript> _onScreenClosed_Internal;
        Action<BaseScreenScript> _onScreenOpened_Internal;
        #endregion

        /// <summary>
        /// Each handler gets the target name, and one false is enough to cancel the move.
        /// </summary>
        public event Func<string, bool> CheckIfAllowedToGoTo
        {
            add { _checkIfAllowedToGoTo_Internal += value; }
            remove { _checkIfAllowedToGoTo_Internal -= value; }
        }

        Func<string, bool> _checkIfAllowedToGoTo_Internal = null;

        private void createExitBackground()
        {
            GameObject exitBackgroundPrefab = _assetBundles.GetAssetInBundle<GameObject>("screens", "ExitBackground");
            GameObject go = UnityEngine.Object.Instantiate(exitBackgroundPrefab);
            ExitBackground = go.GetComponent<Button>();
            ExitBackground.transform.SetParent(Root, false);
            // A click on the background is a back step: it closes the open screen and reopens the
            // last one in history, if there is one.
            ExitBackground.onClick.AddListener(delegate
            {
                GotoScreen(string.Empty);
            });
            ExitBackground.gameObject.SetActive(false);
        }

        Button ExitBackground;

        public BaseScreenScript GotoScreen(string pName, bool pKeepCurrentInHistory = false)
        {
            // GetInvocationList calls every handler, because invoking the multicast Func directly
            // would return only the last handler's answer and lose a refusal from an earlier one.
            // A refusal leaves the layer as it was.
            if (_checkIfAllowedToGoTo_Internal != null)
                foreach (Func<string, bool> check in _checkIfAllowedToGoTo_Internal.GetInvocationList())
                    if (!check(pName))
                        return null;

            // Fermeture du current
            if (!string.IsNullOrEmpty(_currentElement))
            {
                // Asking for the open screen again returns it without closing or reopening it.
                if (_currentElement == pName)
                {
                    return _uiElements[pName];
                }

                // Gestion des precedents éléments
                if (pKeepCurrentInHistory)
                {
                    _previousElements.Add(_currentElement);
                }
                else if (!string.IsNullOrEmpty(pName))
                {
                    // A plain move to another screen forgets the history, while an empty name (a
                    // back step) keeps it so the pop below has something to reopen.
                    _previousElements.Clear();
                }

                // Fermeture de l'élement courant
                BaseScreenScript currentScreen = _uiElements[_currentElement];
                if (currentScreen != null)
                {
                    currentScreen.Close();
                    // Not raised for a screen pushed on the history, so listeners hear only of
                    // screens that are closed without being kept.
                    if (!pKeepCurrentInHistory && _onScreenClosed_Internal != null)
                    {
                        _onScreenClosed_Internal(currentScreen);
                    }
                }
            }

            _currentElement = string.Empty;

            if (string.IsNullOrEmpty(pName))
            {// Si le nouvell element à null en nom, ferme tout y compris le background
                // On va au dialog précédent
                if (_previousElements.Count > 0)
                {
                    int previousIndex = _previousElements.Count;
                    string previous = _previousElements[previousIndex - 1];
                    _previousElements.RemoveAt(previousIndex - 1);

                    // Example: history [A, B] with C open; GotoScreen("") closes C, pops B and
                    // reopens it, leaving history [A]. The recursive call finds no open screen, so
                    // it clears nothing.
                    return GotoScreen(previous);
                }

                // With an empty history nothing stays open, so the background is hidden too.
                ExitBackground.gameObject.SetActive(false);
                return null;
            }
            else
            {
                // Création du nouvel élément
                if (!_uiElements.ContainsKey(pName) || _uiElements[pName] == null)
                {
                    // Reached on first use or when the cached screen was destroyed; a missing
                    // prefab, or one without a BaseScreenScript, throws.
                    GameObject componentResource = _assetBundles.GetAssetInBundle<GameObject>("screens", pName);

                    if (componentResource != null)
                    {
                        GameObject go = GameObject.Instantiate(componentResource);
                        go.name = pName;
                        // Passing false keeps the prefab's layout relative to Root rather than its
                        // world position.
                        go.transform.SetParent(Root, false);
                        BaseScreenScript screenScript = go.GetComponent<BaseScreenScript>();
                        if (screenScript != null)
                        {
                            _uiElements[pName] = screenScript;
                        }
                        else
                        {
                            throw new BrarelixCustomException(string.Format("[UserInterfaceManager>UILayer] The screen {0} should have a component inheriting from BaseScreenScript", pName));
                        }
                    }
                    else
                    {
                        throw new BrarelixCustomException(String.Format("[UserInterfaceManager>UILayer] Error while trying to get the screen {0}", pName));
                    }
                }


                _currentElement = pName;
                BaseScreenScript gotoElement = _uiElements[pName];
                // As last sibling the screen is drawn above everything else in the layer, so the
                // background stays behind it.
                gotoElement.transform.SetAsLastSibling();
                gotoElement.Open(Name);

                ExitBackground.gameObject.SetActive(gotoElement.Background != BaseScreenScript.BackgroundType.None);
                // The background shows for every type but None, but it takes the back-step click
                // only with ExitBackground.
                ExitBackground.interactable = (gotoElement.Background == BaseScreenScript.BackgroundType.ExitBackground);

                if (_onScreenOpened_Internal != null)
                {
                    _onScreenOpened_Internal(gotoElement);
                }

                return gotoElement;
            }
        }

        public BaseScreenScript GetCurrentScreen()
        {
            if (string.IsNullOrEmpty(_currentElement) == false)
            {
                // This may be a destroyed screen; such entries are rebuilt only when GotoScreen is
                // asked for them by name.
                return _uiElements[_currentElement];
            }
            return null;
        }

        public void ClearHistory()
        {
            // After this, a back step closes everything and hides the background.
            _previousElements.Clear();
        }

        public string GetPreviousScreenName()
        {
            if (_previousElements.Count > 0)
            {
                // Peeks without popping.
                return _previousElements[_previousElements.Count - 1];
            }
            return string.Empty;
        }
    }
}
