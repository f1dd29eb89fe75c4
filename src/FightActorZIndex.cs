/*
 * Orders fight visuals by number, from Background 0 up to BuildingEffect_Front 10.
 */
using UnityEngine;
using BrareLix.Model;

/// <summary>
/// Buildings take 3 when the local player attacks and 7 when defending, either side of Missile 6.
/// </summary>
public enum FightActorZIndex
{    
	Background              = 0,
    DefenseLineGround       = 1,
    BuildingSocle           = 2,
    Building_LocalIsAttacking = 3,
	MissileEffect_Back      = 4,
	Trail                   = 5,
	Missile                 = 6,
    Building_LocalIsDefending = 7,
    Explosion               = 8,
	MissileEffect_Front     = 9,
    BuildingEffect_Front    = 10
}
