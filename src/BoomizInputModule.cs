using System.Collections.Generic;

// The allowed-buttons list of the game's input: the names of the buttons that tutorial steps and the duel
// start let take clicks (an empty list: every button).
public static class BoomizInputModule
{
    private static readonly List<string> _allowedButtons = new List<string>();

    public static void AddAllowedButton(string pButtonName)
    {
        if (!_allowedButtons.Contains(pButtonName))
        {
            _allowedButtons.Add(pButtonName);
        }
    }

    public static void ClearAllowedButtons()
    {
        _allowedButtons.Clear();
    }
}
