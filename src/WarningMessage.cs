/*
 * Holds a title and message and copies them into the Text fields whenever the popup is enabled.
 * Both Set overloads store new text and then call OnEnable, so a popup that is already visible
 * refreshes at once.
 */
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Lang;

public class WarningMessage : MonoBehaviour {

	public Text Title;

	public Text Message;

	public Button OkButton;

	string _title = "OUPS...";

	string _message = "dummy";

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
	
	public void Set( string pMessage ) {
		
		_title = "OUPS...";
		_message = pMessage;
		
		OnEnable ();
	}
	
	public void ClosePopup()
	{
		GetComponent<BaseScreenScript>().CloseScreen();
	}
}
