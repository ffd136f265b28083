/// <summary>
/// Side of the court. Sent as a byte; Undefined is the unset value.
/// </summary>
public enum CourtSide : byte
{
	Undefined = 0,
	Left = 1,
	Right = 2
}
