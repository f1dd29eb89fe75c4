/*
 * Fills a missile description panel from the static Missile every time the panel is enabled. It
 * shows a localized title with the level, one stat row per upgrade info plus one special-effect
 * row, the first build cost, a localized description and a thumbnail. Missile is static, so a
 * caller must set it before enabling the panel; while it is null the panel keeps whatever it
 * showed last. Created rows are kept in _statsText and destroyed on each refresh, so repeated
 * enables never stack rows. The tutorial button passes the same Missile on to the fight transition
 * screen before switching screens.
 */
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class SetMissileDescription : MonoBehaviour
{
	public Text Title;
	public RawImage Thumbnails;
	public RectTransform StatPanel;
	public ResourcesCartouche Cost;
	public Text Description;
	/// <summary>
	/// Rows built by GenerateStatToDisplay, kept so the next refresh can destroy them.
	/// </summary>
	private List<GameObject> _statsText = new List<GameObject>();

	public static PlayerMissile Missile;
	public static string Panel = string.Empty;

	private void Start()
	{
	}

	private void OnEnable()
	{
		// Runs on every activation, so reopening the panel picks up a missile chosen since the
		// last time.
		SetParamDescription();
	}

	private void Update()
	{

	}

	public void SetParamDescription()
	{
		if (Missile == null)
		{
			return;
		}

		int level = Missile.MissileItem.Lvl;
		// For example, id "m1" at level 3 gives the key "$m1_name - $lvl 3", which is then
		// localized and upper-cased.
		Title.text = LocalizationManager.ToLocalized(string.Format("${0}_name - $lvl {1}", Missile.GetId(), level)).ToUpper();
		GenerateStatToDisplay();
		List<CostAndReward> costs = GameController.Instance.MissileController.GetMissileCostToBuild(Missile.MissileItem.Id);
		// Only the first cost is displayed, so the list must hold at least one entry.
		CostAndReward cost = costs[0];
		Cost.SetValue(cost.type, cost.amount, true);
		Description.text = LocalizationManager.ToLocalized(string.Format("${0}_description", Missile.GetId()));
		Thumbnails.texture = GameController.Instance.AssetBundleController.GetAssetInBundle<Texture>("thumbnails", Missile.GetId() + "_Description");
	}

	private void GenerateStatToDisplay()
	{
		// Clearing the list right after the destroy calls means the old rows are never touched
		// again.
		_statsText.ForEach(go => { Destroy(go); });
		_statsText.Clear();
		GameObject elementPrefab = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "StatBuildingElement");
		// Without the prefab the old rows are already gone and no new ones are built.
		if (elementPrefab == null)
		{
			return;
		}
		EntityDefinitionController edc = GameController.Instance.EntityDefinitionController;
		foreach (UpgradeInfo upgradeInfo in Missile.GetInfos(edc))
		{
			GameObject element = Instantiate(elementPrefab);
			// Passing false keeps the prefab's local layout instead of its world position.
			element.transform.SetParent(StatPanel, false);
			element.GetComponent<BuildinStatElement>().SetValue(upgradeInfo);
			_statsText.Add(element);
		}
		//One special effect for each element for the moment
		GameObject elementSpecialEffectPrefab = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "SpecialEffectElement");
		if (elementSpecialEffectPrefab == null)
		{
			return;
		}

		GameObject specialEffectElement = Instantiate(elementSpecialEffectPrefab);
		specialEffectElement.transform.SetParent(StatPanel, false);
		// The value key is built from the missile id, so each missile needs its own
		// "$special_effect_" entry.
		specialEffectElement.GetComponent<SpecialEffectElement>().SetValueWithKey("$special_effect", "$special_effect_" + Missile.GetId());
		_statsText.Add(specialEffectElement);
	}



	public void OnBoomizTutorialButtonPressed()
	{

		// The missile is handed over through a static field because the next screen is opened only
		// by name.
		BoomizTutorialFightTransitionScreen.Missile = Missile;
		GameController.Instance.ScreenManager.GotoScreen("BoomizTutorialEntryDoors", false);
	}





}
