/*
 * Loads the game's entity definitions from the "gamedata" bundle and serves them by id, together
 * with sprite and bonus definitions. Loading runs once the asset bundle controller is initialized.
 * Definition graphs load first, then per-town-hall-level caps from a CSV that only fills entries
 * already loaded, then sprites and bonuses. A separate buyable set is built from catalog items and
 * used to find buildings whose cap changes at a given town hall level. GetEntityLevel walks an
 * entity's definition graph from its entry node to turn its current node into a level number.
 */
using BrareLix.Error;
using BrareLix.Model;
using BrareLix.Tools;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrareLix.Controller
{
    #region public class EntityDefinitionController
    public class EntityDefinitionController : InitializationControllerListener
    {
        #region PRIVATE MEMBERS
        /// <summary>
        /// Definitions by graph id, each with a numMaxPerLevel caps list that InitNumMaxValues
        /// appends to.
        /// </summary>
        private Dictionary<string, EntityDefinitionModel> _buildingDefinition;
        /// <summary>
        /// Subset of definitions whose ids match catalog items. It is created only by
        /// SetBuyableBuildingDefinition, and GetAllBuildingUnlockingAt reads it.
        /// </summary>
        private Dictionary<string, EntityDefinitionModel> _buyableBuildingDefinitions;
        private Dictionary<string, SpriteDefinition> _spriteDefinitions;
        private Dictionary<string, BonusDefinition> _bonusDefinitions;
        #endregion
        #region CTOR
        /// <summary>
        /// Default constructor of the class.
        /// </summary>
        public EntityDefinitionController(AssetBundleController pAssetBundleController)
        {
            if(pAssetBundleController == null)
            {
                throw new BrarelixCustomException("[EntityDefinitionController] AssetBundleController instance is null!");
            }

            _buildingDefinition = new Dictionary<string, EntityDefinitionModel>();
            _spriteDefinitions = new Dictionary<string, SpriteDefinition>();
            _bonusDefinitions = new Dictionary<string, BonusDefinition>();

            // Loads right away if the bundles are ready, otherwise waits for OnInit.
            // loadDefinitions unsubscribes itself, so a later OnInit raise doesn't load again.
            if (pAssetBundleController.IsInitialized)
            {
                loadDefinitions(pAssetBundleController);
            }
            else
            {
                pAssetBundleController.OnInit += loadDefinitions;
            }
        }
        #endregion

        private void loadDefinitions(InitializationControllerListener pSender)
        {
            AssetBundleController abc = (AssetBundleController)pSender;
            abc.OnInit -= loadDefinitions;

            TextAsset lGameDefintionAsset = abc.GetAssetInBundle<TextAsset>("gamedata", "GameDefinition");
            EntityDefinition lEntityDef = ScriptableObject.CreateInstance<EntityDefinition>();
            // JsonUtility's FromJson cannot create ScriptableObject instances, so an instance is
            // created first and then filled with FromJsonOverwrite.
            JsonUtility.FromJsonOverwrite(lGameDefintionAsset.text, lEntityDef);
            InitGameDefinitions(lEntityDef);

            TextAsset lBuildingData = abc.GetAssetInBundle<TextAsset>("gamedata", "Buildings_NbMax");
            // The caps CSV must be read after InitGameDefinitions. Its rows are applied only to
            // ids already in _buildingDefinition, and InitGameDefinitions gives each entry the
            // empty list those rows are appended to.
            InitNumMaxValues(lBuildingData.text.Split(new char[] { '\n' }));

            SpriteDefinitionDescriptor lSpriteAsset = new SpriteDefinitionDescriptor();
            lGameDefintionAsset = abc.GetAssetInBundle<TextAsset>("gamedata", "SpriteDefinition");
            JsonUtility.FromJsonOverwrite(lGameDefintionAsset.text, lSpriteAsset);
            InitSpriteDefinitions(lSpriteAsset);

            TextAsset lBonusAsset = abc.GetAssetInBundle<TextAsset>("gamedata", "Bonuses");
            List<BonusDefinition> lListBonuses = CSVSerialization.Deserialize<BonusDefinition>(lBonusAsset.text);
            InitBonusDefinition(lListBonuses);

            IsInitialized = true;
        }

        private void InitNumMaxValues(string[] pNumMaxBuildingCSVs)
        {
            // Row 0 is a header and is skipped. Each row is an id followed by one cap per town
            // hall level, so "idA,1,2,2" appends 1, 2 and 2 to that definition's list. Rows with
            // unknown ids are ignored, and a value int.Parse can't read throws.
            for (int i = 1; i < pNumMaxBuildingCSVs.Length; ++i)
            {
                string[] lLevelsStr = pNumMaxBuildingCSVs[i].Split(',');

                if (_buildingDefinition.ContainsKey(lLevelsStr[0]))
                {
                    List<int> lLevelsInt = _buildingDefinition[lLevelsStr[0]].numMaxPerLevel;

                    for (int j = 1; j < lLevelsStr.Length; j++)
                    {
                        lLevelsInt.Add(int.Parse(lLevelsStr[j]));
                    }
                }
            }
        }

        public void InitGameDefinitions(EntityDefinition pGameDefDescriptor)
        {
            // Clearing first means each call rebuilds the table from the descriptor.
            _buildingDefinition.Clear();

            for(int i = 0; i < pGameDefDescriptor.serializedGraphs.Count; i++)
            {
                EntityDefinitionSerializer lGraph = pGameDefDescriptor.serializedGraphs[i];
                // Each graph is handled in its own try block, so a failing graph is logged and
                // left out while the rest still load.
                try
                {
                    EntityDefinitionModel lModel = lGraph.GetCurrentGraph();
                    lModel.id = lGraph.GraphID;
                    lModel.mapType = lGraph.mapType;
					lModel.sizeOnMap = lGraph.sizeOnMap;
                    lModel.BuildingPositionAtk = lGraph.BuildingPositionAtk;
                    lModel.BuildingPositionDef = lGraph.BuildingPositionDef;
                    lModel.BuildingScale = lGraph.BuildingScale;
                    lModel.IsMovable = lGraph.IsMovable;
                    lModel.thumbnailNomenclature = lGraph.thumbnailNomenclature;
                    lModel.enterWindow = lGraph.enterWindow;

                    // List has to be defined. Definition doens't contains it.
                    lModel.numMaxPerLevel = new List<int>();

                    if (_buildingDefinition.ContainsKey(lGraph.GraphID))
                    {
                        _buildingDefinition[lGraph.GraphID] = lGraph.GetCurrentGraph();
                    }
                    else
                    {
                        _buildingDefinition.Add(lGraph.GraphID, lModel);
                    }
                }
                catch (System.Exception e)
                {
                    CustomDebug.LogError(lGraph.GraphID + "throw an exeption. Fix it ( e: " + e.Message + " ).");
                }
            }
        }

        public EntityDefinitionModel GetGameDefinition(string pId)
        {
            // Returns null for an unknown id.
            if (_buildingDefinition.ContainsKey(pId))
            {
                return _buildingDefinition[pId];
            }

            return null;
        }

        public void InitSpriteDefinitions(SpriteDefinitionDescriptor pSpriteDefinitionDescriptor)
        {
            _spriteDefinitions.Clear();

            for (int i = 0; i < pSpriteDefinitionDescriptor.allSprite.Count; i++)
            {
                SpriteDefinition lSpriteDef = pSpriteDefinitionDescriptor.allSprite[i];

                // A repeated spriteId keeps the last definition in the list.
                if (_spriteDefinitions.ContainsKey(lSpriteDef.spriteId))
                {
                    _spriteDefinitions[lSpriteDef.spriteId] = lSpriteDef;
                }
                else
                {
                    _spriteDefinitions.Add(lSpriteDef.spriteId, lSpriteDef);
                }
            }
        }

        public SpriteDefinition GetSpriteDefinition(string pId)
        {
            if (_spriteDefinitions.ContainsKey(pId))
            {
                return _spriteDefinitions[pId];
            }

            return null;
        }

        public void SetBuyableBuildingDefinition(List<PlayFab.ClientModels.CatalogItem> pItems)
        {
            // Rebuilt from scratch on every call. Catalog items whose ItemId has no game
            // definition are skipped, and a repeated ItemId makes Dictionary.Add throw.
            _buyableBuildingDefinitions = new Dictionary<string, EntityDefinitionModel>(pItems.Count);

            for (int i = 0; i < pItems.Count; i++)
            {
                PlayFab.ClientModels.CatalogItem lItem = pItems[i];
                EntityDefinitionModel lBDef = GetGameDefinition(lItem.ItemId);
                if (lBDef == null)
                {
                    continue;
                }

                _buyableBuildingDefinitions.Add(lItem.ItemId, lBDef);
            }
        }

        internal List<EntityDefinitionModel> GetAllBuildingUnlockingAt(int pTownHallLvl)
        {
            List<EntityDefinitionModel> lBDef = new List<EntityDefinitionModel>();

            foreach (var item in _buyableBuildingDefinitions.Values)
            {
                // A building counts as unlocking at town hall level L when its cap at index L - 2
                // (the previous level) differs from its cap at index L - 1. With caps [0, 1, 1],
                // level 2 includes it (0 to 1) and level 3 doesn't. Level 1 and levels past the
                // list never include anything.
                if (pTownHallLvl > 1 &&
                    (pTownHallLvl - 1) < item.numMaxPerLevel.Count &&
                    item.numMaxPerLevel[pTownHallLvl - 2] != item.numMaxPerLevel[(pTownHallLvl - 1)]
                    )
                {
                    lBDef.Add(item);
                }
            }

            return lBDef;
        }

        public void InitBonusDefinition(List<BonusDefinition> pBonuses)
        {
            _bonusDefinitions.Clear();
            for (int i = 0; i < pBonuses.Count; ++i)
            {
                // Indexer assignment is used, so a repeated id keeps the last bonus row.
                _bonusDefinitions[pBonuses[i].id] = pBonuses[i];
            }
        }

        public BonusDefinition GetBonusDefinition(string pID)
        {
            if (_bonusDefinitions.ContainsKey(pID))
            {
                return _bonusDefinitions[pID];
            }

            return null;
        }

        public int GetEntityLevel(string pGameDefinitionID, string pCurrentNode)
        {
            if(string.IsNullOrEmpty(pGameDefinitionID))
            {
                return -1;
            }

            // The definition is fetched through the game controller's EntityDefinitionController
            // instance rather than through this one.
            EntityDefinitionModel lGraphModel = Singleton<GameController>.Instance.EntityDefinitionController.GetGameDefinition(pGameDefinitionID);
            if (lGraphModel == null)
            {
                return -1;
            }

            // Walks the graph from Entry until it reaches the target node, counting one level for
            // each processed node that has an UPGRADE edge.
            HashSet<EntityDefinitionNode> lVisited = new HashSet<EntityDefinitionNode>();
            List<EntityDefinitionNode> lQueue = new List<EntityDefinitionNode>();

            lQueue.Add(lGraphModel.Entry);
            int lEntityLevel = 0;
            // An empty current node means the entity sits on its entry node.
            string lTargetId = string.IsNullOrEmpty(pCurrentNode) ? lGraphModel.Entry.Id : pCurrentNode;
            while (lQueue.Count != 0)
            {
                EntityDefinitionNode lNode = lQueue.First();
                EntityDefinitionEdge lTwoUpgrade = lNode.Edges.Find((e) => e.Value.actionId == "UPGRADE");
                if (lTwoUpgrade != null)
                {
                    lEntityLevel++;
                }

                // A node without an UPGRADE edge that reports itself as the last upgrade adds the
                // final level and ends the walk, even if the target has not been reached.
                if (lTwoUpgrade == null && lNode.IsLastUpgrade(false))
                {
                    lEntityLevel++;
                    break;
                }

                // Reaching the target stops the walk after its own level has been counted, so an
                // entry node with an UPGRADE edge is level 1.
                if(lNode.Id == lTargetId)
                {
                    break;
                }

                lQueue.Remove(lNode);
                lVisited.Add(lNode);

                if (lNode.Edges != null)
                {
                    for (int i = 0; i < lNode.Edges.Count; i++)
                    {
                        EntityDefinitionEdge lEdge = lNode.Edges[i];
                        if (lEdge == null || lEdge.TargetNode == null || lVisited.Contains(lEdge.TargetNode))
                        {
                            continue;
                        }

                        // Non-upgrade targets go to the front of the queue and upgrade targets to
                        // the back, so branches at the current level are explored before the walk
                        // moves up to the next level.
                        if (lEdge.Value.actionId == "UPGRADE")
                        {
                            lQueue.Add(lEdge.TargetNode);
                        }
                        else
                        {
                            lQueue.Insert(0, lEdge.TargetNode);
                        }
                    }
                }
            }

            // For example, take entry A --UPGRADE--> B --UPGRADE--> C, where C's
            // IsLastUpgrade(false) is true: current node B gives 2 (A and B counted), and C gives
            // 3. If the target is never reached, the number of upgrade nodes processed is
            // returned.
            return lEntityLevel;
        }
    }
    #endregion
}
