/// <summary>
/// Message holding the CourtSide value that NetworkMatchDataSynchornizer sends for
/// GoalWaitingForHandle and applies when it arrives.
/// </summary>
public class MatchDataGoalWaitingForHandleChangedMessage
{
    public MatchDataGoalWaitingForHandleChangedMessage()
    {
    }

    public CourtSide CourtSide { get; set; }
}
