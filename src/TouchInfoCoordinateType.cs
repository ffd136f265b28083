/// <summary>
/// Coordinate space of a touch; a default value reads as Undefined.
/// </summary>
public enum TouchInfoCoordinateType
{
	Undefined = 0,
	Screen,
	World
}
