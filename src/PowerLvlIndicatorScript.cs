/*
 * Marks one power cost on the energy bar and sets its animator's IsAvailable flag when the current
 * power crosses that cost; SetSprite puts a texture on a RawImage on the animator's object.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerLvlIndicatorScript : MonoBehaviour {
	public float Cost;
	private float _currentPower;
	public Animator AnimRight;

	public float CurrentPower {
		get{return _currentPower;}
		set{
			_currentPower = value;
			// The flag starts false, so the first value at or above Cost sets IsAvailable true;
			// the animator is only told on a change, and a change while it is inactive flips the
			// flag without telling it.
			if(_isPowerAvailable && Cost > _currentPower) {
				if(AnimRight.isActiveAndEnabled){
					AnimRight.SetBool("IsAvailable", false);
				}
				_isPowerAvailable = false;
			}
			else if (!_isPowerAvailable && Cost <= _currentPower) {
				if(AnimRight.isActiveAndEnabled){
					AnimRight.SetBool("IsAvailable", true);
				}
				_isPowerAvailable = true;
			}
		}
	}

	private bool _isPowerAvailable;

	public void SetSprite(Texture2D pNewTexture){
		RawImage desc = AnimRight.GetComponent<RawImage>();
		if(desc != null){
			desc.texture = pNewTexture;
		}
	}
}
