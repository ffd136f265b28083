/*
 * MonoBehaviour that connects NetworkTransitions to match messages by transition id. On the server
 * it listens to each transition's InternallyTriggered event and sends a
 * TransitionTriggeredMessage. On a client it handles a received message by calling Trigger on the
 * transition with that id. SetNetworkMatchCreatorAdapter must run before AppendTransition, which
 * reads the adapter's role.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NetworkTransitionSynchornizer : MonoBehaviour
{
	private NetworkMatchCreatorAdapter _networkMatchCreatorAdapter;
	
	private readonly IDictionary<int, NetworkTransition> _transitions;

	public NetworkTransitionSynchornizer()
	{
		_transitions = new Dictionary<int, NetworkTransition>();
	}

	private void Awake()
	{
		// The subscription lasts from Awake until OnDestroy, which removes it.
		MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.TransitionTriggeredMessageReceived += MatchMessageTransciever_TransitionTriggeredMessageReceived;
	}

	private void OnDestroy()
	{
		MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.TransitionTriggeredMessageReceived -= MatchMessageTransciever_TransitionTriggeredMessageReceived;
	}

	public void UnregisterAllTransitions()
	{
		_transitions.Clear();
	}
	
	public void SetNetworkMatchCreatorAdapter(NetworkMatchCreatorAdapter networkMatchCreatorAdapter)
	{
		_networkMatchCreatorAdapter = networkMatchCreatorAdapter;
	}
	
	public void AppendTransition(NetworkTransition transition)
	{
		// Dictionary.Add throws if a transition with the same id is already registered.
		_transitions.Add(transition.Id, transition);
		
		if (_networkMatchCreatorAdapter.IsServer)
			transition.InternallyTriggered += transition_InternallyTriggered;
	}

	private void MatchMessageTransciever_TransitionTriggeredMessageReceived(object sender, EventArgs<TransitionTriggeredMessage> e)
	{
		InternalDebug.Log(DebugLogLevel.Trace, "MatchMessageTransciever_TransitionTriggeredMessageReceived(" + e.Data.TranstionId + ")");
		
		// An unregistered id throws KeyNotFoundException. If this runs on the server, Trigger
		// throws because it is client-only.
		_transitions[e.Data.TranstionId].Trigger();
	}

	private void transition_InternallyTriggered(object sender, EventArgs e)
	{
		var transition = sender as NetworkTransition;
	
		InternalDebug.Log(DebugLogLevel.Trace, "transition_InternallyTriggered(sender.Id=" + transition.Id + ")");
		
		// Forwards only the id; clients look up their own transition registered under that id.
		MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.SendTransitionTriggered(new TransitionTriggeredMessage { TranstionId = transition.Id });
	}
}
