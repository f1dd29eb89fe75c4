/*
 * A state machine behaviour with no members, adding nothing to states.
 */
using UnityEngine;

public class StopAnimation : StateMachineBehaviour 
{
}
