using System;
using UnityEngine;

public static class ExtensionMethods
{
    // Whether the object itself is active, whatever its parents are.
    public static bool GetActive(this GameObject pGameObject)
    {
        return pGameObject.activeSelf;
    }

    // Name of the method the delegate calls last (the one MonoBehaviour.Invoke can call by name).
    public static string GetDelegateName(this Delegate pDelegate)
    {
        return pDelegate.Method.Name;
    }
}
