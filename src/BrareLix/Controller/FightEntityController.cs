/*
 * Keeps the game's missile and power definitions in id-keyed tables, and edits the attack and
 * defense name lists held by an IFightEntitiesOwner. The constructor loads both definition sets as
 * JSON from the "gamedata" bundle, either at once or when the asset bundle controller reports
 * init. It then merges them into one combined table and sets IsInitialized. Adding or removing an
 * entity raises an event, and the constructor hooks a network sync handler to both events. Once
 * the game is ready, upgrade-finished events from the map controller apply the pending upgrade for
 * the local owner and sync again; Dispose drops these hooks and clears all event handlers.
 */
using System;
using System.Collections.Generic;
using BrareLix.Error;
using BrareLix.Model;
using UnityEngine;

namespace BrareLix.Controller
{
    public class FightEntityController : InitializationControllerListener
    {
        private IFightEntitiesOwner _localFightEntitiesOwner;
        private NetworkController _networkController;
        private MapController _mapController;  

        /// <summary>
        /// Throws BrarelixCustomException when the network controller is null.
        /// pAssetBundleController is dereferenced straight away, so it must not be null either.
        /// </summary>
        public FightEntityController(NetworkController pNetworkController, IFightEntitiesOwner pFightEntitiesOwner, AssetBundleController pAssetBundleController, EntityDefinitionController pEntityDefinitionController, MapController pMapController)
        {
            _networkController = pNetworkController;
            if (pNetworkController == null)
            {
                throw new BrarelixCustomException("[FightEntityController] NetworkController instance is null!");
            }

            _localFightEntitiesOwner = pFightEntitiesOwner;

            // The tables start empty, so a lookup made before loading finds nothing instead of
            // failing on null.
            AllMissileDefinitions = new Dictionary<string, MissileDefinition>();
            AllPowerDefinitions = new Dictionary<string, PowerDefinition>();
            AllFightEntityDefinitions = new Dictionary<string, FightEntityDefinition>();

            // Both events share one handler, so every add or remove leads to a single
            // UpdateFightEntityData call. Because these handlers sit in the internal delegates,
            // Dispose removes them along with external subscribers.
            OnFightEntityAdded += onFightEntityChangedHandleSynchronization;
            OnFightEntityRemoved += onFightEntityChangedHandleSynchronization;

            // If the bundle is not ready yet, loadDefinitions waits on OnInit and unsubscribes
            // itself there, so it runs only once either way.
            if (pAssetBundleController.IsInitialized)
            {
                loadDefinitions(pAssetBundleController);
            }
            else
            {
                pAssetBundleController.OnInit += loadDefinitions;
            }

            // The map controller is fetched only when the game reports ready, so upgrade-finished
            // events are not handled before then.
            Singleton<GameController>.Instance.OnGameReady += onGameReady;
        }

        public Dictionary<string, MissileDefinition> AllMissileDefinitions { get; private set; }

        public Dictionary<string, PowerDefinition> AllPowerDefinitions { get; private set; }

        public Dictionary<string, FightEntityDefinition> AllFightEntityDefinitions { get; private set; }

        /// <summary>
        /// Backing delegate for the custom event, kept as a field so the class can test it for
        /// null, invoke it and reset it in Dispose.
        /// </summary>
        private Action<PlayerFightEntityChangedArgs> onFightEntityAdded_Internal;

        public event Action<PlayerFightEntityChangedArgs> OnFightEntityAdded
        {
            add
            {
                onFightEntityAdded_Internal += value;
            }
            remove
            {
                onFightEntityAdded_Internal -= value;
            }
        }

        private Action<PlayerFightEntityChangedArgs> onFightEntityRemoved_Internal;

        public event Action<PlayerFightEntityChangedArgs> OnFightEntityRemoved
        {
            add
            {
                onFightEntityRemoved_Internal += value;
            }
            remove
            {
                onFightEntityRemoved_Internal -= value;
            }
        }

        /// <summary>
        /// Missile upgrades arrive through OnBoomizUpgradeFinished and power upgrades through
        /// OnPowerUpgradeFinished, each with its own handler.
        /// </summary>
        private void onGameReady()
        {
            _mapController = Singleton<GameController>.Instance.MapController;
            _mapController.OnBoomizUpgradeFinished += onBoomyUpgradeFinished;
            _mapController.OnPowerUpgradeFinished += onEntityUpgradeFinished;

        }

        /// <summary>
        /// pSender must be the AssetBundleController, or the cast throws. Both tables must be
        /// filled before setAllFightEntityDictionary merges them, which is why the merge comes
        /// last.
        /// </summary>
        private void loadDefinitions(InitializationControllerListener pSender)
        {
            AssetBundleController assetBundleController = (AssetBundleController)pSender;

            assetBundleController.OnInit -= loadDefinitions;

            MissilesConfigJSON missileDefinition = new MissilesConfigJSON();
            TextAsset missilesDefinitionFile = assetBundleController.GetAssetInBundle<TextAsset>("gamedata", "MissilesDefinition");
            // FromJsonOverwrite fills the freshly created config object in place from the asset's
            // text.
            JsonUtility.FromJsonOverwrite(missilesDefinitionFile.text, missileDefinition);
            InitMissileDefinition(missileDefinition);

            PowersConfig powerDefinition = new PowersConfig();
            // The same TextAsset variable is reused to read the powers file.
            missilesDefinitionFile = assetBundleController.GetAssetInBundle<TextAsset>("gamedata", "PowersDefinition");
            JsonUtility.FromJsonOverwrite(missilesDefinitionFile.text, powerDefinition);
            InitPowerDefinition(powerDefinition);

            setAllFightEntityDictionary();

            // Set only after all three tables are built, so anything waiting on initialization
            // sees complete data.
            IsInitialized = true;
        }
 
        /// <summary>
        /// Rebuilds the missile table from the config list; when an id repeats, the later entry
        /// wins. This method does not rebuild the combined table.
        /// </summary>
        public void InitMissileDefinition(MissilesConfigJSON pMissileDefinition)
        {
            // Clearing first drops any id that is missing from the new config.
            AllMissileDefinitions.Clear();

            for (int i = 0; i < pMissileDefinition.AllMissileDefinitions.Count; i++)
            {
                MissileDefinition def = pMissileDefinition.AllMissileDefinitions[i];
                if (AllMissileDefinitions.ContainsKey(def.id))
                {
                    AllMissileDefinitions[def.id] = def;
                }
                else
                {
                    AllMissileDefinitions.Add(def.id, def);
                }
            }
        }

        /// <summary>
        /// Same rebuild as for missiles: a repeated id keeps its last entry, and the combined table
        /// is left as it was.
        /// </summary>
        public void InitPowerDefinition(PowersConfig pPowerDefinition)
        {
            AllPowerDefinitions.Clear();

			for (int i = 0; i < pPowerDefinition.AllPowerDefinitions.Count; i++)
			{
                PowerDefinition def = pPowerDefinition.AllPowerDefinitions[i];
                if (AllPowerDefinitions.ContainsKey(def.id))
                {
                    AllPowerDefinitions[def.id] = def;
                }
                else
                {
                    AllPowerDefinitions.Add(def.id, def);
                }

			}
		}

        /// <summary>
        /// Copies missiles and then powers into one table keyed by id. An id present in both tables
        /// makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private void setAllFightEntityDictionary()
        {
            if (AllMissileDefinitions == null || AllPowerDefinitions == null)
            {
                return;
            }

            // A new instance replaces the old one, so a caller holding the previous dictionary
            // will not see the rebuilt contents.
            AllFightEntityDefinitions = new Dictionary<string, FightEntityDefinition>();

            foreach (KeyValuePair<string, MissileDefinition> keyValue in AllMissileDefinitions)
            {
                AllFightEntityDefinitions.Add(keyValue.Key, keyValue.Value);
            }

            foreach (KeyValuePair<string, PowerDefinition> keyValue in AllPowerDefinitions)
            {
                AllFightEntityDefinitions.Add(keyValue.Key, keyValue.Value);
            }
        }

        /// <summary>
        /// Returns null when the id is unknown, or when the stored definition is not of type T,
        /// because the as cast yields null.
        /// </summary>
        public T GetFightEntityDefinition<T>(string pID) where T : FightEntityDefinition
        {
            if (!AllFightEntityDefinitions.ContainsKey(pID))
            {
                return null;
            }

            T fightEntityDefinition = AllFightEntityDefinitions[pID] as T;
            return fightEntityDefinition;
        }

        /// <summary>
        /// Applies the upgrade whose id is stored in Upgrading for that type, clears the pending
        /// id, then syncs. A missing entry for the type throws KeyNotFoundException.
        /// </summary>
        private void onFightEntityFinishedUpgrade(IFightEntitiesOwner pFightEntitiesOwner, FightEntityType pFightEntityType)
        {
            PlayerFightEntitiesModel fightEntitiesData = pFightEntitiesOwner.FightEntityData[pFightEntityType];
            fightEntitiesData.UpgradeFightEntity(fightEntitiesData.Upgrading);
            fightEntitiesData.Upgrading = string.Empty;

            _networkController.UpdateFightEntityData();
        }

        /// <summary>
        /// Always upgrades the owner passed to the constructor; the name argument does not pick the
        /// entity.
        /// </summary>
        private void onBoomyUpgradeFinished(string pName)
        {
            onFightEntityFinishedUpgrade(_localFightEntitiesOwner, FightEntityType.Missile);
        }

        private void onEntityUpgradeFinished(string pName)
        {
            onFightEntityFinishedUpgrade(_localFightEntitiesOwner, FightEntityType.Power);
        }

        private void onFightEntityChangedHandleSynchronization(PlayerFightEntityChangedArgs pArgs)
        {
            _networkController.UpdateFightEntityData();
        }

        /// <summary>
        /// Returns false for FightEntityType.None, for a name already in the list, or when the list
        /// is full. The capacity comes from the owner and differs for attack and defense; for
        /// example, a limit of 3 with 3 names already present returns false. The event fires only
        /// after a successful add.
        /// </summary>
        public bool AddFightEntityToData(IFightEntitiesOwner pFightEntitiesOwner, FightEntityType pFightEntityType, string pAddedEntityName, bool pDoAddEntityToAttack)
        {
            if (pFightEntityType == FightEntityType.None)
            {
                return false;
            }

            List<string> entityNamesList = null;
            int maxEntityCount = pFightEntitiesOwner.GetFightEntityMaxCapacity(pFightEntityType, pDoAddEntityToAttack);

            if (pDoAddEntityToAttack)
            {
                entityNamesList = pFightEntitiesOwner.FightEntityData[pFightEntityType].Attacks;
            }
            else
            {
                entityNamesList = pFightEntitiesOwner.FightEntityData[pFightEntityType].Defenses;
            }

            if (entityNamesList.Contains(pAddedEntityName) || entityNamesList.Count >= maxEntityCount)
            {
                return false;
            }

            entityNamesList.Add(pAddedEntityName);

            if (onFightEntityAdded_Internal != null)
            {
                onFightEntityAdded_Internal(new PlayerFightEntityChangedArgs()
                {
                    IsInAttack = pDoAddEntityToAttack,
                    FightEntityType = pFightEntityType,
                });
            }

            return true;
        }

        /// <summary>
        /// Returns false when the index is at or past the end of the list. A negative index passes
        /// this check, and RemoveAt then throws ArgumentOutOfRangeException. The event fires only
        /// after a removal.
        /// </summary>
        public bool RemoveFightEntityFromDataAt(IFightEntitiesOwner pFightEntitiesOwner, FightEntityType pFightEntityType, int pIndex, bool pDoRemoveEntityFromAttack)
        {
            List<string> attackNames = pDoRemoveEntityFromAttack == true ? pFightEntitiesOwner.FightEntityData[pFightEntityType].Attacks : pFightEntitiesOwner.FightEntityData[pFightEntityType].Defenses;

            if (attackNames == null || attackNames.Count <= pIndex)
            {
                return false;
            }

            attackNames.RemoveAt(pIndex);

            if (onFightEntityRemoved_Internal != null)
            {
                onFightEntityRemoved_Internal(new PlayerFightEntityChangedArgs()
                {
                    IsInAttack = pDoRemoveEntityFromAttack,
                    FightEntityType = pFightEntityType,
                });
            }

            return true;
        }

        /// <summary>
        /// Levels are 1-based and the upgrade list is 0-based, so level 2 reads
        /// AllLevelUpgradeData[1]. Level 0 or a level past the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public UpgradeData GetFightEntityUpgradeDataForCurrentLevel(IFightEntitiesOwner pFightEntitiesOwner, FightEntityDefinition pFightEntityDefinition)
        {
            if (pFightEntityDefinition == null)
            {
                return null;
            }

            int fightEntityLevel = pFightEntitiesOwner.FightEntityData[pFightEntityDefinition.Type].GetFightEntityUpgradeLvl(pFightEntityDefinition.id);
            return pFightEntityDefinition.AllLevelUpgradeData[fightEntityLevel - 1];
        }

        /// <summary>
        /// Matches only definitions unlocked by the missile factory whose level Amount equals
        /// pFactoryLevel exactly. For example, an Amount of 3 is listed for level 3 but not for
        /// level 4, giving what becomes newly available at that level. Definitions that are not of
        /// type T are skipped.
        /// </summary>
        public List<T> GetAllFightEntitiesUnlockingAt<T>(int pFactoryLevel) where T : FightEntityDefinition
        {
            List<T> fightEntitiesList = new List<T>();
            foreach (FightEntityDefinition fightEntityDefinition in AllFightEntityDefinitions.Values)
            {                
                if (fightEntityDefinition.UnlockCondition.Type == ConditionType.MissileFactoryAtLevelOrMore
                    && fightEntityDefinition.UnlockCondition.Amount == pFactoryLevel)
                {
                    T castedFightEntityDef = fightEntityDefinition as T;
                    if (castedFightEntityDef != null)
                    {
                        fightEntitiesList.Add(castedFightEntityDef);
                    }
                }
            }
            return fightEntitiesList;
        }

        public PlayerMissile GetPlayerMissile(IFightEntitiesOwner pFightEntitiesOwner, string pFightEntityName)
        {
            return GetPlayerFightEntity<PlayerMissile>(pFightEntitiesOwner, FightEntityType.Missile, pFightEntityName);
        }

        public PlayerPower GetPlayerPower(IFightEntitiesOwner pFightEntitiesOwner, string pFightEntityName)
        {
            return GetPlayerFightEntity<PlayerPower>(pFightEntitiesOwner, FightEntityType.Power, pFightEntityName);
        }

        /// <summary>
        /// Returns null for a null or empty name. Otherwise it wraps the owner's stored info
        /// together with its definition in a new T.
        /// </summary>
        public T GetPlayerFightEntity<T>(IFightEntitiesOwner pFightEntitiesOwner, FightEntityType pFightEntityType, string pFightEntityName) where T : PlayerFightEntity, new()
        {
            if (string.IsNullOrEmpty(pFightEntityName))
            {
                return null;
            }

            FightEntityInfo fightEntityInfo = pFightEntitiesOwner.FightEntityData[pFightEntityType].Infos.Find((i) => { return i.Id == pFightEntityName; });

            // An entity with no stored info gets a fresh level-1 record, which is not added to the
            // owner's data.
            if (fightEntityInfo == null)
            {
                fightEntityInfo = new FightEntityInfo() { Id = pFightEntityName, Lvl = 1 };
            }

            T pPlayerFightEntity = new T()
            {
                FightEntity = fightEntityInfo,
                Definition = GetFightEntityDefinition<FightEntityDefinition>(fightEntityInfo.Id)
            };

            return pPlayerFightEntity;
        }

        /// <summary>
        /// Returns the duration in ticks, and -1 when the entity is neither a PlayerMissile nor a
        /// PlayerPower. The player data is used as the owner, so the current level is read from it.
        /// For example, UpgradeTimeSec of 60 gives 60 × 10,000,000 = 600,000,000 ticks.
        /// </summary>
        public long GetUpgradeDuration(PlayerData pPlayerData, IUpgradable pUpgradingEntity)
		{
            PlayerFightEntity playerFightEntity = pUpgradingEntity as PlayerFightEntity;

            if (playerFightEntity == null)
			{
                return -1;
			}

            long upgradeDuration = -1;
            if (playerFightEntity is PlayerMissile)
			{
                UpgradeData upgradeData = GetFightEntityUpgradeDataForCurrentLevel(pPlayerData, playerFightEntity.Definition);
                upgradeDuration = upgradeData.UpgradeTimeSec * TimeSpan.TicksPerSecond;
			}
			else if (playerFightEntity is PlayerPower)
			{
                UpgradeData upgradeData = GetFightEntityUpgradeDataForCurrentLevel(pPlayerData, playerFightEntity.Definition);
                upgradeDuration = upgradeData.UpgradeTimeSec * TimeSpan.TicksPerSecond;
			}

            return upgradeDuration;
		}
        /// <summary>
        /// Map events are unsubscribed only if onGameReady has run and the map controller is
        /// initialized. Nulling the internal delegates also removes the sync handlers added in the
        /// constructor.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_mapController != null && _mapController.IsInitialized == true)
            {
                _mapController.OnBoomizUpgradeFinished -= onBoomyUpgradeFinished;
                _mapController.OnPowerUpgradeFinished -= onEntityUpgradeFinished;
            }
            Singleton<GameController>.Instance.OnGameReady -= onGameReady;
            onFightEntityAdded_Internal = null;
            onFightEntityRemoved_Internal = null;
        }
    }
}
