using System;

using UnityEngine;

public class MatchEndedEventArgs : EventArgs {

    #region Constructor

    public MatchEndedEventArgs() {
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Left player.
    /// </summary>
    public MatchPlayer PlayerLeft { get; set; }

    /// <summary>
    /// Right player.
    /// </summary>
    public MatchPlayer PlayerRight { get; set; }

    /// <summary>
    /// Match time.
    /// </summary>
    public Int32 MatchTime { get; set; }

    /// <summary>
    /// Longest action time.
    /// </summary>
    public Int32 LongestActionTime { get; set; }

    /// <summary>
    /// Pud hit count.
    /// </summary>
    public Int32 BothPudsHitCount {
        get {
            // Throws if either player has not been set.
            return PlayerLeft.HitCount + PlayerRight.HitCount;
        }
    }

    /// <summary>
    /// Wall hit count.
    /// </summary>
    public Int32 WallHitCount { get; set; }

    /// <summary>
    /// Total hit count.
    /// </summary>
    public Int32 TotalHitCount {
        get {
            return BothPudsHitCount + WallHitCount;
        }
    }

    /// <summary>
    /// SuperSpin count.
    /// </summary>
    public Int32 SuperSpinCount { get; set; }

    /// <summary>
    /// Is this a network game?
    /// </summary>
    public Boolean IsNetworkGame {
        get {
            // Only the left player is checked, which assumes that in a network game the remote
            // player is always on the left.
            return PlayerLeft.PlayerLocation == PlayerLocation.Remote;
        }
    }

    /// <summary>
    /// Is this a local game with the computer?
    /// </summary>
    public Boolean IsLocalGameWithComputer {
        get {
            // Only the left side is checked, so a computer player on the right is not counted.
            return PlayerLeft.PlayerType == PlayerType.Computer;
        }
    }

    #endregion

}
