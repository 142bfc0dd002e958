// Stand-in for Unity IAP (namespaces UnityEngine.Purchasing, UnityEngine.Purchasing.Security): a billing service that
// answers unpaid. Initialize offers the products with prices from the "Store" section of GameData.json; a purchase
// fails with PaymentDeclined unless a test called StandIn.Billing.SetNextPurchasePaid for that product, in which case
// ProcessPurchase gets a Google Play style receipt that StandIn.Billing records (and the PlayFab stand-in accepts).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using StandIn;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled,
        PaymentDeclined, DuplicateTransaction, Unknown
    }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension
    {
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }
    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IPurchasingModule { }
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => s_instance;
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString; localizedTitle = title; localizedDescription = description;
            isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        internal Product(ProductDefinition definition, ProductMetadata metadata, bool available)
        {
            this.definition = definition; this.metadata = metadata; availableToPurchase = available;
        }
    }

    public class ProductCollection
    {
        private readonly Product[] m_products;
        internal ProductCollection(Product[] products) { m_products = products; }
        /// <summary>
        /// WithID is the only lookup here; Unity IAP's ProductCollection also offers lookups by
        /// store-specific id and a list of all products.
        /// </summary>
        public Product WithID(string id) => m_products.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public class ConfigurationBuilder
    {
        public HashSet<ProductDefinition> products { get; } = new HashSet<ProductDefinition>();
        private ConfigurationBuilder() { }
        /// <summary>
        /// The purchasing modules are ignored, and every call returns a new, empty builder.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveWhere(p => p.id == id);
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // Products are priced from GameData.json in process, while Unity IAP asks the app
            // store for them.
            var store = PlayFabService.GameData("Store");
            var products = builder.products.Select(d =>
            {
                var entry = store.FirstOrDefault(s => (string)s["ItemId"] == d.id);
                if (entry == null) return new Product(d, new ProductMetadata("", "", "", "", 0m), false);
                decimal price = (int)entry["Price"] / 100m;
                string currency = (string)entry["Currency"] ?? "USD";
                // The title is the product id and the description is empty; Unity IAP fills both
                // from the store listing.
                return new Product(d, new ProductMetadata(PriceString(price, currency), d.id, "", currency, price), true);
            }).ToArray();
            Runtime.Post(() =>
            {
                if (!products.Any(p => p.availableToPurchase)) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
            });
        }

        /// <summary>
        /// Only USD, EUR and GBP get a symbol, always with two decimals in the invariant culture,
        /// whereas Unity IAP shows the store's own localized string.
        /// </summary>
        private static string PriceString(decimal price, string currency)
        {
            string amount = price.ToString("0.00", CultureInfo.InvariantCulture);
            switch (currency)
            {
                case "USD": return "$" + amount;
                case "EUR": return "€" + amount;
                case "GBP": return "£" + amount;
                default: return amount + " " + currency;
            }
        }

        private class ExtensionProvider : IExtensionProvider
        {
            public T GetExtension<T>() where T : IStoreExtension => default;   // no store extensions off iOS
        }

        private class StoreController : IStoreController
        {
            private readonly IStoreListener m_listener;
            private readonly HashSet<string> m_pending = new HashSet<string>();   // paid, not yet confirmed: not bought again till then
            public ProductCollection products { get; }

            public StoreController(IStoreListener listener, ProductCollection products) { m_listener = listener; this.products = products; }

            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                if (product == null) product = new Product(new ProductDefinition(productId, ProductType.Consumable), new ProductMetadata("", "", "", "", 0m), false);
                InitiatePurchase(product);
            }

            public void InitiatePurchase(Product product)
            {
                if (!product.availableToPurchase) { Fail(product, PurchaseFailureReason.ProductUnavailable); return; }
                if (m_pending.Contains(product.definition.id)) { Fail(product, PurchaseFailureReason.ExistingPurchasePending); return; }
                if (!Billing.TakePaid(product.definition.id)) { Fail(product, PurchaseFailureReason.PaymentDeclined); return; }

                var receipt = Billing.Issue(product.definition.id);
                product.transactionID = receipt.TransactionID;
                product.receipt = receipt.Unified;
                m_pending.Add(product.definition.id);
                Runtime.Post(() =>
                {
                    if (m_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                        m_pending.Remove(product.definition.id);
                });
            }

            public void ConfirmPendingPurchase(Product product)
            {
                if (product != null) m_pending.Remove(product.definition.id);
            }

            private void Fail(Product product, PurchaseFailureReason reason) => Runtime.Post(() => m_listener.OnPurchaseFailed(product, reason));
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception { }
}
