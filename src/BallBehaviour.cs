using System;
using System.Collections.Generic;
using Mathematics;
using UnityEngine;

/// <summary>
/// Drives a networked ball each physics step. Collisions reported by Unity are routed through a
/// BallCollisionProxy, whose callbacks set flags. The flags are handled, along with any queued
/// remote state. Then speed, spin, inclination and rotation corrections are applied, and rendering
/// is updated.
/// </summary>
public class BallBehaviour : MonoBehaviour
{
    /// <summary>
    /// Both the base and the powered-up magnitudes in ExpectedVelocityMagnitude are clamped to this
    /// 1..32 range.
    /// </summary>
    private const float MinVelocityMagnitude = 1f;
    private const float MaxVelocityMagnitude = 32f;
    /// <summary>
    /// Rigidbody2D angular velocity is in degrees per second; going above this counts as a super
    /// spin and is clamped.
    /// </summary>
    private const float MaxAngularVelocityMagnitue = 3900f;
    /// <summary>
    /// The serve speed is scaled down by this ratio, and the first pud hit divides it back out: a
    /// setup speed of 10 serves at 6 and returns to 10 on the first hit.
    /// </summary>
    private const float InitialSlowDownRatio = 0.6f;
    /// <summary>
    /// Divided by fixedDeltaTime before it is added, so with a 0.02 s step each change of hitting
    /// side adds 0.0034 / 0.02 = 0.17 to the base speed.
    /// </summary>
    private const float PudHitSpeedUpValue = 0.0034f;
    private const float SpinDeviationRatio = 0.019f;
    /// <summary>
    /// Spin deflection ramps from nothing at 1.8 units travelled since the last contact to full
    /// strength at 4.7 units.
    /// </summary>
    private const float SpinActivationMinDistanceFromHit = 1.8f;
    private const float SpinActivationMaxDistanceFromHit = 4.7f;
    /// <summary>
    /// The counter must exceed this value, so a fourth alternating wall bounce triggers the angular
    /// damping.
    /// </summary>
    private const int BetweenOpositeWallsBounceCountMax = 3;
    private const float WithoutHitTimeMax = 1.1f;

    public GameObject ballRenderer;
    private Transform _transform;
    private Rigidbody2D _rigidbody2D;
    private Transform _rendererTransform;
    private Animator _rendererAnimator;
    private CircleCollider2D _collider;
    private TrailRenderer _trailRenderer;
    /// <summary>
    /// Set by OnCollisionWithPud during the proxy's detection and cleared by
    /// CheckForLocalCollisionWithPudDetection later in the same FixedUpdate.
    /// </summary>
    private bool _collisionWithPudDetected;
    /// <summary>
    /// The receive handler and the server block only store a message here; it is applied and
    /// cleared inside FixedUpdate, so if several arrive between steps only the last one is applied.
    /// </summary>
    private BallDataOnCollisionWithPudMessage _lastBallDataOnCollisionWithPudMessage;
    /// <summary>
    /// Stays null until InitializeMovement or a movement-initialization message creates it; a new
    /// instance is created for each serve.
    /// </summary>
    private ExpectedVelocityMagnitude _expectedVelocityMagnitude;
    /// <summary>
    /// Not reset on a new serve, so the first hit of a rally only gets the side-change speed-up if
    /// the hitting side differs from the last one.
    /// </summary>
    private CourtSide _lastHitedPudCourtSide;
    private bool _inclinationCorrectionRequested;
    private bool _rotationCorrectionAfterWallHitRequested;
    private WallType _lastHitedWall;
    /// <summary>
    /// Counts consecutive bounces that alternate between walls; hitting the same wall twice resets
    /// it to 0.
    /// </summary>
    private byte _betweenOpositeWallsBounceCount;
    /// <summary>
    /// Starts at 0, so spin adds no deflection until a pud hit or synced state sets it;
    /// InitializeMovement does not clear it.
    /// </summary>
    private float _crazyBallRatio;
    /// <summary>
    /// Zeroed on every pud or wall contact and on remote sync; it drives the spin ramp.
    /// </summary>
    private float _distanceSinceHitOrReset;
    /// <summary>
    /// Also zeroed by UpdateRotationCorrectionBehaviour after it damps rotation, so that damping
    /// repeats at most once every 1.1 s without contact.
    /// </summary>
    private float _timeSinceHitOrReset;
    private bool _firstPudHitOccured;
    private CourtSide _lastGoalLoserCourtSide;

    /// <summary>
    /// Drives the server-only block in FixedUpdate; it is reset by contacts, by remote sync and by
    /// the ActionInProgress setter.
    /// </summary>
    private float _timeSinceHit;
    private bool _actionInProgress;

    public bool ActionInProgress
    {
        get
        {
            return _actionInProgress;
        }
        set
        {
            _actionInProgress = value;
            // Any assignment, including setting the same value again, restarts the 4-second wait
            // of the server block.
            _timeSinceHit = 0f;
        }
    }

    private NetworkMatchCreatorAdapter _networkMatchCreatorAdapter;

    private PudBehaviour _pudLeft;
    private PudBehaviour _pudRight;

    /// <summary>
    /// Captures each side's powerup type once in SetPuds; it is used to pick the trail material for
    /// the side that hit last.
    /// </summary>
    private Dictionary<CourtSide, PowerupType> _pudPowerups;

    private BallCollisionProxy _collisionProxy;

    /// <summary>
    /// Only incremented, never decremented, by the code here; it counts physics steps in which the
    /// spin limit was exceeded.
    /// </summary>
    private int _superSpinCount;

    public int SuperSpinCount
    {
        get
        {
            return _superSpinCount;
        }
    }

    // Use this for initialization
    private void Start()
    {
        _transform = transform;
        _rigidbody2D = rigidbody2D;
        _rendererAnimator = ballRenderer.GetComponent<Animator>();
        _rendererTransform = ballRenderer.transform;

        _collider = GetComponent<CircleCollider2D>();

        _trailRenderer = GetComponentInChildren<TrailRenderer>();
        // The trail draws on the "DynamicObjects" sorting layer at order 5.
        _trailRenderer.sortingLayerName = "DynamicObjects";
        _trailRenderer.sortingOrder = 5;

        // OnDestroy removes these same two handlers.
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.BallDataOnMovementInitializationMessageReceived += MatchMessageTransciever_BallDataOnMovementInitializationMessageReceived;
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.BallDataOnCollisionWithPudMessageReceived += MatchMessageTransciever_BallDataOnCollisionWithPudReceived;
    }

    private void FixedUpdate()
    {
        // The proxy is created lazily, on the first step after SetPuds has supplied both puds;
        // until then no contact is routed or reset.
        if (_collisionProxy == null && _pudLeft != null && _pudRight != null)
        {
            _collisionProxy = new BallCollisionProxy(this, _pudLeft, _pudRight, _pudLeft.FatAssRatio, _pudRight.FatAssRatio);
        }

        if (_collisionProxy != null)
        {
            // Detection runs before ClearCollisions. This way OnCollisionWithPud and
            // OnCollisionWithWall set their flags before the checks below read them in the same
            // step.
            _collisionProxy.Update();
            _collisionProxy.DetectCollisionWithPud(OnCollisionWithPud);
            _collisionProxy.DetectCollisionWithWall(OnCollisionWithWall);
            _collisionProxy.ClearCollisions();
        }

        #region the FAKE!
        // This block runs only on the server, once a rally has been in progress for more than 4
        // seconds since the last hit. It queues a left-pud state for this machine and sends the
        // same state to the other player.
        if (ActionInProgress && _timeSinceHit > 4f && _networkMatchCreatorAdapter != null && _networkMatchCreatorAdapter.IsServer)
        {
            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.BallBehaviour, "FAKE FAKE FAKE");

            // CheckForRemoteCollisionWithPudDetection applies this message later in the same step,
            // and that resets _timeSinceHit. The block therefore waits another 4 seconds before it
            // fires again.
            _lastBallDataOnCollisionWithPudMessage = new BallDataOnCollisionWithPudMessage()
            {
                Position = new Vector2(-3.26f, -1.13f),
                Velocity = -new Vector2(-3.26f, -1.13f).normalized * _expectedVelocityMagnitude.OriginalValue,
                Rotation = _transform.rotation,
                AngularVelocity = 0f,
                ExpectedVelocityMagnitudeOriginalValue = _expectedVelocityMagnitude.OriginalValue,
                ExpectedVelocityMagnitudeValue = _expectedVelocityMagnitude.OriginalValue,
                LastHitedPudCourtSide = CourtSide.Left,
                InclinationCorrectionRequested = false,
                RotationCorrectionAfterWallHitRequested = false,
                LastHitedWall = WallType.Undefined,
                BetweenOpositeWallsBounceCount = 0,
                CrazyBallRatio = _pudLeft.CrazyBallRatio
            };

            MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.SendBallDataOnCollisionWithPud(_lastBallDataOnCollisionWithPudMessage);
        }
        #endregion

        // Local handling runs first, so if a remote message is also pending, its state overrides
        // the local result for this step.
        CheckForLocalCollisionWithPudDetection();
        CheckForRemoteCollisionWithPudDetection();

        // Measurements run before the corrections, so the spin ramp already includes this step's
        // travel.
        MakeMeasurements();

        // The speed is forced to the expected magnitude first, and spin then adds a sideways push.
        // The magnitude at the end of the step can therefore differ slightly, and it is restored
        // on the next step.
        UpdateVelocityClampBehaviour();
        UpdateAngularVelocityClampBehaviour();
        UpdateSpinBehaviour();
        UpdateInclinationCorrectionBehaviour();
        UpdateRotationCorrectionBehaviour();

        // Rendering is updated last, so it reflects the final velocity of the step.
        UpdateLocalRotation();
        UpdateAnimationSpeed();
    }

    private void OnDestroy()
    {
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.BallDataOnMovementInitializationMessageReceived -= MatchMessageTransciever_BallDataOnMovementInitializationMessageReceived;
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.BallDataOnCollisionWithPudMessageReceived -= MatchMessageTransciever_BallDataOnCollisionWithPudReceived;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Before the proxy exists, contacts neither reset the hit timers nor raise
        // CollisionEntered2D.
        if (_collisionProxy != null)
        {
            var collisionPudBehaviour = collision.gameObject.GetComponent<PudBehaviour>();
            if (collisionPudBehaviour != null)
            {
                _collisionProxy.SavePudCollision(collisionPudBehaviour.CourtSide);
            }
            else if (collision.gameObject.name == "WallTop")
            {
                _collisionProxy.SaveWallCollision(WallType.Top);
            }
            else if (collision.gameObject.name == "WallBottom")
            {
                _collisionProxy.SaveWallCollision(WallType.Bottom);
            }
            else
            {
                throw new InvalidOperationException("Ball is expected to collide with pud or wall only.");
            }

            // Every pud or wall contact restarts the spin ramp and the hit timers, so spin builds
            // up again after each wall bounce.
            _distanceSinceHitOrReset = 0f;
            _timeSinceHitOrReset = 0f;
            _timeSinceHit = 0f;

            RaiseCollisionEntered2D(collision);
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Any trigger whose name begins with "Goal" stops the proxy from reporting further
        // contacts; TriggerEntered2D is raised for every trigger regardless.
        if (collider.gameObject.name.StartsWith("Goal"))
        {
            if (_collisionProxy != null)
            {
                _collisionProxy.IsEnabled = false;
            }
        }

        RaiseTriggerEntered2D(collider);
    }

    private void MatchMessageTransciever_BallDataOnMovementInitializationMessageReceived(object sender, EventArgs<BallDataOnMovementInitializationMessage> e)
    {

        // Receivers apply the server's serve. The position is not set here, and the
        // single-argument constructor gives a Value equal to the clamped base speed.
        if (_collisionProxy != null)
        {
            _collisionProxy.Reset();
        }

        BallDataOnMovementInitializationMessage message = e.Data;

        _rigidbody2D.velocity = message.Velocity;
        _expectedVelocityMagnitude = new ExpectedVelocityMagnitude(message.ExpectedVelocityMagnitudeOriginalValue);
        _firstPudHitOccured = false;
        _trailRenderer.enabled = true;
        _trailRenderer.material = GameControllerBehaviour.BallMaterials[PowerupType.None];
    }

    private void MatchMessageTransciever_BallDataOnCollisionWithPudReceived(object sender, EventArgs<BallDataOnCollisionWithPudMessage> e)
    {
        BallDataOnCollisionWithPudMessage message = e.Data;

        _lastBallDataOnCollisionWithPudMessage = message;
    }

    public void SetNetworkMatchCreatorAdapter(NetworkMatchCreatorAdapter networkMatchCreatorAdapter)
    {
        _networkMatchCreatorAdapter = networkMatchCreatorAdapter;
    }

    public void SetPuds(PudBehaviour pudLeft, PudBehaviour pudRight)
    {
        _pudLeft = pudLeft;
        _pudRight = pudRight;

        _pudPowerups = new Dictionary<CourtSide, PowerupType>()
        {
            {CourtSide.Left, _pudLeft.Powerup.Type},
            {CourtSide.Right, _pudRight.Powerup.Type}
        };
    }

    public void CancelMovement()
    {
        // The expected magnitude is kept, but the velocity clamp skips a stationary ball, so it
        // stays still until the next serve.
        _rigidbody2D.velocity = Vector2.zero;
        _rigidbody2D.angularVelocity = 0f;
        _trailRenderer.enabled = false;
    }

    public void InitializePlacement()
    {
        _transform.position = Vector2.zero;
    }

    public void InitializeMovement(StartMatchRequest startMatchRequest)
    {
        if (startMatchRequest == null)
        {
            throw new ArgumentNullException("startMatchRequest");
        }

        bool noNetwork = (_networkMatchCreatorAdapter == null);
        bool serverOrSingleplayer = noNetwork || _networkMatchCreatorAdapter.IsServer;

        // Network clients do nothing here and wait for the server's initialization message
        // instead.
        if (serverOrSingleplayer)
        {
            if (_collisionProxy != null)
            {
                _collisionProxy.Reset();
            }

            StartMatchBallSetup startMatchBallSetup = startMatchRequest.BallSetup;

            // A uniform angle between the minimum and maximum with a random sign: with min 10, max
            // 30 and a random value of 0.5, this gives 20, or -20 after the sign is applied.
            float yInclination = startMatchBallSetup.MinInclination + UnityEngine.Random.value * (startMatchBallSetup.MaxInclination - startMatchBallSetup.MinInclination);
            yInclination *= Math1D.RandomSign();

            Vector2 initialDirection;

            // The serve heads toward the side that lost the last goal: Left gives -x, Right gives
            // +x, and Undefined picks a random side.
            switch (_lastGoalLoserCourtSide)
            {
                case CourtSide.Undefined:
                    initialDirection = new Vector2(Math1D.RandomSign(), 0f);
                    break;
                case CourtSide.Left:
                    initialDirection = -Vector2.right;
                    break;
                case CourtSide.Right:
                    initialDirection = Vector2.right;
                    break;
                default:
                    throw new InvalidOperationException("Invalid court side.");
            }

            initialDirection = Quaternion.AngleAxis(yInclination, Vector3.forward) * initialDirection;

            // With a setup speed of 10, the base speed and Value are both 6 until the first pud
            // hit.
            _expectedVelocityMagnitude = new ExpectedVelocityMagnitude(startMatchBallSetup.VelocityMagnitude * InitialSlowDownRatio);
            _rigidbody2D.velocity = initialDirection * _expectedVelocityMagnitude.OriginalValue;
            _firstPudHitOccured = false;
            _trailRenderer.enabled = true;
            _trailRenderer.material = GameControllerBehaviour.BallMaterials[PowerupType.None];

            // Only a networked server sends the serve; a singleplayer game keeps it local.
            if (!noNetwork)
            {
                var message = new BallDataOnMovementInitializationMessage()
                {
                    Velocity = _rigidbody2D.velocity,
                    ExpectedVelocityMagnitudeOriginalValue = _expectedVelocityMagnitude.OriginalValue,
                };

                MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.SendBallDataOnMovementInitialization(message);
            }
        }
    }

    public void SetLastGoalLoserCourtSide(CourtSide lastGoalLoserCourtSide)
    {
        _lastGoalLoserCourtSide = lastGoalLoserCourtSide;
    }

    #region Events
    public event EventHandler<BallPudCollisionEventArgs> CollisionWithPudDetected;

    protected void RaiseCollisionWithPudDetected(CourtSide pudCourtSide)
    {
        // The handler is copied into a local first, so an unsubscribe between the null check and
        // the call cannot cause a null call.
        var handler = CollisionWithPudDetected;
        if (handler != null)
        {
            handler(this, new BallPudCollisionEventArgs() { PudCourtSide = pudCourtSide });
        }
    }

    public event EventHandler<CollisionEntered2DEventArgs> CollisionEntered2D;

    protected void RaiseCollisionEntered2D(Collision2D collision)
    {
        var handler = CollisionEntered2D;
        if (handler != null)
        {
            handler(this, new CollisionEntered2DEventArgs() { Collision = collision });
        }
    }

    public event EventHandler<TriggerEntered2DEventArgs> TriggerEntered2D;

    protected void RaiseTriggerEntered2D(Collider2D collider)
    {
        var handler = TriggerEntered2D;
        if (handler != null)
        {
            handler(this, new TriggerEntered2DEventArgs() { Collider = collider });
        }
    }
    #endregion

    #region Implementation
    protected void MakeMeasurements()
    {
        // Travel is approximated as speed times the step: 10 units/s over 0.02 s adds 0.2.
        var distanceSinceLastFixedUpdate = _rigidbody2D.velocity.magnitude * Time.fixedDeltaTime;
        _distanceSinceHitOrReset += distanceSinceLastFixedUpdate;
        _timeSinceHitOrReset += Time.fixedDeltaTime;
        _timeSinceHit += Time.fixedDeltaTime;
    }

    protected void UpdateVelocityClampBehaviour()
    {
        // A stationary ball is left as it is; otherwise only the direction is kept and the
        // magnitude is set to the expected Value.
        if (_rigidbody2D.velocity.magnitude > Single.Epsilon)
        {
            _rigidbody2D.velocity = _rigidbody2D.velocity.normalized * _expectedVelocityMagnitude.Value;
        }
    }

    protected void UpdateAngularVelocityClampBehaviour()
    {
        if (Mathf.Abs(_rigidbody2D.angularVelocity) > MaxAngularVelocityMagnitue)
        {
            // After clamping, the speed equals the limit exactly, so the count only rises again if
            // physics pushes it above the limit once more.
            _superSpinCount++;
            _rigidbody2D.angularVelocity = Mathf.Clamp(_rigidbody2D.angularVelocity, -MaxAngularVelocityMagnitue, MaxAngularVelocityMagnitue);
        }
    }

    protected void UpdateSpinBehaviour()
    {
        float spinRatio;

        if (_crazyBallRatio > 1f)
        {
            float minDistance = SpinActivationMinDistanceFromHit;
            float maxDistance = SpinActivationMaxDistanceFromHit;
            minDistance /= _crazyBallRatio;
            maxDistance /= _crazyBallRatio;

            // In crazy mode the ramp distances shrink by the ratio and spin never drops below 10%:
            // with a ratio of 2 the ramp spans 0.9 to 2.35, and at distance 0 the spin ratio is
            // 0.1.
            spinRatio = 0.1f + 0.9f * Mathf.InverseLerp(minDistance, maxDistance, _distanceSinceHitOrReset);
        }
        else
        {
            // Normal ramp: 0 at or below 1.8 and 1 at or beyond 4.7; at 3.25 it is 0.5.
            spinRatio = Mathf.InverseLerp(SpinActivationMinDistanceFromHit, SpinActivationMaxDistanceFromHit, _distanceSinceHitOrReset);
        }

        Vector3 velocity = _rigidbody2D.velocity;
        Vector3 angularVelocity = Vector3.forward * _rigidbody2D.angularVelocity * Mathf.Deg2Rad;

        // Negating v × (0,0,k) gives k times v turned 90° counter-clockwise: for v = (10,0) the
        // push is (0,10k), so positive angular velocity bends the path toward the left of travel.
        Vector3 deviation = -Vector3.Cross(velocity, _collider.radius * angularVelocity / (2f * Mathf.PI));
        // The crazy-ball ratio scales the push a second time, so a ratio of 0 before the first hit
        // removes the deflection entirely.
        _rigidbody2D.velocity += (Vector2)deviation * SpinDeviationRatio * spinRatio * _crazyBallRatio;
    }

    protected void UpdateInclinationCorrectionBehaviour()
    {
        if (_inclinationCorrectionRequested)
        {
            // The flag is cleared at once, so each wall hit causes at most one correction.
            _inclinationCorrectionRequested = false;

            float angle = Math2D.AngleInDeg(Vector2.up, _rigidbody2D.velocity);

            float inclination;
            // Angles between 72° and 108° from up are left alone. Outside that band, the offset to
            // the nearest band edge is taken and scaled by 0.66: an angle of 130 gives -22 and a
            // rotation of -14.52°, and 40 gives 32 and a rotation of 21.12°.
            if (Mathf.Abs(angle) > 90f + 18f)
            {
                if (angle > 0f)
                {
                    inclination = 90f + 18f - angle;
                }
                else
                {
                    inclination = -90f - 18f - angle;
                }
            }
            else if (Mathf.Abs(angle) < 90f - 18f)
            {
                if (angle > 0f)
                {
                    inclination = 90f - 18f - angle;
                }
                else
                {
                    inclination = -90f + 18f - angle;
                }
            }
            else
            {
                inclination = 0f;
            }

            inclination *= 0.66f;

            Quaternion rotation = Quaternion.AngleAxis(inclination, Vector3.forward);
            // A rotation about z keeps the speed and changes only the direction.
            _rigidbody2D.velocity = rotation * _rigidbody2D.velocity;
        }
    }

    protected void UpdateRotationCorrectionBehaviour()
    {
        if (_rotationCorrectionAfterWallHitRequested)
        {
            _rotationCorrectionAfterWallHitRequested = false;

            // Each wall hit removes 10% of the spin once.
            _rigidbody2D.angularVelocity *= 0.9f;
        }

        // After a fourth alternating bounce, or 1.1 s without contact, spin is divided by 1.5
        // (3000 becomes 2000) and both triggers reset.
        if (_betweenOpositeWallsBounceCount > BetweenOpositeWallsBounceCountMax || _timeSinceHitOrReset > WithoutHitTimeMax)
        {
            _rigidbody2D.angularVelocity /= 1.5f;

            _betweenOpositeWallsBounceCount = 0;
            _timeSinceHitOrReset = 0f;
        }
    }

    protected void UpdateLocalRotation()
    {
        Vector2 velocity = _rigidbody2D.velocity;
        // A stationary ball keeps its last sprite heading.
        if (velocity.magnitude > Single.Epsilon)
        {
            // the sprite is to rotate in the position of its local right
            float angle = Math2D.AngleInDeg(Vector2.right, velocity);

            _rendererTransform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }
    }

    protected void UpdateAnimationSpeed()
    {
        Vector2 velocity = _rigidbody2D.velocity;
        float ballRadius = _collider.radius;  // this is in game units, which represent decimeters

        float revolutionsPerSecond = velocity.magnitude / (ballRadius * 2f * Mathf.PI);   // revolutions == nr of full circles, so 1f means 1 full circle

        // For example, a speed of 10 with radius 0.5 gives 10 / 3.1416 ≈ 3.18 revolutions per
        // second, so the animator speed is 3.18 × 0.12 ≈ 0.38.
        _rendererAnimator.speed = revolutionsPerSecond * 0.06f / 0.5f;
    }

    protected void OnCollisionWithPud(CourtSide pudCourtSide)
    {
        InternalDebug.Log(DebugLogLevel.Trace, DebugLogTag.BallBehaviour, pudCourtSide.ToString());

        // Court sides other than Left and Right are ignored.
        switch (pudCourtSide)
        {
            case CourtSide.Left:
                OnCollisionWithPud(_pudLeft);
                break;
            case CourtSide.Right:
                OnCollisionWithPud(_pudRight);
                break;
        }
    }

    protected void OnCollisionWithPud(PudBehaviour pudBehaviour)
    {
        _collisionWithPudDetected = true;

        // The first hit undoes the serve slowdown. A base speed of 6 becomes 10, and with a
        // SpeedUpRatio of 1.2 the Value becomes 12.
        if (!_firstPudHitOccured)
        {
            _firstPudHitOccured = true;

            _rigidbody2D.velocity /= InitialSlowDownRatio;
            _expectedVelocityMagnitude.MultiplyValue(1f / InitialSlowDownRatio, pudBehaviour.SpeedUpRatio);
        }

        // Only a change of hitting side speeds the ball up: 10 becomes 10.17 and the Value 12.204,
        // while repeated hits by the same pud add nothing.
        if (_lastHitedPudCourtSide != pudBehaviour.CourtSide)
        {
            _expectedVelocityMagnitude.AddValue(PudHitSpeedUpValue / Time.fixedDeltaTime, pudBehaviour.SpeedUpRatio);
        }
        _lastHitedPudCourtSide = pudBehaviour.CourtSide;
        // A pud hit discards pending wall corrections and restarts the alternating-wall counting.
        _inclinationCorrectionRequested = false;
        _rotationCorrectionAfterWallHitRequested = false;
        _lastHitedWall = WallType.Undefined;
        _betweenOpositeWallsBounceCount = 0;
        _crazyBallRatio = pudBehaviour.CrazyBallRatio;

        _trailRenderer.material = GameControllerBehaviour.BallMaterials[_pudPowerups[_lastHitedPudCourtSide]];
    }

    protected void OnCollisionWithWall(WallType wallType)
    {
        _inclinationCorrectionRequested = true;
        _rotationCorrectionAfterWallHitRequested = true;

        if (wallType != _lastHitedWall)
        {
            _betweenOpositeWallsBounceCount++;
        }
        else
        {
            _betweenOpositeWallsBounceCount = 0;
        }

        _lastHitedWall = wallType;
    }

    protected void CheckForLocalCollisionWithPudDetection()
    {
        if (_collisionWithPudDetected)
        {
            // If the left pud has a nonzero renderer displacement, the ball's x is shifted by
            // minus that amount before listeners see the hit and before its state is sent.
            if (_lastHitedPudCourtSide == CourtSide.Left && Mathf.Abs(_pudLeft.FakeOnlineRendererDisplacement) > float.Epsilon)
            {
                _transform.position = new Vector3(_transform.position.x - _pudLeft.FakeOnlineRendererDisplacement, _transform.position.y, 0f);
            }

            RaiseCollisionWithPudDetected(_lastHitedPudCourtSide);

            // Both server and client send their local hit, so each peer's own contacts become
            // authoritative for the other.
            if (_networkMatchCreatorAdapter != null && _networkMatchCreatorAdapter.IsServerOrClient)
            {
                SendBallDataOnCollisionWithPudMessage();
            }

            // Clearing the flag here means each detected hit is reported and sent only once.
            _collisionWithPudDetected = false;
        }
    }

    protected void CheckForRemoteCollisionWithPudDetection()
    {
        if (_lastBallDataOnCollisionWithPudMessage != null)
        {
            HandleBallDataOnCollisionWithPudMessage(_lastBallDataOnCollisionWithPudMessage);

            _lastBallDataOnCollisionWithPudMessage = null;
        }
    }

    protected void SendBallDataOnCollisionWithPudMessage()
    {
        // The state is taken after OnCollisionWithPud's speed-ups, so the receiver gets the
        // post-hit speeds directly.
        var message = new BallDataOnCollisionWithPudMessage()
        {
            Position = _transform.position,
            Velocity = _rigidbody2D.velocity,
            Rotation = _transform.rotation,
            AngularVelocity = _rigidbody2D.angularVelocity,
            ExpectedVelocityMagnitudeOriginalValue = _expectedVelocityMagnitude.OriginalValue,
            ExpectedVelocityMagnitudeValue = _expectedVelocityMagnitude.Value,
            LastHitedPudCourtSide = _lastHitedPudCourtSide,
            InclinationCorrectionRequested = _inclinationCorrectionRequested,
            RotationCorrectionAfterWallHitRequested = _rotationCorrectionAfterWallHitRequested,
            LastHitedWall = _lastHitedWall,
            BetweenOpositeWallsBounceCount = _betweenOpositeWallsBounceCount,
            CrazyBallRatio = _crazyBallRatio
        };
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.SendBallDataOnCollisionWithPud(message);
    }

    /// <summary>
    /// The remote state replaces local position, motion, counters and crazy-ball ratio, then resets
    /// the hit timers just as a local contact would.
    /// </summary>
    protected void HandleBallDataOnCollisionWithPudMessage(BallDataOnCollisionWithPudMessage message)
    {
        // The two-value constructor copies both magnitudes without clamping, so the sender's
        // powered-up Value is used as it is.
        NetSyncOnCollision(message.Position, message.Velocity, message.Rotation, message.AngularVelocity, new ExpectedVelocityMagnitude(message.ExpectedVelocityMagnitudeOriginalValue, message.ExpectedVelocityMagnitudeValue), message.LastHitedPudCourtSide, message.InclinationCorrectionRequested, message.RotationCorrectionAfterWallHitRequested, message.LastHitedWall, message.BetweenOpositeWallsBounceCount);
        _distanceSinceHitOrReset = 0f;
        _timeSinceHitOrReset = 0f;
        _timeSinceHit = 0f;
        // Marks the first hit as done, so the receiver does not apply the 1/0.6 speed-up again on
        // its next local hit.
        _firstPudHitOccured = true;
        _crazyBallRatio = message.CrazyBallRatio;

        _trailRenderer.material = GameControllerBehaviour.BallMaterials[_pudPowerups[_lastHitedPudCourtSide]];
    }

    protected void NetSyncOnCollision(Vector3 position, Vector3 velocity, Quaternion rotation, float angularVelocity, ExpectedVelocityMagnitude expectedVelocityMagnitude, CourtSide lastHitedPudCourtSide, bool inclinationCorrectionRequested, bool rotationCorrectionAfterWallHitRequested, WallType lastHitedWall, byte betweenOpositeWallsBounceCount)
    {
        _transform.position = position;
        _rigidbody2D.velocity = velocity;
        _transform.rotation = rotation;
        _rigidbody2D.angularVelocity = angularVelocity;
        _expectedVelocityMagnitude = expectedVelocityMagnitude;
        _lastHitedPudCourtSide = lastHitedPudCourtSide;
        _inclinationCorrectionRequested = inclinationCorrectionRequested;
        _rotationCorrectionAfterWallHitRequested = rotationCorrectionAfterWallHitRequested;
        _lastHitedWall = lastHitedWall;
        _betweenOpositeWallsBounceCount = betweenOpositeWallsBounceCount;

        // Listeners receive remote hits through the same event as local ones.
        RaiseCollisionWithPudDetected(_lastHitedPudCourtSide);
    }
    #endregion

    #region Classes
    /// <summary>
    /// Holds a base speed and the speed actually enforced, which is the base times a powerup ratio;
    /// both are kept within 1..32.
    /// </summary>
    protected class ExpectedVelocityMagnitude
    {
        private float _originalValue;
        private float _value;

        public ExpectedVelocityMagnitude(float originalValue)
        {
            _originalValue = originalValue;
            // With a ratio of 1, Value equals the clamped base speed.
            RecalculateValue(1f);
        }

        /// <summary>
        /// Unlike the other paths, this constructor does not clamp either value.
        /// </summary>
        public ExpectedVelocityMagnitude(float originalValue, float value)
        {
            _originalValue = originalValue;
            _value = value;
        }

        public float OriginalValue
        {
            get
            {
                return _originalValue;
            }
        }

        public float Value
        {
            get
            {
                return _value;
            }
        }

        public void AddValue(float speedUpValue, float powerupRatio)
        {
            _originalValue += speedUpValue;
            // The base is clamped before the ratio is applied: 31.9 + 0.17 becomes 32, and with a
            // ratio of 1.2 the Value of 38.4 is clamped to 32.
            _originalValue = Mathf.Clamp(_originalValue, MinVelocityMagnitude, MaxVelocityMagnitude);

            RecalculateValue(powerupRatio);
        }

        public void MultiplyValue(float speedUpRatio, float powerupRatio)
        {
            _originalValue *= speedUpRatio;
            _originalValue = Mathf.Clamp(_originalValue, MinVelocityMagnitude, MaxVelocityMagnitude);

            RecalculateValue(powerupRatio);
        }

        private void RecalculateValue(float powerupRatio)
        {
            // Value is always recomputed from the already-clamped base, so an earlier ratio does
            // not compound.
            _value = _originalValue * powerupRatio;
            _value = Mathf.Clamp(_value, MinVelocityMagnitude, MaxVelocityMagnitude);
        }
    }
    #endregion
}
