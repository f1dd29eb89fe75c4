using BrareLix.Model;
using BrareLix.Tools;
using UnityEngine;
using BrareLix.Core;
using BrareLix.Controller;

public class HumanPlayer : BoomizFightingPlayer
{
	protected override bool createPower(bool pIsTapped)
	{
		PowerDefinition powerDef = selectedDefinition as PowerDefinition;
		if (powerDef==null)
		{
			return false;
		}
		switch (powerDef.TargetingSystem)
		{
			case PowerTargetingSystem.Area:
				break;
			case PowerTargetingSystem.Building:
				Vector3 worldPosition = FirstPosition;
				int2 b = SingletonMonoBehaviour<FightView>.Instance.WorldPositionToMapCoordinates(worldPosition, MapType.Defense);
				powerBuildingClickedOn = SingletonMonoBehaviour<FightView>.Instance.Context.GetBuildingAt(b);
				break;
			case PowerTargetingSystem.Boomiz:
				Vector3 worldPosition2 = FirstPosition;
				boomizClickedOn = SingletonMonoBehaviour<FightView>.Instance.GetMissileAt(worldPosition2);
				break;
			default:
				break;
		}

		return base.createPower(pIsTapped);
	}
}
