/*
 * Generic event data holding one value, set by constructor or by property.
 */
using System;

public class EventArgs<T> : EventArgs
{
	public EventArgs()
	{
	}

	public EventArgs(T data)
	{
		Data = data;
	}

	public T Data { get; set; }
}
