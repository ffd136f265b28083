/*
 * Carries the ball's starting velocity and an expected speed magnitude as plain settable
 * properties, with no logic.
 */
using UnityEngine;

public class BallDataOnMovementInitializationMessage
{
    public BallDataOnMovementInitializationMessage()
    {
    }

    public Vector2 Velocity { get; set; }
    public float ExpectedVelocityMagnitudeOriginalValue { get; set; }
}
