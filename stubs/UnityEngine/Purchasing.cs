// Stands in for UnityEngine.Purchasing (Unity IAP) and the app store behind it. The store lists the products it
// is given, each with a plain price derived from its id, and answers every purchase unpaid (UserCancelled);
// only a test's own call to StandInStore.PayNext(productId) makes the next purchase of that product go through,
// with a Google Play style receipt. Callbacks run on the frame loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable = 0, NonConsumable = 1, Subscription = 2 }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { ProductUnavailable, UserCancelled }
    public enum InitializationFailureReason { NoProductsAvailable }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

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

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (products.All(p => p.id != id)) products.Add(new ProductDefinition { id = id, storeSpecificId = id });
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get { return true; } }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        readonly List<Product> list;
        internal ProductCollection(List<Product> list) { this.list = list; }
        public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var defs = builder.products.ToList();
            StandInStore.OnFrameLoop(() =>
            {
                if (defs.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
                var controller = new StandInStore.Controller(listener, defs.Select(StandInStore.List).ToList());
                listener.OnInitialized(controller, controller);
            });
        }
    }

    /// <summary>The app store behind the stand-in. Host hooks: PayNext (a test pays for the next purchase), Purchases (what was asked).</summary>
    public static class StandInStore
    {
        static readonly List<string> paid = new List<string>();
        static int transactions;
        /// <summary>Host hook: every product id whose purchase was initiated, in order.</summary>
        public static readonly List<string> Purchases = new List<string>();

        /// <summary>Host hook for tests: the next purchase of productId is paid (once).</summary>
        public static void PayNext(string productId) { lock (paid) paid.Add(productId); }

        internal static void Reset() { lock (paid) paid.Clear(); Purchases.Clear(); }

        static readonly decimal[] Ladder = { 0.99m, 1.99m, 2.99m, 4.99m, 9.99m, 19.99m, 49.99m, 99.99m };

        /// <summary>The store's listing: a US dollar price picked from a ladder by the id's characters.</summary>
        internal static Product List(ProductDefinition d)
        {
            decimal price = Ladder[d.id.Sum(c => (int)c) % Ladder.Length];
            return new Product
            {
                definition = d,
                metadata = new ProductMetadata { localizedPrice = price, isoCurrencyCode = "USD", localizedPriceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture) }
            };
        }

        internal static void OnFrameLoop(Action a)
        {
            Task.Factory.StartNew(a, CancellationToken.None, TaskCreationOptions.None, Engine.MainScheduler);
        }

        internal class Controller : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; }
            public Controller(IStoreListener listener, List<Product> list) { this.listener = listener; products = new ProductCollection(list); }

            public void InitiatePurchase(Product product)
            {
                Purchases.Add(product.definition.id);
                bool isPaid;
                lock (paid) isPaid = paid.Remove(product.definition.id);
                if (!isPaid) { OnFrameLoop(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled)); return; }
                string id = "GPA.stand-in." + (++transactions).ToString("D4");
                string purchase = JsonConvert.SerializeObject(new Dictionary<string, object> {
                    { "orderId", id }, { "packageName", Application.identifier }, { "productId", product.definition.storeSpecificId },
                    { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 }, { "purchaseToken", id } });
                // The stand-in store cannot sign with Google's key: the signature is empty.
                string payload = JsonConvert.SerializeObject(new Dictionary<string, object> { { "json", purchase }, { "signature", "" } });
                product.transactionID = id;
                product.receipt = JsonConvert.SerializeObject(new Dictionary<string, object> { { "Store", "GooglePlay" }, { "TransactionID", id }, { "Payload", payload } });
                OnFrameLoop(() => listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product }));
            }
        }
    }
}
