/*
 * Row showing a localized special-effect title and description, hidden when the description key
 * has no translation.
 */
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Lang;
using BrareLix.Controller;
using BrareLix.Model;

public class SpecialEffectElement : MonoBehaviour
{
    public Text SpecialEffect;
    public Text Description;

    public void SetValueWithKey(string pEffectKey, string pDescKey)
    {
        // The localizer returning the key unchanged is taken to mean no translation exists, so
        // entities without a special effect get no row; unassigned text fields are skipped below.
        if (LocalizationManager.ToLocalized(pDescKey) == pDescKey)
        {
            this.gameObject.SetActive(false);
            return;
        }

        if (SpecialEffect != null)
        {
            SpecialEffect.text = LocalizationManager.ToLocalized(pEffectKey);
        }
        if (Description != null)
        {
            Description.text = LocalizationManager.ToLocalized(pDescKey);
        }
    }
}
