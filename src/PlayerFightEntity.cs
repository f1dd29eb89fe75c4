/*
 * Shared base for upgradable fight entities. Subclasses supply the definition, keys and stat rows,
 * while the base reads the id and localized name from FightEntity. It also offers a helper that
 * turns a stat difference into display rows.
 */
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Lang;
using UnityEngine;
using BrareLix.Model;

public abstract class PlayerFightEntity : IUpgradable
{
	public FightEntityInfo FightEntity;
	public Stats CurrentStats;

	public abstract FightEntityDefinition Definition { get; set; }
	public abstract string GetBuildingName();
	public abstract List<UpgradeInfo> GetUpgradeInfos(InitializationControllerListener pController);
	public abstract List<UpgradeInfo> GetInfos(InitializationControllerListener pController);
	public abstract string GetUpgradeAction();
	public abstract string GetUpgradingTimeAction();
	public abstract string GetUpgradeStartSound();
	public abstract string GetUpgradeOverSound();

	public string GetId()
	{
		return FightEntity.Id;
	}

	public string GetLocalizedName()
	{
		// The name key is built as "$" + id + "_name".
		return LocalizationManager.ToLocalized("$" + FightEntity.Id + "_name");
	}

	/// <summary>
	/// Adds one row per stat whose gain is non-zero, taking the current value from pStats. The stat
	/// name is lowercased and prefixed with pLocalizationPrefix, e.g. "$stat_" with StatType.radius
	/// gives "$stat_radius".
	/// </summary>
	protected static void getUpgrateInfo(List<UpgradeInfo> pResult, Stats pStats, Stats pGainedStats, string pLocalizationPrefix)
	{
		for (int i = 0; i < (int)StatType.Count; ++i)
		{
			StatType statType = (StatType)i;
			float gainedValue = pGainedStats.GetStat(statType);

			if (gainedValue == 0)
			{
				continue;
			}

			pResult.Add(new UpgradeInfo
			{
				StatName = pLocalizationPrefix + statType.ToString().ToLower(),
				Bonus = gainedValue,
				CurrentValue = pStats.GetStat(statType)
			});
		}
	}
}
