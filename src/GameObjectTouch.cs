/*
 * Holds one touchable object's touch state for the current frame: the finger bound to it, plus
 * position, velocity and phase, with -1 meaning no finger.
 */
using UnityEngine;

public class GameObjectTouch
{
	private const int UndefinedFingerId = -1;

	public GameObjectTouch(GameObject gameObject, int touchSourceId)
	{
		GameObject = gameObject;
		TouchSourceId = touchSourceId;
		FingerId = UndefinedFingerId;
	}

	/// <summary>
	/// Run after tracking, so an object that no finger kept this frame frees itself to be claimed
	/// again.
	/// </summary>
	public void ResetFingerIdIfInactive()
	{
		if (!IsActive)
			FingerId = UndefinedFingerId;
	}

	public GameObject GameObject { get; private set; }

	public int TouchSourceId { get; private set; }

	public bool IsActive { get; set; }

	public int FingerId { get; set; }

	public Vector2 TouchPosition { get; set; }

	public Vector2 TouchVelocity { get; set; }

	public TouchPhase Phase { get; set; }
}
