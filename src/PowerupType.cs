/// <summary>
/// Paddle power-up. Persisted and sent as a byte, and its names are part of the saved keys.
/// </summary>
public enum PowerupType : byte
{
	None = 0,
	Speed = 1,
	Spin = 2,
	Size = 3,
	Boss = 4
}
