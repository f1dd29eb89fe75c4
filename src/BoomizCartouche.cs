/*
 * Drives one missile card in the build and upgrade menus. SetMissileDefinition must run first: it
 * stores the definition, evaluates the unlock condition once and hides the production fields.
 * After that, DisplayProductionData or DisplayUpgradeInformations fills in cost, build time or
 * level text for the player's current level. Update keeps the stock count current every frame, and
 * the info button opens the MissileInfo screen only for unlocked missiles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using BrareLix.Controller;
using BrareLix.Model;

[RequireComponent(typeof(Button))]
public class BoomizCartouche : MonoBehaviour
{
  protected Button _button;
  protected MissileDefinition _missileDef;
  /// <summary>
  /// Cached unlock result; it is only re-evaluated when SetMissileDefinition runs again.
  /// </summary>
  protected bool _isUnlock;
  protected PlayerData _playerData;

  public RawImage Thumbnail;
  public ResourcesCartouche Cost;
  public Text Message;
  public Button InfoButton;
  public RectTransform AmountPanel;
  public TimerCartouche DelayText;


  protected virtual void Awake()
  {
    _button = GetComponent<Button>();

    if (InfoButton != null)
    {
      InfoButton.onClick.AddListener(() =>
      {
        OnInfoPressed();
      });

    }
  }

  private void OnInfoPressed()
  {
    if (!_isUnlock)
    {
      return;
    }

    SetMissileDescription.Missile = Singleton<GameController>.Instance.MissileController.GetPlayerMissile(_playerData, _missileDef.id);
    Singleton<GameController>.Instance.ScreenManager.GotoScreen("MissileInfo", true);
  }

  protected virtual void Update()
  {
    PlayerMissilesModel missileData = Singleton<GameController>.Instance.PlayerData.MissileData;
    if (AmountPanel != null && missileData != null && AmountPanel.gameObject.GetActive())
    {
      // _missileDef is read here without a check, so a definition must be set whenever the amount
      // panel is active.
      int amount = missileData.GetMissileAmount(_missileDef.id);
      AmountPanel.GetComponentInChildren<Text>().text = "x" + amount;
    }
  }

  public string MissileName
  {
    get
    {
      return _missileDef != null ? _missileDef.id : null;
    }
  }

  //This function represent the missile Cartouche Mode
  public virtual void SetMissileDefinition(MissileDefinition pMissile)
  {

    _missileDef = pMissile;
    _isUnlock = Singleton<GameController>.Instance.CheckConditions(_missileDef.UnlockCondition);

    _playerData = Singleton<GameController>.Instance.PlayerData;

    _button.interactable = _isUnlock;


    // Thumbnails come from the thumbnails bundle under the id plus _Description; for example, id
    // bill looks up bill_Description.
    string thumbnailID = _missileDef.id + "_Description";
    Texture2D tex2d = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<Texture2D>("thumbnails", thumbnailID);

    // Locked missiles show their thumbnail tinted black.
    Thumbnail.color = _isUnlock ? Color.white : Color.black;
    Thumbnail.texture = tex2d;

    if (AmountPanel != null)
    {
      AmountPanel.gameObject.SetActive(_isUnlock);
    }

    if (InfoButton != null)
    {
      InfoButton.gameObject.SetActive(_isUnlock);
    }

    // Production fields start hidden, and the Display methods turn on the ones they need.
    if (Message != null)
    {
      Message.gameObject.SetActive(false);
    }

    if (Cost != null)
    {
      Cost.gameObject.SetActive(false);
    }

    if (DelayText != null)
    {
      DelayText.gameObject.SetActive(false);
    }
  }

  public void DisplayProductionData()
  {
    PlayerMissilesModel missileData = Singleton<GameController>.Instance.PlayerData.MissileData;

    Message.gameObject.SetActive(true);
    // Levels start at 1, so level n reads MissileProductionData[n-1]; level 2 reads index 1.
    int currLvl = missileData.GetMissileUpgradeLvl(_missileDef.id);

    if (!_isUnlock)
    {
      Message.text = _missileDef.UnlockCondition.ToString();
    }
    else
    {
      Message.text = string.Empty;
    }

    _button.interactable = _isUnlock;
    if (_isUnlock)
    {
      Cost.gameObject.SetActive(true);
      List<CostAndReward> missileBuildCosts = _missileDef.MissileProductionData[currLvl - 1].BuildCosts;
      CostAndReward cost = missileBuildCosts[0];

      // The third argument tells the resource widget whether the player can currently pay this
      // cost.
      Cost.SetValue(cost.type, cost.amount, _playerData.HasCost(cost));

      DelayText.gameObject.SetActive(true);
      long buildTime = _missileDef.MissileProductionData[currLvl - 1].BuildTimeSec;
      DelayText.SetTimer(buildTime);
    }
  }

  public void DisplayUpgradeInformations()
  {
    if (_missileDef == null)
    {
      return;
    }

    PlayerMissilesModel missileData = Singleton<GameController>.Instance.PlayerData.MissileData;


    AmountPanel.gameObject.SetActive(false);
    Message.gameObject.SetActive(true);
    Message.text = string.Empty;
    InfoButton.gameObject.SetActive(false);
    int lvl = missileData.GetMissileUpgradeLvl(_missileDef.id);


    // At level lvl, lvl-1 upgrades are done. At level 4, a list of 2 entries logs an error, a list
    // of 3 shows max level, and a list of 4 or more shows the conditions at index 3.
    if (_missileDef.MissileUpgradeData.Count < lvl - 1)
    {
      CustomDebug.LogErrorFormat("Missile data not set for {0}", _missileDef.id);
      return;
    }

    //If max Level
    if (_missileDef.MissileUpgradeData.Count == lvl - 1)
    {
      Message.text = _isUnlock ? LocalizationManager.ToLocalized("$level_max") : string.Empty;
      _button.interactable = false;
      return;
    }

    if (_missileDef.MissileUpgradeData.Count == 0)
    {
      return;
    }

    List<Condition> upConds = _missileDef.MissileUpgradeData[lvl - 1].UpgradeConditions;

    if (_isUnlock && Singleton<GameController>.Instance.CheckConditions(upConds))
    {
      Message.text = string.Format(LocalizationManager.ToLocalized("$current_level"), lvl);
    }
    else if (_isUnlock && !Singleton<GameController>.Instance.CheckConditions(upConds))
    {
      // When an upgrade condition fails, the first unmet one is appended under the level line.
      // Locked missiles leave the message empty.
      Condition missingCond = upConds.Find(c => !Singleton<GameController>.Instance.CheckConditions(c));
      Message.text = string.Format(LocalizationManager.ToLocalized("$current_level"), lvl);
      Message.text += '\n';
      Message.text += missingCond.ToString();
    }
  }
}
