using UnityEngine;

/// <summary>
/// Powerup.
/// </summary>
public class Powerup
{
    /// <summary>
    /// Cached at construction and set by Buy, so it is not read from storage on every check.
    /// </summary>
    private bool _isBought;

    /// <summary>
    /// Initializes a new instance of the <see cref="Powerup"/> class.
    /// </summary>
    public Powerup()
        : this(PowerupType.None, 0)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Powerup"/> class.
    /// </summary>
    /// <param name="type">Type.</param>
    /// <param name="level">Level.</param>
    public Powerup(PowerupType type, byte level)
    {
        Type = type;
        Level = level;
        Speed = 0;
        Spin = 0;
        Size = 0;

        // Reads the stored purchase state for this type and level.
        _isBought = IsPowerupBought(type, level);
    }

    /// <summary>
    /// Type defines powerup's affect on the ball.
    /// Level defines how many "portions" are added/substracted
    /// from the Speed/Spin/Size values to the default ball behavior.
    /// (i.e. level one step means one unit (mmetter in size, for example) to the Speed/Spin/Size).
    /// </summary>
    public PowerupType Type { get; private set; }

    public byte Level { get; private set; }

    public bool IsBought
    {
        get
        {
            return _isBought;
        }
    }

    public int CostOfCoins { get; set; }
    public int CostOfDiamonds { get; set; }

    /// <summary>
    /// Increases or decreases the speed.
    /// </summary>
    public int Speed { get; set; }

    /// <summary>
    /// Increases or decreases the spin.
    /// </summary>
    public int Spin { get; set; }

    /// <summary>
    /// Increases or decreases the ball size.
    /// </summary>
    public int Size { get; set; }

    public string SpriteName { get; set; }

    /// <summary>
    /// Two power-ups are equal when type and level match; price, sprite and stats are not compared.
    /// </summary>
    public override bool Equals(object obj)
    {
        Powerup other = obj as Powerup;

        if (other != null)
        {
            return Level == other.Level && Type == other.Type;
        }

        return base.Equals(obj);
    }

    /// <summary>
    /// Stores the purchase under the key for this type and level, so every Powerup with the same
    /// pair reads it as bought.
    /// </summary>
    public void Buy()
    {
        _isBought = true;
        SecurePlayerPrefs.SetInt(GetIsBoughtKey(Type, Level), 1);
    }

    private static bool IsPowerupBought(PowerupType type, int level)
    {
        // The empty power-up is always owned and never looked up in storage.
        if (type == PowerupType.None && level == 0)
        {
            return true;
        }

        return SecurePlayerPrefs.GetInt(GetIsBoughtKey(type, level), 0) > 0;
    }

    /// <summary>
    /// For example Speed at level 2 gives the key Powerup_Speed_2_IsBought.
    /// </summary>
    public static string GetIsBoughtKey(PowerupType type, int level)
    {
        return string.Format("Powerup_{0}_{1}_IsBought", type.ToString(), level);
    }
}
