/// <summary>
/// Shop entry that grants diamonds, with its SKU built from the count, so 10 gives "diamonds_10".
/// Unlike the coin entry, NumberOfDiamonds has a public setter.
/// </summary>
public class DiamondsShopItem : ShopItem {
  public DiamondsShopItem(string price, string currency, int discount, bool isFree, int numberOfDiamonds)
  : base(GetSku(numberOfDiamonds), price, currency, discount, isFree) {
    this.NumberOfDiamonds = numberOfDiamonds;
  }

  public int NumberOfDiamonds { get; set; }

  public override string GetDescription() {
    return string.Format(this.Price);
  }

  private static string GetSku(int numberOfDiamonds) {
    return string.Format("diamonds_{0}", numberOfDiamonds);
  }
}
