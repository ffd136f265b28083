/*
 * Generic event data carrying a changed value of type T.
 */
using System;

public class DataChangedEventArgs<T> : EventArgs
{

	public T Data { get; set; }
}
