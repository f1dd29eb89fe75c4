/*
 * Represents a cost or reward as a type, an id and an amount, and converts between it and short
 * text codes such as "10HC". Parse splits the text into an amount and a two-letter code. It maps
 * the code to a type with GetCodeVirtualCurToEnum and, for bonus codes, to an id with
 * GetBonusIdFromBonusType. GetVirtualCurrencyCode maps a value back to its code, and IsCurrency
 * sorts types into currencies and other rewards.
 */
using System;
using UnityEngine.Serialization;
using BrareLix.Error;

namespace BrareLix.Model
{
    [Serializable]
    public class CostAndReward
    {
        #region consts
        /// <summary>
        /// Ids stored in id when type is Bonus; GetBonusIdFromBonusType and GetVirtualCurrencyCode
        /// map them to and from the codes "BR", "BT" and "BH".
        /// </summary>
        public const string BONUS_FIGHT_REWARD = "BonusFightRewards";
        public const string BONUS_TIME_REDUCED = "BonusTimeReduced";
        public const string BONUS_HC_REDUCED = "BonusHCReduced";
        #endregion

        [FormerlySerializedAs("type")]
        public CostAndRewardType type;

        [FormerlySerializedAs("id")]
        public string id;

        [FormerlySerializedAs("amount")]
        public int amount;

        /// <summary>
        /// Creates a CostAndReward object by parsing the input.
        /// </summary>
        /// <param name="pToParse">Has to be a CR expression in a string form. (e.g. : "10hc")</param>
        /// <returns>Returns a new CostAndReward object built from the CR expression. returns null on invalid CR expression.</returns>
        public static CostAndReward Parse(string pToParse)
        {
            CostAndReward lResult = null;

            // Input of two characters or fewer returns null without a warning.
            if (pToParse.Length > 2)
            {
                // The last two characters are the type code and everything before them is the
                // amount. For example, "10HC" gives 10 HardCurrency and "5BT" gives a Bonus with
                // id BonusTimeReduced. Codes are matched case-sensitively.
                string lTypeStr = pToParse.Substring(pToParse.Length - 2);
                string lAmountStr = pToParse.Substring(0, pToParse.Length - 2);

                try
                {
                    // lResult is assigned only after the whole initializer succeeds, so a bad
                    // amount or an unknown code leaves it null, and the method logs a warning and
                    // returns null.
                    lResult = new CostAndReward
                    {
                        amount = int.Parse(lAmountStr),
                        id = "",
                        type = GetCodeVirtualCurToEnum(lTypeStr)
                    };
                    // Only bonus types carry an id; currencies keep the empty one.
                    if (lResult.type == CostAndRewardType.Bonus) lResult.id = GetBonusIdFromBonusType(lTypeStr);
                }
                catch(Exception)
                {
                    CustomDebug.LogWarningFormat("Impossible to parse CostAndReward '{0}'", pToParse);
                }
            }

            return lResult;
        }

        /// <summary>
        /// Returns a new object with the same three fields, so changing the copy leaves the
        /// original untouched.
        /// </summary>
        public CostAndReward Clone()
        {
            return new CostAndReward() { type = type, id = id, amount = amount };
        }

        #region const_readonly_value
        /// <summary>
        /// The id's of all the usable currency.
        /// </summary>
        public static readonly string[] ALL_CURRENCY_KEY = { "BF", "RB", "NS", "HC" };

        /// <summary>
        /// One shared instance with public mutable fields, holding zero hard currency. Changing its
        /// fields changes it for every user, so callers that need to alter it should Clone it
        /// first.
        /// </summary>
        public static readonly CostAndReward Free = new CostAndReward() { amount = 0, id = "", type = CostAndRewardType.HardCurrency };
        #endregion

        /// <summary>
        /// Returns the id of the currency (e.g. "HC", "BF", "RB").
        /// </summary>
        /// <param name="pCR">CR you want the associated currency id.</param>
        /// <returns>"HC" | "BF" | "RB" | "XP" | "NS" from the CR</returns>
        public static string GetVirtualCurrencyCode(CostAndReward pCR)
        {
            // Experience maps to "XP", but GetCodeVirtualCurToEnum has no case for "XP", so that
            // code does not parse back. Types with no case here, such as Missile, return ""
            // without logging.
            switch (pCR.type)
            {
                case CostAndRewardType.BlueFizz:
                    return "BF";
                case CostAndRewardType.HardCurrency:
                    return "HC";
                case CostAndRewardType.NukeNSoda:
                    return "NS";
                case CostAndRewardType.RedBar:
                    return "RB";
                case CostAndRewardType.Experience:
                    return "XP";
                case CostAndRewardType.Bonus:
                {
                    // A bonus id other than the three constants breaks out of both switches to the
                    // error log below and returns "".
                    switch (pCR.id)
                    {
                        case BONUS_FIGHT_REWARD:
                            return "BR";
                        case BONUS_TIME_REDUCED:
                            return "BT";
                        case BONUS_HC_REDUCED:
                            return "BH";
                        default:
                            break;
                    }
                    break;
                }
                default:
                    return "";
            }
            UnityEngine.Debug.LogError("[Cost.cs:GetVirtualCurrencyCode]: " + pCR.type.ToString() + "(id : " + pCR.id + ") is not valid");
            return "";
        }

        /// <summary>
        /// Returns the enum value associated to the currency id.
        /// </summary>
        /// <param name="pType">currency id string.</param>
        /// <returns>Returns the CurrencyType of the currency id string pType .</returns>
        public static CostAndRewardType GetCodeVirtualCurToEnum(string pType)
        {
            // Inverse of GetVirtualCurrencyCode for the four currencies and the three bonus codes.
            // Any other string, including "XP" and lowercase codes, throws BrarelixCustomException,
            // which Parse catches.
            switch (pType)
            {
                case "BF":
                    return CostAndRewardType.BlueFizz;
                case "HC":
                    return CostAndRewardType.HardCurrency;
                case "NS":
                    return CostAndRewardType.NukeNSoda;
                case "RB":
                    return CostAndRewardType.RedBar;
                case "BT":
                case "BR":
                case "BH":
                    return CostAndRewardType.Bonus;
                default:
                    throw new BrarelixCustomException(string.Format("'{0}' is not a currency, use CostAndReward::IsCurrency() before calling this method", pType));
            }
        }

        /// <summary>
        /// Gives the Bonus id for a bonus code; other codes log an error and return null.
        /// </summary>
        public static string GetBonusIdFromBonusType(string pType)
        {
            switch (pType)
            {
                case "BT":
                    return BONUS_TIME_REDUCED;
                case "BR":
                    return BONUS_FIGHT_REWARD;
                case "BH":
                    return BONUS_HC_REDUCED;
                default:
                    UnityEngine.Debug.LogError("[Cost.cs:GetBonusIdFromBonusType]: " + pType + " is not valid");
                    return null;
            }
        }

        /// <summary>
        /// Check if the current CostAndReward is a currency or not.
        /// </summary>
        /// <returns><c>true</c> if current CostAndReward is a currency, <c>false</c> otherwise.</returns>
        public bool IsCurrency()
        {
            return IsCurrency(type);
        }

        /// <summary>
        /// Check if the pType CostAndRewardType is a currency or not.
        /// </summary>
        /// <param name="pType">Type of CR to test.</param>
        /// <returns><c>true</c> if pType is a currency, <c>false</c> otherwise.</returns>
        public static bool IsCurrency(CostAndRewardType pType)
        {
            // Any type not listed here counts as a currency by default, so a new non-currency type
            // must be added to the false cases.
            switch (pType)
            {
                //Not a currency
                case CostAndRewardType.Missile:
                case CostAndRewardType.Experience:
                case CostAndRewardType.Bonus:
                    return false;

                //this are currency
                default:
                    return true;
            }
        }
    }
}
