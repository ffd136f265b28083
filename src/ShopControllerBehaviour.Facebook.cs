public partial class ShopControllerBehaviour
{
  /// <summary>
  /// Hands sharing to Game.Link with no check or result handling of its own.
  /// </summary>
  private void LikeOnFacebook() {
    this.Game.Link.ShareAppOnFacebook();
  }
}
