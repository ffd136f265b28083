/*
 * Tracks the coin and diamond balances, loading them lazily from SecurePlayerPrefs and caching
 * them. Every setter that changes a balance persists it and raises WalletChanged with both current
 * totals. The add and remove helpers go through these setters, and removal refuses to take more
 * than the balance.
 */
using System;

public class GameWalletManager
{
    private int? _coins;
    private int? _diamonds;

    public GameWalletManager()
    {
    }

    public event EventHandler<GameWalletEventArgs> WalletChanged;

    public int Coins
    {
        get
        {
            if (!_coins.HasValue)
            {
                _coins = SecurePlayerPrefs.GetInt("Coins", 0);
            }

            return _coins.Value;
        }
        set
        {
            if (!_coins.HasValue || _coins.Value != value)
            {
                _coins = value;
                SecurePlayerPrefs.SetInt("Coins", value);

                // Reading Diamonds here may first load it from storage, so the event carries both
                // totals.
                this.RaiseWalletChanged(value, this.Diamonds);
            }
        }
    }

    public int Diamonds
    {
        get
        {
            if (!_diamonds.HasValue)
            {
                _diamonds = SecurePlayerPrefs.GetInt("Diamonds", 0);
            }

            return _diamonds.Value;
        }
        set
        {
            if (!_diamonds.HasValue || _diamonds.Value != value)
            {
                _diamonds = value;
                SecurePlayerPrefs.SetInt("Diamonds", value);

                this.RaiseWalletChanged(this.Coins, value);
            }
        }
    }

    public int AddCoins(int coinsToAdd)
    {
        this.Coins += coinsToAdd;
        return this.Coins;
    }

    public int RemoveCoins(int coinsToRemove)
    {
        int coins = this.Coins;
        // Removing exactly the balance is allowed. With 50 coins, removing 50 leaves 0, while
        // removing 80 throws and leaves the 50 untouched.
        if (coinsToRemove > coins)
        {
            throw new GameWalletException("You don't have enough coins");
        }

        coins -= coinsToRemove;
        // The setter persists the value and raises WalletChanged. Removing 0 leaves the value
        // equal, so nothing is written and no event is raised.
        this.Coins = coins;

        return coins;
    }

    public int AddDiamonds(int diamondsToAdd)
    {
        this.Diamonds += diamondsToAdd;
        return this.Diamonds;
    }

    public int RemoveDiamonds(int diamondsToRemove)
    {
        int diamonds = this.Diamonds;
        if (diamondsToRemove > this.Diamonds)
        {
            throw new GameWalletException("You don't have enough diamonds");
        }

        diamonds -= diamondsToRemove;
        this.Diamonds = diamonds;

        return diamonds;

    }

    public void RaiseWalletChanged(int coinsAfterTransaction, int diamondsAfterTransaction)
    {
        // Copying to a local first means the null check and the call use the same delegate, even
        // if a handler unsubscribes between them.
        EventHandler<GameWalletEventArgs> handler = WalletChanged;
        if (handler != null)
        {
            handler(this, new GameWalletEventArgs(coinsAfterTransaction, diamondsAfterTransaction));
        }
    }
}
