/*
 * Fills the building information screen for the entity found in KaboomScene.Context, every time
 * the screen is enabled. It shows a thumbnail chosen by level, a localized title and description,
 * an ability panel for active defense entities, and a column of stat rows built from the entity's
 * GetInfos. Stat rows are instantiated from an asset-bundle prefab and kept in a list, so the next
 * refresh destroys them before building new ones.
 */
using BrareLix.Controller;
using BrareLix.Lang;
using BrareLix.Model;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class BuildingInfos : MonoBehaviour
{
    private PlayerEntity _playerEntity;
    private EntityDefinitionModel _model;
    public RawImage Thumbnail;
    public Text Title;
    public Text Description;

    public GameObject AbilityPanel;
    public Text AbilityLabel;
    public Text AbilityDescription;

    public RectTransform StatPanel;
    public int SpacingBetweenStats = 50;
    private AssetBundleController _assetbundleController;
    /// <summary>
    /// Rows created by the last GenerateStatToDisplay run. They are destroyed at the start of the
    /// next run.
    /// </summary>
    List<GameObject> _statsText = new List<GameObject>();

    void Awake()
    {
        _assetbundleController = GameController.Instance.AssetBundleController;
    }


    void OnEnable()
    {
        setPlayerEntity((PlayerEntity)KaboomScene.Context);
    }

    private void setPlayerEntity(PlayerEntity pPlayerEntity)
    {
        _playerEntity = pPlayerEntity;
        // The model is reset first, so a null context leaves no stale model, and refreshUI only
        // runs when an entity is present.
        _model = null;
        if (_playerEntity != null)
        {
            _model = GameController.Instance.EntityDefinitionController.GetGameDefinition(_playerEntity.gameDefinitionId);
            refreshUI();
        }
    }

    private void refreshUI()
    {
        if (_playerEntity == null || _model == null)
        {
            return;
        }

        //METADATA//get building level
        int gameEntityLevel = GameController.Instance.DataController.GetCityEntityLevel(GameController.Instance.PlayerData, _playerEntity);
        
        //SET IMAGE
        if (gameEntityLevel == 0)
        {
            // Level 0 is shown as level 1, so both the thumbnail name and the title use 1.
            gameEntityLevel++;
        }
        // "D2" pads the level to two digits, so level 3 becomes "03" in the thumbnail name.
        string texName = string.Format(_model.thumbnailNomenclature, gameEntityLevel.ToString("D2"));
        Texture lTex = _assetbundleController.GetAssetInBundle<Texture>("thumbnails", texName);

        if (lTex != null && Thumbnail != null)
        {
            Thumbnail.texture = lTex;
        }

        //SET TEXT

        Title.text = LocalizationManager.ToLocalized(string.Format("${0}_name - $lvl {1}", _model.id, gameEntityLevel)).ToUpper();
        Description.text = LocalizationManager.ToLocalized(string.Format("${0}_desc", _model.id));

        if (_playerEntity.IsActiveDefenseEntity && AbilityPanel != null)
        {
            AbilityPanel.SetActive(true);
            AbilityLabel.text = LocalizationManager.ToLocalized("$ability");
            AbilityDescription.text = LocalizationManager.ToLocalized(string.Format("${0}_ability", _model.id));
        }
        else if (AbilityPanel != null)
        {
            AbilityPanel.SetActive(false);
        }

        // SET STATS TO DISPLAY
        GenerateStatToDisplay();
    }

    private void GenerateStatToDisplay()
    {
        // Clean up UI
        _statsText.ForEach((go) => { Destroy(go); });
        // Destroy only takes effect at frame end. Clearing the list now keeps the old rows from
        // being destroyed again on the next refresh.
        _statsText.Clear();

        GameObject lgoStatBuildingElement = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "StatBuildingElement");

        if (lgoStatBuildingElement == null)
        {
            // Without the prefab, the old rows are still removed, but no new ones appear.
            return;
        }

        EntityDefinitionController defCtrl = GameController.Instance.EntityDefinitionController;

        int index = 0;

        foreach (var stat in _playerEntity.GetInfos(defCtrl))
        {
            GameObject lBuildingStat = GameObject.Instantiate(lgoStatBuildingElement);
            lBuildingStat.transform.SetParent(StatPanel, false);
            // Rows stack downward by SpacingBetweenStats. With the default of 50, they sit at y =
            // 0, -50, -100 and so on.
            lBuildingStat.transform.localPosition = new Vector3(0, index, 0);
            index -= SpacingBetweenStats;
            lBuildingStat.GetComponent<BuildinStatElement>().SetValue(stat);
            _statsText.Add(lBuildingStat);
        }
    }
}
