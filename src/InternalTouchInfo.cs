/*
 * Mutable copy of a Unity touch's finger id, phase, position and deltas, built from one Touch or
 * from an array of them; unlike TouchInfo, it records no coordinate type.
 */
using UnityEngine;

public class InternalTouchInfo
{
	public int FingerId { get; set; }

	public TouchPhase Phase { get; set; }

	public Vector2 Position { get; set; }

	public Vector2 DeltaPosition { get; set; }

	public float DeltaTime { get; set; }

	public static InternalTouchInfo[] FromTouches(Touch[] touches)
	{
		InternalTouchInfo[] touchInfos = new InternalTouchInfo[touches.Length];
		// The output keeps the input's order and length; an empty array gives an empty array.
		for (int i = 0; i < touches.Length; i++)
			touchInfos[i] = FromTouch(touches[i]);
		return touchInfos;
	}

	public static InternalTouchInfo FromTouch(Touch touch)
	{
		return new InternalTouchInfo
		{
				FingerId = touch.fingerId,
				Phase = touch.phase,
				Position = touch.position,
				DeltaPosition = touch.deltaPosition,
				DeltaTime = touch.deltaTime
			};
	}
}
