/*
 * Shows a collect bar over a building once its current production is worth collecting, and removes
 * it when the entity is collected, its node turns "busy", or map UI is hidden. While the bar is
 * hidden, Update polls every 30th frame. It waits until the entity timestamp is in the past, reads
 * current production, and skips two currency types. It then creates the bar once the first reward
 * reaches 20% of max production, or any positive amount when max is zero. createUIElement caches
 * the rewards, sets the currency icon, and subscribes to currency changes so the collect button is
 * disabled while storage for those rewards is full.
 */
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;
using CostAndRewardType = BrareLix.Model.CostAndRewardType;

public class BuildingRecoltBarHandler : BuildingUIElementHandler
{
    /// <summary>
    /// Fraction of max production the first reward must reach; with a max of 500 the limit is 100,
    /// so an amount of 100 (also matched through Mathf.Approximately) or more shows the bar.
    /// </summary>
    private const float DISPLAY_THRESHOLD = 0.2f;

    private Button _collectButton;

    /// <summary>
    /// Production captured when the bar is created; the button state is checked against this list,
    /// which is not refreshed until createUIElement runs again.
    /// </summary>
    private List<CostAndReward> _rewards;

    protected override void Update()
    {
        // The bar is destroyed every frame while map UI is hidden, and it can only come back
        // through the polling branch below.
        if (mapView.HideMapUI)
        {
            destroyUIElement();
            return;
        }
        if (IsShown)
        {
            // While shown, the position is recomputed only during camera motion and otherwise
            // stays where setUIPosition last put it.
            if(CameraController.IsMoving || CameraController.IsZooming)
                setUIPosition();
        }
        else
        {
            if (Time.frameCount % 30 == 0)//checking every 30th frame prevent it from being an update nightmare
            {
                // A timestamp not yet behind server now, compared in ticks, skips this poll.
                if (playerEntity.timestamp >= TimeProvider.GetServersNow().Ticks)
                    return;
                var currentNode = mapView.GetEntityCurrentNode(playerEntity);
                var production = GameController.Instance.MapController.GetCurrentProduction(playerEntity, currentNode);

                if (production == null || production.Count == 0)
                    return;

                // Only the first production entry decides display; later entries are ignored here.
                var cRewards = production[0];
                if (cRewards.type == CostAndRewardType.CURRENCY_WITH_STOLEN_CAPEXITY || cRewards.type == CostAndRewardType.CURRENCY_DEPENDANT)
                    return;

                var entityModel = mapView.GetEntityModel(playerEntity);
                float maxProduction = GameController.Instance.MapController.GetMaxProduction(entityModel,currentNode);
                // With max 500, amounts of 99 stay hidden and 100 or 120 show; with max 0 or less,
                // any amount above 0 shows.
                bool display = maxProduction > 0
                    ? cRewards.amount > maxProduction * DISPLAY_THRESHOLD ||
                        Mathf.Approximately(cRewards.amount, maxProduction * DISPLAY_THRESHOLD)
                    : cRewards.amount > 0;
                if (display)
                    createUIElement("RecoltBuildingBar");
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (GameController.IsInitialized)
        {
            // Skipped when GameController is not initialized, since each line goes through
            // GameController.Instance.
            GameController.Instance.PlayerData.OnVirtualCurrencyChanged -= onPlayerVirtualCurrencyChanged;
            GameController.Instance.MapController.OnEntityRecolt -= onEntityRecoltHandleUIElementDestruction;
            GameController.Instance.MapController.OnEntityUpdate -= OnEntityUpdate;
        }
    }

    public void OnEntityUpdate(EntityActionArgs pEntityActionArgs)
    {
        if (pEntityActionArgs.TargetEntity == playerEntity)
        {
            var gameDefinition = GameController.Instance.EntityDefinitionController.GetGameDefinition(playerEntity.gameDefinitionId);

            var state = gameDefinition.FindNodeOrEntry(
                n => n.Id == playerEntity.currentNode);

            // A "busy" state removes the bar; Update's polling may create it again later if the
            // production test passes.
            if (state != null && state.Value.stateId == "busy")
            {
                destroyUIElement();
            }
        }
    }

    public override void Initialize(PlayerEntity pPlayerEntity)
    {
        base.Initialize(pPlayerEntity);

        GameController.Instance.MapController.OnEntityRecolt += onEntityRecoltHandleUIElementDestruction;
        GameController.Instance.MapController.OnEntityUpdate += OnEntityUpdate;

        createUIElement("RecoltBuildingBar");
        // Passing this handler's own entity destroys the bar just created and drops the currency
        // subscription, so the bar stays hidden until Update's polling shows it.
        onEntityRecoltHandleUIElementDestruction(playerEntity, null);
    }

    protected override void createUIElement(string pUIElementName)
    {
        base.createUIElement(pUIElementName);

        if (uiElement == null)
            return;

        _collectButton = uiElement.GetComponent<Button>();

        var recoltableNode = mapView.GetEntityCurrentNode(playerEntity);
        _rewards = GameController.Instance.MapController.GetCurrentProduction(playerEntity, recoltableNode);

        // With no production the bar stays up without an icon, and the button's interactable state
        // is left as the prefab sets it.
        if (_rewards == null || _rewards.Count == 0)
            return;

        // The icon sprite name is built from the first reward's currency code and loaded from the
        // "hud" bundle.
        string resourceSpriteName = "Currency_Icon_" + CostAndReward.GetVirtualCurrencyCode(_rewards[0]);

        var images = uiElement.GetComponentsInChildren<Image>();
        if (images == null || images.Length == 0)
            return;

        // The last Image in hierarchy order receives the currency icon.
        images[images.Length - 1].sprite = GameController.Instance.AssetBundleController.GetAssetInBundle<Sprite>("hud", resourceSpriteName);

        // Removing before adding keeps a single subscription when createUIElement runs repeatedly;
        // the direct call sets the button state at once.
        GameController.Instance.PlayerData.OnVirtualCurrencyChanged -= onPlayerVirtualCurrencyChanged;
        GameController.Instance.PlayerData.OnVirtualCurrencyChanged += onPlayerVirtualCurrencyChanged;
        onPlayerVirtualCurrencyChanged();
    }

    private void onEntityRecoltHandleUIElementDestruction(PlayerEntity pEntity, List<CostAndReward> pReward)
    {
        if (pEntity != playerEntity)
            return;

        destroyUIElement();
        // The currency subscription is dropped together with the bar, and is added back the next
        // time the bar is created.
        GameController.Instance.PlayerData.OnVirtualCurrencyChanged -= onPlayerVirtualCurrencyChanged;
    }

    public void OnButtonRecoltClick()
    {
        // A collect click is routed to the map view's building click handler with this entity.
        mapView.OnBuildingClick(playerEntity);
    }

    private void onPlayerVirtualCurrencyChanged()
    {
        if (_collectButton != null)
        {
            _collectButton.interactable = !GameController.Instance.PlayerData.AreMaxStorageCapacitiesReached(_rewards);
        }
    }
}
