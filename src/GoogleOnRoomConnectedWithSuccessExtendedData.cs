/*
 * Carries the local participant and the chosen server, which is the connected participant with the
 * lowest ParticipantId after sorting, for the room-connected success event.
 */
using UnityEngine;
using GooglePlayGames.BasicApi.Multiplayer;

public class GoogleOnRoomConnectedWithSuccessExtendedData {

    #region Constructor

    public GoogleOnRoomConnectedWithSuccessExtendedData() {
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Self.
    /// </summary>
    public Participant Self { get; set; }

    /// <summary>
    /// Server.
    /// </summary>
    public Participant Server { get; set; }

    #endregion

}
