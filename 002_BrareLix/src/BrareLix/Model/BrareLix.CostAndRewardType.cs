namespace BrareLix.Model
{
	public enum CostAndRewardType
	{
		NukeNSoda = 0,
		BlueFizz = 1,
		RedBar = 2,
		HardCurrency = 3,
		Missile = 4,
		Experience = 5,
		Energy = 6,
		Bonus = 7,
	}
}
