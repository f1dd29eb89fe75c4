/*
 * Switches between the chat and news tabs by toggling children of this object at fixed indices.
 * Chat turns on 5, 4 and 2 and turns off 1, 6 and 3, and news does the reverse. Pressing the tab
 * that is already open does nothing.
 */
using UnityEngine;
using BrareLix.Controller;

public class SocialMenuScript : MonoBehaviour {

	public void OnChatButtonPressed()

	{
		// The hierarchy's child order must match these indices, or the wrong elements get toggled.
		if(!transform.GetChild(5).gameObject.activeSelf)
		{
		transform.GetChild(5).gameObject.SetActive (true);
		transform.GetChild(4).gameObject.SetActive (true);

		transform.GetChild(1).gameObject.SetActive (false);
		transform.GetChild(6).gameObject.SetActive (false);
		transform.GetChild(3).gameObject.SetActive (false);
		transform.GetChild(2).gameObject.SetActive (true);
		}
	}


	public void OnNewsButtonPressed()
	{
		if(!transform.GetChild(6).gameObject.activeSelf)
		{
		transform.GetChild(6).gameObject.SetActive (true);
		transform.GetChild(3).gameObject.SetActive (true);

		transform.GetChild(2).gameObject.SetActive (false);
		transform.GetChild(5).gameObject.SetActive (false);
		transform.GetChild(4).gameObject.SetActive (false);
		transform.GetChild(1).gameObject.SetActive (true);		
		}

	}

	public void OnJoinUsYouTubeButtonPressed()
	{	

	}

	public void OnJoinUsFacebookButtonPressed()
	{

	}

	public void OnJoinUsTwitterButtonPressed()
	{

	}

	public void OnJoinUsInstagramButtonPressed()
	{

	}
}
