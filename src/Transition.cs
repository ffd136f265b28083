/*
 * Pairs an id and a target state with a condition. CheckTrigger evaluates the condition afresh on
 * each call, and subclasses may override it.
 */
using System;

public class Transition
{
	private readonly int _id;
	private readonly State _targetState;
	private readonly Func<bool> _condition;

	public Transition(int id, State targetState, Func<bool> condition)
	{
		_id = id;
		_targetState = targetState;
		_condition = condition;
	}

	public int Id
	{
		get { return _id; }
	}

	public State TargetState
	{
		get { return _targetState; }
	}

	public virtual bool CheckTrigger()
	{
		return _condition();
	}
}
