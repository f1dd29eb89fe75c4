/*
 * Kinds of unlock condition: player level, owning a building on the map, or reaching a building
 * level.
 */
namespace BrareLix.Model
{
	public enum ConditionType
	{
		PlayerLevel = 0,
		OwnBuildingOnMap = 1,
		TownHallAtLevelOrMore = 2,
		MissileFactoryAtLevelOrMore = 3,
		GeoLabAtLevelOrMore = 4,
		BuildingAtLevelOrMore = 5,
		ResearchCenterAtLevelOrMore = 6,
	}
}
