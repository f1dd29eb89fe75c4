/*
 * Sort enum values into groups. For both comparison-operator enums, the Field variants that read a
 * second Context field are separated from the rest. Target selections are split into those aimed
 * at a Boomiz and those aimed at a building.
 */
namespace BrareLix.BehaviorTree
{
	public static class EnumExtensions
	{
		public static bool IsFieldComparison(this ComparisonOperator comparison)
		{
			return comparison == ComparisonOperator.LowerThanField ||
				comparison == ComparisonOperator.GreaterThanField ||
					comparison == ComparisonOperator.EqualsToField ||
					comparison == ComparisonOperator.LowerThanOrEqualToField ||
					comparison == ComparisonOperator.GreaterThanOrEqualToField;
		}
		
		public static bool IsFieldComparison(this FightActorComparisonOperator comparison)
		{
			return comparison == FightActorComparisonOperator.LowerThanField ||
				comparison == FightActorComparisonOperator.GreaterThanField ||
					comparison == FightActorComparisonOperator.EqualsToField ||
					comparison == FightActorComparisonOperator.LowerThanOrEqualToField ||
					comparison == FightActorComparisonOperator.GreaterThanOrEqualToField;
		}
		
		/// <summary>
		/// Each of these returns true only for its three listed values, so a selection in neither
		/// list gives false from both.
		/// </summary>
		public static bool IsBoomiz(this TargetSelection comparison)
		{
			return comparison == TargetSelection.BoomizName ||
				comparison == TargetSelection.BoomizRandom ||
					comparison == TargetSelection.BoomizStats;
		}
		
		public static bool IsBuilding(this TargetSelection comparison)
		{
			return comparison == TargetSelection.BuildingName ||
				comparison == TargetSelection.BuildingRandom ||
					comparison == TargetSelection.BuildingStats;
		}
	}
}
