/*
 * Wraps Google Play in-app billing through the GoogleIAB plugin. Initialize subscribes to the
 * plugin's static events and starts billing. Once billing is reported as supported, the inventory
 * is queried for every SKU in SkuMap, and the success handler caches purchases and SKU details for
 * the price and purchase lookups. The first successful query asks IabManager to consume leftover
 * products. Successful purchases and consumes are forwarded to IabManager and trigger another
 * query, so the caches are refreshed. Refresh retries initialization while no inventory is cached,
 * guarded by an in-progress flag.
 */
using System.Collections.Generic;
using Prime31;
using Titan.Managers;

namespace Titan.InAppPurchases
{
    public class IabHelperAndroid
    {
#        region fields
        /// <summary>
        /// Set by the billing-supported events; isInventoryAvailable is set by the query events.
        /// IsBillingAvailable needs both flags plus cached SKU data.
        /// </summary>
        private bool isBillingSupported;
        private bool isInventoryAvailable;

        private const string GOOGLE_PLAY_LICENCE_PUBLIC_KEY = "YOUR_GOOGLE_PLAY_LICENCE_PUBLIC_KEY";

        private const string DEVELOPER_PAYLOAD = "YOUR_DEVELOPER_PAYLOAD";

        private List<GooglePurchase> cachedPurchases;
        private List<GoogleSkuInfo> cachedSkus;

        /// <summary>
        /// Ensures the leftover-product pass runs after the first successful inventory query only,
        /// not after every later re-query.
        /// </summary>
        private bool triedToConsumeOnInit = false;

        /// <summary>
        /// Stops TryToInitializeBillingService from starting a second init. It is cleared by a
        /// query success, a query failure, or billing-not-supported.
        /// </summary>
        private bool isInitializeInProgress = false;
#        endregion

#        region Initialization
        /// <summary>
        /// Each call adds another subscription to every event, so calling this twice would make
        /// each handler run twice per event.
        /// </summary>
        public void Initialize()
        {
            GoogleIABManager.billingSupportedEvent += OnBillingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupportedEvent;
            GoogleIABManager.consumePurchaseFailedEvent += OnConsumePurchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += OnPurchaseFailedEvent;
            GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceededEvent;
            GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += OnPurchaseCompleteAwaitingVerificationEvent;
            GoogleIAB.init(GOOGLE_PLAY_LICENCE_PUBLIC_KEY);
        }
#        endregion

        /// <summary>
        /// Retries initialization only while no inventory is cached. A later query failure clears
        /// isInventoryAvailable, which re-enables the retry.
        /// </summary>
        public void Refresh()
        {
            if (!isInventoryAvailable)
            {
                TryToInitializeBillingService();
            }
        }

        public bool IsBillingAvailable()
        {
            return isBillingSupported && isInventoryAvailable && cachedSkus != null;
        }

        private void TryToInitializeBillingService()
        {
            if (!isInitializeInProgress)
            {
                isInitializeInProgress = true;
                GoogleIAB.init(GOOGLE_PLAY_LICENCE_PUBLIC_KEY);
            }
        }

        public void PurchaseProduct(string sku)
        {
            // Sends the fixed payload that OnPurchaseSucceededEvent compares against.
            GoogleIAB.purchaseProduct(sku, DEVELOPER_PAYLOAD);
        }

        public void ConsumeProduct(string sku)
        {
            GoogleIAB.consumeProduct(sku);
        }

        private void QueryInventory()
        {
            GoogleIAB.queryInventory(SkuMap.SkuMapArray);
        }

        /// <summary>
        /// Walks the cached purchases and ignores SKUs not listed in SkuMap. Consumables are sent
        /// to consume, and their result arrives in OnConsumePurchaseSucceededEvent. The two named
        /// bundle SKUs mark the player as paying, buy and equip pad scheme (1, 0) if it is still
        /// locked, and save the game. Other non-consumables are skipped. The SKU-to-content table
        /// is built first if it is missing.
        /// </summary>
        public void TryToConsumeUnconsumedProducts()
        {
            if (cachedPurchases != null)
            {
                if (IabManager.Instance.SkuToInAppPurchaseContent == null)
                {
                    IabManager.Instance.InitializeIapTypeValues();
                }

                for (int i = 0; i < cachedPurchases.Count; ++i)
                {
                    if (System.Array.IndexOf(SkuMap.SkuMapArray, cachedPurchases[i].productId) >= 0)
                    {
                        if (IabManager.Instance.SkuToInAppPurchaseContent[cachedPurchases[i].productId].isConsumable)
                        {
                            ConsumeProduct(cachedPurchases[i].productId);
                        }
                        else if (cachedPurchases[i].productId == "bundle_1_a" ||
                                 cachedPurchases[i].productId == "bundle_1_b")
                        {
                            Player player = PlayerManager.Instance.CurrentPlayer;
                            if (player != null)
                            {
                                player.IsPayingUser = true;

                                Titan.Match.PadColorScheme.PadColorSchemeStatus paddleStatus;
                                player.GetPadColorSchemeStatus(1, 0, out paddleStatus);
                                if (paddleStatus == Titan.Match.PadColorScheme.PadColorSchemeStatus.Locked)
                                {
                                    player.BuyPad(1, 0);
                                    player.EquipPadSkin();
                                }

                                GameManager.Instance.SaveGame();
                            }

                        }

                    }
                }
            }
        }

        /// <summary>
        /// Linear search of the cached SKU details; returns null for an unknown SKU. cachedSkus is
        /// filled only by a successful inventory query.
        /// </summary>
        public string GetProductPrice(string sku)
        {
            for (int i = 0; i < cachedSkus.Count; ++i)
            {
                if (cachedSkus[i].productId == sku)
                {
                    return cachedSkus[i].price;
                }
            }
            return null;
        }

        public float GetProductPriceValue(string sku)
        {
            for (int i = 0; i < cachedSkus.Count; ++i)
            {
                if (cachedSkus[i].productId == sku)
                {
                    // Converts micros to currency units, for example 990000 micros gives 0.99. An
                    // unknown SKU gives 0.
                    return cachedSkus[i].priceAmountMicros / 1000000f;
                }
            }
            return 0f;
        }

        private string GetProductCurrencyCode(string sku)
        {
            for (int i = 0; i < cachedSkus.Count; ++i)
            {
                if (cachedSkus[i].productId == sku)
                {
                    return cachedSkus[i].priceCurrencyCode;
                }
            }
            // "-" is returned when the SKU is not in the cached details.
            return "-";
        }

        /// <summary>
        /// The first cached purchase with a matching SKU decides the result: true only if its state
        /// is Purchased.
        /// </summary>
        public bool IsProductPurchased(string sku)
        {
            for (int i = 0; i < cachedPurchases.Count; ++i)
            {
                if (cachedPurchases[i].productId == sku)
                {
                    return cachedPurchases[i].purchaseState == GooglePurchase.GooglePurchaseState.Purchased;
                }
            }
            return false;
        }

#        region Events

        /// <summary>
        /// Queries the inventory right away. isInitializeInProgress stays set until that query
        /// reports back.
        /// </summary>
        private void OnBillingSupportedEvent()
        {
            isBillingSupported = true;
            QueryInventory();
        }

        private void OnBillingNotSupportedEvent(string error)
        {
            isInitializeInProgress = false;
            isBillingSupported = false;
            AnalyticsManager.Instance.Log_iap_failed("In App Billing not supported: " + error);
        }

        private void OnConsumePurchaseFailedEvent(string error)
        {
            AnalyticsManager.Instance.Log_iap_failed("OnConsumePurchaseFailedEvent: " + error);
        }

        private void OnConsumePurchaseSucceededEvent(GooglePurchase purchase)
        {
            // Looks up the content by the consumed SKU, then re-queries so the cached purchases
            // are refreshed.
            IabManager.Instance.OnIapConsumedSucceeded(IabManager.Instance.SkuToInAppPurchaseContent[purchase.productId]);

            QueryInventory();
        }

        private void OnPurchaseFailedEvent(string error, int errorCode)
        {
            AnalyticsManager.Instance.Log_iap_failed("OnPurchaseFailedEvent: " + error + " " + errorCode);

            // The failure dialog is queued on NativeCallbackManager instead of being opened here.
            NativeCallbackManager.Instance.AddMethod(GameManager.Instance.OpenTransactionFailedDialog);
        }

        private void OnPurchaseSucceededEvent(GooglePurchase purchase)
        {
            // A payload that differs from the constant flags the player as cheating. The purchase
            // is still passed to IabManager and logged with its price, currency code and the
            // player's max completed level.
            if (purchase.developerPayload != DEVELOPER_PAYLOAD)
            {
                PlayerManager.Instance.CurrentPlayer.IsCheating = true;
            }

            IabManager.Instance.OnIapSucceeded(purchase.productId, IabManager.Instance.SkuToInAppPurchaseContent[purchase.productId]);
            AnalyticsManager.Instance.Log_iap_succeeded(purchase.productId, GetProductPriceValue(purchase.productId),
                                                        GetProductCurrencyCode(purchase.productId),
                                                        PlayerManager.Instance.CurrentPlayer.MaxLevelCompleted);
            QueryInventory();
        }

        /// <summary>
        /// Replaces both caches wholesale with the query result and ends the in-progress state.
        /// </summary>
        private void OnQueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
        {
            isInitializeInProgress = false;
            cachedPurchases = purchases;
            cachedSkus = skus;
            isInventoryAvailable = true;

            if (!triedToConsumeOnInit)
            {
                IabManager.Instance.TryToConsumeUnconsumedProducts();
                triedToConsumeOnInit = true;
            }
        }

        private void OnQueryInventoryFailedEvent(string error)
        {
            // Marks the inventory unavailable so that Refresh retries. The old cached lists
            // remain, but IsBillingAvailable reports false.
            isInventoryAvailable = false;
            isInitializeInProgress = false;
            AnalyticsManager.Instance.Log_iap_failed("OnQueryInventoryFailedEvent: " + error);
        }

        private void OnPurchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
        {
        }
#        endregion
    }
}
