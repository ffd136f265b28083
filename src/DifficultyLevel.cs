/// <summary>
/// Difficulty levels, numbered in order from Easy = 0 to FakeOnline = 4.
/// </summary>
public enum DifficultyLevel
{
	Easy,
	Medium,
	Hard,
	Impossible,
	FakeOnline
}
