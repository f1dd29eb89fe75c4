/*
 * Builds the conversion offer shown when an action's costs cannot all be paid. For each resource
 * cost, the player's stock covers what it can, and the shortfall is priced in hard currency and
 * shown on a cartouche. SetCostToConvert stores the costs and callback, rebuilds the offer and
 * updates the promo display. The convert button closes the screen and hands the adjusted cost list
 * to the callback. Its result picks the follow-up: the shop when the player still cannot pay, an
 * analytics event on success, or a log line otherwise.
 */
using System.Collections.Generic;
using BrareLix.Model;
using BrareLix.Controller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manage the screen when the player launch an action without enough resources and proposed a conversion into globes.
/// </summary>
public class PayToSaveTimeConvert : MonoBehaviour
{
    public Button UpdateButton;
    /// <summary>
    /// Loaded once in Awake; it prices missing resources in hard currency.
    /// </summary>
    ConvertLinearEquation _convertResource;

    /// <summary>
    /// One reusable cartouche per convertible resource type, created on first use and hidden or
    /// shown again on each rebuild.
    /// </summary>
    GameObject _missingResourceRB;
    GameObject _missingResourceNS;
    GameObject _missingResourceBF;
    public RectTransform ResourcesParent;
    public delegate ActionResult OnButtonConvertDelegate(List<CostAndReward> pAlternativeCosts);
    public OnButtonConvertDelegate onButtonConvertCallback;
    PlayerData _playerData;
    List<CostAndReward> _costsToConvert;
    /// <summary>
    /// Result of the last rebuild: the covered part of each resource cost, followed by one hard
    /// currency entry.
    /// </summary>
    List<CostAndReward> _convertedCosts;
    CostAndReward _complementary;
    public GameObject PromoGlobes;
    public Text GlobeCost;


    void Awake()
    {
        _convertResource = Singleton<GameController>.Instance.ConvertLinearResource;
        _convertResource.LoadConversionRessources();
        _playerData = Singleton<GameController>.Instance.PlayerData;
    }


    void createResourcesCartouches()
    {
        if (_costsToConvert == null)
            return;
        UpdateButton.interactable = true;
        if (_missingResourceBF == null)
        {
            _missingResourceBF = instanciateCartouche();
        }
        if (_missingResourceRB == null)
        {
            _missingResourceRB = instanciateCartouche();
        }
        if (_missingResourceNS == null)
        {
            _missingResourceNS = instanciateCartouche();
        }
        _missingResourceRB.SetActive(false);
        _missingResourceNS.SetActive(false);
        _missingResourceBF.SetActive(false);
        _convertedCosts = new List<CostAndReward>();
        // Created fresh on every rebuild, so repeated calls do not add to the previous total.
        _complementary = new CostAndReward {amount = 0, id = string.Empty, type = CostAndRewardType.HardCurrency};

        foreach (var cost in _costsToConvert)
        {

            if (cost.type == CostAndRewardType.HardCurrency)
            {
                // Hard currency costs need no conversion, so they are added straight to the total.
                _complementary.amount += cost.amount;
                continue;
            }
            int missingAmount = 0;
            string code = CostAndReward.GetVirtualCurrencyCode(cost);
            if (!_playerData.HasCost(cost))
            {
                // The shortfall is cost minus stock, so 100 needed with 70 owned gives 30;
                // affordable costs keep 0 and pass through whole.
                missingAmount = cost.amount - _playerData.GetCurrency(code);
            }

            // Keeps the portion the player can pay, 70 in that example.
            _convertedCosts.Add(new CostAndReward { amount = cost.amount - missingAmount, type = cost.type, id = cost.id });

            GameObject newObject = null;
            if (cost.type == CostAndRewardType.RedBar)
                newObject = _missingResourceRB;
            else if(cost.type == CostAndRewardType.NukeNSoda)
                newObject = _missingResourceNS;
            else if(cost.type == CostAndRewardType.BlueFizz)
                newObject = _missingResourceBF;

            // Only RedBar, NukeNSoda and BlueFizz shortfalls are displayed and converted; for any
            // other type the shortfall is left out of the list without a price.
            if (newObject != null && missingAmount != 0)
            {
                newObject.SetActive(true);
                newObject.GetComponent<ResourcesCartouche>().SetValue(cost.type, missingAmount, false, cost.id);
                // The shortfall is converted in the Buildings context against the full cost
                // amount, then adjusted by the player's hard currency bonuses.
                _complementary.amount += Singleton<GameController>.Instance.PlayerData.Bonuses.CalculateHCWithBonus(_convertResource.ConvertResource(missingAmount,
                    code, "Buildings", cost.amount));
            }
        }
        // The hard currency entry is appended last, even when its amount is 0.
        _convertedCosts.Add(_complementary);

        UpdateButton.GetComponentInChildren<Text>().text = _complementary.amount.ToString();

        if (!_playerData.HasCost(_complementary))
        {
            UpdateButton.GetComponentInChildren<Text>().color = ResourcesCartouche.MissingResource;
        }
        else
        {
            UpdateButton.GetComponentInChildren<Text>().color = ResourcesCartouche.AvailableResource;
        }
    }

    public void BonusDisplay()
    {
        if (_playerData.Bonuses.GetTimedBonusWithId("BonusHCReduced") != null)
        {
            PromoGlobes.SetActive(true);
            GlobeCost.color = Color.green;
        }
        else
        {
            PromoGlobes.SetActive(false);
            GlobeCost.color = Color.white;
        }
    }

    private GameObject instanciateCartouche()
    {
        GameObject newObject = GameObject.Instantiate(Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "Cartouche_Resource"));
        newObject.transform.SetParent(ResourcesParent, false);

        return newObject;
    }

    public void SetCostToConvert(List<CostAndReward> pCost, OnButtonConvertDelegate pCallback)
    {
        // A null list leaves the previous offer and callback untouched.
        if (pCost == null)
            return;
        // Clearing before adding means only the latest callback runs.
        this.onButtonConvertCallback = null;
        if (pCallback != null)
            this.onButtonConvertCallback += pCallback;
        _costsToConvert = pCost;
        createResourcesCartouches();
        BonusDisplay();
    }

    public void Close()
    {
        BaseScreenScript bss = GetComponent<BaseScreenScript>();
        var gameController = Singleton<GameController>.Instance;
        // Acts only when this screen is the current one on its own layer.
        if (gameController.ScreenManager.GetCurrent(bss.CurrentLayer) != null && gameController.ScreenManager.GetCurrent(bss.CurrentLayer).gameObject == gameObject)
            bss.CloseScreen(ScreenManager.LayerName.SCREENS, ScreenManager.LayerName.SUBSCREENS);
    }

    public void OnButtonConvert()
    {
        // Closes before invoking the callback, so a Shop redirect is issued after the close
        // request.
        Close();
        ActionResult res = onButtonConvertCallback(_convertedCosts);
        if (res == ActionResult.cannot_pay_for_action)
        {
            Singleton<GameController>.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "Shop", false);
        }
        else if(res == ActionResult.ok)
        {
            AnalyticsUtils.SendHCUsedEvent(_convertedCosts, new[]{
                "action", "convert_resources",
                "entity", AnalyticsUtils.GetEntitySelectedAnalyticsID()
            });
        }
        else {
            CustomDebug.Log("Couldn't perforn globe conversion! reason: " + res);
        }
    }
}
