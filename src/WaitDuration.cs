using UnityEngine;

public class WaitDuration : StateMachineBehaviour {

	public string NameParameterDuration;

	// Decreases the duration parameter by the elapsed frame time
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
	{
		float lDuration = animator.GetFloat(NameParameterDuration);
		animator.SetFloat(NameParameterDuration, lDuration - Time.deltaTime);

	}

}
