/*
 * Syncs options, profile records, wallet and bought powerups with a Google Play Games saved game
 * named by SavedGameFileName. Loading opens the save, keeps its metadata and starts a playtime
 * clock, then reads and deserializes the bytes into the managers. Data is read only when the cloud
 * copy is not older than a timestamp kept in PlayerPrefs. Saving reuses the metadata from that
 * open, so it needs a successful open first. Each successful write refreshes the metadata, the
 * clock and the stored timestamp.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

public class SaveGameManager
{
	private const string SavedGameFileName = "GameState";
	private readonly GameOptionsManager _options;
	private readonly GameWalletManager _wallet;
	private readonly GameProfileManager _profileManager;
	/// <summary>
	/// Start of the playtime not yet written to the cloud; reset on each successful open and write.
	/// </summary>
	private DateTime _startedPlayTime;
	/// <summary>
	/// Set only by a successful open or write; SaveGameToServer does nothing while it is null.
	/// </summary>
	private ISavedGameMetadata _savedGameMetadata;

	public SaveGameManager(GameOptionsManager options, GameWalletManager wallet, GameProfileManager profileManager)
	{
		_options = options;
		_wallet = wallet;
		_profileManager = profileManager;
	}

	/// <summary>
	/// Persisted in PlayerPrefs as text in the exact yyyyMMdd_HH:mm:ss invariant format that
	/// OnSavedGameOpened parses; null when never set.
	/// </summary>
	private string LastModifiedTimestamp
	{
		get
		{
			return PlayerPrefs.GetString("SaveGameLastModifiedTimestamp", null);
		}
		set
		{
			PlayerPrefs.SetString("SaveGameLastModifiedTimestamp", value);
		}
	}

	public void LoadSavedGameFromServer()
	{
		OpenSavedGame();
	}

	private void OpenSavedGame()
	{
		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		// ReadCacheOrNetwork may serve a cached copy, and on conflict the version with the longer
		// playtime is kept before OnSavedGameOpened runs.
		savedGameClient.OpenWithAutomaticConflictResolution(SavedGameFileName, DataSource.ReadCacheOrNetwork,
			ConflictResolutionStrategy.UseLongestPlaytime, OnSavedGameOpened);
	}

	private void OnSavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata game)
	{
		if (status == SavedGameRequestStatus.Success)
		{
			_startedPlayTime = DateTime.Now;
			_savedGameMetadata = game;
			DateTime lastModifiedTimestamp;
			// A missing value, or one not in the exact format, falls back to the current time.
			if (!DateTime.TryParseExact(LastModifiedTimestamp, "yyyyMMdd_HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out lastModifiedTimestamp))
			{
				lastModifiedTimestamp = DateTime.Now;
			}

			// Metadata and clock are already kept, so saving works even when the data is skipped.
			// For example, a stored 10:00 against a cloud save modified at 11:00 the same day
			// reads the data; a stored 12:00 skips it.
			if (lastModifiedTimestamp <= _savedGameMetadata.LastModifiedTimestamp)
			{
				// The stored time is updated before the read finishes, so it changes even if the
				// read later fails.
				LastModifiedTimestamp = _savedGameMetadata.LastModifiedTimestamp.ToString("yyyyMMdd_HH:mm:ss", CultureInfo.InvariantCulture);
				LoadGameData(game);
			}
		}
	}

	private void LoadGameData(ISavedGameMetadata game)
	{
		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		savedGameClient.ReadBinaryData(game, OnSavedGameDataRead);
	}

	private void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] data)
	{
		// A failed, empty or unreadable read leaves the current game state untouched.
		if (status == SavedGameRequestStatus.Success && data != null && data.Length > 0)
		{
			SavedGame savedGame;
			// A type rejected by SavedGameBinder surfaces as SerializationException, which ends
			// the load with nothing changed.
			try { savedGame = DeserializeSavedGame(data); }
			catch (SerializationException) { return; }
			FillGameStateFromSavedGame(savedGame);
		}
	}

	public void SaveGameToServer()
	{
		if (_savedGameMetadata == null)
			return;

		var savedGame = CreateSavedGameFromGameState();
		var data = SerializeSavedGame(savedGame);

		// The played time sent is the saved game's total plus the time since the open or the last
		// successful write. For example, saving 10 minutes after opening a 2-hour save sends 2:10.
		SaveGame(_savedGameMetadata, data, _savedGameMetadata.TotalTimePlayed + (DateTime.Now - _startedPlayTime));
	}

	private void SaveGame(ISavedGameMetadata game, byte[] savedData, TimeSpan totalPlaytime)
	{
		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

		SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
		// The description embeds the local time formatted with the current culture.
		builder = builder.WithUpdatedPlayedTime(totalPlaytime).WithUpdatedDescription("Saved game at " + DateTime.Now);
		SavedGameMetadataUpdate updatedMetadata = builder.Build();
		// The result arrives later in OnSavedGameWritten; until it reports success, the clock and
		// metadata keep their old values, so the next save counts that time again.
		savedGameClient.CommitUpdate(game, updatedMetadata, savedData, OnSavedGameWritten);
	}

	private void OnSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
	{
		if (status == SavedGameRequestStatus.Success)
		{
			// The returned metadata's TotalTimePlayed now includes this write, which is why the
			// clock restarts here.
			_savedGameMetadata = game;
			_startedPlayTime = DateTime.Now;
			LastModifiedTimestamp = _savedGameMetadata.LastModifiedTimestamp.ToString("yyyyMMdd_HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}

	private SavedGame CreateSavedGameFromGameState()
	{
		SavedGame savedGame = new SavedGame();

		savedGame.OptionsDifficulty = _options.Difficulty;
		savedGame.OptionsIsVibration = _options.IsVibration;
		savedGame.OptionsIsSound = _options.IsSound;
		savedGame.OptionsIsAppRated = _options.IsAppRated;
		savedGame.OptionsIsConnectedWithFacebook = _options.IsConnectedWithFacebook;
		savedGame.OptionsPowerupLevel = _options.PowerupLevel;
		// Stored as a byte and cast back to PowerupType on load.
		savedGame.OptionsPowerupType = (byte)_options.PowerupType;
		savedGame.OptionsNumberOfGamesPlayedFromLasReviewRequest = _options.NumberOfGamesPlayedFromLastReviewRequest;
		savedGame.OptionsWasNeverClicked = _options.WasNeverClicked;
		savedGame.OptionsCountryCode = _options.CountryCode;

		foreach (Powerup powerup in GameManager.Instance.Powerups)
		{
			// The key combines type and level, so FillGameStateFromSavedGame can match each
			// powerup back to its flag.
			savedGame.PowerupsIsBought.Add(Powerup.GetIsBoughtKey(powerup.Type, powerup.Level), powerup.IsBought);
		}

		savedGame.ProfileGameTimeRecord = _profileManager.GameTimeRecord;
		savedGame.ProfileLongestActionRecord = _profileManager.LongestActionRecord;
		savedGame.ProfileNoOfHitsRecord = _profileManager.NoOfHitsRecord;
		savedGame.ProfileOfflineHighScore = _profileManager.OfflineHighScore;
		savedGame.ProfileOnlineHighScore = _profileManager.OnlineHighScore;
		savedGame.ProfileSuperSpinRecord = _profileManager.SuperSpinRecord;

		savedGame.WalletCoins = _wallet.Coins;
		savedGame.WalletDiamonds = _wallet.Diamonds;

		return savedGame;
	}

	private void FillGameStateFromSavedGame(SavedGame savedGame)
	{
		if (savedGame == null)
			return;

		_options.Difficulty = savedGame.OptionsDifficulty;
		_options.IsVibration = savedGame.OptionsIsVibration;
		_options.IsSound = savedGame.OptionsIsSound;
		_options.IsAppRated = savedGame.OptionsIsAppRated;
		_options.IsConnectedWithFacebook = savedGame.OptionsIsConnectedWithFacebook;
		_options.PowerupLevel = savedGame.OptionsPowerupLevel;
		_options.PowerupType = (PowerupType)savedGame.OptionsPowerupType;
		_options.NumberOfGamesPlayedFromLastReviewRequest = savedGame.OptionsNumberOfGamesPlayedFromLasReviewRequest;
		_options.WasNeverClicked = savedGame.OptionsWasNeverClicked;
		_options.CountryCode = savedGame.OptionsCountryCode;

		_profileManager.GameTimeRecord = savedGame.ProfileGameTimeRecord;
		_profileManager.LongestActionRecord = savedGame.ProfileLongestActionRecord;
		_profileManager.NoOfHitsRecord = savedGame.ProfileNoOfHitsRecord;
		_profileManager.OfflineHighScore = savedGame.ProfileOfflineHighScore;
		_profileManager.OnlineHighScore = savedGame.ProfileOnlineHighScore;
		_profileManager.SuperSpinRecord = savedGame.ProfileSuperSpinRecord;

		_wallet.Coins = savedGame.WalletCoins;
		_wallet.Diamonds = savedGame.WalletDiamonds;

		// Only flags saved as true call Buy; powerups absent from the save or saved as false keep
		// their current state, so loading never removes a purchase.
		foreach (Powerup powerup in GameManager.Instance.Powerups)
		{
			string isBoughtKey = Powerup.GetIsBoughtKey(powerup.Type, powerup.Level);
			if (savedGame.PowerupsIsBought.ContainsKey(isBoughtKey) && savedGame.PowerupsIsBought[isBoughtKey])
			{
				powerup.Buy();
			}
		}
	}

	private static byte[] SerializeSavedGame(SavedGame savedGame)
	{
		if (savedGame == null)
			return null;

		var formatter = new BinaryFormatter();
		var stream = new MemoryStream();
		formatter.Serialize(stream, savedGame);
		// ToArray copies the whole stream regardless of its position, so no rewind is needed here.
		return stream.ToArray();
	}

	private static SavedGame DeserializeSavedGame(byte[] arrBytes)
	{
		var memStream = new MemoryStream();
		var formatter = new BinaryFormatter();
		// The binder is consulted for each type named in the stream and can refuse it before any
		// object of that type is built.
		formatter.Binder = new SavedGameBinder();
		memStream.Write(arrBytes, 0, arrBytes.Length);
		// Writing leaves the position at the end; without rewinding, Deserialize would start there
		// and find no data.
		memStream.Seek(0, SeekOrigin.Begin);
		return (SavedGame)formatter.Deserialize(memStream);
	}

	private sealed class SavedGameBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			// An unresolvable name gives null from Type.GetType and so also ends in the exception.
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type != null && IsAllowed(type))
				return type;

			throw new SerializationException("Unexpected type in saved game: " + typeName);
		}

		private static bool IsAllowed(Type type)
		{
			// Types from the assembly that defines SavedGame are allowed; from the core library
			// only primitives, enums, string, DateTime, TimeSpan, decimal and types in
			// System.Collections.Generic pass, and every other assembly is refused.
			if (type.Assembly == typeof(SavedGame).Assembly)
				return true;
			if (type.Assembly != typeof(object).Assembly)
				return false;

			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)
				|| type == typeof(TimeSpan) || type == typeof(decimal) || type.Namespace == "System.Collections.Generic";
		}
	}
}
