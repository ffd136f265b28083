/// <summary>
/// Who controls a player: Human (the default, 0) or Computer.
/// </summary>
public enum PlayerType
{
	Human,
	Computer
}
