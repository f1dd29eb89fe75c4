/*
 * Ignores damage from other missiles and passes every other hit to the base damage handling.
 */
using UnityEngine;

public class MissileViewGlutton : MissileView
{
    override public void TookDamage(BrareLix.Core.FightActor pOther)
    {
        if(pOther is MissileView) {
            return;
        }
        base.TookDamage(pOther);
    }
}
