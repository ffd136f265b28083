/// <summary>
/// Builds MatchData from the type and location of each side's player.
/// </summary>
public interface IMatchDataFactory
{
	MatchData Create(PlayerType leftPlayerType, PlayerType rightPlayerType, PlayerLocation leftPlayerLocation, PlayerLocation rightPlayerLocation);
}
