/// <summary>
/// Message carrying a single integer transition id as a plain settable property, with no logic.
/// </summary>
public class TransitionTriggeredMessage
{
    public TransitionTriggeredMessage()
    {
    }

    public int TranstionId { get; set; }
}
