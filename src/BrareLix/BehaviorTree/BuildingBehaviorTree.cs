/*
 * Declares two building enums whose numbers don't line up, so casting between them mismatches:
 * missile_launcher is 0 but Missile_launcher is 2.
 */
namespace BrareLix.BehaviorTree
{
	using BrareLix.BehaviorTree;
	using BrareLix.FSM;

	using UnityEngine;

	public enum BuildingIdentifiers
	{
	    missile_launcher,
	    bunker,
	    local_shield,
	    emp_tower,
	    freeze_mine,
	    balloon_mine
	}


	/// <summary>
	/// Any takes 0 here, and balloon_mine has no counterpart.
	/// </summary>
	public enum BuildingNames
	{
	    Any,
		Bunker,
		Missile_launcher,
		Emp_tower,
		Local_shield,
		Freeze_mine
	}
}
