/*
 * Whose units a power or modifier may target: the player's own, the opponent's, both or none.
 */
using System;

namespace BrareLix.Model
{
    [Flags]
    public enum TargetedUnitBelonging
    {
        none = 0,
        mine = 1 << 0,
        opponents = 1 << 1
    }
}
