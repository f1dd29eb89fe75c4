/*
 * Backs the action buttons shown when a building is clicked. SetCurrentEntity sends trees and
 * rocks to their own screen. For other entities it caches the definition, the UPGRADE and RECOLT
 * edges out of the current node, and the enter window, and it shows the Upgrade button when
 * upgrading is possible now or right after a harvest. The click handlers put the entity into
 * KaboomScene.Context before opening the info or upgrade screen, which read it from there.
 */
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class BuildingClickScript : MonoBehaviour
{
    private PlayerEntity _currentEntity;
    private EntityDefinitionModel _entityDefinition;
    public Button Info;
    public Button Upgrade;
    public Button Enter;
    private string _enterWindow;
    private EntityDefinitionEdge _upgradeEdge;
    private EntityDefinitionEdge _recoltEdge;

    public void OnInfoClicked()
    {
        KaboomScene.Context = _currentEntity;
        GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "BuildingInfos");
    }

    public void OnUpgradeClick()
    {
        // When only a harvest edge exists, the entity's currentNode is moved to the harvest target
        // and the UPGRADE edge is looked up from there. This changes the entity itself, not just
        // this menu.
        if (_upgradeEdge == null && _recoltEdge != null)
        {
            _currentEntity.currentNode = _recoltEdge.TargetNode.Id;
            _upgradeEdge = _entityDefinition.FindNodeOrEntry(n => n.Id == _currentEntity.currentNode).Edges.Find(e => e.Value.actionId == "UPGRADE");
        }
        if (_upgradeEdge != null)
        {
            KaboomScene.Context = _currentEntity;
            BaseScreenScript screen = GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "BuildingUpgrade");
            if (screen != null)
            {
                LaunchBuildingUpgrade uBuild = screen.GetComponent<LaunchBuildingUpgrade>();
                // The time handed to the upgrade screen is the raw upgrade duration minus what
                // GetNewTimestampWithBonus returns for this entity with a zero argument.
                var time = GameController.Instance.MapController.GetUpgradeDuration(_currentEntity)
                    - GameController.Instance.PlayerData.Bonuses.GetNewTimestampWithBonus(_currentEntity, GameController.Instance.MapController, 0);
                uBuild.SetEntity(_currentEntity, _upgradeEdge.Value.costs, _upgradeEdge.Value.conditions, time);
            }
        }
    }

    public void OnEnterClicked()
    {
        GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, _enterWindow);
    }

    public void SetCurrentEntity(PlayerEntity pPlayerEntity)
    {
        _currentEntity = pPlayerEntity;

        // This is a substring test, so any definition id containing "tree" or "rock" returns here
        // without caching edges or the enter window.
        if (_currentEntity.gameDefinitionId.Contains("tree") || _currentEntity.gameDefinitionId.Contains("rock"))
        {
            KaboomScene.Context = _currentEntity;
            GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "TreeRockClick");
            return;
        }

        _entityDefinition = GameController.Instance.EntityDefinitionController.GetGameDefinition(_currentEntity.gameDefinitionId);
        var node = _entityDefinition.FindNodeOrEntry(n => n.Id == _currentEntity.currentNode);
        _upgradeEdge = node.Edges.Find(e => e.Value.actionId == "UPGRADE");
        _recoltEdge = node.Edges.Find(e => e.Value.actionId == "RECOLT");
        _enterWindow = _entityDefinition.enterWindow;

        bool upgradableNow = _upgradeEdge != null;
        bool upgradableLater = false;
        if (_recoltEdge != null)
        {
            // The look-ahead checks whether the node reached by harvesting has an UPGRADE edge,
            // which matches the path OnUpgradeClick follows.
            upgradableLater = _recoltEdge.TargetNode.Edges.Find(e => e.Value.actionId == "UPGRADE") != null;
        }


        if (upgradableNow || upgradableLater)
        {
            if (Upgrade != null)
            {
                Upgrade.gameObject.SetActive(true);
            }
        }
        else
        {
            if (Upgrade != null)
            {
                Upgrade.gameObject.SetActive(false);
            }
        }
    }
}
