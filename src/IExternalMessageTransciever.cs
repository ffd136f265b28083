using System;

/// <summary>
/// Carries raw message bytes to and from the other side of a match.
/// </summary>
public interface IExternalMessageTransciever
{
	event EventHandler<EventArgs<byte[]>> MessageReceived;

	void SendMessage(byte[] data);
}
