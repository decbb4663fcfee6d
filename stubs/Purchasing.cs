// Stand-in for Unity IAP and the app store behind it. It answers unpaid: no product has a receipt.
// Only a test's own call to TestPurchase can make a purchase.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending,
    }

    public interface IExtensionProvider
    {
    }

    /// <summary>
    /// This listener lacks the initialise-failed and purchase-failed callbacks that Unity IAP's
    /// IStoreListener requires.
    /// </summary>
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
    }

    public class Product
    {
        public string id { get; internal set; }
        public bool hasReceipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> m_products = new List<Product>();

        public Product WithID(string id)
        {
            return m_products.Find(product => product.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class ConfigurationBuilder
    {
        internal readonly ProductCollection m_products = new ProductCollection();

        public static ConfigurationBuilder Instance()
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_products.m_products.Add(new Product { id = id });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        private static IStoreListener s_listener;
        private static Store s_store;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            s_listener = listener;
            s_store = new Store { products = builder.m_products };
            // OnInitialized runs inside Initialize with null extensions, unlike Unity IAP, which
            // initializes later and passes an extension provider.
            listener.OnInitialized(s_store, null);
        }

        /// <summary>
        /// For tests only: the store completes a purchase, gives the product a receipt and tells
        /// the listener.
        /// </summary>
        public static void TestPurchase(string productId)
        {
            Product product = s_store.products.WithID(productId);
            product.hasReceipt = true;
            s_listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
        }

        private class Store : IStoreController
        {
            public ProductCollection products { get; set; }
        }
    }
}
