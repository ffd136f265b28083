/*
 * Holds one shared GameManager that owns a single instance of each game manager and the powerup
 * catalogue, each built the first time its property is read and then cached. Some managers receive
 * others through these properties when they are built: Shop, Social and Advertisement get Options,
 * Goals gets Social, and SaveGame gets Options, Wallet and Profile. Reading one property can
 * therefore create the managers it depends on as well. Reading Goals first, for example, creates
 * Social and then Options.
 */
using System.Collections.Generic;

public class GameManager
{
    #region Singleton

    /// <summary>
    /// Set on the first read of Instance and reused after that. Because no constructor is declared,
    /// a direct new GameManager() would make a separate object with its own managers.
    /// </summary>
    private static GameManager _instance;
    public static GameManager Instance
    {
        get 
        {
            if(_instance == null)
            {
                _instance = new GameManager();
            }
            return _instance;
        }
    }

    #endregion
    #region Properties

    private GameProfileManager _profile;
    /// <summary>
    /// Every property in this region follows the same pattern: create on the first read, then
    /// return the cached object for the life of this GameManager.
    /// </summary>
    public GameProfileManager Profile 
    {
        get
        {
            if (_profile == null)
            {
                _profile = new GameProfileManager();
            }
            return _profile;
        }
    }

    private GameOptionsManager _options;
    /// <summary>
    /// Shop, Social, Advertisement and SaveGame are all built with this same Options instance.
    /// </summary>
    public GameOptionsManager Options 
    {
        get
        {
            if (_options == null)
            {
                _options = new GameOptionsManager();
            }
            return _options;
        }
    }

    private GameWalletManager _wallet;
    public GameWalletManager Wallet
    {
        get
        {
            if (_wallet == null)
            {
                _wallet = new GameWalletManager();
            }
            return _wallet;
        }
    }

    private GameGoalsManager _goals;
    public GameGoalsManager Goals
    {
        get
        {
            if (_goals == null)
            {
                // Reading Social here creates the SocialManager, and through it Options, if they
                // don't exist yet. The goals manager keeps this reference for its reports.
                _goals = new GameGoalsManager(Social);
            }
            return _goals;
        }
    }

    private MenuManager _menu;
    public MenuManager Menu
    {
        get
        {
            if (_menu == null)
            {
                _menu = new MenuManager();
            }
            return _menu;
        }
    }

    private ShopManager _shop;
    public ShopManager Shop
    {
        get
        {
            if (_shop == null)
            {
                _shop = new ShopManager(Options);
            }
            return _shop;
        }
    }

    private SocialManager _social;
    public SocialManager Social
    {
        get
        {
            if (_social == null)
            {
                _social = new SocialManager(Options);
            }
            return _social;
        }
    }

    private AdvertisementManager _advertisement;
    public AdvertisementManager Advertisement
    {
        get
        {
            if (_advertisement == null)
            {
                _advertisement = new AdvertisementManager(Options);
            }
            return _advertisement;
        }
    }

    private LinkManager _link;
    public LinkManager Link
    {
        get
        {
            if (_link == null)
            {
                _link = new LinkManager();
            }
            return _link;
        }
    }

    private SaveGameManager _saveGame;
    public SaveGameManager SaveGame
    {
        get
        {
            if (_saveGame == null)
            {
                // Receives the same Options, Wallet and Profile instances that those properties
                // return, creating any of them that are missing.
                _saveGame = new SaveGameManager(Options, Wallet, Profile);
            }
            return _saveGame;
        }
    }

    private GeolocationManager _geolocation;
    public GeolocationManager Geolocation
    {
        get
        {
            if (_geolocation == null)
            {
                _geolocation = new GeolocationManager();
            }
            return _geolocation;
        }
    }

    /// <summary>
    /// The list is built once and handed out by reference, so a caller that changes it changes the
    /// catalogue every later reader sees.
    /// </summary>
    private List<Powerup> _powerups;
    public List<Powerup> Powerups
    {
        get
        {
            if (_powerups == null)
            {
                _powerups = LoadPowerups();
            }
            return _powerups;
        }
    }
    
    #endregion

    /// <summary>
    /// Builds eleven entries in order: None, Speed tiers 1 to 3, Spin tiers 1 to 3, Size tiers 1 to
    /// 3, then Boss. Each Speed, Spin or Size entry sets only its own stat, equal to its tier.
    /// Across those three types, tiers cost 200, 2000 and 5000 coins, and only tier 3 also costs 1
    /// diamond. Boss costs no coins and 10 diamonds and sets all three stats to 3.
    /// </summary>
    private List<Powerup> LoadPowerups () {
        return new List<Powerup>
        {
            new Powerup(PowerupType.None, 0)
            {
                // The None entry sets only its sprite, so its costs and stats stay at whatever the
                // Powerup constructor leaves.
                SpriteName = "PudSprites/pud_right"
            },
            new Powerup(PowerupType.Speed, 1)
            {
                CostOfCoins    = 200,
                CostOfDiamonds = 0,
                Spin           = 0,
                Speed          = 1,
                Size           = 0,
                SpriteName     = "PudSprites/pud_right_speed1"
            },
            new Powerup(PowerupType.Speed, 2)
            {
                CostOfCoins    = 2000,
                CostOfDiamonds = 0,
                Spin           = 0,
                Speed          = 2,
                Size           = 0,
                SpriteName     = "PudSprites/pud_right_speed2"
            },
            new Powerup(PowerupType.Speed, 3)
            {
                CostOfCoins    = 5000,
                CostOfDiamonds = 1,
                Spin           = 0,
                Speed          = 3,
                Size           = 0,
                SpriteName     = "PudSprites/pud_right_speed3"
            },

            new Powerup(PowerupType.Spin, 1)
            {
                CostOfCoins    = 200,
                CostOfDiamonds = 0,
                Spin           = 1,
                Speed          = 0,
                Size           = 0,
                SpriteName     = "PudSprites/pud_right_spin1"
            },
            new Powerup(PowerupType.Spin, 2)
            {
                CostOfCoins    = 2000,
                CostOfDiamonds = 0,
                Spin           = 2,
                Speed          = 0,
                Size           = 0,
                SpriteName     = "PudSprites/pud_right_spin2"
            },
            new Powerup(PowerupType.Spin, 3)
            {
                CostOfCoins    = 5000,
                CostOfDiamonds = 1,
                Spin           = 3,
                Speed          = 0,
                Size           = 0,
                SpriteName     = "PudSprites/pud_right_spin3"
            },

            new Powerup(PowerupType.Size, 1)
            {
                CostOfCoins    = 200,
                CostOfDiamonds = 0,
                Spin           = 0,
                Speed          = 0,
                Size           = 1,
                SpriteName     = "PudSprites/pud_right_size1"
            },
            new Powerup(PowerupType.Size, 2)
            {
                CostOfCoins    = 2000,
                CostOfDiamonds = 0,
                Spin           = 0,
                Speed          = 0,
                Size           = 2,
                SpriteName     = "PudSprites/pud_right_size2"
            },
            new Powerup(PowerupType.Size, 3)
            {
                CostOfCoins    = 5000,
                CostOfDiamonds = 1,
                Spin           = 0,
                Speed          = 0,
                Size           = 3,
                SpriteName     = "PudSprites/pud_right_size3"
            },

            new Powerup(PowerupType.Boss, 1)
            {
                CostOfCoins    = 0,
                CostOfDiamonds = 10,
                Spin           = 3,
                Speed          = 3,
                Size           = 3,
                SpriteName     = "PudSprites/pud_right_boss1"
            }
        };
    }
}
