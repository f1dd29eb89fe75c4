/*
 * Shows a name-and-level bar over a building when that building is selected on the map, and
 * removes it when architect mode ends. Initialize subscribes to both MapView events, and OnDestroy
 * unsubscribes only if MapView still exists.
 */
using BrareLix.Controller;
using BrareLix.Lang;
using BrareLix.Model;
using UnityEngine.UI;

public class BuildingNameLevelBarHandler : BuildingUIElementHandler
{
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (MapView.IsInstantiated)
        {
            MapView.Instance.OnArchitectModeDone -= destroyUIElement;
            MapView.Instance.OnEntitySelected -= createUIElement_OnEntitySelected;
        }
    }

    public override void Initialize(PlayerEntity pPlayerEntity)
    {
        offsetOrder = 2;
        base.Initialize(pPlayerEntity);
        MapView.Instance.OnEntitySelected += createUIElement_OnEntitySelected;
        MapView.Instance.OnArchitectModeDone += destroyUIElement;
    }

    protected override void createUIElement(string pUIElementName)
    {
        base.createUIElement(pUIElementName);
        // The building name is localized and upper-cased. A level line is added after it for
        // non-zero levels, except for ids starting with "tree" or "rock".
        string lText = LocalizationManager.ToLocalized("$" + playerEntity.gameDefinitionId + "_name").ToUpper();


        // METADATA // Base Text
        int gameEntityLevel = GameController.Instance.DataController.GetCityEntityLevel(GameController.Instance.PlayerData, playerEntity);

        if (gameEntityLevel != 0 && !playerEntity.gameDefinitionId.StartsWith("tree") && !playerEntity.gameDefinitionId.StartsWith("rock"))
        {
            lText += "\n$lvl " + gameEntityLevel;
        }
        Text lTextComponent = uiElement.GetComponentInChildren<Text>();

        //for mods localization
        lTextComponent.text = LocalizationManager.ToLocalized(lText);
    }

    private void createUIElement_OnEntitySelected(PlayerEntity pPlayerEntity)
    {
        // Selection events fire for every entity, so each handler only reacts to its own.
        if (pPlayerEntity != playerEntity)
        {
            return;
        }

        // A bar that is already shown is not created again when the same building is selected
        // twice.
        if (uiElement != null)
        {
            return;
        }

        createUIElement("BuildingNameLvlBar");
    }
}
