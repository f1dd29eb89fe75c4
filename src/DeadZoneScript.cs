/*
 * Destroys the game object of any MissileView whose collider enters this 2D trigger; other
 * colliders are ignored.
 */
using BrareLix.Core;
using UnityEngine;

public class DeadZoneScript : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D pOther)
    {
        MissileView _missile = pOther.GetComponent<MissileView>();
        if(_missile != null)
            Destroy(_missile.gameObject);
    }
}
