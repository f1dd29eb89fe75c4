/*
 * Runs the in-game shop: it keeps a catalog of items keyed by item id, drives Unity IAP for
 * real-money purchases, and places bought buildings on the map. OnCatalogsReceived must come
 * first, since it fills the catalog, registers the "IAP" items as products and starts Unity IAP,
 * which then calls OnInitialized. StartIAPurchase starts a store purchase. ProcessPurchase checks
 * the receipt and passes it to the network controller, and onIAPValidationOk then credits the
 * bundled currencies. StartPlaceAndBuyItem handles in-game-currency buildings: it keeps the item
 * in _pendingShopItem, then pays only once a free map spot nearest the camera takes the building.
 */
using BrareLix.Lang;
using BrareLix.Model;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace BrareLix.Controller
{
    /// <summary>
    /// Acts as the Unity IAP store listener, so Unity calls OnInitialized, OnInitializeFailed,
    /// ProcessPurchase and OnPurchaseFailed on this instance.
    /// </summary>
    public class ShopController : InitializationControllerListener, IStoreListener
    {

        // Internal
        public delegate void CatalogDelegate(List<CatalogItem> pItems);
        /// <summary>
        /// Signature of the callback handed to the network controller and raised through OnIAPDone
        /// once a purchase has been validated.
        /// </summary>
        public delegate void IAPValidationDelegate(string pItemID, uint pPrice, string pCurrency);

        /// <summary>
        /// Backing delegates for the public events below; the events only add or remove handlers
        /// here, and the class invokes these fields directly.
        /// </summary>
        IAPValidationDelegate OnIAPDone_Internal;
        Action<ShopItem> onItemBought_Internal;

        // External
        public event IAPValidationDelegate OnIAPDone
        {
            add
            {
                OnIAPDone_Internal += value;
            }
            remove
            {
                OnIAPDone_Internal -= value;
            }
        }

        public event Action<ShopItem> OnItemBought
        { 
            add
            {
                onItemBought_Internal += value;
            }
            remove
            {
                onItemBought_Internal -= value;
            }
        }

        /// <summary>
        /// Catalog keyed by ItemId. A repeated id replaces the earlier entry, so each id appears
        /// once.
        /// </summary>
        Dictionary<string, CatalogItem> _allItems;
        /// <summary>
        /// Item being bought with in-game currency. It stays set after a failed payment so the
        /// conversion screen can retry through tryToPlaceAndBuyItemCurrentShopItem, and is cleared
        /// only when placement succeeds.
        /// </summary>
        ShopItem _pendingShopItem;

        NetworkController _networkController;
        PlayerData _playerData;

        // Unity IAP
        IStoreController _storeController;
        IAppleExtensions _appleExtensions;
        /// <summary>
        /// Created in OnCatalogsReceived; ProcessPurchase uses it to check receipts on Android, iOS
        /// and macOS.
        /// </summary>
        CrossPlatformValidator _iapValidator;
        StandardPurchasingModule _iapModule;
        /// <summary>
        /// Created once and kept, so each catalog delivery adds products to the same builder. It is
        /// also passed to the network controller when a purchase is validated.
        /// </summary>
        ConfigurationBuilder _iapConfigBuilder;

        /// <summary>
        /// Lets only one store purchase run at a time. StartIAPurchase sets it, and
        /// OnPurchaseFailed or ProcessPurchase clears it.
        /// </summary>
        bool _isPurchaseInProgress = false;
        
        public ShopController(NetworkController pNetworkController, PlayerData pPlayerData)
        {
            _allItems = new Dictionary<string, CatalogItem>();
            _networkController = pNetworkController;
            _playerData = pPlayerData;
        }

        #region Unity IAP

        /// <summary>
        /// Called by Unity when IAP is init
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="extensions"></param>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _storeController = controller;
            // The Apple extension is only used to register the deferred-purchase listener.
            // Deferred purchases later come back through ProcessPurchase.
            _appleExtensions = extensions.GetExtension<IAppleExtensions>();
            _appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);
            Debug.Log("Available items:");

            // Logs only the products the store reports as available to purchase; the rest are
            // skipped.
            foreach (var item in controller.products.all)
            {
                if (item.availableToPurchase)
                {
                    Debug.Log(string.Join(" - ",
                        new[]
                        {
                            item.metadata.localizedTitle,
                            item.metadata.localizedDescription,
                            item.metadata.isoCurrencyCode,
                            item.metadata.localizedPrice.ToString(),
                            item.metadata.localizedPriceString
                        }));
                }
            }
        }

        /// <summary>
        /// Called by Unity IAP in place of OnInitialized. _storeController then stays null, so
        /// StartIAPurchase does nothing and GetInAppPurchaseProduct returns null.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            CustomDebug.Log("Billing failed to initialize!");
            switch (error)
            {
                case InitializationFailureReason.AppNotKnown:
                    CustomDebug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                    break;
                case InitializationFailureReason.PurchasingUnavailable:
                    CustomDebug.Log("Billing disabled!");
                    break;
                case InitializationFailureReason.NoProductsAvailable:
                    CustomDebug.Log("No products available for purchase!");
                    break;
            }
        }

        public void OnPurchaseFailed(Product item, PurchaseFailureReason reason)
        {
            Debug.Log("Purchase failed: " + item.definition.id);
            Debug.Log(reason);
            // The localized message is used as a format string and its {0} is filled with "$" plus
            // the failure reason name, e.g. "$UserCancelled" for a cancelled purchase.
            string msg = string.Format(BrareLix.Lang.LocalizationManager.ToLocalized("$iap_failure_message"), "$" + reason.ToString());
            Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog("$iap_failure_title", msg);
            // Cleared so the player can start another purchase after the failure dialog.
            _isPurchaseInProgress = false;
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Debug.Log("Purchase OK: " + e.purchasedProduct.definition.id);
            Debug.Log("Receipt: " + e.purchasedProduct.receipt);
            // Cleared before validation, so a new purchase can start while this one is still being
            // checked.
            _isPurchaseInProgress = false;

            // Verify iOS and Android receipt
            //-----------------------------------
            if (Application.platform == RuntimePlatform.Android ||
               Application.platform == RuntimePlatform.IPhonePlayer ||
               Application.platform == RuntimePlatform.OSXPlayer)
            {
                // A receipt that fails the local check throws IAPSecurityException. The catch
                // below then returns Pending without calling the network controller, so no
                // currency is credited. Other platforms skip this check entirely.
                try
                {
                    IPurchaseReceipt[] result = _iapValidator.Validate(e.purchasedProduct.receipt);
                    Debug.Log("Receipt is valid. Contents:");
                    foreach (IPurchaseReceipt productReceipt in result)
                    {
                        Debug.Log(productReceipt.productID);
                        Debug.Log(productReceipt.purchaseDate);
                        Debug.Log(productReceipt.transactionID);

                        // The receipt type depends on the store. The casts below yield null for
                        // the other store, so at most one of the two logging blocks runs per
                        // receipt.
                        GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
                        if (null != google)
                        {
                            Debug.Log(google.purchaseState);
                            Debug.Log(google.purchaseToken);
                        }

                        AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
                        if (null != apple)
                        {
                            Debug.Log(apple.originalTransactionIdentifier);
                            Debug.Log(apple.cancellationDate);
                            Debug.Log(apple.quantity);
                        }
                    }
                }
                catch (IAPSecurityException ex)
                {
                    Debug.LogFormat("Invalid receipt, not unlocking content: {0} \n{1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "null");
                    return PurchaseProcessingResult.Pending;
                }
            }
            //-----------------------------------

            _networkController.ValidatePurchase(e, _iapConfigBuilder, onIAPValidationOk);

            // Pending tells Unity IAP the purchase is not finished yet. Crediting only happens
            // once the network controller calls onIAPValidationOk.
            return PurchaseProcessingResult.Pending;
        }

        public void StartIAPurchase(string pIAPid)
        {
            // Does nothing until Unity IAP has called OnInitialized; before that the store
            // controller is null.
            if (_storeController == null)
            {
                return;
            }

            if (_isPurchaseInProgress)
            {
                Debug.Log("IAP already in progress");
                return;
            }

            _isPurchaseInProgress = true;
            _storeController.InitiatePurchase(pIAPid);
        }
        #endregion

        /// <summary>
        /// Can be called more than once. The module and builder are created lazily and reused, and
        /// each call starts Unity IAP again with the builder as it stands.
        /// </summary>
        public void OnCatalogsReceived(List<CatalogItem> pItems)
        {
            if (_iapModule == null)
                _iapModule = StandardPurchasingModule.Instance();

            if (_iapConfigBuilder == null)
                _iapConfigBuilder = ConfigurationBuilder.Instance(_iapModule);

            foreach (CatalogItem item in pItems)
            {
                // In the App Store and Google Play Store, there are different
                // product types: Consumables, Non-Consumables, and Subscriptions
                if (item.ItemClass == "IAP")
                {
                    // Each "IAP" item is registered as a consumable, keyed by its catalog ItemId.
                    // That id is also the one StartIAPurchase and GetInAppPurchaseProduct look up.
                    _iapConfigBuilder.AddProduct(item.ItemId, ProductType.Consumable);
                }

                if (_allItems.ContainsKey(item.ItemId))
                {
                    _allItems[item.ItemId] = item;
                }
                else
                {
                    _allItems.Add(item.ItemId, item);
                }
            }

            // Initialization is asynchronous: Unity IAP reports back through OnInitialized or
            // OnInitializeFailed on this listener.
            UnityPurchasing.Initialize(this, _iapConfigBuilder);

            // The validator is only needed by ProcessPurchase, which runs after a purchase, so
            // creating it after Initialize still leaves it ready in time.
            _iapValidator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);

            IsInitialized = true;
        }

        /// <summary>
        /// Returns null for an id that is not in the catalog.
        /// </summary>
        public CatalogItem GetCatalogItem(string pShopItemId)
        {
            if (_allItems.ContainsKey(pShopItemId) == false)
                return null;

            return _allItems[pShopItemId];
        }

        /// <summary>
        /// Matches any item class with the "Building:" prefix, e.g. "Building:City" or
        /// "Building:Defense".
        /// </summary>
        public List<CatalogItem> GetAllPlacableCatalogItems()
        {
            return _allItems.Where(kvpItem => kvpItem.Value.ItemClass.StartsWith("Building:")).Select(kvpItem2 => kvpItem2.Value).ToList();
        }

        /// <summary>
        /// Requires an exact class match and skips null entries. Returns an empty list when nothing
        /// matches.
        /// </summary>
        public List<CatalogItem> GetItemsWithClass(string pItemClass)
        {
            List<CatalogItem> retList = new List<CatalogItem>();

            foreach (CatalogItem item in _allItems.Values)
            {
                if (item == null)
                    continue;

                if (item.ItemClass != pItemClass)
                    continue;

                retList.Add(item);
            }

            return retList;
        }

        /// <summary>
        /// Gathers the four building classes, then counts one for each item the player could still
        /// add to the city. Example: three City items of which two pass CanAddCityEntity, plus none
        /// of the others, returns 2.
        /// </summary>
        public int CountBuildingAvailable()
        {
            int total = 0;

            List<CatalogItem> listItems = GetItemsWithClass("Building:Defense");
            listItems.AddRange(GetItemsWithClass("Building:Whale_Zone"));
            listItems.AddRange(GetItemsWithClass("Building:Defense_Mine"));
            listItems.AddRange(GetItemsWithClass("Building:City"));

            foreach (CatalogItem item in listItems)
            {
                EntityDefinitionModel tmpModel = Singleton<GameController>.Instance.EntityDefinitionController.GetGameDefinition(item.ItemId);
             
                if (Singleton<GameController>.Instance.DataController.CanAddCityEntity(Singleton<GameController>.Instance.PlayerData, tmpModel))
                {
                    ++total;
                }
            }

            return total;
        }

        private void onIAPValidationOk(string pItemId, uint pPrice, string pCurrency)
        {
            // Expects pItemId to be a catalog key; for an unknown id the dictionary indexer throws
            // before anything is credited.
            CatalogItem ci = _allItems[pItemId];

            List<CostAndReward> credits = new List<CostAndReward>();

            foreach (var vc in ci.Bundle.BundledVirtualCurrencies)
            {
                // Each bundled virtual currency becomes one reward. The uint amount is cast to
                // int, and the currency code is mapped to its CostAndReward type.
                credits.Add(new CostAndReward() { amount = (int)ci.Bundle.BundledVirtualCurrencies[vc.Key], type = CostAndReward.GetCodeVirtualCurToEnum(vc.Key) });
            }
            
            // Currencies are credited before subscribers are told and before the thank-you dialog
            // is shown.
            _playerData.CreditRewards(credits);

            if(OnIAPDone_Internal != null)
                OnIAPDone_Internal(pItemId, pPrice, pCurrency);
            
            Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog("$iap_thankyou_title", "$iap_thankyou_message");
        }

        /// <summary>
        /// Only logs the item id; the purchase itself is finished later through ProcessPurchase.
        /// </summary>
        private void OnDeferred(Product item)
        {
            Debug.Log("Purchase deferred: " + item.definition.id);
            // Purchase deferred, disable purchase button for item and/or alert player
            // Deferred purchase will be application through the ProcessPurchase function above
        }

        public Product GetInAppPurchaseProduct(string pIAPid)
        {
            // Returns null while the store is not initialized, and also when no product has the
            // given id, since Find yields null.
            if (_storeController == null || _storeController.products == null || _storeController.products.all == null)
                return null;

            return _storeController.products.all.ToList().Find(p => p.definition.id == pIAPid);
        }

        /// <summary>
        /// Start the process of 'pay to place'. 
        /// mainly:
        /// 1. Check for total costs
        /// 2. Check for free space to place the building
        /// 3. Pay and place if we have enough money and a place to put the building
        /// 3.1. Place the building on the free location closest to the camera
        /// 3.2. Trigger OnItemBought event
        /// </summary>
        /// <param name="pShopItem">The ShopItem class linked to this Shop item.</param>
        /// <returns></returns>
        public bool StartPlaceAndBuyItem(ShopItem pShopItem) {

            // An item without a catalog entry falls through and returns false.
            if (pShopItem.catalogItem != null) {

                _pendingShopItem = pShopItem;
                // Price of the item in the currency the player picked. That currency must be a key
                // of VirtualCurrencyPrices, and the uint price is cast to int.
                int quantityToPay = (int) pShopItem.catalogItem.VirtualCurrencyPrices[pShopItem.currencyToUse];

                CostAndReward car = new CostAndReward() {
                    amount = quantityToPay,
                    type = CostAndReward.GetCodeVirtualCurToEnum(pShopItem.currencyToUse) }; // One CostAndReward object per item bought

                List<CostAndReward> costListCnR = new List<CostAndReward>() { car };

                // Tries to pay and place at once. On success the pending item is cleared and the
                // player has already paid.
                ActionResult res = tryToPlaceAndBuyItemCurrentShopItem(costListCnR);

                // Not enough currency: a conversion screen opens on the confirmation layer
                // instead. It gets the cost list and the retry method so it can call
                // tryToPlaceAndBuyItemCurrentShopItem again later.
                if (res == ActionResult.cannot_pay_for_action) {

                    // Extract building type metadata from _pendingShopItem
                    EntityDefinitionModel entDefModel = Singleton<GameController>.Instance.EntityDefinitionController.GetGameDefinition(pShopItem.catalogItem.ItemId);

                    if (entDefModel != null) {

                        // We DO need this as the same 'SimpleConversion' prefab is loaded for map & battle
                        global::KaboomScene.Context = null;

                        BaseScreenScript bss = Singleton<GameController>.Instance.ScreenManager.Goto(ScreenManager.LayerName.CONFIRMATION, "GlobeConversion");
                        // The screen opened on the confirmation layer must carry a
                        // PayToSaveTimeConvert component.
                        PayToSaveTimeConvert ptsConv = bss.GetComponent<PayToSaveTimeConvert>();
                        ptsConv.SetCostToConvert(costListCnR, tryToPlaceAndBuyItemCurrentShopItem);
                    }
                }
                else if (res == ActionResult.no_room_to_place_building) {
                    // The building can't be placed: tell the player there is no room left
                    Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog("$no_room_title", "$no_room_description");
                } else if (res == ActionResult.ok) {
                    // Subscribers hear about the purchase only when the item was placed and paid
                    // for in this call.
                    if(onItemBought_Internal != null) // raise an event
                        onItemBought_Internal(pShopItem);

                    return true;
                }
            }

            // Returns false for a missing catalog item, for no room and for too little currency,
            // including when the conversion screen was opened.
            return false;
        }

        /// <summary>
        /// Check if player have enough money and an empty space to place the actual _pendingShopItem.
        /// </summary>
        /// <returns><c>ok</c> if the item has been placed on the free grid location closest to the camera, otherwise the reason why it could not be bought or placed.</returns>
        private ActionResult tryToPlaceAndBuyItemCurrentShopItem(List<CostAndReward> pCost)
        {
            // Retrieve building metadata info (mainly to get its size)
            EntityDefinitionModel entDefModel = Singleton<GameController>.Instance.EntityDefinitionController.GetGameDefinition(_pendingShopItem.catalogItem.ItemId);

            // Check if player has enough money to place this item first
            bool credentialsOk = _playerData.HasCosts(pCost);

            // The money check comes first. With too little money the map is never searched and
            // cannot_pay_for_action is returned.
            if (credentialsOk) {
                bool canBePlaced = false;
                int2 coordToPlaceItem;

                // Placement needs a definition, a free spot found by the search, and the map
                // controller accepting the entity there. Missing any of these gives
                // no_room_to_place_building.
                if (entDefModel != null && tryFindAvailableCoordinates(entDefModel, out coordToPlaceItem)) {
                    // Check space on map for this item (returns false if there is not enough space)                    
                    canBePlaced = Singleton<GameController>.Instance.MapController.TryCreateNewEntityAt(
                        entDefModel, entDefModel.mapType, coordToPlaceItem.i, coordToPlaceItem.j);
                }

                // Costs are paid locally and sent to the network controller only after the
                // building was created, so a failed placement costs nothing.
                if (canBePlaced) {
                    _pendingShopItem = null;

                    _playerData.PayCosts(pCost);
                    _networkController.PayCosts(pCost);

                    return ActionResult.ok;
                }
                else // no room to place building error case
                    return ActionResult.no_room_to_place_building;
            }

            return ActionResult.cannot_pay_for_action;
        }

        /// <summary>
        /// if found coordinates are written in pCoord and true is returned.
        /// </summary>
        /// <returns><c>true</c>, if available coordinates were found <c>false</c> otherwise.</returns>
        /// <param name="pEntityModel">P entity model.</param>
        /// <param name="pCoord">P coord.</param>
        private bool tryFindAvailableCoordinates(EntityDefinitionModel pEntityModel, out int2 pCoord) {
            // Checks every cell of the map type against the entity's size. It keeps the free cell
            // with the smallest Manhattan distance to the cell under the main camera.
            bool hasBeenFound = false;

            // The camera position is converted to map cells for the entity's own map type, so
            // distances are measured in cells.
            int2 centerMapPosition = SingletonMonoBehaviour<MapView>.Instance.WorldPositionToMapCoordinates(Camera.main.transform.position, pEntityModel.mapType);

            pCoord = new BrareLix.Model.int2 ();

            // Search the whole map for the empty space closest to the camera position

            int minimalDistanceToCenter = int.MaxValue;

            for (int i = 0; i < SingletonMonoBehaviour<MapView>.Instance.GetMapBoundaries(pEntityModel.mapType).NumberOfCaseI; ++i) {
                for (int j = 0; j < SingletonMonoBehaviour<MapView>.Instance.GetMapBoundaries(pEntityModel.mapType).NumberOfCaseJ; ++j) {

                    if (Singleton<GameController>.Instance.MapController.AreCoordonateAvailable(new int2 () { i = i, j = j }, pEntityModel.sizeOnMap, pEntityModel.mapType, null)) {

                        // Example: camera cell (5,5) and free cells (3,5) and (6,6) both have
                        // distance 2. The scan runs i first, then j, and only a strictly smaller
                        // distance replaces the current pick, so (3,5) is kept.
                        int distanceToCenter = Math.Abs(centerMapPosition.i - i) + Math.Abs(centerMapPosition.j - j);

                        if (distanceToCenter < minimalDistanceToCenter) {
                            pCoord.i = i;
                            pCoord.j = j;
                            minimalDistanceToCenter = distanceToCenter;
                        }

                        // Set for any free cell, even one that does not improve the distance, so
                        // true means at least one free cell exists.
                        hasBeenFound = true;
                    }                    
                }
            }

            return hasBeenFound;
        }

        /// <summary>
        /// Drops all event subscribers so this controller no longer calls them, then runs the base
        /// disposal.
        /// </summary>
        public override void Dispose() {
            OnIAPDone_Internal = null;
            onItemBought_Internal = null;

            base.Dispose();
        }
    }
}
