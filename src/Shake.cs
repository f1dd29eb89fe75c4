/*
 * Jitters the object's local position inside a circle whose radius fades linearly from Intensity
 * to zero over Duration seconds, then restores the pose captured on the first DoShake.
 */
using UnityEngine;

public class Shake : MonoBehaviour
{
	public bool Shaking = false;
	public float Duration;
	private float _shakeTimer = 0f;
	public float Intensity;
	Vector3 _originalPos;
	Quaternion _originalRot;
	private bool _isInit;

	void Start()
	{
		_isInit = false;
	}

	public void Initialize()
	{
		Shaking = false;
		_originalPos = transform.localPosition;
		_originalRot = transform.localRotation;
		_isInit = true;
	}

	void Update()
	{
		if (Shaking && _shakeTimer < Duration)
		{
			// With Duration 0.5 and 0.25 s elapsed, r is 0.5 and the offset radius is half of
			// Intensity.
			float r = _shakeTimer / Duration;
			float _intensity = Mathf.Lerp(Intensity, 0, r);
			transform.localPosition = _originalPos + (Vector3)(Random.insideUnitCircle * _intensity);
			_shakeTimer += Time.deltaTime;
		}
		else if (Shaking)
		{
			Shaking = false;
			transform.localPosition = _originalPos;
			transform.localRotation = _originalRot;
		}
	}

	public void DoShake()
	{
		// The rest pose is captured only once, so a shake restarted mid-shake still returns to the
		// first captured position.
		if (!_isInit)
		{
			Initialize();
		}

		_shakeTimer = 0f;
		Shaking = true;
	}
}
