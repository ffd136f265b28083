/*
 * Creates NetworkMatchData and hands each new instance to the synchronizer before returning it, so
 * changes made through its setters are sent over the network from the start.
 */
using Mathematics;
using UnityEngine;

public class NetworkMatchDataFactory : IMatchDataFactory
{
    private readonly NetworkMatchDataSynchornizer _synchronizer;

    public NetworkMatchDataFactory(NetworkMatchDataSynchornizer synchronizer)
    {
        _synchronizer = synchronizer;
    }

    public MatchData Create(PlayerType leftPlayerType, PlayerType rightPlayerType, PlayerLocation leftPlayerLocation, PlayerLocation rightPlayerLocation)
    {
        NetworkMatchData matchData = new NetworkMatchData(leftPlayerType, rightPlayerType, leftPlayerLocation, rightPlayerLocation);
        // Registration happens before the caller gets the data, so no early change is missed.
        _synchronizer.SetMatchData(matchData);
        return matchData;
    }
}
