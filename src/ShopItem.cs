/// <summary>
/// Base of all shop entries. It holds the SKU, a price kept as text, the currency, a discount and a
/// free flag, all set once in the constructor. Only price and currency can change later, when
/// market data overwrites them.
/// </summary>
public abstract class ShopItem {
  protected ShopItem(string sku, string price, string currency, int discount, bool isFree) {
    this.Sku = sku;
    this.Price = price;
    this.Currency = currency;
    this.Discount = discount;
    this.IsFree = isFree;
  }

  public string Sku {
    get;
    private set;
  }

  public string Price {
    get;
    private set;
  }

  public string Currency {
    get;
    private set;
  }

  public int Discount {
    get;
    private set;
  }

  public bool IsFree {
    get;
    private set;
  }

  public void UpdatePriceAndCurrencyFromMarket(string price, string currency) {
    this.Price = price;
    this.Currency = currency;
  }

  public abstract string GetDescription();
}
