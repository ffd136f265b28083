/*
 * Immutable event data that wraps a received SpawnPudMessage together with an AutoReceived flag;
 * both are fixed in the constructor.
 */
using System;

public class SpawnPudMessageReceivedEventArgs : EventArgs
{
    public SpawnPudMessageReceivedEventArgs(SpawnPudMessage message, bool autoReceived)
    {
        Message = message;
        AutoReceived = autoReceived;
    }

    public SpawnPudMessage Message { get; private set; }
    public bool AutoReceived { get; private set; }
}
