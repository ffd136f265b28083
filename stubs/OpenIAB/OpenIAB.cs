// Stand-in for the OpenIAB in-app billing plug-in (OnePF), plain, not the real plug-in: billing is supported, the
// inventory has store details for every mapped sku and no purchases, and every purchase fails (unpaid) unless a test
// has called OpenIAB.PayNextPurchaseForTest(). Events are raised on the next engine frame.
using System;
using System.Collections.Generic;

namespace OnePF
{
    public enum OptionsVerifyMode { VERIFY_EVERYTHING }

    public enum SearchStrategy { INSTALLER_THEN_BEST_FIT }

    public class Options
    {
        public int checkInventoryTimeoutMs;
        public int discoveryTimeoutMs;
        public bool checkInventory;
        public OptionsVerifyMode verifyMode;
        public string[] prefferedStoreNames;
        public string[] availableStoreNames;
        public Dictionary<string, string> storeKeys;
        public SearchStrategy storeSearchStrategy;
    }

    public class OpenIAB_Android
    {
        public const string STORE_GOOGLE = "google";
    }

    public class Purchase
    {
        internal Purchase(string sku, string orderId, string appstoreName)
        {
            Sku = sku;
            OrderId = orderId;
            AppstoreName = appstoreName;
        }

        public string Sku { get; private set; }
        public string OrderId { get; private set; }
        public string AppstoreName { get; private set; }
    }

    public class SkuDetails
    {
        internal SkuDetails(string price, string currencyCode)
        {
            Price = price;
            CurrencyCode = currencyCode;
        }

        public string Price { get; private set; }
        public string CurrencyCode { get; private set; }
    }

    public class Inventory
    {
        private readonly Dictionary<string, SkuDetails> _details = new Dictionary<string, SkuDetails>();
        private readonly List<Purchase> _purchases;

        internal Inventory(IEnumerable<string> skus, IEnumerable<Purchase> purchases)
        {
            // Every sku gets the same fixed price and currency, while the real inventory holds the
            // details the store reports for each product.
            foreach (string sku in skus)
                _details[sku] = new SkuDetails("0.99", "USD");
            _purchases = new List<Purchase>(purchases);
        }

        internal int PurchaseCount { get { return _purchases.Count; } }

        public List<string> GetAllAvailableSkus() { return new List<string>(_details.Keys); }

        public bool HasPurchase(string sku) { return _purchases.Exists(p => p.Sku == sku); }

        public SkuDetails GetSkuDetails(string sku)
        {
            SkuDetails details;
            return sku != null && _details.TryGetValue(sku, out details) ? details : null;
        }
    }

    public class OpenIABEventManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<Purchase> purchaseSucceededEvent;
        public static event Action<int, string> purchaseFailedEvent;
        public static event Action<Inventory> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<Purchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        // billingNotSupportedEvent and queryInventoryFailedEvent are never raised: billing is supported, queries succeed.
        internal static void RaiseBillingSupported() { Later(() => { var h = billingSupportedEvent; if (h != null) h(); }); }
        internal static void RaisePurchaseSucceeded(Purchase p) { Later(() => { var h = purchaseSucceededEvent; if (h != null) h(p); }); }
        internal static void RaisePurchaseFailed(int code, string message) { Later(() => { var h = purchaseFailedEvent; if (h != null) h(code, message); }); }
        internal static void RaiseQueryInventorySucceeded(Inventory i) { Later(() => { var h = queryInventorySucceededEvent; if (h != null) h(i); }); }
        internal static void RaiseConsumeSucceeded(Purchase p) { Later(() => { var h = consumePurchaseSucceededEvent; if (h != null) h(p); }); }
        internal static void RaiseConsumeFailed(string error) { Later(() => { var h = consumePurchaseFailedEvent; if (h != null) h(error); }); }

        private static void Later(Action raise) { PluginCallbacks.NextFrame("billing", raise); }

        /// <summary>Drops every subscriber (used by OpenIAB.Reset between tests).</summary>
        internal static void ClearSubscribers()
        {
            billingSupportedEvent = null;
            billingNotSupportedEvent = null;
            purchaseSucceededEvent = null;
            purchaseFailedEvent = null;
            queryInventorySucceededEvent = null;
            queryInventoryFailedEvent = null;
            consumePurchaseSucceededEvent = null;
            consumePurchaseFailedEvent = null;
        }
    }

    public class OpenIAB
    {
        private static readonly List<string> _mappedSkus = new List<string>();
        private static readonly List<Purchase> _purchases = new List<Purchase>();
        private static bool _payNext;
        private static int _orderNumber;

        /// <summary>
        /// storeName and storeSku are ignored and the sku is only recorded once. OpenIAB maps the
        /// sku to that store's own product id.
        /// </summary>
        public static void mapSku(string sku, string storeName, string storeSku)
        {
            if (!_mappedSkus.Contains(sku))
                _mappedSkus.Add(sku);
        }

        /// <summary>
        /// options are ignored and billingSupportedEvent always follows. OpenIAB connects to a
        /// store chosen by these options and can report that billing is not supported.
        /// </summary>
        public static void init(Options options)
        {
            Console.WriteLine("[billing] init: billing supported (" + _mappedSkus.Count + " skus mapped)");
            OpenIABEventManager.RaiseBillingSupported();
        }

        public static void queryInventory()
        {
            queryInventory(new string[0]);
        }

        public static void queryInventory(string[] skus)
        {
            // Skus passed in get store details here even if no store sells them.
            var all = new List<string>(_mappedSkus);
            foreach (string sku in skus ?? new string[0])
                if (!all.Contains(sku))
                    all.Add(sku);
            var inventory = new Inventory(all, _purchases);
            Console.WriteLine("[billing] inventory: " + all.Count + " skus at 0.99 USD, " + inventory.PurchaseCount + " purchases");
            OpenIABEventManager.RaiseQueryInventorySucceeded(inventory);
        }

        /// <summary>
        /// developerPayload is ignored and is not kept with the purchase. OpenIAB passes it to the
        /// store and returns it with the purchase.
        /// </summary>
        public static void purchaseProduct(string sku, string developerPayload = "")
        {
            if (!_payNext)
            {
                Console.WriteLine("[billing] purchase " + sku + " failed: not paid");
                OpenIABEventManager.RaisePurchaseFailed(1, "Purchase not paid (billing stand-in)");
                return;
            }
            _payNext = false;
            var purchase = new Purchase(sku, "TEST-ORDER-" + (++_orderNumber), OpenIAB_Android.STORE_GOOGLE);
            _purchases.Add(purchase);
            Console.WriteLine("[billing] purchase " + sku + " paid by test, order " + purchase.OrderId);
            OpenIABEventManager.RaisePurchaseSucceeded(purchase);
        }

        public static void consumeProduct(Purchase purchase)
        {
            if (purchase == null || !_purchases.Remove(purchase))
            {
                Console.WriteLine("[billing] consume failed: not owned");
                OpenIABEventManager.RaiseConsumeFailed("Item not owned");
                return;
            }
            Console.WriteLine("[billing] consumed " + purchase.Sku + ", order " + purchase.OrderId);
            OpenIABEventManager.RaiseConsumeSucceeded(purchase);
        }

        /// <summary>Test hook, the only way to pay: the next purchaseProduct succeeds.</summary>
        public static void PayNextPurchaseForTest()
        {
            _payNext = true;
        }

        /// <summary>Test hook: no mapped skus, no purchases, not paying, no pending events, no subscribers.</summary>
        public static void Reset()
        {
            _mappedSkus.Clear();
            _purchases.Clear();
            _payNext = false;
            _orderNumber = 0;
            PluginCallbacks.Clear("billing");
            OpenIABEventManager.ClearSubscribers();
        }
    }
}
