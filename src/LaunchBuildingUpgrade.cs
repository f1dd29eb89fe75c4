/*
 * Shows the upgrade panel for a building, missile or power. SetEntity stores the target, its
 * resource costs, conditions and duration, then refreshPanel rebuilds the title, level, stat rows,
 * unlocked thumbnails, cost cartouches and the instant globe price. When the conditions fail, the
 * buttons and costs are hidden and the condition texts are shown instead. The start button checks
 * for a running upgrade and, for buildings, warns about lost production; StartUpgrade then asks
 * the map controller to upgrade and routes the result to a warning, a globe conversion screen
 * (which calls back onConvert) or a close. The rush button opens a pay confirmation with the
 * instant cost from the last refresh, so SetEntity must run before either button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Core;
using BrareLix.Model;
using BrareLix.Controller;
using BrareLix.Lang;
using BrareLix.Tools;

public class LaunchBuildingUpgrade : MonoBehaviour
{
    /// <summary>
    /// Fraction of maximum production at or above which the current production counts as worth a
    /// warning; with a maximum of 1000, a production of 200 or more qualifies.
    /// </summary>
    private const float WARNING_DISPLAY_THRESHOLD = 0.2f;

    public Button ButtonToUpdate;
    public Button ButtonRushUpdate;
    public GameObject InstantCartouche;

    public GameObject     PromoGlobes;
    public GameObject     PromoTime;
    public Text           UpgradeTime;

    public RectTransform  NormalCostTransform;
    /// <summary>
    /// Vertical step between stat rows; rows are placed downward from y 0, so with 50 they sit at
    /// 0, -50, -100.
    /// </summary>
    public int            SpacingBetweenStats = 50;

    private IUpgradable            _upgradeTarget;
    private ConvertLinearEquation  _convertResource;
    private ScreenManager          _screenManager;
    private List<CostAndReward>    _resourceCosts;
    /// <summary>
    /// Globe price of the instant upgrade. It is rebuilt on every refresh by
    /// setCurrenciesUpdatePrice and handed to the pay screen by OnButtonRushUpdate.
    /// </summary>
    private CostAndReward          _instantCost;
    private List<Condition>        _conditions;
    /// <summary>
    /// Upgrade duration in ticks; it is divided by TimeSpan.TicksPerSecond before being converted
    /// to globes.
    /// </summary>
    private long                    _duration;
    private PlayerData             _playerData;
    /// <summary>
    /// Objects spawned by the last refresh, destroyed at the start of the next one so rows and
    /// cartouches do not pile up.
    /// </summary>
    private List<GameObject>       _statsText         = new List<GameObject>();
    private List<GameObject>       _currencies        = new List<GameObject>();
    public RectTransform           UnlockPanel;
    public Text                    WarningCondition;
    public Text                    TextButtonTime;
    public Text                    TitleLevel;
    public Text                    TitleBuildingName;
    public RawImage                ThumbnailRawImage;
    public Transform               StatPanel;

    private void Awake()
    {      
        // Conversion data is loaded here, before any price is computed in
        // setCurrenciesUpdatePrice.
        _convertResource = GameController.Instance.ConvertLinearResource;
        _convertResource.LoadConversionRessources();
        _playerData = GameController.Instance.PlayerData;
    }

    private void OnEnable() {
        _screenManager = GameController.Instance.ScreenManager;
    }

    /// <summary>
    /// The only place the upgrade state is filled; the panel is redrawn at once from the new
    /// values.
    /// </summary>
    public void SetEntity(IUpgradable pPlayerEntity, List<BrareLix.Model.CostAndReward> pUpgradeCost, List<BrareLix.Model.Condition> pUpgradeCondition, long pUpgradeDelay)
    {
        _upgradeTarget = pPlayerEntity;
        _resourceCosts = pUpgradeCost;
        _conditions = pUpgradeCondition;
        _duration   = pUpgradeDelay;
        refreshPanel();
    }

    private void refreshPanel()
    {
        TitleBuildingName.text = _upgradeTarget.GetLocalizedName();
        int currentLevel = GameController.Instance.DataController.GetLevelOf(_playerData, _upgradeTarget);

        // The title shows the level being reached, one above the current level.
        TitleLevel.text = String.Format(LocalizationManager.ToLocalized("$upgrade_to_level"), (currentLevel + 1));
        TextButtonTime.text = LocalizationManager.ToLocalized(Utils.RemainingTimeToString(_duration, DateDisplay.Days | DateDisplay.Hours | DateDisplay.Minutes));
        generateStatToDisplay();
        setCurrenciesUpdatePrice();

        // A single check decides the warning text against the cost and both upgrade buttons.
        bool buildingEnabled = GameController.Instance.CheckConditions(_conditions);
        WarningCondition.gameObject.SetActive(!buildingEnabled);
        InstantCartouche.SetActive(buildingEnabled);
        ButtonRushUpdate.gameObject.SetActive(buildingEnabled);
        ButtonToUpdate.gameObject.SetActive(buildingEnabled);
        NormalCostTransform.gameObject.SetActive(buildingEnabled);

        if (!buildingEnabled)
        {
            string warningMessage = string.Empty;
            foreach (Condition c in _conditions)
            {
                // Joins the condition texts with newlines and no leading newline; the whole joined
                // string is then localized in one call.
                warningMessage += (string.IsNullOrEmpty(warningMessage) ? string.Empty : "\n") + c.ToString("upgrade");
            }
              
            WarningCondition.text = LocalizationManager.ToLocalized(warningMessage);
        }

        // The next level is padded to two digits for the thumbnail name format: level 4 gives
        // "05", level 11 gives "12".
        string ImgIndex = (currentLevel + 1).ToString();
        while (ImgIndex.Length < 2)
            ImgIndex = "0" + ImgIndex;
        string thumbnail = string.Format(GameController.Instance.GetThumbnailName(_upgradeTarget), ImgIndex); 
         if (thumbnail != null)
            ThumbnailRawImage.texture = GameController.Instance.AssetBundleController.GetAssetInBundle<Texture>("thumbnails", thumbnail);
        else
            Debug.Log("Can't load the texture linked to the playerEntity: " + _upgradeTarget.GetLocalizedName());
    }

    private void setCurrenciesUpdatePrice()
    {
        // Clears the cartouches of the previous refresh before building new ones.
        _currencies.ForEach((go) => Destroy(go));
        _currencies.Clear();
        // The instant price starts from the duration in whole seconds, converted to globes with
        // bonus. For example, 6,000,000,000 ticks passes 600; the integer division drops partial
        // seconds before the float cast.
        _instantCost = new CostAndReward() { amount = _playerData.Bonuses.CalculateHCWithBonus(_convertResource.ConvertResource((float)(_duration / TimeSpan.TicksPerSecond), "HC to time", "Buildings")), id = String.Empty, type = CostAndRewardType.HardCurrency };

        int i = 0;
        foreach (CostAndReward cost in _resourceCosts)
        {
            // Globe costs are added as they are; every other resource is converted to globes with
            // bonus, one cost at a time.
            if (cost.type == CostAndRewardType.HardCurrency)
            {
                _instantCost.amount += cost.amount;
            }
            else
            {
                _instantCost.amount += _playerData.Bonuses.CalculateHCWithBonus(_convertResource.ConvertResource(cost.amount, CostAndReward.GetVirtualCurrencyCode(cost), "Buildings"));
            }

            GameObject go = Instantiate(GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "Cartouche_Resource"));
			go.GetComponent<ResourcesCartouche>().SetValue(cost.type, cost.amount, _playerData.HasCost(cost), cost.id);
            RectTransform cartoucheTransform = go.transform as RectTransform;
            cartoucheTransform.SetParent(NormalCostTransform, false);

            // Cartouches stack upward by 80 units: y 0, 80, 160 for three costs.
            cartoucheTransform.localPosition = new Vector3(0, i, 0);
            _currencies.Add(go);
            i = i + 80;
        }

        InstantCartouche.GetComponentInChildren<Text>().text = _instantCost.amount.ToString();
        CheckBonusDisplay();

    }

    /// <summary>
    /// Turns the promo badges on and colours the prices green while a globe-reduction or
    /// time-reduction timed bonus is active, otherwise white.
    /// </summary>
    public void CheckBonusDisplay() {
        if (_playerData.Bonuses.GetTimedBonusWithId("BonusHCReduced") != null) {
            PromoGlobes.SetActive(true);
            InstantCartouche.GetComponentInChildren<Text>().color = Color.green;
        }
        else {
            PromoGlobes.SetActive(false);
            InstantCartouche.GetComponentInChildren<Text>().color = Color.white;

        }

        if (_playerData.Bonuses.GetTimedBonusWithId("BonusTimeReduced") != null) {
            PromoTime.SetActive(true);
            UpgradeTime.color = Color.green;
        }
        else {
            PromoTime.SetActive(false);
            UpgradeTime.color = Color.white;

        }
    }


    private void generateStatToDisplay()
    {
        _statsText.ForEach((go) => Destroy(go));
        _statsText.Clear();

        GameObject StatUI = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "StatBuildingElement");
        // Without the prefab the method returns early, so the unlock panel is also left as it was.
        if (StatUI == null)
            return;

        int currentHeight = 0;
        List<UpgradeInfo> info = null;
        // Buildings read their upgrade infos from entity definitions; missiles and powers read
        // them from the fight entity controller.
        if (_upgradeTarget is PlayerEntity) {
            info = _upgradeTarget.GetUpgradeInfos(GameController.Instance.EntityDefinitionController);
        }
        else {
            info = _upgradeTarget.GetUpgradeInfos(GameController.Instance.FightEntityController);
        }
        foreach (UpgradeInfo u in info)
        {
            GameObject element = GameObject.Instantiate(StatUI);
            element.transform.SetParent(StatPanel, false);
            element.transform.localPosition = new Vector3(0, currentHeight, 0);
            currentHeight -= SpacingBetweenStats;

            BuildinStatElement comp = element.GetComponent<BuildinStatElement>();
            comp.SetValue(u);

            _statsText.Add(element);
        }

        // Destroys the thumbnail images left under the unlock panel by the previous refresh.
        List<RawImage> children = UnlockPanel.GetComponentsInChildren<RawImage>().ToList();
        while (children.Count != 0)
        {
            Destroy(children[0].gameObject);
            children.RemoveAt(0);
        }
        Text title = UnlockPanel.GetComponent<Text>();
        title.text = LocalizationManager.ToLocalized(title.text);

        List<string> unlocks = GameController.Instance.GetUnlockedThumbnailName(_upgradeTarget);
        if (unlocks.Count != 0)
        {
            UnlockPanel.gameObject.SetActive(true);
            // Unlock thumbnails are 180 by 180 and placed left to right from x 220: 220, 400, 580
            // for three items.
            int currentWidth = 220;
            for (int i = 0; i < unlocks.Count; i++)
            {
                GameObject go = new GameObject("unlockText", typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
                RawImage img = go.GetComponent<RawImage>();
                img.texture = GameController.Instance.AssetBundleController.GetAssetInBundle<Texture>("thumbnails", unlocks[i]);

                RectTransform transform = go.transform as RectTransform;
                transform.SetParent(UnlockPanel, false);
                transform.localPosition = new Vector3(currentWidth, 0, 0);
                transform.localScale = Vector3.one;
                transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 180);
                transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 180);
                currentWidth += 180;
            }
        }
        else
            UnlockPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns how many '_' characters str contains; an empty string gives 0.
    /// </summary>
    private int countTild(string str)
    {
        int nbTild = 0;
        for (int i = 0; i < str.Length; i++)
        {
            if (str[i] == '_')
                nbTild++;
        }
        return nbTild;
    }

    /// <summary>
    /// If the previous screen on this layer is the upgrade screen, the layer history is cleared.
    /// Otherwise every layer below the current one is sent to an empty screen name, and then this
    /// screen closes.
    /// </summary>
    public void Close()
    {
        BaseScreenScript baseScreen = GetComponent<BaseScreenScript>();
        ScreenManager sm = GameController.Instance.ScreenManager;
        string nameBefore = sm.GetPreviousElementName(baseScreen.CurrentLayer);
        if (nameBefore == "BuildingUpgrade")
        {
            sm.ClearHistory(baseScreen.CurrentLayer);
        }
        else
        {
            // Relies on the enum values rising with layer depth; the loop stops at the first layer
            // that is not below the current one.
            foreach (ScreenManager.LayerName layName in Enum.GetValues(typeof(ScreenManager.LayerName)))
            {
                if (layName >= baseScreen.CurrentLayer)
                    break;
                sm.Goto(layName, String.Empty);
            }
        }
        baseScreen.CloseScreen();
    }

    private void StartUpgrade()
    {
        // The upgrade timestamp is server time minus the offset returned by the bonus calculation
        // for this kind of target.
        long timestamp = TimeProvider.GetServersNow().Ticks;

        PlayerData playerData = GameController.Instance.PlayerData;
        if (_upgradeTarget is PlayerEntity) {

            timestamp -= playerData.Bonuses.GetNewTimestampWithBonus((PlayerEntity)_upgradeTarget, GameController.Instance.MapController, 0);
        }
        else if (_upgradeTarget is PlayerMissile) {
           
            timestamp -= playerData.Bonuses.GetNewTimestampWithBonus(_upgradeTarget, GameController.Instance.FightEntityController, playerData, 0);
        }
        else if (_upgradeTarget is PlayerPower) {
            timestamp -= playerData.Bonuses.GetNewTimestampWithBonus(_upgradeTarget, GameController.Instance.FightEntityController, playerData, 0);
        }

        ActionResult result = GameController.Instance.MapController.UpgradeEntity(_upgradeTarget, timestamp);
        // Another upgrade is running: the context becomes the research centre for powers, the geo
        // lab for missiles, or else the map's busy entity, and the warning screen shows it.
        if (result == ActionResult.entity_already_upgrading)
        {
            KaboomScene.Context = (_upgradeTarget is PlayerPower) ?
                _playerData.GetCityEntity("research_center", MapType.City) : (_upgradeTarget is PlayerMissile) ?
                                                                                _playerData.GetCityEntity("geo_lab", MapType.City) : 
                                                                                GameController.Instance.MapController.CurrentBusyEntity;
            _screenManager.Goto(ScreenManager.LayerName.CONFIRMATION, "WarningAlreadyUpdating");
        }
        else if (result == ActionResult.cannot_pay_for_action)
        {
            // Not enough resources: the conversion screen gets the resource costs and onConvert,
            // which performs the upgrade if the player pays.
            KaboomScene.Context = _upgradeTarget;
            BaseScreenScript screen = _screenManager.Goto(ScreenManager.LayerName.CONFIRMATION, "GlobeConversion");
            screen.GetComponent<PayToSaveTimeConvert>().SetCostToConvert(_resourceCosts, onConvert);
        }
        else if (result == ActionResult.ok)
        {
            // On success the screens history is cleared before closing, so back navigation does
            // not return to this panel.
            GameController.Instance.ScreenManager.ClearHistory(ScreenManager.LayerName.SCREENS);
            Close();
            SoundController.Instance.Play(_upgradeTarget.GetUpgradeStartSound(), "Fx");
        }
        else
        {
            Close();
            SoundController.Instance.Play("wrong", "Fx");
            // An unknown entity makes the dialog trigger GameController.Reload. Other failures
            // show a message whose key is "$" plus the result name.
            if (result == ActionResult.unknown_entity)
            {
                GameController.Instance.ScreenManager.ShowSimpleDialog("$cannot_do_action", "$" + result.ToString(), GameController.Reload, true);
            }
            else
            {
                GameController.Instance.ScreenManager.ShowSimpleDialog("$cannot_do_action", "$" + result.ToString(), null, true);
            }
        }
    }

    // Button event
    public void OnButtonStartUpdate()
    {
        // Ignored during the tutorial.
        if (_playerData.IsInTuto)
            return;
        if (GameController.Instance.CheckConditions(_conditions))
        {
            // A check before the real upgrade. Only entity_already_upgrading is handled here; any
            // other result goes on to the production check or StartUpgrade, which reports its own
            // result.
            ActionResult result = GameController.Instance.MapController.CanUpgradeEntity(_upgradeTarget, Int64.MaxValue);
            if (result == ActionResult.entity_already_upgrading)
            {
                KaboomScene.Context = (_upgradeTarget is PlayerPower) ?
                    _playerData.GetCityEntity("research_center", MapType.City) : (_upgradeTarget is PlayerMissile) ?
                                                                                    _playerData.GetCityEntity("geo_lab", MapType.City) : GameController.Instance.MapController.CurrentBusyEntity;
                _screenManager.Goto(ScreenManager.LayerName.CONFIRMATION, "WarningAlreadyUpdating");
            }
            else if (_upgradeTarget is PlayerEntity)
            {
                // The lost-production warning needs both full storage and a notable current
                // production.
                bool maxStorageReached = false;
                bool notable = false;
                PlayerEntity playerEntity = (PlayerEntity)_upgradeTarget;
                EntityDefinitionNode node = MapView.Instance.GetEntityCurrentNode(playerEntity);
                List<CostAndReward> costs = GameController.Instance.MapController.GetCurrentProduction(playerEntity, node);

                if (costs != null && costs.Count > 0)
                {
                    maxStorageReached = GameController.Instance.PlayerData.AreMaxStorageCapacitiesReached(costs);
                    CostAndReward prod = costs[0];

                    // Only the first production entry is examined; population and globe production
                    // never trigger the warning.
                    if (prod.type != CostAndRewardType.NEEDED_POPULATION
                        && prod.type != CostAndRewardType.HardCurrency)
                    {
                        EntityDefinitionModel model = MapView.Instance.GetEntityModel(playerEntity);
                        float maxProd = GameController.Instance.MapController.GetMaxProduction(model, node);

                        // With a maximum of 500 the threshold is 100: a production of 100 counts,
                        // helped by Mathf.Approximately, and 99 does not. With a maximum of 0, any
                        // positive production counts.
                        notable = maxProd > 0 ?
                            prod.amount > maxProd * WARNING_DISPLAY_THRESHOLD ||
                            Mathf.Approximately(prod.amount, maxProd * WARNING_DISPLAY_THRESHOLD) :
                            prod.amount > 0;
                    }
                }

                if (maxStorageReached && notable)
                {
                    // StartUpgrade runs only if the player confirms.
                    _screenManager.ShowYesNoDialog("$warning", LocalizationManager.ToLocalized("$prod_will_be_lost_if_upgrade_yes_no"), StartUpgrade, null);
                }
                else
                {
                    StartUpgrade();
                }
            }
            else
            {
                StartUpgrade();
            }
        }
    }


    /// <summary>
    /// Called back by the conversion screen with the alternative costs. It upgrades
    /// KaboomScene.Context, which StartUpgrade set to the target, closes the panel whatever the
    /// result, and returns the result to the caller.
    /// </summary>
    private ActionResult onConvert(List<CostAndReward> pAlternativeCosts)
    {
        long timestamp = TimeProvider.GetServersNow().Ticks;
        
        PlayerData playerData = GameController.Instance.PlayerData;
        if (_upgradeTarget is PlayerEntity)
        {
            timestamp    -= playerData.Bonuses.GetNewTimestampWithBonus((PlayerEntity)_upgradeTarget, GameController.Instance.MapController, 0);
           
        }
        else if (_upgradeTarget is PlayerMissile) {
            timestamp -= playerData.Bonuses.GetNewTimestampWithBonus(_upgradeTarget, GameController.Instance.FightEntityController, playerData, 0);
        }
        else if (_upgradeTarget is PlayerPower) {
            timestamp -= playerData.Bonuses.GetNewTimestampWithBonus(_upgradeTarget, GameController.Instance.FightEntityController, playerData, 0);
        }

        ActionResult result = GameController.Instance.MapController.UpgradeEntity(KaboomScene.Context, timestamp, pAlternativeCosts);
        if (result == ActionResult.ok)
        {
            SoundController.Instance.Play(_upgradeTarget.GetUpgradeStartSound(), "Fx");
        }
        else
        {
            // The failure sound plays on the "Notification" channel, not on "Fx".
            SoundController.Instance.Play("wrong", "Notification");
        }
        Close();
        return result;
    }

    // Button event
    public void OnButtonRushUpdate()
    {
        if (GameController.Instance.CheckConditions(_conditions)) {
            _screenManager = GameController.Instance.ScreenManager;
            MapController mapController = GameController.Instance.MapController;

            // Any upgrade the map controller reports as running blocks the rush and shows the busy
            // entity instead.
            if (mapController.HasUpgradingEntity(true)) {
                KaboomScene.Context = mapController.CurrentBusyEntity;
                _screenManager.Goto(ScreenManager.LayerName.CONFIRMATION, "WarningAlreadyUpdating");
            }
            else {
                KaboomScene.Context = _upgradeTarget;
                BaseScreenScript screen = _screenManager.Goto(ScreenManager.LayerName.CONFIRMATION, "ValidateCurrentPay");
                // The pay screen gets a one-item list holding the instant cost from the last
                // refresh.
                screen.GetComponent<ValidateInstantUpgrade>().SetCosts(Utils.ToList(_instantCost));
            }
        }
    }

}
