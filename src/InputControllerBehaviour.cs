/*
 * Assigns touches from registered sources to touchable game objects on each frame, keeping each
 * object bound to the finger that first hit it. Objects come from two parallel inspector arrays at
 * Start, or from SetTouchableObjects. Sources must be registered before analysis is enabled, or
 * the first analysed Update throws. Each analysed frame clears every active flag and caches each
 * source's touches. Fingers already bound to an object then keep it, objects that lost their
 * finger are freed, and free fingers whose point overlaps an object's collider bind to it. Callers
 * read the results from GameObjectTouches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Control input object touches. Input controller detects what objects are touched by which fingers,
/// manages touches within game objects and detects changes in touch states.
/// </summary>
public class InputControllerBehaviour : MonoBehaviour
{
	/// <summary>
	/// Paired by index with touchableObjectsControllers, which gives the touch source id each
	/// object listens to.
	/// </summary>
	public GameObject[] touchableObjects;
	public int[] touchableObjectsControllers;

	public TouchableObject[] TouchableObjects
	{
		get { return _touchableObjects; }
	}

	public GameObjectTouch[] GameObjectTouches
	{
		get { return _gameObjectTouches; }
	}

	/// <summary>
	/// Static, so every instance of this behaviour shares one lock.
	/// </summary>
	private static object _syncRoot = new object();

	private TouchableObject[] _touchableObjects;
	private GameObjectTouch[] _gameObjectTouches;

	private ITouchSource[] _touchSources;
	private bool _isInputAnalysisEnabled = false;

	/// <summary>
	/// One touch array per source, in the same order as _touchSources. It is refilled at the start
	/// of each analysis so that tracking and detection see the same touches.
	/// </summary>
	private TouchInfo[][] _cachedTouches;
	/// <summary>
	/// Per source id, the finger ids that tracking bound this frame; detection skips them so a
	/// bound finger cannot claim a second object.
	/// </summary>
	private Dictionary<int, HashSet<int>> _usedTouchesRegister;

	private void Start()
	{
		lock (_syncRoot)
		{
			InitializeTouchableObjects();
			PrepareGameObjectTouches();
		}
	}

	private void Update()
	{
		lock (_syncRoot)
		{
			// While analysis is disabled, touch states keep the values they last had.
			if (_isInputAnalysisEnabled)
				AnalyzeInput();
		}
	}

	/// <summary>
	/// Enables the input analysis.
	/// </summary>
	public void EnableInputAnalysis()
	{
		lock (_syncRoot)
		{
			_isInputAnalysisEnabled = true;
		}
	}

	/// <summary>
	/// Disables the input analysis.
	/// </summary>
	public void DisableInputAnalysis()
	{
		lock (_syncRoot)
		{
			_isInputAnalysisEnabled = false;
		}
	}
 
	public void DeactivateAllTouches()
	{
		SetActivityAllTouches(false);
	}

	public void ActivateAllTouches()
	{
		SetActivityAllTouches(true);
	}

	/// <summary>
	/// Registers the touch sources.
	/// </summary>
	/// <param name="touchSources">Touch sources.</param>
	public void RegisterTouchSources(ITouchSource[] touchSources)
	{
		lock (_syncRoot)
		{
			_touchSources = touchSources;
			_cachedTouches = new TouchInfo[touchSources.Length][];
			_usedTouchesRegister = new Dictionary<int, HashSet<int>>();
			// Each source gets an empty finger set keyed by its id; a repeated id makes
			// Dictionary.Add throw.
			foreach (ITouchSource touchSource in touchSources)
				_usedTouchesRegister.Add(touchSource.Id, new HashSet<int>());
		}
	}

	/// <summary>
	/// Sets the touchable objects.
	/// </summary>
	/// <param name="touchables">Touchables.</param>
	public void SetTouchableObjects(TouchableObject[] touchables)
	{
		_touchableObjects = touchables;
		// Rebuilding the touch states drops every finger binding, so objects become active again
		// only when touched anew.
		PrepareGameObjectTouches();
	}

	protected void InitializeTouchableObjects()
	{
		// Throws at Start when the inspector arrays differ in length, for example two objects with
		// one controller id.
		if (touchableObjects.Length != touchableObjectsControllers.Length)
			throw new InvalidOperationException("Length of Touchable Objects Controllers array must match length of Touchable Objects array.");

		_touchableObjects = new TouchableObject[touchableObjects.Length];
		for (int i = 0; i < touchableObjects.Length; i++)
			_touchableObjects[i] = new TouchableObject
			{
				GameObject = touchableObjects[i],
				TouchSourceId = touchableObjectsControllers[i]
			};
	}

	protected void PrepareGameObjectTouches()
	{
		// One touch state per touchable object, in the same order, each starting with no finger.
		_gameObjectTouches = new GameObjectTouch[_touchableObjects.Length];
		for (int i = 0; i < _touchableObjects.Length; i++)
			_gameObjectTouches[i] = new GameObjectTouch(_touchableObjects[i].GameObject, _touchableObjects[i].TouchSourceId);
	}

	protected void AnalyzeInput()
	{
		// Every object starts the frame inactive; only objects tracked or detected below end the
		// frame active.
		ForeachGameObjectTouch(got => got.IsActive = false);

		if (_touchSources == null)
			throw new InvalidOperationException("Register touch sources first.");

		ClearUsedTouchesRegister();
		CacheTouches();
		// Tracking runs before detection, so a bound finger keeps its object even after sliding
		// off its collider.
		TrackSourcesTouches();
		// Objects whose finger was not seen this frame drop back to -1 here, before detection, so
		// a new finger can claim them in the same frame.
		ForeachGameObjectTouch(got => got.ResetFingerIdIfInactive());
		DetectedSourcesTouches();
	}

	protected void CacheTouches()
	{
		for (int i = 0; i < _touchSources.Length; i++)
		{
			// This may store null for a source with no input; the tracking and detection passes
			// skip such sources because they check InputActive first.
			_cachedTouches[i] = _touchSources[i].Touches;
		}
	}

	protected void ClearUsedTouchesRegister()
	{
		for (int i = 0; i < _touchSources.Length; i++)
			_usedTouchesRegister[_touchSources[i].Id].Clear();
	}

	protected void TrackSourcesTouches()
	{
		for (int i = 0; i < _touchSources.Length; i++)
			TrackSourceTouches(_touchSources[i], _cachedTouches[i]);
	}

	protected void DetectedSourcesTouches()
	{
		for (int i = 0; i < _touchSources.Length; i++)
			DetectSourceTouches(_touchSources[i], _cachedTouches[i]);
	}

	/// <summary>
	/// Tracks touch source touches.
	/// TouchSourceInactive / GameObjectInactive / GameObjectTracked / TouchDetected
	///          Nothing       Track             Nothing             Nothing
	/// </summary>
	protected void TrackSourceTouches(ITouchSource touchSource, TouchInfo[] cachedTouches)
	{
		if (touchSource.InputActive)
			TrackTouches(cachedTouches, touchSource.Id);
	}

	/// <summary>
	/// Detects touch source touches.
	/// TouchSourceInactive / GameObjectInactive / GameObjectTracked / TouchDetected
	///          Nothing       Nothing           Nothing             Detect
	/// </summary>
	protected void DetectSourceTouches(ITouchSource touchSource, TouchInfo[] cachedTouches)
	{
		if (touchSource.InputActive)
			DetectTouches(cachedTouches, touchSource.Id);
	}

	protected void TrackTouches(TouchInfo[] touches, int touchSourceId)
	{
		for (int i = 0; i < touches.Length; i++)
		{
			// Stops early once every object is active, since no further touch can change anything.
			if (_gameObjectTouches.All(got => got.IsActive))
				break;

			TouchInfo touch = touches[i];
			ForeachGameObjectTouch(got =>
			{
				if (!got.IsActive)
					TrackTouch(got, touch, touchSourceId);
			});
		}
	}

	protected void DetectTouches(TouchInfo[] touches, int touchSourceId)
	{
		for (int i = 0; i < touches.Length; i++)
		{
			if (_gameObjectTouches.All(got => got.IsActive))
				break;

			TouchInfo touch = touches[i];
			ForeachGameObjectTouch(got =>
			{
				if (!got.IsActive)
					DetectTouch(got, touch, touchSourceId);
			});
		}
	}

	protected void TrackTouch(GameObjectTouch gameObjectTouch, TouchInfo touchInfo, int touchSourceId)
	{
		// Matches on both source id and finger id; an unbound object holds -1 and so matches no
		// real finger.
		if (gameObjectTouch.TouchSourceId == touchSourceId && gameObjectTouch.FingerId == touchInfo.FingerId)
		{
			gameObjectTouch.IsActive = true;
			gameObjectTouch.TouchPosition = touchInfo.Position;
			// A zero DeltaTime, as on a mouse press, gives no velocity.
			gameObjectTouch.TouchVelocity = touchInfo.DeltaTime > 0f ? touchInfo.DeltaPosition / touchInfo.DeltaTime : Vector2.zero;
			gameObjectTouch.Phase = touchInfo.Phase;
			// Records the finger so that detection later in this frame will not bind it to another
			// object on this source.
			_usedTouchesRegister[touchSourceId].Add(touchInfo.FingerId);
		}
	}

	protected void DetectTouch(GameObjectTouch gameObjectTouch, TouchInfo touchInfo, int touchSourceId)
	{
		// Only fingers that tracking left unbound on this object's source are considered.
		if (gameObjectTouch.TouchSourceId == touchSourceId && !_usedTouchesRegister[touchSourceId].Contains(touchInfo.FingerId))
		{
			// The position is used directly as a world point, so the source must deliver world
			// coordinates; the Vector2 converts with z set to 0.
			Vector3 worldPoint = touchInfo.Position;
			// OverlapPoint returns a single collider, so one touch binds at most the one object
			// that owns it.
			Collider2D overlappedCollider = Physics2D.OverlapPoint(worldPoint);
			if (overlappedCollider != null && overlappedCollider.gameObject != null &&
				gameObjectTouch.GameObject == overlappedCollider.gameObject)
			{
				InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Input, "Touch detected - finger id: " + touchInfo.FingerId + ".");

				gameObjectTouch.IsActive = true;
				// Binding the finger here is what lets TrackTouch follow it on later frames.
				gameObjectTouch.FingerId = touchInfo.FingerId;
				gameObjectTouch.TouchPosition = worldPoint;
				// For example, a DeltaPosition of (0.2, 0) over 0.02 s gives a velocity of (10, 0)
				// per second.
				gameObjectTouch.TouchVelocity = touchInfo.DeltaTime > 0f ? touchInfo.DeltaPosition / touchInfo.DeltaTime : Vector2.zero;
				gameObjectTouch.Phase = touchInfo.Phase;
			}
		}
	}

	protected void ForeachGameObjectTouch(Action<GameObjectTouch> action)
	{
		if (_gameObjectTouches != null)
			foreach (GameObjectTouch got in _gameObjectTouches)
				action(got);
	}

	private void SetActivityAllTouches(bool active)
	{
		lock (_syncRoot)
		{
			// Activating keeps existing finger ids and deactivating clears them; either way, the
			// next analysed frame recomputes every flag.
			foreach (GameObjectTouch got in _gameObjectTouches)
			{
				got.IsActive = active;
				got.ResetFingerIdIfInactive();
			}
		}
	}
}
