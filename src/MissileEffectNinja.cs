/*
 * Missile effect that destroys itself once its time counter, advanced each frame after the base
 * follow logic, passes FadeAwayTime.
 */
using UnityEngine;

public class MissileEffectNinja : MissileEffect
{
    public float FadeAwayTime = .7f;
    private float _time;

    protected override void Awake() 
    {
        base.Awake();
        _time = 0; 
    }
    protected override void  Update()
    {
        base.Update();
        if (_time > FadeAwayTime )
        {
            Destroy(this.gameObject);
            _time = 0;
        }
        
        _time += BrareLix.Core.TimedGameObject.GetDeltaTime();
    }
}
