/*
 * Default factory: Create only builds a plain Transition from its arguments.
 */
using System;

public class TransitionFactory : ITransitionFactory
{
	public TransitionFactory()
	{	}

	public Transition Create(int id, State targetState, Func<bool> condition)
	{
		return new Transition(id, targetState, condition);
	}
}
