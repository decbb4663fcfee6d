/*
 * Registers one non-consumable no-ads product with Unity IAP and acts as the store's listener.
 * Once initialised, it keeps the store controller so that HasPurchasedNoAds can read the product's
 * receipt. It raises MarketEvents on initialisation and on each purchase.
 */
using RaldaTix.Events;
using UnityEngine.Purchasing;

namespace RaldaTix
{
    /// <summary>
    /// The game's store, over Unity IAP.
    /// </summary>
    public class Market : IStoreListener
    {
        public const string NO_ADS_PRODUCT_ID = "no_ads";

        private IStoreController m_storeController;

        public void Initialise()
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance();
            builder.AddProduct(NO_ADS_PRODUCT_ID, ProductType.NonConsumable);
            UnityPurchasing.Initialize(this, builder);
        }

        public bool HasPurchasedNoAds()
        {
            // Gives false until the store has initialised, because the controller is still null
            // before then.
            return m_storeController != null && m_storeController.products.WithID(NO_ADS_PRODUCT_ID).hasReceipt;
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            m_storeController = controller;
            MarketEvents.ProductsFetched?.Invoke();
            MarketEvents.InventoryFetched?.Invoke();
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
        {
            MarketEvents.ProductPurchased?.Invoke();
            return PurchaseProcessingResult.Complete;
        }
    }
}
