/// <summary>
/// Phases of a match, numbered in declaration order from Initialize = 0.
/// </summary>
public enum MatchState
{
	Initialize,
	MatchStart,
	Preparation,
	Play,
	Goal,
	Pause
}
