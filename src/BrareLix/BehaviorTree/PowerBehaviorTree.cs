/*
 * Declares PowerNames, nine power identifiers numbered 0 to 8, and the preset trajectory kinds
 * randomStraight and custom.
 */
namespace BrareLix.BehaviorTree
{
	using BrareLix.BehaviorTree;
	using BrareLix.FSM;

	using UnityEngine;

	public enum PowerNames
	{
		power_increasespeed,
		power_reducespeed,
		power_increasecd,
		power_loco,
		power_shield,
		power_iem,
		power_reducecd,
		power_increaselife,
		power_timer
	}


    public enum PresetTrajectoriesNames
    {
        randomStraight,
        custom
    }
}
