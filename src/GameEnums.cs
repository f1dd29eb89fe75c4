/// <summary>
/// Small game enums for a camera action, dialog pointer sides, door actions and fight context
/// kinds.
/// </summary>
public enum CameraAction
{
    TransitToFight
}

public enum DialogPointingPosition
{
    Up,
    Down,
    Left,
    Right
}

public enum DoorAction
{
    Open,
    Close
}

public enum FightContextType
{
    Local,
    Photon,
    Duel,
    BoomizTutorial
}
