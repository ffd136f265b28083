using System;

/// <summary>
/// Google message transciever. Tranciever that is based on public GooglePlay based messaging.
/// </summary>
public class GoogleMessageTransciever : IExternalMessageTransciever
{
    private readonly EventRaiser _eventRaiser;

    public GoogleMessageTransciever()
    {
        _eventRaiser = new EventRaiser();
    }

    //
    // Events
    //

    public event EventHandler<EventArgs<byte[]>> MessageReceived;

    //
    // Public
    //

    public void ReceiveMessage(byte[] data)
    {
        // Incoming bytes are passed on unchanged to subscribers.
        _eventRaiser.RaiseEvent(MessageReceived, new EventArgs<byte[]>(data));
    }

    public void SendMessage(byte[] data)
    {
        // Sends to every participant in the room with the first argument false.
        GooglePlayGames.PlayGamesPlatform.Instance.RealTime.SendMessageToAll(false, data);
    }
}
