/*
 * Keeps the player's map buildings and their upgrades in step with the entity definition graphs,
 * the local player data and the server. Once both definition controllers and the player data
 * report ready, in any order, it restores the in-progress upgrades and sets IsInitialized.
 * Placement goes through TryCreateNewEntityAt and AreCoordonateAvailable, and the new entity stays
 * in PendingEntity until ValidateEntityPurchase stamps it. Every state change runs through
 * DoActionOnEntity: it checks the edge's conditions and costs, pays, credits rewards, moves the
 * entity to the edge's target node, sends the change to NetworkController and raises the events.
 * Upgrades allow one building, one missile and one power at a time; UpgradeEntity starts them and
 * FinishUpgrade clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrareLix.Model;
using BrareLix.Core;
using BrareLix.Error;
using UnityEngine;

namespace BrareLix.Controller
{
	/// <summary>
	/// The base type supplies IsInitialized, set at the end of onPlayerInitialized, and the virtual
	/// Dispose that this class overrides to drop its event subscribers.
	/// </summary>
	public class MapController : InitializationControllerListener
	{
		/*************************************/
		/********* Controller Lier ***********/
		/*************************************/

		private EntityDefinitionController _entityDefController;
		private FightEntityController _fightEntityDefController;
		private PlayerData _playerData;
		private NetworkController _networkController;
		private GameController _gameController;

		/*************************************/
		/************** locals ***************/
		/*************************************/

		private List<CostAndReward> rewardsToCollect = new List<CostAndReward> (3);
		/// <summary>
		/// Set by onPlayerInitialized so that a later OnInit from a definition controller can still
		/// finish initialization after the player data event has already fired.
		/// </summary>
		private bool _isPlayerDataLoaded;

		/*************************************/
		/********** Public Access ************/
		/*************************************/

		public List<CostAndReward> rewards;

		/// <summary>
		/// Restored from the stored upgrading id during initialization, set by UpgradeEntity and
		/// cleared by FinishUpgrade; while it is non-null, CanUpgradeEntity and UpgradeEntity
		/// refuse another missile upgrade.
		/// </summary>
		public PlayerMissile CurrentUpgradingMissile {
			get;
			set;
		}

		/// <summary>
		/// Same life cycle as CurrentUpgradingMissile, but for powers; a non-null value blocks a
		/// second power upgrade.
		/// </summary>
		public PlayerPower CurrentUpgradingPower {
			get;
			set;
		}

		/// <summary>
		/// The one building whose upgrade is running. It is set at initialization when a stored
		/// entity sits on an upgrading node, by UpgradeEntity, and by ValidateEntityPurchase when
		/// the entry node upgrades. FinishUpgrade clears it, and while it is non-null no other
		/// building can start an upgrade.
		/// </summary>
		public PlayerEntity CurrentBusyEntity {
			get;
			set;
		}

		/// <summary>
		/// A freshly placed entity that waits for ValidateEntityPurchase, which stamps its time and
		/// then clears this property.
		/// </summary>
		public PlayerEntity PendingEntity {
			get;
			set;
		}

		/// <summary>
		/// Updated only as a side effect of GetCountOfEntityString, so it reflects the last
		/// definition id passed there.
		/// </summary>
		public bool IsMaxBuilding {
			get;
			private set;
		}

		//events
		public event Action OnMapSceneReady {
			add {
				onMapSceneReady_Internal += value;
			}
			remove {
				onMapSceneReady_Internal -= value;
			}
		}
		/// <summary>
		/// Each event has explicit add and remove accessors that forward to a private delegate
		/// field, so the class can invoke the field directly and Dispose can null it.
		/// </summary>
		private Action onMapSceneReady_Internal;

		public event Action<string> OnBoomizUpgradeFinished {
			add {
				onBoomizUpgradeFinished_Internal += value;
			}
			remove {
				onBoomizUpgradeFinished_Internal -= value;
			}
		}
		private Action<string> onBoomizUpgradeFinished_Internal;
		
		public event Action<string> OnPowerUpgradeFinished {
			add {
				onPowerUpgradeFinished_Internal += value;
			}
			remove {
				onPowerUpgradeFinished_Internal -= value;
			}
		}
		private Action<string> onPowerUpgradeFinished_Internal;

		public event Action<PlayerEntity, MapType> OnEntityCreated {
			add {
				_onEntityCreated += value;
			}
			remove {
				_onEntityCreated -= value;
			}
		}
		private Action<PlayerEntity, MapType> _onEntityCreated;

		public event Action<PlayerEntity, List<CostAndReward>> OnEntityRecolt {
			add {
				onEntityRecolt_Internal += value;
			}
			remove {
				onEntityRecolt_Internal -= value;
			}
		}
		/// <summary>
		/// Raised by DoActionOnEntity whenever the executed edge carries rewards, and by
		/// RecoltEntity with the computed cycle production.
		/// </summary>
		private Action<PlayerEntity, List<CostAndReward>> onEntityRecolt_Internal;
		
		public event Action<EntityActionArgs> OnEntityUpdate{
			add {
				onEntityUpdate_Internal += value;
			}
			remove {
				onEntityUpdate_Internal -= value;
			}
		}
		/// <summary>
		/// Raised by DoActionOnEntity after a state change and by ValidateEntityPurchase with the
		/// action id "VALIDATE_ENTITY_PURCHASE"; the args carry the sprite of the new state.
		/// </summary>
		private Action<EntityActionArgs> onEntityUpdate_Internal;

		#region Constructor
		/// <summary>
		/// The sub-controllers are read from the game controller here, so they must already exist.
		/// The constructor subscribes to all three readiness signals, and whichever arrives last
		/// completes initialization through onPlayerInitialized.
		/// </summary>
		public MapController (GameController pGameController)
		{
			_gameController = pGameController;
			_entityDefController = _gameController.EntityDefinitionController;
			_fightEntityDefController = _gameController.FightEntityController;
			_playerData = _gameController.PlayerData;
			_networkController = _gameController.NetworkController;

			_entityDefController.OnInit += initController;
			_fightEntityDefController.OnInit += initController;
			_playerData.OnAllPlayerDataInitialized += onPlayerInitialized;
		}
		#endregion

		#region API
		/// <summary>
		/// The coordinate is written locally before the move is sent, using the map type of the
		/// entity's definition. No availability check is done here; AreCoordonateAvailable, with
		/// this entity passed as pIgnoreEntity, performs that check.
		/// </summary>
		public void UpdateCoordinateOfEntity (PlayerEntity pEntityToUpdate, int2 pCoord)
		{
			EntityDefinitionModel model = _entityDefController.GetGameDefinition (pEntityToUpdate.gameDefinitionId);
			pEntityToUpdate.coordonates = pCoord;
			_networkController.MoveEntity (pEntityToUpdate, pCoord, model.mapType);
		}
		#endregion
		
		/*************************************/
		/********* Internal Callbacks ********/
		/*************************************/
		#region Internal Callbacks
		/// <summary>
		/// Inits the controller.
		/// </summary>
		/// <param name="pSender">P sender.</param>
		private void initController (InitializationControllerListener pSender)
		{
			// Either definition controller's OnInit lands here. The method proceeds only when the
			// player data has already loaded and both controllers are initialized, so the three
			// signals may arrive in any order.
			if (_isPlayerDataLoaded && _entityDefController.IsInitialized && _fightEntityDefController.IsInitialized) {
				onPlayerInitialized ();
			}
		}
		/// <summary>
		/// Inits the controller.
		/// </summary>
		private void onPlayerInitialized ()
		{
			// The flag is recorded before the readiness check, so if a definition controller is
			// still loading, its later OnInit will find the flag and finish.
			_isPlayerDataLoaded = true;
			if (_entityDefController.IsInitialized && _fightEntityDefController.IsInitialized) {
				// All three handlers are detached before the setup runs, so the restore below
				// happens at most once.
				_playerData.OnAllPlayerDataInitialized -= onPlayerInitialized;
				_entityDefController.OnInit -= initController;
				_fightEntityDefController.OnInit -= initController;

				// Missile and power upgrades in progress are rebuilt from the ids stored in the
				// player data.
				CurrentUpgradingMissile = _gameController.FightEntityController.GetPlayerMissile (_playerData, _playerData.MissileData.Upgrading);

				CurrentUpgradingPower = _gameController.FightEntityController.GetPlayerPower (_playerData, _playerData.PowerData.Upgrading);

				// Any entity whose current node, looked up through FindNodeOrEntry, is an
				// upgrading action becomes CurrentBusyEntity; if several match, the last one in
				// the list wins. Entities with an unknown definition are skipped.
				List<PlayerEntity> allEntities = _playerData.GetAllCityEntities (MapType.Count);
				
				for (int i = 0; i < allEntities.Count; i++) {
					PlayerEntity pe = allEntities [i];
					EntityDefinitionModel edm = _entityDefController.GetGameDefinition (pe.gameDefinitionId);
					if (edm != null) {
						EntityDefinitionNode currentNode = edm.FindNodeOrEntry (
						n => {
							return n.Id == pe.currentNode;
						});
						if (currentNode != null && currentNode.IsUpgradingAction ()) {
							CurrentBusyEntity = pe;
						}
					}
				}

				// Set last, so listeners that react to initialization already see the restored
				// upgrade state.
				IsInitialized = true;
			}
		}
		#endregion

		#region Update - Check upgrade ended
		/// <summary>
		/// Raised by DoActionOnEntity after a successful action and by ValidateEntityPurchase.
		/// </summary>
		public void InvokeMapSceneReady(){
			if (onMapSceneReady_Internal != null)
				onMapSceneReady_Internal();	
		}
		#endregion

		#region EntityHandling

		/// <summary>
		/// Gets the entity covering the given coordinate on the target map
		/// </summary>
		public PlayerEntity GetEntityAt(int2 coord, MapType pTargetMap)
		{
			List<PlayerEntity> entities = _playerData.GetAllCityEntities (pTargetMap);
			for (int i = 0; i < entities.Count; i++) {
				PlayerEntity entity = entities[i];
				EntityDefinitionModel entityDef = _entityDefController.GetGameDefinition(entity.gameDefinitionId);
				if (entityDef == null)
				{
					throw new BoomizGameLogicException("[MapController] Unknown Entity!");
				}

				// For size s, the footprint runs from centre - s/2 to centre + (s - s/2 - 1), both
				// inclusive. For size 3 that is c-1..c+1, and for size 4 it is c-2..c+1, the same
				// cells that AreCoordonateAvailable reserves.
				int halfSize = entityDef.sizeOnMap / 2;
				int rightSize = entityDef.sizeOnMap - halfSize - 1;
				
				// The first entity whose square contains the coordinate is returned; null means an
				// empty cell. An entity with an unknown definition throws instead of being
				// skipped.
				if (entity.coordonates.i - halfSize <= coord.i && coord.i <= entity.coordonates.i + rightSize
				 && entity.coordonates.j - halfSize <= coord.j && coord.j <= entity.coordonates.j + rightSize)
				{
					return entity;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Create a new entity for the player
		/// </summary>
		/// <param name="model"></param>
		/// <param name="isDefenseBuilding"></param>
		/// <param name="posX"></param>
		/// <param name="posY"></param>
		public bool TryCreateNewEntityAt(EntityDefinitionModel pModel, MapType pIsDefenseBuilding, int pPosX, int pPosY, string stateId = "")
		{
			// Throws for a null model, a zero size, a missing entry node or an unknown stateId. It
			// returns false only when the area is unavailable, and then nothing has been stored or
			// sent.
			if(pModel == null)
			{
				throw new BoomizGameLogicException("[MapController] GameDefinition not found! Entity creation abort!");
			}

			// Despite its name, the MapType parameter is simply the target map of the new entity.
			MapType mapLocation = pIsDefenseBuilding;
			
			//Define the coordonate of the new entity
			PlayerEntity newEntity = new PlayerEntity();
			newEntity.coordonates.i = pPosX;
			newEntity.coordonates.j = pPosY;

			int entitySize = pModel.sizeOnMap;
			// The size check comes before the availability test. AreCoordonateAvailable is then
			// called with a null ignore entity, so every existing entity on the map counts as an
			// obstacle.
			if (entitySize == 0) {
				throw new BoomizGameLogicException (String.Format ("[MapController] Entity size equal to 0, should never happen!"));
			}

			//to avoid multiple city overlap
			if (!AreCoordonateAvailable (newEntity.coordonates, entitySize, mapLocation, null))
				return false;
			
			newEntity.gameDefinitionId = pModel.id;

			if (pModel.Entry == null) {
				throw new BoomizGameLogicException (String.Format ("[MapController] GameDefinition '{0}' has no entry state! Entity creation abort!", pModel.id));
			}
			EntityDefinitionNode selector = pModel.Entry;
			// An empty stateId starts the entity at the entry node; otherwise the matching node is
			// searched through FindNodeInChildren from the entry.
			if (!string.IsNullOrEmpty(stateId))
			{
				selector = selector.FindNodeInChildren(n => n.Value.stateId == stateId);
				if(selector == null){
					throw new BoomizGameLogicException(String.Format("[MapController] Creation of the playerentity at the state '{0}' impossible!", stateId));
				}
			}
			
			newEntity.currentNode = selector.Id;
			// The timestamp stays at long.MaxValue until ValidateEntityPurchase writes the current
			// server time.
			newEntity.timestamp = long.MaxValue;

			// On the defense map, the entity is flagged active when its footprint lies in an
			// ActiveDefense zone. The same top-left corner, centre - size/2, is used as in
			// AreCoordonateAvailable.
			if (mapLocation == MapType.Defense) {
				int halfSize = entitySize / 2;
				newEntity.IsActiveDefenseEntity = SingletonMonoBehaviour<MapView>.Instance.DefenseMap.IsOnSpecialZone(
					pPosX - halfSize, pPosY - halfSize,
					entitySize, entitySize,
					MapBoundaries.ZoneDefinition.ZoneType.ActiveDefense);
			}
			
			//add it the player's data
			_playerData.AddCityEntity (newEntity, mapLocation);
			//Send data to the server
			_networkController.AddEntityBuilding (newEntity, mapLocation);
			
			//Assign the new pending entity
			PendingEntity = newEntity;

			// The event is raised after the entity has been stored locally and sent, so handlers
			// can already find it in the player data.
			if (_onEntityCreated != null)
				_onEntityCreated (newEntity, mapLocation);

			//Force the selection of the entity
			SingletonMonoBehaviour<MapView>.Instance.SetSelectedEntity(newEntity);

			return true;
		}

		/// <summary>
		/// Determines if the specified area is available.
		/// </summary>
		public bool AreCoordonateAvailable (int2 pCoordinates, int pEntitySize, MapType pMapType,
			PlayerEntity pIgnoreEntity)
		{
			int coordMidI = pCoordinates.i;
			int coordMidJ = pCoordinates.j;
			int entityHalfSize = pEntitySize / 2;
			// The footprint is treated as a half-open range [centre - s/2, centre + (s - s/2)) of
			// s cells on each axis. For s = 3 at centre 5 this is [4, 7), which covers cells 4 to
			// 6.
			int entityEndSize = pEntitySize - entityHalfSize;
			
			//Prevent creating a city at the edge of the map (or over that edge)
			MapBoundaries mapBoundaries = SingletonMonoBehaviour<MapView>.Instance.GetMapBoundaries(pMapType);
			// The start must be at least 0 and the exclusive end must not pass the case count.
			// With NumberOfCaseI = 20 and size 4, centre 18 ends at 20 and is accepted, while
			// centre 19 ends at 21 and is rejected.
			if (coordMidI-entityHalfSize < 0 || coordMidI+entityEndSize > mapBoundaries.NumberOfCaseI || 
			    coordMidJ-entityHalfSize < 0 || coordMidJ+entityEndSize > mapBoundaries.NumberOfCaseJ)
				return false;
			
			//Check if on Forbidden Zone
			if (mapBoundaries.IsOnSpecialZone(coordMidI-entityHalfSize, coordMidJ-entityHalfSize, pEntitySize, pEntitySize,
				MapBoundaries.ZoneDefinition.ZoneType.Forbidden))
				return false;
			
			
			// Only entities on the same map are tested; an area still free of forbidden zones can
			// be blocked here.
			List<PlayerEntity> alreadyBuiltEntities = _playerData.GetAllCityEntities (pMapType);
			for (int i = 0; i < alreadyBuiltEntities.Count; i++) {
				PlayerEntity builtEntity = alreadyBuiltEntities [i];
				
				//ignore self
				if (builtEntity == pIgnoreEntity) {
					// The comparison is by reference. Passing the entity being moved keeps its old
					// footprint from blocking it, and null ignores nothing.
					continue;
				}
				
				EntityDefinitionModel builtEntityModel = _entityDefController.GetGameDefinition (builtEntity.gameDefinitionId);
				if (builtEntityModel == null) {
					throw new BoomizGameLogicException ("[MapController] Unknown Entity!");
				}
				
				int builtEntityHalfSize = builtEntityModel.sizeOnMap / 2;
				int builtEntityEndSize = (builtEntityModel.sizeOnMap - builtEntityHalfSize);
				
				// Two half-open ranges are disjoint when one starts at or after the other's end.
				// For example, a built entity at i = 5 with size 2 covers [4, 6), and a new one at
				// i = 7 with size 2 covers [6, 8); since 6 <= 6 they only touch, so the scan
				// continues. Adjacent buildings are therefore allowed.
				if (builtEntity.coordonates.i - builtEntityHalfSize >= coordMidI + entityEndSize ||
				   builtEntity.coordonates.i + builtEntityEndSize <= coordMidI - entityHalfSize) {
					continue;
				}

				if (builtEntity.coordonates.j - builtEntityHalfSize >= coordMidJ + entityEndSize ||
				   builtEntity.coordonates.j + builtEntityEndSize <= coordMidJ - entityHalfSize) {
					continue;
				}
				
				// An overlap on both axes means the area is taken.
				return false;
			}
			return true;
		}
		#endregion
		#region Entity Actions
		/// <summary>
		/// Finishes the upgrade.
		/// </summary>
		/// <returns>The upgrade.</returns>
		/// <param name="pUpgradeTarget">P upgrade target.</param>
		/// <param name="pTimeStamp">P time stamp.</param>
		public ActionResult FinishUpgrade (IUpgradable pUpgradeTarget, long pTimeStamp, List<CostAndReward> pAlternativeCosts = null)
		{
			ActionResult result;
			PlayerEntity buildingEntity = null;
		
			//If upgrading a banner we need to check as well other nodes and predicates
			if (pUpgradeTarget is PlayerEntity) {
				// Any busy building is enough to pass this check; the target is not compared with
				// CurrentBusyEntity.
				if (CurrentBusyEntity == null)
					throw new BoomizGameLogicException ("[MapController] No Upgrade was in progress");
				
				buildingEntity = (PlayerEntity)pUpgradeTarget;
				// The entity's upgrading time action is executed, and the busy slot is freed only
				// when that action succeeds.
				result = DoActionOnEntity (buildingEntity, pUpgradeTarget.GetUpgradingTimeAction (), pTimeStamp, pAlternativeCosts);
				if (result == ActionResult.ok)
				{
					CurrentBusyEntity = null;
				}
			} else {
				if (pUpgradeTarget is PlayerPower && CurrentUpgradingPower == null) {
					throw new BoomizGameLogicException ("[MapController] No Power Upgrade was in progress");
				} else if (pUpgradeTarget is PlayerMissile && CurrentUpgradingMissile == null) {
					throw new BoomizGameLogicException ("[MapController] No missile Upgrade was in progress");
				}
				
				//Nothing should be done besides updating the fight entity data
				buildingEntity = _playerData.GetCityEntity (pUpgradeTarget.GetBuildingName (), MapType.Count);
				result = DoActionOnEntity (buildingEntity, pUpgradeTarget.GetUpgradingTimeAction (), pTimeStamp, pAlternativeCosts);
				
				if (result == ActionResult.ok) {
					//notify that the upgrade has been finished
					if (pUpgradeTarget is PlayerPower) {
						if (onPowerUpgradeFinished_Internal != null)
							onPowerUpgradeFinished_Internal (pUpgradeTarget.GetId ());
						CurrentUpgradingPower = null;
					} else if (pUpgradeTarget is PlayerMissile) {
						if (onBoomizUpgradeFinished_Internal != null)
							onBoomizUpgradeFinished_Internal (pUpgradeTarget.GetId ());
						CurrentUpgradingMissile = null;
					}
				}
			}

			// With alternative costs, the local notification scheduled by UpgradeEntity under the
			// building's id is cancelled.
			if (result == ActionResult.ok && pAlternativeCosts != null)
			{
				string notifId = buildingEntity.id.ToString();
				_gameController.NotificationController.CancelNotification(notifId);
			}

			return result;
		}

		/// <summary>
		/// Runs the same lookups and checks as DoActionOnEntity without changing anything.
		/// Conditions are tested before costs, so unfulfilled_condition takes precedence over
		/// cannot_pay_for_action. An unknown action id throws rather than returning a result.
		/// </summary>
		public ActionResult CanDoActionOnEntity(PlayerEntity pEntity, string pActionId, long pTimeStamp, List<CostAndReward> pAlternativeCost)
		{
			if(pEntity == null)
			{
				return ActionResult.unknown_entity;
			}

			EntityDefinitionModel currentModel = _entityDefController.GetGameDefinition (pEntity.gameDefinitionId);
			EntityDefinitionNode currentNode =
				currentModel.FindNodeOrEntry(n => n.Id == pEntity.currentNode);
			EntityDefinitionEdge actionEdge = currentNode.Edges.Find(e => e.Value.actionId == pActionId);
			if (actionEdge == null)
			{
				//bad action id or current game model definition
				throw new BoomizGameLogicException(String.Format("Impossible to find action '{0}' in the game def '{1}' from the state '{2}'", pActionId, pEntity.gameDefinitionId, pEntity.currentNode));
			}

			if (_gameController.CheckConditions (actionEdge.Value.conditions)) {
				// When alternative costs are given, they replace the edge's costs entirely instead
				// of being added to them.
				List<CostAndReward> costs = pAlternativeCost ?? actionEdge.Value.costs; 
				if (_playerData.HasCosts(costs))
				{
					return ActionResult.ok;
				} else {
					return ActionResult.cannot_pay_for_action;
				}
			}

			return ActionResult.unfulfilled_condition;
		}

		/// <summary>
		/// For buildings, it refuses while any building is busy. For fight entities, it refuses
		/// only when the same kind is already upgrading, and when no alternative costs are given it
		/// checks against the upgrade costs for the current level on the owning building.
		/// </summary>
		public ActionResult CanUpgradeEntity(IUpgradable pUpgradeTarget, long pTimeStamp, List<CostAndReward> pAlternativeCosts = null)
		{
			ActionResult result;
			PlayerEntity targetEntity = null;

			if (pUpgradeTarget is PlayerEntity) {
				if (CurrentBusyEntity != null) {
					return ActionResult.entity_already_upgrading;
				}
				
					
				targetEntity = (PlayerEntity)pUpgradeTarget;
				result = CanDoActionOnEntity (targetEntity, pUpgradeTarget.GetUpgradeAction (), pTimeStamp, pAlternativeCosts);
			} else {
				if ((CurrentUpgradingMissile != null && pUpgradeTarget is PlayerMissile) || 
				    (CurrentUpgradingPower != null && pUpgradeTarget is PlayerPower)) {
					return ActionResult.entity_already_upgrading;
				}

				targetEntity = _playerData.GetCityEntity (pUpgradeTarget.GetBuildingName (), MapType.Count);

				if(pAlternativeCosts == null){
					UpgradeData data = _gameController.FightEntityController.GetFightEntityUpgradeDataForCurrentLevel(_playerData, 
					                           ((PlayerFightEntity)pUpgradeTarget).Definition);
					pAlternativeCosts = data.UpgradeCosts;
				}
				result = CanDoActionOnEntity(targetEntity, pUpgradeTarget.GetUpgradeAction(), pTimeStamp, pAlternativeCosts);
			}
			
			return result;
		}

		/// <summary>
		/// Passing true asks about buildings, and false asks about missiles or powers.
		/// </summary>
		public bool HasUpgradingEntity (bool pIsPlayerEntity)
		{
			if(pIsPlayerEntity && CurrentBusyEntity != null){
				return true;
			}
			else if(!pIsPlayerEntity && (CurrentUpgradingMissile != null || CurrentUpgradingPower != null))
			{
				return true;
			}
			
			return false;
		}

		public ActionResult UpgradeEntity (IUpgradable pUpgradeTarget, long pTimeStamp, List<CostAndReward> pAlternativeCosts = null)
		{
			ActionResult result = ActionResult.unknown_entity;
			// The delay is computed from the server clock. delta = (pTimeStamp - now) + delay ×
			// 10^7 ticks; with pTimeStamp equal to now and a 60 s delay, that gives 600,000,000
			// ticks.
			long nowTimeStamp = TimeProvider.GetServersNow ().Ticks;
			PlayerEntity targetEntity = null;

			if (pUpgradeTarget is PlayerEntity) {
				if (CurrentBusyEntity != null) {
					return ActionResult.entity_already_upgrading;
				}

				targetEntity = (PlayerEntity)pUpgradeTarget;
				result = DoActionOnEntity (targetEntity, pUpgradeTarget.GetUpgradeAction (), pTimeStamp, pAlternativeCosts);
				if (result == ActionResult.ok) {
					CurrentBusyEntity = targetEntity;

					//Adding push notification
					EntityDefinitionModel model = _entityDefController.GetGameDefinition (targetEntity.gameDefinitionId);
					// The node lookup happens after DoActionOnEntity has already moved the entity,
					// so the time action read here belongs to the new, upgrading node.
					EntityDefinitionNode currentNode = model.FindNodeOrEntry (
						n => n.Id == targetEntity.currentNode);
					EntityAction action = currentNode.GetTimeAction(false);
					
					// The entity id serves as the notification id, and FinishUpgrade cancels the
					// notification with that same id.
					string notificationId = targetEntity.id.ToString();
					long delta = pTimeStamp - nowTimeStamp + action.delay * TimeSpan.TicksPerSecond;
					_gameController.NotificationController.ScheduleLocalNotification(
						notificationId, 
						BrareLix.Lang.LocalizationManager.ToLocalized("$notification_upgrade_done"), 
						delta);
				}
			} else if (pUpgradeTarget is PlayerFightEntity) {
				PlayerFightEntity target = pUpgradeTarget as PlayerFightEntity;
				if ((target.Definition.Type == FightEntityType.Missile && CurrentUpgradingMissile != null)
					|| (target.Definition.Type == FightEntityType.Power && CurrentUpgradingPower != null)) {
					return ActionResult.entity_already_upgrading;
				}

				//Fight entity need building to modify delay
				targetEntity = _playerData.GetCityEntity(pUpgradeTarget.GetBuildingName(), MapType.Count);
				if (targetEntity != null) {
					//Need to be update depending on the action on building
					UpgradeData upgrade = _gameController.FightEntityController.GetFightEntityUpgradeDataForCurrentLevel(_playerData, target.Definition);

					if(pAlternativeCosts == null){
						pAlternativeCosts = upgrade.UpgradeCosts;
					}
					// The check runs first, so the upgrading id, the current slot and the
					// notification are set only when the building action can be paid for.
					// DoActionOnEntity then pays and advances the building, and the fight entity
					// data is sent. The method returns the result of this check.
					result = CanDoActionOnEntity (targetEntity, pUpgradeTarget.GetUpgradeAction (), pTimeStamp, pAlternativeCosts);
					if (result == ActionResult.ok) {
						//Activating upgrade
						_playerData.FightEntityData [target.Definition.Type].Upgrading = pUpgradeTarget.GetId ();
						
						//Adding push notification
						string notificationId = targetEntity.id.ToString ();
						long delta = pTimeStamp - nowTimeStamp + upgrade.UpgradeTimeSec * TimeSpan.TicksPerSecond;
						if (target.Definition.Type == FightEntityType.Missile) {
							CurrentUpgradingMissile = pUpgradeTarget as PlayerMissile;
							_gameController.NotificationController.ScheduleLocalNotification (
								notificationId, 
								BrareLix.Lang.LocalizationManager.ToLocalized ("$notification_missile_upgrade_done"), 
								delta);
						} else {
							CurrentUpgradingPower = pUpgradeTarget as PlayerPower;
							_gameController.NotificationController.ScheduleLocalNotification (
								notificationId, 
								BrareLix.Lang.LocalizationManager.ToLocalized ("$notification_power_upgrade_done"), 
								delta);
						}
						
						//Remove resources
						DoActionOnEntity (targetEntity, pUpgradeTarget.GetUpgradeAction (), pTimeStamp,pAlternativeCosts);
						//Send to cloud new data
						_networkController.UpdateFightEntityData ();
					}
				} else {
					return ActionResult.unknown_entity;
				}
			}
			// A target that is neither a PlayerEntity nor a PlayerFightEntity leaves the initial
			// unknown_entity result.
			return result;
		}

		/// <summary>
		/// Collects resources on entity
		/// </summary>
		/// <param name="pEntity"></param>
		public ActionResult RecoltEntity(PlayerEntity pEntity)
		{
			// Unlike the other actions, FindNode is used here, so a missing current node throws
			// StateNotFoundException.
			EntityDefinitionModel model = _entityDefController.GetGameDefinition (pEntity.gameDefinitionId);
			EntityDefinitionNode currentNode =
				model.FindNode(n => n.Id == pEntity.currentNode);
			if (currentNode == null)
			{
				//bad action id or current game model definition
				throw new StateNotFoundException(pEntity.currentNode, pEntity.gameDefinitionId);
			}

			//Check if we are in a node where a cycle action is in progress
			if (currentNode.HasCycleAction ()) {
				// Production is stored in the public rewards field, and the storage check runs
				// against it. When production is null or empty, nothing is credited, the state
				// does not change and ok is returned at the end.
				rewards = GetCurrentProduction (pEntity, currentNode);

				if (!_playerData.AreMaxStorageCapacitiesReached(rewards))
				{
					if (rewards != null && rewards.Count > 0)
					{
						// Production is credited before the RECOLT action. DoActionOnEntity also
						// credits that edge's own rewards, if any, and raises OnEntityRecolt for
						// them.
						_gameController.CreditRewardAndUpdateServer(rewards);

						
						ActionResult res = DoActionOnEntity(pEntity, "RECOLT");
						if (res == ActionResult.ok && onEntityRecolt_Internal != null)
							onEntityRecolt_Internal(pEntity, rewards);
						return res;
					}
				}
				else
				{
					return ActionResult.cannot_store_resources;
				}
			}
			else if(isCurrentlyCyclingEntity(model, currentNode))
			{
				// The edge cannot be null here, because isCurrentlyCyclingEntity only returns true
				// without a cycle action when a RECOLT edge exists. Its fixed rewards are used
				// only for the storage check; DoActionOnEntity credits them.
				EntityDefinitionEdge edge = currentNode.Edges.Find(e=>e.Value.actionId =="RECOLT");
				rewards = edge.Value.rewards;
				
				if (!_playerData.AreMaxStorageCapacitiesReached(rewards))
				{
					return DoActionOnEntity(pEntity, "RECOLT");
				}
				else
				{
					return ActionResult.cannot_store_resources;
				}
			}
			else
			{
				// Any other node simply executes RECOLT, and DoActionOnEntity throws if the node
				// has no such edge.
				return DoActionOnEntity(pEntity, "RECOLT");
			}
			
			return ActionResult.ok;
		}

		//Check if the current node is a cycling entity node
		private bool isCurrentlyCyclingEntity(EntityDefinitionModel pModel, EntityDefinitionNode pCurrentNode)
		{
			// True when the node cycles itself, or when its RECOLT edge leads to a node that
			// cycles.
			if(pCurrentNode.HasCycleAction()){
				return true;
			}
			
			EntityDefinitionEdge edge = pCurrentNode.Edges.Find(e=>e.Value.actionId =="RECOLT");
			if(edge == null){
				return false;
			}
			
			if(edge.TargetNode.HasCycleAction()){
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Gets the current production : Cycle(Production) / time elapse from last collection
		/// </summary>
		/// <param name="pEntity"></param>
		/// <param name="pNodeWithCycle"></param>
		/// <returns></returns>
		public List<CostAndReward> GetCurrentProduction(PlayerEntity pEntity, EntityDefinitionNode pNodeWithCycle)
		{
			// Without a Cycle edge, the RECOLT edge's reward list is returned as is, not a copy;
			// without either edge, the result is null.
			EntityDefinitionEdge edge = pNodeWithCycle.Edges.Find(e => e.Value.actionType == ActionType.Cycle);
			if (edge == null)
			{
				//it is possible that the cycle model predicates are not yet legal until we will receive the new server model
				edge = pNodeWithCycle.Edges.Find(
					e => e.Value.actionId == "RECOLT");
				if(edge != null){
					return edge.Value.rewards;
				}
				return null;
			}
			//one second is 10^7 ticks
			int numberOfCycleCompleted = (int)((TimeProvider.GetServersNow ().Ticks - pEntity.timestamp) / (edge.Value.delay * TimeSpan.TicksPerSecond));

			//Check the PBonusTimeReduced:
			PlayerTimedBonusModel timeBonus = _playerData.Bonuses.GetTimedBonusWithId("BonusTimeReduced");

			// With an active BonusTimeReduced bonus, a second count is added from the later of the
			// entity timestamp and the bonus start. With 150 s elapsed, a 60 s delay and a bonus
			// that started 90 s ago, the result is 2 + 1 = 3 cycles.
			if (timeBonus != null) {
				long currentTimestamp = pEntity.timestamp;
				//Should never be true because a banner is not buildable if PBonusTimeReduced is active
				if(pEntity.timestamp < timeBonus.Timestamp){
					currentTimestamp = timeBonus.Timestamp;
				}

				numberOfCycleCompleted += (int)((TimeProvider.GetServersNow ().Ticks - currentTimestamp) / (edge.Value.delay * TimeSpan.TicksPerSecond));
			}

			// A single list is reused for every call, so the returned list, including the rewards
			// field that points to it, is overwritten by the next call. Rewards are cloned so that
			// the definition amounts are not multiplied.
			rewardsToCollect.Clear();
			for (int i = 0; i < edge.Value.rewards.Count; ++i)
			{
				CostAndReward edgecar = edge.Value.rewards[i];
				CostAndReward production = edgecar.Clone();

				production.amount *= numberOfCycleCompleted;
				// Zero amounts are dropped, so zero completed cycles yields an empty list.
				if (production.amount != 0)
				{
					rewardsToCollect.Add(production);
				}
			}
			return rewardsToCollect;
		}
		
		/// <summary>
		/// Gets the max production of a cycle action
		/// </summary>
		public float GetMaxProduction(EntityDefinitionModel pModel, EntityDefinitionNode pCurrentNode)
		{
			// -1 signals no capacity: a node that does not cycle, no time action or no rewards.
			// Otherwise only the first reward counts, for example amount 5 × productionMaxValue 20
			// = 100.
			if (!isCurrentlyCyclingEntity(pModel, pCurrentNode))
			{
				return -1;
			}
			EntityAction action = pCurrentNode.GetTimeAction(false);
			if (action == null)
			return -1;
			if (action.rewards.Count == 0)
				return -1;
			return action.rewards[0].amount * action.productionMaxValue;
		}

		public ActionResult DoActionOnEntity(PlayerEntity pEntity, string pActionId)
		{
			// Uses the server clock and the edge's own costs.
			return DoActionOnEntity(pEntity, pActionId, TimeProvider.GetServersNow().Ticks, null);
		}
		/// <summary>
		/// Performs a action on an entity. there is no verification of ownership
		/// </summary>
		/// <param name="pEntity"></param>
		/// <param name="pActionId"></param>
		public ActionResult DoActionOnEntity(PlayerEntity pEntity, string pActionId, long pTimeStamp, List<CostAndReward> pAlternativeCost)
		{
			// On failure, nothing has changed yet. On success, the order is: pay costs on the
			// server and then locally, credit rewards, move the entity, send the new state, raise
			// the update event, then run the factory unlocks and removal. An unknown action id
			// throws.
			if (pEntity == null)
			{
				return ActionResult.unknown_entity;
			}

			EntityDefinitionModel currentModel = _entityDefController.GetGameDefinition (pEntity.gameDefinitionId);
			EntityDefinitionNode currentNode =
				currentModel.FindNodeOrEntry(n => n.Id == pEntity.currentNode);
			EntityDefinitionEdge actionEdge = currentNode.Edges.Find(e => e.Value.actionId == pActionId);
			if (actionEdge == null)
			{
				//bad action id or current game model definition
				throw new BoomizGameLogicException(String.Format("Impossible to find action '{0}' in the game def '{1}' from the state '{2}'", pActionId, pEntity.gameDefinitionId, pEntity.currentNode));
			}

			if (_gameController.CheckConditions (actionEdge.Value.conditions)) {
				List<CostAndReward> costs = pAlternativeCost ?? actionEdge.Value.costs; 
				if (_playerData.HasCosts(costs))
				{
					//there are currently 3 param per call to server.. we only neeed timestamp for the recolt but leave it simple. 
					_networkController.PayCosts(costs);
					_playerData.PayCosts(costs);

					if (actionEdge.Value.rewards != null && actionEdge.Value.rewards.Count != 0)
					{
						_gameController.CreditRewardAndUpdateServer(actionEdge.Value.rewards);

						if (onEntityRecolt_Internal != null)
							onEntityRecolt_Internal (pEntity, actionEdge.Value.rewards);
					}

					//Update entity state
					EntityDefinitionNode newState = actionEdge.TargetNode;
					// The entity timestamp is reset to pTimeStamp, which restarts the cycle timing
					// in GetCurrentProduction.
					pEntity.currentNode = newState.Id;
					pEntity.timestamp = pTimeStamp;

					SpriteDefinition spriteDef = _entityDefController.GetSpriteDefinition (actionEdge.TargetNode.Value.spriteName);
					
					//Send to cloud
					_networkController.ChangeStateEntity(new CmdParamDoActionOnEntity()
					{
						mapType = (int)currentModel.mapType,
						id = pEntity.id,
						timestamp = pTimeStamp,
						newStateNodeID = newState.Id
					});
					
					if(onEntityUpdate_Internal!= null){
						onEntityUpdate_Internal(new EntityActionArgs(pEntity, pActionId, spriteDef));
					}

					// After any successful action on this definition, the factory's current city
					// level is read, AddFightEntity is called with 1 for each non-hidden fight
					// entity unlocking at that level, and the fight entity data is sent.
					if(pEntity.gameDefinitionId == "missile_factory"){
						FightEntityController cont =  	_gameController.FightEntityController;

						int missileFactoryLevel = _gameController.DataController.GetCityEntityLevel(_playerData, "missile_factory", MapType.City);
						
						List<FightEntityDefinition> missiles =
							cont.GetAllFightEntitiesUnlockingAt<FightEntityDefinition> (missileFactoryLevel);

						for(int i = 0; i < missiles.Count; ++i){
							FightEntityDefinition item = missiles[i];
							if(!item.Hidden){
								Debug.Log ("ADDING ENTITY [" + item.id + "] of type [" + item.Type +"]");
								_playerData.FightEntityData[item.Type].AddFightEntity(item.id, 1);
							}
						}

						_networkController.UpdateFightEntityData ();
					}

					// Reaching the target state "ToDelete" removes the entity without a refund,
					// after its state change has already been sent.
					if(newState.Value.stateId == "ToDelete")
					{
						RemoveEntity(pEntity, currentModel, false);
					}

					_playerData.InvokeOnVirtualCurrencyChanged();
				}
				else
				{
					return ActionResult.cannot_pay_for_action;
				}
			}
			else
			{
				return ActionResult.unfulfilled_condition;
			}

			// Scene readiness is raised only on success; the two failure results return earlier.
			InvokeMapSceneReady();
			return ActionResult.ok;
		}

		/// <summary>
		/// Validates the entity purchase.
		/// </summary>
		public void ValidateEntityPurchase(long pTimeStamp)
		{
			// Without a pending entity, only a warning is logged.
			if (PendingEntity == null) {
				CustomDebug.LogWarning("A purchase validation has been requested while no pending entity exists! skipping...");
				return;
			}

			EntityDefinitionModel currentModel = _entityDefController.GetGameDefinition (PendingEntity.gameDefinitionId);

			EntityDefinitionNode newState = currentModel.FindNodeOrEntry (n => n.Id == PendingEntity.currentNode);

			// The busy test uses the definition's entry node, not the entity's current node, which
			// can be a child node when a stateId was given at creation.
			if (currentModel.Entry.IsUpgradingAction ()) {
				CurrentBusyEntity = PendingEntity;
			}
			// The local timestamp takes the server time, while the state sent to the server
			// carries pTimeStamp.
			PendingEntity.timestamp = TimeProvider.GetServersNow ().Ticks;

			//send to cloud
			_networkController.ChangeStateEntity (new CmdParamDoActionOnEntity () {
				mapType = (int)currentModel.mapType,
				id = PendingEntity.id,
				timestamp = pTimeStamp,
				newStateNodeID = newState.Id
			});

			SpriteDefinition def = _entityDefController.GetSpriteDefinition (currentModel.Entry.Value.spriteName);
			if(onEntityUpdate_Internal!= null){
				onEntityUpdate_Internal(new EntityActionArgs(PendingEntity, "VALIDATE_ENTITY_PURCHASE", def));
			}
			InvokeMapSceneReady();
			
			//No pending after
			PendingEntity = null;
		}

		/// <summary>
		/// With a refund, each virtual currency price of the PlayFab catalog item becomes a reward,
		/// with the uint value cast to int and the code mapped through GetCodeVirtualCurToEnum. The
		/// list returned by CreditRewards is then sent to the server. The entity is removed locally
		/// before the removal is sent.
		/// </summary>
		public void RemoveEntity(PlayerEntity pEntity, EntityDefinitionModel model, bool pShouldRefund)
		{
			if(pShouldRefund)
			{
				PlayFab.ClientModels.CatalogItem catalogItem = _gameController.ShopController.GetCatalogItem(model.id);
				List<CostAndReward> reward = new List<CostAndReward>();
				foreach (KeyValuePair<string, uint> kvp in catalogItem.VirtualCurrencyPrices)
				{
					reward.Add(new CostAndReward()
					{
						amount = (int)kvp.Value,
						id = String.Empty,
						type = CostAndReward.GetCodeVirtualCurToEnum((kvp.Key))
					});
				}

				List<CostAndReward> rewards = _playerData.CreditRewards(reward);

				_networkController.CreditRewards(rewards);
			}

			//remove the entity localy, from the current list
			_playerData.RemoveCityEntity(pEntity, model.mapType);
			
			_networkController.RemoveEntity(pEntity, model.mapType);
		}
		
		public string GetCountOfEntityString(string pGameDefinitionId)
		{
			EntityDefinitionModel model = _entityDefController.GetGameDefinition (pGameDefinitionId);
			if (model == null)
			{
				return "X/X";
			}
			
			// Placed entities of this definition are counted from the list returned for
			// MapType.Count.
			int entityPlaced = _playerData.GetCityEntities(pGameDefinitionId, MapType.Count).Count;
			
			//Find townhall level (I don't know if this check that not built is needed)
			const string townHallGameDef = "townhall";
			int townHallLevel = _gameController.DataController.GetCityEntityLevel(_playerData, townHallGameDef, MapType.City);
			if (townHallLevel == -1)
			{
				return BrareLix.Lang.LocalizationManager.ToLocalized("$missing_townhall");
			}

			// Town hall level n reads entry n-1 of the per-level limits, and levels beyond the
			// list reuse the last entry. With limits [1, 2, 3], level 2 gives 2 and level 5 gives
			// 3; an empty list gives 0.
			int index = townHallLevel-1;
			int entityMaxCount = 0;
			if (index < model.numMaxPerLevel.Count) {
				entityMaxCount = model.numMaxPerLevel [index];
			} else if (model.numMaxPerLevel.Count > 0) {
				entityMaxCount = model.numMaxPerLevel.Last ();
			}
			
			// IsMaxBuilding is true only for an exact match, and the text reads, for example,
			// "2/3".
			if (entityPlaced == entityMaxCount) {
                IsMaxBuilding = true;
            } else {
                IsMaxBuilding = false;
			}
			
			return entityPlaced + "/" + entityMaxCount;
		}
		#endregion /EntityHandling

		#region utility

		/// <summary>
		/// Gets the upgrade duration for a specific upgrading entity
		/// </summary>
		/// <returns>The upgrade duration.</returns>
		/// <param name="pUpgradingEntity">P upgrading entity.</param>
		public long GetUpgradeDuration (IUpgradable pUpgradingEntity)
		{
			// The result is in ticks, with -1 when no duration is found or the target is not a
			// PlayerEntity. From the current node, an optional RECOLT edge is followed, then an
			// optional upgrade action edge, and then the delay of the "UPGRADING" edge is read; a
			// 30 s delay gives 300,000,000 ticks.
			long duration = -1;
			if (pUpgradingEntity is PlayerEntity) {
				PlayerEntity targetEntity = (pUpgradingEntity as PlayerEntity);
				EntityDefinitionNode entityNode = SingletonMonoBehaviour<MapView>.Instance.GetEntityCurrentNode (targetEntity);
				
				if (entityNode != null) {
					EntityDefinitionEdge recoltEdge = entityNode.Edges.Find(e=>e.Value.actionId == "RECOLT");
					if(recoltEdge != null){
						entityNode = recoltEdge.TargetNode;
					}
					EntityDefinitionEdge upgradeEdge = entityNode.Edges.Find (e => e.Value.actionId == pUpgradingEntity.GetUpgradeAction ());
					if (upgradeEdge != null) {
						entityNode = upgradeEdge.TargetNode; 
					}
					
					EntityDefinitionEdge upgradingEdge = entityNode.Edges.Find (e => e.Value.actionId == "UPGRADING");
					if (upgradingEdge != null)
						duration = upgradingEdge.Value.delay * TimeSpan.TicksPerSecond;
				}
			}
			return duration;
		}
		#endregion utility

		#region Dispose
		public override void Dispose ()
		{
			// The backing delegates are nulled so that subscribers are released and no further
			// events reach them.
			onEntityRecolt_Internal = null;
			onEntityUpdate_Internal = null;
			onMapSceneReady_Internal = null;
			onBoomizUpgradeFinished_Internal = null;
			onPowerUpgradeFinished_Internal = null;
			base.Dispose ();
		}
		#endregion
	}
}
