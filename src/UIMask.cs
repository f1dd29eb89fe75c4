using System;

// Which blocks of the main HUD a screen shows (MainUIScript.Display).
[Flags]
public enum UIMask
{
    Nothing = 0,
    Resources = 1,
    User = 2,
    Build = 4,
    Attack = 8,
    Bonuses = 16
}
