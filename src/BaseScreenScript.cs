using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using BrareLix.Controller;
using BrareLix.Lang;
using UnityEngine.Events;

/**
	Class de base pour les screen
*/
public class BaseScreenScript : MonoBehaviour {

    /// <summary>
    /// Définit comment la class doit se comporter en cas de scene swap
    /// </summary>
    public bool DoNotDestroyOnLoad = false;

    /// <summary>
    /// définit les type de backgrounds possibles. Pour l'instant ca correspond aux valeur de l'enum de UserInterfaceManager 'UILayer.ScreenInfo'
    /// où 0 : le background n'est pas visible (screen générale (option, tuto, etc), action à prendre immédiatement (dialog début de combat, fin de combat))
    /// où 1 : background cliquable (pour action non obligatoire (blacksmith, myarmy,...))
    /// où 2 : background dialogs (le background est visibile mais non cliquable, action a prendre immédiatement)
    /// </summary>
    public enum BackgroundType {
        None = 0,           //background invisible, action non obligatoire
        ExitBackground = 1, //background visible, action non obligatoire
        BlockingBackground = 2 //background visible, action obligatoire
    }


    /// <summary>
    /// liste des textes à traduire
    /// </summary>
    public List<Text> ToLocalized;

    /// <summary>
    /// threshold du background (mode par defaut ExitBackground)
    /// </summary>
    public BackgroundType Background = BackgroundType.ExitBackground;
    
    /// <summary>
    /// éléments d'interface que l'on montre si ce screen est à l'écran
    /// </summary>
    [UnityMask]
    public UIMask uiToShow = UIMask.Resources | UIMask.User | UIMask.Build | UIMask.Attack;

    /// <summary>
    /// Event appelé quand la screen s'ouvre
    /// </summary>
    public UnityEvent OnOpen;

    /// <summary>
    /// Event appelé quand la screen se ferme
    /// </summary>
    public UnityEvent OnClose;

    /// <summary>
    /// layer sur lequel la screen s'ouvre
    /// Cette variable doit impérativement être défini dans la fonction Open de la classe fille pour le bon fonctionnement d'un changement d'écran
    /// </summary>
    [NonSerialized]
    public ScreenManager.LayerName CurrentLayer;


    void Awake() {
        if (DoNotDestroyOnLoad) {
            DontDestroyOnLoad(gameObject);
        } else {
            SceneManager.sceneLoaded += destroyOnSceneLoaded;
        }

        ToLocalized.ForEach(t => {
            if (t != null) {
                t.text = LocalizationManager.ToLocalized(t.text);
            }
        });
    }

    void OnDestroy() {
        SceneManager.sceneLoaded -= destroyOnSceneLoaded;
    }

    private void destroyOnSceneLoaded(Scene pScene, LoadSceneMode pMode) {
        SceneManager.sceneLoaded -= destroyOnSceneLoaded;
        if (gameObject != null) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Fonction qui devrait être déclarée dans les sous-classes pour notifier l'ouverture de l'élément d'interface
    /// </summary>
    public virtual void Open(string pLayerName) {
        CurrentLayer = (ScreenManager.LayerName) Enum.Parse(typeof(ScreenManager.LayerName), pLayerName);
        gameObject.SetActive(true);
        if (OnOpen != null)
            OnOpen.Invoke();
    }

    /// <summary>
    /// Fonction qui devrait être déclarée dans les sous-classes pour notifier la fermeture de l'élément d'interface.
    /// </summary>
    public virtual void Close() {
        if (OnClose != null)
            OnClose.Invoke();
    }

    /// <summary>
    /// Methode spéciale appelée depuis le ScreenManager si un nouvel element ecrase celui ci.
    /// Supprime la gameObject associée
    /// </summary>
    public void ForceDestroy() {
        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// Ferme le layer actuel et empile la fermeture des layers en paramètre
    /// </summary>
    /// <param name="pLayersToClose"></param>
    public void CloseScreen(params ScreenManager.LayerName[] pLayersToClose) {
        GameController.Instance.ScreenManager.Goto(CurrentLayer, string.Empty, false, pLayersToClose);
    }

    /// <summary>
    /// Ferme le layer actuel
    /// </summary>
    public void CloseScreen() {
        if (!GameController.IsInitialized || GameController.Instance.ScreenManager == null) return;
        GameController.Instance.ScreenManager.Goto(CurrentLayer, string.Empty, false, new ScreenManager.LayerName[0]);
    }

    /// <summary>
    /// fonction appele quand l'ecran intéresse de nouveau. a redefinir dans chaque ecran
    /// </summary>
    public virtual void Refresh() {
    }
}
