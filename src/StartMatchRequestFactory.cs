/*
 * Builds StartMatchRequest objects for each game mode. Most methods call CreateDefault with fixed
 * player types and locations. The online variants put the remote player on the left and the local
 * player on the right, with no left powerup. CreateFakeOnlineMultiplayer adds a randomly chosen
 * computer powerup, and CreateDemo builds a computer-versus-computer request with a wider
 * inclination range. CreateDefault supplies the ball setup, replaces null powerups with an empty
 * Powerup and sets the pause limit.
 */
using UnityEngine;

public class StartMatchRequestFactory
{
    public StartMatchRequestFactory()
    {
    }

    public StartMatchRequest CreateOfflineSingleplayer(GameOptionsManager options, Powerup playerLeftPowerup, Powerup playerRightPowerup)
    {
        return CreateDefault(options, false, PlayerType.Computer, PlayerType.Human, PlayerLocation.Local, PlayerLocation.Local, playerLeftPowerup, playerRightPowerup);
    }

    public StartMatchRequest CreateOfflineMultiplayer(GameOptionsManager options, Powerup playerLeftPowerup, Powerup playerRightPowerup)
    {
        return CreateDefault(options, false, PlayerType.Human, PlayerType.Human, PlayerLocation.Local, PlayerLocation.Local, playerLeftPowerup, playerRightPowerup);
    }

    public StartMatchRequest CreateOnlineMultiplayer(GameOptionsManager options, Powerup localPlayerPowerup)
    {
        // The null left powerup becomes an empty Powerup of type None and level 0 in
        // CreateDefault.
        return CreateDefault(options, false, PlayerType.Human, PlayerType.Human, PlayerLocation.Remote, PlayerLocation.Local, null, localPlayerPowerup);
    }

    public StartMatchRequest CreateOnlineMultiplayerCpuVsHuman(GameOptionsManager options, Powerup localPlayerPowerup)
    {
        return CreateDefault(options, false, PlayerType.Computer, PlayerType.Human, PlayerLocation.Remote, PlayerLocation.Local, null, localPlayerPowerup);
    }

    public StartMatchRequest CreateOnlineMultiplayerCpuVsCpu(GameOptionsManager options, Powerup localPlayerPowerup)
    {
        return CreateDefault(options, false, PlayerType.Computer, PlayerType.Computer, PlayerLocation.Remote, PlayerLocation.Local, null, localPlayerPowerup);
    }

    public StartMatchRequest CreateFakeOnlineMultiplayer(GameOptionsManager options, Powerup controledLocalPlayerPowerup)
    {
        PowerupType rndType;
        byte rndLevel;
        // Integer Random.Range excludes 16, so the draw is 0 to 15. Only draws equal to the Size,
        // Spin or Speed enum values give a powerup, and every other draw gives none.
        int rndNumber = Random.Range(0, 16);
        if (rndNumber == (int)PowerupType.Size || rndNumber == (int)PowerupType.Spin || rndNumber == (int)PowerupType.Speed)
        {
            rndType = (PowerupType)(byte)rndNumber;
            // A second draw picks the level. A draw of 0 gives level 3 (1 in 16), 1 to 3 give
            // level 2 (3 in 16), and 4 to 15 give level 1 (12 in 16).
            rndNumber = Random.Range(0, 16);
            if (rndNumber == 0)
            {
                rndLevel = 3;
            }
            else if (rndNumber < 4)
            {
                rndLevel = 2;
            }
            else
            {
                rndLevel = 1;
            }
        }
        else
        {
            rndType = PowerupType.None;
            rndLevel = 0;
        }

        Powerup rndPowerup = new Powerup(rndType, rndLevel);

        // Both players are local, but IsFakeOnline is true. The left computer gets the random
        // powerup and the right human gets the passed one.
        return CreateDefault(options, true, PlayerType.Computer, PlayerType.Human, PlayerLocation.Local, PlayerLocation.Local, rndPowerup, controledLocalPlayerPowerup);
    }

    public StartMatchRequest CreateDemo(GameOptionsManager options)
    {
        // The demo bypasses CreateDefault, so MaxPauseCount stays 0, both powerups are empty and
        // MaxInclination is 31 rather than 21.
        return new StartMatchRequest()
        {
            IsDemo = true,
            GlobalOptions = options,
            BallSetup = new StartMatchBallSetup()
            {
                VelocityMagnitude = 8,
                MinInclination = 13,
                MaxInclination = 31
            },
            PlayerLeftSetup = new StartMatchPlayerSetup(CourtSide.Left, PlayerType.Computer, PlayerLocation.Local, new Powerup()),
            PlayerRightSetup = new StartMatchPlayerSetup(CourtSide.Right, PlayerType.Computer, PlayerLocation.Local, new Powerup())
        };
    }

    protected StartMatchRequest CreateDefault(GameOptionsManager options, bool isFakeOnline, PlayerType playerLeftType, PlayerType playerRightType, PlayerLocation playerLeftLocation, PlayerLocation playerRightLocation, Powerup playerLeftPowerup, Powerup playerRightPowerup)
    {
        // Every non-demo match shares speed 8 and an inclination range of 13 to 21.
        StartMatchRequest request = new StartMatchRequest()
        {
            IsDemo = false,
            IsFakeOnline = isFakeOnline,
            GlobalOptions = options,
            BallSetup = new StartMatchBallSetup()
            {
                VelocityMagnitude = 8,
                MinInclination = 13,
                MaxInclination = 21
            },
            PlayerLeftSetup = new StartMatchPlayerSetup(CourtSide.Left, playerLeftType, playerLeftLocation, playerLeftPowerup ?? new Powerup()),
            PlayerRightSetup = new StartMatchPlayerSetup(CourtSide.Right, playerRightType, playerRightLocation, playerRightPowerup ?? new Powerup())
        };

        // A remote player or a fake online match allows 0 pauses, while fully local matches get
        // int.MaxValue. For example, offline singleplayer has both players Local and is not fake,
        // so it gets int.MaxValue.
        if (request.AnyPlayer(PlayerLocation.Remote) || isFakeOnline == true)
        {
            request.MaxPauseCount = 0;
        }
        else
        {
            request.MaxPauseCount = int.MaxValue;
        }

        return request;
    }
}
