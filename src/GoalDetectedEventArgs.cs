/*
 * Event data naming the court side where a goal was detected.
 */
using System;

public class GoalDetectedEventArgs : EventArgs
{
	public CourtSide CourtSide { get; set; }
}
