/*
 * A property bag for the ball's full motion state: position, velocity, rotation and angular
 * velocity, plus both expected speed values. It also records the court side of the last pud hit,
 * the last wall hit, a byte bounce counter, a ratio and two correction flags. It has no logic.
 */
using UnityEngine;

public class BallDataOnCollisionWithPudMessage
{
    public BallDataOnCollisionWithPudMessage()
    {
    }

    public Vector2 Position { get; set; }
    public Vector2 Velocity { get; set; }
    public Quaternion Rotation { get; set; }
    public float AngularVelocity { get; set; }
    public float ExpectedVelocityMagnitudeOriginalValue { get; set; }
    public float ExpectedVelocityMagnitudeValue { get; set; }
    public CourtSide LastHitedPudCourtSide { get; set; }
    public bool InclinationCorrectionRequested { get; set; }
    public bool RotationCorrectionAfterWallHitRequested { get; set; }
    public WallType LastHitedWall { get; set; }
    public byte BetweenOpositeWallsBounceCount { get; set; }
    public float CrazyBallRatio { get; set; }
}
