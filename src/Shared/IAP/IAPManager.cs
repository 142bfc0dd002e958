/*
 * Wraps Unity IAP as one shared instance whose product list comes from the PlayFab store. Init
 * loads the store, and StoreLoaded builds the items, requests the catalog to fill bundle sizes and
 * starts Unity purchasing. OnInitialized then copies localized prices into the items. Each
 * purchase is held as pending. Starter bundle receipts go to subscribers, other receipts are
 * validated through PlayFab, and CompletePurchase confirms the stored product and returns the
 * matching item.
 */
using LitJson;
using Shared.Analytics;
using Shared.PlayFab;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using PlayFabModels = PlayFab.ClientModels;

namespace Shared.IAP
{
    public class IAPManager : IStoreListener
    {
        /// <summary>
        /// Receipt of a starter bundle bought while no handler was subscribed, kept until the next
        /// handler is added.
        /// </summary>
        private string m_starterBundleReceipt = null;
        private List<Item> m_items = new List<Item>();
        private IStoreController m_storeController = null;
        private IAppleExtensions m_appleExtensions = null;

        /// <summary>
        /// Holds a single product, so a purchase processed before the previous one completes
        /// replaces it and CompletePurchase confirms whichever is stored.
        /// </summary>
        private Product m_pendingPurchase = null;

        public static IAPManager I { get; private set; }
        public bool PurchasesDisabled { get; private set; }

        public bool Initialized { get; private set; }

        public event Action<Item> PurchaseSucceeded;
        public event Action<PurchaseFailureReason> PurchaseFailed;

        private event Action<string> m_starterBundlePurchased;
        /// <summary>
        /// A stored receipt is handed to the first handler added and then cleared, so later
        /// handlers never see it; that handler still stays subscribed for future purchases.
        /// </summary>
        public event Action<string> StarterBundlePurchased
        {
            add
            {
                if (m_starterBundleReceipt != null)
                {
                    value(m_starterBundleReceipt);
                    m_starterBundleReceipt = null;
                }

                m_starterBundlePurchased += value;
            }
            remove { m_starterBundlePurchased -= value; }
        }

        /// <summary>
        /// Returns a new list on each call, so callers can't change the manager's list, though the
        /// Item objects themselves are shared.
        /// </summary>
        public IList<Item> Items => m_items.ToList();

        public static IAPManager Init()
        {
            // Later calls return the existing instance without loading the store again.
            if (I == null)
            {
                I = new IAPManager();
                PlayFabManager.LoadStore(I.StoreLoaded);
            }

            return I;
        }

        public void Buy(Item item)
        {
            m_storeController.InitiatePurchase(item.Name);
        }

        /// <summary>
        /// Every store entry becomes an Item, and the starterbundle id becomes a StarterBundle.
        /// Each is registered as a consumable under its id, so Unity product ids match Item names.
        /// </summary>
        private void StoreLoaded(IList<PlayFabModels.StoreItem> store)
        {
            m_items.Clear();
            foreach (var storeItem in store)
            {
                if (storeItem.ItemId != "starterbundle")
                {
                    m_items.Add(new Item { Name = storeItem.ItemId });
                }
                else
                {
                    m_items.Add(new StarterBundle { Name = storeItem.ItemId });
                }
            }
            // The catalog request runs alongside purchasing setup, and sizes are filled whenever
            // its callback arrives.
            PlayFabManager.LoadCatalog(CatalogLoaded);

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var item in m_items)
            {
                builder.AddProduct(item.Name, ProductType.Consumable);
            }

            UnityPurchasing.Initialize(this, builder);
        }

        private void CatalogLoaded(IList<PlayFabModels.CatalogItem> catalog)
        {
            foreach (var item in m_items)
            {
                // First throws if the catalog has no entry for a store item; Size takes the
                // bundle's "DI" currency amount.
                var catalogItem = catalog.First(ci => ci.ItemId == item.Name);
                item.Size = (int)catalogItem.Bundle.BundledVirtualCurrencies["DI"];
            }
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogWarningFormat("IAP system failed to initialize: {0}", error);
            // Only this reason disables purchases; other failures are just logged.
            if (error == InitializationFailureReason.PurchasingUnavailable)
            {
                PurchasesDisabled = true;
            }
        }

        private struct GooglePlayReceipt
        {
            public string json;
            public string signature;
        }

        /// <summary>
        /// Matches the Unity IAP receipt wrapper, where Payload holds the store-specific receipt.
        /// </summary>
        private struct Receipt
        {
            public string Store;
            public string TransactionID;
            public string Payload;
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            m_pendingPurchase = e.purchasedProduct;
            Debug.LogFormat("Processing purchase of {0}", m_pendingPurchase.definition.id);

            Receipt receipt = JsonMapper.ToObject<Receipt>(m_pendingPurchase.receipt);

            if (m_pendingPurchase.definition.id == "starterbundle")
            {
                if (m_starterBundlePurchased != null)
                {
                    m_starterBundlePurchased(m_pendingPurchase.receipt);
                }
                else
                {
                    m_starterBundleReceipt = m_pendingPurchase.receipt;
                }
            }
            else
            {
                // Every purchase other than the starter bundle is treated as Google Play. Its
                // payload JSON carries the purchase data and signature, which PlayFab checks
                // before PurchaseValidated runs.
                GooglePlayReceipt googlePlayReceipt = JsonMapper.ToObject<GooglePlayReceipt>(receipt.Payload);
                PlayFabManager.ValidateGooglePlayPurchase(googlePlayReceipt.json, googlePlayReceipt.signature, PurchaseValidated);
            }

            Debug.Log(@"Purchase processed");

            // Pending keeps the transaction open until CompletePurchase calls
            // ConfirmPendingPurchase, so the purchase is not finalized before validation or the
            // starter bundle handler.
            return PurchaseProcessingResult.Pending;
        }

        private void PurchaseValidated()
        {
            Debug.Log("Purchase validated");
            var item = CompletePurchase();
            PurchaseSucceeded?.Invoke(item);
            Analytics.Analytics.InappPurchaseEvent(item);
        }

        /// <summary>
        /// Public so starter bundle handlers can finish their purchase. It needs a product stored
        /// by ProcessPurchase whose id matches a loaded item.
        /// </summary>
        public Item CompletePurchase()
        {
            var item = m_items.First(i => i.Name == m_pendingPurchase.definition.id);

            m_storeController.ConfirmPendingPurchase(m_pendingPurchase);
            m_pendingPurchase = null;

            Debug.Log("Purchase completed");
            return item;
        }

        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            Debug.LogErrorFormat("Purchase failed: {0}", p);
            PurchaseFailed?.Invoke(p);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            m_storeController = controller;
            m_appleExtensions = extensions.GetExtension<IAppleExtensions>();

            if (m_appleExtensions != null)
            {
                m_appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);
            }

            foreach (var item in m_items)
            {
                // Prices come from the store's localized metadata, and Initialized is set only
                // after every item has them.
                var storeItem = m_storeController.products.WithID(item.Name);
                ProductMetadata metadata = storeItem.metadata;
                item.PriceString = metadata.localizedPriceString;
                item.Price = metadata.localizedPrice;
                item.PriceCurrency = metadata.isoCurrencyCode;
            }

            Initialized = true;
            Debug.Log("IAP subsystem initialized");
        }

        /// <summary>
        /// Registered only when Apple extensions exist; it logs and changes no state.
        /// </summary>
        private void OnDeferred(Product item)
        {
            Debug.Log("Purchase deferred until parent approval/rejection");
        }
    }
}
