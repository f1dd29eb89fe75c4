/*
 * Serves the player's progression numbers: level and experience from the Levels table, rank and
 * stars from the Ranks table, and shield and EMP stats from the building defense config, all read
 * from the "gamedata" bundle once the asset bundle controller is initialized. Level and XP lookups
 * scan AllLevel in file order. Rank lookups walk AllRank, subtracting each rank's stars, and
 * several of them read the win streak of the game controller's current player rather than an
 * argument. Building levels are cached per city owner and per entity, and are filled on first
 * request from the entity definition controller's graph walk.
 */
using BrareLix.Error;
using BrareLix.Lang;
using BrareLix.Model;
using BrareLix.Tools;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrareLix.Controller
{
    #region public class DataController : InitializationControllerListener
    /// <summary>
    /// This class is the data tool for the player. xp, level, rank, etc...
    /// </summary>
    public class DataController : InitializationControllerListener
    {
        #region PUBLIC MEMBERS
        /// <summary>
        /// Rows of the Levels table in file order. The XP lookups stop at the first row whose
        /// TotalXp exceeds the XP, and GetXPOfLevel and GetAttackCost read row pLevel - 1, so the
        /// rows are expected to be sorted by TotalXp and to hold levels 1, 2, 3 and so on in
        /// sequence.
        /// </summary>
        public List<LevelDataModel> AllLevel;
        /// <summary>
        /// Rows of the Ranks table in file order. The star methods consume each rank's Stars in
        /// this order, so a star total is spread over the ranks from first to last.
        /// </summary>
        public List<RankedDataModel> AllRank;
        /// <summary>
        /// Cached sum of every rank's Stars, filled lazily by MaxRank.
        /// </summary>
        private int _maxRank;

        /// <summary>
        /// Shield and EMP stats are both read from the BuildingDefenseConfig JSON by
        /// ImportBuildingEffectData.
        /// </summary>
        public List<Stats> ShieldDataPerLevel;
        public Stats EmpData;

        #endregion
        #region PRIVATE MEMBERS
        /// <summary>
        /// Building level cache holding, for each city owner, the level computed for each of its
        /// entities. It is filled by GetCityEntityLevel and recomputed only when that method is
        /// called with pDoForceUpdate.
        /// </summary>
        private Dictionary<ICityEntitiesOwner, Dictionary<PlayerEntity, int>> _allBuildingsLevelsPerCityOwner;
        #endregion
        #region CTOR
        /// <summary>
        /// Default constructor of the class.
        /// </summary>
        public DataController(AssetBundleController pAssetBundleController)
        {
            if (pAssetBundleController == null)
            {
                throw new BrarelixCustomException("[LevelController] AssetBundleController instance is null!");
            }

            // The handler is subscribed even when the bundle is already initialized, and in that
            // case it is also called right away. Because it stays subscribed, any later OnInit
            // raise loads the three tables again and replaces AllLevel, AllRank and the defense
            // data.
            pAssetBundleController.OnInit += LoadDefinitions;
            if (pAssetBundleController.IsInitialized)
            {
                LoadDefinitions(pAssetBundleController);
            }

            _allBuildingsLevelsPerCityOwner = new Dictionary<ICityEntitiesOwner, Dictionary<PlayerEntity, int>>();
        }
        #endregion

        public int MaxRank
        {
            get
            {
                // A value of zero or less means the sum has not been computed yet, so the stars of
                // every rank are summed once; with ranks of 3, 4 and 5 stars, MaxRank is 12. If
                // the sum comes out as 0, for example with no ranks, it is recomputed on every
                // read.
                if(_maxRank <= 0)
                {
                    for(int i=0; i< AllRank.Count; ++i)
                    {
                        _maxRank += AllRank[i].Stars;
                    }
                }
                return _maxRank;
            }

            private set
            {
                _maxRank = value;
            }
        }

        private void LoadDefinitions(InitializationControllerListener pSender)
        {
            // The sender is cast to AssetBundleController so its bundles can be read.
            AssetBundleController abc = (AssetBundleController)pSender;
            TextAsset lLevelsDatas = abc.GetAssetInBundle<TextAsset>("gamedata", "Levels");
            AllLevel = CSVSerialization.Deserialize<LevelDataModel>(lLevelsDatas.text);

            lLevelsDatas = abc.GetAssetInBundle<TextAsset>("gamedata", "Ranks");
            AllRank = CSVSerialization.Deserialize<RankedDataModel>(lLevelsDatas.text);

            lLevelsDatas = abc.GetAssetInBundle<TextAsset>("gamedata", "BuildingDefenseConfig");
            // The defense config is JSON, unlike the two CSV tables above.
            ImportBuildingEffectData(lLevelsDatas.text);

            // Set only after all three assets are parsed, so code that checks IsInitialized sees
            // filled tables.
            IsInitialized = true;
        }

        private void ImportBuildingEffectData(string data)
        {
            BuildingDefenseConfigJSON importedData = new BuildingDefenseConfigJSON();
            // FromJsonOverwrite fills the fields of the fresh object from the JSON; fields missing
            // from the text keep their defaults.
            JsonUtility.FromJsonOverwrite(data, importedData);

            this.EmpData = importedData.EMPData;
            this.ShieldDataPerLevel = importedData.ShieldData;
        }

        /// <summary>
        /// Orders level rows by Level ascending: -1 when the left level is lower, 1 when it is
        /// higher, 0 when equal, which is the form List.Sort's Comparison delegate expects.
        /// </summary>
        private int _compareLevel(LevelDataModel pLeft, LevelDataModel pRight)
        {
            if (pLeft.Level < pRight.Level)
            {
                return -1;
            }
            else if (pLeft.Level > pRight.Level)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Return a message with the ammount of current and missing experience for the player
        /// </summary>
        public string InformationsExperiencePlayer(PlayerData pPlayerData)
        {
            int lPlayerLevel = GetPlayerLevel(pPlayerData);
            int lPlayerCurrentXp = GetCurrentLevelXP(pPlayerData);
            int lLevelNeedExperience = GetXPOfLevel(lPlayerLevel);
            // The remaining XP is the current level's NeededXp minus the XP already earned inside
            // that level; for example, NeededXp 150 with 20 earned gives 130. The message receives
            // level, earned XP and remaining XP as placeholders 0, 1 and 2.
            int xpNeededForNextLevel = lLevelNeedExperience - lPlayerCurrentXp;

            string informationXpMessage = string.Format(LocalizationManager.ToLocalized("$informations_experience_player"), lPlayerLevel, lPlayerCurrentXp, xpNeededForNextLevel);

            return informationXpMessage;
        }

        /// <summary>
        /// Get the level of the player.
        /// </summary>
        public int GetPlayerLevel(PlayerData pPlayerData)
        {
            if (AllLevel == null || AllLevel.Count == 0)
            {
                throw new BoomizGameLogicException("The levels data aren't initialized");
            }
            // Picks the first row whose TotalXp is strictly above the player's XP. With rows Level
            // 1/TotalXp 100 and Level 2/TotalXp 250, XP 99 gives level 1, while XP 100 and XP 120
            // give level 2. XP at or above every TotalXp falls through to the last row's level.
            LevelDataModel lIternalModel = AllLevel.FirstOrDefault((ld) => pPlayerData.PlayerStats.XP < ld.TotalXp);
            if (lIternalModel == null)
            {
                return AllLevel.LastOrDefault().Level;
            }

            return lIternalModel.Level;
        }

        public int GetLevelFrom(int pXp)
        {
            if (AllLevel == null || AllLevel.Count == 0)
            {
                throw new BoomizGameLogicException("The levels data aren't initialized");
            }
            // Uses the same rule as GetPlayerLevel, applied to a raw XP value instead of a
            // player's stats.
            LevelDataModel lIternalModel = AllLevel.FirstOrDefault((ld) => pXp < ld.TotalXp);
            if (lIternalModel == null)
            {
                return AllLevel.LastOrDefault().Level;
            }

            return lIternalModel.Level;
        }

        /// <summary>
        /// Returns the remaining xp out of the new level for the player.
        /// </summary>
        public int GetCurrentLevelXP(PlayerData pPlayerData)
        {
            if (AllLevel == null || AllLevel.Count == 0)
            {
                throw new BoomizGameLogicException("The levels data aren't initialized");
            }

            // Finds the last row whose TotalXp the XP has reached, stopping at the first row it
            // hasn't reached, and returns the XP left above that threshold. With the rows 100 and
            // 250, XP 120 gives 20, and XP 50 matches no row and returns all 50.
            LevelDataModel lCurrent = null;
            for (int i = 0; i < AllLevel.Count; i++)
            {
                LevelDataModel mTmpModel = AllLevel[i];
                if (pPlayerData.PlayerStats.XP >= mTmpModel.TotalXp)
                {
                    lCurrent = mTmpModel;
                }
                else
                {
                    break;
                }
            }

            if (lCurrent == null)
            {
                return pPlayerData.PlayerStats.XP;
            }

            return pPlayerData.PlayerStats.XP - lCurrent.TotalXp;
        }

        public int GetRankFromStars(int pStars)
        {
            // Falls back to rank 1 when no rank model comes back.
            RankedDataModel lEqualModel = GetDataRankFromStars(pStars);
            if (lEqualModel != null)
            {
                return lEqualModel.Rank;
            }

            return 1;
        }

        public RankedDataModel GetDataRankFromStars(int pStars)
        {
            for (int i = 0; i < AllRank.Count; i++)
            {
                RankedDataModel lRankModel = AllRank[i];
                // Walks the ranks, removing each rank's Stars from pStars, and stops at the rank
                // the remaining stars don't fill. A remaining count exactly equal to the rank's
                // Stars stays in that rank only while the current player's win streak is above
                // zero. With ranks of 3, 4 and 5 stars, 5 stars gives rank two with 2 left; 3
                // stars gives rank one with a streak and rank two without one.
                if ((pStars == lRankModel.Stars && Singleton<GameController>.Instance.PlayerData.PlayerStats.WIN_STREAK > 0) || pStars < lRankModel.Stars)
                {
                    return lRankModel;
                }

                pStars -= lRankModel.Stars;
            }

            // Stars beyond the total of every rank land in the last rank.
            return AllRank[AllRank.Count - 1];
        }

        public int GetStarActive(int pStars)
        {
            for (int i = 0; i < AllRank.Count; i++)
            {
                RankedDataModel lRankModel = AllRank[i];
                // Uses the same walk as GetDataRankFromStars, but returns the stars left inside
                // the rank reached, clamped at 0 so a negative input gives 0. For example, 5 stars
                // over ranks of 3, 4 and 5 gives 2.
                if ((pStars == lRankModel.Stars && Singleton<GameController>.Instance.PlayerData.PlayerStats.WIN_STREAK > 0) || pStars < lRankModel.Stars)
                {
                    return Mathf.Max(pStars, 0);
                }
                pStars -= lRankModel.Stars;
            }

            // Past the last rank, the last rank's full star count is returned.
            return AllRank[AllRank.Count - 1].Stars;
        }

        public RankedDataModel GetCurrentDataRank(int pRank)
        {
            // Values from 1 to Count are looked up by the Rank field, which gives null if no row
            // carries that number. Any other value returns the last rank.
            if (pRank <= AllRank.Count && pRank > 0)
            {
                return AllRank.Find(r => r.Rank == pRank);
            }

            return AllRank[AllRank.Count - 1];
        }

        public int GetRankOverflow(int pStars)
        {
            for (int i = 0; i < AllRank.Count; i++)
            {
                RankedDataModel lRankModel = AllRank[i];
                // Returns the stars left over after filling every rank, or 0 once they run out.
                // Unlike the rank walks, the win streak plays no part here. With ranks of 3, 4 and
                // 5, 14 stars gives 2 and 12 gives 0.
                pStars -= lRankModel.Stars;
                if (pStars <= 0)
                {
                    return 0;
                }
            }

            return pStars;
        }

        public int GetXPOfLevel(int pLevel)
        {
            if (AllLevel == null || AllLevel.Count == 0)
            {
                throw new BoomizGameLogicException("The levels data aren't initialized");
            }

            // Level 0 reads the first row, and levels above the last row's Level read the last
            // row. Any other level reads row pLevel - 1, so level 3 reads the third row.
            if (pLevel == 0)
            {
                return AllLevel[0].NeededXp;
            }
            else if (pLevel > AllLevel.Last().Level)
            {
                return AllLevel.Last().NeededXp;
            }

            return AllLevel[pLevel - 1].NeededXp;
        }

        public int GetAttackCost(int pLevel)
        {
            if (AllLevel == null || AllLevel.Count == 0)
            {
                throw new BoomizGameLogicException("The levels data aren't initialized");
            }

            // Follows the same bounds rule as GetXPOfLevel, returning the attack cost instead.
            if (pLevel == 0)
            {
                return AllLevel[0].AttackCost;
            }
            else if (pLevel > AllLevel.Last().Level)
            {
                return AllLevel.Last().AttackCost;
            }

            return AllLevel[pLevel - 1].AttackCost;
        }

        public int GetLevelOf(ICityEntitiesOwner pCityEntitiesOwner, IUpgradable pUpgradeTarget)
        {
            // City entities go through the cached level lookup, fight entities carry their level
            // directly, and anything else counts as level 0.
            if(pUpgradeTarget is PlayerEntity)
            {
                return GetCityEntityLevel(pCityEntitiesOwner, (PlayerEntity)pUpgradeTarget);
            }
            else if(pUpgradeTarget is PlayerFightEntity)
            {
                return ((PlayerFightEntity)pUpgradeTarget).FightEntity.Lvl;
            }

            return 0;
        }

        public bool CanAddCityEntity(ICityEntitiesOwner pCityEntitiesOwner, EntityDefinitionModel pBuildingDefinitionModel)
        {
            // God mode allows every addition without checking limits.
            if(PlayerData.IsGodMode)
            {
                return true;
            }

            // The cap depends on the town hall's level on the City map. Without a town hall (-1),
            // nothing can be added.
            int lTownHallLevel = GetCityEntityLevel(pCityEntitiesOwner, "townhall", MapType.City);

            if(lTownHallLevel == -1)
            {
                return false;
            }
            else if (pBuildingDefinitionModel == null || pBuildingDefinitionModel.numMaxPerLevel == null)
            {
                return false;
            }

            // Town hall level N reads cap index N - 1. A level past the end of the list uses the
            // last cap, and an empty list leaves the cap at 0, so nothing is allowed. With caps
            // [1, 2, 2] and town hall level 5, the cap is 2, and a city already holding two of
            // that entity is refused.
            int lLevelIndexToQuery = (lTownHallLevel - 1);
            int lMaxNum = 0;
            if(lLevelIndexToQuery < pBuildingDefinitionModel.numMaxPerLevel.Count)
            {
                lMaxNum = pBuildingDefinitionModel.numMaxPerLevel[lLevelIndexToQuery];
            }
            else if(pBuildingDefinitionModel.numMaxPerLevel.Count > 0)
            {
                lMaxNum = pBuildingDefinitionModel.numMaxPerLevel.Last();
            }

            // Existing entities with this definition id are counted and compared strictly against
            // the cap.
            int lNbOfEntityInCityOfType = pCityEntitiesOwner.GetCityEntities(pBuildingDefinitionModel.id).Count;

            return (lNbOfEntityInCityOfType < lMaxNum);
        }

        public int GetCityEntityLevel(ICityEntitiesOwner pCityEntitiesOwner, PlayerEntity pEntity, bool pDoForceUpdate = false)
        {
            if(pEntity == null)
            {
                return -1;
            }

            // Creates the owner's inner cache on first use.
            if(!_allBuildingsLevelsPerCityOwner.ContainsKey(pCityEntitiesOwner))
            {
                _allBuildingsLevelsPerCityOwner.Add(pCityEntitiesOwner, new Dictionary<PlayerEntity, int>());
            }

            Dictionary<PlayerEntity, int> lAllBuildingLevelsPerEntity = _allBuildingsLevelsPerCityOwner[pCityEntitiesOwner];

            bool lHasToAdd = !lAllBuildingLevelsPerEntity.ContainsKey(pEntity);
            // The level is computed from the definition graph when the entity isn't cached yet or
            // when the caller forces a refresh. Otherwise the stored value is returned, even if
            // the entity's current node has since changed.
            if (lHasToAdd || pDoForceUpdate)
            {
                int lLevel = Singleton<GameController>.Instance.EntityDefinitionController.GetEntityLevel(pEntity.gameDefinitionId, pEntity.currentNode);
                // A -1 from the definition lookup is returned without being cached, so the next
                // call tries again.
                if(lLevel == -1)
                {
                    return lLevel;
                }

                if (lHasToAdd)
                {
                    lAllBuildingLevelsPerEntity.Add(pEntity, lLevel);
                }
                else
                {
                    lAllBuildingLevelsPerEntity[pEntity] = lLevel;
                }
            }

            return lAllBuildingLevelsPerEntity[pEntity];
        }

        public int GetCityEntityLevel(ICityEntitiesOwner pCityEntitiesOwner, string pGameDefinitionID, MapType pMapToLook = MapType.Count)
        {
            PlayerEntity lEntity = null;
            // MapType.Count acts as "any map" and searches all of the owner's entities; any other
            // value limits the search to that map's entities. The first entity with a matching
            // definition id is used, and its level goes through the cached overload without
            // forcing a refresh.
            if (pMapToLook == MapType.Count)
            {
                List<PlayerEntity> lAllCityEntities = pCityEntitiesOwner.GetAllCityEntities();

                lEntity = lAllCityEntities.Find((building) => building.gameDefinitionId == pGameDefinitionID);
            }
            else
            {
                PlayerMapModel lMapToLook = pCityEntitiesOwner.GetPlayerMapModel(pMapToLook);
                lEntity = lMapToLook.entitiesOnMap.Find((e) => e.gameDefinitionId == pGameDefinitionID);
            }

            if (lEntity == null)
            {
                return -1;
            }

            return GetCityEntityLevel(pCityEntitiesOwner, lEntity);
        }
    }
    #endregion
}
