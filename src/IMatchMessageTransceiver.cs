/*
 * Declares the two-way message contract for an online match. Each Send method has a matching
 * Received event carrying the same message type, so sender and listener pair up by type.
 */
using System;

/// <summary>
/// Sends and receives the typed match messages of an online match.
/// </summary>
public interface IMatchMessageTransceiver
{
	event EventHandler<EventArgs<SpawnBallMessage>> SpawnBallMessageReceived;
	/// <summary>
	/// The one event with its own argument class, instead of the generic EventArgs wrapper the
	/// others use.
	/// </summary>
	event EventHandler<SpawnPudMessageReceivedEventArgs> SpawnPudMessageReceived;
	event EventHandler<EventArgs<TransitionTriggeredMessage>> TransitionTriggeredMessageReceived;
	event EventHandler<EventArgs<BallDataOnMovementInitializationMessage>> BallDataOnMovementInitializationMessageReceived;
	event EventHandler<EventArgs<BallDataOnCollisionWithPudMessage>> BallDataOnCollisionWithPudMessageReceived;
	event EventHandler<EventArgs<PudDataMessage>> PudDataMessageReceived;
	event EventHandler<EventArgs<MatchDataGoalWaitingForHandleChangedMessage>> MatchDataGoalWaitingForHandleChangedMessageReceived;
	event EventHandler<EventArgs<MatchDataPauseRequestedChangedMessage>> MatchDataPauseRequestedChangedMessageReceived;
	event EventHandler<EventArgs<MatchDataResumeRequestedChangedMessage>> MatchDataResumeRequestedChangedMessageReceived;

	/// <summary>
	/// Only the two spawn sends take autoReceive; the seven others have no such flag.
	/// </summary>
	void SendSpawnBall(SpawnBallMessage message, bool autoReceive);
	void SendSpawnPud(SpawnPudMessage message, bool autoReceive);
	void SendTransitionTriggered(TransitionTriggeredMessage message);
	void SendBallDataOnMovementInitialization(BallDataOnMovementInitializationMessage message);
	void SendBallDataOnCollisionWithPud(BallDataOnCollisionWithPudMessage message);
	void SendPudData(PudDataMessage message);
	void SendMatchDataGoalWaitingForHandleChanged(MatchDataGoalWaitingForHandleChangedMessage message);
	void SendMatchDataPauseRequestedChanged(MatchDataPauseRequestedChangedMessage message);
	void SendMatchDataResumeRequestedChanged(MatchDataResumeRequestedChangedMessage message);
}
