/*
 * Area effect that rides on a launched missile and acts on enemy missiles that touch it. When a
 * missile is required, Update moves the effect onto its missile's position and rotation each
 * frame, and destroys the effect once that missile is gone. InitMissileEffect, called over Photon,
 * links the missile by view id, picks the owner side and then runs the init hook for subclasses.
 * DoInteractionOn chooses a call on the touched missile from Type and reports the action to the
 * fight context.
 */
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Lang;
using BrareLix.Model;
using System;
using System.Linq;
using UnityEngine;

public class MissileEffect : FightActor
{
    public const int BLACKHOLE_DEATH_DISTANCE = 1;

    //Define where the missile Effect is coming from 
    public MissileView MissileViewComponent;
    public MissileEffectType Type;

    //If Missile is null, the Missile Effect will be destroy
    public bool IsMissileViewComponentRequired = true;

    protected virtual void init()
    {
        
    } 
    //contrainte la position du missileEffect a la position de son Emetter
    protected override void Update()
    {
        if (IsMissileViewComponentRequired)
        {
            if (MissileViewComponent == null)
            {
                // The return skips base.Update, so no further logic runs for an effect that is
                // being destroyed this frame.
                Destroy(this.gameObject);
                return;
            }
            transform.position = MissileViewComponent.transform.position;
            transform.rotation = MissileViewComponent.transform.rotation;
        }    
        
        base.Update();
    }

    /// <summary>
    /// Runs on every client over Photon. If no PhotonView has the given id, MissileViewComponent
    /// keeps its current value. The owner is only set when it is still empty: the local player if
    /// the flag matches the player's defending side, otherwise the opponent.
    /// </summary>
    [PunRPC]
    public void InitMissileEffect(int pViewId, bool pIsOwnerDefendig)
    {
        PhotonView parent = PhotonView.Find(pViewId);
        if (parent != null)
        {
            MissileViewComponent = parent.GetComponent<MissileView>();
        }

        if (this.Owner == null)
        {
            FightContext context = SingletonMonoBehaviour<FightView>.Instance.Context;
            Owner = pIsOwnerDefendig == context.Player.IsDefending ? context.Player : context.Opponent;
        }
        // init runs after the missile and the owner are set, so overrides can read both.
        init();
        // Only z changes, taken from the shared z-index manager for this actor's ZIndex.
        transform.position = new Vector3(transform.position.x, transform.position.y, FightActorZIndexManager.Instance.GetRelativeZIndex(ZIndex));
    }

    protected override void DoInteractionOn(FightActor fightActor)
    {
        if (IsMissileViewComponentRequired)
        {
            // Skip when the missile is gone, or when the touched actor is the effect's own
            // missile.
            if (MissileViewComponent == null || fightActor == MissileViewComponent)
            {
                return;
            }
        }
        // EffectMissile can't touch other MissileEffect
        if (!(fightActor is MissileView))
        {   
            return;
        }
        
        MissileView missileView = fightActor as MissileView;

        switch (Type)
        {
            case MissileEffectType.Magnet :
                missileView.MagnetEffect(MissileViewComponent);
		        break;


            case MissileEffectType.Glouton :
                missileView.Eaten(MissileViewComponent);
                // The touched missile is eaten and the carrier missile grows. The effect area also
                // widens by 0.3 on each axis for every missile eaten, so two hits add 0.6.
                MissileViewComponent.GluttonIncreaseSize();
                transform.localScale += new Vector3(0.3f,0.3f,0.3f);
                break;

            case MissileEffectType.BlackHat:
                // Only missiles with a different owner are affected, so friendly missiles pass
                // through.
                if (missileView.Owner != Owner) 
                {
                    missileView.BlackHatEffect(MissileViewComponent);
                }
                break;

            case MissileEffectType.BlackHole:
                // These two cases pass the effect itself rather than the carrier missile.
                missileView.VoidEffect(this);
                break;
            
            case MissileEffectType.DustBin :
                missileView.Flee(this);
                break;
            default:
                break;
        }

        // Reported for every MissileView that gets this far, including Type values that do nothing
        // in the switch.
        fightView.Context.InvokeFightActorDoesActionOnFightActor(this, fightActor);
    }

    // Not used for MissileEffect
    public override void TookDamage(FightActor pOther)
    {
    }

     public override string GameDefinitionId
    {
        get
        {
            // Gives an empty string when there is no missile, since a destroyed component converts
            // to false.
            return (MissileViewComponent) ? MissileViewComponent.GameDefinitionId : string.Empty;
        }
    }
}
