/*
 * Immutable event data for a disconnection. It records whether the loss happened before a role was
 * assigned, whether the local player asked for it, and whether it came from peers dropping out.
 * All values are fixed in the constructor.
 */
using System;

public class NetworkMatchDisconnectedEventArgs : EventArgs
{
    public NetworkMatchDisconnectedEventArgs(bool disconnectedDuringSetup, bool requestedByPlayer, bool peersDisconnected)
    {
        DisconnectedDuringSetup = disconnectedDuringSetup;
        RequestedByPlayer = requestedByPlayer;
        PeersDisconnected = peersDisconnected;
    }

    public bool DisconnectedDuringSetup { get; private set; }
    public bool RequestedByPlayer { get; private set; }
    public bool PeersDisconnected { get; private set; }
}
