/*
 * Serializable command parameters: entity id, map type, new state node ID and timestamp.
 */
using BrareLix.Model;
using System;

namespace BrareLix.Model
{
	[Serializable]
	public class CmdParamDoActionOnEntity
	{
	    public int id;
	    public int mapType;
		public string newStateNodeID;
		public long timestamp;
	}
}
