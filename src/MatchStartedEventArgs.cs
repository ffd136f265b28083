/*
 * Carries both match players and whether the match is fake online to match-started event handlers.
 */
using System;

public class MatchStartedEventArgs : EventArgs {

    #region Constructor

    public MatchStartedEventArgs() {
    }

    #endregion

    #region Public Properties

    public Boolean IsFakeOnline { get; set; }

    public MatchPlayer PlayerLeft { get; set; }

    public MatchPlayer PlayerRight { get; set; }

    #endregion

}
