/*
 * Event data for setup progress: a status text and a progress number, which
 * NetworkMatchCreatorAdapter raises with values such as 20 and 100.
 */
using System;

public class NetworkMatchSetupProgressedEventArgs : EventArgs
{
    public NetworkMatchSetupProgressedEventArgs()
    {
    }

    public string OperationName { get; set; }
    public float OperationProgress { get; set; }
}
