// The start: plays the Unity player's part and no more. It builds the first scene's objects
// (Initializator with its loading bar, connection panel and tips), ticks frames until the game is
// ready and the Map scene is loaded, then hands each line typed on standard input to the in-game
// developer console, ticking frames between lines. End of input ends the program.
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
        return ready ? 0 : 1;
    }

    /// <summary>Builds the first scene and ticks frames (at most pMaxFrames) until the game is ready and the Map scene loaded.</summary>
    public static bool Start(int pMaxFrames)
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

        GameObject tips = Child(scene, "Tips");
        tips.AddComponent<Text>();
        initializator.TipsText = tips.AddComponent<TipsAndTricks>();

        // Sends the queued server calls while the game runs.
        new GameObject("Persistant").AddComponent<PersistantScript>();

        scene.SetActive(true);

        for (int frame = 0; frame < pMaxFrames; ++frame)
        {
            if (Singleton<GameController>.IsInitialized && SceneManager.GetActiveScene().name == "Map")
                return true;
            EngineLoop.Tick();
            // First start: the player picks the default sign-in on the connection panel.
            if (connectionPanel != null && connectionPanel.gameObject.activeSelf)
            {
                Console.WriteLine("Connection panel: choosing the default sign-in");
                connectionPanel.DefaultConnect.onClick.Invoke();
            }
        }
        return false;
    }

    public static void Tick(int pFrames)
    {
        for (int i = 0; i < pFrames; ++i)
            EngineLoop.Tick();
    }

    private static GameObject Child(GameObject pParent, string pName)
    {
        GameObject child = new GameObject(pName);
        child.transform.SetParent(pParent.transform, false);
        return child;
    }
}
