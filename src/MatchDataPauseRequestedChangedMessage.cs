/// <summary>
/// Message holding the PauseRequested flag that NetworkMatchDataSynchornizer sends on local changes
/// and applies when it arrives.
/// </summary>
public class MatchDataPauseRequestedChangedMessage
{
    public MatchDataPauseRequestedChangedMessage()
    {
    }

    public bool PauseRequested { get; set; }
}
