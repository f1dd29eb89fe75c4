/*
 * Drives the dialog shown when equipped missiles are missing. SetDialogBox fills the localized
 * message with the missing names and hides the fight button when every slot is empty. The two
 * buttons lead to the factory screen or, when an active bunker and an active missile launcher both
 * exist, to the fight menu.
 */
using UnityEngine;
using BrareLix.Model;
using BrareLix.Controller;
using UnityEngine.UI;

public class MissileMissingScript : MonoBehaviour
{
    public string GameObjectFactoryName = "BoomizMenuFactory";
    public string GameObjectFightMenuName = "FightEntryDoors";
    public string MessageValue = "$missile_missing_value";

    public GameObject GoFactory;
    public GameObject GoFight;
    public Text TextMissileMissing;

    void OnEnable()
    {
        SetButton(GoFight, OnButtonGoFightStill);
        SetButton(GoFactory, OnButtonGoFactory);
    }

    private void SetButton(GameObject pGameObject, UnityEngine.Events.UnityAction pOnButtonSelected)
    {
        Button missilelauncher = pGameObject.GetComponent<Button>();
        if (missilelauncher != null)
        {
            // Removing before adding keeps a single listener per button, however often the object
            // is re-enabled.
            missilelauncher.onClick.RemoveListener(pOnButtonSelected);
            missilelauncher.onClick.AddListener(pOnButtonSelected);
        }
    }

    public void SetDialogBox(string[] pMissingMissiles, bool pIsAllSlotEmpty)
    {
        if (TextMissileMissing != null && pMissingMissiles != null)
        {
            // The localized message is a format string filled with the names joined by ", "; for
            // example, a and b give "a, b".
            TextMissileMissing.text = string.Format(MessageValue.ToLocalized(), string.Join(", ", pMissingMissiles));
        }
        GoFight.SetActive(!pIsAllSlotEmpty);
    }

    public void OnButtonGoFightStill()
    {
        // Without an active bunker, or with one but no active missile launcher, the bunker warning
        // screen opens instead.
        if (Singleton<GameController>.Instance.PlayerData.GetAllCityEntities().Find(m => (m.gameDefinitionId == "bunker" && m.IsActiveDefenseEntity)) != null)
        {
            if (Singleton<GameController>.Instance.PlayerData.GetAllCityEntities().Find(m => (m.gameDefinitionId == "missile_launcher" && m.IsActiveDefenseEntity)) != null)
                Singleton<GameController>.Instance.ScreenManager.GotoScreen(GameObjectFightMenuName, false);
            else
                Singleton<GameController>.Instance.ScreenManager.GotoScreen("WarningBunkerMissing", false);
        }
        else
            Singleton<GameController>.Instance.ScreenManager.GotoScreen("WarningBunkerMissing", false);
    }

    public void OnButtonGoFactory()
    {
        Singleton<GameController>.Instance.ScreenManager.GotoScreen(GameObjectFactoryName, false);
    }

    private void OnButtonCancel()
    {
        Singleton<GameController>.Instance.ScreenManager.GotoScreen(string.Empty, false);
    }
}
