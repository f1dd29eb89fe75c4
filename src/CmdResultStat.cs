/*
 * Serializable result holding an array of stat strings and a PlayFab id.
 */
using System;

[Serializable]
public class CmdResultStat
{
    public string[] Stats;
    public string PlayFabId;
}
