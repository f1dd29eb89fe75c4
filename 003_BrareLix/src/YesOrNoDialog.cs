/*
 * Popup with a title, a message and a yes and a no button (the screen "YesOrNoDialog" or the prefab
 * "YesOrNoWindow"); ScreenManager.ShowYesNoDialog sets the texts and adds the callbacks to the buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Lang;

public class YesOrNoDialog : MonoBehaviour {

	public Text Title;

	public Text Message;

	public Button YesButton;

	public Button NoButton;

	string _title = string.Empty;

	string _message = string.Empty;

	void OnEnable()
	{
		Title.text = _title;
		Message.text = _message;
	}

	public void Set( string pTitle, string pMessage ) {

		_title = LocalizationManager.ToLocalized(pTitle);
		_message = LocalizationManager.ToLocalized(pMessage);

		OnEnable ();
	}
}
