/*
 * Pairs a game object with the id of the touch source allowed to touch it.
 */
using UnityEngine;

public class TouchableObject
{
	public GameObject GameObject { get; set; }

	public int TouchSourceId { get; set; }
}
