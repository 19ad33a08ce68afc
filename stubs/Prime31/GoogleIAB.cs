// Stand-in for Prime31's Google Play in-app billing plugin (namespace Prime31) as
// InAppPurchasesManagerAndroid uses it: GoogleIAB.init / purchaseProduct / consumeProduct, the
// GoogleIABManager events, and GooglePurchase. This device has no payment account: init reports
// billing supported, but every purchase fails ("billing unavailable", response 3) unless a test
// has armed that one product with GoogleIAB.SimulateSuccessForTest, which makes its next purchase
// succeed with a purchase marked as a test purchase (unsigned). A bought product is owned until
// consumed. Answers arrive on a later frame, as the plugin's do.
using System;
using System.Collections.Generic;
using LocalServices;
using UnityEngine;

namespace Prime31
{
    public class GooglePurchase
    {
        public string productId;
        public string purchaseToken;
        public string signature;
        public string originalJson;
    }

    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        /// <summary>The error text and the billing response code (1 cancelled, 3 unavailable, 7 already owned).</summary>
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void BillingSupported(bool supported, string error)
        {
            if (supported) { if (billingSupportedEvent != null) billingSupportedEvent(); }
            else if (billingNotSupportedEvent != null) billingNotSupportedEvent(error);
        }

        internal static void PurchaseSucceeded(GooglePurchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
        internal static void PurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
        internal static void ConsumeSucceeded(GooglePurchase p) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }
        internal static void ConsumeFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
    }

    public static class GoogleIAB
    {
        static bool initialized;
        static readonly HashSet<string> armedForTest = new HashSet<string>();
        static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();

        /// <summary>For tests only: the next purchase of this product succeeds.</summary>
        public static void SimulateSuccessForTest(string productId)
        {
            armedForTest.Add(productId);
        }

        public static void init(string publicKey)
        {
            ServicePump.Post(() =>
            {
                initialized = !string.IsNullOrEmpty(publicKey);
                GoogleIABManager.BillingSupported(initialized, "Billing service needs the app's public key");
            });
        }

        public static void purchaseProduct(string productId, string developerPayload = "")
        {
            ServicePump.Post(() =>
            {
                Debug.Log("Google Play billing: purchase " + productId);
                if (!initialized) GoogleIABManager.PurchaseFailed("Billing not initialized", 3);
                else if (owned.ContainsKey(productId)) GoogleIABManager.PurchaseFailed("Item already owned: " + productId, 7);
                else if (!armedForTest.Remove(productId)) GoogleIABManager.PurchaseFailed("Billing unavailable: no payment account on this device", 3);
                else
                {
                    GooglePurchase purchase = new GooglePurchase
                    {
                        productId = productId,
                        purchaseToken = "test-" + Guid.NewGuid().ToString("N"), signature = "",
                    };
                    purchase.originalJson = MiniJSON.jsonEncode(new Dictionary<string, object>
                    {
                        { "productId", productId },
                        { "purchaseState", 0 }, { "developerPayload", developerPayload ?? "" }, { "purchaseToken", purchase.purchaseToken },
                    });
                    owned[productId] = purchase;
                    GoogleIABManager.PurchaseSucceeded(purchase);
                }
            });
        }

        public static void consumeProduct(string productId)
        {
            ServicePump.Post(() =>
            {
                GooglePurchase purchase;
                if (owned.TryGetValue(productId, out purchase))
                {
                    owned.Remove(productId);
                    GoogleIABManager.ConsumeSucceeded(purchase);
                }
                else GoogleIABManager.ConsumeFailed("Item not owned: " + productId);
            });
        }
    }
}
