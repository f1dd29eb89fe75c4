/*
 * Reveals dialog text letter by letter. SetDialog resets the timer and can play a voice sound, and
 * Update shows _nbCharPerSecond characters per second. SkipDialogAnimation either completes the
 * text or, once it is complete, may leave the screen.
 */
using BrareLix.Controller;
using UnityEngine;
using UnityEngine.UI;

public class DialogScreen : MonoBehaviour
{
    public Text Dialog;

    private float t = 0;

    public string SoundName;
    public float _nbCharPerSecond = 25f;
    private bool _isUpdating = true;
    private string textToPlay;

    private void Update()
    {
        if (_isUpdating)
        {
            t += Time.deltaTime;
            // At 25 per second, after 0.5 s the count is (int)12.5, so 12 characters show. The
            // count stops at the text length, and Update keeps rewriting the full text until a
            // skip.
            float nb = Mathf.Min(t * _nbCharPerSecond, textToPlay.Length);
            Dialog.text = textToPlay.Substring(0, (int)nb);
        }
    }

    public void SetDialog(string pText, bool pInstant = false)
    {
        t = 0;
        if (!string.IsNullOrEmpty(SoundName))
        {
            SoundController.Instance.Play(SoundName, "Voice");
        }

        Dialog.text = string.Empty;

        if (pInstant)
            Dialog.text = pText;

        textToPlay = pText;
        _isUpdating = !pInstant;
    }

    public void SkipDialogAnimation()
    {
        if (Dialog.text.Length < textToPlay.Length)
        {
            Dialog.text = textToPlay;
            _isUpdating = false;
        }
        else
        {
            // A tap on finished text goes to the SCREENS layer with an empty screen name, but only
            // when KaboomScene.AutoCloseIsAuthorized.
            if (KaboomScene.AutoCloseIsAuthorized)
                GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, string.Empty);
        }
    }
}
