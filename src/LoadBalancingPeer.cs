public enum JoinMode : byte
{
    /// <summary>Regular join or creation of a room. Default: Any of the matchmaking values are ignored and we don't expect custom room properties in the result.</summary>
    Default = 0,

    /// <summary>Join or create a room depending on the name. If the room is not found, a new one is created.</summary>
    CreateIfNotExists = 1,

    /// <summary>Join a room or rejoin it (if this client's player-actor-number was in the room before). If rejoining, this looks up the room by name or reconnects a still running room (if reconnect fails because playerId was unused and/or room got closed).</summary>
    JoinOrRejoin = 2,

    /// <summary>Rejoin happens by roomName. If a room can't be rejoined because the actor was already active, the JoinRoom call fails.</summary>
    RejoinOnly = 3
}

/// <summary>
/// Defines which kind of matchmaking is done (how it's done exactly).
/// </summary>
public enum MatchmakingMode : byte
{
    FillRoom = 0,
    SerialMatching = 1,
    RandomMatching = 2
}

/// <summary>
/// Defines which server uses which kind of lobby by default.
/// </summary>
public enum LobbyType : byte
{
    Default = 0,
    SqlLobby = 2,
    AsyncRandomLobby = 3
}

[System.Flags]
public enum PropertyTypeFlag : byte
{
    None = 0x00,
    Game = 0x01,
    Actor = 0x02,
    GameAndActor = Game | Actor
}

internal enum JoinType
{
    CreateRoom,

    JoinRoom,

    JoinRandomRoom,

    JoinOrCreateRoom
}
