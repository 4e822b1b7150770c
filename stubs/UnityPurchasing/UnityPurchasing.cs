// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that never takes money. Initialization succeeds with the
// configured products, none of them owned (no receipt). Every purchase fails (OnPurchaseFailed, PurchasingUnavailable)
// unless a test has called StandardPurchasingModule.TestOnlyApprovePurchases(true): then the product gets a test receipt
// and goes through ProcessPurchase, staying pending until ConfirmPendingPurchase if the listener says so.
// Restoring re-delivers only such test purchases and answers false when there is nothing to restore.
// The store's own record of what it issued (StandardPurchasingModule.IsIssuedReceipt) is what a server stand-in checks a
// receipt against.
// Callbacks come at once, on the caller's thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseProcessingResult { Complete, Pending }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    // A product's ids in each store.
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores) byStore[store] = id;
        }

        internal string For(string store) => byStore.TryGetValue(store, out var id) ? id : null;

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => byStore.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        // The store gives no price: there is no store.
        public string localizedPriceString { get; internal set; } = "";
    }

    public class Product
    {
        internal Product(ProductDefinition definition, bool available)
        {
            this.definition = definition;
            availableToPurchase = available;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase { get; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        readonly List<Product> products;

        internal ProductCollection(IEnumerable<Product> products) { this.products = products.ToList(); }

        public Product[] all => products.ToArray();
        public Product WithID(string id) => products.FirstOrDefault(p => p.definition.id == id) ?? products.FirstOrDefault(p => p.definition.storeSpecificId == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

        public Product purchasedProduct { get; }
    }

    public interface IPurchasingModule
    {
    }

    public interface IStoreExtension
    {
    }

    public interface IStoreConfiguration
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
        void RegisterPurchaseDeferredListener(Action<Product> callback);
        string GetTransactionReceiptForProduct(Product product);
    }

    public interface IGooglePlayStoreExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
        void SetDeferredPurchaseListener(Action<Product> action);
    }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetServiceDisconnectAtInitializeListener(Action action);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        static volatile bool purchasesApproved;

        StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance() => instance;

        public string Version => "stand-in";

        // FOR TESTS ONLY: whether purchases go through (with a test receipt). Off unless a test turns it on.
        public static void TestOnlyApprovePurchases(bool approve) => purchasesApproved = approve;

        internal static bool PurchasesApproved => purchasesApproved;

        static readonly HashSet<string> issuedReceipts = new HashSet<string>();

        // Whether this store issued the receipt: an App Store receipt, or a Google Play purchase token.
        public static bool IsIssuedReceipt(string receipt)
        {
            lock (issuedReceipts) return receipt != null && issuedReceipts.Contains(receipt);
        }

        internal static void Issued(string receipt)
        {
            lock (issuedReceipts) issuedReceipts.Add(receipt);
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<(string id, ProductType type, IDs ids)> Products = new List<(string, ProductType, IDs)>();
        internal readonly StandInStore Store = new StandInStore();

        ConfigurationBuilder() { }

        /// <summary>
        /// The modules passed in are ignored here, unlike Unity IAP, which builds its stores from
        /// them.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type) => AddProduct(id, type, null);

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            Products.RemoveAll(p => p.id == id);
            Products.Add((id, type, storeIDs));
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration => Store is T t ? t : default;
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null) throw new ArgumentNullException(nameof(listener));
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (builder.Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            builder.Store.Open(listener, builder.Products);
            listener.OnInitialized(builder.Store, builder.Store);
        }
    }

    sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions, IGooglePlayStoreExtensions, IGooglePlayConfiguration
    {
        IStoreListener listener;
        readonly HashSet<Product> pending = new HashSet<Product>();
        readonly HashSet<Product> owned = new HashSet<Product>();
        /// <summary>
        /// These two listeners are stored but never invoked: this stub makes no deferred purchases
        /// and never reports a disconnect, unlike Unity IAP, which calls them when those happen.
        /// </summary>
        Action<Product> deferredListener;
        Action serviceDisconnectListener;

        public ProductCollection products { get; private set; } = new ProductCollection(new Product[0]);

        static string StoreName => Application.platform == RuntimePlatform.Android ? GooglePlay.Name : AppleAppStore.Name;

        internal void Open(IStoreListener storeListener, IEnumerable<(string id, ProductType type, IDs ids)> definitions)
        {
            listener = storeListener;
            products = new ProductCollection(definitions.Select(d =>
                new Product(new ProductDefinition(d.id, d.ids?.For(StoreName) ?? d.id, d.type), true)));
        }

        public void InitiatePurchase(string productId)
        {
            var product = products.WithID(productId);
            if (product == null || !product.availableToPurchase)
            {
                listener.OnPurchaseFailed(product ?? new Product(new ProductDefinition(productId, productId, ProductType.Consumable), false), PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (pending.Count > 0)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                return;
            }
            if (!StandardPurchasingModule.PurchasesApproved)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                return;
            }
            GiveTestReceipt(product);
            Deliver(product);
        }

        // The purchase is pending from the start, so the listener may confirm it even before ProcessPurchase returns.
        void Deliver(Product product)
        {
            pending.Add(product);
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete && pending.Contains(product)) Finish(product);
        }

        void Finish(Product product)
        {
            pending.Remove(product);
            if (product.definition.type == ProductType.Consumable) product.receipt = null;
            else owned.Add(product);
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null && pending.Contains(product)) Finish(product);
        }

        // Unity IAP's unified receipt: {"Store", "TransactionID", "Payload"}, the payload as the store would give it.
        static void GiveTestReceipt(Product product)
        {
            product.transactionID = "TEST-" + Guid.NewGuid().ToString("N");
            string payload;
            if (StoreName == GooglePlay.Name)
            {
                string json = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    ["orderId"] = product.transactionID,
                    ["packageName"] = Application.identifier,
                    ["productId"] = product.definition.storeSpecificId,
                    ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    ["purchaseToken"] = product.transactionID
                });
                // The signature is empty, unlike Google Play, which signs the purchase json.
                payload = JsonConvert.SerializeObject(new Dictionary<string, string> { ["json"] = json, ["signature"] = "" });
            }
            else payload = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("TEST RECEIPT " + product.transactionID));
            StandardPurchasingModule.Issued(StoreName == GooglePlay.Name ? product.transactionID : payload);
            product.receipt = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["Store"] = StoreName,
                ["TransactionID"] = product.transactionID,
                ["Payload"] = payload
            });
        }

        public T GetExtension<T>() where T : IStoreExtension => this is T t ? t : default;

        public void RestoreTransactions(Action<bool> callback)
        {
            var restorable = owned.Where(p => p.hasReceipt).ToList();
            foreach (var product in restorable) Deliver(product);
            callback?.Invoke(restorable.Count > 0);
        }

        public void RegisterPurchaseDeferredListener(Action<Product> callback) => deferredListener = callback;
        public void SetDeferredPurchaseListener(Action<Product> action) => deferredListener = action;
        public void SetServiceDisconnectAtInitializeListener(Action action) => serviceDisconnectListener = action;

        public string GetTransactionReceiptForProduct(Product product)
        {
            if (product == null || !product.hasReceipt) return "";
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(product.receipt).TryGetValue("Payload", out var payload) ? payload : "";
        }
    }
}
