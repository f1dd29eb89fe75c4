/*
 * Drives the rush panel for an entity that is partway through a timed action. On enable it reads
 * the entity from KaboomScene.Context, finds its definition node and timed action, and picks the
 * finish routine the rush button will call: the missile upgrade, the power upgrade or the building
 * itself. Every second it recomputes the remaining time from the server clock and the entity
 * timestamp, turns it into a hard-currency price with bonuses applied, and writes that price on
 * the rush button. If the entity's timestamp moves past the snapshot taken on enable, the panel
 * closes. Pressing rush either spends the price through MapController.FinishUpgrade or opens the
 * shop.
 */
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using BrareLix.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuildingClickIfUpgradeScript : MonoBehaviour
{
    public Button buttonInfo;
    public Button buttonEnter;
    public Button buttonRush;
    /// <summary>
    /// Holds the single finish routine chosen in SetEntity. OnButtonRush invokes it and shows its
    /// ActionResult.
    /// </summary>
    private DoRushDelegate doRush = null;
    private PlayerEntity _playerEntity;
    private EntityDefinitionModel _model;
    private EntityDefinitionNode _currentNode;
    private EntityAction _timeAction;
    private ConvertLinearEquation _ConvertResource;
    private float _time;
    private CostAndReward _resourceCost;
    /// <summary>
    /// Snapshot of the entity timestamp taken in OnEnable. CheckifexceedTimestamp compares the live
    /// timestamp against it on every refresh.
    /// </summary>
    private long _oldTimestamp;
    private string _enterWindow;

    public GameObject PromoGlobes;
    public Text GlobeCost;

    private delegate ActionResult DoRushDelegate();

    private void Awake()
    {
        _ConvertResource = GameController.Instance.ConvertLinearResource;
        // The conversion tables are loaded once here, before RefreshAmount first calls
        // ConvertResource from OnEnable.
        _ConvertResource.LoadConversionRessources();
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing is refreshed until SetEntity, called from OnEnable, has assigned an entity.
        if (_playerEntity == null)
        {
            return;
        }
        _time += Time.deltaTime;
        // 0.9f/0.9f equals 1, so the price refreshes once per accumulated second of frame time.
        if (_time > (0.9f / 0.9f))  // Refresh every sec (0.9f/0.9f)
        {
            _time = 0;
            RefreshAmount();
        }
    }

    private void RefreshAmount()
    {
        long RemainingTime = 0;
        PlayerData _playerData = GameController.Instance.PlayerData;


        // For dynamic-time missile and power upgrades, the duration comes from the upgrade data of
        // the item currently upgrading, not from the action's delay.
        if (_timeAction.actionType == ActionType.DynamicTime && _timeAction.actionId == "UPGRADING_BOOMY")
        {
            MissileDefinition missile = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(_playerData.MissileData.Upgrading);
            UpgradeData upgradeData = GameController.Instance.FightEntityController.GetFightEntityUpgradeDataForCurrentLevel(_playerData, missile);
            long timeDelai = upgradeData.UpgradeTimeSec;
            RemainingTime = (timeDelai * TimeSpan.TicksPerSecond) - (TimeProvider.GetServersNow().Ticks - _playerEntity.timestamp);
        }
        else if (_timeAction.actionType == ActionType.DynamicTime && _timeAction.actionId == "UPGRADING_POWER")
        {
            PowerDefinition power = GameController.Instance.FightEntityController.GetFightEntityDefinition<PowerDefinition>(_playerData.PowerData.Upgrading);
            UpgradeData upgradeData = GameController.Instance.FightEntityController.GetFightEntityUpgradeDataForCurrentLevel(_playerData, power);
            long timeDelai = upgradeData.UpgradeTimeSec;
            RemainingTime = (timeDelai * TimeSpan.TicksPerSecond) - (TimeProvider.GetServersNow().Ticks - _playerEntity.timestamp);
        }
        else
        {
            // Remaining ticks are the duration in ticks minus the ticks elapsed since the entity
            // timestamp. For example, a 60 s delay with 20 s elapsed leaves 40 * TicksPerSecond.
            RemainingTime = (_timeAction.delay * TimeSpan.TicksPerSecond) - (TimeProvider.GetServersNow().Ticks - _playerEntity.timestamp);

        }

        // When the timestamp has moved on, the panel is already closing, so the price is left
        // untouched.
        if (CheckifexceedTimestamp(RemainingTime))
        {
            return;
        }

        // Remaining ticks are divided down to whole seconds before conversion, so 40.7 s is priced
        // as 40 s. The result then goes through the bonus calculation and becomes the amount
        // OnButtonRush charges.
        _resourceCost.amount = GameController.Instance.PlayerData.Bonuses.CalculateHCWithBonus((_ConvertResource.ConvertResource(RemainingTime / TimeSpan.TicksPerSecond, "HC to time", "Buildings")));
        buttonRush.GetComponentInChildren<Text>().text = _resourceCost.amount.ToString();

        BonusDisplay();
    }

    void OnEnable()
    {
        _time = 0;
        // The entity comes from the shared scene context, which BuildingClickScript fills before
        // opening screens. A context holding a non-PlayerEntity object makes this cast throw.
        SetEntity((PlayerEntity)KaboomScene.Context);

        if (_playerEntity.gameDefinitionId == "missile_factory" && buttonEnter != null)
        {
            buttonEnter.gameObject.SetActive(true);
        }
        else if (buttonEnter != null)
        {
            buttonEnter.gameObject.SetActive(false);
        }

        // The snapshot is taken before the first refresh, so the comparison starts from the
        // current timestamp rather than one left over from an earlier enable.
        _oldTimestamp = _playerEntity.timestamp;
        RefreshAmount();

        if (GameController.Instance.PlayerData.IsInTuto)
        {
            DeactivateInfoButton();
        }
        else
        {
            ActivateInfoButton();
        }
    }

    public void SetEntity(PlayerEntity pPlayerEntity)
    {
        // A fresh hard-currency cost is built per entity, so a price from a previous entity never
        // carries over. Its amount stays 0 until RefreshAmount fills it.
        _resourceCost = new CostAndReward() { type = CostAndRewardType.HardCurrency, amount = 0, id = string.Empty };
        _playerEntity = pPlayerEntity;
        _model = GameController.Instance.EntityDefinitionController.GetGameDefinition(_playerEntity.gameDefinitionId);
        _currentNode = _model.FindNodeOrEntry(n => n.Id == _playerEntity.currentNode);
        _timeAction = _currentNode.GetTimeAction();
        _enterWindow = _model.enterWindow;
        // The delegate is cleared before += so it never holds more than one routine across
        // re-enables. Otherwise a single press would run several finishes.
        doRush = null;

        if (_timeAction.actionType == ActionType.DynamicTime && _timeAction.actionId == "UPGRADING_BOOMY")
        {
            doRush += rushBoomyUpgrade;
        }
        else if (_timeAction.actionType == ActionType.DynamicTime && _timeAction.actionId == "UPGRADING_POWER")
        {
            doRush += rushPowerUpgrade;
        }
        else
        {
            doRush += rushBuilding;
        }
    }

    /// <summary>
    /// While a timed "BonusHCReduced" bonus exists, the promo marker is shown and the price turns
    /// green. Otherwise the marker is hidden and the price is white.
    /// </summary>
    public void BonusDisplay()
    {
        //LowerResourceCost for speed up
        if (GameController.Instance.PlayerData.Bonuses.GetTimedBonusWithId("BonusHCReduced") != null)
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

    /// <summary>
    /// Returns true, after closing the panel, only when the live entity timestamp is greater than
    /// the snapshot. A non-positive snapshot is replaced instead, and any other case re-enables the
    /// rush button.
    /// </summary>
    bool CheckifexceedTimestamp(long remainingTime)
    {
        if (_oldTimestamp <= 0)
        {
            _oldTimestamp = _playerEntity.timestamp;
        }
        else if (_oldTimestamp < _playerEntity.timestamp)
        {
            Close();
            return true;
        }
        else
        {
            buttonRush.interactable = true;
        }
        return false;
    }

    public void Close()
    {
        GetComponent<BaseScreenScript>().CloseScreen();
    }

    public void OnEnterClicked()
    {
        GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, _enterWindow);
    }

    public void OnButtonRush()
    {
        // The affordability check uses the cost last computed by RefreshAmount. Players who cannot
        // pay are sent to the shop, and the panel stays open.
        if (GameController.Instance.PlayerData.HasCost(_resourceCost))
        {
            ActionResult result = doRush();

            if (result == ActionResult.ok)
            {
                // The button is disabled only on success. The panel closes in both outcomes.
                buttonRush.interactable = false;
                SingletonMonoBehaviour<SoundController>.Instance.Play("building_upgrade_over", "Notification");
                AnalyticsUtils.SendHCUsedEvent(new List<CostAndReward>() { _resourceCost }, "action", "accelerate_time", "entity", AnalyticsUtils.GetEntitySelectedAnalyticsID());

            }
            else
            {
                // The result's enum name, prefixed with "$", becomes the localization key of the
                // dialog message.
                GameController.Instance.ScreenManager.ShowSimpleDialog("$cannot_do_action", "$" + result.ToString());
            }
            Close();
        }
        else
        {
            GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "Shop");
        }
    }

    //Power

    private ActionResult rushPowerUpgrade()
    {
        FightEntityController FightEntityController = GameController.Instance.FightEntityController;
        PlayerData _playerData = GameController.Instance.PlayerData;
        IUpgradable power = FightEntityController.GetPlayerPower(_playerData, _playerData.PowerData.Upgrading);
        // Finishes the power named by PowerData.Upgrading at the current server time, paying the
        // rush cost.
        return GameController.Instance.MapController.FinishUpgrade(power, TimeProvider.GetServersNow().Ticks, _resourceCost.ToList());
    }

    //Boomy

    private ActionResult rushBoomyUpgrade()
    {
        FightEntityController FightEntityController = GameController.Instance.FightEntityController;
        PlayerData _playerData = GameController.Instance.PlayerData;
        IUpgradable missile = FightEntityController.GetPlayerMissile(_playerData, _playerData.MissileData.Upgrading);
        // Finishes the missile named by MissileData.Upgrading at the current server time, paying
        // the rush cost.
        return GameController.Instance.MapController.FinishUpgrade(missile, TimeProvider.GetServersNow().Ticks, _resourceCost.ToList());
    }

    //Building

    private ActionResult rushBuilding()
    {
        // Finishes the entity's own timed action at the current server time, paying the rush cost.
        return GameController.Instance.MapController.FinishUpgrade(_playerEntity, TimeProvider.GetServersNow().Ticks, _resourceCost.ToList());
    }

    public void OnButtonInfo()
    {
        GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "BuildingInfos");
    }


    public void DeactivateInfoButton()
    {
        // Disabling the Button component stops it from reacting to clicks, while the button stays
        // visible. OnEnable does this during the tutorial.
        buttonInfo.enabled = false;
    }

    public void ActivateInfoButton()
    {
        buttonInfo.enabled = true;
    }

    void OnDestroy()
    {
        doRush = null;
    }
}
