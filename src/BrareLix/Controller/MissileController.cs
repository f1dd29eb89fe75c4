/*
 * Manages the player's missile production queue, stock and equipped attack and defence missiles on
 * top of the shared PlayerData, and sends every change to the server through
 * NetworkController.UpdateMissileData. Production is a list of same-name stacks that share one
 * TimeStamp in ticks, which is the server time at which the head missile began. Finished missiles
 * reach stock only when ManageStoreMissileList runs, and it moves that stamp forward.
 * IncrementStackProductionOf and DecrementStackProductionAt charge and refund costs taken from the
 * missile definitions at the player's current missile level. RushProduction and
 * PlayerHasPayedToAccelerateMissileCreation finish the whole queue at once, and the two events let
 * listeners react to queue changes and new stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BrareLix.Error;
using BrareLix.Model;

namespace BrareLix.Controller {

  public class MissileController : InitializationControllerListener {

    #region DELEGATES

    public delegate void MissileControllerEvent ();
    public delegate void MissileCreatedDelegate (string pMissileName);

    #endregion

    #region EVENTS

    /// <summary>
    /// Subscriptions are stored in OnProductionChanged_Internal. In IncrementStackProductionOf the
    /// event is raised after the queue changes but before the cost is charged.
    /// </summary>
    public event MissileControllerEvent OnProductionChanged {
      add { OnProductionChanged_Internal += value; }
      remove { OnProductionChanged_Internal -= value; }
    }
    /// <summary>
    /// Raised once for each missile that ManageStoreMissileList adds to stock. When the queue is
    /// rushed it is raised only once per stack, whatever the stack's count.
    /// </summary>
    public event MissileCreatedDelegate OnMissileCreated {
      add { onMissileCreated_Internal += value; }
      remove { onMissileCreated_Internal -= value; }
    }

    #endregion

    #region FIELDS

    private PlayerData _playerData;

    private MissileControllerEvent OnProductionChanged_Internal;

    private PlayerEntity _missileFactory;

    private MissileCreatedDelegate onMissileCreated_Internal;

    private NetworkController _networkController;

    private EntityDefinitionController _entityDefinitionController;

    private MapController _mapController;

    #endregion

    #region MODIFIERS

    /// <summary>
    /// Looked up on first use and cached. A null result is fetched again on the next access, and
    /// the factory's definition node supplies the missile stock cap.
    /// </summary>
    public PlayerEntity MissileFactory {
      get {
        if (_missileFactory == null) {
          _missileFactory = _playerData.GetMissileFactory();
        }
        return _missileFactory;
      }
    }

    #endregion

    #region PUBLIC METHODS


    /// <summary>
    /// The constructor.
    /// </summary>
    public MissileController(
      NetworkController pNetworkController,
      PlayerData playerData,
      AssetBundleController pAssetBundleController,
      EntityDefinitionController pEntityDefinitionController,
      MapController pMapController
      ) {
      _networkController = pNetworkController;
      _entityDefinitionController = pEntityDefinitionController;
      _mapController = pMapController;
      // Subscribes to upgrade completion on the map, so that the pending missile upgrade is
      // applied at that point.
      _mapController.OnBoomizUpgradeFinished += onBoomyUpgradeFinished;

      if (pNetworkController == null) {
        throw new BrarelixCustomException("[MissileController] NetworkController instance is null!");
      }

      _playerData = playerData;

      IsInitialized = true;

    }

    /// <summary>
    /// Callback from the MapController when a boomy upgrade is finished
    /// </summary>
    /// <param name="pBoomizName">Name of the boomy </param>
    private void onBoomyUpgradeFinished (string pBoomizName) {

      // The boomy name is ignored: the upgraded missile is whatever name MissileData.Upgrading
      // holds. The marker is then cleared and the server updated.
      _playerData.MissileData.UpgradeMissile(_playerData.MissileData.Upgrading);

      _playerData.MissileData.Upgrading = string.Empty;

      _networkController.UpdateMissileData();

    }

    #region ATTACK / DEFENSE MISSILES

    /// <summary>
    /// At least one attack slot is always offered, even with no attack_whale on the map. Defence
    /// slots equal the launcher count and can be zero.
    /// </summary>
    public int GetAttackMissileMaxSlot () {
      return Mathf.Max(1, _playerData.GetAmountOnTheMap("attack_whale"));
    }

    public int GetDefenseMissileMaxSlot () {
      return _playerData.GetAmountOnTheMap("missile_launcher");
    }

    /// <summary>
    /// Rejects a missile that is already equipped, one with no stock, or one that would exceed the
    /// slot count. The server is updated only on success.
    /// </summary>
    public bool AddAttackMissile (string pName) {

      int missileAmount = _playerData.MissileData.GetMissileAmount(pName);
      bool alreadyIn    = _playerData.MissileData.Attacks.Contains(pName);

      if (alreadyIn || missileAmount <= 0 || _playerData.MissileData.Attacks.Count >= GetAttackMissileMaxSlot()) {
        return false;
      }

      _playerData.MissileData.Attacks.Add(pName);

      _networkController.UpdateMissileData();

      return true;

    }

    public bool RemoveAttackMissileAt (int pIndex) {

      // An out-of-range index makes RemoveAt throw, and that is turned into false with no server
      // update.
      try {
        _playerData.MissileData.Attacks.RemoveAt(pIndex);
      } catch (Exception) {
        return false;
      }
      
      _networkController.UpdateMissileData();

      return true;

    }

    public bool AddDefenseMissile (string pName) {
      int missileAmount = _playerData.MissileData.GetMissileAmount(pName);
      bool alreadyIn = _playerData.MissileData.Defenses.Contains(pName);

      if (alreadyIn || missileAmount <= 0 || _playerData.MissileData.Defenses.Count >= GetDefenseMissileMaxSlot()) {
        return false;
      }

      _playerData.MissileData.Defenses.Add(pName);

      _networkController.UpdateMissileData();

      return true;

    }

    public bool RemoveDefenseMissileAt (int pIndex) {

      try {
        _playerData.MissileData.Defenses.RemoveAt(pIndex);
      } catch (Exception) {
        return false;
      }
      
      _networkController.UpdateMissileData();
      return true;

    }

    #endregion


    /// <summary>
    /// Walks the stacks in order. Each missile whose build time added to TimeStamp is not later
    /// than server now goes to stock, and TimeStamp moves forward by that build time, so the next
    /// missile's clock starts where the last one ended. Example: TimeStamp T, a build time of 30 s
    /// and now at T+70 s give two missiles and a new TimeStamp of T+60 s. Emptied stacks are then
    /// removed from the list.
    /// </summary>
    public void ManageStoreMissileList () {

      DateTime serversNow = TimeProvider.GetServersNow();

      if (_playerData.MissileData.Production.Missiles.Count <= 0) {
        return;
      }

      foreach (MissileInProgress missile in _playerData.MissileData.Production.Missiles) {

        // Build time is stored in seconds, so it is scaled to ticks to compare with DateTime
        // ticks.
        long timeToCreateMissile = GetTimeToCreateMissile(missile.name) * TimeProvider.TICKS_IN_SECOND;

        while (missile.number > 0 && _playerData.MissileData.Production.TimeStamp + timeToCreateMissile <= serversNow.Ticks) {
          _playerData.MissileData.AddMissile(missile.name, 1);

          if (onMissileCreated_Internal != null) {
            onMissileCreated_Internal(missile.name);
          }

          string missileAmountKey = "missile_amount_";
          missileAmountKey += missile.name;

          missile.number--;
          _playerData.MissileData.Production.TimeStamp += timeToCreateMissile;

        }
      }

      _playerData.MissileData.Production.Missiles.RemoveAll(m => m.number <= 0);
    }

    /// <summary>
    /// Keeps the names whose stock is exactly zero.
    /// </summary>
    private List<string> fetchMissingMissiles (List<string> pMissile) {
      List<string> missingMissiles = new List<string> (pMissile.Where(missile => { return _playerData.MissileData.GetMissileAmount(missile) == 0; }));
      return missingMissiles;
    }

    /// <summary>
    /// Looks only at equipped attack missiles. It returns true with the missing names and a flag
    /// for whether every equipped missile is missing; otherwise it returns false, a null list and
    /// false.
    /// </summary>
    public bool HasMissingMissileEquipped (out List<string> pMissingMissiles, out bool pIsAllMissilesMissing) {
      pMissingMissiles  = fetchMissingMissiles(_playerData.MissileData.Attacks);
      pIsAllMissilesMissing = pMissingMissiles.Count == _playerData.MissileData.Attacks.Count;

      if (pMissingMissiles.Count != 0) {
        return true;
      }

      pIsAllMissilesMissing = pMissingMissiles.Count == _playerData.MissileData.Defenses.Count;
      pMissingMissiles = null;
      pIsAllMissilesMissing = false;

      return false;
    }


    /// <summary>
    /// Flattens the queue into one name per missile, joined by commas: stacks a×2 then b×1 give
    /// "a,a,b".
    /// </summary>
    public static string SerializeMissileInProgressData (PlayerData pPlayerData) {

      List<string> missileProductionData = new List<string>();

      foreach (MissileInProgress missileInProgress in pPlayerData.MissileData.Production.Missiles) {
        for (int i = 0; i < missileInProgress.number; i++) {
          missileProductionData.Add(missileInProgress.name);
        }
      }

      return string.Join(",", missileProductionData.ToArray());
    }

    /// <summary>
    /// Refunds one missile's current build cost, takes that missile off the stack at the index and
    /// drops the stack when it is empty. An index past the end returns unknown_entity, and an
    /// already empty stack returns unfulfilled_condition.
    /// </summary>
    public ActionResult DecrementStackProductionAt (int pMissileIndex) {

      List<MissileInProgress> listMissiles = _playerData.MissileData.Production.Missiles;

      if (listMissiles.Count - 1 >= pMissileIndex) {

        if (listMissiles[pMissileIndex].number == 0) {
          return ActionResult.unfulfilled_condition;
        }

        List<CostAndReward> costRefundAtIndexCurrentMissile = GetMissileCostToBuild(listMissiles[pMissileIndex].name);

        GameController.Instance.CreditRewardAndUpdateServer(costRefundAtIndexCurrentMissile);

        listMissiles[pMissileIndex].number--;

        if (listMissiles[pMissileIndex].number <= 0) {

          // Emptying the head stack restarts the clock at server now, so the next stack's first
          // missile is timed from the cancel.
          if (pMissileIndex == 0) {
            _playerData.MissileData.Production.TimeStamp = TimeProvider.GetServersNow().Ticks;
          }

          listMissiles.RemoveAt(pMissileIndex);

        }

        if (OnProductionChanged_Internal != null) {
          OnProductionChanged_Internal();
        }

        _networkController.UpdateMissileData();

        return ActionResult.ok;

      }

      return ActionResult.unknown_entity;
    }

    /// <summary>
    /// Checks the stock cap, then the missile's unlock condition, then affordability, in that
    /// order. It then queues one missile and charges the cost only if a place in the queue was
    /// found.
    /// </summary>
    public ActionResult IncrementStackProductionOf (string pMissileId, bool pGlobeConversionInProgress) {

      List<CostAndReward> missileCost = GetMissileCostToBuild(pMissileId);
      Condition condition = GetMissileDefinition(pMissileId).UnlockCondition;

      // With conversion on, the hard-currency parts are summed into one hard-currency entry. Each
      // other resource is capped at what the player holds, and when the player falls short, a
      // hard-currency amount from ConvertResource on the missing quantity is added to that entry.
      if (pGlobeConversionInProgress) {

        List<CostAndReward> missileNewCost = new List<CostAndReward>();
        CostAndReward convertToHC = new CostAndReward{
          amount = 0,
          id = string.Empty,
          type = CostAndRewardType.HardCurrency
        };

        ConvertLinearEquation convertResource = GameController.Instance.ConvertLinearResource;
        convertResource.LoadConversionRessources();

        foreach (CostAndReward cost in missileCost) {

          if (cost.type == CostAndRewardType.HardCurrency) {
            convertToHC.amount += cost.amount;
            continue;
          }

          int missingQty = 0;

          if (!_playerData.HasCost(cost)) {
            missingQty = cost.amount - _playerData.GetCurrency(CostAndReward.GetVirtualCurrencyCode(cost.type));
          }

          missileNewCost.Add(new CostAndReward(){amount = cost.amount - missingQty, type = cost.type, id = cost.id});

          if (missingQty != 0) {
            convertToHC.amount += convertResource.ConvertResource(missingQty, "RB", "Buildings");
          }

        }

        missileNewCost.Add(convertToHC);
        
        missileCost = missileNewCost;
      }

      ActionResult result = ActionResult.cannot_store_resources;

      // Queued plus stocked missiles must stay below the sum of the Missile-type globalStockMax
      // entries of the factory's current node. With a cap of 10, having 6 in stock and 3 queued
      // allows one more.
      int totalMissile = _playerData.MissileData.Production.TotalInProduction + _playerData.MissileData.GetTotalMissileAmount();

      EntityDefinitionModel gameDefinition = _entityDefinitionController.GetGameDefinition(MissileFactory.gameDefinitionId);

      EntityDefinitionNode node = gameDefinition.FindNodeOrEntry(n => n.Id == MissileFactory.currentNode);

      List<CostAndReward> globalStockMax = node.Value.globalStockMax.FindAll(x => {
        return x.type == CostAndRewardType.Missile;
      });

      int maxMissileStock = globalStockMax.Sum(s => {
        return s.amount;
      });

      if (totalMissile < maxMissileStock) {

        if (GameController.Instance.CheckConditions(condition)) {

          bool payed = _playerData.HasCosts(missileCost);

          if (payed) {

            // An empty queue or a zero TimeStamp starts a fresh queue, timed from server now.
            if (_playerData.MissileData.Production.TimeStamp == 0 || _playerData.MissileData.Production == null  || _playerData.MissileData.Production.Missiles == null || _playerData.MissileData.Production.Missiles.Count == 0) {

              DateTime referenceServerTime = TimeProvider.GetServersNow();
              long timestamp = referenceServerTime.Ticks;

              MissileInProgress missile = new MissileInProgress {
                name = pMissileId,
                number = 1
              };

              if (_playerData.MissileData.Production == null) {
                _playerData.MissileData.Production = new MissileInProgressModel();
              }

              _playerData.MissileData.Production.Add(missile, timestamp);

              result = ActionResult.ok;

            } else  if (_playerData.MissileData.Production.Missiles[_playerData.MissileData.Production.Missiles.Count - 1].name == pMissileId) {
              // A missile with the same name as the last stack grows that stack instead of opening
              // a new one.
              _playerData.MissileData.Production.Missiles[_playerData.MissileData.Production.Missiles.Count - 1].number++;

              result = ActionResult.ok;
            } else if (_playerData.MissileData.Production.Missiles.Count < 6 && _playerData.MissileData.Production.Missiles.Count > 0) {
              _playerData.MissileData.Production.Missiles.Add(
                new MissileInProgress() {
                  name = pMissileId,
                  number = 1
                }
              );
              result = ActionResult.ok;
            }

            if (result == ActionResult.ok) {
              if (OnProductionChanged_Internal != null) {
                OnProductionChanged_Internal ();
              }

              // Charges locally and on the server with the cost list, which may have been
              // converted.
              _playerData.PayCosts(missileCost);
              _networkController.PayCosts(missileCost);

              _networkController.UpdateMissileData();
            }

          } else {
            return ActionResult.cannot_pay_for_action;
          }

        } else {
          return ActionResult.unfulfilled_condition;
        }

      } else {
        return ActionResult.cannot_store_resources;
      }

      return result;

    }

    /// <summary>
    /// A zero amount or an unaffordable cost returns false and charges nothing; otherwise the whole
    /// queue completes at once.
    /// </summary>
    public bool RushProduction (CostAndReward pCost) {

      if (pCost.amount != 0 && _playerData.HasCost(pCost)) {

        List<CostAndReward> costs = new List<CostAndReward> { pCost };
        _playerData.PayCosts(costs);
        _networkController.PayCosts(costs);
        PlayerHasPayedToAccelerateMissileCreation();

        if (OnProductionChanged_Internal != null) {
          OnProductionChanged_Internal();
        }

        return true;
      }

      return false;
    }

    public CostAndReward GetRushProductionCost () {

      ConvertLinearEquation convertResource = GameController.Instance.ConvertLinearResource;

      // Remaining seconds until the end of the queue are TimeStamp plus the ticks still queued,
      // minus now. Example: TimeStamp T, two 30 s missiles queued and now at T+20 s give 40 s,
      // which is converted to a hard-currency amount.
      long productionEnd = _playerData.MissileData.Production.TimeStamp + GetProductionDuration();
      long missingTime = (productionEnd - TimeProvider.GetServersNow().Ticks) / TimeProvider.TICKS_IN_SECOND;

      CostAndReward result = new CostAndReward {
        type = CostAndRewardType.HardCurrency,
        amount = convertResource.ConvertResource(missingTime, "HC to time", "Missiles")
      };

      return result;
    }

    /// <summary>
    /// Sums the remaining queue in ticks from each stack's count and its build time at the
    /// missile's current level. Levels start at 1, hence the level - 1 index.
    /// </summary>
    public long GetProductionDuration () {

      long result = 0;

      foreach (MissileInProgress missile in _playerData.MissileData.Production.Missiles) {
        MissileDefinition definition = GetMissileDefinition(missile.name);
        int level = _playerData.MissileData.GetMissileUpgradeLvl(missile.name);
        result = result + (missile.number * (definition.MissileProductionData[level - 1].BuildTimeSec * TimeProvider.TICKS_IN_SECOND));
      }

      return result;

    }

    /// <summary>
    /// Accelerates boomiz build time by adding them directly to the current boomiz data
    /// </summary>
    public void PlayerHasPayedToAccelerateMissileCreation () {

      // TimeStamp is zeroed so that the next missile queued starts a fresh clock in
      // IncrementStackProductionOf. Every queued missile goes to stock and the list is cleared.
      if (_playerData.MissileData.Production.Missiles.Count > 0) {

        _playerData.MissileData.Production.TimeStamp = 0;

        foreach (MissileInProgress missile in _playerData.MissileData.Production.Missiles) {

          _playerData.MissileData.AddMissile(missile.name, missile.number);

          if (onMissileCreated_Internal != null) {
            onMissileCreated_Internal(missile.name);
          }

        }

        _playerData.MissileData.Production.Missiles.Clear();

        _networkController.UpdateMissileData();

      }

    }

    /// <param name="pIndex"></param>
    /// <returns></returns>
    public long StackTimeConstructionMissile (int pIndex) {

      // The result is in seconds, unlike GetProductionDuration, which returns ticks. An index past
      // the end gives 0.
      if (pIndex < _playerData.MissileData.Production.Missiles.Count) {

        long result = _playerData.MissileData.Production.Missiles[pIndex].number * GetTimeToCreateMissile(_playerData.MissileData.Production.Missiles[pIndex].name);

        return result;

      }

      return 0;

    }

    /// <summary>
    /// Time for the whole queue, in seconds.
    /// </summary>
    public long TotalTimeConstructionMissile () {

      long time = 0;

      foreach (MissileInProgress stack in _playerData.MissileData.Production.Missiles) {
        time = time + (stack.number * GetTimeToCreateMissile(stack.name));
      }

      return time;

    }

    /// <summary>
    /// Unknown names throw BoomizGameLogicException. The cost is the production entry for the
    /// player's current missile level, indexed from level 1.
    /// </summary>
    public List<CostAndReward> GetMissileCostToBuild (string pNameMissile) {

      Dictionary<string, MissileDefinition> missiles = _entityDefinitionController.GetAllDictionnaryMissileDefinitions();

      if (!missiles.ContainsKey(pNameMissile)) {
        throw new BoomizGameLogicException(string.Format(
          "Couldn't find upgrade data for missile '{0}'",
          pNameMissile
          ));
      }

      MissileDefinition missileDefinition = missiles[pNameMissile];

      int level = _playerData.MissileData.GetMissileUpgradeLvl(pNameMissile);

      return missileDefinition.MissileProductionData[level - 1].BuildCosts;

    }

    public List<CostAndReward> GetMissileCostToUpgrade (string pNameMissile) {

      return getMissileUpgradeData(pNameMissile).UpgradeCosts;

    }

    /// <summary>
    /// Returns the upgrade conditions stored in the upgrade entry for the current level.
    /// </summary>
    public List<Condition> GetMissileConditionToUnlockLevel (string pNameMissile) {

      Dictionary<string, MissileDefinition> missiles = _entityDefinitionController.GetAllDictionnaryMissileDefinitions();

      if (!missiles.ContainsKey(pNameMissile)) {
        throw new BoomizGameLogicException(string.Format(
          "Couldn't find upgrade data for missile '{0}'",
          pNameMissile
          ));
      }

      MissileDefinition missileDefinition = missiles[pNameMissile];

      int level = _playerData.MissileData.GetMissileUpgradeLvl(pNameMissile);

      return missileDefinition.MissileUpgradeData[level - 1].UpgradeConditions;

    }

    private MissileUpgradeData getMissileUpgradeData (string pNameMissile) {

      Dictionary<string, MissileDefinition> missiles = _entityDefinitionController.GetAllDictionnaryMissileDefinitions();

      if (!missiles.ContainsKey(pNameMissile)) {
        throw new BoomizGameLogicException(string.Format(
          "Couldn't find upgrade data for missile '{0}'",
          pNameMissile
          ));
      }

      MissileDefinition missileDefinition = missiles[pNameMissile];

      int level = _playerData.MissileData.GetMissileUpgradeLvl(pNameMissile);

      return missileDefinition.MissileUpgradeData[level - 1];

    }

    private MissileProductionData getMissileProductionData (string pNameMissile) {

      Dictionary<string, MissileDefinition> missiles = _entityDefinitionController.GetAllDictionnaryMissileDefinitions();

      if (!missiles.ContainsKey(pNameMissile)) {
        throw new BoomizGameLogicException(string.Format(
          "Couldn't find upgrade data for missile '{0}'",
          pNameMissile
          ));
      }

      MissileDefinition missileDefinition = missiles[pNameMissile];

      int level = _playerData.MissileData.GetMissileUpgradeLvl(pNameMissile);

      return missileDefinition.MissileProductionData[level - 1];

    }

    public long GetTimeToCreateMissile (string pNameMissile) {

      MissileProductionData missileData = getMissileProductionData(pNameMissile);

      return missileData.BuildTimeSec;
    }

    public long GetTimeToUpgradeMissile (string pNameMissile) {

      MissileUpgradeData missileData = getMissileUpgradeData(pNameMissile);

      return missileData.UpgradeTimeSec;
    }

    public MissileDefinition GetMissileDefinition (string pNameMissile) {

      Dictionary<string, MissileDefinition> missiles = _entityDefinitionController.GetAllDictionnaryMissileDefinitions();

      if (!missiles.ContainsKey(pNameMissile)) {
        throw new BoomizGameLogicException(string.Format(
          "Couldn't find upgrade data for missile '{0}'",
          pNameMissile
          ));
      }

      MissileDefinition missileDefinition = missiles[pNameMissile];

      return missileDefinition;
    }

    /// <summary>
    /// Returns only missiles whose unlock condition is a factory level exactly equal to the
    /// argument, not lower levels.
    /// </summary>
    public List<MissileDefinition> GetAllMissilesUnlockingAt (int pMissileFactoryLevel) {
      List<MissileDefinition> lstMissiles = new List<MissileDefinition>();

      foreach (MissileDefinition missile in _entityDefinitionController.GetAllDictionnaryMissileDefinitions().Values) {
        if (missile.UnlockCondition.type == ConditionType.MissileFactoryAtLevelOrMore && missile.UnlockCondition.amount == pMissileFactoryLevel) {
          lstMissiles.Add(missile);
        }
      }

      return lstMissiles;
    }

    /// <summary>
    /// Returns null for a null or empty name. A missile the player has never owned gets a fresh
    /// item with zero stock at level 1, and that item is not added to Infos.
    /// </summary>
    public PlayerMissile GetPlayerMissile (PlayerData pPlayerData, string pMissileName) {
      if (string.IsNullOrEmpty(pMissileName)) {
        return null;
      }

      PlayerMissile result = new PlayerMissile();

      MissileItem miss = pPlayerData.MissileData.Infos.Find(i => i.Id == pMissileName);

      if (miss == null) {
        miss  = new MissileItem { Id  = pMissileName, Amount = 0, Lvl = 1 };
      }

      result.MissileItem = miss;
      return result;
    }

    #endregion

    #region Dispose Support

    /// <summary>
    /// Drops all subscribers of both events before the base disposal.
    /// </summary>
    public override void Dispose () {

      OnProductionChanged_Internal = null;
      onMissileCreated_Internal = null;
      _mapController.OnBoomizUpgradeFinished -= onBoomyUpgradeFinished;

      base.Dispose();

    }

    #endregion

  }

}
