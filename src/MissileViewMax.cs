/*
 * When it explodes during Running or Cinematic, it first spawns MaxGrenadeNumber moving grenades
 * in a ring GrenadeDistance away at GrenadeSpeed, three at 30 and 25 by default.
 */
using UnityEngine;
using BrareLix.Core;

public class MissileViewMax : MissileView
{
	public int MaxGrenade;
	public int MaxGrenadeNumber = 3;
	public float GrenadeDistance = 30;
	public float GrenadeSpeed = 25;
	public Vector2 GrenadeRotationSpeedRandomRange = new Vector2(90,180);
	
    public override void Explode()
    {
	if ((SingletonMonoBehaviour<FightView>.Instance.Context.State == BrareLix.Model.FightState.Running) || (SingletonMonoBehaviour<FightView>.Instance.Context.State == BrareLix.Model.FightState.Cinematic)) {
		MaxGrenadeParty(MaxGrenadeNumber, GrenadeDistance, GrenadeSpeed,true, GrenadeRotationSpeedRandomRange);
	}
        base.Explode();
    }
}
