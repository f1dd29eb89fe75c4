/*
 * Resolves the power target under the first touch position before the base player creates the
 * power. Building targets use the defense-map cell, Boomiz targets use the missile there, and Area
 * needs nothing. It returns false when the selection is not a power.
 */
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
				int2 mapCoordinates = SingletonMonoBehaviour<FightView>.Instance.WorldPositionToMapCoordinates(FirstPosition, MapType.Defense);
				powerBuildingClickedOn = SingletonMonoBehaviour<FightView>.Instance.Context.GetBuildingAt(mapCoordinates);
				break;
			case PowerTargetingSystem.Boomiz:
				boomizClickedOn = SingletonMonoBehaviour<FightView>.Instance.GetMissileAt(FirstPosition);
				break;
			default:
				break;
		}

		return base.createPower(pIsTapped);
	}
}
