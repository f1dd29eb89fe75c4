/*
 * Serializable result holding a message string and a long timestamp.
 */
using System;

[Serializable]
public class CmdResultHelloWorld
{
    public string messageValue;

    public long timestamp;
}
