/*
 * Shows a "Cog" marker over a building while a missile or power upgrade is offered or running
 * there. Initialize picks the kind from the definition id: geo_lab means missiles and
 * research_center means powers. It draws the initial state from the current node's time action,
 * then subscribes to three MapController events, which OnDestroy removes again. Every event ends
 * in displayUIElement, which creates or destroys the marker only when the wanted state differs
 * from the current one.
 */
using BrareLix.Controller;
using BrareLix.Model;

public class BuildingCogHandler : BuildingUIElementHandler
{
    BuildingUIElementHandler.EntityUsed _entityUsed;

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The GameController may already be gone during teardown. The check avoids reaching for
        // its MapController in that case.
        if (Singleton<GameController>.IsInitialized)
        {
            MapController mapController = Singleton<GameController>.Instance.MapController;
            mapController.OnEntityUpdate -= displayUIElement;
            mapController.OnBoomizUpgradeFinished -= displayCog;
            mapController.OnPowerUpgradeFinished -= displayCog;
        }
    }

    public override void Initialize(PlayerEntity pPlayerEntity)
    {
        offsetOrder = 1;
        base.Initialize(pPlayerEntity);
        if (pPlayerEntity.gameDefinitionId == "geo_lab")
        {
            _entityUsed = EntityUsed.Missile;
        }
        else if (pPlayerEntity.gameDefinitionId == "research_center")
        {
            _entityUsed = EntityUsed.Power;
        }

        EntityAction pAction = MapView.Instance.GetEntityCurrentNode(playerEntity).GetTimeAction();
        if (pAction != null)
        {
            displayUIElement(new EntityActionArgs(playerEntity, pAction.actionId));
        }
        else
        {
            displayUIElement(new EntityActionArgs(playerEntity, string.Empty));
        }

        MapController mapController = Singleton<GameController>.Instance.MapController;
        mapController.OnEntityUpdate += displayUIElement;
        mapController.OnBoomizUpgradeFinished += displayCog;
        mapController.OnPowerUpgradeFinished += displayCog;
    }

    private void displayUIElement(EntityActionArgs pEntityAction)
    {
        // Events are matched by definition id, not by instance, so updates for any entity of the
        // same definition type get this far.
        if (pEntityAction.TargetEntity.gameDefinitionId != playerEntity.gameDefinitionId)
        {
            return;
        }

        bool display = false;
        if (_entityUsed == EntityUsed.Missile)
        {
            // Both the offered action (UPGRADE_) and the running one (UPGRADING_) show the cog.
            display = pEntityAction.ActionId == "UPGRADE_BOOMY" || pEntityAction.ActionId == "UPGRADING_BOOMY";
        }
        else if (_entityUsed == EntityUsed.Power)
        {
            display = pEntityAction.ActionId == "UPGRADE_POWER" || pEntityAction.ActionId == "UPGRADING_POWER";
        }

        // Nothing happens when the marker's presence already equals the wanted state. This avoids
        // creating a second marker or destroying a missing one.
        if (display == (uiElement != null))
        {
            return;
        }

        if (display)
        {
            createUIElement("Cog");
        }
        else
        {
            destroyUIElement();
        }
    }

    private void displayCog(string pId)
    {
        // Upgrade-finished events are re-evaluated from the entity's current node, the same way
        // Initialize does, rather than from the id passed in.
        EntityAction pAction = MapView.Instance.GetEntityCurrentNode(playerEntity).GetTimeAction();
        if (pAction != null)
        {
            displayUIElement(new EntityActionArgs(playerEntity, pAction.actionId));
        }
        else
        {
            displayUIElement(new EntityActionArgs(playerEntity, string.Empty));
        }
    }
}
