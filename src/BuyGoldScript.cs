/*
 * Sets up the gold shop screen. At Start, each catalog item of class "IAP" is matched to the slot
 * whose name equals its first tag. That slot's button starts the item's in-app purchase, and its
 * Price, Quantity and Name texts are filled from the store metadata and the catalog bundle. While
 * the screen is enabled, a completed purchase closes it, and each enable replays the slots'
 * staggered appear animation.
 */
using BrareLix.Controller;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class BuyGoldScript : MonoBehaviour
{
    public List<GameObject> slots;
    public float DurationBetweenSlotAppear = 0.3f;

    private void Start()
    {
        ShopController shop = GameController.Instance.ShopController;

        List<CatalogItem> items = shop.GetItemsWithClass("IAP");

        foreach (CatalogItem item in items)
        {
            // Items with no tags, or whose tag matches no slot, are skipped.
            if (item.Tags == null || item.Tags.Count == 0)
                continue;

            string tagToFind = item.Tags[0];

            GameObject foundSlot = slots.Find(s => s.name == tagToFind);

            if (foundSlot == null)
                continue;

            // Copied into a local so each click listener captures its own item id.
            string itemId = item.ItemId;
            Button LinkedButton = foundSlot.GetComponent<Button>();
            LinkedButton.onClick.AddListener(() =>
            {
                GameController.Instance.ShopController.StartIAPurchase(itemId);
            });

            Text[] textsChildren = foundSlot.GetComponentsInChildren<Text>();
            UnityEngine.Purchasing.Product p = shop.GetInAppPurchaseProduct(itemId);
            // Without a store product, the slot stays visible but its button is disabled.
            if (p == null)
            {
                LinkedButton.interactable = false;
                CustomDebug.LogWarningFormat("Couldn't find data about '{0}'. Please check that id on playfab & id on the {1} store matches", itemId, Application.platform == RuntimePlatform.Android ? "Google Play" : "Apps");
                continue;
            }

            LinkedButton.interactable = p.availableToPurchase;
            foreach (Text textChild in textsChildren)
            {
                if (textChild.gameObject.name == "Price")
                {
                    textChild.text = p.metadata.localizedPriceString;
                }
                else if (textChild.gameObject.name == "Quantity")
                {
                    // Quantity shows the bundle's "HC" virtual currency amount.
                    textChild.text = item.Bundle.BundledVirtualCurrencies["HC"].ToString();
                }
                else if (textChild.gameObject.name == "Name")
                {
                    textChild.text = p.metadata.localizedTitle;
                }
            }
        }


        shop.OnIAPDone += (pId, pPrice, pCurrency) =>
        {
            // The price is divided by 100, so 499 becomes 4.99. The bundle tag is the id text
            // after its last dot, so "x.y.pack_small" yields "bundle_pack_small"; an id with no
            // dot is used whole.
            double priceInEuroDouble = pPrice / 100.0;
            GameController.Instance.AnalyticsController.TrackRevenueEvent(priceInEuroDouble, pCurrency, new string[] { "hc_bundle_id", "bundle_" + pId.Substring(pId.LastIndexOf('.') + 1) });
        };
    }

    private void OnDisable()
    {
        // Pairs with the subscription made in OnEnable.
        GameController.Instance.ShopController.OnIAPDone -= Close;
    }

    private void Close(string pUselessID, uint pUselessPrice, string pUselessCurrency)
    {
        gameObject.GetComponent<BaseScreenScript>().CloseScreen();
    }

    private void OnEnable()
    {
        GameController.Instance.ShopController.OnIAPDone += Close;
        int i = 0;
        foreach (var child in slots)
        {
			Animator animatorPanel = child.GetComponent<Animator>();
			if(animatorPanel != null)    {	
				// Slot i waits i × DurationBetweenSlotAppear, so with 0.3 the third slot waits 0.6
				// s. i also advances for slots without an Animator, so the spacing is kept.
				animatorPanel.SetFloat("DurationBeforeAppear", i * DurationBetweenSlotAppear);
				animatorPanel.SetBool("IsOnScreen", true);
			}
			i++;
        }
    }
}
