/*
 * Serializable result flagging whether the entity was removed.
 */
using System;

[Serializable]
public class CmdResultRemoveEntity
{
    public bool hasBeenRemoved;
}
