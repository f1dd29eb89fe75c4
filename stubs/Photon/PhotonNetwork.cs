// Stand-in for Photon PUN classic (PhotonNetwork, NetworkingPeer, AuthenticationValues, ServerSettings,
// PhotonTargets): an offline server. The local player is alone in its room and is the master client;
// RPCs to All/AllViaServer run at once on the target PhotonView's [PunRPC] methods, RPCs to
// Others reach nobody. Connect/lobby/room calls answer through PUN's callback messages on the next frame.
// The PUN enums and interfaces the project copied (ConnectionState, LobbyType, ...) stay in src.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum PhotonTargets { All, Others, AllViaServer }

public static class PhotonNetwork
{
    static bool _connected;
    static int _lastPlayerViewId, _lastSceneViewId;

    public static NetworkingPeer networkingPeer;
    public static AuthenticationValues AuthValues { get; set; }
    public static readonly Dictionary<string, GameObject> PrefabCache = new Dictionary<string, GameObject>();
    public static readonly PhotonPlayer player = new PhotonPlayer(1);

    public static bool offlineMode { get; set; }
    public static bool EnableLobbyStatistics { get; set; }
    public static bool connected { get { return offlineMode || _connected; } }
    public static ConnectionState connectionState { get { return connected ? ConnectionState.Connected : ConnectionState.Disconnected; } }
    public static bool insideLobby { get; private set; }
    public static Room room { get; private set; }
    public static bool inRoom { get { return room != null; } }
    public static bool isMasterClient { get { return offlineMode || inRoom; } }
    /// <summary>The server's clock in seconds: here the engine's time.</summary>
    public static double time { get { return Time.time; } }
    /// <summary>The offline server holds no room but the local player's.</summary>
    public static int countOfRooms { get { return inRoom ? 1 : 0; } }
    public static int countOfPlayersInRooms { get { return inRoom ? room.playerCount : 0; } }
    public static RoomInfo[] GetRoomList() { return new RoomInfo[0]; }

    public static string playerName { get { return player.name; } set { player.name = value; } }
    /// <summary>Nobody else is ever in the offline room.</summary>
    public static PhotonPlayer[] otherPlayers { get { return new PhotonPlayer[0]; } }

    /// <summary>Connects at once and, as PUN does by default, enters the lobby.</summary>
    public static bool ConnectUsingSettings(string pGameVersion)
    {
        _connected = true;
        insideLobby = true;
        sendLater("OnConnectedToMaster");
        return true;
    }

    public static void LeaveLobby() { insideLobby = false; }

    public static bool CreateRoom(string pRoomName, RoomOptions pRoomOptions, TypedLobby pTypedLobby)
    {
        if (!connected || inRoom) return false;
        room = new Room(pRoomName ?? Guid.NewGuid().ToString(), pRoomOptions ?? new RoomOptions());
        insideLobby = false;
        sendLater("OnCreatedRoom");
        sendLater("OnJoinedRoom");
        return true;
    }

    /// <summary>No other player's room exists, so joining one fails with PUN's "game does not exist".</summary>
    public static bool JoinRoom(string pRoomName)
    {
        if (!connected || inRoom) return false;
        sendLater("OnPhotonJoinRoomFailed", (object)new object[] { (short)32758, "Game does not exist" });
        return true;
    }

    public static void LeaveRoom()
    {
        room = null;
        insideLobby = connected;
    }

    public static void Disconnect()
    {
        room = null;
        insideLobby = false;
        _connected = false;
    }

    public static GameObject Instantiate(string pPrefabName, Vector3 pPosition, Quaternion pRotation, int pGroup)
    {
        return instantiate(pPrefabName, pPosition, pRotation, false);
    }

    public static GameObject InstantiateSceneObject(string pPrefabName, Vector3 pPosition, Quaternion pRotation, int pGroup, object[] pData)
    {
        if (!isMasterClient)
        {
            Debug.LogError("Failed to InstantiateSceneObject prefab: " + pPrefabName + ". Client is not the MasterClient in this room.");
            return null;
        }
        return instantiate(pPrefabName, pPosition, pRotation, true);
    }

    static GameObject instantiate(string pPrefabName, Vector3 pPosition, Quaternion pRotation, bool pSceneObject)
    {
        if (!inRoom)
        {
            Debug.LogError("Failed to Instantiate prefab: " + pPrefabName + ". Client should be in a room.");
            return null;
        }
        GameObject prefab;
        if (!PrefabCache.TryGetValue(pPrefabName, out prefab))
        {
            prefab = Resources.Load<GameObject>(pPrefabName);
            if (prefab != null) PrefabCache[pPrefabName] = prefab;
        }
        if (prefab == null || prefab.GetComponentsInChildren<PhotonView>(true).Length == 0)
        {
            Debug.LogError("Failed to Instantiate prefab: " + pPrefabName + ". It must be in a Resources folder or the PrefabCache and have a PhotonView.");
            return null;
        }
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, pPosition, pRotation);
        foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true))
            view.viewID = pSceneObject ? ++_lastSceneViewId : player.ID * 1000 + ++_lastPlayerViewId;
        return go;
    }

    public static void Destroy(GameObject pTarget)
    {
        UnityEngine.Object.Destroy(pTarget);
    }

    public static void RPC(PhotonView pView, string pMethodName, PhotonTargets pTarget, bool pEncrypt, params object[] pParameters)
    {
        if (pView == null)
        {
            Debug.LogError("RPC \"" + pMethodName + "\" has no PhotonView to run on.");
            return;
        }
        if (!inRoom)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + pMethodName + "\" gets executed nowhere.");
            return;
        }
        if (pTarget == PhotonTargets.Others) return;
        object[] args = pParameters ?? new object[0];
        int ran = 0;
        foreach (UnityEngine.MonoBehaviour mb in pView.GetComponents<UnityEngine.MonoBehaviour>())
            if (invoke(mb, pMethodName, args, true)) ran++;
        if (ran == 0)
            Debug.LogError("PhotonView with ID " + pView.viewID + " has no method \"" + pMethodName + "\" marked with [PunRPC] taking these " + args.Length + " arguments.");
    }

    /// <summary>PUN's callback messages: every active MonoBehaviour with a method of that name gets the call.</summary>
    static void sendLater(string pMethodName, params object[] pArgs)
    {
        EngineLoop.Later(0f, () =>
        {
            foreach (UnityEngine.MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
                invoke(mb, pMethodName, pArgs, false);
        });
    }

    static bool invoke(UnityEngine.MonoBehaviour pTarget, string pMethodName, object[] pArgs, bool pRpcOnly)
    {
        for (Type t = pTarget.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name != pMethodName || (pRpcOnly && !m.IsDefined(typeof(PunRPC), true))) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length != pArgs.Length) continue;
                if (ps.Where((p, i) => pArgs[i] == null ? p.ParameterType.IsValueType : !p.ParameterType.IsInstanceOfType(pArgs[i])).Any()) continue;
                m.Invoke(pTarget, pArgs);
                return true;
            }
        }
        return false;
    }
}

/// <summary>The offline server needs no app id and authenticates nobody: the settings given are not used.</summary>
public class NetworkingPeer
{
    public NetworkingPeer(string pPlayerName, ExitGames.Client.Photon.ConnectionProtocol pProtocol) { }

    public void SetApp(string pAppId, string pGameVersion) { }
}

public class AuthenticationValues
{
    public AuthenticationValues(string pUserId) { }

    public CustomAuthenticationType AuthType { get; set; }

    public void AddAuthParameter(string pKey, string pValue) { }
}

/// <summary>The "PhotonServerSettings" asset loaded from Resources.</summary>
public class ServerSettings : ScriptableObject
{
    public string AppID;
}

namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol { Udp }
}
