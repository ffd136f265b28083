/// <summary>
/// Message with no fields, so only its type tells it apart from other messages.
/// </summary>
public class SpawnBallMessage
{
    public SpawnBallMessage()
    {
    }
}
