/*
 * Holds two connect buttons in a panel that hides itself on Awake. Show and Hide toggle the panel,
 * and InitTexts replaces each button's child texts with their localized values, using the current
 * text as the lookup key.
 */
using BrareLix.Lang;
using UnityEngine;
using UnityEngine.UI;

public class ConnectionPanelScript : MonoBehaviour
{
    public Button FacebookConnect;
    public Button DefaultConnect;

    private void Awake()
    {
        Hide();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void InitTexts()
    {
        translateTextButton(FacebookConnect);
        translateTextButton(DefaultConnect);
    }

    private void translateTextButton(Button pButton)
    {
        Text[] texts = pButton.GetComponentsInChildren<Text>();
        if (texts != null)
        {
            foreach (Text text in texts)
            {
                text.text = LocalizationManager.ToLocalized(text.text);
            }
        }
    }
}
