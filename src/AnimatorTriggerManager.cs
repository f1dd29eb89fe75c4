/*
 * Sets animator triggers from state machine callbacks. On entering or leaving a state it sets the
 * triggers listed for the first StateTriggers entry whose name matches that state. On entering or
 * leaving the state machine that holds this behaviour, it sets the top-level OnEnter or OnExit
 * lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimatorTriggerManager : StateMachineBehaviour {

	[System.Serializable]
	public class StateTriggers
	{
		public string state;
		public List<string> OnEnter;
		public List<string> OnExit;
	}
    
    public List<StateTriggers> OnStateTriggers;
    public List<string> OnEnter;
    public List<string> OnExit;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(OnStateTriggers != null)
		{
			// Find returns the first match, so later entries with the same state name are ignored.
			// A state with no entry sets nothing.
			StateTriggers currentState = OnStateTriggers.Find((st)=>stateInfo.IsName(st.state)==true);
			if(currentState != null && currentState.OnEnter != null)
			{
				foreach(string toTrigger in currentState.OnEnter)
				{
					animator.SetTrigger(toTrigger);
				}
			}
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(OnStateTriggers != null)
		{
			// Same lookup as on enter, so one entry can hold both lists for a state.
			StateTriggers currentState = OnStateTriggers.Find((st)=>stateInfo.IsName(st.state)==true);
			if(currentState != null && currentState.OnExit != null)
			{
				foreach(string toTrigger in currentState.OnExit)
				{
					animator.SetTrigger(toTrigger);
				}
			}
		}
	}



	public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
	{
		if(OnEnter != null)
        {
            foreach (string toTrigger in OnEnter)
            {
                animator.SetTrigger(toTrigger);
            }
        }
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash) 
	{
		if(OnExit != null)
        {
            foreach (string toTrigger in OnExit)
            {
                animator.SetTrigger(toTrigger);
            }
        }
    }
}
