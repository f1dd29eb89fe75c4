/*
 * Popup with a title, a message and a yes and a no button (the screen "YesOrNoDialog" or the prefab
 * "YesOrNoWindow"); ScreenManager.ShowYesNoDialog sets the texts (as WarningMessage does) and adds the
 * callbacks to the buttons.
 */
using UnityEngine.UI;

public class YesOrNoDialog : WarningMessage {

	public Button YesButton;

	public Button NoButton;
}
