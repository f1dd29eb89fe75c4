/*
 * Describes one currency type. Start localizes all child texts and the title, and each OnEnable
 * writes the player's capacity and the hourly production rate for TypeToDescribe.
 */
using BrareLix.Controller;
using BrareLix.Lang;
using BrareLix.Model;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyInfo : MonoBehaviour {

    public CostAndRewardType TypeToDescribe;
    public Text TypeTitle;
    public Text CapacityAmount;
    public Text ProductionRate;

    private CostAndReward _model;

    private void Awake()
    {
        // Built in Awake so it already exists when OnEnable runs, which on first activation is
        // before Start.
        _model = new CostAndReward() { type = TypeToDescribe };
    }

	void Start () {
        Text[] allTextComponents = GetComponentsInChildren<Text>();
        foreach (Text uiText in allTextComponents)
        {
            uiText.text = LocalizationManager.ToLocalized(uiText.text);
        }

        // The title key is "$" plus the lowercased enum name, and the localized result is
        // uppercased.
        TypeTitle.text = LocalizationManager.ToLocalized("$" + TypeToDescribe.ToString().ToLower()).ToUpper();
    }

    void OnEnable()
    {
        // Falls back to the fr-FR culture when none is set.
        if (LocalizationManager.CultureInfo == null)
        {
            LocalizationManager.CultureInfo = new CultureInfo("fr-FR");
        }


        // "N00" formats with digit grouping and no decimals, in the chosen culture.
        CapacityAmount.text = GameController.Instance.PlayerData.GetMaxCurrency(CostAndReward.GetVirtualCurrencyCode(_model)).ToString("N00", LocalizationManager.CultureInfo);
        float productionHourly = GameController.Instance.GetProductionRateOf(TypeToDescribe);
        ProductionRate.text = productionHourly.ToString("N00", LocalizationManager.CultureInfo);
    }
}
