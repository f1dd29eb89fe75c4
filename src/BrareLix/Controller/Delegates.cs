/*
 * Defines the data carried when a fight ends and the notification kinds, which are bit flags.
 */
using UnityEngine;
using BrareLix.Controller;

using System.Collections.Generic;
using BrareLix.Model;

[System.Serializable]
public struct FightEndArgs
{
    public bool HasPlayerWin;
    public bool IsPlayerDefending;
    public List<string> EquippedMissileIds;
}

namespace BrareLix.Controller
{
    /// <summary>
    /// Each member is a distinct bit, so fight | local gives 0x6 and a set of kinds fits in one
    /// int.
    /// </summary>
    [System.Serializable]
    [System.Flags]
    public enum NotificationType
    {
        friendship = 0x00000001,
        fight = 0x00000002,
        local = 0x00000004,
        WaitingForDuelResponse = 0x00000008,
    }
}
