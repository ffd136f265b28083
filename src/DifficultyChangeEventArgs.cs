/*
 * Event data naming a difficulty as a string.
 */
using System;

public class DifficultyChangeEventArgs : EventArgs
{
	public string Difficulty { get; set; }
}
