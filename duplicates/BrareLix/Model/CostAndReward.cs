/*
 * A typed amount with an optional id, used for both prices and rewards. It also maps currency
 * types to and from their two-letter codes, and a type counts as a currency unless it is excluded
 * as a missile, experience or rank type.
 */
using System;
using BrareLix.Error;

namespace BrareLix.Model
{
  [Serializable]
  public class CostAndReward
  {
    /// <summary>
    /// One shared instance reused by every caller, so any change to its fields is seen everywhere.
    /// </summary>
    public static readonly CostAndReward Free = new CostAndReward { amount = 0, id = string.Empty, type = CostAndRewardType.HardCurrency };
    public static readonly string[] ALL_CURRENCY_KEY = new[]{"BF", "RB", "NS", "HC"};

    public CostAndRewardType type;
    public string id;
    public int amount;

    public CostAndReward(){}

    public CostAndReward Clone () {
      return new CostAndReward {
       type = type,
       id = id,
       amount = amount
     };
   }

   /// <summary>
   /// Experience maps to XP, but GetCodeVirtualCurToEnum does not accept XP and throws on it.
   /// </summary>
   public static string GetVirtualCurrencyCode (CostAndRewardType pType) {
    switch (pType) {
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
      default:
      return string.Empty;

    }
  }



  public static CostAndRewardType GetCodeVirtualCurToEnum (string pType) {

    switch (pType) {
      case "BF":
      return CostAndRewardType.BlueFizz;
      case "HC":
      return CostAndRewardType.HardCurrency;
      case "NS":
      return CostAndRewardType.NukeNSoda;
      case "RB":
      return CostAndRewardType.RedBar;
      default:
      throw new BrarelixCustomException(string.Format(
        "'{0}' is not a currency, use CostAndReward::IsCurrency() before calling this method",
         pType
          ));
    }
  }

  public bool IsCurrency () {
    return IsCurrency(type);
  }

  /// <summary>
  /// Any enum value not excluded here counts as a currency.
  /// </summary>
  public static bool IsCurrency (CostAndRewardType pType) {

    // Missiles types are not currency
    return pType != CostAndRewardType.Missile
    && pType != CostAndRewardType.Experience
    && pType != CostAndRewardType.Rank;

  }

}
}
