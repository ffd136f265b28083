/*
 * Turns the left mouse button's state into a one-touch array held in static fields, which
 * ScreenTouchSource reads when there are no real touches. Only the registered owner may call
 * Update, and each call's state lasts until the next call.
 */
using System;
using UnityEngine;

public class MouseToTouchEmulator
{
	public static int touchCount;
	public static TouchInfo[] touches;
	private static WeakReference _owner;

	public static void RegisterOwner(object owner)
	{
		// Held weakly, so registering does not keep the owner alive; once the owner is collected,
		// Update throws until another owner registers.
		_owner = new WeakReference(owner, false);
	}

	public static void Update(object client, float deltaTime)
	{
		if (client == null)
			throw new InvalidOperationException("Cannot update because updating client is null. Updating client cannot be null and has to be registered owner.");
		object owner = _owner != null ? _owner.Target : null;
		if (owner == null)
			throw new InvalidOperationException("Cannot update because owner does not exit - is null. You need to register owner using RegisterOwner(object) method.");
		if (!ReferenceEquals(client, owner))
			throw new InvalidOperationException("Cannot update because client and owner are not same object.");

		if (Input.GetMouseButtonDown(0))
		{
			// A press starts a new touch with finger id 1 at the mouse position, in screen
			// coordinates.
			touchCount = 1;
			touches = new TouchInfo[1];
			touches[0] = new TouchInfo
			{
					FingerId = 1,
					Phase = TouchPhase.Began,
					Position = Input.mousePosition,
					DeltaPosition = Vector2.zero,
					DeltaTime = deltaTime,
					CoordinateType = TouchInfoCoordinateType.Screen
				};
		}
		else if (Input.GetMouseButton(0))
		{
			// The delta is measured from the position stored by the previous update; for example,
			// moving from (100, 200) to (110, 195) gives (10, -5).
			Vector2 position = touches[0].Position;
			touches[0].Phase = TouchPhase.Moved;
			touches[0].Position = Input.mousePosition;
			touches[0].DeltaPosition = (Vector2) Input.mousePosition - position;
			touches[0].DeltaTime = deltaTime;
			touches[0].CoordinateType = TouchInfoCoordinateType.Screen;
		}
		else if (Input.GetMouseButtonUp(0))
		{
			Vector2 position = touches[0].Position;
			// The release frame still reports one touch, in the Ended phase; the next update with
			// no button pressed clears it.
			touches[0].Phase = TouchPhase.Ended;
			touches[0].Position = Input.mousePosition;
			touches[0].DeltaPosition = (Vector2)Input.mousePosition - position;
			touches[0].DeltaTime = deltaTime;
			touches[0].CoordinateType = TouchInfoCoordinateType.Screen;
		}
		else
		{
			touchCount = 0;
			touches = new TouchInfo[0];
		}
	}
}
