using System;

using UnityEngine;

/// <summary>
/// One participant, with a fixed side, type and location, plus mutable match statistics.
/// </summary>
public class MatchPlayer {

    #region Constructor

    public MatchPlayer(CourtSide courtSide, PlayerType playerType, PlayerLocation playerLocation) {

        CourtSide = courtSide;
        PlayerType = playerType;
        PlayerLocation = playerLocation;

    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the <see cref="CourtSide"/> that indicates the side at the <see cref="Court"/> where the <see cref="Pud"/> belonging to this <see cref="MatchPlayer"/> should be placed
    /// </summary>
    public CourtSide CourtSide { get; private set; }

    /// <summary>
    /// Gets the <see cref="PlayerType"/>
    /// </summary>
    public PlayerType PlayerType { get; private set; }

    /// <summary>
    /// Gets the <see cref="PlayerLocation"/>
    /// </summary>
    public PlayerLocation PlayerLocation { get; private set; }

    /// <summary>
    /// Gets or sets the score.
    /// </summary>
    /// <value>The score.</value>
    public Int32 Score { get; set; }

    /// <summary>
    /// Gets or sets the hit count.
    /// </summary>
    /// <value>The hit count.</value>
    public Int32 HitCount { get; set; }

    /// <summary>
    /// Gets or sets the country code.
    /// </summary>
    /// <value>The country code.</value>
    public String CountryCode { get; set; }

    #endregion

}
