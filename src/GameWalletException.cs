/*
 * Thrown by the wallet when a removal asks for more than the current balance.
 */
using System;

public class GameWalletException : Exception
{
    public GameWalletException(string message) : base(message)
    {
    }
}
