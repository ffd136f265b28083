/// <summary>
/// Free 50-coin entry with no SKU, described as "Watch video".
/// </summary>
public class UnityAdsShopItem : CoinsShopItem {
  public UnityAdsShopItem() : base(null, "0", null, 0, true, 50) { }

  public override string GetDescription() {
    return "Watch video";
  }
}
