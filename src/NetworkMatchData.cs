/*
 * Extends MatchData so that writes to the goal-waiting, pause-requested and resume-requested
 * values raise change events. The property setters always raise. The Set methods take a flag so a
 * caller can store a value silently, which NetworkMatchDataSynchornizer does for values received
 * from the network so they are not sent back. Each event fires after the base value is stored, and
 * also when the value did not change.
 */
using System;
using Mathematics;
using UnityEngine;

public class NetworkMatchData : MatchData
{
    //
    // Constructors
    //

    public NetworkMatchData(PlayerType leftPlayerType, PlayerType rightPlayerType, PlayerLocation leftPlayerLocation, PlayerLocation rightPlayerLocation)
        : base(leftPlayerType, rightPlayerType, leftPlayerLocation, rightPlayerLocation)
    {
    }

    //
    // Events
    //

    public event EventHandler<DataChangedEventArgs<CourtSide>> GoalWaitingForHandleChanged;
    public event EventHandler<DataChangedEventArgs<bool>> PauseRequestedChanged;
    public event EventHandler<DataChangedEventArgs<bool>> ResumeRequestedChanged;

    //
    // Overrides
    //

    public override CourtSide GoalWaitingForHandle
    {
        get
        {
            return base.GoalWaitingForHandle;
        }
        set
        {
            // Writes made through the property always announce themselves, so they are sent to the
            // peer.
            SetGoalWaitingForHandle(value, true);
        }
    }

    public override bool PauseRequested
    {
        get
        {
            return base.PauseRequested;
        }
        set
        {
            SetPauseRequested(value, true);
        }
    }

    public override bool ResumeRequested
    {
        get
        {
            return base.ResumeRequested;
        }
        set
        {
            SetResumeRequested(value, true);
        }
    }

    public void SetGoalWaitingForHandle(CourtSide value, bool raiseDataChangedEvent)
    {
        // The base value is stored first, so handlers that read the property see the new value.
        base.GoalWaitingForHandle = value;

        if (raiseDataChangedEvent == true)
        {
            // There is no comparison with the old value, so setting the same side again raises the
            // event again.
            RaiseDataChangedEvent(GoalWaitingForHandleChanged, value);
        }
    }

    public void SetPauseRequested(bool value, bool raiseDataChangedEvent)
    {
        base.PauseRequested = value;

        if (raiseDataChangedEvent == true)
        {
            // Raised only on request; passing false stores the flag without notifying listeners.
            RaiseDataChangedEvent(PauseRequestedChanged, value);
        }
    }

    public void SetResumeRequested(bool value, bool raiseDataChangedEvent)
    {
        base.ResumeRequested = value;

        if (raiseDataChangedEvent == true)
        {
            RaiseDataChangedEvent(ResumeRequestedChanged, value);
        }
    }

    //
    // Utils
    //

    protected void RaiseDataChangedEvent<T>(EventHandler<DataChangedEventArgs<T>> dataChangedEventHandler, T data)
    {
        // Skipped when nobody has subscribed. Handlers run synchronously on the caller's thread,
        // with this instance as the sender.
        if (dataChangedEventHandler != null)
        {
            dataChangedEventHandler(this, new DataChangedEventArgs<T>() { Data = data });
        }
    }
}
