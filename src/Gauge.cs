/*
 * Animates a gauge's number text and fill image from their displayed values toward new targets
 * over delayAnimation seconds. It also keeps one info panel open across all gauges.
 * SetValuesForAnimation restarts the animation from what is on screen. Update advances it each
 * frame along an ease-out curve. OnDisplayInfo toggles this gauge's panel through the static
 * CurrentInfoDisplayed.
 */
using UnityEngine;
using BrareLix.Tools;
using BrareLix.Lang;
using UnityEngine.UI;

	public class Gauge : MonoBehaviour
	{
		private Vector3 _initialPosition;
		private float _startIntValue;
		private float _startPercentValue;
		private int _goalIntValue;
		private float _goalPercentValue;
		private float timeAnimation;
		private int _maxIntValue = int.MaxValue;

		public float delayAnimation = 1f;
		public Image fillImage;
		public Text numberText;

		public CurrencyInfo InfoPanel;

		private bool _animationOk;

		/// <summary>
		/// Shared by every Gauge. The setter deactivates the previous panel whenever a different
		/// one is assigned, so opening one gauge's panel closes another's.
		/// </summary>
		private static CurrencyInfo _currentInfosPanel;
		public static CurrencyInfo CurrentInfoDisplayed
		{
			get { return _currentInfosPanel; }
			set
			{
				if (_currentInfosPanel != null && value != _currentInfosPanel)
				{
					_currentInfosPanel.gameObject.SetActive(false);
				}
				if (value != null)
				{
					value.gameObject.SetActive(true);
				}
				_currentInfosPanel = value;

			}
		}

		void Awake()
		{
			_initialPosition = gameObject.transform.localPosition;
		}

		// Use this for initialization
		void Start()
		{
			_animationOk = false;
		}
		
		// Update is called once per frame
		void Update()
		{
			// timeAnimation is clamped to delayAnimation so the last frame lands exactly on the
			// goal values.
			if (timeAnimation<delayAnimation)
			{
				_animationOk = true;
				timeAnimation += Time.deltaTime;
				if (timeAnimation>delayAnimation)
				{
					timeAnimation = delayAnimation;
				}
				float value = easing(timeAnimation/delayAnimation);
				if (numberText != null)
				{
					numberText.text = Mathf.RoundToInt(Mathf.Lerp(_startIntValue, _goalIntValue, value)).ToString("N0",LocalizationManager.CultureInfo);
				}
				if (fillImage != null)
				{
					fillImage.fillAmount = Mathf.Lerp(_startPercentValue, _goalPercentValue, value);
				}
			}
			else if (_animationOk)
			{
				_animationOk = false;
			}
		}

		private float easing(float pProgress)
		{
			// Ease-out curve on 0..1. At progress 0.5 it returns sin(π/4) ≈ 0.707, so about 71% of
			// the change is shown by half time.
			return Mathf.Sin(pProgress * Mathf.PI * 0.5f);
		}

		public void SetValuesForAnimation(int pCurrent, int pMax)
		{
			if (pCurrent == _goalIntValue && _maxIntValue == pMax)
			{
				return;
			}
			// A zero maximum becomes int.MaxValue so the fill fraction below does not divide by
			// zero.
			if (pMax == 0)
			{
				pMax = int.MaxValue;
			}
			// The currently displayed values become the new start, so retargeting mid-animation
			// continues smoothly. For example, going from 0 toward 100, a retarget at half time
			// starts from 71.
			float value = easing(timeAnimation / delayAnimation);
			_startIntValue = Mathf.RoundToInt(Mathf.Lerp(_startIntValue, _goalIntValue, value));
			_startPercentValue = Mathf.Lerp(_startPercentValue, _goalPercentValue, value);
			_goalPercentValue = (float)pCurrent / (float)pMax;
			_goalIntValue = pMax;
			timeAnimation = 0;

			_goalIntValue = pCurrent;
			_maxIntValue = pMax;
		}

		public void SetPosition(Vector3 pPosition, bool pIsReset = false)
		{
			if (pIsReset)
			{
				gameObject.transform.localPosition = _initialPosition;
			}
			else
			{
				gameObject.transform.localPosition = pPosition;
			}

		}

		public void OnDisplayInfo()
		{
			if (CurrentInfoDisplayed != InfoPanel)
			{
				CurrentInfoDisplayed = InfoPanel;
			}
			else
			{
				CurrentInfoDisplayed = null;
			}
		}
}
