/*
 * Event data holding the Server or Client role that NetworkMatchCreatorAdapter chose after a
 * successful connection.
 */
using System;

public class NetworkMatchRoleAssignedEventArgs : EventArgs
{
    public NetworkMatchRoleAssignedEventArgs()
    {

    }

    public NetworkPlayerType Role { get; set; }
}
