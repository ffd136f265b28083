/*
 * Event data for a failed match setup: a failure code and a readable message, as raised by
 * NetworkMatchCreatorAdapter.
 */
using System;

public class NetworkMatchSetupFailedEventArgs : EventArgs
{
    public NetworkMatchSetupFailedEventArgs()
    {
    }

    public NetworkMatchSetupFailedCode Code { get; set; }
    public string Message { get; set; }
}
