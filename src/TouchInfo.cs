/*
 * Mutable touch record built from Unity's current touches. New records are in screen coordinates
 * and carry a coordinate type so that a source can convert them.
 */
using UnityEngine;

public class TouchInfo
{
	public static TouchInfo[] FromTouches()
	{
		// The touch count is read once so that the array and the loop agree; for example, two
		// fingers give two records in GetTouch order.
		int count = Input.touchCount;
		TouchInfo[] touchInfos = new TouchInfo[count];
		for (int i = 0; i < count; i++)
			touchInfos[i] = FromTouch(Input.GetTouch(i));
		return touchInfos;
	}

	public static TouchInfo FromTouch(Touch touch)
	{
		return new TouchInfo
		{
				FingerId = touch.fingerId,
				Phase = touch.phase,
				Position = touch.position,
				DeltaPosition = touch.deltaPosition,
				DeltaTime = touch.deltaTime,
				CoordinateType = TouchInfoCoordinateType.Screen
		};
	}

	public int FingerId { get; set; }

	public TouchPhase Phase { get; set; }

	public Vector2 Position { get; set; }

	public Vector2 DeltaPosition { get; set; }

	public float DeltaTime { get; set; }

	public TouchInfoCoordinateType CoordinateType { get; set; }
}
