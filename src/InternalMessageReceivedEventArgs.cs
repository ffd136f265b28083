/*
 * Event data that pairs a received byte payload with a reliability flag; both are freely settable.
 */
using System;

public class InternalMessageReceivedEventArgs : EventArgs
{
    public InternalMessageReceivedEventArgs() 
    {
    }

    public bool Reliable { get; set; }
    public byte[] Data { get; set; }
}
