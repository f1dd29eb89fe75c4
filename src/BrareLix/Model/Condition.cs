/*
 * Describes one gameplay condition row, made of a type, an amount and a target id, for display.
 * Both ToString overloads build a localization key from the lowercased type, look it up through
 * LocalizationManager and put Amount in the text's {0} slot. The overload that takes a context
 * uses a context-specific key when one exists and otherwise falls back to the plain one.
 */
using System;
using UnityEngine.Serialization;
using BrareLix.Lang;
using BrareLix.Tools;

namespace BrareLix.Model
{
    /// <summary>
    /// A condition made of a type, an amount and a target id, readable from a CSV row.
    /// </summary>
    [Serializable]
    [CSVSerializable(true, 1, new char[] { ',' })]
    /// <example>
    /// <pre>
    /// CSV = 
    /// <code>
    /// Type	Amount	TargetId
    /// Score	0	ALL
    /// ProductCollected	2	0
    /// </code>
    /// C# :
    /// <code>
    /// var x = CSV.Parse(data);
    /// for(int i = 1 ; i &lt; x.Count ; ++i)
    /// {
    ///     Condition lConditionRow = new Condition();
    ///     lConditionRow.Type = x[i][0];
    ///     lConditionRow.Amount = int.Parse(x[i][1]);
    ///     lConditionRow.TargetId = x[i][2];
    /// }
    /// </code></pre></example>
    public class Condition
    {
        // FormerlySerializedAs lets data saved under either the lowercase or the capitalized old
        // name load into this field, and CSVColumnIndex ties it to the first CSV column.
        [FormerlySerializedAs("type")]
        [FormerlySerializedAs("Type")]
        [CSVColumnIndex(0)]
        public ConditionType Type;

        [FormerlySerializedAs("amount")]
        [FormerlySerializedAs("Amount")]
        [CSVColumnIndex(1)]
        public int Amount;

        [FormerlySerializedAs("targetId")]
        [FormerlySerializedAs("TargetId")]
        [CSVColumnIndex(2)]
        public string TargetId;

        public override string ToString()
        {
            // Example: Type ProductCollected gives the key "$productcollected_description".
            string descriptionKey = "$" + Type.ToString().ToLower() + "_description";
            string result = LocalizationManager.ToLocalized(descriptionKey);
            try
            {
                // Text that breaks string.Format is returned unformatted, because the exception is
                // swallowed.
                result = string.Format(result, Amount); 
            }
            catch (Exception)
            {
            }
            return result;
        }

        public string ToString(string pUseContext)
        {
            // Example: ProductCollected with context "Shop" gives
            // "productcollected_description_shop". The existence check uses this key without the
            // "$" prefix that is added for the lookup.
            string descriptionKey = Type.ToString().ToLower() + "_description_" + (pUseContext ?? "").ToLower();

            // A null or empty context, or a missing context key, falls back to the plain
            // description.
            if (string.IsNullOrEmpty(pUseContext) || !LocalizationManager.HasLocalizationKey(descriptionKey))
            {
                return ToString();
            }


            var result = LocalizationManager.ToLocalized("$" + descriptionKey);
            try
            {
                result = string.Format(result, Amount);
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
