/*
 * Event data carrying a toggle switch's boolean value.
 */
using System;

public class ToggleSwitchEventArgs : EventArgs
{
	public bool Value { get; set; }
}
