/*
 * Moves its object every frame: Add drifts by data per second, while GoTo eases toward the
 * position data by 1% of the remaining gap each frame.
 */
using UnityEngine;

public class Mover : MonoBehaviour {
	public enum MoveType
	{
		Add,
		GoTo
	}
	
	public MoveType moveType = MoveType.Add;
	public Vector3 data;
	
	// Update is called once per frame
	void Update () {
		switch (moveType)
		{
			case MoveType.Add:
				transform.position += data * Time.deltaTime;
			break;
			case MoveType.GoTo:
				transform.position = Vector3.Lerp(transform.position, data, 0.01f);
			break;
			default: break;
			
		}
	}
}
