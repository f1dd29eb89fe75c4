/*
 * Bundles a target entity and an action id with an optional next sprite definition and an optional
 * reward list. The shorter constructors chain to the full one and pass null for whichever of those
 * two they omit. Because it is a struct, a default instance has all four fields null.
 */
using System;
using System.Collections.Generic;

namespace BrareLix.Model
{

	[Serializable]
public struct EntityActionArgs
{
	public PlayerEntity TargetEntity;
	public string ActionId;
	public SpriteDefinition NextSpriteDef;
	public List<CostAndReward> Rewards;

	public EntityActionArgs(PlayerEntity pTargetEntity, string pActionId, SpriteDefinition pNextSpriteDef, List<CostAndReward> pRewards)
	{
		TargetEntity = pTargetEntity;
		ActionId = pActionId;
		NextSpriteDef = pNextSpriteDef;
		Rewards = pRewards;
	}

	public EntityActionArgs(PlayerEntity pTargetEntity, string pActionId, SpriteDefinition pNextSpriteDef)
		: this(pTargetEntity, pActionId, pNextSpriteDef, null)
	{
	}

	public EntityActionArgs(PlayerEntity pTargetEntity, string pActionId, List<CostAndReward> pRewards)
		: this(pTargetEntity, pActionId, null, pRewards)
	{
	}

	public EntityActionArgs(PlayerEntity pTargetEntity, string pActionId)
		: this(pTargetEntity, pActionId, null, null)
	{
	}
}
}
