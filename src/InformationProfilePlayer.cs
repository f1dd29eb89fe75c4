/*
 * On Start, asks the game controller's data controller for experience text built from the current
 * player data and shows it in this object's Text component.
 */
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Controller;
using BrareLix.Lang;
using BrareLix.Core;

public class InformationProfilePlayer : MonoBehaviour
{
    string InformationPlayer = string.Empty;

    // Use this for initialization
    void Start()
    {
        InformationPlayer = Singleton<GameController>.Instance.DataController.InformationsExperiencePlayer(Singleton<GameController>.Instance.PlayerData);
        gameObject.transform.GetComponent<Text>().text = InformationPlayer;
    }
}
