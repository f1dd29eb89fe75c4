/*
 * Keeps a player's timed bonuses and applies them as percentage factors to upgrade end times,
 * hard-currency costs and fight rewards. Every lookup calls refreshBonuses first, which removes
 * expired bonuses and asks the network controller to sync when any were removed. Each bonus is
 * matched by a fixed ID string, and its Value is read as a percentage. Adding a bonus raises
 * OnTimedBonusAdded.
 */
using System;
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;

[Serializable]
public class PlayerBonuses
{
    /// <summary>
    /// Bonuses are not deduplicated; a lookup by id finds the first match.
    /// </summary>
    public List<PlayerTimedBonusModel> TimedBonuses;

    public PlayerBonuses()
    {
        TimedBonuses = new List<PlayerTimedBonusModel>();
    }

    /// <summary>
    /// Handlers are stored in this private delegate and invoked by AddTimedBonus.
    /// </summary>
    private Action<PlayerTimedBonusModel> onTimedBonusAdded_Internal;
    public event Action<PlayerTimedBonusModel> OnTimedBonusAdded
    {
        add { this.onTimedBonusAdded_Internal += value; }
        remove { this.onTimedBonusAdded_Internal -= value; }
    }

    /// <summary>
    /// A bonus whose definition cannot be found has 0 time left, so it is removed here too.
    /// </summary>
    private void refreshBonuses()
    {
        // The sync runs only when something was actually removed.
        int removedItemCount = this.TimedBonuses.RemoveAll(bonus => bonus.GetTimeLeft() <= 0);
        if (removedItemCount > 0)
        {
            GameController.Instance.NetworkController.UpdateBonuses();
        }
    }

    /// <summary>
    /// Returns 0 when there is no "BonusTimeReduced" bonus or when the upgrade duration is not
    /// positive.
    /// </summary>
    public long GetNewTimestampWithBonus(IUpgradable pUpgradingEntity, FightEntityController pUpgradeController, PlayerData pPlayerData, long pBaseTimeStamp)
    {
        var bonus = this.GetTimedBonusWithId("BonusTimeReduced");
        if (bonus == null) return 0;

        long upgradeDuration = -1;
        long result = 0;

        upgradeDuration = pUpgradeController.GetUpgradeDuration(pPlayerData, pUpgradingEntity);

        if (upgradeDuration <= 0) return 0;

        result = pBaseTimeStamp + upgradeDuration;

        // Scales the whole end timestamp, not just the duration: base 1000 + duration 200 with
        // Value 80 gives round(1200 * 0.8) = 960.
        return (long)Math.Round(result * bonus.Value * 0.01);
    }

    public long GetNewTimestampWithBonus(PlayerEntity pUpgradingEntity, MapController pUpgradeController, long pBaseTimeStamp)
    {
        var bonus = this.GetTimedBonusWithId("BonusTimeReduced");
        if (bonus == null) return 0;

        long upgradeDuration = -1;
        long result = 0;

        upgradeDuration = pUpgradeController.GetUpgradeDuration(pUpgradingEntity);

        if (upgradeDuration <= 0) return 0;

        result = pBaseTimeStamp + upgradeDuration;

        return (long)Math.Round(result * bonus.Value * 0.01);
    }

    /// <summary>
    /// Costs of 0 or less, and calls made with no "BonusHCReduced" bonus, return the cost
    /// unchanged.
    /// </summary>
    public int CalculateHCWithBonus(int pCurrentHC)
    {
        var bonus = this.GetTimedBonusWithId("BonusHCReduced");
        if (pCurrentHC <= 0 || bonus == null) return pCurrentHC;
        // Never drops below 1: a cost of 20 with Value 50 gives 10.
        return Math.Max((int)Math.Round(pCurrentHC * bonus.Value * 0.01f), 1);
    }

    /// <summary>
    /// Without the bonus it returns the same list object. With it, every entry is cloned, so the
    /// input list is never changed.
    /// </summary>
    public List<CostAndReward> CalculateFightCostAndRewardWithBonus(List<CostAndReward> pRewards)
    {
        var bonus = this.GetTimedBonusWithId("BonusFightRewards");
        if (bonus == null) return pRewards;

        List<CostAndReward> alteredRewards = new List<CostAndReward>();
        foreach (var reward in pRewards)
        {
            var alteredReward = reward.Clone();
            if (alteredReward.IsCurrency())
            {
                // Only currency entries are scaled: an amount of 100 with Value 150 becomes 150.
                alteredReward.amount = (int)Math.Round(alteredReward.amount * 0.01f * bonus.Value);
            }

            alteredRewards.Add(alteredReward);
        }

        return alteredRewards;
    }

    /// <summary>
    /// Prunes expired bonuses before searching, so an expired bonus is never returned.
    /// </summary>
    public PlayerTimedBonusModel GetTimedBonusWithId(string pId)
    {
        this.refreshBonuses();
        return this.TimedBonuses.Find(b => b.ID == pId);
    }

    /// <summary>
    /// Returns the active bonus ids in a fixed order: fight rewards, then hard currency, then time.
    /// </summary>
    public List<String> GetAllbonusType()
    {
        List<String> bonusType = new List<String>();
        this.refreshBonuses();
        PlayerTimedBonusModel bonus = this.GetTimedBonusWithId("BonusFightRewards");
        if (bonus != null)
        {
            bonusType.Add(bonus.ID);
        }
        bonus = this.GetTimedBonusWithId("BonusHCReduced");
        if (bonus != null)
        {
            bonusType.Add(bonus.ID);
        }
        bonus = this.GetTimedBonusWithId("BonusTimeReduced");
        if (bonus != null)
        {
            bonusType.Add(bonus.ID);
        }

        return bonusType;
    }

    /// <summary>
    /// The new bonus is added after pruning; subscribers are notified only after it is in the list.
    /// </summary>
    public void AddTimedBonus(PlayerTimedBonusModel pBonus)
    {
        this.refreshBonuses();
        this.TimedBonuses.Add(pBonus);
        if (this.onTimedBonusAdded_Internal != null) this.onTimedBonusAdded_Internal(pBonus);
    }
}

[Serializable]
public class PlayerTimedBonusModel
{
    public string ID;
    public long Timestamp;
    public int Value;

    public PlayerTimedBonusModel()
    {

    }

    /// <summary>
    /// Returns time left in ticks. A bonus with no definition counts as expired and returns 0.
    /// </summary>
    public long GetTimeLeft()
    {
        var bonusDefinition = GameController.Instance.EntityDefinitionController.GetBonusDefinition(this.ID);
        if (bonusDefinition == null)
        {
            return 0;
        }

        // Timestamp is in ticks, so a 3600-second duration adds 36,000,000,000 ticks before server
        // time is subtracted.
        var endTimeStamp = this.Timestamp + TimeSpan.FromSeconds(bonusDefinition.durationInSeconds).Ticks;
        return endTimeStamp - TimeProvider.GetServersNow().Ticks;
    }

    public PlayerTimedBonusModel Clone()
    {
        return new PlayerTimedBonusModel
        {
            ID = this.ID,
            Timestamp = this.Timestamp,
            Value = this.Value,
        };
    }
}
