/*
 * Sells in-app products through Unity IAP and also lets some items be bought with in-game coins.
 * Start initializes the store once, keeping the controller in static fields shared by every
 * instance; the Buy methods all funnel into BuyProductID, which either starts a store purchase or
 * spends coins. Store purchases return through ProcessPurchase, and both routes end in
 * GetPurchase, which maps a product key to its reward in Storage and refreshes MainController UI
 * where needed.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Social.Purchase
{
    public class Purchaser : MonoBehaviour, IStoreListener
    {
        // продукты
        [SerializeField] Product productCoins10;
        [SerializeField] Product productCoins30;
        [SerializeField] Product productCoins50;
        [SerializeField] Product productCoins100;
        [SerializeField] Product productUniversal;
        [SerializeField] Product productIrradiate;
        [SerializeField] Product productCookie;
        [SerializeField] Product productNoAds;
        [SerializeField] Product productCharity1;
        [SerializeField] Product productCharity5;
        [SerializeField] Product productCharity10;

        private static IStoreController m_StoreController; // The Unity Purchasing system.
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

        /// <summary>
        /// True only after OnInitialized has stored both references; stays false if initialization
        /// failed.
        /// </summary>
        private bool IsInitialized // Returns purchasing system initialized status.
        {
            get
            {
                return m_StoreController != null && m_StoreExtensionProvider != null;
            }
        }

        private void Start()
        {
            // сразу же подключем покупки
            if (m_StoreController == null)
            {
                // Because the controller is static, a later instance skips this once an earlier
                // one has finished; a failed attempt leaves it null, so the next Start retries.
                InitializePurchasing();
            }
        }

        public void InitializePurchasing()
        {
            if (IsInitialized)
            {
                // уже подключен магазин
                return;
            }
            // Registers eight of the products with the store; Unity IAP then calls OnInitialized
            // or OnInitializeFailed asynchronously.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.AddProduct(productCoins10.key, productCoins10.type);
            builder.AddProduct(productCoins30.key, productCoins30.type);
            builder.AddProduct(productCoins50.key, productCoins50.type);
            builder.AddProduct(productCoins100.key, productCoins100.type);
            builder.AddProduct(productNoAds.key, productNoAds.type);
            builder.AddProduct(productCharity1.key, productCharity1.type);
            builder.AddProduct(productCharity10.key, productCharity10.type);
            builder.AddProduct(productCharity5.key, productCharity5.type);

            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Each wrapper passes its serialized product to BuyProductID, using the store route.
        /// </summary>
        public void BuyCoins10()
        {
            BuyProductID(productCoins10);
        }

        public void BuyCoins30()
        {
            BuyProductID(productCoins30);
        }

        public void BuyCoins50()
        {
            BuyProductID(productCoins50);
        }

        public void BuyCoins100()
        {
            BuyProductID(productCoins100);
        }

        /// <summary>
        /// With IAP false, pays the item's coinsPrice instead of going through the store.
        /// </summary>
        public void BuyUniversal(bool IAP=true)
        {
            BuyProductID(productUniversal, IAP);
        }

        public void BuyIrradiate(bool IAP=true)
        {
            BuyProductID(productIrradiate, IAP);
        }

        public void BuyCookie(bool IAP=true)
        {
            BuyProductID(productCookie, IAP);
        }

        public void BuyNoAds()
        {
            BuyProductID(productNoAds);
        }

        public void BuyCharity1()
        {
            BuyProductID(productCharity1);
        }

        public void BuyCharity10()
        {
            BuyProductID(productCharity10);
        }

        public void BuyCharity5()
        {
            BuyProductID(productCharity5);
        }

        /// <summary>
        /// The store route needs initialization and a product the store reports as available;
        /// otherwise it only logs and returns.
        /// </summary>
        void BuyProductID(Product product, bool IAP=true)
        {
            if (IAP){
                if (IsInitialized)
                {
                    // Looks the product up by its key; null when the store has no product with
                    // that id.
                    UnityEngine.Purchasing.Product product_temp = m_StoreController.products.WithID(product.key);
                    if (product_temp != null && product_temp.availableToPurchase)
                    {
                        Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product_temp.definition.id));
                        // Returns at once; the outcome arrives later in ProcessPurchase or
                        // OnPurchaseFailed.
                        m_StoreController.InitiatePurchase(product_temp);
                    }
                    else
                    {
                        Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                    }
                }
                else
                {
                    // Otherwise ...
                    Debug.Log("BuyProductID FAIL. Not initialized.");
                }
            }
            else{
                // Coin route: with 12 coins and a coinsPrice of 10, coins drop to 2 before the
                // reward is granted; with too few coins nothing happens and nothing is logged.
                if (Storage.Instance.Coins >= product.coinsPrice)
                {
                    Storage.Instance.Coins -= product.coinsPrice;
                    GetPurchase(product.key);
                }
            }
        }

        // событие покупки
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // Grants the reward synchronously, then returns Complete so Unity IAP treats the
            // transaction as finished and does not deliver it again.
            GetPurchase(args.purchasedProduct.definition.id);
            return PurchaseProcessingResult.Complete;
        }

        // метод, который дает покупку
        void GetPurchase(string productKey)
        {
            // Plays the buy sound for every key, even one that matches no branch; the first
            // matching branch wins, so products sharing a key get the earlier reward.
            AudioManager.Instance.PlaySound(SoundType.Buy);
            if (productKey == productCoins10.key)
            {
                Storage.Instance.Coins += 10;
            }
            else if (productKey == productCoins30.key)
            {
                Storage.Instance.Coins += 30;
            }
            else if (productKey == productCoins50.key)
            {
                Storage.Instance.Coins += 50;
            }
            else if (productKey == productCoins100.key)
            {
                Storage.Instance.Coins += 100;
            }
            else if (productKey == productNoAds.key)
            {
                // Besides setting the flag, the no-ads button in MainController is refreshed at
                // once so the UI reflects the purchase.
                Storage.Instance.NoAds = true;
                MainController.Instance.UpdateNoAdsButton();
            }
            else if (productKey == productCharity1.key)
            {
                // All three charity products take the same action regardless of amount.
                Storage.Instance.SetCharity();
                MainController.Instance.UpdateCharity();
            }
            else if (productKey == productCharity10.key)
            {
                Storage.Instance.SetCharity();
                MainController.Instance.UpdateCharity();
            }
            else if (productKey == productCharity5.key)
            {
                Storage.Instance.SetCharity();
                MainController.Instance.UpdateCharity();
            }
            else if (productKey == productUniversal.key)
            {
                // Universal, Irradiate and Cookie each add 3 to their Storage counter per
                // purchase, whether paid through the store or with coins.
                Storage.Instance.Universal += 3;
            }
            else if (productKey == productIrradiate.key)
            {
                Storage.Instance.Irradiate += 3;
            }
            else if (productKey == productCookie.key)
            {
                Storage.Instance.Cookie += 3;
            }
        }

        /// <summary>
        /// Restored transactions are delivered through ProcessPurchase and granted by GetPurchase
        /// exactly like new purchases.
        /// </summary>
        public void RestorePurchases()
        {
            // If Purchasing has not yet been set up ...
            if (!IsInitialized)
            {
                // ... report the situation and stop restoring.
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // If we are running on an Apple device ...
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                // ... begin restoring purchases
                Debug.Log("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) => {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                    // no purchases are available to be restored.
                    Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
            }
            else
            {
                // We are not running on an Apple device. No work is necessary to restore purchases.
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        /// <summary>
        /// Storing both references makes IsInitialized true; being static, they stay available to
        /// every Purchaser instance afterwards.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Purchasing has succeeded initializing. Collect our Purchasing references.
            Debug.Log("OnInitialized: PASS");

            // Overall Purchasing system, configured with products for this application.
            m_StoreController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            m_StoreExtensionProvider = extensions;
        }

        /// <summary>
        /// The references stay null, so buying and restoring keep logging not initialized until a
        /// later InitializePurchasing succeeds.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }

        // if issues with store communication
        public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, PurchaseFailureReason failureReason)
        {
            // Nothing is granted here; coins are untouched since the store route never deducts
            // them.
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        }
    }
}
