/*
 * Drives one pud automatically by producing, on each physics step, the touch point exposed through
 * TouchPosition. A state machine built in CreateStateMachine moves through Observe,
 * PredictionDelay, Prediction and SpinAction. Each state's begin and update methods write a target
 * y into the shared ComputerPlayerState, and NewTouchPosition turns that target into a touch
 * point. FixedUpdate must be called once per physics step. It runs the machine, then clears the
 * collision flag raised by the ball's collision event and stores the ball's velocity, which the
 * next step uses to detect an x reversal. How skilled the player is comes only from
 * ComputerPlayerParameters, whose ranges are blended by ball speed.
 */
using System;
using Mathematics;
using UnityEngine;

public class ComputerPlayer
{
    /// <summary>
    /// Ball speeds between these bounds map to a ratio of 0 to 1 in BallVelocityRatio. At or below
    /// 8 the ratio is 0, at or above 16 it is 1, and a speed of 12 gives 0.5.
    /// </summary>
    private const float BallVelocityMagnitudeFloor = 8f;
    private const float BallVelocityMagnitudeCeiling = 16f;

    /// <summary>
    /// Built and started once in the constructor; FixedUpdate advances it.
    /// </summary>
    private readonly StateMachine _logic;
    private readonly ComputerPlayerState _state;
    private readonly ComputerPlayerBallState _ballState;
    private readonly ComputerPlayerSpinActionState _spinActionState;
    private readonly PudBehaviour _pudBehaviour;
    private readonly Rigidbody2D _pudRigidBody;
    private readonly BallBehaviour _ballBehaviour;
    private readonly Rigidbody2D _ballRigidBody;
    private ComputerPlayerParameters _parameters;

    public ComputerPlayer(PudBehaviour pudBehaviour, BallBehaviour ballBehaviour)
        : this(pudBehaviour, ballBehaviour, ComputerPlayerParameters.Default)
    {
    }

    public ComputerPlayer(PudBehaviour pudBehaviour, BallBehaviour ballBehaviour, ComputerPlayerParameters parameters)
    {
        _state = new ComputerPlayerState();
        _ballState = new ComputerPlayerBallState();
        _spinActionState = new ComputerPlayerSpinActionState();

        _pudBehaviour = pudBehaviour;
        _pudRigidBody = pudBehaviour.GetComponent<Rigidbody2D>();
        _ballBehaviour = ballBehaviour;
        _ballRigidBody = ballBehaviour.GetComponent<Rigidbody2D>();
        _parameters = parameters;
        _logic = CreateStateMachine();
        _logic.Start();
        _ballBehaviour.CollisionEntered2D += _ballBehaviour_CollisionEntered2D;
    }

    public Vector2 TouchPosition
    {
        get { return _state.TouchPosition; }
    }

    /// <summary>
    /// Records only the first contact point. The flag stays set until the end of the next
    /// FixedUpdate, so exactly one machine update sees it.
    /// </summary>
    private void _ballBehaviour_CollisionEntered2D(object sender, CollisionEntered2DEventArgs e)
    {
        _ballState.CollisionOccured = true;
        _ballState.LastCollistionPosition = e.Collision.contacts[0].point;
    }

    /// <summary>
    /// The machine must run before the reset and the velocity store. Transitions read
    /// CollisionOccured and compare PreviousBallVelocity with the current velocity, so reversing
    /// these lines would hide every collision and direction change.
    /// </summary>
    public void FixedUpdate()
    {
        _logic.Update();

        _ballState.CollisionOccured = false;
        _ballState.PreviousBallVelocity = _ballRigidBody.velocity;
    }

    /// <summary>
    /// The normal cycle is Observe, PredictionDelay, Prediction, SpinAction, then back to Observe.
    /// From PredictionDelay or Prediction, a ball collision or an x reversal sends the player back
    /// to Observe, which makes it re-predict for the new path.
    /// </summary>
    protected StateMachine CreateStateMachine()
    {
        var stateMachineBuilder = new StateMachineBuilder(new TransitionFactory());

        var stateObserve = stateMachineBuilder.CreateState(KnownStates.Observe,
            ObserveStateBegin,
            ObserveStateUpdate);
        var statePredictionDelay = stateMachineBuilder.CreateState(KnownStates.PredictionDelay,
            PredictionDelayStateBegin,
            PredictionDelayStateUpdate);
        var statePrediction = stateMachineBuilder.CreateState(KnownStates.Prediction,
            PredictionStateBegin,
            PredictionStateUpdate);
        var stateSpinAction = stateMachineBuilder.CreateState(KnownStates.SpinAction,
            SpinStateBegin,
            SpinStateUpdate);

        Func<bool> ballDirectionChangedOrCollisionOccured = () => BallDirectionChanged() || _ballState.CollisionOccured;

        stateMachineBuilder.AddTransition(
            fromState: stateObserve,
            toState: statePredictionDelay,
            switchCondition: () => BallMovesTowardsPudFace());

        stateMachineBuilder.AddTransition(
            fromState: statePredictionDelay,
            toState: stateObserve,
            switchCondition: ballDirectionChangedOrCollisionOccured);

        // PredictionStartTimer grows by fixedDeltaTime in PredictionDelayStateUpdate, so the delay
        // is counted in whole physics steps.
        stateMachineBuilder.AddTransition(
            fromState: statePredictionDelay,
            toState: statePrediction,
            switchCondition: () => _state.PredictionStartTimer > _parameters.PredictionDelay);

        stateMachineBuilder.AddTransition(
            fromState: statePrediction,
            toState: stateObserve,
            switchCondition: ballDirectionChangedOrCollisionOccured);

        stateMachineBuilder.AddTransition(
            fromState: statePrediction,
            toState: stateSpinAction,
            switchCondition: () => SpinActionAllowed());

        stateMachineBuilder.AddTransition(
            fromState: stateSpinAction,
            toState: stateObserve,
            switchCondition: () => _spinActionState.ActionTimer > _spinActionState.ActionTotalTime);

        return stateMachineBuilder.GetStateMachine();
    }

    protected void ObserveStateBegin()
    {
        // Starts from a target mirrored to half the ball's height; a ball at y = 2 gives a target
        // of -1.
        _state.TargetPosition = -0.5f * _ballRigidBody.position.y;
        _state.TouchPosition = NewTouchPosition(false);
    }

    protected void ObserveStateUpdate()
    {
        if (_parameters.MoveInObserveState)
        {
            // A new random target is picked only once the pud has reached the current one, so an
            // observing pud wanders between heights in [-2, 2].
            if (Mathf.Abs(_pudRigidBody.position.y - _state.TargetPosition) < float.Epsilon)
            {
                _state.TargetPosition = UnityEngine.Random.Range(-2f, 2f);
            }
        }

        _state.TouchPosition = NewTouchPosition(false);
    }

    protected void PredictionDelayStateBegin()
    {
        _state.PredictionStartTimer = 0;
        _state.TouchPosition = NewTouchPosition(false);
    }

    protected void PredictionDelayStateUpdate()
    {
        _state.PredictionStartTimer += Time.fixedDeltaTime;
        _state.TouchPosition = NewTouchPosition(false);
    }

    /// <summary>
    /// Chooses once per prediction between a deliberate mistake and a normal prediction. A mistake
    /// shifts the target by a random distance between the min and max radii, with a random sign;
    /// for radii of 1.5 and 4 the shift lies between ±1.5 and ±4, and no inaccuracy offset is
    /// added. A normal prediction aims at the extrapolated ball position plus a random inaccuracy.
    /// </summary>
    protected void PredictionStateBegin()
    {
        float ballVelocityRatio = BallVelocityRatio();
        if (Math1D.TrueWithProbability(_parameters.PredictionMistakeProbability.Lerp(ballVelocityRatio)))
        {
            _state.TargetPosition = CalculateTargetBallPosition();
            _state.InaccuracyOffset = 0f;
            float targetOffset = _parameters.PredictionMistakeMinRadius.Lerp(ballVelocityRatio) + UnityEngine.Random.value * (_parameters.PredictionMistakeMaxRadius.Lerp(ballVelocityRatio) - _parameters.PredictionMistakeMinRadius.Lerp(ballVelocityRatio));
            targetOffset *= Math1D.RandomSign();
            _state.TargetPosition += targetOffset;
            _state.PredictionUpdateTimer = 0f;
        }
        else
        {
            _state.TargetPosition = CalculateTargetBallPosition();
            _state.InaccuracyOffset = CalculateInaccuracyOffset();
            _state.PredictionUpdateTimer = 0f;
        }

        _state.TouchPosition = NewTouchPosition(false);

        // Whether a spin may follow is decided here, once for each prediction, and
        // SpinActionAllowed reads it.
        _spinActionState.Enabled = Math1D.TrueWithProbability(_parameters.SpinProbability.Lerp(ballVelocityRatio));
    }

    protected void PredictionStateUpdate()
    {
        _state.PredictionUpdateTimer += Time.fixedDeltaTime;

        // Corrections run PredictionCorrectionFrequency times a second; at 10 that is every 0.1 s.
        // Each correction moves the target by at most PredictionCorrectionMaxVelocity ×
        // fixedDeltaTime, for example 4 × 0.02 = 0.08. A mistake offset is therefore pulled back
        // toward the true prediction a little at a time.
        if (_state.PredictionUpdateTimer > 1f / _parameters.PredictionCorrectionFrequency)
        {
            _state.PredictionUpdateTimer = 0f;
            float newTargetPosition = CalculateTargetBallPosition() + CalculateInaccuracyOffset();
            float positionDiff = newTargetPosition - _state.TargetPosition;
            float maxTargetPositionChange = _parameters.PredictionCorrectionMaxVelocity * Time.fixedDeltaTime;
            _state.TargetPosition += Mathf.Clamp(positionDiff, -maxTargetPositionChange, maxTargetPositionChange);
        }

        _state.TouchPosition = NewTouchPosition(false);
    }

    /// <summary>
    /// Plans a swing across the predicted point: out to PointA, 0.65 to one random side, then
    /// through to PointB on the opposite side. The total time scales with how long the ball needs
    /// to arrive; at distance 1.2 and speed 12 it is 1.5 × 1.2 / 12 = 0.15 s.
    /// </summary>
    protected void SpinStateBegin()
    {
        float side = Math1D.RandomSign();
        float absDistance = BallAbsDistance();
        float spinActionRadius = 0.65f;
        float offsetY = spinActionRadius * side;
        _spinActionState.ActionTimer = 0;
        _spinActionState.ActionTotalTime = 1.5f * absDistance / _ballRigidBody.velocity.magnitude;
        _spinActionState.Point0 = _pudRigidBody.position.y;
        _spinActionState.PointA = _state.TargetPosition + offsetY;
        _spinActionState.PointB = _state.TargetPosition - offsetY;

        _spinActionState.ActionTimer = 0;
        _state.TouchPosition = NewTouchPosition(false);
    }

    protected void SpinStateUpdate()
    {
        _spinActionState.ActionTimer += Time.fixedDeltaTime;

        // The first third is a linear move-out and the remaining two thirds are the eased swing.
        // With a total of 0.15 s, those phases last 0.05 s and 0.1 s.
        float slowTime = _spinActionState.ActionTotalTime / 3;
        float fastTime = 2 * _spinActionState.ActionTotalTime / 3;

        if (_spinActionState.ActionTimer < slowTime)
        {
            float ratioMoveOut = _spinActionState.ActionTimer / slowTime;
            _state.TargetPosition = Mathf.Lerp(
                _spinActionState.Point0,
                _spinActionState.PointA,
                ratioMoveOut);
        }
        else if (_spinActionState.ActionTimer <= _spinActionState.ActionTotalTime)
        {
            // (timer − slowTime) / fastTime runs from 0 to 1 over the second phase, because
            // slowTime + fastTime equals the total time.
            float ratioMoveIn = (_spinActionState.ActionTimer - slowTime) / fastTime;
            float ratioMoveInFast = SpinActionMoveInSigmoid(ratioMoveIn);
            _state.TargetPosition = Mathf.Lerp(
                _spinActionState.PointA,
                _spinActionState.PointB,
                ratioMoveInFast);
        }

        // The swing is not clamped by MaxVelocity, so the pud can actually reach PointB in time.
        // Past the total time no branch changes the target, and the transition returns the machine
        // to Observe.
        _state.TouchPosition = NewTouchPosition(true);
    }

    /// <summary>
    /// Keeps the pud's x and moves y toward the target plus the inaccuracy offset. Unless
    /// ignoreMaxVelocity is set, the step is capped at MaxVelocity × fixedDeltaTime; for example
    /// 4.42 × 0.02 ≈ 0.088 per step.
    /// </summary>
    protected Vector2 NewTouchPosition(bool ignoreMaxVelocity)
    {
        float distY = _state.TargetPosition + _state.InaccuracyOffset - _pudRigidBody.position.y;
        float resultDistY;
        if (ignoreMaxVelocity)
        {
            resultDistY = distY;
        }
        else
        {
            float maxDistY = _parameters.MaxVelocity * Time.fixedDeltaTime;
            resultDistY = Mathf.Clamp(distY, -maxDistY, maxDistY);
        }

        return new Vector2(_pudRigidBody.position.x, _pudRigidBody.position.y + resultDistY);
    }

    /// <summary>
    /// Extrapolates the ball in a straight line to the pud's x, without wall bounces. A ball at (0,
    /// 1) moving (5, 2) toward a pud at x = 4 gives 1 + 2 × 4 / 5 = 2.6. A ball with almost no x
    /// velocity would divide by nearly zero, so its current y is returned instead.
    /// </summary>
    protected float CalculateTargetBallPosition()
    {
        if (Mathf.Abs(_ballRigidBody.velocity.x) < float.Epsilon)
        {
            return _ballRigidBody.position.y;
        }

        float ballDistX = BallDistance().x;
        return _ballRigidBody.position.y + _ballRigidBody.velocity.y * ballDistX / _ballRigidBody.velocity.x;
    }

    /// <summary>
    /// Uniform in ±radius, with the radius blended by ball speed from
    /// PredictionInaccuracyMaxRadius.
    /// </summary>
    protected float CalculateInaccuracyOffset()
    {
        float ballVelocityRatio = BallVelocityRatio();
        return UnityEngine.Random.Range(-1f, 1f) * _parameters.PredictionInaccuracyMaxRadius.Lerp(ballVelocityRatio);
    }

    /// <summary>
    /// A spin needs all three conditions: the last ball collision more than 3.2 from the pud, the
    /// ball within 1.5, and the spin enabled for this prediction.
    /// </summary>
    protected bool SpinActionAllowed()
    {
        bool lastBallCollision = LastBallCollisionNotInRange();
        bool ballRange = BallInSpinActionRange();
        return lastBallCollision && ballRange && _spinActionState.Enabled;
    }

    protected bool LastBallCollisionNotInRange()
    {
        return ((Vector2)_pudBehaviour.Transform.position - _ballState.LastCollistionPosition).magnitude > 3.2f;
    }

    protected bool BallInSpinActionRange()
    {
        float absDist = BallAbsDistance();
        return absDist < 1.5f;
    }

    /// <summary>
    /// Ease-in-out curve mapping [0, 1] onto [0, 1] as (2s − s·|s| + 1) / 2 with s = 2x − 1. It is
    /// slow at both ends and fastest in the middle; for example 0 → 0, 0.25 → 0.125, 0.5 → 0.5 and
    /// 1 → 1.
    /// </summary>
    protected float SpinActionMoveInSigmoid(float x)
    {
        float signedA = 2 * x - 1;

        float sigmoid = Mathf.Sign(signedA) * signedA * signedA;
        float sigmoidZeroCentered = 2 * signedA - sigmoid;

        float sigmoidZeroLocated = (sigmoidZeroCentered + 1) / 2;
        return sigmoidZeroLocated;
    }

    protected float BallAbsDistance()
    {
        return BallDistance().magnitude;
    }

    /// <summary>
    /// Vector from the ball to the pud; its x is the horizontal gap that
    /// CalculateTargetBallPosition extrapolates across.
    /// </summary>
    protected Vector2 BallDistance()
    {
        return (Vector2)_pudBehaviour.Transform.position - _ballRigidBody.position;
    }

    protected float BallVelocityRatio()
    {
        return Mathf.InverseLerp(BallVelocityMagnitudeFloor, BallVelocityMagnitudeCeiling, _ballRigidBody.velocity.magnitude);
    }

    /// <summary>
    /// True when the ball's x velocity changed sign since the previous FixedUpdate, which happens
    /// after a bounce off either pud.
    /// </summary>
    protected bool BallDirectionChanged()
    {
        return Math1D.DifferentSign(_ballState.PreviousBallVelocity.x, _ballRigidBody.velocity.x);
    }

    /// <summary>
    /// The ball approaches only if the pud is farther from x = 0 than the ball, and the ball's x
    /// velocity has the opposite sign to the pud's FacingVector.x.
    /// </summary>
    protected bool BallMovesTowardsPudFace()
    {
        bool pudFarth = Mathf.Abs(_pudRigidBody.position.x) - Mathf.Abs(_ballRigidBody.position.x) > 0;
        return pudFarth && Math1D.DifferentSign(_pudRigidBody.gameObject.GetComponent<PudBehaviour>().FacingVector.x, _ballRigidBody.velocity.x);
    }
}
