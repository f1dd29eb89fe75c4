/*
 * Sword effect on a missile that the local player can tap once to spawn a knight action through
 * the fight context. After that the tap handler unhooks itself. init copies stats from the carrier
 * missile, and Start calls init directly only when not in a Photon room.
 */
using UnityEngine;
using BrareLix.Core;
using TouchScript.Gestures;
using System;

public class MissileEffectKnight : MissileEffect
{
    private TapGesture _tapGesture;
    private bool _isKnightSwordAlreadyUsed = false;
    
    private void Start()
    {
        _tapGesture = GetComponent<TapGesture>();
        _tapGesture.Tapped += onTapped;

        if(!PhotonNetwork.inRoom)
        {
            init();
        }
    }

    protected override void init()
    {
        _isKnightSwordAlreadyUsed = false;

        if(this.Owner == null)
        {
            Owner = MissileViewComponent.Owner;
        }
        
        // Both are new Stats objects built from the missile's MaxStats, so the effect starts at
        // full.
        CurrentStats = new BrareLix.Model.Stats(MissileViewComponent.MaxStats);
        MaxStats = new BrareLix.Model.Stats(MissileViewComponent.MaxStats);
    }

    private void onTapped(object pSender, EventArgs pEventArgs)
    {
        // Not utilised for AI
        if (MissileViewComponent.Owner != fightView.Context.Player)
        {
            return;
        }

        if(_isKnightSwordAlreadyUsed)
        {
            _tapGesture.Tapped -= onTapped;
            return;
        }
           
        fightView.Context.InstantiateKnightMight(this.gameObject, Owner);
        _isKnightSwordAlreadyUsed = true;
        _tapGesture.Tapped -= onTapped;
    }
}
