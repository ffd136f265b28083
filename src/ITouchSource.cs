/// <summary>
/// A source of touches for the input controller. Touches may be null while InputActive is false.
/// </summary>
public interface ITouchSource
{
	int Id { get; }

	bool InputActive { get; }

	TouchInfo[] Touches { get; }
}
