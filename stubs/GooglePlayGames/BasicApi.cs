// Stand-in for the Google Play games services plug-in's client configuration and multiplayer types
// (GooglePlayGames.BasicApi, GooglePlayGames.BasicApi.Multiplayer), plain, not the real plug-in: the configuration
// keeps the saved-games flag and the invitation delegate; Invitation, Participant and the room interfaces.
using System.Collections.Generic;
using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames.BasicApi
{
    /// <summary>Called on the main thread when another copy invites this one (the only source of invitations).</summary>
    public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);

    public struct PlayGamesClientConfiguration
    {
        private PlayGamesClientConfiguration(Builder builder) : this()
        {
            EnableSavedGames = builder.SavedGames;
            InvitationDelegate = builder.InvitationDelegate;
        }

        public bool EnableSavedGames { get; private set; }
        public InvitationReceivedDelegate InvitationDelegate { get; private set; }

        public class Builder
        {
            internal bool SavedGames;
            internal InvitationReceivedDelegate InvitationDelegate;

            public Builder EnableSavedGames() { SavedGames = true; return this; }
            public Builder WithInvitationDelegate(InvitationReceivedDelegate invitationDelegate) { InvitationDelegate = invitationDelegate; return this; }
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(this); }
        }
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Participant
    {
        public Participant(string participantId, string displayName) { ParticipantId = participantId; DisplayName = displayName; }

        /// <summary>"p_1", "p_2", ... in the order the copies joined the room hub.</summary>
        public string ParticipantId { get; private set; }
        public string DisplayName { get; private set; }
        public override string ToString() { return ParticipantId + " " + DisplayName; }
    }

    public class Invitation
    {
        public Invitation(string invitationId, Participant inviter) { InvitationId = invitationId; Inviter = inviter; }

        public string InvitationId { get; private set; }
        public Participant Inviter { get; private set; }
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
