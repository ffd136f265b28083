/// <summary>
/// Shop entry that grants a number of coins. The public constructor builds the SKU from that
/// number, so 5000 gives "coins_5000". The protected constructor lets subclasses pass their own
/// SKU, such as null.
/// </summary>
public class CoinsShopItem : ShopItem {
  public CoinsShopItem(string price, string currency, int discount, bool isFree, int numberOfCoins)
    : this(GetSku(numberOfCoins), price, currency, discount, isFree, numberOfCoins) { }

  protected CoinsShopItem(string sku, string price, string currency, int discount, bool isFree, int numberOfCoins)
    : base(sku, price, currency, discount, isFree) {
    this.NumberOfCoins = numberOfCoins;
  }

  public int NumberOfCoins { get; private set; }

  public override string GetDescription() {
    return string.Format(this.Price);
  }

  private static string GetSku(int numberOfCoins) {
    return string.Format("coins_{0}", numberOfCoins);
  }
}
