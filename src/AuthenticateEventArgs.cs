/*
 * Event data telling whether an authentication attempt was silent and whether it succeeded.
 */
using System;

public class AuthenticateEventArgs : EventArgs
{
	public AuthenticateEventArgs(bool isSilent, bool isAuthenticated)
	{
		IsSilent = isSilent;
		IsAuthenticated = isAuthenticated;
	}

	public bool IsSilent { get; set; }

	public bool IsAuthenticated { get; set; }
}
