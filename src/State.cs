/*
 * A state node with an id, an ordered list of outgoing transitions, and optional begin, update and
 * end actions. StateMachine runs these actions and skips any that are null.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

public class State
{
	private readonly object _id;
	private readonly Collection<Transition> _transitions;
	private Action _beginTask;
	private Action _updateTask;
	private Action _endTask;

	public State(object id)
	{
		_id = id;
		_transitions = new Collection<Transition>();
	}
	
	public object Id
	{
		get { return _id; }
	}
	
	public IEnumerable<Transition> Transitions
	{
		get { return _transitions; }
	}

	public Action BeginTask
	{
		get { return _beginTask; }
		set { _beginTask = value; }
	}
	
	public Action UpdateTask
	{
		get { return _updateTask; }
		set { _updateTask = value; }
	}
	
	public Action EndTask
	{
		get { return _endTask; }
		set { _endTask = value; }
	}
	
	/// <summary>
	/// Order matters: the machine takes the first transition that fires, so transitions added
	/// earlier win.
	/// </summary>
	public void AddTransition(Transition stateTransition)
	{
		_transitions.Add(stateTransition);
	}
}
