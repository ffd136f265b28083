// Stand-in for the Google Play games services plug-in's client configuration and multiplayer types
// (GooglePlayGames.BasicApi, GooglePlayGames.BasicApi.Multiplayer), plain, not the real plug-in: the configuration
// keeps the saved-games flag and the invitation delegate; Invitation, Participant and the room interfaces.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames.BasicApi
{
    /// <summary>Called on the main thread when another copy invites this one (the only source of invitations).</summary>
    public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);

    public struct PlayGamesClientConfiguration
    {
        private readonly bool _enableSavedGames;
        private readonly InvitationReceivedDelegate _invitationDelegate;

        private PlayGamesClientConfiguration(Builder builder)
        {
            _enableSavedGames = builder.SavedGames;
            _invitationDelegate = builder.InvitationDelegate;
        }

        public bool EnableSavedGames { get { return _enableSavedGames; } }
        public InvitationReceivedDelegate InvitationDelegate { get { return _invitationDelegate; } }

        public class Builder
        {
            internal bool SavedGames;
            internal InvitationReceivedDelegate InvitationDelegate;

            public Builder EnableSavedGames()
            {
                SavedGames = true;
                return this;
            }

            public Builder WithInvitationDelegate(InvitationReceivedDelegate invitationDelegate)
            {
                InvitationDelegate = invitationDelegate;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration(this);
            }
        }
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Participant
    {
        private readonly string _participantId;
        private readonly string _displayName;

        public Participant(string participantId, string displayName)
        {
            _participantId = participantId;
            _displayName = displayName;
        }

        /// <summary>"p_1", "p_2", ... in the order the copies joined the room service.</summary>
        public string ParticipantId { get { return _participantId; } }
        public string DisplayName { get { return _displayName; } }

        public override string ToString() { return _participantId + " " + _displayName; }
    }

    public class Invitation
    {
        private readonly string _invitationId;
        private readonly Participant _inviter;

        public Invitation(string invitationId, Participant inviter)
        {
            _invitationId = invitationId;
            _inviter = inviter;
        }

        public string InvitationId { get { return _invitationId; } }
        public Participant Inviter { get { return _inviter; } }
    }

    /// <summary>Room callbacks; all of them come on the main thread at the start of an engine frame.</summary>
    public interface RealTimeMultiplayerListener
    {
        void OnRoomSetupProgress(float percent);
        void OnRoomConnected(bool success);
        void OnLeftRoom();
        void OnPeersConnected(string[] participantIds);
        void OnPeersDisconnected(string[] participantIds);
        void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
    }

    public interface IRealTimeMultiplayerClient
    {
        void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener);
        void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener);
        void AcceptInvitation(string invitationId, RealTimeMultiplayerListener listener);
        void AcceptFromInbox(RealTimeMultiplayerListener listener);
        void LeaveRoom();
        Participant GetSelf();
        List<Participant> GetConnectedParticipants();
        void SendMessageToAll(bool reliable, byte[] data);
    }
}
