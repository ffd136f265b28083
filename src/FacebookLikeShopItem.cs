/// <summary>
/// Free 100-coin entry with no SKU, described as "Like us".
/// </summary>
public class FacebookLikeShopItem : CoinsShopItem {
  public FacebookLikeShopItem() : base(null, "0", null, 0, true, 100) { }

  public override string GetDescription() {
    return "Like us";
  }
}
