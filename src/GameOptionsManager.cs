/*
 * Holds the player's settings and flags, loading each one from PlayerPrefs on first read and
 * keeping it in a nullable or null field as a cache. Setters write to PlayerPrefs only when the
 * new value differs from the cached one, or when nothing is cached yet, so the first assignment
 * always persists. The sound, vibration, difficulty, ads-removed and country code setters then
 * raise their change event through the EventRaiser, and the other settings persist silently.
 * Booleans are stored as the ints 1 and 0, and any stored int other than 1 reads back as false.
 */
using UnityEngine;
using System;

public class GameOptionsManager
{
    /// <summary>
    /// Each nullable field stays null until its property is first read or set. After that the
    /// property uses the field and does not read PlayerPrefs again.
    /// </summary>
    private bool? _isSound;
    private bool? _isVibration;
    private string _difficulty;
    private bool? _wasAuthenticated;
    private bool? _isAdsRemoved;
    private bool? _isConnectedWithFacebook;
    private PowerupType? _powerupType;
    private byte? _powerupLevel;
    private bool? _isAppRated;
    private int? _numberOfGamesPlayedFromLastReviewRequest;
    private bool? _wasNeverClicked;
    private string _countryCode;
    /// <summary>
    /// Shared by every setter that raises a change event, and created once in the constructor.
    /// </summary>
    private EventRaiser _eventRaiser;

    public GameOptionsManager()
    {
        _eventRaiser = new EventRaiser();
    }

    /// <summary>
    /// Raised after the new value is cached and written, and carries the new value. Assigning the
    /// same value again raises nothing.
    /// </summary>
    public event EventHandler<EventArgs<bool>> IsSoundChanged;
    public event EventHandler<EventArgs<bool>> IsVibrationChanged;
    public event EventHandler<EventArgs<string>> DifficultyChanged;
    public event EventHandler<EventArgs<bool>> IsAdsRemovedChanged;
    public event EventHandler<EventArgs<string>> CountryCodeChanged;

    public bool IsSound
    {
        get
        {
            if (!_isSound.HasValue)
            {
                // The default of 1 means a player with no saved preference gets sound on.
                var isSoundValue = PlayerPrefs.GetInt("IsSound", 1);
                _isSound = (isSoundValue == 1) ? true : false;
            }

            return _isSound.Value;
        }
        set
        {
            // Because this compares with the cached field, an assignment made before any read
            // always writes and raises, even if it matches the stored value.
            if (!_isSound.HasValue || _isSound.Value != value)
            {
                _isSound = value;
                var isSoundValue = (value == true ? 1 : 0);
                PlayerPrefs.SetInt("IsSound", isSoundValue);

                _eventRaiser.RaiseEvent<EventArgs<bool>>(IsSoundChanged, new EventArgs<bool>(value));
            }
        }
    }

    public bool IsVibration
    {
        get
        {
            if (!_isVibration.HasValue)
            {
                // Unlike sound, vibration defaults to off.
                var isVibrationValue = PlayerPrefs.GetInt("IsVibration", 0);
                _isVibration = (isVibrationValue == 1) ? true : false;
            }

            return _isVibration.Value;
        }
        set
        {
            if (!_isVibration.HasValue || _isVibration.Value != value)
            {
                _isVibration = value;
                var isVibrationValue = (value == true ? 1 : 0);
                PlayerPrefs.SetInt("IsVibration", isVibrationValue);

                _eventRaiser.RaiseEvent<EventArgs<bool>>(IsVibrationChanged, new EventArgs<bool>(value));
            }
        }
    }

    public string Difficulty
    {
        get
        {
            // Null, rather than HasValue, marks the value as not yet loaded. The stored value
            // defaults to "easy".
            if (_difficulty == null)
            {
                _difficulty = PlayerPrefs.GetString("Difficulty", "easy");
            }

            return _difficulty;
        }
        set
        {
            // This compares with the field, not the getter. Before the first read, any non-null
            // value is written and announced, and assigning null while unloaded does nothing.
            if (_difficulty != value)
            {
                _difficulty = value;
                PlayerPrefs.SetString("Difficulty", value);

                _eventRaiser.RaiseEvent<EventArgs<string>>(DifficultyChanged, new EventArgs<string>(value));
            }
        }
    }

    /// <summary>
    /// Persisted like the other flags but raises no event, so listeners are not told when it
    /// changes.
    /// </summary>
    public bool WasAuthenticated
    {
        get
        {
            if (!_wasAuthenticated.HasValue)
            {
                var wasAuthenticatedValue = PlayerPrefs.GetInt("WasAuthenticated", 0);
                _wasAuthenticated = (wasAuthenticatedValue == 1) ? true : false;
            }

            return _wasAuthenticated.Value;
        }
        set
        {
            if (!_wasAuthenticated.HasValue || _wasAuthenticated.Value != value)
            {
                _wasAuthenticated = value;
                var wasAuthenticatedValue = (value == true ? 1 : 0);
                PlayerPrefs.SetInt("WasAuthenticated", wasAuthenticatedValue);
            }
        }
    }

    public bool IsAdsRemoved
    {
        get
        {
            if (!_isAdsRemoved.HasValue)
            {
                var isAdsRemovedValue = PlayerPrefs.GetInt("IsAdsRemoved", 0);
                _isAdsRemoved = (isAdsRemovedValue == 1) ? true : false;
            }

            return _isAdsRemoved.Value;
        }

        set
        {
            if (!_isAdsRemoved.HasValue || _isAdsRemoved.Value != value)
            {
                _isAdsRemoved = value;
                var isAdsRemovedValue = (value == true ? 1 : 0);
                PlayerPrefs.SetInt("IsAdsRemoved", isAdsRemovedValue);

                _eventRaiser.RaiseEvent<EventArgs<bool>>(IsAdsRemovedChanged, new EventArgs<bool>(value));
            }
        }
    }

    public bool IsConnectedWithFacebook
    {
        get
        {
            if (!_isConnectedWithFacebook.HasValue)
            {
                int isConnectedWithFacebookValue = PlayerPrefs.GetInt("IsConnectedWithFacebook", 0);
                _isConnectedWithFacebook = (isConnectedWithFacebookValue == 1) ? true : false;
            }

            return _isConnectedWithFacebook.Value;
        }
        set
        {
            if (!_isConnectedWithFacebook.HasValue || _isConnectedWithFacebook.Value != value)
            {
                _isConnectedWithFacebook = value;
                var isConnectedWithFacebookValue = (value == true ? 1 : 0);
                PlayerPrefs.SetInt("IsConnectedWithFacebook", isConnectedWithFacebookValue);
            }
        }
    }

    /// <summary>
    /// A read-only mapping of the Difficulty string. Matching is exact and case-sensitive, so
    /// "Easy" or any unknown text falls through to Impossible.
    /// </summary>
    public DifficultyLevel DifficultyAsDifficultyLevel
    {
        get
        {
            // Reading Difficulty here may trigger its lazy load from PlayerPrefs.
            switch (this.Difficulty)
            {
                case "easy":
                    return DifficultyLevel.Easy;
                case "medium":
                    return DifficultyLevel.Medium;
                case "hard":
                    return DifficultyLevel.Hard;
                default:
                    return DifficultyLevel.Impossible;
            }
        }
    }

    public PowerupType PowerupType
    {
        get
        {
            if (!_powerupType.HasValue)
            {
                // The stored int is cast straight to the enum with no range check, so an unknown
                // number yields an unnamed PowerupType value.
                var powerupType = PlayerPrefs.GetInt("PowerupType", 0);
                _powerupType = (PowerupType)powerupType;
            }

            return _powerupType.Value;
        }
        set
        {
            if (!_powerupType.HasValue || _powerupType.Value != value)
            {
                _powerupType = value;
                var powerupType = (int)value;
                PlayerPrefs.SetInt("PowerupType", powerupType);
            }
        }
    }

    public byte PowerupLevel
    {
        get
        {
            if (!_powerupLevel.HasValue)
            {
                // The cast keeps only the low 8 bits, so a stored 300 reads back as 44. The setter
                // widens a byte to int, so it only stores values from 0 to 255.
                var powerupLevel = (byte)PlayerPrefs.GetInt("PowerupLevel", 0);
                _powerupLevel = powerupLevel;
            }

            return _powerupLevel.Value;
        }
        set
        {
            if (!_powerupLevel.HasValue || _powerupLevel.Value != value)
            {
                _powerupLevel = value;
                PlayerPrefs.SetInt("PowerupLevel", value);
            }
        }
    }

    public bool IsAppRated
    {
        get
        {
            if (!_isAppRated.HasValue)
            {
                var isAppRatedValue = PlayerPrefs.GetInt("IsAppRated", 0);
                _isAppRated = isAppRatedValue == 1 ? true : false;
            }
            
            return _isAppRated.Value;
        }

        set
        {
            if (!_isAppRated.HasValue || _isAppRated.Value != value)
            {
                _isAppRated = value;
                var isAppRatedValue = value == true ? 1 : 0;
                PlayerPrefs.SetInt("IsAppRated", isAppRatedValue);
            }
        }
    }

    /// <summary>
    /// A plain counter: the setter persists whatever value is assigned with no range check, so
    /// assigning 0 resets it.
    /// </summary>
    public int NumberOfGamesPlayedFromLastReviewRequest
    {
        get
        {
            if (!_numberOfGamesPlayedFromLastReviewRequest.HasValue)
            {
                _numberOfGamesPlayedFromLastReviewRequest = PlayerPrefs.GetInt("NumberOfGamesPlayedFromLastReviewRequest", 0);
            }

            return _numberOfGamesPlayedFromLastReviewRequest.Value;
        }
        set
        {
            if (!_numberOfGamesPlayedFromLastReviewRequest.HasValue || _numberOfGamesPlayedFromLastReviewRequest.Value != value)
            {
                _numberOfGamesPlayedFromLastReviewRequest = value;
                PlayerPrefs.SetInt("NumberOfGamesPlayedFromLastReviewRequest", value);
            }
        }
    }

    /// <summary>
    /// Defaults to false when nothing is stored, and is kept as 1 or 0 like the other flags.
    /// </summary>
    public bool WasNeverClicked
    {
        get
        {
            if (!_wasNeverClicked.HasValue)
            {
                var wasNeverClicked = PlayerPrefs.GetInt("WasNeverClicked", 0);
                _wasNeverClicked = wasNeverClicked == 1 ? true : false;
            }

            return _wasNeverClicked.Value;
        }
        set
        {
            if (!_wasNeverClicked.HasValue || _wasNeverClicked.Value != value)
            {
                _wasNeverClicked = value;
                var wasNeverClicked = value == true ? 1 : 0;
                PlayerPrefs.SetInt("WasNeverClicked", wasNeverClicked);
            }
        }
    }

    public string CountryCode
    {
        get
        {
            if (_countryCode == null)
            {
                // An unsaved code reads as string.Empty, which is non-null and so is cached like
                // any other value.
                _countryCode = PlayerPrefs.GetString("CountryCode", string.Empty);
            }

            return _countryCode;
        }
        set
        {
            // String inequality compares text, so assigning the same code twice writes and raises
            // CountryCodeChanged only once.
            if (_countryCode != value)
            {
                _countryCode = value;
                PlayerPrefs.SetString("CountryCode", value);

                _eventRaiser.RaiseEvent<EventArgs<string>>(CountryCodeChanged, new EventArgs<string>(value));
            }
        }
    }
}
