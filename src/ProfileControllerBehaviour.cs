/*
 * Profile screen for browsing and buying powerups. Initialize takes the game's powerup list and
 * selects the one matching the saved type and level, or the first one, and keeps the wallet
 * display current through WalletChanged. SetSelectedPowerup drives the stat pointers, the sprite
 * and the price box, and Previous and Next cycle through the list. Each time the screen is shown
 * it remembers the current choice; when it is hidden, an unbought selection is swapped back to
 * that choice. OK buys the selection if needed, saves it as the chosen powerup, logs it and raises
 * OkClicked.
 */
using OnePF;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ProfileControllerBehaviour : MenuControllerBehaviour {
  #region Editor variables
  public Text priceCoins;
  public Text priceDiamonds;
  public Text walletCoins;
  public Text walletDiamonds;
  public GameObject priceBox;
  public GameObject itsYoursBox;
  public Image avivableImage;
  public Button okButton;
  public PointerValueBehaviour speedPointerValueBehaviour;
  public PointerValueBehaviour spinPointerValueBehaviour;
  public PointerValueBehaviour sizePointerValueBehaviour;
  public Image selectedPud;
  public Sprite[] puds;
  #endregion

  #region Private variables
  private List<Powerup> _powerups;
  /// <summary>
  /// Powerup on display now; it may be one the player does not own yet.
  /// </summary>
  private Powerup _selectedPowerup;
  /// <summary>
  /// Selection recorded when the screen was last shown, restored on hide if the current one is not
  /// bought.
  /// </summary>
  private Powerup _lastCorectlySelectedPowerup;
  #endregion

  #region Events
  public event EventHandler<SelectPowerupEventArgs> OkClicked;
  public event EventHandler<EventArgs> BuyMoreCoinsClicked;
  #endregion

  #region MenuName
  public override string MenuName {
    get { return "Profile"; }
  }
  #endregion

  #region Public methods
  public void RefreshWallet(int coins, int diamonds) {
    this.walletCoins.text = coins.ToString();
    this.walletDiamonds.text = diamonds.ToString();
  }
  
  public void SetSelectedPowerup(Powerup powerup) {
    this._selectedPowerup = powerup;
    this.speedPointerValueBehaviour.SetValue(powerup.Speed);
    this.sizePointerValueBehaviour.SetValue(powerup.Size);
    this.spinPointerValueBehaviour.SetValue(powerup.Spin);
    this.SetPrice(powerup.IsBought, powerup.CostOfCoins, powerup.CostOfDiamonds);

    // A null SpriteName keeps whatever sprite was shown before.
    if (powerup.SpriteName != null) {
      this.selectedPud.sprite = Resources.Load<Sprite>(powerup.SpriteName);
      this.selectedPud.SetNativeSize();
    }
  }
  #endregion

  #region Private methods
  private void SetPrice(bool isbought, int coins, int diamonds) {
    this.itsYoursBox.gameObject.SetActive(isbought);
    this.priceBox.gameObject.SetActive(!isbought);

    // The OK button is enabled when the powerup is owned or when both balances cover its price.
    // For example, 300 coins against a 500-coin cost leaves it disabled.
    if (!isbought) {
      this.priceCoins.text = coins.ToString();
      this.priceDiamonds.text = diamonds.ToString();
      this.avivableImage.gameObject.SetActive(Game.Wallet.Coins >= coins && Game.Wallet.Diamonds >= diamonds);

      this.okButton.interactable = (Game.Wallet.Coins >= coins && Game.Wallet.Diamonds >= diamonds);
    } else {
      this.avivableImage.gameObject.SetActive(false);
      this.okButton.interactable = true;
    }
  }

  public void PreviousPowerup() {
    // Wraps around: from index 0 it moves to the last entry.
    var index = this._powerups.IndexOf(this._selectedPowerup);
    if (index > 0) {
      this.SetSelectedPowerup(this._powerups[index - 1]);
    } else {
      this.SetSelectedPowerup(this._powerups[this._powerups.Count - 1]);
    }
  }
  
  public void NextPowerup() {
    var index = this._powerups.IndexOf(this._selectedPowerup);
    // From the last entry it wraps to index 0. A selection not in the list gives index -1 and also
    // lands on index 0.
    if (index < this._powerups.Count - 1) {
      this.SetSelectedPowerup(this._powerups[index + 1]);
    } else {
      this.SetSelectedPowerup(this._powerups[0]);
    }
  }

  public void Buy() {
    // Coins are taken before diamonds. A GameWalletException skips the remaining steps and is not
    // passed on.
    try {
      if (!this._selectedPowerup.IsBought) {
        Game.Wallet.RemoveCoins(this._selectedPowerup.CostOfCoins);
        Game.Wallet.RemoveDiamonds(this._selectedPowerup.CostOfDiamonds);
        this._selectedPowerup.Buy();
        this.SetSelectedPowerup(this._selectedPowerup);

        Game.Options.PowerupType = this._selectedPowerup.Type;
        Game.Options.PowerupLevel = this._selectedPowerup.Level;
      }
    } catch (GameWalletException) {
    }
  }

  public void BuyMoreCoinsClick() {
    if (this.BuyMoreCoinsClicked != null) {
      this.BuyMoreCoinsClicked(this, new EventArgs());
    }
  }
  
  public void OkClick() {
    // The choice is saved below for owned powerups too, because Buy only saves it after a
    // purchase.
    this.Buy();

    Game.Options.PowerupType = this._selectedPowerup.Type;
    Game.Options.PowerupLevel = this._selectedPowerup.Level;

    this.GoogleAnalytics.LogEvent(new EventHitBuilder()
      .SetEventCategory(this.MenuName)
      .SetEventAction(string.Format("{0} lvl {1}", this._selectedPowerup.Type, this._selectedPowerup.Level)));

    if (this.OkClicked != null) {
      this.OkClicked(this, new SelectPowerupEventArgs { SelectedPowerup = this._selectedPowerup });
    }
  }
  
  #endregion

  protected override void Initialize() {
    base.Initialize();
    this.Hidden += ProfileControllerBehaviour_BackClicked;
    this.Showed += ProfileControllerBehaviour_Activated;
    this.Game.Wallet.WalletChanged += Wallet_WalletChanged;
    this.RefreshWallet(Game.Wallet.Coins, Game.Wallet.Diamonds);
    this._powerups = this.Game.Powerups;

    var selectedPowerup = this._powerups.FirstOrDefault(o => o.Type == Game.Options.PowerupType && o.Level == Game.Options.PowerupLevel);
    // Falls back to the first powerup when no saved match exists; an empty list throws on index 0.
    this.SetSelectedPowerup(selectedPowerup ?? _powerups[0]);
  }

  private void Wallet_WalletChanged(object sender, GameWalletEventArgs e) {
    this.RefreshWallet(e.CoinsAfterTransaction, e.DiamondsAfterTransaction);
  }

  private void ProfileControllerBehaviour_Activated(object sender, MenuEventArgs e) {
    this._lastCorectlySelectedPowerup = this._selectedPowerup;

    this.SetSelectedPowerup(this._selectedPowerup);
  }

  private void ProfileControllerBehaviour_BackClicked(object sender, MenuEventArgs e) {
    if (!this._selectedPowerup.IsBought) {
      this._selectedPowerup = this._lastCorectlySelectedPowerup;
    }
  }
}
