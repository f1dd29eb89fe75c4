/*
 * Stores named float stats in a dictionary, with a serializable list that Unity can persist. After
 * Unity deserializes, OnAfterDeserialize rebuilds the dictionary from that list. Presence is
 * tracked in AllKeys: HasStat checks only AllKeys, and GetStat returns 0 for a missing key. Both
 * enum-based and string-based access go through EnumStatsToString. The operators combine two sets
 * key by key and return a new Stats, leaving both inputs unchanged.
 */
namespace BrareLix.Model
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    [Serializable]
    public class CustomKeyValuePair
    {
        public string Key;
        public float Value;
    }

    [Serializable]
    public class Stats : ISerializationCallbackReceiver
    {
        /// <summary>
        /// The set that decides whether a stat exists; each setter adds to it along with the
        /// dictionary.
        /// </summary>
        public HashSet<string> AllKeys = new HashSet<string>();

        /// <summary>
        /// The persisted form of the stats; it is only read into the dictionary, never written back
        /// from it.
        /// </summary>
        public List<CustomKeyValuePair> _serializabledCustomStats = new List<CustomKeyValuePair>();
        /// <summary>
        /// The dictionary is not the persisted form; it is rebuilt from _serializabledCustomStats.
        /// </summary>
        private Dictionary<string, float> _stats;

        public const string HITPOINT = "hitpoint";

        public const string SPEED = "speed";

        public const string COOLDOWN = "cooldown";

        public const string DAMAGE_TO_MISSILE = "damageVsMissile";

        public const string DAMAGE_TO_BUILDING = "damageToBuilding";

        public const string RADIUS = "radius";

        public const string POWER_ATK = "powerAtk";

        public const string POWER_DEF = "powerDef";

        public const string LIFETIME = "lifeTime";

        public const string SPRITE_WIDTH = "spriteWidth";

        public const string COOLDOWN_MISSILE_FACTOR = "cooldownMissileFactor";
        public const string COOLDOWN_MISSILE_FLAT = "cooldownMissileFlat";
        public const string COOLDOWN_POWER_FACTOR = "cooldownPowerFactor";
        public const string COOLDOWN_POWER_FLAT = "cooldownPowerFlat";

        public const string GLOBAL_ENERGY    = "global_energy";
        public const string GLOBAL_MAXENERGY = "global_maxEnergy";

        public const string BLACKHAT_COOLDOWN_DELAY = "blackHatCooldownDelay";

        public const string FIGHT_TIMER = "fightTimer";

        /// <summary>
        /// Shared by all instances: maps each StatType's int value to its stat-name string after
        /// the first lookup.
        /// </summary>
        public static Dictionary<int, string> cachedStringEnum = new Dictionary<int, string>();

        /// <summary>
        /// Field initializers have already created an empty serialized list, so this call adds
        /// nothing unless that list has been filled.
        /// </summary>
        public Stats()
        {
            this._stats = new Dictionary<string, float>();
            this.DeserializeToDic();
        }

        /// <summary>
        /// Copies keys and values into a separate dictionary, so changing the copy does not touch
        /// pStats; the serialized list is not copied.
        /// </summary>
        public Stats(Stats pStats)
        {
            this._stats = new Dictionary<string, float>();
            this.AllKeys.UnionWith(pStats.AllKeys);
            foreach (var ck in this.AllKeys)
            {
                if (pStats.HasStat(ck))
                {
                    this.AddStat(ck, pStats.GetStat(ck));
                }
            }
        }

        /// <summary>
        /// Only adds to the persisted list; the stat becomes readable after DeserializeToDic or
        /// deserialization runs.
        /// </summary>
        public void AddSerializedStat(string pId, float pValue)
        {
            this._serializabledCustomStats.Add(new CustomKeyValuePair { Key = pId, Value = pValue});
        }

        /// <summary>
        /// Each pair is applied in list order, so when a key repeats the last value wins.
        /// </summary>
        public void DeserializeToDic()
        {
            if (this._serializabledCustomStats != null && this._serializabledCustomStats.Count > 0)
            {
                foreach (var csk in this._serializabledCustomStats)
                {
                    this.AddStat(csk.Key, csk.Value);
                }
            }
        }

        public void OnBeforeSerialize()
        {
        }

        #region ISerializationCallbackReceiver implementation

        /// <summary>
        /// Unity calls this after loading the serialized list, which makes the stats readable
        /// through GetStat.
        /// </summary>
        public void OnAfterDeserialize()
        {
            this.DeserializeToDic();
        }
        #endregion

        public bool HasStat(string pStatName)
        {
            return this.AllKeys.Contains(pStatName);
        }

        public bool HasStat(StatType pStatType)
        {
            return this.HasStat(EnumStatsToString(pStatType));
        }

        /// <summary>
        /// A missing key reads as 0, which lets the operators treat absent stats as zero.
        /// </summary>
        public float GetStat(string pKey)
        {
            if (!this.HasStat(pKey)) return 0;
            return this._stats[pKey];
        }

        /// <summary>
        /// Inserts the key into both AllKeys and the dictionary, or just overwrites the value when
        /// it is already there.
        /// </summary>
        public void SetStat(string pKey, float pValue)
        {
            if (this.HasStat(pKey))
            {
                this._stats[pKey] = pValue;
            }
            else
            {
                this.AllKeys.Add(pKey);
                this._stats.Add(pKey, pValue);
            }
        }

        public void SetStat(StatType pStatType, float pValue)
        {
            string s = EnumStatsToString(pStatType);
            if (this.AllKeys.Contains(s))
            {
                this._stats[s] = pValue;
            }
            else
            {
                this.AllKeys.Add(s);
                this._stats.Add(s, pValue);
            }
        }

        /// <summary>
        /// The key is added to AllKeys and the value is stored with the dictionary indexer, which
        /// overwrites any earlier value.
        /// </summary>
        public void AddStat(string pId, float pValue)
        {
            this.AllKeys.Add(pId);
            if(!this.AllKeys.Contains(pId))
            {
                this._stats.Add(pId, pValue);
            }
            else
            {
                this._stats[pId] = pValue;
            }
        }

        public float GetStat(StatType pStatId)
        {
            return this.GetStat(EnumStatsToString(pStatId));
        }

        /// <summary>
        /// Computes the name on the first use of each enum value and caches it. Every value maps to
        /// its enum name except damage.
        /// </summary>
        public static string EnumStatsToString(StatType pStatType)
        {
            if (!cachedStringEnum.ContainsKey((int)pStatType))
            {
                switch (pStatType)
                {
                    // StatType.damage is stored under "damageVsMissile", so damage and
                    // DAMAGE_TO_MISSILE name the same stat.
                    case StatType.damage:
                        {
                            cachedStringEnum.Add((int)pStatType, DAMAGE_TO_MISSILE);
                            break;
                        }
                    default:
                        {
                            cachedStringEnum.Add((int)pStatType, pStatType.ToString());
                            break;
                        }
                }
            }
            return cachedStringEnum[(int) pStatType];
        }

        /// <summary>
        /// Uses the union of keys, with a missing side counting as 0: {speed:5} + {radius:2} gives
        /// {speed:5, radius:2}.
        /// </summary>
        public static Stats operator +(Stats pLeftStats, Stats pRightStats)
        {
            Stats ret = new Stats();
            HashSet <string> keys = new HashSet<string>();
            keys.UnionWith(pLeftStats.AllKeys);
            keys.UnionWith(pRightStats.AllKeys);
            foreach (string key in keys)
            {
                if (pLeftStats.HasStat(key) || pRightStats.HasStat(key))
                {
                    ret.AddStat(key, pLeftStats.GetStat(key) + pRightStats.GetStat(key));
                }
            }
            return ret;
        }

        /// <summary>
        /// Example: {speed:5} - {speed:3, radius:2} gives {speed:2, radius:-2}, since the missing
        /// left radius reads as 0.
        /// </summary>
        public static Stats operator -(Stats pLeftStats, Stats pRightStats)
        {
            Stats ret = new Stats();
            HashSet <string> keys = new HashSet<string>();
            keys.UnionWith(pLeftStats.AllKeys);
            keys.UnionWith(pRightStats.AllKeys);
            foreach (string key in keys)
            {
                if (pLeftStats.HasStat(key) || pRightStats.HasStat(key))
                {
                    ret.AddStat(key, pLeftStats.GetStat(key) - pRightStats.GetStat(key));
                }
            }
            return ret;
        }

        /// <summary>
        /// Scales every stat by the same factor, e.g. {hitpoint:10} * 1.5 gives {hitpoint:15}.
        /// </summary>
        public static Stats operator *(Stats pLeftStats, float value)
        {
            Stats ret = new Stats();
            foreach (string key in pLeftStats.AllKeys)
            {
                if (pLeftStats.HasStat(key))
                {
                    ret.AddStat(key, pLeftStats.GetStat(key)*value);
                }
            }
            return ret;
        }

        /// <summary>
        /// Starts from a copy of the left side and multiplies only keys present on both sides; keys
        /// found only on the right are dropped. {speed:2, hitpoint:10} * {speed:3, radius:4} gives
        /// {speed:6, hitpoint:10}.
        /// </summary>
        public static Stats operator *(Stats pLeftStats, Stats pRightStats)
        {
            Stats ret = new Stats(pLeftStats);
            HashSet <string> keys = new HashSet<string>();
            keys.UnionWith(pLeftStats.AllKeys);
            keys.UnionWith(pRightStats.AllKeys);
            foreach (string key in keys)
            {
                if (pLeftStats.HasStat(key) && pRightStats.HasStat(key))
                {
                    ret.SetStat(key, pLeftStats.GetStat(key)*pRightStats.GetStat(key));
                }
            }
            return ret;
        }
    }
}
