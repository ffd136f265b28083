/*
 * Empty event data, raised by NetworkMatchCreatorAdapter once a room connection succeeds and the
 * role has been set.
 */
using System;

public class NetworkMatchConnectedEventArgs : EventArgs
{
    public NetworkMatchConnectedEventArgs()
    {
    }
}
