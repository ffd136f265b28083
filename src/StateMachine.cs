/*
 * Drives a graph of States. Start enters the first added state. Each Update takes the current
 * state's first firing transition, running the old state's end action and the new state's begin
 * action, and then runs the current state's update action. All of this happens under one lock.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System;

public class StateMachine
{
	private readonly object _syncRoot;
	
	private bool _isRunning;
	
	private State _currentState;
	private readonly Collection<State> _states;
	
	public StateMachine()
	{
		_syncRoot = new object();
		_states = new Collection<State>();
	}

	public bool IsRunning
	{
		get { return _isRunning; }
	}
	
	public State CurrentState
	{
		get { return _currentState; }
	}
	
	public IEnumerable<State> States
	{
		get { return _states; }
	}
	
	public void AddState(State state)
	{
		_states.Add(state);
	}
	
	public void AddStates(params State[] states)
	{
		foreach (var state in states)
			AddState(state);
	}
	
	public void Start()
	{
		lock (_syncRoot)
		{
			// Throws ArgumentOutOfRangeException if no state has been added.
			_currentState = _states[0];
			
			ExecuteTaskIfNotNull(_currentState.BeginTask);
			
			_isRunning = true;
		}
	}
	
	public void Stop()
	{
		lock (_syncRoot)
		{
			// Stopping does not run the current state's end action; later Updates simply do
			// nothing.
			_isRunning = false;
		}
	}
	
	public void Update()
	{
		lock (_syncRoot)
		{
			if (_isRunning)
			{
				// FirstOrDefault stops at the first true result, so later transitions are not
				// checked. A NetworkTransition that is not checked neither consumes its client
				// flag nor raises its server event.
				var transition = _currentState.Transitions.FirstOrDefault(t => t.CheckTrigger());
				if (transition != null)
				{
					ExecuteTaskIfNotNull(_currentState.EndTask);
					
					_currentState = transition.TargetState;
					ExecuteTaskIfNotNull(_currentState.BeginTask);
				}
				
				// Runs in the same call as a transition, on the newly entered state.
				ExecuteTaskIfNotNull(_currentState.UpdateTask);
			}
		}
	}

	protected void ExecuteTaskIfNotNull(Action stateTask)
	{
		if (stateTask != null)
			stateTask();
	}
}
