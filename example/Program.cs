// The start: plays the Unity player's part and no more. It builds the first scene's objects
// (Initializator with its loading bar, connection panel and tips, and the network-call flusher;
// again when the game reloads scene 0) and the dialog windows the build holds as prefabs, ticks
// frames until the game is ready and the Map scene is loaded, then hands each line typed on
// standard input to the in-game developer console, ticking frames between lines. At end of input the
// player leaves the game (focus lost and pause), and the program ends.
using System;
using BrareLix.Controller;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main()
    {
        bool ready = Start(3000);
        Console.WriteLine(ready ? "Game ready: type console commands (list, man <cmd>, ...)" : "The game did not get ready");

        GodMenuScript console = new GameObject("GodMenu").AddComponent<GodMenuScript>();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            console.ExecuteCommand(line);
            Tick(30);
        }
        // The player leaves the game: focus lost and pause, as the Unity player sends them; a frame for the calls to go out.
        EngineLoop.Focus(false);
        EngineLoop.Pause(true);
        Tick(1);
        return ready ? 0 : 1;
    }

    /// <summary>Builds the first scene and ticks frames (at most pMaxFrames) until the game is ready and the Map scene loaded.</summary>
    public static bool Start(int pMaxFrames)
    {
        BuildDialogWindows();
        // As Unity does, loading scene 0 again (the game's reload) builds the first scene's objects again.
        SceneManager.sceneLoaded += (pScene, pMode) => { if (pScene.buildIndex == 0) BuildFirstScene(); };
        BuildFirstScene();
        return TickUntilReady(pMaxFrames);
    }

    /// <summary>Ticks frames (at most pMaxFrames) until the game is ready and the Map scene loaded.</summary>
    public static bool TickUntilReady(int pMaxFrames)
    {
        for (int frame = 0; frame < pMaxFrames; ++frame)
        {
            if (Singleton<GameController>.IsInitialized && SceneManager.GetActiveScene().name == "Map")
                return true;
            EngineLoop.Tick();
            // First start: the player picks the default sign-in on the connection panel.
            if (_connectionPanel != null && _connectionPanel.gameObject.activeSelf)
            {
                Console.WriteLine("Connection panel: choosing the default sign-in");
                _connectionPanel.DefaultConnect.onClick.Invoke();
            }
        }
        return false;
    }

    private static ConnectionPanelScript _connectionPanel;

    private static void BuildFirstScene()
    {
        GameObject scene = new GameObject("Initializator");
        scene.SetActive(false);
        Initializator initializator = scene.AddComponent<Initializator>();

        LoadingGaugeScript loadingBar = Child(scene, "LoadingBar").AddComponent<LoadingGaugeScript>();
        loadingBar.MovingBar = Child(loadingBar.gameObject, "MovingBar").AddComponent<RectTransform>();
        loadingBar.LoadingText = Child(loadingBar.gameObject, "LoadingText").AddComponent<Text>();
        initializator.LoadingBar = loadingBar;

        ConnectionPanelScript connectionPanel = Child(scene, "ConnectionPanel").AddComponent<ConnectionPanelScript>();
        connectionPanel.FacebookConnect = Child(connectionPanel.gameObject, "FacebookConnect").AddComponent<Button>();
        connectionPanel.DefaultConnect = Child(connectionPanel.gameObject, "DefaultConnect").AddComponent<Button>();
        connectionPanel.FacebookConnect.onClick.AddListener(() => initializator.OnPlateformConnectSelected("facebook"));
        connectionPanel.DefaultConnect.onClick.AddListener(() => initializator.OnPlateformConnectSelected("default"));
        initializator.ConnectionPanel = connectionPanel;
        _connectionPanel = connectionPanel;

        // Flushes the queued server calls once the game is ready (kept across scenes).
        new GameObject("Persistant").AddComponent<PersistantScript>();

        GameObject tips = Child(scene, "Tips");
        tips.AddComponent<Text>();
        initializator.TipsText = tips.AddComponent<TipsAndTricks>();

        scene.SetActive(true);
    }

    /// <summary>The dialog windows that ScreenManager loads from Resources while no screen layers exist (the
    /// build's prefabs, not shipped as files): kept under an inactive holder, as assets are, and cloned on use.</summary>
    private static void BuildDialogWindows()
    {
        GameObject assets = new GameObject("Resources");
        assets.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(assets);

        GameObject simple = Child(assets, "SimpleWindow");
        WarningMessage warning = simple.AddComponent<WarningMessage>();
        warning.Title = Child(simple, "Title").AddComponent<Text>();
        warning.Message = Child(simple, "Message").AddComponent<Text>();
        warning.OkButton = Child(simple, "OkButton").AddComponent<Button>();
        simple.AddComponent<BaseScreenScript>();
        Resources.BuiltIn["SimpleWindow"] = simple;

        GameObject yesNo = Child(assets, "YesOrNoWindow");
        YesOrNoDialog dialog = yesNo.AddComponent<YesOrNoDialog>();
        dialog.Title = Child(yesNo, "Title").AddComponent<Text>();
        dialog.Message = Child(yesNo, "Message").AddComponent<Text>();
        dialog.YesButton = Child(yesNo, "YesButton").AddComponent<Button>();
        dialog.NoButton = Child(yesNo, "NoButton").AddComponent<Button>();
        yesNo.AddComponent<BaseScreenScript>();
        Resources.BuiltIn["YesOrNoWindow"] = yesNo;
    }

    public static void Tick(int pFrames)
    {
        for (int i = 0; i < pFrames; ++i)
            EngineLoop.Tick();
    }

    public static GameObject Child(GameObject pParent, string pName)
    {
        GameObject child = new GameObject(pName);
        child.transform.SetParent(pParent.transform, false);
        return child;
    }
}
