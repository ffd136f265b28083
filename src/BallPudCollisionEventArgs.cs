/*
 * Event data naming the court side of the pud in a ball collision.
 */
using System;

public class BallPudCollisionEventArgs : EventArgs
{
	public CourtSide PudCourtSide { get; set; }
}
