// Stand-in for Unity IAP (UnityEngine.Purchasing): UnityPurchasing.Initialize answers on the next frame
// with a controller holding the configured products (priced $0.99), and every purchase is answered as
// not paid (OnPurchaseFailed, PaymentDeclined) on the next frame. Only a test's own call to
// UnityPurchasing.TestPaysNextPurchase makes the next purchase pay (ProcessPurchase with its receipt).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { ExistingPurchasePending = 1, ProductUnavailable, PaymentDeclined = 5 }
    public enum InitializationFailureReason { NoProductsAvailable = 1 }

    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();
        StandardPurchasingModule() { }
        public static StandardPurchasingModule Instance() { return s_Instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();
        ConfigurationBuilder() { }
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_Products.RemoveAll(p => p.id == id);
            m_Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }
        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        readonly Product[] m_Products;
        internal ProductCollection(Product[] products) { m_Products = products; }
        public Product WithID(string id) { return m_Products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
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

    public static class UnityPurchasing
    {
        static string s_TestReceipt;
        static int s_Transactions;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            ProductDefinition[] defs = builder.m_Products.ToArray();
            StoreRunner.Later(() =>
            {
                if (defs.Length == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
                Product[] products = defs.Select(d => new Product(d, new ProductMetadata("$0.99", d.id, "", "USD", 0.99m))).ToArray();
                listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
            });
        }

        /// For tests only: the next purchase is paid, with this receipt. Nothing in the game or player calls it.
        public static void TestPaysNextPurchase(string receipt) { s_TestReceipt = receipt; }

        internal static string TakeTestReceipt(out string transactionID)
        {
            string receipt = s_TestReceipt;
            s_TestReceipt = null;
            transactionID = receipt == null ? null : "TEST-" + (++s_Transactions);
            return receipt;
        }
    }

    class StoreController : IStoreController
    {
        readonly IStoreListener m_Listener;
        readonly HashSet<Product> m_Pending = new HashSet<Product>();
        bool m_Busy;

        public StoreController(IStoreListener listener, ProductCollection products) { m_Listener = listener; this.products = products; }
        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            if (product == null) { Debug.LogError("Trying to purchase null Product"); return; }
            if (products.WithID(product.definition.id) != product) { StoreRunner.Later(() => m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable)); return; }
            if (m_Busy || m_Pending.Contains(product)) { StoreRunner.Later(() => m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending)); return; }
            m_Busy = true;
            string receipt = UnityPurchasing.TakeTestReceipt(out string transactionID);
            StoreRunner.Later(() =>
            {
                m_Busy = false;
                if (receipt == null) { m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                product.receipt = receipt;
                product.transactionID = transactionID;
                m_Pending.Add(product);
                if (m_Listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) m_Pending.Remove(product);
            });
        }

        public void ConfirmPendingPurchase(Product product) { if (product != null) m_Pending.Remove(product); }
    }

    class ExtensionProvider : IExtensionProvider
    {
        public T GetExtension<T>() where T : IStoreExtension
        {
            return typeof(T) == typeof(IAppleExtensions) ? (T)(object)new AppleExtensions() : default(T);
        }
    }

    class AppleExtensions : IAppleExtensions
    {
        // No store account: nothing is restored.
        public void RestoreTransactions(Action<bool> callback) { StoreRunner.Later(() => callback?.Invoke(false)); }
    }

    /// Answers the store's calls on a later frame, as the real store does. The engine sends no messages to
    /// its own behaviours, so a coroutine does the work.
    class StoreRunner : MonoBehaviour
    {
        static StoreRunner s_Runner;
        readonly List<KeyValuePair<int, Action>> m_Queue = new List<KeyValuePair<int, Action>>();

        internal static void Later(Action action)
        {
            if (s_Runner == null)
            {
                var go = new GameObject("~UnityPurchasing");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                s_Runner = go.AddComponent<StoreRunner>();
                s_Runner.StartCoroutine(s_Runner.Run());
            }
            s_Runner.m_Queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
        }

        System.Collections.IEnumerator Run()
        {
            while (true)
            {
                yield return null;
                var due = m_Queue.Where(q => q.Key < Time.frameCount).ToArray();
                m_Queue.RemoveAll(q => q.Key < Time.frameCount);
                foreach (var q in due)
                {
                    try { q.Value(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
