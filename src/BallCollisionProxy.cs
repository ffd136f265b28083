/*
 * Tracks ball contacts with the two paddles (puds) and the walls, so other code can act on them
 * once per step. Callers record contacts through SavePudCollision and SaveWallCollision, and read
 * them back through the DetectCollision methods, which run a callback only while a contact is
 * stored. Update also predicts a paddle contact on its own for locally controlled paddles, by
 * checking whether the ball's horizontal velocity changed sign close to that paddle. Stored
 * contacts stay set until ClearCollisions or Reset is called, and Update does nothing while
 * IsEnabled is false.
 */
using Mathematics;
using UnityEngine;

public class BallCollisionProxy
{
	/// <summary>
	/// Prediction in DetectPotentialCollisionWithPud runs only for paddles whose PlayerLocation is
	/// Local.
	/// </summary>
	private readonly bool _pudLeftIsLocal;
	private readonly bool _pudRightIsLocal;

	private readonly Rigidbody2D _ballRigidbody2D;

	private readonly Rigidbody2D _pudLeftRigidbody2D;

	private readonly Rigidbody2D _pudRightRigidbody2D;

	private readonly Transform _ballTransform;
	private readonly Transform _pudLeftTransform;
	private readonly Transform _pudRightTransform;

	private readonly float _pudLeftFatAssRatio;

	private readonly float _pudRightFatAssRatio;

	private readonly float _ballRadius;

	private readonly float _pudEdgeReverseBounceBallRadius;

	public BallCollisionProxy(BallBehaviour ball, PudBehaviour pudLeft, PudBehaviour pudRight, float pudLeftScale,
		float pudRightScale)
	{
		_pudLeftIsLocal = pudLeft.PlayerLocation == PlayerLocation.Local;
		_pudRightIsLocal = pudRight.PlayerLocation == PlayerLocation.Local;

		_ballRigidbody2D = ball.gameObject.GetComponent<Rigidbody2D>();
		_pudLeftRigidbody2D = pudLeft.gameObject.GetComponent<Rigidbody2D>();
		_pudRightRigidbody2D = pudRight.gameObject.GetComponent<Rigidbody2D>();
		_ballTransform = ball.gameObject.GetComponent<Transform>();
		_pudLeftTransform = pudLeft.gameObject.GetComponent<Transform>();
		_pudRightTransform = pudRight.gameObject.GetComponent<Transform>();

		_pudLeftFatAssRatio = pudLeftScale;
		_pudRightFatAssRatio = pudRightScale;

		_ballRadius = _ballRigidbody2D.gameObject.GetComponent<CircleCollider2D>().radius;
		// Used in place of the full radius for the vertical test, equal to _ballRadius divided by
		// Math1D.Sqrt2.
		_pudEdgeReverseBounceBallRadius = _ballRadius / Math1D.Sqrt2;
	}

	public bool IsEnabled { get; set; }

	/// <summary>
	/// Re-enables Update and drops the stored velocity, so the first step after a reset cannot see
	/// a sign flip.
	/// </summary>
	public void Reset()
	{
		_lastBallVelocity = Vector2.zero;
		ClearCollisions();
		IsEnabled = true;
	}

	private bool _collisionWithPudExist;

	private bool _collisionWithWallExist;

	private CourtSide? _pudCourtSide;

	private WallType? _wallType;

	/// <summary>
	/// Ball velocity from the previous Update; a sign change against the current velocity marks a
	/// bounce.
	/// </summary>
	private Vector2 _lastBallVelocity = new Vector2(0.0f, 0.0f);
	
	public void ClearCollisions()
	{
		_collisionWithPudExist = false;
		_collisionWithWallExist = false;
		_pudCourtSide = null;
		_wallType = null;
	}

	public void SavePudCollision(CourtSide pudCourtSide)
	{
		_collisionWithPudExist = true;
		_pudCourtSide = pudCourtSide;
	}

	public void SaveWallCollision(WallType wallType)
	{
		_collisionWithWallExist = true;
		_wallType = wallType;
	}

	public void Update()
	{
		if (!IsEnabled)
		{
			return;
		}
		
		if (!_collisionWithPudExist)
		{
			DetectPotentialCollisionWithPud();
		}

		// Stored after detection, so the next Update compares against this step's velocity.
		_lastBallVelocity = _ballRigidbody2D.velocity;
	}

	protected void DetectPotentialCollisionWithPud()
	{
		Vector2 ballPosition = _ballTransform.position;
		Vector2 pudPosition = Vector2.zero;

		float pudScale = 1f;

		bool suspensionDetected = false;

		CourtSide pudCourtSide = CourtSide.Undefined;

		if (_pudLeftIsLocal)
		{
			// Left paddle: the ball was moving left and now moves right; float.Epsilon keeps zero
			// velocity from counting as either direction.
			if (_lastBallVelocity.x < -float.Epsilon && _ballRigidbody2D.velocity.x > float.Epsilon)
			{
				pudCourtSide = CourtSide.Left;
				pudPosition = _pudLeftTransform.position;
				pudScale = _pudLeftFatAssRatio;
			
				InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.BallBehaviour, string.Format("VELOCITY REVERSED -/+   {0} # {1}", ballPosition.x.ToString("G6"), pudPosition.x.ToString("G6")));
				// Example: radius 0.5, paddle x -8, velocity x 4, fixedDeltaTime 0.02 gives a
				// limit of -8 + 1.15 + 0.08 = -6.77, so a ball at x -7 counts as close.
				if (ballPosition.x < pudPosition.x + _ballRadius*2.3f + _ballRigidbody2D.velocity.x*Time.fixedDeltaTime)
				{
					InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.BallBehaviour, "HORIZONTAL PROXIMITY");
				
					suspensionDetected = true;
				}
			}
		}

		// If both paddles are local and match in one step, the right side overwrites pudCourtSide,
		// pudPosition and pudScale.
		if (_pudRightIsLocal)
		{
			if (_lastBallVelocity.x > float.Epsilon && _ballRigidbody2D.velocity.x < -float.Epsilon)
			{
				pudCourtSide = CourtSide.Right;
				pudPosition = _pudRightTransform.position;
				pudScale = _pudRightFatAssRatio;
				
				InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.BallBehaviour, string.Format("VELOCITY REVERSED +/-   {0} # {1}", ballPosition.x.ToString("G6"), pudPosition.x.ToString("G6")));
				if (ballPosition.x > pudPosition.x - _ballRadius*2.3f + _ballRigidbody2D.velocity.x*Time.fixedDeltaTime)
				{
					InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.BallBehaviour, "HORIZONTAL PROXIMITY");

					suspensionDetected = true;
				}
			}
		}

		if (suspensionDetected)
		{
			// Example: pudScale 1 and radius 0.5 give 0.839780 + about 0.354 * 2.3 ≈ 1.65, plus
			// the distance the ball moves vertically in one fixed step.
			if (Mathf.Abs(ballPosition.y - pudPosition.y) < 0.839780f * pudScale + _pudEdgeReverseBounceBallRadius*2.3f + Mathf.Abs(_ballRigidbody2D.velocity.y) * Time.fixedDeltaTime)
			{
				InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.BallBehaviour, "VERTICAL PROXIMITY");

				_pudCourtSide = pudCourtSide;
				_collisionWithPudExist = true;
			}
		}
	}

	public void DetectCollisionWithPud(System.Action<CourtSide> onCollision)
	{
		if (_collisionWithPudExist)
		{
			// Value cannot be null here, because every path that sets the flag also sets the side.
			onCollision(_pudCourtSide.Value);
		}
	}
	
	public void DetectCollisionWithWall(System.Action<WallType> onCollision)
	{
		if (_collisionWithWallExist)
		{
			onCollision(_wallType.Value);
		}
	}
}
