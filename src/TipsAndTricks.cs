/*
 * Rotates tips in the required Text component and keeps the object hidden until its inputs are
 * ready: core localization for plain tips, or player data plus the data controller for
 * data-dependent ones. Once ready, init loads a tips CSV from Resources or the gamedata bundle
 * and, when data-dependent, keeps only tips whose conditions pass. It then starts a coroutine that
 * picks a weighted random tip every five seconds and tries to avoid repeating the previous one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrareLix.Controller;
using System.Linq;
using BrareLix.Lang;
using BrareLix.Model;
using BrareLix.Tools;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Text))]
public class TipsAndTricks : MonoBehaviour
{
    private const int TIPS_COUNT = 10;
    private const float TIPS_SHOW_DELAY = 5.0f;

    public bool IsDataDependant = false;
    /// <summary>
    /// Text to display tips or tricks on Resources or assetbundles
    /// </summary>
    private Text _text;
    /// <summary>
    /// All tips/tricks of the game
    /// </summary>
    private List<TipDataModel> _allTips;
    /// <summary>
    /// All tips/tricks with meet game conditions
    /// </summary>
    private List<TipDataModel> _availableTips;
    /// <summary>
    /// Current tip
    /// </summary>
    private TipDataModel _currentTip;

    void Awake()
    {
        _text = GetComponent<Text>();
        // The object stays hidden until init runs, which happens only after the required data has
        // arrived.
        gameObject.SetActive(false);

        // Player data and the data controller can finish in either order; each handler re-checks
        // the other and subscribes to it if needed, so init runs once both are ready.
        if (IsDataDependant)
        {
            if (!GameController.Instance.PlayerData.IsInit)
            {
                GameController.Instance.PlayerData.OnAllPlayerDataInitialized += onAllPlayerDataInitialized;
                return;
            }

            bool needToCheckConditions = GameController.Instance.DataController != null;
            if (!needToCheckConditions || !GameController.Instance.DataController.IsInitialized)
            {
                if (needToCheckConditions)
                {
                    GameController.Instance.DataController.OnInit += onDataControllerInitialized;
                }
                return;
            }
        }
        else if (!GameController.Instance.IsCoreLocalizationInitialized)
        {
            GameController.Instance.OnCoreLocalizationInitialized += init;
            return;
        }
        init();
    }

    void OnDestroy()
    {
        clearEventListening();
    }

    private void onAllPlayerDataInitialized()
    {
        clearEventListening();
        bool needToCheckConditions = GameController.Instance.DataController != null;
        if (!needToCheckConditions || !GameController.Instance.DataController.IsInitialized)
        {
            if (needToCheckConditions)
            {
                GameController.Instance.DataController.OnInit += onDataControllerInitialized;
            }
            return;
        }
        init();
    }

    private void onDataControllerInitialized(InitializationControllerListener pSender)
    {
        clearEventListening();
        if (!GameController.Instance.PlayerData.IsInit)
        {
            GameController.Instance.PlayerData.OnAllPlayerDataInitialized += onAllPlayerDataInitialized;
            return;
        }
        init();
    }

    private void init()
    {
        clearEventListening();
        gameObject.SetActive(true);
        loadTips();
        StartCoroutine("ChangeTipsCoroutine");
    }

    /// <summary>
    /// Removing a handler that was never added does nothing, so this clears every possible
    /// subscription in one go and keeps init from running twice.
    /// </summary>
    private void clearEventListening()
    {
        GameController.Instance.OnCoreLocalizationInitialized -= init;
        GameController.Instance.PlayerData.OnAllPlayerDataInitialized -= onAllPlayerDataInitialized;
        if (GameController.Instance.DataController != null)
        {
            GameController.Instance.DataController.OnInit -= onDataControllerInitialized;
        }
    }

    /// <summary>
    /// Load the text with tips from the localization CSV.
    /// </summary>
    private void loadTips()
    {
        TextAsset tipsCSV;

        if (!IsDataDependant)
        {
            tipsCSV = Resources.Load<TextAsset>("Tips");
        }
        else
        {
            tipsCSV = GameController.Instance.AssetBundleController.GetAssetInBundle<TextAsset>("gamedata", "Tips");
        }

        _allTips = CSVSerialization.Deserialize<TipDataModel>(tipsCSV.text);
        // With no tips the object destroys itself, and the empty available list makes
        // selectTipToDisplay return early while the coroutine still runs.
        if (_allTips.Count == 0)
        {
            CustomDebug.LogWarning("[TipsAndTricks] No tips to display, this object will destroy itself in 3..2..1...");
            _availableTips = new List<TipDataModel>();
            Destroy(gameObject);
            return;
        }
        // The list is shuffled and then stably sorted by weight, so tips of equal weight keep a
        // random order among themselves.
        _availableTips = new List<TipDataModel>(_allTips.Count);

        // Check if the tip can be available
        foreach (TipDataModel tip in _allTips)
        {
            // Conditions are checked only once, at load; a tip that becomes valid later is not
            // added.
            if (IsDataDependant && !GameController.Instance.CheckConditions(tip.Condition))
            {
                continue;
            }
            _availableTips.Add(tip);
        }

        // For the equality of chances
        Utils.Shuffle(_availableTips);

        // Sorting by weight
        _availableTips = _availableTips.OrderBy(tip => tip.Weight).ToList();
    }

    /// <summary>
    /// Choose a random tip to display
    /// </summary>
    private void selectTipToDisplay()
    {
        int availableCount = _availableTips.Count;
        if (availableCount == 0)
        {
            return;
        }

        // A single tip is shown without the repeat check, which could never succeed.
        if (availableCount == 1)
        {
            _currentTip = _availableTips[0];
            _text.text = _currentTip.Text;
            return;
        }

        TipDataModel previousTip = _currentTip;

        int weightSum = _availableTips.Sum(tip => tip.Weight);

        // Default case
        if (weightSum <= 0)
        {
            // With no positive total weight the pick is uniform and may repeat the previous tip.
            _currentTip = _availableTips[UnityEngine.Random.Range(0, availableCount)];
        }
        else
        {
            // Up to 20 draws try to avoid the previous tip; if every draw lands on it, it is shown
            // again.
            const int runs = 20;
            for (int j = 0; j < runs; ++j)
            {
                int index = 0;
                int weightScore = 0;
                // Range(0, weightSum) excludes weightSum: with weights 1 and 3, chances run from 0
                // to 3, so 0 picks the first tip and 1 to 3 pick the second.
                int chances = UnityEngine.Random.Range(0, weightSum);
                while (index < availableCount)
                {
                    weightScore += _availableTips[index].Weight;
                    if (weightScore > chances)
                    {
                        _currentTip = _availableTips[index];
                        break;
                    }
                    ++index;
                }
                // Avoid last tip showed again
                if (!ReferenceEquals(previousTip, _currentTip))
                {
                    break;
                }
            }
        }

        _text.text = _currentTip.Text;
    }

    /// <summary>
    /// Shows a tip at once, then a new one every TIPS_SHOW_DELAY seconds while the component stays
    /// active and enabled.
    /// </summary>
    private IEnumerator ChangeTipsCoroutine()
    {
        while (isActiveAndEnabled)
        {
            selectTipToDisplay();
            yield return new WaitForSeconds(TIPS_SHOW_DELAY);
        }
    }
}
