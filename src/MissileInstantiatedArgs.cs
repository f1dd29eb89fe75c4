using UnityEngine;

[System.Serializable]
public struct MissileInstantiatedArgs
{
    public string MissileId;
    public UnityEngine.Vector3 Position;
    public GameObject InstantiatedMissileGO;

    /// <summary>
    /// The one who is shooting
    /// </summary>
    public BoomizFightingPlayer Owner;
}
