/*
 * Holds one comparison setting that pairs a Boomiz or building with a stat, an operator, a value
 * and a field name. One constructor sets starting defaults; the other copies another instance.
 */
using BrareLix.Model;

namespace BrareLix.BehaviorTree
{
	[System.Serializable]
	public class BoomizComparisonData : ComparisonData
	{
		public BoomizNames Boomiz;
		public BuildingNames Building;
		public FightActorComparisonOperator Comparison;
		public StatsNames Stats;

		/// <summary>
		/// Defaults: Boomiz bill, any building, Equals, the cooldown stat, a value of zero and an
		/// empty field name.
		/// </summary>
		public BoomizComparisonData()
		{
			Boomiz = BoomizNames.bill;
			Building = BuildingNames.Any;
			Comparison = FightActorComparisonOperator.Equals;
			Stats = StatsNames.cooldown;
			Value = 0;
			FieldName = string.Empty;
		}

		/// <summary>
		/// Copies every field one by one, so edits to the new instance leave the source unchanged.
		/// </summary>
		public BoomizComparisonData(BoomizComparisonData pBoomizComparisonData)
		{
			Boomiz = pBoomizComparisonData.Boomiz;
			Building = pBoomizComparisonData.Building;
			Comparison = pBoomizComparisonData.Comparison;
			Stats = pBoomizComparisonData.Stats;
			Value = pBoomizComparisonData.Value;
			FieldName = pBoomizComparisonData.FieldName;
		}
	}
}
