/*
 * Relays a popup's confirm and cancel presses to whichever callbacks are assigned, doing nothing
 * when one is null.
 */
using UnityEngine;
using UnityEngine.Events;

public class PopupScript : MonoBehaviour {

	public UnityAction OnConfirmButtonPressed;
	public UnityAction OnCancelButtonPressed;

	public void OnConfirm() {
		if (OnConfirmButtonPressed != null){
			OnConfirmButtonPressed();
		}
	}

	public void OnCancel() {
		if (OnCancelButtonPressed != null){
			OnCancelButtonPressed();
		}
	}
}
