/*
 * Destroys the animator's whole GameObject when its state machine is exited.
 */
using UnityEngine;

public class AutoDestroyAnimation : StateMachineBehaviour {

	public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
	{
		Destroy (animator.gameObject);
	}
}
