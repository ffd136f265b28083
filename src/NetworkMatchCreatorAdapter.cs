/*
 * Wraps GoogleNetworkMatchCreator and turns its room callbacks into match-level events: setup
 * progress, setup failure, role assignment, connection and disconnection. PlayWithAnybody and
 * PlayWithGoogleFriend clear the disconnect flag and the role before starting. The success
 * callback then chooses Server or Client by comparing the local participant id with the server's,
 * and raises RoleAssigned before Connected. Disconnect sets a flag, so a later failed connection
 * callback is reported as Disconnected rather than SetupFailed. Both disconnection events read the
 * current role to tell whether the loss happened during setup.
 */
using System;
using GooglePlayGames.BasicApi.Multiplayer;

public class NetworkMatchCreatorAdapter
{
    private readonly SocialManager _socialManager;
    private readonly GoogleNetworkMatchCreator _googleNetworkMatchCreator;
    private readonly EventRaiser _eventRaiser;
    /// <summary>
    /// Set by Disconnect and cleared when a new match starts. It decides whether a failed
    /// connection counts as a setup error and fills RequestedByPlayer.
    /// </summary>
    private bool _disconnectRequested;
    /// <summary>
    /// Stays Undefined until a successful room connection. While it is Undefined, any disconnection
    /// is reported as happening during setup.
    /// </summary>
    private NetworkPlayerType _networkPlayerType;

    public NetworkMatchCreatorAdapter(SocialManager socialManager)
    {
        // Throws before anything is built or subscribed, so the creator below always gets a
        // non-null manager.
        if (socialManager == null)
        {
            throw new ArgumentNullException("socialManager");
        }

        _socialManager = socialManager;

        _googleNetworkMatchCreator = new GoogleNetworkMatchCreator(_socialManager);

        _eventRaiser = new EventRaiser();

        // Each creator callback is routed to one private handler below, which converts it into one
        // of this class's events.
        _googleNetworkMatchCreator.OnRoomSetupProgressCalled += _googleNetworkMatchCreator_OnRoomSetupProgressCalled;
        _googleNetworkMatchCreator.OnRoomConnectedCalledWithFail += _googleNetworkMatchCreator_OnRoomConnectedCalledWithFail;
        _googleNetworkMatchCreator.OnRoomConnectedCalledWithSuccess += _googleNetworkMatchCreator_OnRoomConnectedCalledWithSuccess;
        _googleNetworkMatchCreator.OnLeftRoomCalled += _googleNetworkMatchCreator_OnLeftRoomCalled;
        _googleNetworkMatchCreator.OnPeersDisconnectedCalled += _googleNetworkMatchCreator_OnPeersDisconnectedCalled;
    }

    public event EventHandler<NetworkMatchSetupProgressedEventArgs> SetupProgressed;
    public event EventHandler<NetworkMatchSetupFailedEventArgs> SetupFailed;
    public event EventHandler<NetworkMatchRoleAssignedEventArgs> RoleAssigned;
    public event EventHandler<NetworkMatchConnectedEventArgs> Connected;
    public event EventHandler<NetworkMatchDisconnectedEventArgs> Disconnected;
    
    public NetworkPlayerType NetworkPlayerType
    {
        get
        {
            return _networkPlayerType;
        }
    }

    public bool IsServer
    {
        get
        {
            return _networkPlayerType == global::NetworkPlayerType.Server;
        }
    }

    public bool IsClient
    {
        get
        {
            return _networkPlayerType == global::NetworkPlayerType.Client;
        }
    }

    public bool IsServerOrClient
    {
        get
        {
            // False while the role is Undefined: before a successful connection, after a new match
            // starts, or after leaving the room.
            return IsServer || IsClient;
        }
    }

    public GoogleNetworkMatchCreator GoogleNetworkMatchCreator
    {
        get
        {
            return _googleNetworkMatchCreator;
        }
    }

    private void _googleNetworkMatchCreator_OnRoomSetupProgressCalled(object sender, EventArgs<float> e)
    {
        // A progress value of exactly 20 is reported as waiting for an opponent, and any other
        // value as connecting.
        if (e.Data == 20)
        {
            RaiseSetupProgressed("Waiting for opponent", e.Data);
        }
        else
        {
            RaiseSetupProgressed("Connecting with opponent", e.Data);
        }
    }

    private void _googleNetworkMatchCreator_OnRoomConnectedCalledWithFail(object sender, EventArgs e)
    {
        // After Disconnect, a failed connection callback is treated as the requested disconnect
        // and not as a setup error.
        if (_disconnectRequested)
        {
            RaiseDisconnected();
        }
        else
        {
            RaiseSetupFailed(NetworkMatchSetupFailedCode.GoogleOnRoomConnectedFailed, "Connection failed");
        }
    }

    private void _googleNetworkMatchCreator_OnRoomConnectedCalledWithSuccess(object sender, EventArgs<GoogleOnRoomConnectedWithSuccessExtendedData> e)
    {
        // Progress is reported as complete before the role is worked out.
        RaiseSetupProgressed("Connected with opponent", 100);

        Participant self = e.Data.Self;
        Participant server = e.Data.Server;

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "OnRoomConnected(true) - SelfId = " + self.ParticipantId + " - ServerId = " + server.ParticipantId);

        // The participant whose id matches the server participant's id becomes Server, and every
        // other participant becomes Client.
        if (self.ParticipantId == server.ParticipantId)
        {
            _networkPlayerType = global::NetworkPlayerType.Server;
        }
        else
        {
            _networkPlayerType = global::NetworkPlayerType.Client;
        }

        // RoleAssigned is raised before Connected, so Connected handlers can already read IsServer
        // and IsClient.
        RaiseRoleAssigned(_networkPlayerType);

        RaiseConnected();
    }

    /// <summary>
    /// The role is reset after raising, so leaving the room reports DisconnectedDuringSetup only
    /// when no role was assigned.
    /// </summary>
    private void _googleNetworkMatchCreator_OnLeftRoomCalled(object sender, EventArgs e)
    {
        RaiseDisconnected();
        _networkPlayerType = global::NetworkPlayerType.Undefined;
    }

    private void _googleNetworkMatchCreator_OnPeersDisconnectedCalled(object sender, EventArgs e)
    {
        // Peer loss goes through the same Disconnected event, with PeersDisconnected true and
        // RequestedByPlayer false.
        RaisePeersDisconnected();
    }

    public void Disconnect(Action<bool> authenticationCallback)
    {
        // Set before leaving, so the callbacks that follow report the disconnect as requested by
        // the player.
        _disconnectRequested = true;

        _googleNetworkMatchCreator.LeaveRoom(authenticationCallback);
    }

    public void PlayWithAnybody(Action<bool> authenticationCallback)
    {
        // Clears the state of any previous match so its flag and role do not affect how the new
        // match's callbacks are reported.
        _disconnectRequested = false;
        _networkPlayerType = global::NetworkPlayerType.Undefined;

        _googleNetworkMatchCreator.PlayWithAnybody(authenticationCallback);
    }

    public void PlayWithGoogleFriend(Action<bool> authenticationCallback, bool asInvitedPlayer)
    {
        _disconnectRequested = false;
        _networkPlayerType = global::NetworkPlayerType.Undefined;

        // The invited-player flag and the callback are passed straight through to the creator.
        _googleNetworkMatchCreator.PlayWithFriend(authenticationCallback, asInvitedPlayer);
    }

    protected void RaiseSetupProgressed(string operationName, float operationProgress)
    {
        // Progress is logged with two decimals, so 20 appears as 20.00.
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "SetupProgressed(" + operationName + ", " + operationProgress.ToString("F2") + ")");

        _eventRaiser.RaiseEvent(SetupProgressed, new NetworkMatchSetupProgressedEventArgs()
        {
            OperationName = operationName,
            OperationProgress = operationProgress
        });
    }

    protected void RaiseSetupFailed(NetworkMatchSetupFailedCode code, string message)
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "SetupFailed(" + message + "), code = " + code.ToString());

        _eventRaiser.RaiseEvent(SetupFailed, new NetworkMatchSetupFailedEventArgs()
        {
            Code = code,
            Message = message
        });
    }

    protected void RaiseRoleAssigned(NetworkPlayerType role)
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "RoleAssigned(" + role.ToString() + ")");

        _eventRaiser.RaiseEvent(RoleAssigned,
            new NetworkMatchRoleAssignedEventArgs()
            {
                Role = role
            });
    }

    protected void RaiseConnected()
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "Connected");

        _eventRaiser.RaiseEvent(Connected, new NetworkMatchConnectedEventArgs());
    }

    protected void RaiseDisconnected()
    {
        // DisconnectedDuringSetup is true while no role is set, RequestedByPlayer mirrors the
        // Disconnect flag, and PeersDisconnected is false here.
        NetworkMatchDisconnectedEventArgs args = new NetworkMatchDisconnectedEventArgs(_networkPlayerType == global::NetworkPlayerType.Undefined, _disconnectRequested, false);

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "Disconnected(" + args.DisconnectedDuringSetup + ", " + args.RequestedByPlayer + ", " + args.PeersDisconnected + ")");

        _eventRaiser.RaiseEvent(Disconnected, args);
    }

    protected void RaisePeersDisconnected()
    {
        // Same shape as RaiseDisconnected, but RequestedByPlayer is fixed to false and
        // PeersDisconnected is true, whatever the Disconnect flag holds.
        NetworkMatchDisconnectedEventArgs args = new NetworkMatchDisconnectedEventArgs(_networkPlayerType == global::NetworkPlayerType.Undefined, false, true);

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "Disconnected(" + args.DisconnectedDuringSetup + ", " + args.RequestedByPlayer + ", " + args.PeersDisconnected + ")");

        _eventRaiser.RaiseEvent(Disconnected, args);
    }
}
