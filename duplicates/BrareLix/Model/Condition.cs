/*
 * Describes a requirement as a type, a target id and an amount. It turns this into localized text
 * by lowercasing the type into a key, optionally with a context suffix, and inserting the amount
 * into the result.
 */
using System;

namespace BrareLix.Model
{
  [Serializable]
  public class Condition
  {
    public ConditionType type;
    public string targetId;
    public int amount;


    public override string ToString () {

      string textData = LocalizationManager.ToLocalized("$" + type.ToString().ToLower() + "_description");

      // If formatting fails, the unformatted text is kept.
      try {
        textData = string.Format(textData, amount);
      }
      catch (Exception) {

      }

      return textData;

    }

    public string ToString (string pUseContext) {

      string textDataCat = type.ToString().ToLower() + "_description_" + (pUseContext ?? string.Empty).ToLower();

      if (string.IsNullOrEmpty(pUseContext) || !LocalizationManager.HasLocalizationKey(textDataCat)) {
        return ToString();
      }

      string textData = LocalizationManager.ToLocalized("$" + textDataCat);

      try {
        textData = string.Format(textData, amount);
      }
      catch (Exception) {

      }

      return textData;

    }

  }
}
