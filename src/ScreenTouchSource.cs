/*
 * Presents screen input as one touch source: real touches when any exist, otherwise the mouse
 * emulator's single touch. When the source was built for world output, the touches are converted
 * to world coordinates. InputActive and Touches make the same choice of real touches first, then
 * mouse; Touches returns null when neither has input.
 */
using System;
using UnityEngine;

public class ScreenTouchSource : ITouchSource
{
	private readonly int _sourceId;
	private readonly TouchInfoCoordinateType _touchesCoordinateType;
	private Vector2 _screenCenter;

	public ScreenTouchSource(int sourceId, TouchInfoCoordinateType touchesCoordinateType)
	{
		// Undefined is rejected, so every source has a definite output coordinate type.
		if (touchesCoordinateType == TouchInfoCoordinateType.Undefined)
			throw new ArgumentException("touchesCoordinateType");

		_sourceId = sourceId;
		_touchesCoordinateType = touchesCoordinateType;
		// The screen centre is captured once, here, and used by the delta conversion.
		_screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
	}

	public int Id
	{
		get { return _sourceId; }
	}

	public bool InputActive
	{
		get { return TouchInputActive() || MouseInputActive(); }
	}

	public TouchInfo[] Touches
	{
		get
		{
			TouchInfo[] touches;
			if (TouchInputActive())
				touches = TouchInputTouches();
			else
				if (MouseInputActive())
					touches = MouseInputTouches();
				else
					touches = null;
			if (touches != null)
				foreach (TouchInfo touch in touches)
				{
					// Converts screen touches only when this source outputs world coordinates,
					// overwriting the fields of the touch objects themselves.
					if (touch.CoordinateType == TouchInfoCoordinateType.Screen && _touchesCoordinateType == TouchInfoCoordinateType.World)
					{
						touch.Position = ConvertToWorldPosition(touch.Position);
						touch.DeltaPosition = ConvertToWorldDeltaPosition(touch.DeltaPosition);
						touch.CoordinateType = TouchInfoCoordinateType.World;
					}
					else
						if (touch.CoordinateType == TouchInfoCoordinateType.World && _touchesCoordinateType == TouchInfoCoordinateType.Screen)
							throw new NotImplementedException("Conversion from World to Screen coordinates not implemented.");
				}
			return touches;
		}
	}

	protected bool TouchInputActive()
	{
		return Input.touchCount > 0;
	}

	protected bool MouseInputActive()
	{
		return MouseToTouchEmulator.touchCount > 0;
	}

	protected TouchInfo[] TouchInputTouches()
	{
		return TouchInfo.FromTouches();
	}

	protected TouchInfo[] MouseInputTouches()
	{
		return MouseToTouchEmulator.touches;
	}

	protected Vector3 ConvertToWorldPosition(Vector2 screenPosition)
	{
		// The Vector2 reaches ScreenToWorldPoint with z set to 0; the caller keeps only x and y.
		return Camera.main.ScreenToWorldPoint(screenPosition);
	}

	protected Vector3 ConvertToWorldDeltaPosition(Vector2 screenDeltaPosition)
	{
		// A delta is an offset, not a point: shifting it to the screen centre and then subtracting
		// the camera position gives its world-space size for an orthographic camera. For example,
		// a zero delta maps to zero.
		return Camera.main.ScreenToWorldPoint(screenDeltaPosition + _screenCenter) - Camera.main.transform.position;
	}
}
