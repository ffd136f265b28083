/*
 * Event data carrying a selected powerup.
 */
using System;

public class SelectPowerupEventArgs : EventArgs
{
	public Powerup SelectedPowerup { get; set; }
}
