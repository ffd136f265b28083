/// <summary>
/// State ids of the computer player's state machine.
/// </summary>
public enum KnownStates
{
	Observe,
	PredictionDelay,
	Prediction,
	SpinAction
}
