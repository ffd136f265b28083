using System;
using UnityEngine;
using GooglePlayGames.BasicApi.Multiplayer;

/// <summary>
/// Carries an invitation together with the flag that tells whether it should be accepted without
/// asking.
/// </summary>
public class GoogleOnInvitationReceivedData {

    #region Constructor

    public GoogleOnInvitationReceivedData() {
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets the invitation.
    /// </summary>
    /// <value>The invitation.</value>
    public Invitation Invitation { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="GoogleOnInvitationReceivedData"/> should auto accept.
    /// </summary>
    /// <value><c>true</c> if should auto accept; otherwise, <c>false</c>.</value>
    public Boolean ShouldAutoAccept { get; set; }

    #endregion

}
