using System;

using UnityEngine;

/// <summary>
/// Snapshot of the rigidbody state, kept so the ball can be restored after a pause.
/// </summary>
public class Rigidbody2DCopy {

    #region Constructor

    public Rigidbody2DCopy() {
    }

    #endregion

    #region Public Static Methods

    /// <summary>
    /// Copies values out of the rigidbody at call time; later physics changes do not affect the
    /// copy. Passing null throws.
    /// </summary>
    public static Rigidbody2DCopy FromRigidbody2D(Rigidbody2D rigidbody) {

        return new Rigidbody2DCopy {

            Position = rigidbody.position,
            Velocity = rigidbody.velocity,
            Rotation = rigidbody.rotation,
            AngularVelocity = rigidbody.angularVelocity

        };

    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets the position.
    /// </summary>
    /// <value>The position.</value>
    public Vector2 Position { get; set; }

    /// <summary>
    /// Gets or sets the velocity.
    /// </summary>
    /// <value>The velocity.</value>
    public Vector2 Velocity { get; set; }

    /// <summary>
    /// Gets or sets the rotation.
    /// </summary>
    /// <value>The rotation.</value>
    public Single Rotation { get; set; }

    /// <summary>
    /// Gets or sets the angular velocity.
    /// </summary>
    /// <value>The angular velocity.</value>
    public Single AngularVelocity { get; set; }

    #endregion

}
