/*
 * Message with a pud position and an unsigned counter, as plain settable properties with no logic.
 */
using UnityEngine;

public class PudDataMessage
{
    public PudDataMessage()
    {
    }

    public uint Counter { get; set; }
    public Vector2 Position { get; set; }
}
