/*
 * A state machine behaviour with no members or overridden callbacks.
 */
using UnityEngine;

public class DisplayStars : StateMachineBehaviour {

}
