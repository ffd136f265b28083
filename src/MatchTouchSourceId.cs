/// <summary>
/// Where a match touch comes from: Screen = 0, Generator = 1.
/// </summary>
public enum MatchTouchSourceId
{
	Screen,
	Generator
}
