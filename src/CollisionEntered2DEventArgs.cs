/*
 * Event data carrying the 2D collision that raised the event.
 */
using System;
using UnityEngine;


public class CollisionEntered2DEventArgs : EventArgs
{
	public Collision2D Collision { get; set; }
}
