/*
 * Pairs a prefab name with the Stats given to the spawned invocation.
 */
using BrareLix.Controller;
using System;
using UnityEngine;

namespace BrareLix.Model
{
    [Serializable]
    public class InvocationInfo
    {
        public string InvocationPrefabName;
        public Stats InvocationStats;
    }
}
