using System;

/// <summary>
/// Common event raising methods.
/// </summary>
public class EventRaiser
{
	/// <summary>
	/// Raises the event.
	/// </summary>
	/// <typeparam name="TEventArgs">EventArgs type.</typeparam>
	/// <param name="eventHandler">EventHandler.</param>
	/// <param name="eventArgsCreator">EventArgs creator function.</param>
	public void RaiseEvent<TEventArgs>(EventHandler<TEventArgs> eventHandler, Func<TEventArgs> eventArgsCreator) where TEventArgs : EventArgs
	{
		// The null check skips the creator, so no args object is built when nobody subscribes.
		if (eventHandler != null)
			eventHandler(this, eventArgsCreator());
	}

	/// <summary>
	/// Raises the event.
	/// </summary>
	/// <typeparam name="TEventArgs">EventArgs type.</typeparam>
	/// <param name="eventHandler">EventHandler.</param>
	/// <param name="eventArgs">EventArgs.</param>
	public void RaiseEvent<TEventArgs>(EventHandler<TEventArgs> eventHandler, TEventArgs eventArgs) where TEventArgs : EventArgs
	{
		// The handler is invoked with this raiser as sender, not the object that owns the event.
		if (eventHandler != null)
			eventHandler(this, eventArgs);
	}
}
