using System;

using UnityEngine;

/// <summary>
/// Per-match state for both sides and the timers, flags and pause bookkeeping the match states read
/// and write.
/// </summary>
public class MatchData {

    #region Constructor

    public MatchData(PlayerType leftPlayerType, PlayerType rightPlayerType, PlayerLocation leftPlayerLocation, PlayerLocation rightPlayerLocation) {

        PlayerLeft = new MatchPlayer(CourtSide.Left, leftPlayerType, leftPlayerLocation);
        PlayerRight = new MatchPlayer(CourtSide.Right, rightPlayerType, rightPlayerLocation);

    }

    #endregion

    #region Public Properties

    /// <summary>
    /// The player on the left.
    /// </summary>
    public MatchPlayer PlayerLeft { get; private set; }

    /// <summary>
    /// The player on the right.
    /// </summary>
    public MatchPlayer PlayerRight { get; private set; }

    /// <summary>
    /// Returns the <see cref="MatchPlayer"/> for the passed in <see cref="CourtSide"/>
    /// </summary>
    /// <param name="courtSide">court side</param>
    /// <returns>match player</returns>
    public MatchPlayer GetPlayer(CourtSide courtSide) {

        // Any value other than Left or Right returns null, so callers must check the result before
        // using it.
        switch (courtSide) {

            case CourtSide.Left:
                return PlayerLeft;
            case CourtSide.Right:
                return PlayerRight;
            default:
                return null;

        }

    }

    /// <summary>
    /// Is fake online match
    /// </summary>
    public FakeOnline FakeOnline { get; set; }

    /// <summary>
    /// Gets or sets the wall hit count.
    /// </summary>
    /// <value>The wall hit count.</value>
    public Int32 WallHitCount { get; set; }

    /// <summary>
    /// Get a value that indicates when the match began
    /// </summary>
    public Single MatchBeginTime { get; set; }

    /// <summary>
    /// Gets or sets the last action begin time.
    /// </summary>
    /// <value>The last action begin time.</value>
    public Single LastActionBeginTime { get; set; }

    /// <summary>
    /// Gets or sets the longest action time.
    /// </summary>
    /// <value>The longest action time.</value>
    public Single LongestActionTime { get; set; }

    /// <summary>
    /// Gets or sets the value that indicates if the match will be played with network capabilities
    /// </summary>
    public Boolean IsNetworkMatch { get; set; }

    /// <summary>
    /// Gets or sets the value that indicates whether the ball was spawned.
    /// </summary>
    /// <value>The value that indicates whether the ball was spawned.</value>
    public Boolean BallSpawned { get; set; }

    /// <summary>
    /// Gets or sets the value that indicates whether the pud left was spawned.
    /// </summary>
    /// <value>The value that indicates whether the pud left was spawned.</value>
    public Boolean PudLeftSpawned { get; set; }

    /// <summary>
    /// Gets or sets the value that indicates whether the pud right was spawned.
    /// </summary>
    /// <value>The value that indicates whether the pud right was spawned.</value>
    public Boolean PudRightSpawned { get; set; }

    /// <summary>
    /// Gets or sets the value that indicates if the match objects was spawned.
    /// </summary>
    public Boolean MatchObjectsSpawned { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="MatchData"/> is initialized.
    /// </summary>
    /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
    public Boolean Initialized { get; set; }

    /// <summary>
    /// Gets or sets timer for preparation state.
    /// </summary>
    /// <value>The timer for preparation state.</value>
    public Single TimerForPreparationState { get; set; }

    /// <summary>
    /// Gets or sets timer for goal state.
    /// </summary>
    /// <value>The timer for goal state.</value>
    public Single TimerForGoalState { get; set; }

    /// <summary>
    /// Virtual, like the two pause flags below, so a subclass can hook changes to these
    /// synchronized values.
    /// </summary>
    public virtual CourtSide GoalWaitingForHandle { get; set; }

    public virtual Boolean PauseRequested { get; set; }

    public virtual Boolean ResumeRequested { get; set; }

    public State PausableState { get; set; }

    public Boolean ResumingFromPause { get; set; }

    public Rigidbody2DCopy PausedBallRigidbodyCopy { get; set; }

    public Int32 UsedPauses { get; set; }

    public Boolean PauseOwner { get; set; }

    public Boolean StartWhistlePlayed { get; set; }

    #endregion

    #region Time Constants

    /// <summary>
    /// Durations are in seconds. For example, the start whistle is timed 0.38 s before play begins.
    /// </summary>
    public const Single TimeForStartWhistleBeforePlay           =    0.38f;
    public const Single TimeSpanForPreparationState             =    1.00f;
    public const Single TimeSpanForGoalState                    =    1.00f;

    #endregion

    #region Public Methods

    /// <summary>
    /// Reads the flag and clears it, so a resume from pause is acted on only once. A second call
    /// returns false.
    /// </summary>
    public Boolean GetAndResetResumingFromPause() {
        Boolean value = ResumingFromPause;
        ResumingFromPause = false;
        return value;
    }

    #endregion

}
