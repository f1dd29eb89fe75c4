/*
 * Drives an ad-watching menu for the theatre city entity and shows one of five panels according to
 * a set of status flags. A video is offered while the theatre's current node still allows an
 * AD_WATCHED action; a finished video credits and shows the rewards, then advances the theatre.
 * Awake caches the entity and the ad controller, and Start hooks the ad events. OnEnable picks the
 * panel each time the menu opens, and OnDestroy unhooks the events.
 */
using BrareLix.Controller;
using BrareLix.Error;
using System;
using System.Collections.Generic;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class TheaterMenuScript : MonoBehaviour
{
    /// <summary>
    /// Bits combine, so AVAILABLE | LOADING_AD keeps the main panel open with the loader shown as
    /// well.
    /// </summary>
    [Flags]
    public enum TheatreStatus
    {
        AVAILABLE = 0x1,
        NO_MORE_AD = 0x2,
        REWARDS = 0x4,
        LOADING_AD = 0x8,
        ERROR = 0x10
    }

    private AdController _adController;
    private PlayerEntity _theatre;

    public RewardScreenScript PanelRewards;
    public GameObject Panel;
    public GameObject PanelNoMoreAd;
    public GameObject PanelError;
    public GameObject PanelLoading;

    private void Awake()
    {
        _theatre = GameController.Instance.PlayerData.GetCityEntity("theatre", MapType.City);
        if (_theatre == null)
        {
            Debug.LogError("[Theatre Menu Script] theatre not found on map");
        }
        _adController = GameController.Instance.AdController;
    }

    void Start()
    {
        if (_adController != null)
        {
            _adController.OnVideoAborded += onVideoAborded;
            _adController.OnVideoFinished += onVideoCompleted;
            _adController.OnAdLoading += displayLoading;
            _adController.OnErrorReceived += onAdError;
            _adController.OnAdNotAvailable += onAdError;
        }
    }

    void onAdError()
    {
        setStatus(TheatreStatus.ERROR);
    }

    void displayLoading()
    {
        setStatus(TheatreStatus.AVAILABLE | TheatreStatus.LOADING_AD);
    }

    void OnEnable()
    {
        // A missing controller, ads that are not initialized or a missing theatre show only the
        // error panel.
        if (_adController == null || !_adController.IsInitialized || _theatre == null)
        {
            setStatus(TheatreStatus.ERROR);
            return;
        }

        DisplayTheatre(); 
    }

    void OnDestroy()
    {
        Dispose();
    }

    /// <summary>
    /// Each panel is shown only when its bit is set, so a single flag such as ERROR hides the four
    /// other panels.
    /// </summary>
    private void setStatus(TheatreStatus pStatus)
    {
        Panel.SetActive((pStatus & TheatreStatus.AVAILABLE) == TheatreStatus.AVAILABLE);
        PanelError.SetActive((pStatus & TheatreStatus.ERROR) == TheatreStatus.ERROR);
        PanelNoMoreAd.SetActive((pStatus & TheatreStatus.NO_MORE_AD) == TheatreStatus.NO_MORE_AD);
        PanelRewards.gameObject.SetActive((pStatus & TheatreStatus.REWARDS) == TheatreStatus.REWARDS);
        PanelLoading.SetActive((pStatus & TheatreStatus.LOADING_AD) == TheatreStatus.LOADING_AD);
    }

    public void DisplayTheatre()
    {
        EntityDefinitionModel entityDef = GameController.Instance.EntityDefinitionController.GetGameDefinition(_theatre.gameDefinitionId);
        EntityDefinitionNode currentNode = entityDef.FindNodeOrEntry(n => (n.Id == _theatre.currentNode));
        // An ad is offered only while the current node has an edge with the AD_WATCHED action; god
        // mode offers it regardless.
        EntityDefinitionEdge edgeAdWatched = currentNode.Edges.Find(e => e.Value.actionId == "AD_WATCHED");
        if (edgeAdWatched == null && !PlayerData.IsGodMode)
        {
            setStatus(TheatreStatus.NO_MORE_AD);
        }
        else
        {
            setStatus(TheatreStatus.AVAILABLE);
        }
    }

    public void StartVideo()
    {
        if (_adController != null)
        {
            _adController.ShowVideo();
        }
    }

    private void onVideoAborded()
    {
        DisplayTheatre();
    }

    private void onVideoCompleted(List<CostAndReward> pRewards)
    {
        // Rewards are credited through player data, and the result is passed to the network
        // controller before the panel displays them.
        GameController.Instance.NetworkController.CreditRewards(GameController.Instance.PlayerData.CreditRewards(pRewards));
        PanelRewards.SetRewards(pRewards);
        setStatus(TheatreStatus.REWARDS);
        PanelRewards.GetComponent<Animator>().SetTrigger("Ready");

        // The rewards are already credited and shown by this point, so a game logic exception from
        // advancing the theatre is swallowed and the reward screen stays.
        try
        {
            GameController.Instance.MapController.DoActionOnEntity(_theatre, "AD_WATCHED");
        }
        catch (BoomizGameLogicException)
        {
        }
    }

    /// <summary>
    /// Removes the same five handlers that Start added; OnDestroy calls it so the ad controller no
    /// longer refers to a destroyed menu.
    /// </summary>
    public void Dispose()
    {
        if (_adController != null)
        {
            _adController.OnVideoFinished -= onVideoCompleted;
            _adController.OnVideoAborded -= onVideoAborded;
            _adController.OnAdLoading -= displayLoading;
            _adController.OnErrorReceived -= onAdError;
            _adController.OnAdNotAvailable -= onAdError;
        }
    }
}
