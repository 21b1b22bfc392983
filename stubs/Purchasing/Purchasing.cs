// Stand-in for Unity IAP (namespaces UnityEngine.Purchasing and UnityEngine.Purchasing.Extension):
// a store that initializes with the products added to the builder and answers every purchase
// UNPAID (IStoreListener.OnPurchaseFailed, PaymentDeclined). Only a test's own call to
// StandardPurchasingModule.PayForTest(true) makes purchases go through (ProcessPurchase); no
// setting, variable or command sets it, and Host.Reset sets it back to unpaid.
// All answers come on a later frame through UnityEngine.Host.Post.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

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

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; private set; }
        /// <summary>
        /// Always true in this stub. In Unity IAP this value follows what the store reported for
        /// the product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
    }

    public class ProductCollection
    {
        readonly List<Product> all;
        internal ProductCollection(List<Product> products) { all = products; }
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; private set; }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        internal static bool pays;

        static StandardPurchasingModule()
        {
            Host.Resetting += delegate { pays = false; };
        }

        public static StandardPurchasingModule Instance() { return instance; }

        /// <summary>For tests only: whether the store takes the payment of later purchases (default false, unpaid).</summary>
        public static void PayForTest(bool pays)
        {
            StandardPurchasingModule.pays = pays;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StoreController controller = new StoreController(listener, builder.definitions.Select(d => new Product(d)).ToList());
            // In this stub initialization always succeeds with every added product, even when none
            // were added, and OnInitializeFailed is never sent. Unity IAP can report failures such
            // as NoProductsAvailable.
            Host.Post(delegate { listener.OnInitialized(controller, controller); });
        }
    }

    internal class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;

        internal StoreController(IStoreListener listener, List<Product> products)
        {
            this.listener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            bool paid = StandardPurchasingModule.pays;
            Host.Write("[IAP] purchase " + product.definition.id + (paid ? ": paid (test)" : ": unpaid"));
            // The PurchaseProcessingResult that ProcessPurchase returns is discarded here, so
            // Pending has no effect. Unity IAP keeps a pending purchase until it is confirmed.
            if (paid) Host.Post(delegate { listener.ProcessPurchase(new PurchaseEventArgs(product)); });
            else Host.Post(delegate { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); });
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T ? (T)(object)this : default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            // Restores nothing and always reports success. On Apple stores, Unity IAP calls
            // ProcessPurchase for each restored purchase.
            Host.Post(delegate { callback(true); });
        }
    }
}
