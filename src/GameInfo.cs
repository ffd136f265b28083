/// <summary>
/// Holds the networking version byte, 1, on one shared static instance.
/// </summary>
public class GameInfo
{
	public byte NetworkingVersion = 1;

	public static GameInfo Current = new GameInfo();
}
