/*
 * Renders the player's five tile maps (city, defense, manta, mine and whale) as building
 * GameObjects and keeps them in step with the MapController. Start builds each map's matrix,
 * caches controllers from GameController, subscribes to entity-created and entity-updated events,
 * and rebuilds the maps once the game is ready. rebuildMaps creates one view per PlayerEntity and
 * records its GameObject, definition model and current node in dictionaries keyed by that entity.
 * Later callbacks, clicks and the per-frame Update read and refresh those same entries. Update
 * completes timed actions whose end has passed, and clicks select an entity, open a screen and may
 * start architect mode, which ends when a screen closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using BrareLix.Error;



/// <summary>
/// Responsible for the visual rendering of the map.
/// </summary>
public class MapView : SingletonMonoBehaviour<MapView>
{
	/// <summary>
	/// Boundaries for MapType.City, also returned by GetMapBoundaries for any unmatched type.
	/// GetZOrderFromLocalPosition always converts with this map, whichever map a building belongs
	/// to.
	/// </summary>
	public MapBoundaries BuildingMap;

	/// <summary>
	/// Besides coordinate conversion, rebuildMaps uses this map's IsOnSpecialZone to decide whether
	/// a defense entity is active.
	/// </summary>
	public MapBoundaries
		DefenseMap;

	public MapBoundaries
		MantaMap;

	public MapBoundaries
		MineMap;

	public MapBoundaries
		WhaleMap;

	public Canvas MapUIRoot;

	/// <summary>
	/// Set by SetSelectedEntity and cleared to null by StopArchitectMode. A non-null value means a
	/// building is selected and an architect-mode session may be open.
	/// </summary>
	public PlayerEntity SelectedEntity { get; private set; }

	/// <summary>
	/// Only rebuildMaps reads this flag before creating signs. The setter applies the new value
	/// just to the signs and UI element handlers that exist at that moment.
	/// </summary>
	public bool HideMapUI
	{
		get { return hideMapInterface; }

		set
		{
			hideMapInterface = value;
			foreach (KeyValuePair<int, GameObject> kp in _allSignBar)
				kp.Value.SetActive(!hideMapInterface);

			for (int i = 0; i < _allBuildingUIElementHandler.Count; i++)
				_allBuildingUIElementHandler[i].SetActive(!hideMapInterface);
		}
	}

	/// <summary>
	/// The controller references below are filled from GameController in Start, so they are null
	/// until Start has run.
	/// </summary>
	private MapController _mapController;
	private EntityDefinitionController _entityDefinitionController;
	private AssetBundleController _assetBundleController;

	private ScreenManager _screenManager;

	private FightEntityController _fightEntityController;

	private PlayerData _playerData;

	private DataController _dataController;

    // Model
    private GameObject _modelForBuildingEntities;
    /// <summary>
    /// Maps each PlayerEntity instance to its instantiated view. Lookups go by the entity
    /// reference, so callers must pass the same instance that was registered. Created in Start, so
    /// it is null before then.
    /// </summary>
    private Dictionary<PlayerEntity, GameObject> _allBuildings = null;
    /// <summary>
    /// Subset of the views, without trees and rocks, that Update scans every frame for timed
    /// actions that have come due.
    /// </summary>
    private Dictionary<PlayerEntity, GameObject> _buildingToUpdate = null;
    /// <summary>
    /// Definition model and current graph node per entity. createEntityView fills both alongside
    /// _allBuildings, and onEntityUpdated_Callback overwrites them when an entity changes state.
    /// </summary>
    private Dictionary<PlayerEntity, EntityDefinitionModel> _entityModels = null;
    private Dictionary<PlayerEntity, EntityDefinitionNode> _entityNodes = null;
    /// <summary>
    /// Upgrade sign objects keyed by entity id. manageSignUpgrade checks ContainsKey before adding,
    /// so there is at most one sign per id.
    /// </summary>
    private Dictionary<int, GameObject> _allSignBar = new Dictionary<int, GameObject>();

    /// <summary>
    /// Every UI element handler created for a building view, kept so the HideMapUI setter can
    /// toggle them all at once.
    /// </summary>
    private List<BuildingUIElementHandler> _allBuildingUIElementHandler = new List<BuildingUIElementHandler>();
    private bool hideMapInterface = false;

	/// <summary>
	/// Backing delegates for the public events below. The explicit add/remove accessors let
	/// OnDestroy drop every subscriber by nulling these fields.
	/// </summary>
	private Action<PlayerEntity> onEntitySelected_Internal;
	private Action<PlayerEntity> onArchitectModeBegin_Internal;
	private Action OnArchitectModeDone_Internal;
	private Action<PlayerEntity> OnBuildingClicked_Internal;
	private Action OnMapRebuilt_Internal;

	public event Action<PlayerEntity> OnEntitySelected
	{
		add { onEntitySelected_Internal += value; }
		remove { onEntitySelected_Internal -= value; }
	}

	public event Action<PlayerEntity> OnArchitectModeBegin
	{
		add { onArchitectModeBegin_Internal += value; }
		remove { onArchitectModeBegin_Internal -= value; }
	}

	public event Action OnArchitectModeDone
	{
		add { OnArchitectModeDone_Internal += value; }
		remove { OnArchitectModeDone_Internal -= value; }
	}

	public event Action<PlayerEntity> OnBuildingClicked
	{
		add { OnBuildingClicked_Internal += value; }
		remove { OnBuildingClicked_Internal -= value; }
	}

	public event Action OnMapRebuilt
	{
		add { OnMapRebuilt_Internal += value; }
		remove { OnMapRebuilt_Internal -= value; }
	}

	/// <summary>
	/// The order matters here. The matrices are built before any coordinate conversion, and the
	/// dictionaries exist before the MapController callbacks that use them are attached. Those
	/// callbacks are attached before InvokeMapSceneReady signals that the scene can receive entity
	/// events.
	/// </summary>
	private void Start()
	{
        SoundController.Instance.Play("Boomiz City 2", "Music");

		BuildingMap.BuildMatrix();
		DefenseMap.BuildMatrix();
		MantaMap.BuildMatrix();
		MineMap.BuildMatrix();
		WhaleMap.BuildMatrix();

		_playerData = GameController.Instance.PlayerData;
		_dataController = GameController.Instance.DataController;
		_fightEntityController = GameController.Instance.FightEntityController;
		_assetBundleController = GameController.Instance.AssetBundleController;
		_screenManager = GameController.Instance.ScreenManager;
		_entityDefinitionController = GameController.Instance.EntityDefinitionController;
		_mapController = GameController.Instance.MapController;


        _allBuildings = new Dictionary<PlayerEntity, GameObject>();
        _buildingToUpdate = new Dictionary<PlayerEntity, GameObject>();
        _entityModels = new Dictionary<PlayerEntity, EntityDefinitionModel>();
        _entityNodes = new Dictionary<PlayerEntity, EntityDefinitionNode>();

		_mapController.OnEntityUpdate += onEntityUpdated_Callback;
		_mapController.OnEntityCreated += onEntityCreated_Callback;
		
		// If the game is not ready yet, both setup steps wait for OnGameReady.
		// startListeningPlayerDataEvent removes itself on its first run. rebuildMaps stays
		// subscribed, so every later OnGameReady raised before OnDestroy rebuilds the maps again.
		if (GameController.IsInitialized)
		{
			rebuildMaps();
			startListeningPlayerDataEvent();
		}
		else
		{
            GameController.Instance.OnGameReady += rebuildMaps;
            GameController.Instance.OnGameReady += startListeningPlayerDataEvent;
		}


		_mapController.InvokeMapSceneReady();
	}

	/// <summary>
	/// Removing a delegate that was never added is a no-op in C#, so the OnGameReady removals hold
	/// whichever branch Start took. _mapController and _playerData are null-checked because Start
	/// may not have assigned them.
	/// </summary>
	private void OnDestroy()
	{
		onEntitySelected_Internal = null;
		onArchitectModeBegin_Internal = null;
		OnArchitectModeDone_Internal = null;
		OnMapRebuilt_Internal = null;
		OnBuildingClicked_Internal = null;

		if (_mapController != null)
		{
			_mapController.OnEntityUpdate -= onEntityUpdated_Callback;
			_mapController.OnEntityCreated -= onEntityCreated_Callback;
		}

        GameController.Instance.OnGameReady -= rebuildMaps;
        GameController.Instance.OnGameReady -= startListeningPlayerDataEvent;
        if (_playerData != null)
            _playerData.OnXpChanged -= manageTempleSignUpgrade;
	}

	/// <summary>
	/// Per-frame scan that completes timed actions. Nothing happens until the game is initialized,
	/// or while the server clock is being synchronised. In that second case the time read just
	/// before the check is discarded.
	/// </summary>
	protected void Update()
	{
		if (!GameController.IsInitialized)
			return;

		DateTime now = TimeProvider.GetServersNow();
		if (TimeProvider.IsSynchingTime)
			return;

		//Get entity to update
		foreach (var kp in this._buildingToUpdate)
		{
			PlayerEntity entity = kp.Key;
			// A negative timestamp is replaced with the current server time and skipped for this
			// frame. The entity is then reconsidered once that new time has passed.
			if (entity.timestamp < 0)
			{
				CustomDebug.LogWarningFormat("[MapView] A wrong timestamp has been detected fixing value! {0} # {1} -> ts: {2}",
					entity.gameDefinitionId,
					entity.id,
					entity.timestamp);
				entity.timestamp = TimeProvider.GetServersNow().Ticks;
				continue;
			}

			// Timestamps are DateTime ticks marking when the current action started, so an entity
			// whose start is still in the future is skipped.
			if (entity.timestamp >= now.Ticks)
				continue;

			// The node is read with the indexer. This relies on createEntityView having added the
			// entity to _entityNodes together with _buildingToUpdate.
			updateEntityInTimeAction(entity, _entityNodes[entity], now);
		}
	}

	/// <summary>
	/// Dispatches on the node's time action type, with pEntity.timestamp taken as the start of the
	/// action. Nodes without a time action return at once. Completions pass the computed end time
	/// in ticks rather than pNow, so they are recorded at the moment the action was due, not at the
	/// frame that noticed it.
	/// </summary>
	private void updateEntityInTimeAction(PlayerEntity pEntity, EntityDefinitionNode pCurrentNode, DateTime pNow)
	{
		if (!pCurrentNode.IsTimeAction())
			return;

		EntityAction timeAction = pCurrentNode.GetTimeAction();
		DateTime timestamp = new DateTime(pEntity.timestamp);

		switch (timeAction.actionType)
		{
			// The action ends delay seconds after it starts. For example, a delay of 60 started at
			// 10:00:00 ends at 10:01:00. It is finished only if the node is an upgrading action;
			// otherwise nothing happens here.
			case ActionType.FixedTime:
				DateTime actionEndTime = timestamp.AddSeconds(timeAction.delay);
				if (pNow >= actionEndTime && pCurrentNode.IsUpgradingAction())
				{
					_mapController.FinishUpgrade(pEntity, actionEndTime.Ticks);
					SoundController.Instance.Play("building_upgrade_over", "Notification");
				}
				break;

			// A cycle lasts productionMaxValue times delay seconds; for example, 4 times 30 s
			// gives 120 s after the start. When that end passes, the node's EndCycle edge is
			// performed on the entity, stamped with the cycle end.
			case ActionType.Cycle:
				DateTime cycleEnd = timestamp.AddSeconds(timeAction.productionMaxValue * timeAction.delay);
				if (pNow >= cycleEnd)
				{
					EntityDefinitionEdge edge = pCurrentNode.Edges.Find(
						(EntityDefinitionEdge e) => e.Value.actionType == ActionType.EndCycle);

					_mapController.DoActionOnEntity(pEntity, edge.Value.actionId, cycleEnd.Ticks, null);
				}
				break;

			// For these ids the duration does not come from the node. It comes from the upgrade
			// data of the missile or power the player is currently upgrading, at its current
			// level.
			case ActionType.DynamicTime:
				if (timeAction.actionId == "UPGRADING_BOOMY")
				{
					long endTs = long.MaxValue;
					IUpgradable fightEntityDefinition = null;
					long upgradeTimeSec = 0;
					// When the missile definition or its upgrade data cannot be resolved, the
					// BoomizGameLogicException is handled by performing UPGRADING_BOOMY on the
					// geo_lab entity. The break then leaves the switch, so no end time is
					// computed.
					try
					{
						MissileDefinition upgradeMissile = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(_playerData.MissileData.Upgrading);
						upgradeTimeSec = _fightEntityController.GetFightEntityUpgradeDataForCurrentLevel(_playerData, upgradeMissile).UpgradeTimeSec;
					}
					catch (BoomizGameLogicException)
					{
						PlayerEntity boomLab = _playerData.GetCityEntity("geo_lab");
						_mapController.DoActionOnEntity(boomLab, "UPGRADING_BOOMY");
						break;
					}

					// The end is the start plus the upgrade time; for example, 3600 s gives one
					// hour after the start. The player's missile instance is what FinishUpgrade
					// receives.
					endTs = timestamp.AddSeconds(upgradeTimeSec).Ticks;
					fightEntityDefinition = _fightEntityController.GetPlayerMissile(_playerData, _playerData.MissileData.Upgrading);
					
					if (pNow.Ticks >= endTs)
					{
						// The node's time action is read again and its id rechecked before the
						// upgrade is finished and the notification sound is played.
						EntityAction action = pCurrentNode.GetTimeAction();
						if (action != null && action.actionId == "UPGRADING_BOOMY")
						{
							_mapController.FinishUpgrade(fightEntityDefinition, endTs);
							SoundController.Instance.Play("building_upgrade_over", "Notification");
						}
					}
				}
				else if (timeAction.actionId == "UPGRADING_POWER")
				{
					long endTs = long.MaxValue;
					IUpgradable fightEntityDefinition = null;
					long upgradeTimeSec = 0;
					// The power branch mirrors the missile branch. A failed lookup performs
					// UPGRADING_POWER on the research_center entity and leaves the switch.
					try
					{
						PowerDefinition powerToUpgradeDef =
							GameController.Instance.FightEntityController.GetFightEntityDefinition<PowerDefinition>(_playerData.PowerData.Upgrading);

						UpgradeData upgradeData = _fightEntityController.GetFightEntityUpgradeDataForCurrentLevel(_playerData, powerToUpgradeDef);
						upgradeTimeSec = upgradeData.UpgradeTimeSec;
					}
					catch (BoomizGameLogicException)
					{
						PlayerEntity researchCenter = _playerData.GetCityEntity("research_center");
						_mapController.DoActionOnEntity(researchCenter, "UPGRADING_POWER");
						break;
					}

					endTs = timestamp.AddSeconds(upgradeTimeSec).Ticks;
					fightEntityDefinition = _fightEntityController.GetPlayerPower(_playerData, _playerData.PowerData.Upgrading);

					if (pNow.Ticks >= endTs)
					{
						EntityAction action = pCurrentNode.GetTimeAction();
						if (action != null && action.actionId == "UPGRADING_POWER")
						{
							_mapController.FinishUpgrade(fightEntityDefinition, endTs);
							SoundController.Instance.Play("building_upgrade_over", "Notification");
						}
					}
				}
                else if (timeAction.actionId == "RESET_AD")
                {
                    // The reset time is derived by AdController from the entity's timestamp. The
                    // whole check is skipped when no AdController is available.
                    if(GameController.Instance.AdController != null)
                    {
                        long endTs = GameController.Instance.AdController.GetDateOfReset(pEntity.timestamp);

                        if (pNow.Ticks >= endTs)
                        {
                            _mapController.DoActionOnEntity(pEntity, "RESET_AD");
                        }
                    }
                }

				break;

			// Interaction and any other action type throw, so a node whose time action reaches
			// this method must use FixedTime, Cycle or DynamicTime.
			case ActionType.Interaction:
			default:
				throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Opens the SCREENS layer with an empty screen name, then ends architect mode and clears the
	/// selection.
	/// </summary>
	public void OnEmptySlotClick()
	{
		GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, string.Empty);
		StopArchitectMode(null);
	}


    /// <summary>
    /// Runs once, either directly from Start or from OnGameReady, which it unsubscribes from. After
    /// that, each XP change re-evaluates only the townhall's upgrade sign.
    /// </summary>
    private void startListeningPlayerDataEvent()
    {
        GameController.Instance.OnGameReady -= startListeningPlayerDataEvent;
        _playerData.OnXpChanged += manageTempleSignUpgrade;
    }

	/// <summary>
	/// Loads the shared building prefab from the entities bundle on first use and caches it. It
	/// throws if the bundle still yields nothing, so callers never receive null.
	/// </summary>
	public GameObject GetBuildingModel()
	{
        if (_modelForBuildingEntities == null)
        {
            _modelForBuildingEntities = _assetBundleController.GetAssetInBundle<GameObject>("entities", "spriteBuilding");
        }

		if (_modelForBuildingEntities == null)
			throw new NullReferenceException("[MapView] model for building is still null");

		return _modelForBuildingEntities;
	}

	/// <summary>
	/// These three lookups return null for an entity without an entry instead of throwing.
	/// </summary>
	public GameObject GetEntityGameObject(PlayerEntity pPlayerEntity)
	{
		return _allBuildings.ContainsKey(pPlayerEntity) ? _allBuildings[pPlayerEntity] : null;
	}

    public EntityDefinitionNode GetEntityCurrentNode(PlayerEntity pEntity)
	{
        return _entityNodes.ContainsKey(pEntity) ? _entityNodes[pEntity] : null;
	}

    public EntityDefinitionModel GetEntityModel(PlayerEntity pEntity)
	{
        return _entityModels.ContainsKey(pEntity) ? _entityModels[pEntity] : null;
	}


	/// <summary>
	/// Full rebuild: clear the views, start or resume the tutorial, then create a view for every
	/// city entity of the five map types. After that the views are z-sorted, upgrade signs are
	/// added, maximum currencies are updated and OnMapRebuilt is raised.
	/// </summary>
	private void rebuildMaps()
	{
		clearMap();
		initTutorial();
		if (!_playerData.IsInTuto || _playerData.tutoStep == "done")
		{
			GameController.Instance.CheckAllowNotifications();
		}

		long currentTicks = TimeProvider.GetServersNow().Ticks;
        // The integers 0 to 4 are cast to MapType to visit each map in turn.
        for (int k = 0; k < 5; ++k)
        {
            MapType t = (MapType)k;

            List<PlayerEntity> cityEntities = _playerData.GetAllCityEntities(t);

            // Entities are walked from the last index down to the first.
            for (int i = cityEntities.Count; i != 0; --i)
            {
                PlayerEntity playerEntity = cityEntities[i - 1];

                Vector3 localPosition = MapCoordToLocalPosition(playerEntity.coordonates, t);
                MapBoundaries boundaries = GetMapBoundaries(t);

                createEntityView(playerEntity, localPosition, boundaries.HorizontalSize, boundaries.VerticalSize);

                // An entity whose timestamp is in the future or negative is made the
                // MapController's pending entity, and its purchase is validated at the current
                // server time.
                if (playerEntity.timestamp > currentTicks
                    || playerEntity.timestamp < 0)
                {
                    _mapController.PendingEntity = playerEntity;
                    _mapController.ValidateEntityPurchase(TimeProvider.GetServersNow().Ticks); 
                }

                // A defense entity is active if its footprint, centred on its coordinates, lies in
                // an ActiveDefense zone. For example, size 3 at (10,8) tests the 3 by 3 area
                // starting at (9,7), since 3/2 is 1 in integer division.
                if (t == MapType.Defense)
                {
                    EntityDefinitionModel definitionModel = GameController.Instance.EntityDefinitionController.GetGameDefinition(playerEntity.gameDefinitionId);
                    int size = definitionModel.sizeOnMap;
                    playerEntity.IsActiveDefenseEntity = DefenseMap.IsOnSpecialZone(
                        playerEntity.coordonates.i - size / 2, playerEntity.coordonates.j - size / 2, size, size,
                        MapBoundaries.ZoneDefinition.ZoneType.ActiveDefense);
                }
            }
        }

        SortBuildings();

        // Signs are considered only for entities with a known level (not -1) that is no higher
        // than the townhall level. For example, with the townhall at level 3, a building at level
        // 4 gets no sign check.
        if (!HideMapUI)
        {
            foreach (PlayerEntity playerEntity in _allBuildings.Keys)
            {
                EntityDefinitionModel model = _entityModels[playerEntity];
                EntityDefinitionNode node = _entityNodes[playerEntity];

                int entityLevel = _dataController.GetCityEntityLevel(_playerData, playerEntity, false);
                if (entityLevel != -1 && entityLevel <= _dataController.GetCityEntityLevel(_playerData, "townhall", MapType.City))
                {
                    manageSignUpgrade(node, playerEntity, model);
                }
            }
        }

		GameController.Instance.UpdatePlayersMaxCurrency(_playerData);

		if (OnMapRebuilt_Internal != null)
			OnMapRebuilt_Internal();
	}

	/// <summary>
	/// Find the tutorial and initialize it (or create it) according to what is stored on server.
	/// </summary>
	private void initTutorial()
	{
		// Nothing happens outside the tutorial or once its step is done. Otherwise an existing
		// TutorialManager reloads server data, or a new one is instantiated from the screens
		// bundle. The new one saves its data when tutoStep is "true".
		if (!_playerData.IsInTuto)
			return;

		if (_playerData.tutoStep != "done")
		{
			TutorialManager manager = FindObjectOfType<TutorialManager>();
			if (manager == null)
			{
                GameObject creator = Instantiate(this._assetBundleController.GetAssetInBundle<GameObject>("screens", "CreatorTutorialManager"));
				if (_playerData.tutoStep == "true")
					creator.GetComponent<TutorialManager>().SaveData();
			}
			else
			{
				manager.LoadServerData();
			}
		}

	}

	/// <summary>
	/// Stops at the first townhall found among the views, since its sign is the only one that
	/// depends on player XP.
	/// </summary>
	private void manageTempleSignUpgrade()
	{
		foreach (PlayerEntity playerEntity in _allBuildings.Keys)
		{
            if (playerEntity.gameDefinitionId == "townhall")
            {
                EntityDefinitionModel model = _entityModels[playerEntity];
                EntityDefinitionNode node = _entityNodes[playerEntity];

                manageSignUpgrade(node, playerEntity, model);
                break;
            }
		}
	}

	/// <summary>
	/// Maps a map type to its boundaries; any unlisted value falls back to the city map.
	/// </summary>
	public MapBoundaries GetMapBoundaries(MapType pMapType)
	{
		switch (pMapType)
		{
			case MapType.City:
				return BuildingMap;
			case MapType.Defense:
				return DefenseMap;
			case MapType.Manta:
				return MantaMap;
			case MapType.Mine:
				return MineMap;
			case MapType.Whale:
				return WhaleMap;
			default:
				return BuildingMap;
		}
	}


    /// <summary>
    /// Looks for an UPGRADE edge on the node, or failing that on the node reached through its
    /// RECOLT edge. With no such edge, any existing sign is destroyed. Each townhall-level
    /// condition, or player-level condition on the townhall itself, then adds the sign when met or
    /// removes it when not. Later conditions can undo earlier ones. For example,
    /// TownHallAtLevelOrMore with amount 5 and a townhall at level 5 shows the sign.
    /// </summary>
    private void manageSignUpgrade(EntityDefinitionNode pNode, PlayerEntity pEntity, EntityDefinitionModel pModel)
    {
        EntityDefinitionEdge edge = pNode.Edges.Find((EntityDefinitionEdge e) => e.Value.actionId == "UPGRADE");

        if (edge == null)
        {
            EntityDefinitionEdge recoltEdge = pNode.Edges.Find((EntityDefinitionEdge e) => e.Value.actionId == "RECOLT");
            if (recoltEdge != null)
            {
                edge = recoltEdge.TargetNode.Edges.Find((EntityDefinitionEdge e) => e.Value.actionId == "UPGRADE");
            }
        }

        if (edge == null)
        {
            if (this._allSignBar.ContainsKey(pEntity.id))
            {
                GameObject panelSignTmp = this._allSignBar[pEntity.id];
                PanelUpgradeScript sign = panelSignTmp.GetComponent<PanelUpgradeScript>();
                sign.DestroyGameObject();

                this._allSignBar.Remove(pEntity.id);
            }

            return;
        }

        for (int i = 0; i < edge.Value.conditions.Count; i++)
        {
            Condition condition = edge.Value.conditions[i];
            if (condition.Type == ConditionType.TownHallAtLevelOrMore || (condition.Type == ConditionType.PlayerLevel && pEntity.gameDefinitionId == "townhall"))
            {
                // For the townhall, meeting either the townhall-level check or the player-level
                // check is enough.
                if ((condition.Amount <= this._dataController.GetCityEntityLevel(this._playerData, "townhall", MapType.City))
                    || (condition.Amount <= this._dataController.GetPlayerLevel(this._playerData) && pEntity.gameDefinitionId == "townhall"))
                {
                    if (!this._allSignBar.ContainsKey(pEntity.id))
                    {
                        GameObject panelSign = null;
                        GameObject building = this.GetEntityGameObject(pEntity);
                        GameObject signBar = this._assetBundleController.GetAssetInBundle<GameObject>("hud", "SignUpgrade");
                        // If the sign prefab is missing, the method returns without adding a sign
                        // or checking the remaining conditions.
                        if (signBar == null)
                            return;

                        // The sign is instantiated with the prefab's position and the building's
                        // rotation, then reparented to the building view without keeping its world
                        // position.
                        panelSign = Instantiate(signBar, signBar.transform.position, building.transform.rotation);


                        if (_allBuildings.ContainsKey(pEntity))
                        {
                            panelSign.transform.SetParent(_allBuildings[pEntity].transform, false);
                            BuildingAnimTexture animTexture = panelSign.transform.parent.GetComponent<BuildingAnimTexture>();
                            if(animTexture != null)
                            {
                                int2 position = pEntity.coordonates; 
                                int sizeOnMap = animTexture.GetSizeOnMap();
                                // Without a BuildingAnimTexture (trees and rocks lose theirs), the
                                // sign keeps its prefab-relative placement. Otherwise it moves two
                                // tiles diagonally for footprints larger than 4, else one. For
                                // example, size 3 at (10,10) places it over (11,11).
                                if(sizeOnMap > 4)
                                {
                                    position.i += 2;
                                    position.j += 2;
                                }
                                else
                                {
                                    position.i += 1;
                                    position.j += 1;
                                }

                                
                                panelSign.transform.position = this.MapCoordToWorldPosition(position, pModel.mapType);
                                // After being placed at the tile's world position, the sign drops
                                // 0.5 in local y and takes its z from the prefab's world position.
                                panelSign.transform.localPosition = new Vector3(panelSign.transform.localPosition.x, panelSign.transform.localPosition.y - 0.5f ,signBar.transform.position.z);
                            }
                        }

                        PanelUpgradeScript psScript = panelSign.GetComponent<PanelUpgradeScript>();
                        psScript.SetEntity(pEntity);
                        // Recorded by entity id so later calls see it, toggle it with HideMapUI
                        // and can destroy it.
                        this._allSignBar.Add(pEntity.id, panelSign);
                    }
                }
                else
                {
                    if (this._allSignBar.ContainsKey(pEntity.id))
                    {
                        GameObject panelSignTmp = this._allSignBar[pEntity.id];
                        PanelUpgradeScript panelUpgrade = panelSignTmp.GetComponent<PanelUpgradeScript>();
                        panelUpgrade.DestroyGameObject();

                        this._allSignBar.Remove(pEntity.id);
                    }
                }
            }
		}
	}

    /// <summary>
    /// Reuses an existing component of type T on the view or adds one, then initialises it with the
    /// entity.
    /// </summary>
    private T createBuildingUIElementHandler<T>(GameObject pBuildingGO, PlayerEntity pPlayerEntity)where T : BuildingUIElementHandler 
    {

        T buildingBubble = pBuildingGO.GetComponent<T>();
        if (buildingBubble == null)
        {
            buildingBubble = pBuildingGO.AddComponent<T>();
        }
        buildingBubble.Initialize(pPlayerEntity);
        return buildingBubble;
    }

	/// <summary>
	/// Builds the view for one entity. It resolves the definition and the node matching the
	/// entity's currentNode, instantiates the shared prefab under this transform, sets up its
	/// sprite, registers it in the dictionaries, and attaches UI element handlers according to the
	/// definition id.
	/// </summary>
	private GameObject createEntityView(PlayerEntity pEntity, Vector3 pLocalPosition, float pHorizontalSize, float pVerticalSize)
	{
		EntityDefinitionModel definitionModel = _entityDefinitionController.GetGameDefinition(pEntity.gameDefinitionId);
		EntityDefinitionNode currentNode = definitionModel.Entry;
		string nodeId = pEntity.currentNode;
		int size = definitionModel.sizeOnMap;
		currentNode = definitionModel.FindNodeOrEntry(n => n.Id == nodeId);
		SpriteDefinition sprite = _entityDefinitionController.GetSpriteDefinition(currentNode.Value.spriteName);

		// An entity in a ToDelete state is removed through the MapController and gets no view. The
		// null return makes SetZOrder throw when it is reached from onEntityCreated_Callback.
		if (currentNode.Value.stateId == "ToDelete")
		{
			this._mapController.RemoveEntity(pEntity, definitionModel, false);
			return null;
		}

		GameObject go = Instantiate(GetBuildingModel());
		go.transform.SetParent(this.transform);
		go.transform.localPosition = pLocalPosition;

		BuildingAnimTexture animatedTexture = go.GetComponent<BuildingAnimTexture>();
		// The sprite width is footprint size times tile width; for example, size 2 with a
		// horizontal size of 1.5 gives 3 units.
		animatedTexture.SetValueForPivotCalculation(pHorizontalSize, pVerticalSize, size);
		animatedTexture.SetSpriteDefinition(sprite , size * pHorizontalSize);

        // Trees and rocks lose their animated texture. Sprite changes in onEntityUpdated_Callback
        // then only log a warning for them, and signs skip tile-based positioning.
        if (pEntity.gameDefinitionId.Contains("tree") || pEntity.gameDefinitionId.Contains("rock"))
        {
            Destroy(animatedTexture);
        }

		_allBuildings.Add(pEntity, go);
		_entityModels.Add(pEntity, this._entityDefinitionController.GetGameDefinition(pEntity.gameDefinitionId));
		_entityNodes.Add(pEntity, this._entityModels[pEntity].FindNodeOrEntry(n => n.Id == pEntity.currentNode));

		// Only entities other than trees and rocks are scanned by Update and get name/level and
		// upgrade bars.
		if(!pEntity.gameDefinitionId.Contains("tree") && !pEntity.gameDefinitionId.Contains("rock"))
		{
			//All buildings could be updated
			this._buildingToUpdate.Add(pEntity, go);

            this._allBuildingUIElementHandler.Add(createBuildingUIElementHandler<BuildingNameLevelBarHandler>(go, pEntity));
			this._allBuildingUIElementHandler.Add(createBuildingUIElementHandler<BuildingUpgradeBarHandler>(go, pEntity));
		}

        // geo_lab and research_center get a bubble and a cog, theatre only a bubble, and ids
        // starting with "prod" a harvest bar.
        if (pEntity.gameDefinitionId == "geo_lab"
            || pEntity.gameDefinitionId == "research_center")
        {
            this._allBuildingUIElementHandler.Add(createBuildingUIElementHandler<BuildingBubbleHandler>(go, pEntity));
			this._allBuildingUIElementHandler.Add(createBuildingUIElementHandler<BuildingCogHandler>(go, pEntity));
		}
		else if(pEntity.gameDefinitionId == "theatre")
		{
			this._allBuildingUIElementHandler.Add(createBuildingUIElementHandler<BuildingBubbleHandler>(go, pEntity));
		}
		else if (pEntity.gameDefinitionId.StartsWith("prod"))
		{
            this._allBuildingUIElementHandler.Add(createBuildingUIElementHandler<BuildingRecoltBarHandler>(go, pEntity));
		}

		return go;
	}

	/// <summary>
	/// Destroys every building view and empties _allBuildings.
	/// </summary>
	private void clearMap()
	{
		//Destroying all buildings
        foreach (KeyValuePair<PlayerEntity, GameObject> kp in _allBuildings)
        {
            GameObject building = kp.Value;
            Destroy(building);
        }
        _allBuildings.Clear();
	}

	/// <summary>
	/// Creates the view for a newly created entity using the boundaries of its map type, then sets
	/// its z-order. It then opens BuildHUD with the entity as context, points the camera at the
	/// view and checks its upgrade sign against the townhall level.
	/// </summary>
	private void onEntityCreated_Callback(PlayerEntity pPlayerEntityCreated, MapType pMapType)
	{
		Vector3 wp = MapCoordToLocalPosition(pPlayerEntityCreated.coordonates, pMapType);
		if (pMapType == MapType.City)
		{
			SetZOrder(pPlayerEntityCreated, createEntityView(pPlayerEntityCreated, wp, BuildingMap.HorizontalSize, BuildingMap.VerticalSize));
		}
		else if (pMapType == MapType.Defense)
		{
			SetZOrder(pPlayerEntityCreated, createEntityView(pPlayerEntityCreated, wp, DefenseMap.HorizontalSize, DefenseMap.VerticalSize));
		}

		else if (pMapType == MapType.Manta)
		{
			SetZOrder(pPlayerEntityCreated, createEntityView(pPlayerEntityCreated, wp, MantaMap.HorizontalSize, MantaMap.VerticalSize));
		}
		else if (pMapType == MapType.Mine)
		{
			SetZOrder(pPlayerEntityCreated, createEntityView(pPlayerEntityCreated, wp, MineMap.HorizontalSize, MineMap.VerticalSize));
		}
		else   // whale by default
		{
			SetZOrder(pPlayerEntityCreated, createEntityView(pPlayerEntityCreated, wp, WhaleMap.HorizontalSize, WhaleMap.VerticalSize));
		}

		// show the building context menu at the click of construction or upgrade
		KaboomScene.Context = pPlayerEntityCreated;
		GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "BuildHUD");
		CameraController.instance.Target = this._allBuildings[pPlayerEntityCreated];


		// Called with true and its result ignored; the level actually compared is read by the call
		// with false below.
		this._dataController.GetCityEntityLevel(this._playerData, pPlayerEntityCreated, true);

		EntityDefinitionModel model = _entityModels[pPlayerEntityCreated];
		EntityDefinitionNode node = _entityNodes[pPlayerEntityCreated];

		int entityLevel = this._dataController.GetCityEntityLevel(this._playerData, pPlayerEntityCreated, false);
		if((entityLevel != -1 && entityLevel <= this._dataController.GetCityEntityLevel(this._playerData, "townhall", MapType.City)))
		{
			this.manageSignUpgrade(node, pPlayerEntityCreated, model);
		}
	}
	/// <summary>
	/// Manage the animation on the building on placement triggered action.(on upgrade)
	/// When the upgrade is Triggered, find the build, change Animation and ends.
	/// </summary>
	private void onEntityUpdated_Callback(EntityActionArgs pEntityActionArgs)
	{
		if (!_allBuildings.ContainsKey(pEntityActionArgs.TargetEntity))
		{
			throw new BoomizGameLogicException("[MapView] Couldn't find gameobject on the map of the targeted entity");
		}

		EntityDefinitionModel model = _entityDefinitionController.GetGameDefinition(pEntityActionArgs.TargetEntity.gameDefinitionId);
		EntityDefinitionNode node = model.FindNodeOrEntry(n => n.Id == pEntityActionArgs.TargetEntity.currentNode);

		GameObject go = _allBuildings[pEntityActionArgs.TargetEntity];
		if (node.Value.stateId != "ToDelete")
		{
			BuildingAnimTexture animatedTexture = go.GetComponent<BuildingAnimTexture>();
			if (animatedTexture != null)
			{
				animatedTexture.SetSpriteDefinition(pEntityActionArgs.NextSpriteDef);
			}
			else
			{
				CustomDebug.LogWarningFormat("{0} has no BuildingAnimTexture component", pEntityActionArgs.TargetEntity.gameDefinitionId);
			}
		}
		else
		{
			_allBuildings.Remove(pEntityActionArgs.TargetEntity);
			Destroy(go);
			if (SelectedEntity == pEntityActionArgs.TargetEntity)
			{
				StopArchitectMode(null);
			}
		}

		_dataController.GetCityEntityLevel(_playerData, pEntityActionArgs.TargetEntity, true);
		
        // The entries are refreshed even for a deleted entity, whose view was removed from
        // _allBuildings above.
        _entityModels[pEntityActionArgs.TargetEntity] = model;
        _entityNodes[pEntityActionArgs.TargetEntity] = node;

		manageSignUpgrade(this._entityNodes[pEntityActionArgs.TargetEntity], pEntityActionArgs.TargetEntity, this._entityModels[pEntityActionArgs.TargetEntity]);

		if (pEntityActionArgs.TargetEntity.gameDefinitionId == "townhall")
		{
			foreach (PlayerEntity playerEntity in this._allBuildings.Keys)
			{
				EntityDefinitionModel tmpModel = this._entityModels[playerEntity];
				EntityDefinitionNode tmpNode = this._entityNodes[playerEntity];

				int entityLevel = this._dataController.GetCityEntityLevel(this._playerData, playerEntity, false);
				if ((entityLevel != -1 && entityLevel <= this._dataController.GetCityEntityLevel(this._playerData, "townhall", MapType.City)))
				{
					this.manageSignUpgrade(tmpNode, playerEntity, tmpModel);
				}
			}
		}
	}

	/// <summary>
	/// A previous selection is ended first. The click sound is "clic_" plus the definition id, with
	/// every rock_ or tree_ variant sharing one clip, and a default clip when the bundle has none.
	/// </summary>
	public void OnBuildingClick(PlayerEntity pPlayerEntity)
	{
		if (SelectedEntity != null)
		{
			StopArchitectMode(null);
		}
		
		KaboomScene.Context = pPlayerEntity;

		string mp3Name = "clic_" + pPlayerEntity.gameDefinitionId;
		if (pPlayerEntity.gameDefinitionId.StartsWith("rock_"))
			mp3Name = "clic_rock";
		else if (pPlayerEntity.gameDefinitionId.StartsWith("tree_"))
			mp3Name = "clic_tree";

		AudioClip audioClip = _assetBundleController.GetAssetInBundle<AudioClip>("sound", mp3Name);
		if (audioClip != null)
		{
            SoundController.Instance.Play(mp3Name, "Fx");
		}
		else
		{
			SoundController.Instance.Play("clic_house_classic", "Fx");
		}

		if (OnBuildingClicked_Internal != null)
			OnBuildingClicked_Internal(pPlayerEntity);

		EntityDefinitionModel model = _entityDefinitionController.GetGameDefinition(pPlayerEntity.gameDefinitionId);
		EntityDefinitionNode currentNode = model.FindNodeOrEntry(n => n.Id == pPlayerEntity.currentNode);
		// A running non-cycle timed action with no custom window opens the upgrade screen instead
		// of harvesting.
		if (currentNode.IsTimeAction() && currentNode.GetTimeAction().actionType != ActionType.Cycle && String.IsNullOrEmpty(currentNode.Value.customWindow))
		{
			this._screenManager.Goto(ScreenManager.LayerName.SCREENS, "BuildingClickIfUpgqrade");
		}
		else
		{
			// Harvests when the node has a RECOLT edge. The floating reward text appears only on
			// an ok result. The node is read again because the harvest can move the entity to
			// another node, which decides the window opened below.
			EntityDefinitionEdge edgeResult = currentNode.Edges.Find((EntityDefinitionEdge e) => e.Value.actionId == "RECOLT");
			if (edgeResult != null)
			{
				ActionResult response = _mapController.RecoltEntity(pPlayerEntity);
				if(response == ActionResult.ok)
					this.createRecoltText(pPlayerEntity, edgeResult);

				currentNode = model.FindNodeOrEntry(n => n.Id == pPlayerEntity.currentNode);
				
				if(pPlayerEntity.gameDefinitionId == "townhall")
				{
					GameController.Instance.AnalyticsController.TrackCustomEvent("temple_lvl_up", "current_lvl", 
						this._dataController.GetCityEntityLevel(this._playerData, "townhall", MapType.City));
				}
			}

			// Without a custom window, the window depends on whether the definition has an
			// enterWindow. In every case the opened screen, if any, gets the entity through its
			// BuildingClickScript.
			if (String.IsNullOrEmpty(currentNode.Value.customWindow))
			{
				string contexteWindow =  "BuildingClick";
				if (String.IsNullOrEmpty(model.enterWindow))
					contexteWindow = "BuildingClickNoEnter";

				BaseScreenScript tmpResultError = this._screenManager.Goto(ScreenManager.LayerName.SCREENS, contexteWindow);
				if (tmpResultError != null)
					tmpResultError.GetComponent<BuildingClickScript>().SetCurrentEntity(pPlayerEntity);
			}
			else
			{
				BaseScreenScript tmpResultError = this._screenManager.Goto(ScreenManager.LayerName.SCREENS, currentNode.Value.customWindow);
				if (tmpResultError != null)
					tmpResultError.GetComponent<BuildingClickScript>().SetCurrentEntity(pPlayerEntity);
			}
		}
		SetSelectedEntity(pPlayerEntity);
	}

	/// <summary>
	/// Shows the harvested amount above the building. It uses the RECOLT edge's first reward, or
	/// else the MapController's first reward, and shows nothing if neither yields text. The prefab
	/// is required and its absence throws.
	/// </summary>
	private void createRecoltText(PlayerEntity pPlayerEntity, EntityDefinitionEdge pRecoltEdge)
	{
		GameObject recoltText = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "RewardRecoltText");
		if (recoltText == null)
			throw new AssetNotFoundException("hud", "RewardRecoltText");

		//We show the text of the number of reward gained
		string textToDisplay = string.Empty;
		Color textColor = Color.white;
		if (pRecoltEdge.Value.rewards != null && pRecoltEdge.Value.rewards.Count != 0)
		{
			textToDisplay = pRecoltEdge.Value.rewards[0].amount.ToString();
			textColor = getTextColorForReward(pRecoltEdge.Value.rewards[0]);
		}

		if (string.IsNullOrEmpty(textToDisplay))
		{
			List<CostAndReward> rewards = this._mapController.rewards;
			if (rewards != null && rewards.Count > 0)
			{
				textToDisplay = rewards[0].amount.ToString();
				textColor = getTextColorForReward(rewards[0]);
			}

			if (string.IsNullOrEmpty(textToDisplay))
			{
				return;
			}
		}

		GameObject text = Instantiate(recoltText);
		Animator anim = text.GetComponent<Animator>();

		anim.SetBool("IsFight", false);

		// The text is parented to the first object tagged MainUI, if any.
		GameObject[] canvases = GameObject.FindGameObjectsWithTag("MainUI");
		if (canvases != null && canvases.Length > 0)
		{
			text.transform.SetParent(canvases[0].transform, false);
		}

		// The anchor is the view's position raised by its mesh's vertical half-extent, converted
		// to screen coordinates through the main camera.
		GameObject building = this.GetEntityGameObject(pPlayerEntity);
		Bounds extents = building.GetComponent<MeshFilter>().mesh.bounds;
		Vector3 textPosition = building.transform.position + extents.extents.y * Vector3.up;
		textPosition = new Vector3(textPosition.x, textPosition.y, textPosition.z);
		text.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, textPosition);

		UnityEngine.UI.Text t = text.GetComponentInChildren<UnityEngine.UI.Text>();
		t.text = textToDisplay;
		t.color = textColor;
	}

	/// <summary>
	/// Picks the floating text colour from the reward type, with white for any unlisted type. The
	/// three-argument Color constructor uses alpha 1.
	/// </summary>
	private Color getTextColorForReward(CostAndReward pReward)
	{
		Color textColor = Color.white;
		switch (pReward.type)
		{
			case CostAndRewardType.BOOMZ_CASH:
				textColor = new Color(0.17f, 0.8f, 0.89f, 1);
				break;
			case CostAndRewardType.NITRO:
				textColor = Color.yellow;
				break;
			case CostAndRewardType.GOLD:
				textColor = new Color(1, 0.5f, 0);
				break;
			case CostAndRewardType.POETIC:
				textColor = new Color(1, 0, 0.8f);
				break;
			case CostAndRewardType.COCO:
				textColor = new Color(0.03f, 0.32f, 0.55f);
				break;
			default:
				break;
		}
		return textColor;
	}

	/// <summary>
	/// Raises OnEntitySelected for a non-null entity. In god mode, or for a movable definition, it
	/// also starts architect mode and subscribes StopArchitectMode to OnScreenClosed, so closing
	/// any screen ends the session.
	/// </summary>
	public void SetSelectedEntity(PlayerEntity pPlayerEntity)
	{
		SelectedEntity = pPlayerEntity;
		if (pPlayerEntity != null && onEntitySelected_Internal != null)
		{
			onEntitySelected_Internal(pPlayerEntity);
		}
		EntityDefinitionModel mapEntity = _entityDefinitionController.GetGameDefinition(pPlayerEntity.gameDefinitionId);
		if (PlayerData.IsGodMode || mapEntity.IsMovable)
		{
			if (onArchitectModeBegin_Internal != null)
				onArchitectModeBegin_Internal(pPlayerEntity);
			_screenManager.OnScreenClosed += StopArchitectMode;
		}
	}

	/// <summary>
	/// Clears the selection, detaches from OnScreenClosed, re-sorts depth for buildings that may
	/// have moved, and raises OnArchitectModeDone.
	/// </summary>
	private void StopArchitectMode(BaseScreenScript pScene)
	{
		SelectedEntity = null;
		_screenManager.OnScreenClosed -= StopArchitectMode;
		SortBuildings();
		if (OnArchitectModeDone_Internal != null)
			OnArchitectModeDone_Internal();
	}

	/// <summary>
	/// The world z is -(1 + i*(1+j)/1640). For example, (10,4) gives -(1 + 50/1640), about -1.0305.
	/// The next SortBuildings replaces it with the local-space value from
	/// GetZOrderFromLocalPosition.
	/// </summary>
	private void SetZOrder(PlayerEntity pPlayerEntity, GameObject pGameObject)
	{
		if (pGameObject == null)
			throw new Exception("[MapView] trying to set the z-order of a null GameObject");

		Vector3 pos = pGameObject.transform.position;
		pos.z = -(1 + (pPlayerEntity.coordonates.i * (1 + pPlayerEntity.coordonates.j)) / 1640.0f);
		pGameObject.transform.position = pos;
	}

	/// <summary>
	/// Sort the buildings order in respect to their positions on the map.
	/// </summary>
	private void SortBuildings()
	{
        foreach (KeyValuePair<PlayerEntity, GameObject> kp in this._allBuildings)
        {
            Vector3 localPos = kp.Value.transform.localPosition;
            localPos.z = this.GetZOrderFromLocalPosition(kp.Value.transform.localPosition);
            kp.Value.transform.localPosition = localPos;
        }
	}

	/// <summary>
	/// Returns a new list of the views whose definition id is attack_whale.
	/// </summary>
	public List<GameObject> GetWhales()
	{
		List<GameObject> whales = new List<GameObject>();
        foreach (KeyValuePair<PlayerEntity, GameObject> kp in this._allBuildings)
        {
            PlayerEntity entity = kp.Key;
            if (entity.gameDefinitionId == "attack_whale")
            {
                whales.Add(kp.Value);
            }
        }

		return whales;
	}

	/// <summary>
	/// Converts with the city map and returns -(i*(1+j))/1640. For example, tile (10,4) gives
	/// -50/1640, about -0.0305; larger i and j give a more negative z.
	/// </summary>
	public float GetZOrderFromLocalPosition(Vector3 pLocalPosition)
	{
		int2 map = BuildingMap.LocalPositionToMapCoordinates(pLocalPosition);
		return -(map.i * (1 + map.j)) / 1640.0f;
	}

	/// <summary>
	/// Converts world to local through this transform, subtracts the map origin, applies the
	/// inverse of the passage matrix and rounds each axis to the nearest tile. The inverse is
	/// recomputed on every call.
	/// </summary>
	public int2 WorldPositionToMapCoordinates(Vector3 pWorldPos, MapType pMapType)
	{
		MapBoundaries boundaries = GetMapBoundaries(pMapType);
		Vector3 v = transform.InverseTransformPoint(pWorldPos) - boundaries.OriginPosition;
		Matrix4x4 matrix = boundaries.PassageMatrix;
		Vector3 tilePosition = matrix.inverse.MultiplyPoint(v);
		int2 result = new int2()
		{
			i = Mathf.RoundToInt(tilePosition.x),
			j = Mathf.RoundToInt(tilePosition.y)
		};
		return result;
	}

	/// <summary>
	/// Delegates to the boundaries of the given type; the world variant below then applies this
	/// transform.
	/// </summary>
	public Vector3 MapCoordToLocalPosition(int2 pCoord, MapType pMapType)
	{
		MapBoundaries boundaries = GetMapBoundaries(pMapType);
		return boundaries.MapCoordToLocalPosition(pCoord);
	}

	public Vector3 MapCoordToWorldPosition(int2 pCoord, MapType pMapType)
	{
		return transform.TransformPoint(MapCoordToLocalPosition(pCoord, pMapType));
	}

    /// <summary>
    /// Destroys the view and removes it from _allBuildings only, leaving the model, node and update
    /// entries in place. The indexer throws if the entity has no view.
    /// </summary>
    public void RemoveEntity(PlayerEntity pContextPlayerEntity)
    {
        Destroy(this._allBuildings[pContextPlayerEntity]);
        this._allBuildings.Remove(pContextPlayerEntity);
    }
}
