// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that never takes a payment. Initialising
// succeeds with the configured products (no store data: no price, title = product id), and every
// purchase fails with PaymentDeclined, so no product is ever granted.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum PurchaseProcessingResult { Pending }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : class;
    }

    public interface IAppleExtensions
    {
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    public class ProductDefinition
    {
        public ProductDefinition(string pId, ProductType pType) { id = pId; type = pType; }

        public string id { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition pDefinition)
        {
            definition = pDefinition;
            // Unlike Unity IAP, no store data is fetched: the title is the product id, the
            // description, currency code and price string are empty, and the price is zero.
            metadata = new ProductMetadata { localizedTitle = pDefinition.id, localizedDescription = "", isoCurrencyCode = "", localizedPriceString = "" };
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// Always true here, whereas Unity IAP reports whether the store offers the product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        /// <summary>Null: nothing was ever bought.</summary>
        public string receipt { get { return null; } }
        public string transactionID { get { return null; } }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] pAll) { all = pAll; }

        public Product[] all { get; private set; }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
    }

    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() { return _instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        /// <summary>
        /// The module is ignored; each call returns a new, empty builder.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule pModule) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string pId, ProductType pType)
        {
            Products.RemoveAll(p => p.id == pId);
            Products.Add(new ProductDefinition(pId, pType));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener pListener, ConfigurationBuilder pBuilder)
        {
            var store = new Store(pListener, pBuilder.Products.Select(d => new Product(d)).ToArray());
            // Unlike Unity IAP, which waits for the store, this calls back at once, within
            // Initialize, and never reaches OnInitializeFailed.
            pListener.OnInitialized(store, store);
        }
    }

    class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener _listener;

        public Store(IStoreListener pListener, Product[] pProducts)
        {
            _listener = pListener;
            products = new ProductCollection(pProducts);
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(string pProductId)
        {
            Product product = products.all.FirstOrDefault(p => p.definition.id == pProductId) ?? new Product(new ProductDefinition(pProductId, ProductType.Consumable));
            Debug.Log("[Purchasing] purchase of " + pProductId + " declined: this store takes no payment");
            // Every purchase fails here, so ProcessPurchase is never called.
            _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }

        public T GetExtension<T>() where T : class { return this as T; }

        /// <summary>
        /// Does nothing, so the callback for Apple's deferred purchases is never raised.
        /// </summary>
        public void RegisterPurchaseDeferredListener(Action<Product> pCallback) { }
    }

    /// <summary>Unity IAP's MiniJson helpers.</summary>
    public static class MiniJsonExtensions
    {
        /// <summary>The JSON object's members (nested objects and arrays stay as JSON tokens); null if the text is not JSON.</summary>
        public static Dictionary<string, object> HashtableFromJson(this string pJson)
        {
            try { return JsonConvert.DeserializeObject<Dictionary<string, object>>(pJson ?? ""); }
            catch (JsonException) { return null; }
        }
    }
}
