/*
 * Runs game startup. Awake sets up localization and subscribes to network events, and Start
 * initializes the game controller and begins the social login. The login connects automatically
 * when the "hasLinkedAccount" pref exists, and otherwise shows the connection panel. Once the
 * network controller raises OnInit, FetchBundles starts the asset bundles and sets LoadingContent.
 * Update then advances through LoadingScene and WaitForScene, filling the loading bar until the
 * Map scene activates. Title data can hold back FetchBundles by unsubscribing it and showing a
 * dialog. OnDestroy removes the handlers.
 */
using BrareLix.Controller;
using BrareLix.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using BrareLix.Lang;
using PlayFab.ClientModels;

public class Initializator : MonoBehaviour
{
    /// <summary>
    /// Step values are ordered from 0; StepCount (5) is the divisor for the default progress
    /// formula, and Error sits after it.
    /// </summary>
    private enum InitState
    {
        Connexion = 0,
        LoadingContent,
        LoadingSpritesBundle,
        LoadingScene,
        WaitForScene,
        StepCount,

        Error,
    }
    private InitState _state;

    public Dictionary<string, UserDataRecord> playerData { get; private set; }

    public LoadingGaugeScript LoadingBar;
    public ConnectionPanelScript ConnectionPanel;
    private AssetBundleController assetBundleController;
    private NetworkController networkController;
    public TipsAndTricks TipsText;

    private AsyncOperation _mapLoadingOperation;

    void Awake()
    {
        Singleton<GameController>.Instance.InitCoreLocalization();

        if (ConnectionPanel != null)
        {
            ConnectionPanel.InitTexts();
        }

        networkController = Singleton<GameController>.Instance.NetworkController;
        networkController.OnTitleDataSuccess += OnTitleDataSuccess;
        networkController.OnInit += FetchBundles;
        networkController.OnErrorReceived += OnError;
    }

    private void startSocial()
    {
        if (!checkAutoConnectionPossible()){
            showConnectionOption();
        }
        else{
            autoConnect();
        }
    }

    private void Start()
    {
        CustomDebug.Log("Init Game controller");
        Singleton<GameController>.Instance.Init();
        assetBundleController = Singleton<GameController>.Instance.AssetBundleController;
        startSocial();
    }

    private void Update()
    {
        switch (_state)
        {
            case InitState.LoadingContent:
                if (!assetBundleController.IsInitialized)
                {
                    // Before the bundle controller initializes, the bar covers 20% to 55%; a
                    // progression of 0.5 gives (17.5 + 20) / 100 = 0.375.
                    var dynamicPercentage = 35 * assetBundleController.GetProgression() + 20;
                    dynamicPercentage /= 100;

                    LoadingBar.SetProgression(dynamicPercentage);
                }
                else if (assetBundleController.HasCurrentLoading())
                {
                    // While bundles are still loading after initialization, the bar covers 55% to
                    // 90%.
                    var dynamicPercentage = 35 * assetBundleController.GetProgression() + 55;
                    dynamicPercentage /= 100;

                    LoadingBar.SetProgression(dynamicPercentage);
                }
                else
                {
                    // With no loading left, the next frame starts the scene load.
                    _state = InitState.LoadingScene;
                }
                break;

            case InitState.LoadingScene:
                _mapLoadingOperation = SceneManager.LoadSceneAsync("Map", LoadSceneMode.Single);
                // Activation is held back so Map does not replace this scene until the
                // GameController singleton reports it is initialized.
                _mapLoadingOperation.allowSceneActivation = false;
                _state = InitState.WaitForScene;
                break;

            case InitState.WaitForScene:
                if (Singleton<GameController>.IsInitialized)
                {
                    _mapLoadingOperation.allowSceneActivation = true;
                    LoadingBar.SetProgression(1);
                }
                else
                {
                    // Unity's progress stops at 0.9 while activation is disallowed, so this branch
                    // tops out at 0.99 until activation is allowed.
                    var dynamicPercentage = 10 * _mapLoadingOperation.progress + 90;
                    dynamicPercentage /= 100;

                    LoadingBar.SetProgression(dynamicPercentage);
                }
                break;

            case InitState.Error:
                // this is handled through dialogs
                break;

            default:
                // Covers Connexion and any state without its own case; the bar shows half of state
                // / StepCount, so Connexion shows 0 and state 2 shows 0.2.
                var state = (float)_state;
                var stateCount = (float)InitState.StepCount;
                var percentage = 0.5f * (state) / stateCount;

                LoadingBar.SetProgression(percentage);
                break;
        }
    }

    void OnDestroy()
    {
        // The network controller comes from the GameController singleton, so these handlers are
        // removed to keep it from calling into a destroyed object.
        networkController.OnTitleDataSuccess -= OnTitleDataSuccess;
        networkController.OnInit -= FetchBundles;
        networkController.OnErrorReceived -= OnError;
        var socialController = Singleton<GameController>.Instance.MainSocialController;
        if (socialController != null)
        {
            socialController.OnFailed -= onSocialFail;
        }
    }

    private void OnInvalidVersion()
    {
        // Error makes Update leave the bar alone while the dialog is shown.
        _state = InitState.Error;
        var title = LocalizationManager.ToLocalized("$version_error_title");
        var description = LocalizationManager.ToLocalized("$version_error_description");
        Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog(title, description, Singleton<GameController>.Instance.RedirectToURL, true);
    }

    private void OnError(string pErrorMessage)
    {
        Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog("OUPS", pErrorMessage, GameController.Reload, true);
    }

    private void FetchBundles(InitializationControllerListener pSender)
    {
        CustomDebug.Log("Fetch Bundles");
        assetBundleController.StartLoading(Singleton<GameController>.Instance.CreateBundleLoader(), GameController.CustomConfig.assetBundleInfos);
        // LoadingContent makes Update track bundle progress from the next frame.
        _state = InitState.LoadingContent;
    }

    private void OnTitleDataSuccess()
    {
        // For unavailable, deprecated or update-available titles, FetchBundles is unsubscribed so
        // OnInit cannot start loading behind the dialog; other statuses keep it subscribed and
        // loading proceeds.
        if (!TitleData.Instance.available)
        {
            networkController.OnInit -= FetchBundles;
            Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog(
                LocalizationManager.ToLocalized("$game_unavailable_title"),
                LocalizationManager.ToLocalized("$game_unavailable_description"),
                Singleton<GameController>.Instance.RedirectToURL,
                true);
        }
        else if (TitleData.Instance.Current.Status == TitleVersionStatus.Deprecate)
        {
            networkController.OnInit -= FetchBundles;
            Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog(LocalizationManager.ToLocalized("$version_error_title"), LocalizationManager.ToLocalized("$version_error_description"), Singleton<GameController>.Instance.RedirectToURL, false);
        }
        else if (TitleData.Instance.Current.Status == TitleVersionStatus.Available)
        {
            networkController.OnInit -= FetchBundles;
            // Choosing to redirect opens the update URL; the other choice resumes through
            // continueLoading.
            Singleton<GameController>.Instance.ScreenManager.ShowYesNoDialog(
                LocalizationManager.ToLocalized("$version_error_title"),
                LocalizationManager.ToLocalized("$version_update_available_description"),
                Singleton<GameController>.Instance.RedirectToURL,
                continueLoading);
        }
    }

    private void continueLoading()
    {
        // FetchBundles was unsubscribed earlier, so it is called directly if OnInit already fired,
        // and otherwise subscribed again.
        if (networkController.IsInitialized)
        {
            FetchBundles(networkController);
        }
        else
        {
            networkController.OnInit += FetchBundles;
        }
    }

    private void NotifyError(string pErrorMessage)
    {
        CustomDebug.LogErrorFormat("[Initializator] Network Error, result is: '{0}'", pErrorMessage);
    }

    private void autoConnect()
    {
        showLoadingBar();
        // The stored pref value selects the social platform to create.
        Singleton<GameController>.Instance.CreateSocialPlateform(PlayerPrefs.GetString("hasLinkedAccount"));
        Singleton<GameController>.Instance.MainSocialController.OnFailed += onSocialFail;
    }

    private void onSocialFail()
    {
        // The handler removes itself before showing the reload dialog, so it does not stay
        // subscribed after a failure.
        Singleton<GameController>.Instance.MainSocialController.OnFailed -= onSocialFail;
        Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog("$init_social_plateform_failed_title", "$init_social_plateform_failed_description", GameController.Reload, true);
    }

    /// <summary>
    /// Methodes et proprietes pour le choix que l'on a en debut de jeu
    /// </summary>
    #region chooseConnexion
    //manage the view
    private void showConnectionOption()
    {
        ConnectionPanel.Show();
        LoadingBar.gameObject.SetActive(false);
        TipsText.gameObject.SetActive(false);
    }

    private void showLoadingBar()
    {
        ConnectionPanel.Hide();
        LoadingBar.gameObject.SetActive(true);
        TipsText.gameObject.SetActive(true);
    }

    //reading the prefs to know if the hasLinkedAccount key is enough to connect
    private bool checkAutoConnectionPossible()
    {
        // Only the presence of the key is checked, not its value.
        return PlayerPrefs.HasKey("hasLinkedAccount");
    }

    //call back on communication panel
    public void OnPlateformConnectSelected(string pSelectedPlateform)
    {
        // Called from the connection panel with the platform the player picked; the flow then
        // continues as in autoConnect.
        Singleton<GameController>.Instance.CreateSocialPlateform(pSelectedPlateform);
        Singleton<GameController>.Instance.MainSocialController.OnFailed += onSocialFail;
        showLoadingBar();
    }
    #endregion
}
