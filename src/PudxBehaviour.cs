/*
 * Moves the slider object vertically toward the touch and rotates this object toward an angle
 * taken from the touch velocity. Both are done by setting velocities sized to close a share of the
 * gap within one physics step. Both effects depend on the touch's sideways offset along
 * facingVector.x, through a ratio that is zero in a central band and reaches ±1 at the outer edge.
 * Start also sets the ball moving, and Update caps its speed.
 */
using UnityEngine;

public class PudxBehaviour : MonoBehaviour
{
	public GameObject sliderObject;
	public Vector2 facingVector;
	public GameObject ballObject;

	private Rigidbody2D _sliderRigidBody;
	private bool _updateByVelocity;

	private void Start()
	{
		_sliderRigidBody = sliderObject.GetComponent<Rigidbody2D>();
		ballObject.rigidbody2D.velocity = new Vector2(-4f, 0f);
		_updateByVelocity = true;
	}

	private void Update()
	{
		// A ball faster than 30 units per second is scaled back to magnitude 29, keeping its
		// direction.
		if (ballObject.rigidbody2D.velocity.magnitude > 30f)
			ballObject.rigidbody2D.velocity = Vector2.ClampMagnitude(ballObject.rigidbody2D.velocity, 29f);
	}

	public void ApplyTouch(bool isActive, Vector2 touchPosition, Vector2 touchVelocity)
	{
		ApplyTouchForLinearVelocity(isActive, touchPosition, touchVelocity);
		ApplyTouchForAngularVelocity(isActive, touchPosition, touchVelocity);
	}

	protected void ApplyTouchForLinearVelocity(bool isActive, Vector2 touchPosition, Vector2 touchVelocity)
	{
		Rigidbody2D r2dobj = _sliderRigidBody;
		if (isActive)
		{
			float ratio = RatioWithDualClamp(touchPosition,
				-3f, -0.3f, 0.3f, 3f, r2dobj.position, 0f
				);
			if (Mathf.Abs(ratio) > 0.9f)
				Debug.Log("TDR: " + ratio);
			// Near touches get the full effect: |ratio| 0 gives a factor of 1, 0.5 gives 0.25, and
			// 1 (3 or more units sideways) gives 0.
			ratio = 1 - Mathf.Abs(ratio);
			ratio *= ratio;
			float displacement = ratio * (touchPosition.y - r2dobj.position.y);
			if (_updateByVelocity)
			{
				// The velocity covers the displacement in one physics step; for example, 0.5 units
				// with fixedDeltaTime 0.02 gives 25.
				float velocity = displacement / Time.fixedDeltaTime;
				r2dobj.velocity = new Vector2(0f, velocity);
			}
			else
				r2dobj.position += new Vector2(0f, displacement);
		}
		else
			r2dobj.velocity = Vector2.zero;
	}

	protected void ApplyTouchForAngularVelocity(bool isActive, Vector2 touchPosition, Vector2 touchVelocity)
	{
		float displacement;
		// calculate touch displacement taking ratio and lesser altitude into account
		if (isActive)
		{
			// calculate ratio
			float ratio = RatioWithDualClamp(touchPosition,
				-0.7f, -0.5f, 0.5f, 0.7f, rigidbody2D.position, 0f
				);
			// calculate altitude
			float altitude = Mathematics.Math2D.AngleInDeg(facingVector, touchVelocity);
			// limit altitude
			altitude = Mathf.Clamp(altitude, -38f, 38f);
			// apply ratio to altitude
			altitude *= ratio;
			// Turns the target angle into the turn still needed from the current rotation.
			altitude -= rigidbody2D.rotation;
			// if ration is zero - close to origin, dont rotate
			if (Mathf.Abs(ratio) < 0.0001f)
			{
				// Within the central band, the object snaps upright and gets no turn.
				ratio = 1f;
				altitude = 0f;
				rigidbody2D.rotation = 0f;
			}

			displacement = altitude;
		}
		else
		{
			// With no touch, the object turns back toward rotation 0.
			displacement = -rigidbody2D.rotation;
		}

		// apply to displacement drag
		displacement *= 0.11f;

		// Each frame covers 11% of the remaining angle; a 20-degree gap gives 2.2, which is 110
		// degrees per second at fixedDeltaTime 0.02.
		if (_updateByVelocity)
		{
			float velocity = displacement / Time.fixedDeltaTime;
			rigidbody2D.angularVelocity = velocity;
		}
		else
			rigidbody2D.rotation += displacement;
	}

	protected float RatioWithDualClamp(Vector2 position, float amin, float amax, float bmin, float bmax, Vector2 origin, float offset)
	{
		// Uses only x offsets, flipped by facingVector.x so that positive means the facing side.
		return RatioWithDualClamp(position.x, amin, amax, bmin, bmax, origin.x, offset, facingVector.x);
	}

	protected float RatioWithDualClamp(float position, float amin, float amax, float bmin, float bmax, float origin, float offset, float sign)
	{
		position -= origin;
		position *= sign;
		position -= offset;
		amin += offset;
		amax += offset;
		bmin += offset;
		bmax += offset;
		return RatioWithDualClamp(position, amin, amax, bmin, bmax);
	}

	protected float RatioWithDualClamp(float position, float amin, float amax, float bmin, float bmax)
	{
		// Range A must lie entirely below range B, for example A = [-3, -0.3] and B = [0.3, 3];
		// otherwise this throws.
		if (!(amin < amax && amax < bmin && bmin < bmax))
			throw new System.ArgumentException("Invalid range A or B or both.");
		// Positions above amax map from 0 to 1 across B; all others map from 0 to -1 across A, so
		// the gap between amax and bmin yields 0. For example, 1.65 with the ranges above gives
		// (1.65 - 0.3) / 2.7 = 0.5.
		return position > amax
			? RatioWithClamp(position, bmin, bmax)
			: -RatioWithClamp(-position, -amax, -amin);
	}

	protected float RatioWithClamp(float position, float min, float max)
	{
		position = Mathf.Clamp(position, min, max);
		// Linear from 0 at min to 1 at max, with positions outside the range clamped to the ends.
		return (position - min) / (max - min);
	}
}
