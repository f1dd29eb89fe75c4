/*
 * What a modifier applies to; a modifier may apply to several (tested with &).
 */
using System;

namespace BrareLix.Model
{
    [Flags]
    public enum TargetType
    {
        Boomiz = 1 << 0,
        Buildings = 1 << 1,
        Player = 1 << 2,
        Fight = 1 << 3
    }
}
