/*
 * Holds a player's PlayFab statistics as typed fields and converts them in both directions.
 * SetData clears every field and then fills it from a list of StatisticValue entries by matching
 * their names against the key constants. ConvertToUpdateList goes the other way and emits one
 * StatisticUpdate for each of the eight counters.
 */
namespace BrareLix.Model
{
    using System.Collections.Generic;
    using PlayFab.ClientModels;

    public class PlayerStatistics
    {
        public const string XP_KEY = "Xp";
        public const string RANK_KEY = "Rank";
        public const string BEST_RANK_KEY = "best_rank";
        public const string WINSTREAK_KEY = "win_streak";
        public const string TOTAL_FIGHT_KEY = "total_fight";
        public const string TOTAL_WIN_KEY = "total_win";
        public const string SCORE_KEY = "score";
        public const string DEFEAT_STREAK_KEY = "defeat_streak";

        public const string MISSILE_AMOUNT_PREFIX = "missile_amount_";
        /// <summary>
        /// Missile counts keyed by the statistic name minus MISSILE_AMOUNT_PREFIX; SetData fills
        /// it, and ConvertToUpdateList leaves it out.
        /// </summary>
        private Dictionary<string, int> _playerMissilesStock = new Dictionary<string, int>();

        public int XP = 0;
        public int RANK = 0;
        public int BEST_RANK = 0;
        public int DEFEAT_STREAK = 0;
        public int SCORE = 0;
        public int TOTAL_FIGHT = 0;
        public int TOTAL_WIN = 0;
        public int WIN_STREAK = 0;

        public PlayerStatistics()
        {
        }

        /// <summary>
        /// A full reload, not a merge. Names that match no key are skipped, and when a name appears
        /// twice the later value wins.
        /// </summary>
        public void SetData(List<StatisticValue> pUserStatistics)
        {
            // Reset first, so a statistic missing from the input ends up as 0 instead of keeping
            // its old value.
            this.XP = 0;
            this.RANK = 0;
            this.BEST_RANK = 0;
            this.DEFEAT_STREAK = 0;
            this.SCORE = 0;
            this.TOTAL_FIGHT = 0;
            this.TOTAL_WIN = 0;
            this.WIN_STREAK = 0;
            // A fresh dictionary, so missile ids from an earlier load do not carry over.
            this._playerMissilesStock = new Dictionary<string, int>();
            foreach (StatisticValue stat in pUserStatistics)
            {
                if (stat.StatisticName == XP_KEY)
                {
                    this.XP = stat.Value;
                }

                else if (stat.StatisticName.StartsWith(MISSILE_AMOUNT_PREFIX))
                {
                    // Example: "missile_amount_loco" becomes the id "loco".
                    string id = stat.StatisticName.Replace(MISSILE_AMOUNT_PREFIX, string.Empty);
                    // The key is added first and then overwritten, so a repeated missile statistic
                    // keeps its last value.
                    if (this._playerMissilesStock.ContainsKey(id) == false)
                    {
                        this._playerMissilesStock.Add(id, 0);
                    }
                    this._playerMissilesStock[id] = stat.Value;
                }

                else if (stat.StatisticName == RANK_KEY)
                {
                    this.RANK = stat.Value;
                }

                else if (stat.StatisticName == BEST_RANK_KEY)
                {
                    this.BEST_RANK = stat.Value;
                }

                else if (stat.StatisticName == WINSTREAK_KEY)
                {
                    this.WIN_STREAK = stat.Value;
                }
                else if (stat.StatisticName == DEFEAT_STREAK_KEY)
                {
                    this.DEFEAT_STREAK = stat.Value;
                }
                else if (stat.StatisticName == SCORE_KEY)
                {
                    this.SCORE = stat.Value;
                }

                else if (stat.StatisticName == TOTAL_FIGHT_KEY)
                {
                    this.TOTAL_FIGHT = stat.Value;
                }
                else if (stat.StatisticName == TOTAL_WIN_KEY)
                {
                    this.TOTAL_WIN = stat.Value;
                }
            }
        }

        /// <summary>
        /// Builds the eight counters as PlayFab StatisticUpdate entries; no version is set, and
        /// missile stocks are not included.
        /// </summary>
        public List<StatisticUpdate> ConvertToUpdateList()
        {
            return new List<StatisticUpdate>()
            {
                new StatisticUpdate()
                {
                    StatisticName = XP_KEY,
                    Value = this.XP
                },
                new StatisticUpdate()
                {
                    StatisticName = RANK_KEY,
                    Value = this.RANK
                },
                new StatisticUpdate()
                {
                    StatisticName = BEST_RANK_KEY,
                    Value = this.BEST_RANK
                },
                new StatisticUpdate()
                {
                    StatisticName = WINSTREAK_KEY,
                    Value = this.WIN_STREAK
                },
                new StatisticUpdate()
                {
                    StatisticName = TOTAL_FIGHT_KEY,
                    Value = this.TOTAL_FIGHT
                },
                new StatisticUpdate()
                {
                    StatisticName = TOTAL_WIN_KEY,
                    Value = this.TOTAL_WIN
                },
                new StatisticUpdate()
                {
                    StatisticName = SCORE_KEY,
                    Value = this.SCORE
                },
                new StatisticUpdate()
                {
                    StatisticName = DEFEAT_STREAK_KEY,
                    Value = this.DEFEAT_STREAK
                }
            };
        }
    }
}
