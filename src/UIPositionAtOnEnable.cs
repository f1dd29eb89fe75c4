/*
 * Sets the RectTransform's anchored position to Position every time the object is enabled.
 */
using UnityEngine;

public class UIPositionAtOnEnable : MonoBehaviour {
	public Vector2 Position;

	void OnEnable()
	{
		GetComponent<RectTransform>().anchoredPosition = Position;
	}
}
