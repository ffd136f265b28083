/*
 * Event data with a remaining pause count and a flag marking the pause owner, both freely
 * settable.
 */
using System;

public class PausedEventArgs : EventArgs
{
    public PausedEventArgs()
    {
    }

    public int PauseLeft { get; set; }
    public bool PauseOwner { get; set; }
}
