// Stand-in for Unity IAP (Unity's in-app purchasing package, namespace UnityEngine.Purchasing):
// billing answers unpaid. There is no store: UnityPurchasing.Initialize reports the store
// unavailable to the listener on the next frame, so no store controller is ever handed out, no
// purchase goes through and no receipt is made. The default product catalogue is the project's
// product catalogue file, IAPProductCatalog in Resources (JSON of the catalogue's fields below).
using System;
using System.Collections.Generic;
using StubSupport;

namespace UnityEngine.Purchasing
{
    // With no store, no product, purchase or catalogue item is ever made: the types below only
    // carry the members the project reads.
    public enum ProductType
    {
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
    }

    public enum PurchaseFailureReason
    {
    }

    public enum PurchaseProcessingResult
    {
        Pending,
    }

    public class ProductDefinition
    {
        public string id { get; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public string receipt { get; }
    }

    public class ProductCollection
    {
        public Product[] all { get; }

        public Product WithID(string id)
        {
            return Array.Find(all, p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        // No store reads the products.
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// No store is reachable: the listener hears on the next frame that purchasing is
        /// unavailable.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            PluginCallbacks.Post(delegate
            {
                listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
            });
        }
    }

    public class LocalizedProductDescription
    {
        public string Title;
    }

    public class ProductCatalogPayout
    {
        public string data;
        public double quantity;
    }

    public class ProductCatalogItem
    {
        public string id;
        public ProductType type;
        public LocalizedProductDescription defaultDescription;
        public IList<ProductCatalogPayout> Payouts { get; } = new List<ProductCatalogPayout>();
    }

    public class ProductCatalog
    {
        public ICollection<ProductCatalogItem> allProducts { get; } = new List<ProductCatalogItem>();

        /// <summary>
        /// The products of the project's catalogue file; none when it has no such file.
        /// </summary>
        public static ProductCatalog LoadDefaultCatalog()
        {
            ProductCatalog catalog = new ProductCatalog();
            TextAsset file = Resources.Load<TextAsset>("IAPProductCatalog");
            if (file != null)
            {
                Newtonsoft.Json.JsonConvert.PopulateObject(file.text, catalog);
            }
            return catalog;
        }
    }
}
