using System.Collections.Generic;

// The allowed-buttons filter of the game's input: while the list holds names (tutorial steps, duel start),
// only the buttons of these names take clicks; with an empty list every button does.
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

    public static bool IsButtonAllowed(string pButtonName)
    {
        return _allowedButtons.Count == 0 || _allowedButtons.Contains(pButtonName);
    }
}
