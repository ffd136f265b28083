/*
 * A state-machine transition whose firing is decided on the server and mirrored on clients. On the
 * server it evaluates the base condition and raises InternallyTriggered when that condition holds.
 * On a client it ignores the condition and fires once for each call to Trigger.
 */
using System;

public class NetworkTransition : Transition
{
	private readonly NetworkMatchCreatorAdapter _networkMatchCreatorAdapter;
	
	private bool _externallyTriggered;
	
	public NetworkTransition(int id, State targetState, Func<bool> condition, NetworkMatchCreatorAdapter networkMatchCreatorAdapter)
		: base(id, targetState, condition)
	{
		_networkMatchCreatorAdapter = networkMatchCreatorAdapter;
	}

	public event EventHandler InternallyTriggered;
	
	public override bool CheckTrigger()
	{
		if (_networkMatchCreatorAdapter.IsServer)
		{
			var result = base.CheckTrigger();
			
			if (result)
				RaiseInternallyTriggered();
			
			return result;
		}
		else if (_networkMatchCreatorAdapter.IsClient)
		{
			// The flag is consumed on read, so one Trigger call produces exactly one true result.
			if (_externallyTriggered)
			{
				_externallyTriggered = false;
				return true;
			}
			
			return false;
		}
		else
		{
			// Throws if the adapter reports neither role, so CheckTrigger needs a role to be
			// established first.
			throw new InvalidOperationException("Current machine is not server nor client.");
		}
	}

	public void Trigger()
	{
		// Only a client may trigger externally; on the server this throws.
		if (!_networkMatchCreatorAdapter.IsClient)
			throw new InvalidOperationException("Only client can exteranally trigger network transition.");

		_externallyTriggered = true;
	}

    /// <summary>
    /// Called only after the server's own condition check succeeds.
    /// </summary>
    protected void RaiseInternallyTriggered()
    {
        if (!_networkMatchCreatorAdapter.IsServer)
            throw new InvalidOperationException("Only server can internally trigger network transition.");
        
        var handler = InternallyTriggered;
        if (handler != null)
        {
            handler(this, new EventArgs());
        }
    }
}
