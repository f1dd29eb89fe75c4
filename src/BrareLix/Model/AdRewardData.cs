/*
 * Holds weighted ad reward rows parsed from CSV and draws one reward set for the player's current
 * townhall level, leaving out rows that offer a bonus the player already owns. When nothing is
 * drawn, a single free reward is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrareLix.Model;
using BrareLix.Tools;

namespace BrareLix.Model
{
    public class AdRewardData
    {
        public List<AdRewardDataEntry> pool;

        public AdRewardData(string pRewardCSVFileString)
        {
            pool = CSVSerialization.Deserialize<AdRewardDataEntry>(pRewardCSVFileString);
        }

        /// <returns> If no list was found, it'll give out FREE reward </returns>
        public List<CostAndReward> GetRandomReward()
        {
            PlayerData playerData = Controller.Singleton<Controller.GameController>.Instance.PlayerData;

            int currentTempleLvl = Controller.Singleton<Controller.GameController>.Instance.DataController.GetCityEntityLevel(playerData, "townhall", MapType.City);

            // Only rows whose temple level equals the townhall level are candidates.
            List<AdRewardDataEntry> entriesAvailable = pool.FindAll(rw => rw.LevelTemple == currentTempleLvl);

            // player data
            List<string> bonusesIdOwned = playerData.Bonuses.GetAllbonusType();

            if (entriesAvailable == null) // no list found
            {
                return Utils.ToList(CostAndReward.Free);
            }

            // removing the one that can't be proposed because the player already own them
            entriesAvailable.RemoveAll(r => (r.ToList().Find(rw => bonusesIdOwned.FindAll(b => b == rw.id).Count > 0) != null));

            var sum = 0f;

            // sum of weights
            foreach (var entry in entriesAvailable)
            {
                sum += entry.Weight;
            }

            // Subtracting weights from the total picks each row in proportion to its weight:
            // weights 1 and 3 give a sum of 4, and a draw of 2.5 leaves 3 after the first row (not
            // exceeded) and 0 after the second, so the second row is chosen. With no candidates
            // the sum is 0 and the loop returns nothing.
            var probability = UnityEngine.Random.Range(0f, sum);

            // casting around
            foreach (var entry in entriesAvailable)
            {
                sum -= entry.Weight;

                if (probability > sum)
                {
                    return entry.ToList();
                }
            }

            CustomDebug.Log("[AdRewardData] We're not supposed to reach this code, there's either a problem in the data or in the algorithm");
            return Utils.ToList(CostAndReward.Free);

        }



    }
}
