/*
 * Shows a count badge; the background shows only above zero, and zero blanks the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmountNotifictionDisplay : MonoBehaviour {

	public Text Amount;
	public Image Background;

	public void SetAmount(int pAmount)
	{
		Background.gameObject.SetActive (pAmount > 0);
		Amount.text = pAmount == 0 ? string.Empty : pAmount.ToString ();
	}
}
