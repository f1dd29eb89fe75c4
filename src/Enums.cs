public enum ServerConnection
{
    MasterServer,

    GameServer,

    NameServer
}

/// <summary>
/// List of possible flags for how a PhotonView synchronizes.
/// </summary>
public enum ViewSynchronization
{
    Off,
    ReliableDeltaCompressed,
    Unreliable,
    UnreliableOnChange
}

/// <summary>
/// Serialization options for an observed Transform.
/// Use this to configure which axis should be serialized.
/// </summary>
public enum OnSerializeTransform
{
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All
}

/// <summary>
/// Serialization options for an observed Rigidbody.
/// Use this to configure which property of the rigidbody should be serialized and used when
/// being synchronized.
/// </summary>
public enum OnSerializeRigidBody
{
    OnlyVelocity,
    OnlyAngularVelocity,
    All
}

/// <summary>
/// Defines how ownership can be transferred of PhotonViews based of their transfer strategy.
/// </summary>
public enum OwnershipOption
{
    Fixed,
    Takeover,
    Request
}

/// <summary>
/// Defines who gets the event that you send.
/// </summary>
public enum ReceiverGroup : byte
{
    Others = 0,
    All = 1,
    MasterClient = 2
}

/// <summary>
/// Defines the level of logging made by the PUN internals. Comment, warning or error.
/// </summary>
public enum PhotonLogLevel : int
{
    /// <summary>PUN only logs errors to the (Unity) console to limit logging impact. This is the default.</summary>
    ErrorsOnly = 0,
    /// <summary>PUN logs some of it's inner workings. Useful for troubleshooting.</summary>
    Informational = 1,
    /// <summary>PUN logs almost everything. Only use this when PUN would be too silent with "Informational" enabled.</summary>
    Full = 2
}
