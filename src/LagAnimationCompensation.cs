/*
 * Overrides OnStateEnter with an empty body, so entering does nothing.
 */
using UnityEngine;

public class LagAnimationCompensation : StateMachineBehaviour 
{
	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
