using System;

/// <summary>
/// Builds a state machine. States are added in creation order, so the first created state is the
/// start state. Transition ids come from a counter in call order, so two peers that build the same
/// machine get the same ids.
/// </summary>
public class StateMachineBuilder
{
	private const int FirstTransitionId = 1;

	private readonly ITransitionFactory _transitionFactory;
	private readonly StateMachine _stateMachine;
	private int _nextTransitionId;

	public StateMachineBuilder(ITransitionFactory transitionFactory)
	{
		_transitionFactory = transitionFactory;
		_stateMachine = new StateMachine();
		_nextTransitionId = FirstTransitionId;
	}

	public State CreateState(object id, Action beginTask, Action updateTask, Action endTask = null)
	{
		var state = new State(id);
		state.BeginTask = beginTask;
		state.UpdateTask = updateTask;
		state.EndTask = endTask;

		_stateMachine.AddState(state);
		return state;
	}

	public void AddTransition(State fromState, State toState, Func<bool> switchCondition)
	{
		var transition = _transitionFactory.Create(_nextTransitionId++, toState, switchCondition);
		fromState.AddTransition(transition);
	}

	public StateMachine GetStateMachine()
	{
		return _stateMachine;
	}
}
