/// <summary>
/// Stored in one byte; a default value reads as Undefined, 0.
/// </summary>
public enum WallType : byte
{
	Undefined = 0,
	Top = 1,
	Bottom = 2
}
