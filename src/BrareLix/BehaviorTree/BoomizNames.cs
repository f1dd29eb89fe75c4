/*
 * Names the Boomiz as a plain enum, bill 0 through firefighter 18; max is 17, not the last value.
 */
namespace BrareLix.BehaviorTree
{
	using BrareLix.BehaviorTree;
	using BrareLix.FSM;

	using UnityEngine;

	public enum BoomizNames
	{
		bill,
		cruzader,
		lee,
		flash,
		freeze,
		magnet,
		sneaky,
		ninja,
		pepper,
		glutton,
		arsonist,
		knight,
		v64,
		hermes,
		blackHole,
		blackHat,
		dustBin,
		max,
		firefighter
	}
}
