/*
 * Sound settings view: a toggle flips the shared SoundController between muted and unmuted, and
 * Refresh shows the icon and localized label for the current state, also on each enable. Another
 * handler opens the Credits screen.
 */
using UnityEngine;
using BrareLix.Lang;
using UnityEngine.UI;
using BrareLix.Controller;

public class SoundView : MonoBehaviour
{
	public Sprite SoundOn;
	public Sprite SoundOff;
	public Image SoundIcon;
	public Text SoundText;

	public void OnEnable()
	{
		Refresh();
	}

	public void ToggleSound()
	{
		if (SoundController.Instance.IsMuted)
		{
			SoundController.Instance.DeMute();
		}
		else
		{
			SoundController.Instance.Mute();
		}
		Refresh();
	}

	public void Refresh()
	{
		// The label names the action a press will take, so the unmuted state shows the mute text.
		if (!SoundController.Instance.IsMuted)
		{
			SoundIcon.sprite = SoundOn;
			SoundText.text = LocalizationManager.ToLocalized("$mute");
		}
		else
		{
			SoundIcon.sprite = SoundOff;
			SoundText.text = LocalizationManager.ToLocalized("$unmute");
		}
	}
	
	public void ShowCredits()
	{
		Singleton<GameController>.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "Credits");
	}
}
