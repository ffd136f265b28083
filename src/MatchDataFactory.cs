/*
 * Creates MatchData from two player types and two locations. The first of each pair becomes the
 * left-side player and the second the right.
 */
using UnityEngine;

public class MatchDataFactory : IMatchDataFactory {

    #region Constructor

    public MatchDataFactory() {
    }

    #endregion

    #region Public Methods

    public MatchData Create(PlayerType leftPlayerType, PlayerType rightPlayerType, PlayerLocation leftPlayerLocation, PlayerLocation rightPlayerLocation) {
        return new MatchData(leftPlayerType, rightPlayerType, leftPlayerLocation, rightPlayerLocation);
    }

    #endregion

}
