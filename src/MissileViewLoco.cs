/*
 * A missile that ignores damage, magnets, fleeing, eating and black hats, and steers toward the
 * actor given by AssignTargetToKill. On touching that target it makes the target explode and then
 * explodes itself. It also explodes as soon as it has no target, unless _shouldExplode is already
 * set.
 */
using UnityEngine;
using BrareLix.Core;
using BrareLix.Model;
using BrareLix.Controller;

public class MissileViewLoco : MissileView
{
    override public void TookDamage(FightActor pOther)
    {}

    override public void MagnetEffect(FightActor pTarget)
    {}

    override public void Flee(BrareLix.Core.FightActor pActorToFlee)
    {}
    
    override public void Eaten(FightActor pOther)
    {}

    override public void BlackHatEffect(BrareLix.Core.FightActor pOther)
    {}

    override protected void DoInteractionOn(FightActor fightActor)
    {
		//one dies only to the target
		if(fightActor != TargetObject || (fightView.Context.State != FightState.Running && fightView.Context.State != FightState.Cinematic)) {
			return;
		}

        fightActor.Explode();

		fightView.Context.InvokeFightActorDoesActionOnFightActor(this, fightActor);
		
		Explode();
    }

    override protected void Update()
    {
        if (TargetObject == null && !_shouldExplode)
        {
            Explode();
            return;
        }
        
        base.Update ();
    }

    public void AssignTargetToKill(FightActor pTargetToKill)
    {
        TargetObject = pTargetToKill;
        trajectory = null;
    }
}
