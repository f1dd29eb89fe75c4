/*
 * Explodes like the base missile. Then, when this client is master and the fight is Running or
 * Cinematic, it spawns a missile effect from this object and sets that effect's lifetime stat to
 * BlackHoleLifeTime, 4 by default.
 */
using UnityEngine;
using BrareLix.Model;
using BrareLix.Core;
using BrareLix.Controller;

public class MissileViewBlackHole : MissileView
{
    public float BlackHoleLifeTime = 4;

    public override void Explode()
    {   
        if(fightView.Context.State != FightState.Running && fightView.Context.State != FightState.Cinematic)
        {
            return;
        }

        base.Explode();

        if(fightView.Context.IsMasterOfGame())
        {
            GameObject go = fightView.Context.InstantiateMissileEffect(this.gameObject, Owner);
            MissileEffect me = go.GetComponent<MissileEffect>();

            if (me != null)
            {
                me.SetBaseStat(StatType.lifeTime.ToString(), BlackHoleLifeTime);
            }
        }
    }
}
