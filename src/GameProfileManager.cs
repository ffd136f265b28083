/*
 * Keeps the player's best results in nullable fields, loading each from SecurePlayerPrefs on first
 * read and caching it after that. Setters cache and write every time, with no change check and no
 * events. They do not compare against the old record, so any assigned value replaces it. The two
 * high scores are stored as decimal text and parsed back to long.
 */
using UnityEngine;
using System;

public class GameProfileManager
{
    #region Attributes

    private int? _gameTimeRecord;
    private int? _longestActionRecord;
    private int? _noOfHitsRecord;
    private int? _superSpinRecord;
    private long? _offlineHighScore;
    private long? _onlineHighScore;

    #endregion

    #region Properties

    public int GameTimeRecord
    {
        get
        {
            if (!_gameTimeRecord.HasValue)
            {
                _gameTimeRecord = SecurePlayerPrefs.GetInt("GameTimeRecord", 0);
            }

            return _gameTimeRecord.Value;
        }
        // Every assignment writes, even when the value equals the cached one.
        set
        {
            _gameTimeRecord = value;
            SecurePlayerPrefs.SetInt("GameTimeRecord", value);
        }
    }

    public int LongestActionRecord
    {
        get
        {
            if (!_longestActionRecord.HasValue)
            {
                _longestActionRecord = SecurePlayerPrefs.GetInt("LongestActionRecord", 0);
            }
            
            return _longestActionRecord.Value;
        }
        set
        {
            _longestActionRecord = value;
            SecurePlayerPrefs.SetInt("LongestActionRecord", value);
        }
    }

    public int NoOfHitsRecord
    {
        get
        {
            if (!_noOfHitsRecord.HasValue)
            {
                _noOfHitsRecord = SecurePlayerPrefs.GetInt("NoOfHitsRecord", 0);
            }

            return _noOfHitsRecord.Value;
        }
        set
        {
            _noOfHitsRecord = value;
            SecurePlayerPrefs.SetInt("NoOfHitsRecord", value);
        }
    }

    public int SuperSpinRecord
    {
        get
        {
            if (!_superSpinRecord.HasValue)
            {
                _superSpinRecord = SecurePlayerPrefs.GetInt("SuperSpinRecord", 0);
            }

            return _superSpinRecord.Value;
        }
        set
        {
            _superSpinRecord = value;
            SecurePlayerPrefs.SetInt("SuperSpinRecord", value);
        }
    }

    public long OfflineHighScore
    {
        get
        {
            if (!_offlineHighScore.HasValue)
            {
                // Int64.Parse throws FormatException if the stored text is not a plain integer.
                // With nothing stored, the default "0" gives 0.
                _offlineHighScore = Int64.Parse(SecurePlayerPrefs.GetString("OfflineHighScore", "0"));
            }

            return _offlineHighScore.Value;
        }
        set
        {
            _offlineHighScore = value;
            // Written with the long's ToString, and the getter parses this text back.
            SecurePlayerPrefs.SetString("OfflineHighScore", _offlineHighScore.ToString());
        }
    }

    public long OnlineHighScore
    {
        get
        {
            if (!_onlineHighScore.HasValue)
            {
                // The same text round trip as OfflineHighScore but under its own key, so the two
                // scores never overwrite each other.
                _onlineHighScore = Int64.Parse(SecurePlayerPrefs.GetString("OnlineHighScore", "0"));
            }
            return _onlineHighScore.Value;
        }
        set
        {
            _onlineHighScore = value;
            SecurePlayerPrefs.SetString("OnlineHighScore", _onlineHighScore.ToString());
        }
    }

    #endregion
}
