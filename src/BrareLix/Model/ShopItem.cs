/*
 * Pairs a PlayFab catalog item with the currency used to buy it.
 */
namespace BrareLix.Model
{
    using PlayFab.ClientModels;

    public class ShopItem
    {
        public CatalogItem catalogItem;

        public string currencyToUse;
    }
}
