/*
 * Event data giving the coin and diamond totals as they stand after a wallet change, not the
 * amount that changed.
 */
using System;

public class GameWalletEventArgs : EventArgs
{
    public GameWalletEventArgs(int coinsAfterTransaction, int diamondsAfterTransaction)
    {
        CoinsAfterTransaction = coinsAfterTransaction;
        DiamondsAfterTransaction = diamondsAfterTransaction;
    }

    public int CoinsAfterTransaction { get; set; }
    public int DiamondsAfterTransaction { get; set; }
}
