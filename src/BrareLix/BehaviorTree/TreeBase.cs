/*
 * Holds the behavior-tree enums for selectors, stat names, comparison operators, editor field
 * kinds, node status and condition options; some sets line up by number, so their values match as
 * ints only where the orders agree.
 */
namespace BrareLix.BehaviorTree
{
	using System;
	using System.Runtime.Serialization.Formatters.Binary;

	using BrareLix.FSM;
	using BrareLix.Model;





	public enum BoomizSelector
	{
		Stats,
		Name,
		Random
	}

	public enum BuildingSelector
	{
	    BuildingName,
	    BuildingStats,
	    BuildingRandom
	}

	public enum StatsNames
	{
		damageToBuilding,
		hitpoint,
		damageVsMissile,
		lifeTime,
		speed,
		cooldown,
		radius
	}

	public enum FightType
	{
		Attack,
		Defense
	}

	/// <summary>
	/// BoomizStats to BoomizRandom equal BoomizSelector's values 0 to 2, and the building members
	/// equal BuildingSelector plus 3, so BuildingStats is 1 + 3 = 4.
	/// </summary>
	public enum TargetSelection
	{
		BoomizStats,
		BoomizName,
		BoomizRandom,
		BuildingName,
		BuildingStats,
		BuildingRandom 
	}

	/// <summary>
	/// Inside this namespace this type hides BrareLix.FSM.ComparisonOperator despite the using
	/// directive; the orders differ, Equals being 2 here and 0 there.
	/// </summary>
	public enum ComparisonOperator
	{
		LowerThan,
		GreaterThan,
		Equals,
		LowerThanOrEqual,
		GreaterThanOrEqual,
		Exists,
		NotExists,
		LowerThanField,
		GreaterThanField,
		EqualsToField,
		LowerThanOrEqualToField,
		GreaterThanOrEqualToField
	}

	public enum PresetComparisaon
	{
		Random,
		Lowest,
		Largest,
	}

	/// <summary>
	/// Repeats ComparisonOperator's twelve members at the same numbers 0 to 11, then adds Lowest 12
	/// and Greatest 13.
	/// </summary>
	public enum FightActorComparisonOperator
	{
		LowerThan,
		GreaterThan,
		Equals,
		LowerThanOrEqual,
		GreaterThanOrEqual,
		Exists,
		NotExists,
		LowerThanField,
		GreaterThanField,
		EqualsToField,
		LowerThanOrEqualToField,
		GreaterThanOrEqualToField,
		Lowest,
		Greatest,
	}

	public enum GUIField
	{
		BoundsField,
		ColorField,
		CurveField,
		EnumMaskField,
		EnumPopup,
		FloatField,
		IntField,
		IntSlider,
		LayerField,
		RectField,
		TagField,
		TextField,
		Toggle,
		ToggleLeft,
		Vector2Field,
		Vector3Field,
		Vector4Field
	}

	public enum Status
	{
		Success,
		Failure,
		Running,
		Error
	}

	public enum ConditionOptions
	{
		CustomFieldExists,
		FightType,
		FightTime,
		FightTimeLeftBeforeEnd,
		IsBoomizSelected,
		IsTargetSelected,
		IsPowerSelected,
		IsTargetAlive,
		HasBoomizComposition,
		OpponentHasBuilding,
		OpponentHasBoomiz
	}
}
