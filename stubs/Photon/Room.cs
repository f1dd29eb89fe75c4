// Stand-in for Photon PUN classic's rooms (RoomInfo, Room, RoomOptions, TypedLobby) and its property
// table ExitGames.Client.Photon.Hashtable. The offline server's only room is the one the local player
// creates; it holds that player alone.
using ExitGames.Client.Photon;

public class RoomInfo
{
    public string name { get; protected set; }
    public Hashtable customProperties { get; protected set; }
    public byte maxPlayers { get; protected set; }
    public int playerCount { get; protected set; }
}

public class Room : RoomInfo
{
    internal Room(string pName, RoomOptions pOptions)
    {
        name = pName;
        customProperties = pOptions.CustomRoomProperties ?? new Hashtable();
        maxPlayers = pOptions.MaxPlayers;
        open = true;
        playerCount = 1;
    }

    public bool open { get; set; }
}

public class RoomOptions
{
    public byte MaxPlayers { get; set; }
    public Hashtable CustomRoomProperties { get; set; }
    /// <summary>The properties that the lobby lists; the offline server has no lobby listing.</summary>
    public string[] CustomRoomPropertiesForLobby { get; set; }
}

public class TypedLobby { }

namespace ExitGames.Client.Photon
{
    /// <summary>PUN's property table: a missing key reads as null.</summary>
    public class Hashtable : System.Collections.Generic.Dictionary<object, object>
    {
        public new object this[object pKey]
        {
            get { object v; return TryGetValue(pKey, out v) ? v : null; }
            set { base[pKey] = value; }
        }
    }
}
