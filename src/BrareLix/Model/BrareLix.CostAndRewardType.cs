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
		// Types of an older currency set that screens still name (reward colours, production
		// checks); no declared type means the same and no data holds them.
		BOOMZ_CASH = 8,
		NITRO = 9,
		GOLD = 10,
		POETIC = 11,
		COCO = 12,
		CURRENCY_WITH_STOLEN_CAPEXITY = 13,
		CURRENCY_DEPENDANT = 14,
		NEEDED_POPULATION = 15,
	}
}
