/*
 * Calls FightView.StartFight when the animator leaves this behaviour's state machine.
 */
using UnityEngine;

public class CountDownAnimator : StateMachineBehaviour 
{
	public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
	{
		SingletonMonoBehaviour<FightView>.Instance.StartFight();
	}
}
