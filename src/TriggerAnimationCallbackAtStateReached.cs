using UnityEngine;

/// <summary>
/// StateMachineBehaviour pour l'AnimatorController pour déclarer un état (en etat d'entré) en StateMachineBehaviour
/// </summary>
public class TriggerAnimationCallbackAtStateReached : StateMachineBehaviour {

	/// <summary>
	/// Descriptif de l'état sur lequel on voudrait jouer un callback
	/// </summary>
	public string StateName;

	/// <summary>
	/// fonction appelé à l'entrée de l'état
	/// </summary>
	/// <param name="animator">les composants dérivant de unityEngine.Animator qui est sur le gameObject ou le StateMachine se trouve</param>
	/// <param name="stateInfo">les infos liée à l'état (cf unity)</param>
	/// <param name="layerIndex">le layer ou se trouve l'état</param>
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		StateReachedCallback mStateReachedCallback = animator.GetComponent<StateReachedCallback>();

		if (mStateReachedCallback != null)
			mStateReachedCallback.StateReached(StateName);
	}

}
