/*
 * Deactivates the animator's whole GameObject as soon as this state is entered.
 */
using UnityEngine;

public class DisableGameObjectAtStartAnimation : StateMachineBehaviour
{
  public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    animator.gameObject.SetActive(false);
  }
}
