/*
 * Keeps a UI element at the screen position of a world Target, plus an offset that turns with the
 * target unless IsIgnoringTargetRotation is set.
 */
using UnityEngine;

public class UIFollowWorldTarget : MonoBehaviour {
	public Transform Target;
	public Vector2 PositionFromTarget;
	public bool IsIgnoringTargetRotation;
	public float RotZ;

	void Update () {
		if(Target != null)
		{
			Vector2 x = Target.right * PositionFromTarget.x;
			Vector2 y = Target.up * PositionFromTarget.y;
			// When rotation is followed, an offset of (10, 0) runs along the target's right axis,
			// so for a target turned 90 degrees it points up instead.
			Vector2 overallOffset = IsIgnoringTargetRotation ? PositionFromTarget : (x + y);
			transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, Target.position) + overallOffset;

			if(!IsIgnoringTargetRotation)
			{
				// RotZ adds extra z rotation on top of the target's own angles.
				transform.eulerAngles = Target.eulerAngles + RotZ * Vector3.forward;
			}
		}
	}
}
