/// <summary>
/// Message holding the ResumeRequested flag that NetworkMatchDataSynchornizer sends on local
/// changes and applies when it arrives.
/// </summary>
public class MatchDataResumeRequestedChangedMessage
{
    public MatchDataResumeRequestedChangedMessage()
    {
    }

    public bool ResumeRequested { get; set; }
}
