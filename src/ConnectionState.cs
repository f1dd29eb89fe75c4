/// <summary>
/// The current connection status of Photon, used to build a state-machine or tell the user about the connection state.
/// </summary>
public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}
