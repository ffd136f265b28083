/// <summary>
/// Per-player match setup. Court side and player type are fixed at construction. Location and
/// powerup stay settable so that StartMatchRequest.SwitchPlayerLocations can swap them between the
/// two players.
/// </summary>
public class StartMatchPlayerSetup
{
    public StartMatchPlayerSetup(CourtSide courtSide, PlayerType playerType, PlayerLocation playerLocation, Powerup powerup)
    {
        CourtSide = courtSide;
        PlayerType = playerType;
        PlayerLocation = playerLocation;
        Powerup = powerup;
    }

    public PlayerType PlayerType { get; private set; }
    public CourtSide CourtSide { get; private set; }
    public PlayerLocation PlayerLocation { get; set; }
    public Powerup Powerup { get; set; }

    public int InitialScore
    {
        get
        {
            // Every player starts the match with a score of zero.
            return 0;
        }
    }
}
