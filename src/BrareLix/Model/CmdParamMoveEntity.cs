/*
 * Serializable command parameters: entity id, map type and int2 coordinates to move to.
 */
using BrareLix.Model;
using System;

namespace BrareLix.Model
{
	[Serializable]
	public class CmdParamMoveEntity
	{
	    public int id;
	    public int mapType;
	    public int2 coordonates;
	}
}
