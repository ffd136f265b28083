/*
 * Describes a match to start: mode flags, global options, ball setup, both player setups and a
 * pause limit. The query methods compare the two player setups, and LocalPlayer picks the single
 * local one. SwitchPlayerLocations swaps locations and powerups together, leaving court sides and
 * player types in place.
 */
using System;

public class StartMatchRequest
{
    public StartMatchRequest()
    {
    }

    public bool IsDemo { get; set; }
    public bool IsFakeOnline { get; set; }
    public GameOptionsManager GlobalOptions { get; set; }
    public StartMatchPlayerSetup PlayerLeftSetup { get; set; }
    public StartMatchPlayerSetup PlayerRightSetup { get; set; }
    public StartMatchBallSetup BallSetup { get; set; }
    public int MaxPauseCount { get; set; }

    public bool AnyPlayer(PlayerType playerType)
    {
        // Both setups must be set. A null setup throws NullReferenceException here and in every
        // other query below.
        return PlayerLeftSetup.PlayerType == playerType || PlayerRightSetup.PlayerType == playerType;
    }

    public bool AnyPlayer(PlayerLocation playerLocation)
    {
        return PlayerLeftSetup.PlayerLocation == playerLocation || PlayerRightSetup.PlayerLocation == playerLocation;
    }

    public bool BothPlayers(PlayerType playerType)
    {
        // True only when both sides match; for example, CreateDemo's request is true for
        // PlayerType.Computer.
        return PlayerLeftSetup.PlayerType == playerType && PlayerRightSetup.PlayerType == playerType;
    }

    public bool BothPlayers(PlayerLocation playerLocation)
    {
        return PlayerLeftSetup.PlayerLocation == playerLocation && PlayerRightSetup.PlayerLocation == playerLocation;
    }

    public StartMatchPlayerSetup LocalPlayer()
    {
        // Exactly one local player is needed. Two local setups, as in the offline modes, or no
        // local setup both end in the exception below.
        if (PlayerLeftSetup.PlayerLocation == PlayerLocation.Local && PlayerRightSetup.PlayerLocation != PlayerLocation.Local)
        {
            return PlayerLeftSetup;
        }
        if (PlayerLeftSetup.PlayerLocation != PlayerLocation.Local && PlayerRightSetup.PlayerLocation == PlayerLocation.Local)
        {
            return PlayerRightSetup;
        }

        throw new Exception("There is no local player or both players are local.");
    }

    public void SwitchPlayerLocations()
    {
        // Powerups travel with locations. For example, left Remote with no powerup and right Local
        // with Speed become left Local with Speed and right Remote with no powerup.
        PlayerLocation location = PlayerLeftSetup.PlayerLocation;
        PlayerLeftSetup.PlayerLocation = PlayerRightSetup.PlayerLocation;
        PlayerRightSetup.PlayerLocation = location;

        Powerup powerup = PlayerLeftSetup.Powerup;
        PlayerLeftSetup.Powerup = PlayerRightSetup.Powerup;
        PlayerRightSetup.Powerup = powerup;
    }
}
