/*
 * Caches this object's Animator when it wakes, then fires the "Show" trigger each time Show is
 * called.
 */
using UnityEngine;

/// <summary>
/// Trigger the on-cooldown warning animation.
/// </summary>
[RequireComponent(typeof (Animator))]
public class BoomizOnCooldownWarning : MonoBehaviour
{
    private Animator _animator;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    public void Show()
    {
        // Returns without effect if Show runs before Awake has cached the Animator.
        if (_animator == null) return;

        _animator.SetTrigger("Show");
    }
}
