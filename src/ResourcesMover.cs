/*
 * Moves its object in local space from a start to an end point and then destroys it. Nothing runs
 * until SetAnimationData. X follows a cubic easing and Y a quadratic one, so the path bends.
 */
using UnityEngine;

public class ResourcesMover : MonoBehaviour {

	public float Acceleration;
	private float t = 0;
	public float duration = 1.0f;
	private Vector3 targetPosition;
	private Vector3 startPosition;
	private float parameter;
	private bool isInit = false;
	
	void Update () {
		if (!isInit)
			return;
		bool shouldDestroy = false;
		t += Time.deltaTime;
		if(t >= duration)
		{
			// t is clamped so the last frame lands exactly on the target before destruction.
			t = duration;
			shouldDestroy = true;
		}
		if (Acceleration > 0)
		{
			// A positive Acceleration shortens duration every frame, so the move speeds up over
			// time.
			duration -= Acceleration * Time.deltaTime;
		}
		float nt = t / duration;
		float curX = easingX(nt, parameter);
		float curY = easingY(nt, parameter);
		// The two-argument Vector3 constructor leaves z at 0.
		Vector3 newPosition = new Vector3(curX * targetPosition.x + (1 - curX) * startPosition.x, curY * targetPosition.y + (1 - curY) * startPosition.y);
		transform.localPosition = newPosition;
		if(shouldDestroy)
		{
			Destroy(gameObject);
		}
	}

	public void SetAnimationData (Vector3 pStartPosition, Vector3 pEndPosition, float pEasingParameter, float pDuration = 1.0f, float pAcceleration = 0f)
	{
		startPosition = pStartPosition;
		targetPosition = pEndPosition;
		parameter = pEasingParameter;
		duration = pDuration;
		Acceleration = pAcceleration;
		t = 0;
		isInit = true;
	}

	private static float easingX (float x, float pParameter)
	{
		// f(0)=0 and f(1)=1 for any parameter. With parameter 2 at x=0.5 it gives -0.25, so X
		// first moves away from the target.
		return pParameter * x * x * x - x * (pParameter - 1);
	}
	
	private static float easingY (float x, float pParameter)
	{
		return x * x;
	}
}
