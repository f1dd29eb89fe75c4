/*
 * Abstracts creating a GameObject from a prefab id, position and rotation, and destroying it
 * later.
 */
using UnityEngine;


public interface IPunPrefabPool
{
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

    void Destroy(GameObject gameObject);
}
