/*
 * Builds NetworkTransitions and registers each with the synchronizer so it is wired to network
 * messages. The constructor clears earlier registrations so ids reused by a new state machine do
 * not collide.
 */
using System;

public class NetworkTranstionFactory : ITransitionFactory
{
	private readonly NetworkTransitionSynchornizer _synchronizer;
	private readonly NetworkMatchCreatorAdapter _networkMatchCreatorAdapter;

	public NetworkTranstionFactory(NetworkTransitionSynchornizer synchornizer, NetworkMatchCreatorAdapter networkMatchCreatorAdapter)
	{
		_synchronizer = synchornizer;
		_networkMatchCreatorAdapter = networkMatchCreatorAdapter;
		
		_synchronizer.UnregisterAllTransitions();
	}

	public Transition Create(int id, State targetState, Func<bool> condition)
	{	
		var transition = new NetworkTransition(id, targetState, condition, _networkMatchCreatorAdapter);
		_synchronizer.AppendTransition(transition);
		return transition;
	}
}
