/*
 * Serializable add-entity result carrying a single integer, idcheck.
 */
using System;

[Serializable]
public class CmdResultAddEntity
{
    public int idcheck;
}
