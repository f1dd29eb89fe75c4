using UnityEngine;
using UnityEngine.UI;

// Counter badge on a HUD button (quests, achievements, buildings, friend requests): shows the count, hidden at 0.
public class MapPastille : MonoBehaviour {

	public Text Amount;
	public Image Background;

	int _value;

	public void SetValue(int pValue)
	{
		_value = Mathf.Max(0, pValue);
		Background.gameObject.SetActive (_value > 0);
		Amount.text = _value == 0 ? string.Empty : _value.ToString ();
	}

	public void Increment()
	{
		SetValue(_value + 1);
	}

	public void Decrement()
	{
		SetValue(_value - 1);
	}
}
