/*
 * A Unity component that mirrors three match values between peers. For outgoing changes it
 * subscribes to the change events of the NetworkMatchData given to SetMatchData and sends a
 * matching message through the shared transceiver. For incoming changes, Start subscribes to the
 * transceiver's received messages and writes them with events off, so a received value is not
 * echoed back. SetMatchData must run before any message arrives, because the receive handlers use
 * the stored match data directly. OnDestroy removes the transceiver subscriptions.
 */
using System;
using Mathematics;
using UnityEngine;

public class NetworkMatchDataSynchornizer : MonoBehaviour
{
    private NetworkMatchCreatorAdapter _networkMatchCreatorAdapter;
    /// <summary>
    /// Both the target for incoming values and the source of outgoing ones; it is set through
    /// SetMatchData, which NetworkMatchDataFactory.Create calls.
    /// </summary>
    private NetworkMatchData _matchData;

    void Start()
    {
        // Subscribed once when the component starts; this component handles no message that
        // arrives before Start.
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.MatchDataGoalWaitingForHandleChangedMessageReceived += MatchMessageTransciever_MatchDataGoalWaitingForHandleChangedMessageReceived;
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.MatchDataPauseRequestedChangedMessageReceived += MatchMessageTransciever_MatchDataPauseRequestedChangedMessageReceived;
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.MatchDataResumeRequestedChangedMessageReceived += MatchMessageTransciever_MatchDataResumeRequestedChangedMessageReceived;
    }

    void OnDestroy()
    {
        // Unsubscribes the same three handlers so the shared transceiver stops calling into a
        // destroyed component.
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.MatchDataGoalWaitingForHandleChangedMessageReceived -= MatchMessageTransciever_MatchDataGoalWaitingForHandleChangedMessageReceived;
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.MatchDataPauseRequestedChangedMessageReceived -= MatchMessageTransciever_MatchDataPauseRequestedChangedMessageReceived;
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.MatchDataResumeRequestedChangedMessageReceived -= MatchMessageTransciever_MatchDataResumeRequestedChangedMessageReceived;
    }

    public void SetNetworkMatchCreatorAdapter(NetworkMatchCreatorAdapter networkMatchCreatorAdapter)
    {
        _networkMatchCreatorAdapter = networkMatchCreatorAdapter;
    }

    public void SetMatchData(NetworkMatchData matchData)
    {
        _matchData = matchData;
        // Each call adds another set of handlers to the instance it is given, so registering the
        // same data twice would send every change twice.
        _matchData.GoalWaitingForHandleChanged += _matchData_GoalWaitingForHandleChanged;
        _matchData.PauseRequestedChanged += _matchData_PauseRequestedChanged;
        _matchData.ResumeRequestedChanged += _matchData_ResumeRequestedChanged;
    }

    private void MatchMessageTransciever_MatchDataGoalWaitingForHandleChangedMessageReceived(object sender, EventArgs<MatchDataGoalWaitingForHandleChangedMessage> e)
    {
        InternalDebug.Log(DebugLogLevel.Debug, "MatchMessageTransciever_MatchDataGoalWaitingForHandleChangedMessageReceived(" + e.Data.CourtSide.ToString() + ")");

        // The false flag stops GoalWaitingForHandleChanged from firing, which would otherwise send
        // the received value straight back to the peer.
        _matchData.SetGoalWaitingForHandle(e.Data.CourtSide, false);
    }

    private void MatchMessageTransciever_MatchDataPauseRequestedChangedMessageReceived(object sender, EventArgs<MatchDataPauseRequestedChangedMessage> e)
    {
        // Stored silently for the same reason: echoing it would resend the peer's own change.
        _matchData.SetPauseRequested(e.Data.PauseRequested, false);
    }

    private void MatchMessageTransciever_MatchDataResumeRequestedChangedMessageReceived(object sender, EventArgs<MatchDataResumeRequestedChangedMessage> e)
    {
        _matchData.SetResumeRequested(e.Data.ResumeRequested, false);
    }

    /// <summary>
    /// Runs on every local write through the property, including writes that do not change the
    /// value.
    /// </summary>
    private void _matchData_GoalWaitingForHandleChanged(object sender, DataChangedEventArgs<CourtSide> e)
    {
        InternalDebug.Log(DebugLogLevel.Trace, "_matchData_GoalWaitingForHandleChanged(" + e.Data.ToString() + ")");

        // Wraps the new side in a message and sends it through the shared transceiver.
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.SendMatchDataGoalWaitingForHandleChanged(new MatchDataGoalWaitingForHandleChangedMessage()
            {
                CourtSide = e.Data
            });
    }

    private void _matchData_PauseRequestedChanged(object sender, DataChangedEventArgs<bool> e)
    {
        // Forwards every local pause-request write, without checking whether it changed.
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.SendMatchDataPauseRequestedChanged(new MatchDataPauseRequestedChangedMessage()
        {
            PauseRequested = e.Data
        });
    }

    private void _matchData_ResumeRequestedChanged(object sender, DataChangedEventArgs<bool> e)
    {
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.SendMatchDataResumeRequestedChanged(new MatchDataResumeRequestedChangedMessage()
        {
            ResumeRequested = e.Data
        });
    }
}
