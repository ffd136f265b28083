/// <summary>
/// Serializable record of one player's saved state, grouped as options, profile records, wallet
/// balances and per-key purchase flags. The constructor creates the purchase dictionary so that a
/// newly built instance never holds a null map. The properties have public getters and setters, so
/// a serializer or the game can fill them after construction.
/// </summary>
[System.Serializable]
public class SavedGame
{
    /// <summary>
    /// Only the dictionary needs setup here; the value-type properties default to false or zero and
    /// the strings to null.
    /// </summary>
    public SavedGame()
    {
        PowerupsIsBought = new System.Collections.Generic.Dictionary<string, bool>();
    }

    #region options
    public bool OptionsIsSound { get; set; }
    public bool OptionsIsVibration { get; set; }
    public string OptionsDifficulty { get; set; }
    public bool OptionsIsConnectedWithFacebook { get; set; }
    public byte OptionsPowerupType { get; set; }
    public byte OptionsPowerupLevel { get; set; }
    public bool OptionsIsAppRated { get; set; }
    public int OptionsNumberOfGamesPlayedFromLasReviewRequest { get; set; }
    public bool OptionsWasNeverClicked { get; set; }
    public string OptionsCountryCode { get; set; }
    #endregion
    #region profile
    public int ProfileGameTimeRecord { get; set; }
    public int ProfileLongestActionRecord { get; set; }
    public int ProfileNoOfHitsRecord { get; set; }
    public int ProfileSuperSpinRecord { get; set; }
    public long ProfileOfflineHighScore { get; set; }
    public long ProfileOnlineHighScore { get; set; }
    #endregion
    #region wallet
    public int WalletCoins { get; set; }
    public int WalletDiamonds { get; set; }
    #endregion
    #region in-app
    /// <summary>
    /// Keyed by string, with true meaning bought; a key that is missing should be read as not
    /// bought.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, bool> PowerupsIsBought { get; set; }
    #endregion
}
