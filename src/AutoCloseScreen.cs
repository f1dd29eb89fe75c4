/*
 * Closes the KaboomScene on the animator's GameObject, if one is attached, when a sub-state
 * machine is exited.
 */
using UnityEngine;

public class AutoCloseScreen : StateMachineBehaviour
{
  public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
  {
    var kaboomScene = animator.GetComponent<KaboomScene>();
    if (kaboomScene != null)
    {
      kaboomScene.Close();
    }
  }
}
