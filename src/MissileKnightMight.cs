/*
 * The knight's strike ("KnightMight" prefab), spawned on a knight missile when its sword effect is
 * tapped. SetKnightMight (called directly offline, over Photon in a room) attaches it to its missile,
 * sets its owner and takes its stats from the knight missile's hit data at the given level; it then
 * damages the enemy missiles it touches, and takes no damage itself.
 */
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using UnityEngine;

public class MissileKnightMight : FightActor
{
    [PunRPC]
    public void SetKnightMight(string pMissileId, int pLevel, bool pOwnerIsDefending, int pParentViewId = 0)
    {
        if (pParentViewId != 0)
        {
            PhotonView parent = PhotonView.Find(pParentViewId);
            if (parent != null)
            {
                transform.SetParent(parent.transform);
                transform.position = parent.transform.position;
                transform.rotation = parent.transform.rotation;
            }
        }

        if (Owner == null)
        {
            setOwner(pOwnerIsDefending);
        }

        MissileDefinition missileDef = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(pMissileId);
        int index = Mathf.Clamp(pLevel - 1, 0, missileDef.ExplosionData.Count - 1);

        MaxStats = new Stats(missileDef.ExplosionData[index].stats);
        MaxStats.SetStat(Stats.HITPOINT, 1);
        CurrentStats = new Stats(MaxStats);
    }

    public override void TookDamage(FightActor pOther)
    {
    }

    protected override void DoInteractionOn(FightActor fightActor)
    {
        if (!(fightActor is MissileView))
        {
            return;
        }

        fightActor.TookDamage(this);
        fightView.Context.InvokeFightActorDoesActionOnFightActor(this, fightActor);
    }
}
