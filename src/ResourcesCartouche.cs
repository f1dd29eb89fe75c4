/*
 * Fills a cost or reward display. The icon is looked up in the hud bundle by the virtual currency
 * code of the type and id. The amount uses thousands separators in the localization culture and
 * turns light red when the player lacks it.
 */
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Model;
using BrareLix.Controller;
using BrareLix.Lang;

public class ResourcesCartouche : MonoBehaviour
{
	public Image ResourceIcon;
	public Text ResourceAmount;
    public readonly static Color MissingResource = new Color(1f, 0.3f, 0.3f, 1f);
    public readonly static Color AvailableResource = Color.white;

	public void SetValue (CostAndRewardType pType, int pAmount, bool pHasResource, string pId = "")
	{
		AssetBundleController assetBundleController = GameController.Instance.AssetBundleController;
		if(ResourceIcon != null)
		{
			// A temporary CostAndReward built only to derive the currency code.
			var data = new CostAndReward { type = pType, id = pId };
			ResourceIcon.sprite = assetBundleController.GetAssetInBundle<Sprite>("hud", "Currency_Icon_" + CostAndReward.GetVirtualCurrencyCode(data));
		}
		if(ResourceAmount != null)
		{
			ResourceAmount.color = pHasResource ? AvailableResource : MissingResource;
			ResourceAmount.text = pAmount.ToString("N0", LocalizationManager.CultureInfo);
		}
	}
}
