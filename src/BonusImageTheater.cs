/*
 * Toggles a tooltip dialog pointing at this object and showing the localized text of the attached
 * Text. OnEnable fills the dialog while it is briefly active and then hides it; OnButtonClicked
 * closes it when shown, or reopens and refills it.
 */
using BrareLix.Lang;

using UnityEngine;
using UnityEngine.UI;

public class BonusImageTheater : MonoBehaviour 
{
	public DialogScript Dialog;
	public DialogPointingPosition Pointing;
	public Text Text;

	void OnEnable()
	{
		Dialog.gameObject.SetActive(true);
		Dialog.SetData((RectTransform)transform, transform.position, Pointing, LocalizationManager.ToLocalized(Text.text));
		Dialog.gameObject.SetActive(false);
	}

	public void OnButtonClicked()
	{
		if(Dialog.gameObject.activeSelf)
		{
			Dialog.Close();
		}
		else
		{
			Dialog.Open();
			Dialog.SetData((RectTransform)transform, transform.position, Pointing, LocalizationManager.ToLocalized(Text.text));
		}
	}
}
