// Stand-in for the Unity IAP billing service (not its code). There is no store here: Initialize
// answers OnInitialized with a controller holding the builder's products, and every purchase is
// answered unpaid (OnPurchaseFailed with PaymentDeclined). Only a test's own call to
// StandInStore.PayNextPurchase() makes the next purchase answer paid, through ProcessPurchase.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown,
    }

    public interface IExtensionProvider { }

    public interface IPurchasingModule { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
        public ProductType type { get; internal set; }
    }

    // There is no store to give a title or a price: the title is the product id, the price is empty.
    public class ProductMetadata
    {
        public string localizedTitle { get; internal set; }
        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        /// <summary>
        /// Always true here, while in Unity IAP it is false for a product the store does not offer.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
    }

    public class ProductCollection
    {
        internal readonly List<Product> list = new List<Product>();
        public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id); }
        public Product WithStoreSpecificID(string id) { return list.FirstOrDefault(p => p.definition.storeSpecificId == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules are ignored here, while in Unity IAP they choose the store that serves
            // the products.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, storeSpecificId = id, type = type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore store = new StandInStore(listener);
            foreach (ProductDefinition d in builder.products)
            {
                store.products.list.Add(new Product { definition = d, metadata = new ProductMetadata { localizedTitle = d.id, localizedPriceString = "" } });
            }
            // OnInitialized is answered within Initialize itself, while Unity IAP answers later,
            // once the store replies.
            listener.OnInitialized(store, new StandInStore.Extensions());
        }
    }

    public class StandInStore : IStoreController
    {
        internal class Extensions : IExtensionProvider { }

        static bool isPayNext;

        readonly IStoreListener listener;

        internal StandInStore(IStoreListener listener) { this.listener = listener; }

        public ProductCollection products { get; } = new ProductCollection();

        /// <summary>For tests only: the next purchase is answered paid.</summary>
        public static void PayNextPurchase() { isPayNext = true; }

        public void InitiatePurchase(Product product)
        {
            if (isPayNext)
            {
                isPayNext = false;
                // The returned Complete or Pending is ignored here, while in Unity IAP a Pending
                // purchase is delivered again until it is confirmed.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                return;
            }
            // The decline comes within InitiatePurchase itself, while Unity IAP answers a purchase
            // later.
            listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }
    }
}
