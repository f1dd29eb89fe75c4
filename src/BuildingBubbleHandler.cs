/*
 * Shows a description bubble over a building when it has something to offer. For the geo lab, that
 * is a missile whose next upgrade is unlocked and affordable; for the research center, such a
 * power; for the theatre, an ad to watch. displayOrHideUIElement re-checks this after Initialize,
 * on each map entity update, each fight entity upgrade completion and the end of architect mode,
 * and creates or destroys the bubble through the base class. Entering architect mode on a building
 * of the same kind removes the bubble, and OnDestroy detaches these handlers.
 */
using BrareLix.Controller;
using BrareLix.Model;
using BrareLix.Lang;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuildingBubbleHandler : BuildingUIElementHandler
{
    private PlayerData _playerData;
    private MapView _mapView;
    private MapController _mapController;
    /// <summary>
    /// Selects which check canDisplayUIElement runs; set from the building's definition id in
    /// Initialize.
    /// </summary>
    private EntityUsed _entityUsed;

    protected override void OnDestroy()
    {
        base.OnDestroy();
        //Event listener
        if (_mapController != null)
        {
            _mapController.OnEntityUpdate -= onEntityUpdateHandleDisplay;
            _mapController.OnBoomizUpgradeFinished -= onFightEntityUpdateHandleDisplay;
            _mapController.OnPowerUpgradeFinished -= onFightEntityUpdateHandleDisplay ;
        }
        // The map view handlers are detached only while the MapView singleton still exists.
        if (SingletonMonoBehaviour<MapView>.IsInstantiated)
        {
            _mapView.OnArchitectModeBegin -= onArchitecteModeBeginHandleDisplay;
            _mapView.OnArchitectModeDone -= onArchitectModeDoneHandleDisplay ;
        }
    }

    override public void Initialize(PlayerEntity pPlayerEntity)
    {
        base.Initialize(pPlayerEntity);
        _playerData = GameController.Instance.PlayerData;
        _mapController = GameController.Instance.MapController;
        _mapView = SingletonMonoBehaviour<MapView>.Instance;
        // Only these three ids set _entityUsed; other buildings keep its default value.
        if (playerEntity.gameDefinitionId == "geo_lab")
        {
            _entityUsed = EntityUsed.Missile;
        }
        else if (playerEntity.gameDefinitionId == "research_center")
        {
            _entityUsed = EntityUsed.Power;
        }
        else if (playerEntity.gameDefinitionId == "theatre")
        {
            _entityUsed = EntityUsed.Advertisement;
        }
        // The handlers are attached after every field is set, since each one calls
        // canDisplayUIElement, which reads those fields.
        _mapController.OnEntityUpdate += onEntityUpdateHandleDisplay;
        _mapController.OnBoomizUpgradeFinished += onFightEntityUpdateHandleDisplay;
        _mapController.OnPowerUpgradeFinished += onFightEntityUpdateHandleDisplay;
        _mapView.OnArchitectModeBegin += onArchitecteModeBeginHandleDisplay;
        _mapView.OnArchitectModeDone += onArchitectModeDoneHandleDisplay;
        displayOrHideUIElement();
    }

    override protected void createUIElement(string pUIElementName)
    {
        base.createUIElement(pUIElementName);
        if (uiElement == null)
        {
            return;
        }
        Text descriptionText = uiElement.GetComponentInChildren<Text>();
        if (descriptionText != null)
        {
            // The key is built from the definition id; e.g. "geo_lab" gives
            // "$geo_lab_bubble_description".
            descriptionText.text = ("$" + playerEntity.gameDefinitionId + "_bubble_description").ToLocalized();
        }
    }

    private bool canDisplayUIElement()
    {
        // The check compares definition ids, so selecting any building of this kind hides the
        // bubble, not just selecting this one.
        if (_mapView.SelectedEntity != null && _mapView.SelectedEntity.gameDefinitionId == playerEntity.gameDefinitionId)
        {
            return false;
        }
        EntityDefinitionNode currentDefinition = _mapView.GetEntityCurrentNode(playerEntity);
        if (currentDefinition == null)
        {
            return false;
        }
        EntityAction actionOnEntity = currentDefinition.GetTimeAction();
        if (actionOnEntity != null)
        {
            // No bubble is shown while an upgrade timer of either kind runs on the building.
            if (actionOnEntity.actionId == "UPGRADING_BOOMY" || actionOnEntity.actionId == "UPGRADING_POWER")
            {
                return false;
            }
        }

        if (_entityUsed == EntityUsed.Missile)
        {
            PlayerFightEntitiesModel playerFightEntitiesModel = _playerData.MissileData;
            foreach (FightEntityInfo missileData in playerFightEntitiesModel.Infos)
            {
                MissileDefinition missileDefinition = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(missileData.Id);
                if (missileDefinition == null)
                {
                    Debug.LogWarning("Fight entity not found : " + missileData.Id);
                    continue;
                }
                // Level n reads AllLevelUpgradeData[n - 1]; with 5 entries, level 5 reads index 4
                // and level 6 is skipped as past the last entry.
                int missileLvl = playerFightEntitiesModel.GetFightEntityUpgradeLvl(missileData.Id);
                if (missileLvl - 1 < missileDefinition.AllLevelUpgradeData.Count && GameController.Instance.CheckConditions(missileDefinition.UnlockCondition))
                {
                    UpgradeData upgradeData = missileDefinition.AllLevelUpgradeData[missileLvl - 1];
                    List<Condition> conditionsList = upgradeData.UpgradeConditions;
                    List<CostAndReward> costList = upgradeData.UpgradeCosts;
                    bool isOk = true;
                    foreach (CostAndReward cost in costList)
                    {
                        if (!_playerData.HasCost(cost))
                        {
                            isOk = false;
                            break;
                        }
                    }
                    // One missile whose unlock condition, upgrade conditions and every cost are
                    // met is enough to show the bubble.
                    if (GameController.Instance.CheckConditions(conditionsList) && isOk)
                    {
                        return true;
                    }
                }
            }
        }
        else if (_entityUsed == EntityUsed.Power)
        {
            PlayerFightEntitiesModel playerFightEntitiesModel = _playerData.PowerData;
            foreach (FightEntityInfo powerData in playerFightEntitiesModel.Infos)
            {
                PowerDefinition powerDefinition = GameController.Instance.FightEntityController.GetFightEntityDefinition<PowerDefinition>(powerData.Id);
                if (powerDefinition == null)
                {
                    Debug.Log("Fight entity not found : " + powerData.Id);
                    continue;
                }
                int powerLvl = playerFightEntitiesModel.GetFightEntityUpgradeLvl(powerData.Id);
                // Same rule as for missiles: level n reads entry n - 1, and the first unlocked,
                // affordable power shows the bubble.
                if (powerLvl - 1 < powerDefinition.AllLevelUpgradeData.Count && GameController.Instance.CheckConditions(powerDefinition.UnlockCondition))
                {
                    UpgradeData upgradeData = powerDefinition.AllLevelUpgradeData[powerLvl - 1];
                    List<Condition> conditionsList = upgradeData.UpgradeConditions;
                    List<CostAndReward> costList = powerDefinition.AllLevelUpgradeData[powerLvl - 1].UpgradeCosts;
                    bool isOk = true;
                    foreach (CostAndReward cost in costList)
                    {
                        if (!_playerData.HasCost(cost))
                        {
                            isOk = false;
                            break;
                        }
                    }
                    if (GameController.Instance.CheckConditions(conditionsList) && isOk)
                    {
                        return true;
                    }
                }
            }
        }
        else if (_entityUsed == EntityUsed.Advertisement)
        {
            EntityDefinitionNode entityDefinitionNode = _mapView.GetEntityCurrentNode(playerEntity);
            if (entityDefinitionNode != null)
            {
                // The ad bubble shows when the building's current node has an edge whose action is
                // AD_WATCHED.
                return (entityDefinitionNode.Edges.Find((e) => e.Value.actionId == "AD_WATCHED") != null);
            }
        }

        return false;
    }

    private void displayOrHideUIElement()
    {
        bool canDisplayBubble = canDisplayUIElement();
        // The two sides are equal only when a bubble is missing but wanted, or present but not
        // wanted; e.g. no bubble and a true check give true == true, so it is created. In the
        // other cases nothing changes.
        if ((uiElement == null) == canDisplayBubble)
        {
            if (canDisplayBubble)
            {
                createUIElement("buildingDescriptionBubble");
            }
            else
            {
                destroyUIElement();
            }
        }
    }

    private void onEntityUpdateHandleDisplay(EntityActionArgs pEntityAction)
    {
        displayOrHideUIElement();
    }

    private void onFightEntityUpdateHandleDisplay(string pId)
    {
        displayOrHideUIElement();
    }

    private void onArchitectModeDoneHandleDisplay()
    {
        displayOrHideUIElement();
    }

    private void onArchitecteModeBeginHandleDisplay(PlayerEntity pPlayerEntity)
    {
        // Only architect mode on a building with the same definition id removes the bubble;
        // onArchitectModeDoneHandleDisplay re-checks it afterwards.
        if (pPlayerEntity.gameDefinitionId != playerEntity.gameDefinitionId)
        {
            return;
        }
        destroyUIElement();
    }
}
