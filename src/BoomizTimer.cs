/*
 * Counts elapsed time toward a set duration while playing, and about once a second redraws the
 * remaining time as minutes and seconds and fires configured triggers whose whole-second mark is
 * reached. SetTimer must come before Play, and reaching the duration pauses the timer and raises
 * OnTimerEnded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Animator))]
public class BoomizTimer : MonoBehaviour
{
	public List<SendTriggerData> triggers;

	public UnityEvent OnTimerEnded;
	public UnityAction<string> OnTriggerReached;
	public Animator Animator;

	public float CurrentTime
	{
		get
		{
			return _timer;
		}
	}
	private float _duration;
	private float _timer;
	private bool _isPlaying;
	public Text DisplayText;

	private Animator _animator;

	private List<SendTriggerData> _consumeTriggers = new List<SendTriggerData>();
	/// <summary>
	/// Accumulator for the once-a-second refresh; Reset sets it to 1 so the next playing frame
	/// refreshes and checks triggers at once.
	/// </summary>
	private float _time = 0.1f;

	public bool RefreshUI = true;

	private void Awake()
	{
		_animator = GetComponent<Animator>();

		if (DisplayText != null) {
			DisplayText.text = string.Empty;
		}
	}

	private void Update()
	{
		if (_isPlaying) {
			_time += Time.deltaTime;

			_timer += Time.deltaTime;
			if (_timer >= _duration) {
				_timer = _duration;
				Pause();
				if (OnTimerEnded != null) {
					OnTimerEnded.Invoke();
				}
			}

			if (_time > 1) {
				refresh();
				CheckTriggers();
				// Subtracting one second instead of zeroing keeps the leftover time, so refreshes
				// stay near whole-second intervals.
				_time--;
			}
		}
	}
	private void CheckTriggers()
	{
		foreach (SendTriggerData triggerParams in triggers) {
			if (_consumeTriggers.Contains(triggerParams)) {
				continue;
			}

			int timerValue = -1;
			if (triggerParams.IsRemainingTime) {
				// Truncated to whole seconds, so a Time of 10 matches any remaining time from 10.0
				// up to just under 11.
				timerValue = (int)(_duration - _timer);
			}
			else {
				timerValue = (int)_timer;
			}

			if (timerValue == triggerParams.Time) {
				if (OnTriggerReached != null) {
					OnTriggerReached.Invoke(triggerParams.Trigger);
				}

				// A consumed trigger never fires again until Reset clears this list.
				_consumeTriggers.Add(triggerParams);

				if (Animator != null) {
					Animator.SetTrigger(triggerParams.Trigger);
				}
			}
		}
	}

	private void refresh()
	{
		if (!RefreshUI || DisplayText == null) {
			return;
		}

		// Remaining whole seconds; for example, a duration of 125 with 0 elapsed gives 125, shown
		// as 02 : 05.
		int timer = (int)(_duration - _timer);

		int minutes = 0;
		minutes = timer / 60;
		timer %= 60;

		DisplayText.text = minutes.ToString("D2") + " : " + timer.ToString("D2");
	}

	public void Add(float pSeconds)
	{
		// Adds to elapsed time, so a positive value shortens the remaining time.
		_timer += pSeconds;
		refresh();

		if (Animator != null) {
			Animator.SetTrigger("TimeChanged");
		}
	}

	public void SetTimer(float duration)
	{
		Pause();
		Reset();
		_duration = duration;
		refresh();
	}

	public void Play()
	{
		_isPlaying = true;
	}

	public void Pause()
	{
		_isPlaying = false;
	}

	public void End()
	{
		_isPlaying = false;

		if (_animator != null) {
			_animator.SetTrigger("End");
		}
	}

	public void Reset()
	{
		_time = 1;

		_timer = 0;

		if (_animator != null) {
			_animator.SetTrigger("End");
		}

		_consumeTriggers.Clear();
	}
}

[Serializable]
public class SendTriggerData
{
	public string Trigger;
	public int Time;
	public bool IsRemainingTime;
}
