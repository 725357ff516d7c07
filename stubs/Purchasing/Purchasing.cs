// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that initializes with the builder's products and answers every
// purchase unpaid (OnPurchaseFailed, UserCancelled), unless a test's own call to StandInStore.SetPaid marked the product paid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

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

    public interface IExtensionProvider { }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        internal ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public bool availableToPurchase => true;
        public bool hasReceipt => definition.type != ProductType.Consumable && StandInStore.Owned.Contains(definition.id);
        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        public Product[] all { get; }
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product WithID(string id) => Array.Find(all, p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // Answers OnInitialized in the next frame, as the store's reply comes back later.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, builder.Products.ConvertAll(d => new Product(d)).ToArray());
            EngineHost.AddFrameCallback(() =>
            {
                listener.OnInitialized(store, store);
                return false;
            });
        }
    }

    // The stand-in store. SetPaid/Reset are test-only hooks: nothing in the game, the example or a setting calls them.
    public sealed class StandInStore : IStoreController, IExtensionProvider
    {
        static readonly HashSet<string> Paid = new HashSet<string>();
        internal static readonly HashSet<string> Owned = new HashSet<string>();

        // Test hook: the next purchase of this product id is paid (a non-consumable then stays owned, with a receipt).
        public static void SetPaid(string productId) => Paid.Add(productId);
        // Test hook: forgets paid marks and owned products.
        public static void Reset()
        {
            Paid.Clear();
            Owned.Clear();
        }

        readonly IStoreListener listener;
        public ProductCollection products { get; }
        internal StandInStore(IStoreListener listener, Product[] all) { this.listener = listener; products = new ProductCollection(all); }

        public void InitiatePurchase(Product product)
        {
            if (!Paid.Remove(product.definition.id))
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                return;
            }
            if (product.definition.type != ProductType.Consumable) Owned.Add(product.definition.id);
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
