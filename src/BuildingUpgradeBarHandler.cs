/*
 * Shows an upgrade progress bar with remaining time over a building while an upgrade action runs.
 * onEntityUpdateHandleUpgradeBar runs on each entity update and once at Initialize. It destroys
 * any bar, reads the current node's time action, maps UPGRADING, UPGRADING_BOOMY and
 * UPGRADING_POWER to Building, Missile and Power, and gets the duration from the matching
 * controller. It creates the bar only if time remains. Update then refreshes the text and fill
 * from server ticks each frame, and destroys the bar when the remaining time reaches zero.
 */
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Lang;
using BrareLix.Model;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Tools;

public class BuildingUpgradeBarHandler : BuildingUIElementHandler
{
    private Image _progressBar;
    private Text _remainingTimeText;

    /// <summary>
    /// Chooses the icon in createUIElement: Building gets the building upgrade icon, and any other
    /// value gets the other icon.
    /// </summary>
    private EntityUsed _entityUsed = EntityUsed.Building;
    private long _upgradeDuration;

    protected override void Update()
    {
        if (IsShown)
        {
            // Server ticks keep the countdown on the same clock as the entity timestamp.
            long now = TimeProvider.GetServersNow().Ticks;

            var remainingTime = getUpgradeRemainingTime(now, _upgradeDuration);

            // Once time runs out the bar is removed; it is not recreated until another entity
            // update arrives.
            if (remainingTime <= 0)
            {
                destroyUIElement();
                return;
            }
            updateRemainingTimeText(remainingTime);
            updateProgressBar(now);
            if(CameraController.IsMoving || CameraController.IsZooming)
                setUIPosition();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (GameController.IsInitialized)
        {
            GameController.Instance.MapController.OnEntityUpdate -= onEntityUpdateHandleUpgradeBar;
        }
    }

    public override void Initialize(PlayerEntity pPlayerEntity)
    {
        base.Initialize(pPlayerEntity);

        GameController.Instance.MapController.OnEntityUpdate += onEntityUpdateHandleUpgradeBar;
        onEntityUpdateHandleUpgradeBar(new EntityActionArgs() { TargetEntity = playerEntity });
    }

    protected override void createUIElement(string pUIElementName)
    {
        base.createUIElement(pUIElementName);

        var images = uiElement.GetComponentsInChildren<Image>();

        // Child images are found by the names "ProgressBar" and "Icon"; a missing icon just leaves
        // the prefab sprite.
        _progressBar = images.FirstOrDefault(image => image.name == "ProgressBar");
        var icon = images.FirstOrDefault(image => image.name == "Icon");
        if (icon != null)
        {
            string assetName = string.Empty;
            if (_entityUsed == EntityUsed.Building)
            {
                assetName = "BarIcon_BuildingUpgrade";
            }
            else
            {
                assetName = "BarIcon_BoomizUpgrade";
            }
            icon.sprite = GameController.Instance.AssetBundleController.GetAssetInBundle<Sprite>("hud", assetName);
        }
        // The first Text child displays the remaining time.
        _remainingTimeText = uiElement.GetComponentInChildren<Text>();
    }

    public void updateRemainingTimeText(long pRemainingTime)
    {
        // Remaining ticks are formatted as days, hours, minutes and seconds, and then localized.
        _remainingTimeText.text = LocalizationManager.ToLocalized(Utils.RemainingTimeToString(pRemainingTime, DateDisplay.Days | DateDisplay.Hours | DateDisplay.Minutes | DateDisplay.Seconds));
    }

    private void updateProgressBar(long pNow)
    {
        // A zero duration shows a full bar and avoids dividing by zero; with timestamp 1000,
        // duration 4000 and now 3000 the fill is 0.5.
        if (_upgradeDuration == 0)
            _progressBar.fillAmount = 1;
        else
            _progressBar.fillAmount = (float)(pNow - playerEntity.timestamp) / (float)_upgradeDuration;
    }

    private void onEntityUpdateHandleUpgradeBar(EntityActionArgs pEntityUpdateArgs)
    {
        if (pEntityUpdateArgs.TargetEntity != playerEntity)
            return;

        // Any existing bar is destroyed first, so each update either rebuilds the bar or leaves
        // none.
        destroyUIElement();

        var currentNode = mapView.GetEntityCurrentNode(playerEntity);
        if (currentNode == null)
            return;

        var timeAction = currentNode.GetTimeAction();

        if (timeAction == null)
            return;

        // Actions other than the three upgrade ids leave _entityUsed at None and return with no
        // bar.
        _entityUsed = EntityUsed.None;
        if (timeAction.actionId == "UPGRADING")
        {
            _entityUsed = EntityUsed.Building;
        }
        else if (timeAction.actionId == "UPGRADING_BOOMY")
        {
            _entityUsed = EntityUsed.Missile;
        }
        else if (timeAction.actionId == "UPGRADING_POWER")
        {
            _entityUsed = EntityUsed.Power;
        }
        else
        {
            return;
        }
        long upgradeDuration = getUpgradeDuration(_entityUsed);
        long now = TimeProvider.GetServersNow().Ticks;

        var remainingTime = getUpgradeRemainingTime(now, upgradeDuration);

        // For the map controller's pending entity, the bar only appears on a
        // VALIDATE_ENTITY_PURCHASE update.
        if (remainingTime <= 0 || (playerEntity == GameController.Instance.MapController.PendingEntity && pEntityUpdateArgs.ActionId != "VALIDATE_ENTITY_PURCHASE"))
            return;
        
        // The duration is stored only when a bar will be created, and Update reads it for the
        // countdown and the fill.
        _upgradeDuration = upgradeDuration;

        createUIElement("UpgradeProgressBar");
    }

    private long getUpgradeDuration(EntityUsed pEntityUsed)
    {
        long upgradeDuration = 0;
        var playerData = GameController.Instance.PlayerData;
        if (pEntityUsed == EntityUsed.Building)
        {
            upgradeDuration = GameController.Instance.MapController.GetUpgradeDuration(playerEntity);
        }
        else if (pEntityUsed == EntityUsed.Missile)
        {
            // Missile and Power durations come from the map controller's currently upgrading
            // items, not from this entity.
            upgradeDuration = GameController.Instance.FightEntityController.GetUpgradeDuration(playerData, GameController.Instance.MapController.CurrentUpgradingMissile);
        }
        else if (pEntityUsed == EntityUsed.Power)
        {
            upgradeDuration = GameController.Instance.FightEntityController.GetUpgradeDuration(playerData, GameController.Instance.MapController.CurrentUpgradingPower);
        }
        return upgradeDuration;
    }

    private long getUpgradeRemainingTime(long pNow, long pUpgradeDuration)
    {
        // With timestamp 1000, duration 4000 and now 3000, 2000 ticks remain; a result of 0 or
        // less means the upgrade is done.
        return playerEntity.timestamp + pUpgradeDuration - pNow;
    }
}
