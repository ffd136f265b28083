/*
 * Controls one pud, a kinematic body on a slider joint that follows the touch height, with a
 * rendering group kept inside the same limits. Trail renderers switch with the vertical direction.
 * Setters supply the court side, ball, powerup and optional fake online. Start caches child
 * objects and applies the powerup, and later powerups are applied in Update through a flag. A
 * powerup rescales the pud and collider, sets speed and spin ratios for other code, and picks
 * frames that LateUpdate puts over the animator's sprite.
 */
using System;
using System.Linq;
using Mathematics;
using UnityEngine;

public class PudBehaviour : MonoBehaviour
{
	/// <summary>
	/// Ball hits within 67.5 degrees of the facing vector count; the value is in radians to match
	/// the Math2D.Angle comparison.
	/// </summary>
	private const float BallCollisionThresholdAngle = 67.5f * Mathf.Deg2Rad;
	/// <summary>
	/// A ball speed of this value or more gives the top hit strength, 3.
	/// </summary>
	private const float BallVelocityScaleRange = 6f;
    private const float PudNominalHeight = 1.75f;

	private Transform _transform;
	private Transform _rendererObjectTransform;
	private SpriteRenderer _rendererObjectSpriteRenderer;
	private Rigidbody2D _rigidbody2D;
	private SliderJoint2D _sliderJoint;
	private PolygonCollider2D _polygonCollider2D;
	private Animator _animator;
	private TrailRenderer _trailRendererTop;
	private TrailRenderer _trailRendererBottom;
	private Transform _renderingGroupTransform;
	private float _renderingGroupHorizontalOffset;
	private FakeOnline _fakeOnline;
	private BallBehaviour _ballBehaviour;
	/// <summary>
	/// Unscaled collider points saved in Start; SetFatAss always scales from these, so repeated
	/// powerups do not compound.
	/// </summary>
	private Vector2[] _originalPolygonColliderPath;
	private Vector2 _lastFixedUpdatePosition;
	private Vector2 _lastFixedUpdatePositionDifference;
	private float _initialHorizontalPosition;
	private float _fakeOnlineRendererDisplacement;
	private CourtSide _courtSide;
	private PlayerLocation _playerLocation;
	private Vector2 _facingVector;
	private bool _powerupChanged;
	private Powerup _powerup;
	private string _countryCode;
	private float _fatAssRatio;
	private float _speedUpRatio;
	private float _crazyBallRatio;
	private Sprite[] _powerupedPudAnimationFrames;

	public Transform Transform
	{
		get { return _transform; }
	}

	public float FakeOnlineRendererDisplacement
	{
		get { return _fakeOnlineRendererDisplacement; }
	}

	public CourtSide CourtSide
	{
		get { return _courtSide; }
	}

	public PlayerLocation PlayerLocation
	{
		get { return _playerLocation; }
	}

	public Vector2 FacingVector
	{
		get { return _facingVector; }
	}

	public Powerup Powerup
	{
		get { return _powerup; }
	}

	public string CountryCode
	{
		get { return _countryCode; }
	}

	public float FatAssRatio
	{
		get { return _fatAssRatio; }
	}

	public float SpeedUpRatio
	{
		get { return _speedUpRatio; }
	}

	public float CrazyBallRatio
	{
		get { return _crazyBallRatio; }
	}

	private void Start()
	{
		_transform = transform;

		var childs = GetComponentsInChildren<Transform>();

		// GetComponentsInChildren includes this object itself. The first transform whose name ends
		// in "Renderer" carries the sprite that LateUpdate replaces.
		var rendererObject = Array.Find(childs, t => t.name.EndsWith("Renderer"));
		_rendererObjectTransform = rendererObject.transform;
		_rendererObjectSpriteRenderer = rendererObject.GetComponent<SpriteRenderer>();

		_rigidbody2D = rigidbody2D;
		_sliderJoint = GetComponent<SliderJoint2D>();
		_polygonCollider2D = GetComponent<PolygonCollider2D>();
		_animator = GetComponentInChildren<Animator>();

		_initialHorizontalPosition = _transform.position.x;

		// Kinematic, so collisions do not push the pud; ApplyTouchForLinearVelocity moves it with
		// MovePosition. The joint anchor is pinned at the start position.
		_rigidbody2D.isKinematic = true;
		_sliderJoint.connectedAnchor = (Vector2)transform.position;

		_originalPolygonColliderPath = _polygonCollider2D.points;

		var trailRenderers = GetComponentsInChildren<TrailRenderer>();
		foreach (var item in trailRenderers)
		{
			item.sortingLayerName = "DynamicObjects";
			item.sortingOrder = 4;
		}

		_trailRendererTop = Array.Find(trailRenderers, tr => tr.name.EndsWith("Top"));
		_trailRendererBottom = Array.Find(trailRenderers, tr => tr.name.EndsWith("Bottom"));

		_renderingGroupTransform = Array.Find(childs, t => t.name.Contains("RenderingGroup"));
		_renderingGroupHorizontalOffset = _renderingGroupTransform.position.x - _initialHorizontalPosition;

		_lastFixedUpdatePosition = _rigidbody2D.position;
		_lastFixedUpdatePositionDifference = Vector2.zero;

		_trailRendererTop.enabled = false;
		_trailRendererBottom.enabled = false;

		// Forces the first CheckForPowerupChange to apply _powerup, so SetPowerup must have run
		// before Start.
		_powerupChanged = true;
		CheckForPowerupChange();
	}

	private void Update()
	{
		CheckForPowerupChange();

		var renderOffset = _rendererObjectTransform.position.y;

		var correction = SliderLimitsCorrection();

		// Keeps the rendering group inside the slider range, narrowed or widened by the
		// correction. Its x is rebuilt from the initial position plus the offset scaled by
		// FatAssRatio.
		if (renderOffset < _sliderJoint.limits.min + correction || renderOffset > _sliderJoint.limits.max - correction)
		{
			renderOffset = Mathf.Clamp(renderOffset, _sliderJoint.limits.min + correction, _sliderJoint.limits.max - correction);
			var newPosition = new Vector3(_initialHorizontalPosition + (_renderingGroupHorizontalOffset * FatAssRatio), renderOffset);
			_renderingGroupTransform.position = newPosition;
		}
	}

	private void FixedUpdate()
	{
		if (_fakeOnline != null)
		{
			_fakeOnlineRendererDisplacement = _fakeOnline.PudHorizontalDisplacement(CourtSide);
		}

		var positionDifference = _rigidbody2D.position - _lastFixedUpdatePosition;
		// A product of zero or less means the vertical direction flipped or stopped. Rising shows
		// the bottom trail; falling or standing still shows the top one.
		if (_lastFixedUpdatePositionDifference.y * positionDifference.y <= 0f)
		{
			if (positionDifference.y > 0f)
			{
				_trailRendererTop.enabled = false;
				_trailRendererBottom.enabled = true;
			}
			else
			{
				_trailRendererTop.enabled = true;
				_trailRendererBottom.enabled = false;
			}
		}

		_lastFixedUpdatePositionDifference = positionDifference;
		_lastFixedUpdatePosition = _rigidbody2D.position;
	}

	private void LateUpdate()
	{
		// Runs after the Animator has set this frame's sprite and replaces it with the powerup
		// frame of the same index.
		if (_powerupedPudAnimationFrames != null)
		{
			var spriteName = _rendererObjectSpriteRenderer.sprite.name;

			int spriteNameIndex;
			if (_powerup.Type == PowerupType.Boss)
			{
				spriteNameIndex = 0;
			}
			else
			{
				// The last character of the animated sprite's name must be a digit. A name ending
				// in "2" picks frame 2; any other character makes int.Parse throw. Boss always
				// uses frame 0.
				spriteNameIndex = int.Parse(spriteName.Substring(spriteName.Length - 1));
			}

			var powerupedSprite = _powerupedPudAnimationFrames[spriteNameIndex];
			_rendererObjectSpriteRenderer.sprite = powerupedSprite;
		}
	}

	private void _ballBehaviour_CollisionWithPudDetected(object sender, BallPudCollisionEventArgs e)
	{
		// Every pud subscribed to the ball gets each collision, so only the pud on the reported
		// court side reacts. Hits of strength 0 trigger no animation.
		if (e.PudCourtSide == CourtSide)
		{
			var ballBehaviour = sender as BallBehaviour;

			int ballHitStrength = BallHitStrength(ballBehaviour.gameObject);
			if (ballHitStrength > 0)
			{
				SetPudAnimatorProperties(ballHitStrength);
			}
		}
	}

	public void SetFakeOnline(FakeOnline fakeOnline)
	{
		_fakeOnline = fakeOnline;
	}

	public void SetBall(BallBehaviour ballBehaviour)
	{
		_ballBehaviour = ballBehaviour;
		// Each call adds a subscription, so calling twice runs the handler twice per collision.
		_ballBehaviour.CollisionWithPudDetected += new EventHandler<BallPudCollisionEventArgs>(_ballBehaviour_CollisionWithPudDetected);
	}

	public void SetCourtSide(CourtSide courtSide)
	{
		_courtSide = courtSide;

		// Left faces +x and Right faces -x; BallHitStrength compares ball velocity with this
		// vector. Any other value throws.
		switch (courtSide)
		{
			case CourtSide.Left:
				_facingVector = Vector2.right;
				break;
			case CourtSide.Right:
				_facingVector = -Vector2.right;
				break;
			default:
				throw new ArgumentException("courtSide");
		}
	}

	public void SetPlayerLocation(PlayerLocation playerLocation)
	{
		_playerLocation = playerLocation;
	}

	public void SetPowerup(Powerup powerup)
	{
		// A null powerup becomes a default Powerup. The new powerup takes effect at the next
		// Update, not here.
		_powerup = powerup != null ? powerup : new Powerup();
		_powerupChanged = true;

		InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.PudBehaviour, "PUD " + _courtSide.ToString() + " SetPowerup " + _powerup.Type.ToString() + " " + _powerup.Level.ToString());
	}

	public void SetCountryCode(string countryCode)
	{
		_countryCode = countryCode;
	}

	public void ApplyTouch(bool isActive, Vector2 touchPosition)
	{
		ApplyTouchForLinearVelocity(isActive, touchPosition);
	}

	protected void ApplyTouchForLinearVelocity(bool isActive, Vector2 touchPosition)
	{
		if (isActive)
		{
            var correction = SliderLimitsCorrection();
			var positionY = touchPosition.y;
			// Touch y is clamped to the corrected slider limits. The body and rendering group
			// share this y, but the group's x includes the scaled offset.
			positionY = Mathf.Clamp(positionY, _sliderJoint.limits.min + correction, _sliderJoint.limits.max - correction);
			var pudPosition = new Vector3(_initialHorizontalPosition, positionY);
			var renderingGroupPosition = new Vector3(_initialHorizontalPosition + (_renderingGroupHorizontalOffset * FatAssRatio), positionY);

			// Only on the left side with fake online set does the physics body shift by the fake
			// displacement; the rendering group does not shift.
			if (CourtSide == CourtSide.Left && _fakeOnline != null)
			{
				pudPosition = new Vector3(_initialHorizontalPosition + FakeOnlineRendererDisplacement, positionY);
			}

			_rigidbody2D.MovePosition(pudPosition);
			_renderingGroupTransform.position = renderingGroupPosition;
		}
	}

    protected float SliderLimitsCorrection()
    {
        // Ratio 0.7 (no size powerup) gives (0.7-1)*1.75/2 = -0.2625, which widens the limits;
        // size level 3 (ratio 0.945) gives about -0.048.
        return ((FatAssRatio - 1f) * PudNominalHeight) / 2f;
    }

	protected void SetPudAnimatorProperties(int ballHitStrength)
	{
		_animator.SetTrigger("BallHit");
		_animator.SetInteger("BallHitStrength", ballHitStrength);
	}

	protected int BallHitStrength(GameObject ballGameObject)
	{
		var rigidbody2D = ballGameObject.rigidbody2D;

		var ballVelocity = rigidbody2D.velocity;

		var angle = Math2D.Angle(_facingVector, ballVelocity);
		if (Mathf.Abs(angle) <= BallCollisionThresholdAngle)
		{
            var ballMagnitude = rigidbody2D.velocity.magnitude / BallVelocityScaleRange;
            // Speed 3 gives 3*(3/6) = 1.5, floored to 1; speed 7 is clamped to 3.
            return (int)Mathf.Floor(Mathf.Clamp(3 * ballMagnitude, 0f, 3f));
		}

		return 0;
	}

	protected void CheckForPowerupChange()
	{
		if (_powerupChanged)
		{
			// The flag is cleared before validating, so an invalid level that throws is not
			// retried on every Update.
			_powerupChanged = false;
			ValidatePowerupChange();
			ApplyPowerupChange();
		}
	}

	protected void ValidatePowerupChange()
	{
		if (_powerup.Type != PowerupType.None)
		{
			// Any type other than None needs a level from 1 to 3, including Boss, whose level is
			// otherwise ignored.
			if (_powerup.Level < 1 || _powerup.Level > 3)
			{
				throw new ArgumentException("Invalid level of powerup.");
			}
		}
	}

	protected void ApplyPowerupChange()
	{
		// Each case sets all three ratios, so a previous powerup's effects are reset; Boss uses
		// level 3 for all three. A type not listed leaves the ratios as they were.
		switch (_powerup.Type)
		{
			case PowerupType.None:
				{
					SetFatAss(0);
					SetSpeedBall(0);
					SetCrazyBall(0);
					break;
				}
			case PowerupType.Size:
				{
					SetFatAss(_powerup.Level);
					SetSpeedBall(0);
					SetCrazyBall(0);
					break;
				}
			case PowerupType.Speed:
				{
					SetFatAss(0);
					SetSpeedBall(_powerup.Level);
					SetCrazyBall(0);
					break;
				}
			case PowerupType.Spin:
				{
					SetFatAss(0);
					SetSpeedBall(0);
					SetCrazyBall(_powerup.Level);
					break;
				}
			case PowerupType.Boss:
				{
					SetFatAss(3);
					SetSpeedBall(3);
					SetCrazyBall(3);
					break;
				}
		}

		ApplyPowerupChangeForAnimation();
	}

	protected void ApplyPowerupChangeForAnimation()
	{
		if (_powerup.Type == PowerupType.None)
		{
			_powerupedPudAnimationFrames = null;
		}
		else
		{
			int currentFramesDictionaryIndex;
			if (_powerup.Type == PowerupType.Boss)
			{
				currentFramesDictionaryIndex = 0;
			}
			else
			{
				// Levels 1 to 3 map to frame sets 0 to 2; Boss always uses set 0.
				currentFramesDictionaryIndex = _powerup.Level - 1;
			}

			_powerupedPudAnimationFrames = GameControllerBehaviour.PudSprites[_courtSide][_powerup.Type][currentFramesDictionaryIndex];
		}
	}

	protected void SetFatAss(int level)
	{
		var noLevelScale = 0.7f;
		_fatAssRatio = noLevelScale;
		if (level > 0)
		{
			// Levels 1, 2 and 3 give ratios 0.805, 0.875 and 0.945 (0.7 times 1.15, 1.25 and
			// 1.35).
			_fatAssRatio *= 1.15f + (0.10f * (level - 1));
		}

        var scale = Vector3.one;

		_transform.localScale = scale * _fatAssRatio;

		// Collider x is divided by the ratio to cancel the root scale horizontally, so only the
		// collider's height grows with the ratio.
		var scaleCollider = new Vector2(1 / _fatAssRatio, 1);
		var newPath = new Vector2[_originalPolygonColliderPath.Length];
		for (int i = 0; i < _originalPolygonColliderPath.Length; i++)
		{
			var currentPoint = _originalPolygonColliderPath[i];
			newPath[i] = Vector2.Scale(currentPoint, scaleCollider);
		}
		_polygonCollider2D.SetPath(0, newPath);

		// A local scale of 0.7/ratio offsets the root scale of ratio, so the product of the two
		// stays 0.7.
		_rendererObjectTransform.localScale = scale * noLevelScale / _fatAssRatio;
	}

	protected void SetSpeedBall(int level)
	{
		if (level == 0)
		{
			_speedUpRatio = 1f;
		}
		else
		{
			// Levels 1 to 3 give 1.15, 1.25 and 1.35, and level 0 gives 1; SetCrazyBall uses the
			// same mapping.
			_speedUpRatio = 1.15f + (0.10f * (level - 1));
		}
	}

	protected void SetCrazyBall(int level)
	{
		if (level == 0)
		{
			_crazyBallRatio = 1f;
		}
		else
		{
			_crazyBallRatio = 1.15f + (0.10f * (level - 1));
		}
	}
}
