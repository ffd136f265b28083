/*
 * Match results screen. ShowResultAndFillRecordsCoinsAndAchievement shows the screen with no
 * parent, then fills in the match stats, compares them with the profile's stored records and pays
 * out coins, in that order. Home, Restart and Options clicks are logged to analytics and passed on
 * as events. Home sends a null Parent; the other two send this screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ResultControllerBehaviour : MenuControllerBehaviour {
  #region Editor variables
  public Text scoreText;
  public Text gameTimeText;
  public Text longestActionText;
  public Text noOfHitsText;
  public Text superSpinText;
  public Text numberOfEarnedCoins;
  public Image newRecordScore;
  public Image newRecordGameTime;
  public Image newRecordLongestAction;
  public Image newRecordNoOfHits;
  public Image newRecordSuperSpin;
  public Image leftWinnerImage;
  public Image rightWinnerImage;
  public Button restartButton;
  #endregion

  #region Events
  public event EventHandler<MenuEventArgs> HomeClicked;
  public event EventHandler<MenuEventArgs> RestartClicked;
  public event EventHandler<MenuEventArgs> OptionsClicked;
  #endregion

  #region MenuName
  public override string MenuName {
    get { return "Result"; }
  }
  #endregion

  #region Public methods
  public void HomeClick() {
    this.GoogleAnalytics.LogEvent(new EventHitBuilder()
      .SetEventCategory(this.MenuName)
      .SetEventAction("Home Click"));

    if (this.HomeClicked != null)
      this.HomeClicked(this, new MenuEventArgs { Parent = null });
  }

  public void RestartClick() {
    this.GoogleAnalytics.LogEvent(new EventHitBuilder()
      .SetEventCategory(this.MenuName)
      .SetEventAction("Restart Click"));

    if (this.RestartClicked != null)
      this.RestartClicked(this, new MenuEventArgs { Parent = this });
  }
  
  public void OptionsClick() {
    this.GoogleAnalytics.LogEvent(new EventHitBuilder()
      .SetEventCategory(this.MenuName)
      .SetEventAction("Options Click"));

    if (this.OptionsClicked != null)
      this.OptionsClicked(this, new MenuEventArgs { Parent = this });
  }
  
  public void ShowResultAndFillRecordsCoinsAndAchievement(MatchEndedEventArgs e) {
    // Showing first raises Showed and logs the screen before any text is filled in.
    this.ShowWithParent(null);
    this.FillResult(e);
    this.FillRecords(e);
    this.EarnCoins(e);
  }
  #endregion

  #region Private methods
  private void FillResult(MatchEndedEventArgs e) {
    // Restart is hidden for network games.
    this.restartButton.gameObject.SetActive(!e.IsNetworkGame);
    this.scoreText.text = string.Format("{0}:{1}", e.PlayerLeft.Score, e.PlayerRight.Score);
    this.gameTimeText.text = string.Format("{0}s", e.MatchTime);
    this.longestActionText.text = string.Format("{0}s", e.LongestActionTime);
    this.noOfHitsText.text = string.Format("{0}", e.BothPudsHitCount);
    this.superSpinText.text = string.Format("{0}", e.SuperSpinCount);
  }

  private void FillRecords(MatchEndedEventArgs e) {
    // A draw marks the left player as the winner.
    if (e.PlayerRight.Score > e.PlayerLeft.Score) {
      this.leftWinnerImage.gameObject.SetActive(false);
      this.rightWinnerImage.gameObject.SetActive(true);
    } else {
      this.leftWinnerImage.gameObject.SetActive(true);
      this.rightWinnerImage.gameObject.SetActive(false);
    }

    // A record is beaten only by a strictly higher value. The new value is stored in the profile
    // at once and its badge is shown; otherwise the badge is hidden.
    if (e.BothPudsHitCount > this.Game.Profile.NoOfHitsRecord) {
      this.Game.Profile.NoOfHitsRecord = e.BothPudsHitCount;
      this.newRecordNoOfHits.gameObject.SetActive(true);
    } else {
      this.newRecordNoOfHits.gameObject.SetActive(false);
    }

    if (e.LongestActionTime > this.Game.Profile.LongestActionRecord) {
      this.Game.Profile.LongestActionRecord = e.LongestActionTime;
      this.newRecordLongestAction.gameObject.SetActive(true);
    } else {
      this.newRecordLongestAction.gameObject.SetActive(false);
    }

    if (e.MatchTime > this.Game.Profile.GameTimeRecord) {
      this.Game.Profile.GameTimeRecord = e.MatchTime;
      this.newRecordGameTime.gameObject.SetActive(true);
    } else {
      this.newRecordGameTime.gameObject.SetActive(false);
    }

    if (e.SuperSpinCount > this.Game.Profile.SuperSpinRecord) {
      this.Game.Profile.SuperSpinRecord = e.SuperSpinCount;
      this.newRecordSuperSpin.gameObject.SetActive(true);
    } else {
      this.newRecordSuperSpin.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Base coins depend on the game type: 30 for network, 10 against the computer, 20 otherwise. A
  /// right-side win adds the score margin plus a bonus: 50 in network games, or 20/30/40 by
  /// difficulty against the computer. For example, a network 5:3 right win gives 30 + 2 + 50 = 82,
  /// and a hard computer 7:2 right win gives 10 + 5 + 40 = 55. A draw earns only the base.
  /// </summary>
  private void EarnCoins(MatchEndedEventArgs e) {
    var earnedCoins = 0;
    if (e.IsNetworkGame) {
      earnedCoins += 30;

      if (e.PlayerRight.Score > e.PlayerLeft.Score) {
        earnedCoins += e.PlayerRight.Score - e.PlayerLeft.Score;
        earnedCoins += 50;
      }
    } else if (e.IsLocalGameWithComputer) {
      earnedCoins += 10;

      if (e.PlayerRight.Score > e.PlayerLeft.Score) {
        earnedCoins += e.PlayerRight.Score - e.PlayerLeft.Score;

        // A difficulty other than Easy, Medium or Hard adds no bonus.
        switch (Game.Options.DifficultyAsDifficultyLevel) {
          case DifficultyLevel.Easy:
            earnedCoins += 20;
            break;
          case DifficultyLevel.Medium:
            earnedCoins += 30;
            break;
          case DifficultyLevel.Hard:
            earnedCoins += 40;
            break;
        }
      }
    } else {
      earnedCoins += 20;
    }

    this.Game.Wallet.AddCoins(earnedCoins);

    this.numberOfEarnedCoins.text = earnedCoins.ToString();
  }
  #endregion
}
