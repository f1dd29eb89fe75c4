using System;
using UnityEngine;
using System.Collections.Generic;
using Willow.Unity;
using BrareLix.Model;

namespace BrareLix.Model
{
	[System.Serializable]
	public class EntityDefinitionSerializer : GraphSerializer<EntityDefinitionModel,EntityDefinitionNode,EntityState,EntityDefinitionEdge,EntityAction>
	{
		public MapType mapType;
		public string enterWindow;
		public int sizeOnMap = 3;
		public Vector2 BuildingScale = new Vector2(1.1f, 1.1f);
		public Vector2 BuildingPositionAtk = new Vector2(0.0f, 2.5f);
		public Vector2 BuildingPositionDef = new Vector2(0.0f, 2.5f);
		public bool IsMovable = true;
		public string thumbnailNomenclature = string.Empty;
	}
	
	public class EntityDefinitionModel : Willow.Model.Graph<EntityDefinitionNode,EntityState,EntityDefinitionEdge,EntityAction>
	{
		
		public string id { get; set; }

		public List<int> numMaxPerLevel { get; set; }
		public MapType mapType;
		public string enterWindow;
		public int sizeOnMap = 3;
		public Vector2 BuildingScale = new Vector2(1.1f, 1.1f);
		public Vector2 BuildingPositionAtk = new Vector2(0.0f, 2.5f);
		public Vector2 BuildingPositionDef = new Vector2(0.0f, 2.5f);
		public bool IsMovable = true;
		public string thumbnailNomenclature = string.Empty;
		/// <summary>
		/// Finds the node or entry.
		/// Encapsulates Willow logic
		/// </summary>
		/// <returns>first node found in graph, else Entry node</returns>
		/// <param name="pPredicate">P predicate.</param>
		public EntityDefinitionNode FindNodeOrEntry(Predicate<EntityDefinitionNode> pPredicate)
		{
			EntityDefinitionNode node = FindNode (pPredicate);
			if (node == null) {
				return this.Entry;
			} 
			return node;

		}

	}

	
	public class EntityDefinitionNode : Willow.Model.Node<EntityDefinitionNode,EntityState,EntityDefinitionEdge,EntityAction>
	{
		
		private bool isLastUpgradeSet = false;
		private bool isLastUpgrade = false;
		
		public bool IsLastUpgrade(bool forceUpdate = false)
		{
			if (!isLastUpgradeSet || forceUpdate) 
			{
				//Find if the Node has outgoing edge with an UPGRADE action
				if (Edges.Find (e => e.Value.actionId == "UPGRADE") != null) 
				{
					//If it does, we're not at an end node
					isLastUpgrade = false;
				} else {
					//if we know we're not inserting loops, let's assume that an outgoing path may lead to an UPGRADE action
					EntityDefinitionNode outgoingNede = FindNodeInChildren (n => n.Edges.Find (e => e.Value.actionId == "UPGRADE") != null);

					isLastUpgrade = outgoingNede == null;
				}
				

				isLastUpgradeSet = true;
			}
			return isLastUpgrade;
		}
		
		private bool isTimeActionSet = false;
		private bool isTimeAction = false;
		
		/// <summary>
		/// Returns if the outgoing transition is a time action. Returns false if there are 2 transitions either way.
		/// </summary>
		/// <param name="forceUpdate">If set to <c>true</c> forces update.</param>
		public bool IsTimeAction(bool forceUpdate = false)
		{
			if (!isTimeActionSet || forceUpdate) 
			{
				isTimeAction = false;
				if (Edges.Count == 1) 
				{
					EntityDefinitionEdge singular = Edges [0];
					isTimeAction = singular.Value.actionType == ActionType.DynamicTime || singular.Value.actionType == ActionType.FixedTime;
				} else { //Not handling option due to outgoing Cycle action
					List<EntityDefinitionEdge> moreThanOne = Edges.FindAll (e => 
                                                                   e.Value.actionType == ActionType.Cycle);
					isTimeAction = moreThanOne.Count == 1;
				}
				
				isTimeActionSet = true;
			}
			
			return isTimeAction;
		}
		
		private bool isFixedTimeActionSet = false;
		private bool isFixedTimeAction = false;
		
		public bool IsFixedTimeAction(bool forceUpdate = false)
		{
			if (!isFixedTimeActionSet || forceUpdate) 
			{
				isFixedTimeAction = false;

				if (Edges.Count == 1) 
				{
					EntityDefinitionEdge singular = Edges [0];
					isFixedTimeAction = singular.Value.actionType == ActionType.FixedTime;
				} 
				
				isFixedTimeActionSet = true;
			}
			
			return isFixedTimeAction;
		}
		
		private bool isEntityActionSet;
		
		private EntityAction EntityAction;
		
		/// <summary>
		/// Returns the first outgoing time action, or null if there is none.
		/// </summary>
		/// <param name="forceUpdate">If set to <c>true</c> forces update.</param>
		public EntityAction GetTimeAction(bool forceUpdate = false)
		{
			if (!isEntityActionSet || forceUpdate) 
			{
				EntityDefinitionEdge timeEdge = Edges.Find (e => 
				                                           e.Value.actionType == ActionType.Cycle ||
				                                           e.Value.actionType == ActionType.DynamicTime ||
				                                           e.Value.actionType == ActionType.FixedTime);
				EntityAction = timeEdge != null ? timeEdge.Value : null;

				isEntityActionSet = true;
			}
			
			return EntityAction;
		}
		
		public bool HasCycleAction()
		{
			return Edges.Find (e => e.Value.actionType == ActionType.Cycle) != null;
		}
		
		public bool IsUpgradingAction()
		{
			if (!IsTimeAction ()) 
			{
				return false;
			}
			
			EntityAction action = GetTimeAction ();
			return action.actionId == "UPGRADING";
		}
	}
	
	
	public class EntityDefinitionEdge : Willow.Model.Edge<EntityDefinitionNode,EntityState,EntityDefinitionEdge,EntityAction>
	{

	}
	
	
	[System.Serializable]
	public class SpriteDefinition 
	{
		public string spriteId;
		public string spriteSheetName;
		[Int2Atribute("animation grid (col. x row)")] public int2 animationGrid;
		[Int2Atribute("dead zone (px)")] public int2 deadZone;
		public int frameNumber;
		public float animationSpeed;

	}
	
	[System.Serializable]
	public class EntityState
	{
		public const string TO_DELETE_STATE_ID = "ToDelete";
		
		public string stateId;
		[SpriteSelection] public string spriteName;
		[SpriteSelection(labelName = "Fight Sprite Atk")] public string fightSpriteNameAtk;
		[SpriteSelection(labelName = "Fight Sprite Def")] public string fightSpriteNameDef;
		[SpriteSelection(labelName = "Destroyed Sprite")] public string destroyedSpriteName;
		public string customWindow;
		public List<CostAndReward> globalStockMax;
		public Stats buildingStats;

		public int numberOfMissileMax;

	}
}
