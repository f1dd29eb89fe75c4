/*
 * Fills one shop slot for a catalog item. Under the building cap it shows price, built count and
 * build time; otherwise it shows a max-built message naming the next town hall level that raises
 * the cap, if one exists, and disables the button. It then loads the thumbnail and, at a town hall
 * level above 0, greys out items whose cap at the current level is zero, showing the unlock level
 * when it is higher.
 */
using System;
using BrareLix.Controller;
using BrareLix.Lang;
using BrareLix.Model;
using BrareLix.Tools;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemSlot : MonoBehaviour
{
	public Text Name;
	public RawImage Thumbnail;
	public ResourcesCartouche Cost;
	public Text Description;
	public Text BuiltAmountText;
	public Text BuiltAmount;
	public Text BuildingTimeText;
	public Text BuildingTime;
	public Text MaxBuilt;

	/// <summary>
	/// Dark translucent tint applied to the thumbnail of an item that cannot be built yet.
	/// </summary>
	private readonly Color COLOR_UNAVAILABLE = new Color(0f, 0f, 0f, 0.75f);

	public ShopItem ShopItem
	{
		get;
		set;
	}

	public void SetData(ShopItem pShopItem, bool pIsUnderMaxBuildingCount)
	{
		ShopItem = pShopItem;
		EntityDefinitionModel model = Singleton<GameController>.Instance.EntityDefinitionController.GetGameDefinition(pShopItem.catalogItem.ItemId);
		// The town hall level drives both the cap lookup in numMaxPerLevel, indexed by level minus
		// one, and the locked-item check at the end.
		int townhallLevel = Singleton<GameController>.Instance.DataController.GetCityEntityLevel(Singleton<GameController>.Instance.PlayerData, "townhall", MapType.City);

		Name.text = LocalizationManager.ToLocalized(pShopItem.catalogItem.DisplayName);
		Description.text = LocalizationManager.ToLocalized(pShopItem.catalogItem.Description);

		Button button = GetComponent<Button>();
		// Starts interactable; the locked branch at the end may turn it off again.
		button.interactable = true;
		if (pIsUnderMaxBuildingCount)
		{
			BuiltAmountText.gameObject.SetActive(true);
			BuiltAmount.gameObject.SetActive(true);

			// The price comes from the catalog entry for the currency this shop item selects.
			uint buildingPrice = pShopItem.catalogItem.VirtualCurrencyPrices[pShopItem.currencyToUse];
			Cost.gameObject.SetActive(true);
			CostAndReward cost = new CostAndReward() { amount = (int)buildingPrice, type = CostAndReward.GetCodeVirtualCurToEnum(pShopItem.currencyToUse) };
			Cost.SetValue(cost.type, cost.amount, Singleton<GameController>.Instance.PlayerData.HasCost(cost), string.Empty);
			BuiltAmount.text = Singleton<GameController>.Instance.MapController.GetCountOfEntityString(pShopItem.catalogItem.ItemId);

			if (Singleton<GameController>.Instance.MapController.IsMaxBuilding)
			{
				// When the map is at its overall building cap the price is hidden, while count and
				// build time still show.
				Cost.gameObject.SetActive(false);
			}

			BuildingTimeText.gameObject.SetActive(true);
			BuildingTime.gameObject.SetActive(true);

			// Build time is the delay of the entity's UPGRADING edge in seconds, converted to
			// ticks for formatting; with no such edge the field is blank.
			EntityDefinitionEdge buildingTime = model.Entry.Edges.Find(e => e.Value.actionId == "UPGRADING");

			if (buildingTime != null)
			{
				BuildingTime.text = Utils.RemainingTimeToString(buildingTime.Value.delay * TimeSpan.TicksPerSecond, DateDisplay.Hours | DateDisplay.Minutes | DateDisplay.Seconds);
			}
			else
			{
				BuildingTime.text = string.Empty;
			}
		}
		else
		{
			bool displayTownhallProgress = false;
			int nextTownhallLevel = -1;

			int currentLevel_minus_1 = townhallLevel - 1;
			// Example: numMaxPerLevel [0,1,1,2] at town hall level 2 gives currentLevelMax 1; the
			// loop checks index 2 (still 1), then index 3 (2), so level 4 is shown.
			if (model.numMaxPerLevel != null
				&& currentLevel_minus_1 >= 0
				&& model.numMaxPerLevel.Count != 0
				&& model.numMaxPerLevel.Count > currentLevel_minus_1)
			{
				int currentLevelMax = model.numMaxPerLevel[currentLevel_minus_1];
				for (int i = townhallLevel; i < model.numMaxPerLevel.Count; i++)
				{
					if (currentLevelMax < model.numMaxPerLevel[i])
					{
						displayTownhallProgress = true;
						nextTownhallLevel = i + 1; //i begin at index 0
						break;
					}
				}
			}

			// The label is activated, and its parent too if the label is still hidden in the
			// hierarchy.
			MaxBuilt.gameObject.SetActive(true);

			if (!MaxBuilt.gameObject.activeInHierarchy && MaxBuilt.transform.parent != null)
			{
				MaxBuilt.transform.parent.gameObject.SetActive(true);
			}
			if (displayTownhallProgress)
			{
				Condition condition = new Condition() { Type = ConditionType.TownHallAtLevelOrMore, Amount = nextTownhallLevel };
				MaxBuilt.text = condition.ToString("maxbuilt");
			}
			else
			{
				MaxBuilt.text = string.Format(LocalizationManager.ToLocalized("$max_built_all_townhall_level"), Name.text);
			}

			// Disabling the component, not just interactability, stops presses; the locked branch
			// below re-enables it as non-interactable.
			button.enabled = false;
			Description.gameObject.SetActive(false);
		}

		Texture thumb = null;
		if (model != null && !string.IsNullOrEmpty(model.thumbnailNomenclature))
		{
			thumb = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<Texture>("thumbnails", string.Format(model.thumbnailNomenclature, "01"));
		}

		if (thumb != null)
		{
			Thumbnail.texture = thumb;
		}

		if (townhallLevel > 0)
		{
			// The item counts as locked when no caps exist or the cap at the current level is
			// zero; a list shorter than the level counts as available.
			if (model.numMaxPerLevel == null
				|| model.numMaxPerLevel.Count == 0
				|| (model.numMaxPerLevel.Count >= townhallLevel && model.numMaxPerLevel[townhallLevel - 1] == 0))
			{
				//caclulate min level to unlock this building
				int minLevel = model.numMaxPerLevel == null ? 0 : model.numMaxPerLevel.FindIndex(n => n != 0) + 1;
				// minLevel is one plus the first nonzero cap's index, e.g. [0,0,3] gives 3; with
				// all zeros FindIndex returns -1 and with no list it is 0, so no unlock text
				// appears.
				if (minLevel > townhallLevel)
				{
					Description.text = string.Format(LocalizationManager.ToLocalized("$townhallatlevelormore_unlock"), minLevel);
					button.interactable = false;
					button.enabled = true;
				}
				// Locked items are tinted and lose their price, returning before the white tint
				// below can reset them.
				Thumbnail.color = COLOR_UNAVAILABLE;
				Cost.gameObject.SetActive(false);
				return;
			}
		}

		Thumbnail.color = Color.white;
	}
}
