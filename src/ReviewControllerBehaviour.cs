/// <summary>
/// Review prompt screen. Rating sets IsAppRated, adds one diamond and opens the rating link. Every
/// way of closing, Escape included, resets the games-since-request counter through the Hide
/// override.
/// </summary>
public class ReviewControllerBehaviour : MenuControllerBehaviour {
  public override string MenuName {
    get { return "Review"; }
  }
  
  public void RateAppClick() {
    this.Game.Options.IsAppRated = true;
    this.Game.Wallet.AddDiamonds(1);
    this.Game.Link.RateApp();
    this.Hide();
  }

  public void NeverClick() {
    this.Game.Options.WasNeverClicked = true;
    this.Hide();
  }

  public void LaterClick() {
    this.Hide();
  }

  public override void Hide() {
    this.Game.Options.NumberOfGamesPlayedFromLastReviewRequest = 0;
    base.Hide();
  }
}
