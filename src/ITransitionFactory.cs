/*
 * Lets callers build transitions through this contract instead of the Transition class.
 */
using System;

public interface ITransitionFactory
{
	Transition Create(int id, State targetState, Func<bool> condition);
}
