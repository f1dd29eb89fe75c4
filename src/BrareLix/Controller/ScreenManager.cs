using BrareLix.Error;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.Events;


namespace BrareLix.Controller {
    public class ScreenManager {

        public enum LayerName { SCREENS, SUBSCREENS, CONFIRMATION, DOORS, POPUP }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Triggered upon a screen had been closed (ie: when the current screen changes)
        /// </summary>
        public event Action<BaseScreenScript> OnScreenClosed
        {
            add
            {
                _uiManager.AddCallOnScreenClosed(value);
            }
            remove
            {
                _uiManager.RemoveCallOnScreenClosed(value);
            }
        }
        public event Action<BaseScreenScript> OnScreenOpened
        {
            add
            {
                _uiManager.AddCallOnScreenOpened(value);
            }
            remove
            {
                _uiManager.RemoveCallOnScreenOpened(value);
            }
        }

        public event Func<string, bool> OnCheckIfAllowedToGotoScreen
        {
            add
            {
                _uiManager.AddCallForCheckIfAllowedToGotoScreen(LayerName.SCREENS.ToString(), value);
            }
            remove
            {
                _uiManager.RemoveCallForCheckIfAllowedToGotoScreen(LayerName.SCREENS.ToString(), value);
            }
        }


        private UserInterfaceManager _uiManager;

        public ScreenManager()
        {
            IsInitialized = false;
            // Wait for the canvas to load
            SceneManager.sceneLoaded += init;
        }

        void init(Scene pScene, LoadSceneMode pMode)
        {
            if (pScene.name != "Map" && pScene.name != "Fight") return;
            SceneManager.sceneLoaded -= init;
            GameObject mainUI = GameObject.FindGameObjectWithTag("MainUI");
            if (mainUI == null)
            {
                Debug.LogError("[ScreenManager] Couldn't find a GameObject tagged as 'MainUI' on the scene");
                throw new BrarelixCustomException("[ScreenManager] Couldn't find a GameObject tagged as 'MainUI' on the scene");
            }

            // UI Manager initialization
            _uiManager = new UserInterfaceManager(mainUI.transform);
            _uiManager.CreateNewLayer(LayerName.SCREENS.ToString(), 1);
            _uiManager.CreateNewLayer(LayerName.SUBSCREENS.ToString(), 2);
            _uiManager.CreateNewLayer(LayerName.CONFIRMATION.ToString(), 3);
            _uiManager.CreateNewLayer(LayerName.DOORS.ToString(), 4);
            _uiManager.CreateNewLayer(LayerName.POPUP.ToString(), 5);

            IsInitialized = true;
        }

        /// <summary>
        /// Returns the current screen on the indicated layer.
        /// </summary>
        /// <param name="pLayer">The layer from which to pick the screen</param>
        /// <returns>The current screen present on the layer</returns>
        public BaseScreenScript GetCurrent(LayerName pLayer = LayerName.SCREENS)
        {
            return _uiManager.GetCurrentScreenOnLayer(pLayer.ToString());
        }

        /// <summary>
        /// Returns the name of the current screen on the indicated layer.
        /// </summary>
        /// <param name="pLayer">The layer from which to pick the name</param>
        /// <returns>The name of the current screen present on the layer</returns>
        public string GetCurrentName(LayerName pLayer)
        {
            BaseScreenScript bss = _uiManager.GetCurrentScreenOnLayer(pLayer.ToString());
            if (bss != null)
                return bss.gameObject.name;
            else
                return string.Empty;
        }


        /// <summary>
        /// Goto a screen on a selected layer.
        /// </summary>
        /// <param name="pLayer">The layer on which the screen is shown</param>
        /// <param name="pScreenName">The name of the screen to show</param>
        /// <param name="pRegisterCurrentToHistory">True to save the current screen to history (and display in it upon going back)</param>
        /// <param name="pLayersToClose">Which layers to close before going to the screen</param>
        public BaseScreenScript Goto(LayerName pLayer, string pScreenName, bool pRegisterCurrentToHistory = false, params LayerName[] pLayersToClose)
        {
            foreach (LayerName layer in pLayersToClose)
            {
                ClearHistory(layer);
                Goto(layer, string.Empty);
            }

            return _uiManager.GotoScreenOnLayer(pLayer.ToString(), pScreenName, pRegisterCurrentToHistory); ;
        }

        /// <summary>
        /// Goto a screen on the screens layer (the single-layer form of Goto).
        /// </summary>
        public void GotoScreen(string pScreenName, bool pRegisterCurrentToHistory = false)
        {
            Goto(LayerName.SCREENS, pScreenName, pRegisterCurrentToHistory);
        }

        /// <summary>
        /// Clears the screen history of the indicated layer.
        /// </summary>
        /// <param name="pLayer">The layer whose history is cleared</param>
        public void ClearHistory(LayerName pLayer)
        {
            _uiManager.ClearLayerHistory(pLayer.ToString());
        }

        /// <summary>
        /// Gets the previous screen.
        /// </summary>
        /// <returns>The previous screen name.</returns>
        public string GetPreviousElementName(LayerName pLayer)
        {
            return _uiManager.GetPreviousScreenNameOnLayer(pLayer.ToString());
        }
        
        public BaseScreenScript ShowSimpleDialog(string pTitle, string pMessage, UnityAction pCallback = null, bool pDestroyOnClose = true)
        {
            const string popupLayerName = "SimpleDialog";

            if (IsInitialized)
            {
                BaseScreenScript screen = _uiManager.GotoScreenOnLayer(LayerName.POPUP.ToString(), popupLayerName);
                WarningMessage warningMessage = screen.GetComponent<WarningMessage>();
                warningMessage.Set(pTitle,pMessage);
                if (pCallback != null)
                    warningMessage.OkButton.onClick.AddListener(pCallback);
                return screen;
            }
            else
            {
                RectTransform root = createUIRoot();
                GameObject prefab = (GameObject)Resources.Load("SimpleWindow");
                GameObject window = GameObject.Instantiate(prefab);
                window.transform.SetParent(root, false);

                WarningMessage warningMessage = window.GetComponent<WarningMessage>();
                warningMessage.Set(pTitle, pMessage);

                if (pCallback != null)
                    warningMessage.OkButton.onClick.AddListener(pCallback);

                if (pDestroyOnClose)
                    warningMessage.OkButton.onClick.AddListener(() => { GameObject.Destroy(root.gameObject); });

                return window.GetComponent<BaseScreenScript>();
            }
        }

        public BaseScreenScript ShowYesNoDialog(string  pTitle, string  pMessage, UnityAction pCallbackYes, UnityAction pCallbackNo)
        {
            const string popupLayerName = "YesOrNoDialog";

            if (IsInitialized)
            {
                BaseScreenScript screen = _uiManager.GotoScreenOnLayer(LayerName.POPUP.ToString(), popupLayerName);
                YesOrNoDialog yodialog = screen.GetComponent<YesOrNoDialog>();
                yodialog.Set(pTitle, pMessage);
                if (pCallbackYes != null)
                    yodialog.YesButton.onClick.AddListener(pCallbackYes);
                if (pCallbackNo != null)
                    yodialog.NoButton.onClick.AddListener(pCallbackNo);
                return screen;
            }
            else
            {
                RectTransform root = createUIRoot();
                GameObject prefab = (GameObject)Resources.Load("YesOrNoWindow");
                GameObject window = GameObject.Instantiate(prefab);
                window.transform.SetParent(root, false);

                YesOrNoDialog yodialog = window.GetComponent<YesOrNoDialog>();
                yodialog.Set(pTitle, pMessage);
                if (pCallbackYes != null)
                    yodialog.YesButton.onClick.AddListener(pCallbackYes);
                if (pCallbackNo != null)
                    yodialog.NoButton.onClick.AddListener(pCallbackNo);
                
                UnityAction destroyOnClose = () => { GameObject.Destroy(root.gameObject); };
                yodialog.YesButton.onClick.AddListener(destroyOnClose);
                yodialog.NoButton.onClick.AddListener(destroyOnClose);

                return window.GetComponent<BaseScreenScript>();
            }
        }

        private RectTransform createUIRoot()
        {
            GameObject root = new GameObject("_root", new Type[]
            {
                typeof(RectTransform),
                typeof(Canvas),
                typeof(CanvasScaler),
                typeof(GraphicRaycaster)
            });
            Canvas c = root.GetComponent<Canvas>();
            RectTransform rt = root.GetComponent<RectTransform>();
            CanvasScaler cs = root.GetComponent<CanvasScaler>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            cs.referenceResolution = new Vector2(1920, 1080);
            return rt;
        }

    }

}
