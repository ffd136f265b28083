/*
 * Immutable event data carrying a Google Play Games multiplayer Invitation and a ShouldAutoAccept
 * flag, both set once in the constructor.
 */
using System;
using GooglePlayGames.BasicApi.Multiplayer;

public class NetworkMatchInvitationReceivedEventArgs : EventArgs
{
    public NetworkMatchInvitationReceivedEventArgs(Invitation invitation, bool shouldAutoAccept)
    {
        Invitation = invitation;
        ShouldAutoAccept = shouldAutoAccept;
    }

    public Invitation Invitation { get; private set; }
    public bool ShouldAutoAccept { get; private set; }
}
