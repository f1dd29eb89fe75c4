/*
 * Holds reference-name constants; BoomizHandledRefNames derives from it and adds scene-object
 * names.
 */
using UnityEngine;

namespace BrareLix.FSM 
{
	public class HandledRefNames
	{
		public const string DeltaTime = "Time";
	}
}
