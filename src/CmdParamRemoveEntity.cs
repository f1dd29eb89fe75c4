/*
 * Serializable payload carrying the id of the entity to remove.
 */
using System;

[Serializable]
public class CmdParamRemoveEntity
{
    public int id;
}
