/// <summary>
/// Message describing a pud to spawn: its court side, its powerup type and level, and a country
/// code string.
/// </summary>
public class SpawnPudMessage
{
    public SpawnPudMessage()
    {
    }

    public CourtSide CourtSide { get; set; }
    public PowerupType PowerupType { get; set; }
    public byte PowerupLevel { get; set; }
    public string CountryCode { get; set; }
}
