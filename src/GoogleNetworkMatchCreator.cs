using UnityEngine;
using System.Collections.Generic;
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;

/// <summary>
/// Listener for the real-time room callbacks; it turns each callback into a plain event for the
/// rest of the game.
/// </summary>
public class GoogleNetworkMatchCreator : RealTimeMultiplayerListener {

    #region Private Fields

    private readonly SocialManager _socialManager;
    private readonly EventRaiser _eventRaiser;

    private GoogleMessageTransciever _googleMessageTransciever;

    #endregion

    #region Constructor

    public GoogleNetworkMatchCreator(SocialManager socialManager) {

        _socialManager = socialManager;
        _eventRaiser = new EventRaiser();

    }

    #endregion

    #region Public Events

    /// <summary>
    /// Raised when the room setup progress.
    /// </summary>
    public event EventHandler<EventArgs<Single>> OnRoomSetupProgressCalled;

    /// <summary>
    /// Raised when the room connected with fail.
    /// </summary>
    public event EventHandler<EventArgs> OnRoomConnectedCalledWithFail;

    /// <summary>
    /// Raised when the room connected with success.
    /// </summary>
    public event EventHandler<EventArgs<GoogleOnRoomConnectedWithSuccessExtendedData>> OnRoomConnectedCalledWithSuccess;

    /// <summary>
    /// Raised when the left room.
    /// </summary>
    public event EventHandler<EventArgs> OnLeftRoomCalled;

    /// <summary>
    /// Raised when the peers disconnected.
    /// </summary>
    public event EventHandler<EventArgs> OnPeersDisconnectedCalled;

    #endregion

    #region Public Methods

    /// <summary>
    /// Leaves the current room.
    /// </summary>
    /// <param name="authenticationCallback">Authentication callback.</param>
    public void LeaveRoom(Action<Boolean> authenticationCallback) {

        // The room is left only after authentication succeeds; the callback receives the
        // authentication result.
        _socialManager.Authenticate(authenticationCallback, () => {

            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "PlayGamesPlatform.Instance.RealTime.LeaveRoom()");

            PlayGamesPlatform.Instance.RealTime.LeaveRoom();

        });

    }

    /// <summary>
    /// Creates the match with friend.
    /// </summary>
    /// <param name="authenticationCallback">Authentication callback.</param>
    /// <param name="asInvitedPlayer">Whether the local player was invited.</param>
    public void PlayWithFriend(Action<Boolean> authenticationCallback, Boolean asInvitedPlayer) {

        // An invited player joins through the invitation flow, so this method only signs in and
        // hands on the callback when asInvitedPlayer is true.
        if (asInvitedPlayer == true) {

            _socialManager.Authenticate(authenticationCallback, null);

        } else {

            _socialManager.Authenticate(authenticationCallback, () => {

                // One to one opponent keeps the room at exactly two players; variant 0 is passed
                // through to the service unchanged.
                UInt32 minOptionalOpponentsPlayers = 1;
                UInt32 maxOptionalOpponentPlayers = 1;
                UInt32 variant = 0;

                InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "PlayGamesPlatform.Instance.RealTime.CreateWithInvitationScreen(...)");

                PlayGamesPlatform.Instance.RealTime.CreateWithInvitationScreen(minOptionalOpponentsPlayers, maxOptionalOpponentPlayers, variant, this);

            });

        }

    }

    /// <summary>
    /// Creates the match with anybody.
    /// </summary>
    /// <param name="authenticationCallback">Authentication callback.</param>
    public void PlayWithAnybody(Action<Boolean> authenticationCallback) {

        _socialManager.Authenticate(authenticationCallback, () => {

            // The same two-player limits as the friend match, so quick matching never forms a
            // larger room.
            UInt32 minOptionalOpponentsPlayers = 1;
            UInt32 maxOptionalOpponentPlayers = 1;
            UInt32 variant = 0;

            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "PlayGamesPlatform.Instance.RealTime.CreateQuickGame(...)");

            PlayGamesPlatform.Instance.RealTime.CreateQuickGame(minOptionalOpponentsPlayers, maxOptionalOpponentPlayers, variant, this);

        });

    }

    #endregion

    #region RealTimeMultiplayerListener callbacks

    /// <summary>
    /// Raised while the room setup is in progress.
    /// </summary>
    /// <param name="percent"></param>
    public void OnRoomSetupProgress(float percent) {

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "OnRoomSetupProgress(" + percent.ToString("G3") + ")");

        RaiseOnRoomSetupProgressCalled(percent);

    }

    /// <summary>
    /// Raised when the room connection attempt is finished.
    /// </summary>
    /// <param name="success">room was succesfully connected</param>
    public void OnRoomConnected(Boolean success) {

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "OnRoomConnected(" + success.ToString() + ")");

        if (success == true) {

            // Identifies the local participant, so listeners can compare it with the chosen
            // server.
            Participant self = PlayGamesPlatform.Instance.RealTime.GetSelf();

            List<Participant> participants = PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants();

            // Sorting by participant id gives every peer the same order, so both players pick the
            // same participant as server without exchanging a message.
            participants.Sort(delegate(Participant lhs, Participant rhs) { return lhs.ParticipantId.CompareTo(rhs.ParticipantId); });

            // The lowest participant id becomes the server. Two connected players are assumed; an
            // empty list would throw here.
            Participant server = participants[0];

            // The transceiver is taken only once the room connects, so messages that arrive before
            // that are dropped.
            _googleMessageTransciever = MatchMessageTranscieverProvider.Instance.GoogleMessageTransciever;

            RaiseOnRoomConnectedCalledWithSuccess(self, server);

        } else {

            RaiseOnRoomConnectedCalledWithFail();

        }

    }

    /// <summary>
    /// Raised when the player left the room.
    /// </summary>
    public void OnLeftRoom() {

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "OnLeftRoom");

        RaiseOnLeftRoomCalled();

    }

    /// <summary>
    /// Raised when a peer connected.
    /// </summary>
    /// <param name="participantIds">Participant identifiers.</param>
    public void OnPeersConnected(string[] participantIds) {

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "OnPeersConnected(string[])");
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "OnPeersConnected(string[]) / participantIds.Length = " + participantIds.Length.ToString());

    }

    /// <summary>
    /// Raised when a peer disconnected.
    /// </summary>
    /// <param name="participantIds">Participant identifiers.</param>
    public void OnPeersDisconnected(string[] participantIds) {

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "OnPeersDisconnected(string[])");
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "OnPeersDisconnected(string[]) / participantIds.Length = " + participantIds.Length.ToString());

        RaiseOnPeersDisconnectedCalled();

    }

    /// <summary>
    /// Receives incoming data from the match partner and hands it to the message transceiver.
    /// </summary>
    /// <param name="isReliable">whether the message was sent reliably</param>
    /// <param name="senderId">sender identifier</param>
    /// <param name="data">the incoming data</param>
    public void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data) {

        // A null check, because messages can come in before OnRoomConnected has set the
        // transceiver.
        if (_googleMessageTransciever != null) {
            _googleMessageTransciever.ReceiveMessage(data);
        }

    }

    #endregion

    #region Protected Methods

    protected void RaiseOnRoomSetupProgressCalled(float percent) {
        _eventRaiser.RaiseEvent(OnRoomSetupProgressCalled, new EventArgs<Single>(percent));
    }

    protected void RaiseOnRoomConnectedCalledWithFail() {
        _eventRaiser.RaiseEvent(OnRoomConnectedCalledWithFail, new EventArgs());
    }

    protected void RaiseOnRoomConnectedCalledWithSuccess(Participant self, Participant server) {
        _eventRaiser.RaiseEvent(OnRoomConnectedCalledWithSuccess, new EventArgs<GoogleOnRoomConnectedWithSuccessExtendedData>(new GoogleOnRoomConnectedWithSuccessExtendedData {

            Self = self,
            Server = server

        }));
    }

    protected void RaiseOnLeftRoomCalled() {
        _eventRaiser.RaiseEvent(OnLeftRoomCalled, new EventArgs());
    }

    #endregion

    #region Private Methods

    private void RaiseOnPeersDisconnectedCalled() {
        _eventRaiser.RaiseEvent(OnPeersDisconnectedCalled, new EventArgs());
    }

    #endregion


}
