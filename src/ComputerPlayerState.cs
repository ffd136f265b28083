/*
 * Mutable holders that a ComputerPlayer shares between its state-machine callbacks: overall
 * targeting and timers, the ball observations made between physics steps, and the plan for one
 * spin swing. TargetPosition, Point0, PointA and PointB are y coordinates.
 */
using UnityEngine;

public class ComputerPlayerState
{
    public ComputerPlayerState()
    {
    }

    public Vector2 TouchPosition { get; set; }

    public float PredictionStartTimer { get; set; }

    public float PredictionUpdateTimer { get; set; }

    public float TargetPosition { get; set; }

    public float InaccuracyOffset { get; set; }
}

public class ComputerPlayerBallState
{
    public ComputerPlayerBallState()
    {
    }
    /// <summary>
    /// Velocity stored at the end of the previous FixedUpdate and compared with the current
    /// velocity to spot an x reversal.
    /// </summary>
    public Vector2 PreviousBallVelocity { get; set; }

    public bool CollisionOccured { get; set; }

    public Vector2 LastCollistionPosition { get; set; }
}

public class ComputerPlayerSpinActionState
{
    public ComputerPlayerSpinActionState()
    {
    }

    public bool Enabled { get; set; }

    public float ActionTimer { get; set; }

    public float ActionTotalTime { get; set; }

    public float Point0 { get; set; }

    public float PointA { get; set; }

    public float PointB { get; set; }
}
