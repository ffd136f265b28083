/*
 * Wraps the OpenIAB plugin to sell one permanent remove-ads product and six consumable coin and
 * diamond packs on the Google store. Initialize maps the SKUs, subscribes to the plugin's static
 * events and starts init; the billing-supported callback sets the ready flag and queries
 * inventory, whose result stores the Inventory and sets the ads-removed option. Purchases and
 * consumes come back through the same callbacks, which raise this class's events. Buy calls do
 * nothing until billing has been reported supported.
 */
using System;
using OnePF;

public class ShopManager {

    /// <summary>
    /// Kept as a non-consumable product, so later inventory queries still report it as owned.
    /// </summary>
    public const String RemoveAdsSku = "remove_ads";
    
    readonly String _publicKey;
    /// <summary>
    /// Set only by the billing callbacks, not by Initialize itself, so it stays false until OpenIAB
    /// answers.
    /// </summary>
    Boolean _isInitialized;

    readonly GameOptionsManager _options;
    Inventory _inventory;

    private String _currentSku;

    public ShopManager(GameOptionsManager options)
    {
        _options = options;
        _publicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

        _currentSku = null;
    }

    #region events

    private event EventHandler BillingSupported;
    private event EventHandler BillingNotSupported;
    public event EventHandler<EventArgs<Inventory>> QueryInventorySucceeded;
    public event EventHandler<EventArgs<String>> QueryInventoryFailed;
    public event EventHandler<EventArgs<Purchase>> RemoveAdsPurchaseSucceeded;
    public event EventHandler<EventArgs<Purchase>> ItemPurchaseSucceeded;
    public event EventHandler<EventArgs<Purchase>> ItemComsumedSucceeded;

    #endregion

    public Inventory Inventory
    {
        get { return _inventory; }
    }

    /// <summary>
    /// Maps each SKU to an identical store SKU on Google; the list must match the one in
    /// QueryInventory.
    /// </summary>
    private void MapSku()
    {
        OpenIAB.mapSku(RemoveAdsSku, OpenIAB_Android.STORE_GOOGLE, RemoveAdsSku);
        OpenIAB.mapSku("coins_1000",   OpenIAB_Android.STORE_GOOGLE, "coins_1000");
        OpenIAB.mapSku("coins_5000",   OpenIAB_Android.STORE_GOOGLE, "coins_5000");
        OpenIAB.mapSku("coins_10000",  OpenIAB_Android.STORE_GOOGLE, "coins_10000");
        OpenIAB.mapSku("diamonds_1",   OpenIAB_Android.STORE_GOOGLE, "diamonds_1");
        OpenIAB.mapSku("diamonds_5",   OpenIAB_Android.STORE_GOOGLE, "diamonds_5");
        OpenIAB.mapSku("diamonds_10",  OpenIAB_Android.STORE_GOOGLE, "diamonds_10");
    }
    /// <summary>
    /// Subscribes to static plugin events, so the handlers keep this instance reachable and stay
    /// attached until UnhandleEvents removes them.
    /// </summary>
    private void HandleEvents()
    {
        OpenIABEventManager.billingSupportedEvent += OpenIABEventManager_billingSupportedEvent;
        OpenIABEventManager.billingNotSupportedEvent += OpenIABEventManager_billingNotSupportedEvent;
        OpenIABEventManager.purchaseSucceededEvent += OpenIABEventManager_purchaseSucceededEvent;
        OpenIABEventManager.purchaseFailedEvent += OpenIABEventManager_purchaseFailedEvent;
        OpenIABEventManager.queryInventorySucceededEvent += OpenIABEventManager_queryInventorySucceededEvent;
        OpenIABEventManager.queryInventoryFailedEvent += OpenIABEventManager_queryInventoryFailedEvent;
        OpenIABEventManager.consumePurchaseSucceededEvent += OpenIABEventManager_consumePurchaseSucceededEvent;
        OpenIABEventManager.consumePurchaseFailedEvent += OpenIABEventManager_consumePurchaseFailedEvent;
    }
    private void UnhandleEvents()
    {
        OpenIABEventManager.billingSupportedEvent -= OpenIABEventManager_billingSupportedEvent;
        OpenIABEventManager.billingNotSupportedEvent -= OpenIABEventManager_billingNotSupportedEvent;
        OpenIABEventManager.purchaseSucceededEvent -= OpenIABEventManager_purchaseSucceededEvent;
        OpenIABEventManager.purchaseFailedEvent -= OpenIABEventManager_purchaseFailedEvent;
        OpenIABEventManager.queryInventorySucceededEvent -= OpenIABEventManager_queryInventorySucceededEvent;
        OpenIABEventManager.queryInventoryFailedEvent -= OpenIABEventManager_queryInventoryFailedEvent;
        OpenIABEventManager.consumePurchaseSucceededEvent -= OpenIABEventManager_consumePurchaseSucceededEvent;
        OpenIABEventManager.consumePurchaseFailedEvent -= OpenIABEventManager_consumePurchaseFailedEvent;
    }

    public void Initialize()
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Social, "Shop.Initialize()");

        // The guard skips setup only once billing has been reported supported; after a
        // not-supported answer, a new call maps and subscribes again.
        if (!_isInitialized)
        {
            MapSku();
            HandleEvents();

            var options = new Options();
            // Timeouts are in milliseconds: 20 s for the inventory check and 10 s for store
            // discovery.
            options.checkInventoryTimeoutMs = 20000;
            options.discoveryTimeoutMs = 10000;
            options.checkInventory = false;
            options.verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;
            // Only the Google store is allowed, and its public key is passed in storeKeys for
            // purchase verification.
            options.prefferedStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE };
            options.availableStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE };
            options.storeKeys = new System.Collections.Generic.Dictionary<string, string> { { OpenIAB_Android.STORE_GOOGLE, _publicKey } };
            options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
            OpenIAB.init(options);
        }
    }

    public void BuyRemoveAds()
    {
        if (_isInitialized)
        {
            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Social, "Shop.BuyRemoveAds()");
            OpenIAB.purchaseProduct(RemoveAdsSku);
        }
    }
    /// <summary>
    /// The SKU is passed through unchecked; success or failure arrives later through the plugin's
    /// purchase events.
    /// </summary>
    public void BuyItem(String sku)
    {
        if (_isInitialized)
        {
            OpenIAB.purchaseProduct(sku);
        }
    }
    private void QueryInventory()
    {
        if (_isInitialized)
        {
            // Same seven SKUs as MapSku; a new product must be added to both.
            var skus = new[]
            {
                RemoveAdsSku,
                "coins_1000",
                "coins_5000",
                "coins_10000",
                "diamonds_1",
                "diamonds_5",
                "diamonds_10"
            };
            OpenIAB.queryInventory(skus);
        }
    }

    void OpenIABEventManager_billingNotSupportedEvent(String error)
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Social, String.Format("Shop.OpenIABEventManager_billingNotSupportedEvent({0})", error));

        // Clears readiness so that later Buy calls are ignored.
        _isInitialized = false;

        EventHandler eventHandler = BillingNotSupported;
        if (eventHandler != null)
        {
            eventHandler(this, new EventArgs());
        }
    }
    void OpenIABEventManager_billingSupportedEvent()
    {
        _isInitialized = true;

        EventHandler eventHandler = BillingSupported;
        if (eventHandler != null)
        {
            eventHandler(this, new EventArgs());
        }

        // The inventory query starts only after readiness is set, since QueryInventory checks that
        // flag.
        QueryInventory();
    }
    void OpenIABEventManager_purchaseFailedEvent(Int32 errorCode, String errorMessage)
    {
        
    }
    void OpenIABEventManager_purchaseSucceededEvent(Purchase obj)
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Social, "Shop.OpenIABEventManager_purchaseSucceededEvent()");

        if (obj != null)
        {
            // Remove-ads is kept unconsumed, so it stays owned; every other SKU is consumed after
            // ItemPurchaseSucceeded is raised, so listeners see the purchase first and the pack
            // can be bought again.
            if (obj.Sku == RemoveAdsSku)
            {
                _options.IsAdsRemoved = true;

                EventHandler<EventArgs<Purchase>> eventHandler = RemoveAdsPurchaseSucceeded;
                if (eventHandler != null)
                {
                    eventHandler(this, new EventArgs<Purchase>(obj));
                }
            }
            else
            {
                EventHandler<EventArgs<Purchase>> eventHandler = ItemPurchaseSucceeded;
                if (eventHandler != null)
                {
                    eventHandler(this, new EventArgs<Purchase>(obj));
                }

                OpenIAB.consumeProduct(obj);
            }
        }
    }
    void OpenIABEventManager_queryInventorySucceededEvent(Inventory inventory)
    {
        // A null inventory is still stored and passed on to listeners, but the ads option is then
        // left unchanged.
        _inventory = inventory;
        if (_inventory != null)
        {
            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Social, "OpenIAB Inventory: " + _inventory.GetAllAvailableSkus().Count);

            // Overwrites the option both ways, so an inventory without the remove-ads purchase
            // sets it back to false.
            _options.IsAdsRemoved = _inventory.HasPurchase(RemoveAdsSku);
        }

        EventHandler<EventArgs<Inventory>> eventHandler = QueryInventorySucceeded;
        if (eventHandler != null)
        {
            eventHandler(this, new EventArgs<Inventory>(inventory));
        }
    }
    void OpenIABEventManager_queryInventoryFailedEvent(String error)
    {
        EventHandler<EventArgs<String>> eventHandler = QueryInventoryFailed;
        if (eventHandler != null)
        {
            eventHandler(this, new EventArgs<String>(error));
        }
    }
    void OpenIABEventManager_consumePurchaseFailedEvent(String obj)
    {
        
    }
    void OpenIABEventManager_consumePurchaseSucceededEvent(Purchase obj)
    {
        // Re-reads the whole inventory without a SKU list; the answer goes through the
        // inventory-succeeded handler and refreshes Inventory and the ads option.
        OpenIAB.queryInventory();

        EventHandler<EventArgs<Purchase>> eventHandler = ItemComsumedSucceeded;
        if (eventHandler != null)
        {
            eventHandler(this, new EventArgs<Purchase>(obj));
        }
    }
}
