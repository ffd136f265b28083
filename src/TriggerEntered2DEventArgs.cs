/*
 * Event data carrying the 2D collider that entered a trigger.
 */
using System;
using UnityEngine;


public class TriggerEntered2DEventArgs : EventArgs
{
	public Collider2D Collider { get; set; }
}
