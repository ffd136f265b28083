/*
 * Shop screen that shows four of seven shop entries at a time through four item views; the up and
 * down buttons move the window by one. Initialize registers the menu and subscribes to wallet,
 * inventory and consume events and to each view's buy click. It then builds the item list, applies
 * any market prices already known and shows indexes 0 to 3. A buy click plays a rewarded video,
 * calls LikeOnFacebook, or asks the store to buy the SKU. Coins or diamonds are credited only when
 * the store reports the purchase as consumed.
 */
using OnePF;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public partial class ShopControllerBehaviour : MenuControllerBehaviour {
  #region Constants
  /// <summary>
  /// Coins added after a video ad is watched to the end.
  /// </summary>
  private const int AmmountOfCoinsForWatchingUnityAds = 50;
  #endregion

  #region Editor variables
  public Button upButton;
  public Button downButton;
  public ShopItemBehaviour item1;
  public ShopItemBehaviour item2;
  public ShopItemBehaviour item3;
  public ShopItemBehaviour item4;
  #endregion

  #region Private variables
  private List<ShopItem> _shopItems;
  /// <summary>
  /// Bounds of the visible window; every call keeps the last index three above the first.
  /// </summary>
  private int _firstVisibleShopItemIndex;
  private int _lastVisibleShopItemIndex;
  #endregion

  public override string MenuName {
    get { return "Shop"; }
  }

  #region Public methods
  public void UpClick() {
    InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.ShopFebruary08, "UpClick " + this._firstVisibleShopItemIndex + ", " + this._lastVisibleShopItemIndex);

    // The up button is shown only while the first index is above 0, which keeps this shift from
    // going below 0.
    this.RefreshVisibleList(this._firstVisibleShopItemIndex - 1, this._lastVisibleShopItemIndex - 1);
  }
  
  public void DownClick() {
    InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.ShopFebruary08, "DownClick " + this._firstVisibleShopItemIndex + ", " + this._lastVisibleShopItemIndex);

    this.RefreshVisibleList(this._firstVisibleShopItemIndex + 1, this._lastVisibleShopItemIndex + 1);
  }
  #endregion

  #region Protected methods
  protected override void Initialize() {
    InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.ShopFebruary08, "ShopControllerBehaviour.Initialize");
    base.Initialize();
    this.Game.Wallet.WalletChanged += Wallet_WalletChanged;
    this.Game.Shop.QueryInventorySucceeded += Shop_QueryInventorySucceeded;
    this.Game.Shop.ItemComsumedSucceeded += Shop_ItemComsumedSucceeded;
    this.item1.BuyClicked += Item_BuyClicked;
    this.item2.BuyClicked += Item_BuyClicked;
    this.item3.BuyClicked += Item_BuyClicked;
    this.item4.BuyClicked += Item_BuyClicked;

    this._shopItems = this.LoadShopItems();
    this.UpdatePriceAndCurrencyShopItems(this.Game.Shop.Inventory);
    // With seven items the window runs from 0–3 to 3–6. Three down clicks reach 3–6, where the
    // down button hides because the last index equals Count - 1.
    this.RefreshVisibleList(0, 3);
  }
  #endregion

  #region Private methods
  private void ShowUnityAds() {
    // The not-loaded handler unsubscribes itself when it fires; a copy left by a shown video is
    // removed before each show attaches it again.
    this.Game.Advertisement.UnityAdsIsNotLoaded -= Advertisement_UnityAdsIsNotLoaded;
    this.Game.Advertisement.UnityAdsIsNotLoaded += Advertisement_UnityAdsIsNotLoaded;
    this.Game.Advertisement.ShowUnityAds(null, this.AfterShowUnityAds);
  }

  private List<ShopItem> LoadShopItems() {
    this._shopItems = new List<ShopItem> {
      new UnityAdsShopItem(),
      new CoinsShopItem("0,99"   ,"USD", 0, false, 1 * 1000),
      new CoinsShopItem("2,99"   ,"USD", 40, false, 5 * 1000),
      new CoinsShopItem("4,99"   ,"USD", 50, false, 10 * 1000),
      new DiamondsShopItem("2,99","USD", 0, false, 1),
      new DiamondsShopItem("14,99","USD", 0, false, 5),
      new DiamondsShopItem("29,99","USD", 0, false, 10)
    };
    return this._shopItems;
  }
  
  private void RefreshVisibleList(int firstVisibleShopItemIndex, int lastVisibleShopItemIndex) {
    InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.ShopFebruary08, "RefreshVisibleList " + firstVisibleShopItemIndex + ", " + lastVisibleShopItemIndex);

    this._firstVisibleShopItemIndex = firstVisibleShopItemIndex;
    this._lastVisibleShopItemIndex = lastVisibleShopItemIndex;
    // All four views read from the first index, so the list needs at least first + 4 entries.
    this.item1.SetItem(_shopItems[this._firstVisibleShopItemIndex]);
    this.item2.SetItem(_shopItems[this._firstVisibleShopItemIndex + 1]);
    this.item3.SetItem(_shopItems[this._firstVisibleShopItemIndex + 2]);
    this.item4.SetItem(_shopItems[this._firstVisibleShopItemIndex + 3]);
    this.upButton.gameObject.SetActive(firstVisibleShopItemIndex > 0);
    this.downButton.gameObject.SetActive(lastVisibleShopItemIndex < this._shopItems.Count - 1);
  }

  private void AfterShowUnityAds(ShowResult result) {
    // Only a finished view pays out; skipped or failed views add nothing.
    if (result == ShowResult.Finished) {
      this.Game.Wallet.AddCoins(AmmountOfCoinsForWatchingUnityAds);
    }
  }

  private void Wallet_WalletChanged(object sender, GameWalletEventArgs e) {
  }

  private void Shop_ItemComsumedSucceeded(object sender, EventArgs<Purchase> e) {
    // Entries are matched by SKU; unknown SKUs are ignored.
    var shopItem = this._shopItems.FirstOrDefault(o => o.Sku == e.Data.Sku);
    if (shopItem != null) {
      if (shopItem is CoinsShopItem) {
        var coinsShopItem = shopItem as CoinsShopItem;
        this.Game.Wallet.AddCoins(coinsShopItem.NumberOfCoins);
      } else if (shopItem is DiamondsShopItem) {
        var diamondsShopItem = shopItem as DiamondsShopItem;
        this.Game.Wallet.AddDiamonds(diamondsShopItem.NumberOfDiamonds);
      }

      this.GoogleAnalytics.LogTransaction(new TransactionHitBuilder()
        .SetTransactionID(e.Data.OrderId)
        .SetAffiliation(e.Data.AppstoreName));

      var item = new ItemHitBuilder()
        .SetTransactionID(e.Data.OrderId)
        .SetName(shopItem.Sku)
        .SetSKU(shopItem.Sku);
      
      // Price is text such as "2,99". Parsing uses the current culture, and if it fails the item
      // is logged without price and currency.
      double price;
      if (double.TryParse(shopItem.Price, out price)) {
        item.SetPrice(price)
          .SetCurrencyCode(shopItem.Currency);
      }

      this.GoogleAnalytics.LogItem(item);
    }
  }

  private void Shop_QueryInventorySucceeded(object sender, EventArgs<Inventory> e) {
    InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.ShopFebruary08, "ShopControllerBehaviour.Shop_QueryInventorySucceeded");
    this.UpdatePriceAndCurrencyShopItems(e.Data);
    // Redraws the same window so the views pick up the new prices.
    this.RefreshVisibleList(this._firstVisibleShopItemIndex, this._lastVisibleShopItemIndex);
  }

  private void UpdatePriceAndCurrencyShopItems(Inventory inventory) {
    // A null inventory keeps the built-in prices. Entries with no SKU, or with no details in the
    // inventory, keep theirs too.
    if (inventory != null) {
      foreach (var shopItem in this._shopItems) {
        if (shopItem.Sku != null) {
          var skuDetails = inventory.GetSkuDetails(shopItem.Sku);
          if (skuDetails != null) {
          shopItem.UpdatePriceAndCurrencyFromMarket(skuDetails.Price, skuDetails.CurrencyCode);
          }
        }
      }
    }
  }

  private void Item_BuyClicked(object sender, ShopItemEventArgs e) {
    // Order matters: the video and like entries are CoinsShopItem subclasses, so testing them
    // first keeps their null SKU away from the store purchase.
    if (e.ShopItem is UnityAdsShopItem) {
      this.ShowUnityAds();
    } else if (e.ShopItem is FacebookLikeShopItem) {
      this.LikeOnFacebook();
    } else if (e.ShopItem is CoinsShopItem || e.ShopItem is DiamondsShopItem) {
      this.Game.Shop.BuyItem(e.ShopItem.Sku);
    }
  }

  private void Advertisement_UnityAdsIsNotLoaded(object sender, EventArgs e) {
    // Removes itself, so the message appears once per show attempt.
    this.Game.Advertisement.UnityAdsIsNotLoaded -= Advertisement_UnityAdsIsNotLoaded;
    this.Game.Menu.ShowCancelLoadingMenu(this, "Video Ads", "We don't have actually video for you. Try again later");
  }
  #endregion
}
