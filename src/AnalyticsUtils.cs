/*
 * Builds analytics data from game state. SendHCUsedEvent reports the hard-currency share of a cost
 * list as an "hc_used" event, and GetEntitySelectedAnalyticsID turns whatever KaboomScene.Context
 * holds into an ID string. The constants are the IDs it returns plus other shared ID strings.
 */
using UnityEngine;
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Model;

public class AnalyticsUtils 
{
	public const string INSTANT_UPGRADE = "instant_upgrade";
	public const string ACCEL_TIME = "accelerate_time";
	public const string CONVERT_RESOURCES = "convert_resources";
	public const string MODEL_MISSILE_ID = "missile";
	public const string MODEL_POWER_ID = "power";
	public const string UNKNOWN_ENTITY = "unknown_entity";
	public const string CUT_ENTITY = "cut_entity";

	/// <summary>
	/// Fires the HC used event.
	/// </summary>
	/// <param name="pCosts">P costs.</param>
	/// <param name="pParams">Array of parameters name</param>
	public static void SendHCUsedEvent(List<CostAndReward> pCosts, params string[] pParams)
	{
		// No event is sent while the player is in the tutorial.
		if(GameController.Instance.PlayerData.IsInTuto == true)
			return;

		IAnalyticsController analyticsController = GameController.Instance.AnalyticsController;
		// Only the first hard-currency entry is reported, and a list with none sends nothing.
		CostAndReward costAndRewards = pCosts.Find((c)=>c.type == CostAndRewardType.HardCurrency);
		if(costAndRewards != null)
		{
			analyticsController.TrackCustomEvent("hc_used", "amount", costAndRewards.amount, pParams);
		}
	}

	public static string GetEntitySelectedAnalyticsID()
	{
		// Handle buildings
		if(KaboomScene.Context != null && KaboomScene.Context is PlayerEntity)
		{
			PlayerEntity entity = (PlayerEntity) KaboomScene.Context;
			EntityDefinitionModel playerPowerDef = GameController.Instance.EntityDefinitionController.GetGameDefinition(entity.gameDefinitionId);
			EntityDefinitionNode currNode = playerPowerDef.FindNodeOrEntry((n)=>n.Id==entity.currentNode);

			EntityDefinitionEdge upgradeAction = null;
			// Only the first edge of the entity's current node decides the ID.
			if(currNode.Edges != null && currNode.Edges.Count > 0)
			{
				upgradeAction = currNode.Edges[0];
			}

			// An entity whose current node has no edges is reported as CUT_ENTITY.
			if(upgradeAction == null) // IS IN CUT !
				return CUT_ENTITY;

			switch(upgradeAction.Value.actionId)
			{
			case "UPGRADE_BOOMY":
			case "UPGRADING_BOOMY":
				return MODEL_MISSILE_ID;
		
			case "UPGRADE_POWER":
			case "UPGRADING_POWER":
				return MODEL_POWER_ID;
		
			// These three actions report the context's own GetId value instead of a shared model
			// ID.
			case "UPGRADE":
			case "UPGRADING":
			case "RECOLT":
				return KaboomScene.Context.GetId();
			// Any other action leaves the building branch and ends at UNKNOWN_ENTITY.
			default:
				break;
			}
		}
		// Handle power and missile
		else if(KaboomScene.Context != null && KaboomScene.Context is PlayerMissile)
		{
			return MODEL_MISSILE_ID;
		}
		else if(KaboomScene.Context != null  && KaboomScene.Context is PlayerPower)
		{
			return MODEL_POWER_ID;
		}
		
		return UNKNOWN_ENTITY;
	}
}
