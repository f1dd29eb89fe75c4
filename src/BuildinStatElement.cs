/*
 * Writes one stat row: a localized label, the current value, the bonus and an icon named after the
 * stat, skipping any text or image field left unassigned. The second SetValue wraps plain values
 * in an UpgradeInfo with IsPercent left false.
 */
using BrareLix.Controller;
using BrareLix.Model;
using BrareLix.Lang;
using UnityEngine;
using UnityEngine.UI;

public class BuildinStatElement : MonoBehaviour
{
    public Text Description;
    public Text CurrentValue;
    public Text Bonus;
    public Image Icon;

    /// <summary>
    /// Use an UpgradeInfo as argument to set contained values
    /// into prefab's text components.
    /// </summary>
    public void SetValue(UpgradeInfo pUpgradeInfos)
    {
        if (Description != null)
        {
            Description.text = pUpgradeInfos.StatName.ToLocalized();
        }
        if (CurrentValue != null)
        {
            // A zero value hides the field, but its text is still rewritten.
            CurrentValue.gameObject.SetActive(pUpgradeInfos.CurrentValue != 0 ? true : false);
            CurrentValue.text = string.Empty;
            if (pUpgradeInfos.IsPercent)
            {
                // Only percent values get an explicit "+"; e.g. 15 as a percent shows "+15%", a
                // plain 15 shows "15".
                CurrentValue.text += (pUpgradeInfos.CurrentValue > 0 ? "+" : string.Empty);
            }
            // "N00" formats with culture group separators and no decimals, so 12.6 shows as "13".
            CurrentValue.text += pUpgradeInfos.CurrentValue.ToString("N00", LocalizationManager.CultureInfo);
            if (pUpgradeInfos.IsPercent)
            {
                CurrentValue.text += "%";
            }
        }
        if (Bonus != null)
        {
            Bonus.gameObject.SetActive(pUpgradeInfos.Bonus != 0 ? true : false);
            // Unlike the current value, a positive bonus always gets "+", percent or not.
            Bonus.text = (pUpgradeInfos.Bonus > 0 ? "+" : string.Empty) + pUpgradeInfos.Bonus.ToString("N00", LocalizationManager.CultureInfo);
            if (pUpgradeInfos.IsPercent)
            {
                Bonus.text += "%";
            }
        }
        if (Icon != null)
        {
            // The sprite name is StatName without its first character, so StatName needs at least
            // one character.
            Icon.sprite = BrareLix.Controller.Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<Sprite>("hud", pUpgradeInfos.StatName.Substring(1));
            Icon.color = Color.white;
        }
    }

    /// <summary>
    /// Same as method overload but use simple informations instead of
    /// a UpgradeInfo.
    /// </summary>
    public void SetValue(string pDescription, float pCurrentValue, float pBonus)
    {
        SetValue(new UpgradeInfo() { StatName = pDescription, Bonus = pBonus, CurrentValue = pCurrentValue });
    }
}
