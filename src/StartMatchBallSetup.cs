/// <summary>
/// Ball settings for the start of a match: a speed magnitude and the minimum and maximum
/// inclination, filled in by StartMatchRequestFactory.
/// </summary>
public class StartMatchBallSetup
{
    public StartMatchBallSetup()
    {
    }

    public float VelocityMagnitude { get; set; }
    public float MinInclination { get; set; }
    public float MaxInclination { get; set; }
}
