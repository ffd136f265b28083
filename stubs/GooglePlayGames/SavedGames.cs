// Stand-in for the Google Play games services plug-in's saved games (GooglePlayGames.BasicApi.SavedGame), plain, not
// the real plug-in: each saved game is a file <GAME_SAVES_DIR>/<filename>.sav (the player's cloud; default
// <GAME_PREFS_DIR>/savedgames, and GAME_PREFS_DIR defaults to ./prefs, so copies with their own prefs folders can
// share one cloud); its timestamp is the file's last write time (DateTime.MinValue while the file does not exist), its
// total played time is kept in <filename>.sav.played (ticks).
using System;
using System.Globalization;
using System.IO;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// The members take the default values 0 to 3 here, while the plug-in gives Success the value 1
    /// and the errors negative values, and it also has a timeout error.
    /// </summary>
    public enum SavedGameRequestStatus { Success, InternalError, AuthenticationError, BadInputError }

    public enum DataSource { ReadCacheOrNetwork }

    public enum ConflictResolutionStrategy { UseLongestPlaytime }

    public interface ISavedGameMetadata
    {
        DateTime LastModifiedTimestamp { get; }
        TimeSpan TotalTimePlayed { get; }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    public struct SavedGameMetadataUpdate
    {
        private SavedGameMetadataUpdate(Builder builder) : this()
        {
            UpdatedDescription = builder.Description;
            UpdatedPlayedTime = builder.PlayedTime;
        }

        public string UpdatedDescription { get; private set; }
        public TimeSpan? UpdatedPlayedTime { get; private set; }

        public struct Builder
        {
            internal string Description;
            internal TimeSpan? PlayedTime;

            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime) { PlayedTime = newPlayedTime; return this; }
            public Builder WithUpdatedDescription(string description) { Description = description; return this; }
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(this); }
        }
    }

    /// <summary>The metadata of one saved-game file.</summary>
    public class FileSavedGameMetadata : ISavedGameMetadata
    {
        internal FileSavedGameMetadata(string filename, string path, DateTime lastModified, string description, TimeSpan played)
        {
            Filename = filename; FilePath = path; LastModifiedTimestamp = lastModified; Description = description; TotalTimePlayed = played;
        }

        public string Filename { get; private set; }
        public string FilePath { get; private set; }
        public DateTime LastModifiedTimestamp { get; private set; }
        public string Description { get; private set; }
        public TimeSpan TotalTimePlayed { get; private set; }
    }

    /// <summary>Saved games kept as files; callbacks come on the main thread at the start of the next engine frame.</summary>
    internal sealed class FileSavedGameClient : ISavedGameClient
    {
        public static string Folder
        {
            get
            {
                string saves = Environment.GetEnvironmentVariable("GAME_SAVES_DIR");
                return string.IsNullOrEmpty(saves) ? Path.Combine(UnityEngine.PlayerPrefs.Folder, "savedgames") : saves;
            }
        }

        private static bool SignedIn { get { return PlayGamesPlatform.Instance.localUser.authenticated; } }

        /// <summary>
        /// source and resolutionStrategy are ignored, because each name is a single file and no
        /// conflict ever arises. The plug-in can find conflicting cloud versions and resolves them
        /// by the chosen strategy.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            SavedGameRequestStatus status = Check(filename);
            FileSavedGameMetadata metadata = null;
            if (status == SavedGameRequestStatus.Success)
            {
                string path = Path.Combine(Folder, filename + ".sav");
                DateTime stamp = File.Exists(path) ? File.GetLastWriteTime(path) : DateTime.MinValue;
                TimeSpan played = File.Exists(path + ".played") ? TimeSpan.FromTicks(long.Parse(File.ReadAllText(path + ".played"))) : TimeSpan.Zero;
                // The description is never stored, so every opened save has a null description.
                // The plug-in returns the description last committed with that save.
                metadata = new FileSavedGameMetadata(filename, path, stamp, null, played);
                Console.WriteLine("[play] saved game " + filename + " opened (" + (File.Exists(path)
                    ? "last written " + stamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : "new") + ")");
            }
            if (callback != null)
                PlayGamesPlatform.Post(() => callback(status, metadata));
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            var file = metadata as FileSavedGameMetadata;
            SavedGameRequestStatus status = file == null ? SavedGameRequestStatus.BadInputError : Check(file.Filename);
            byte[] data = null;
            if (status == SavedGameRequestStatus.Success)
            {
                try { data = File.Exists(file.FilePath) ? File.ReadAllBytes(file.FilePath) : new byte[0]; }
                catch (IOException) { status = SavedGameRequestStatus.InternalError; }
            }
            if (completedCallback != null)
                PlayGamesPlatform.Post(() => completedCallback(status, data));
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            var file = metadata as FileSavedGameMetadata;
            SavedGameRequestStatus status = file == null ? SavedGameRequestStatus.BadInputError : Check(file.Filename);
            FileSavedGameMetadata written = null;
            if (status == SavedGameRequestStatus.Success)
            {
                byte[] data = updatedBinaryData ?? new byte[0];
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file.FilePath));
                    File.WriteAllBytes(file.FilePath, data);
                    File.WriteAllText(file.FilePath + ".played", (updateForMetadata.UpdatedPlayedTime ?? file.TotalTimePlayed).Ticks.ToString(CultureInfo.InvariantCulture));
                    written = new FileSavedGameMetadata(file.Filename, file.FilePath, File.GetLastWriteTime(file.FilePath),
                        updateForMetadata.UpdatedDescription ?? file.Description,
                        updateForMetadata.UpdatedPlayedTime ?? file.TotalTimePlayed);
                    Console.WriteLine("[play] saved game " + file.Filename + " written (" + data.Length + " bytes)");
                }
                catch (IOException) { status = SavedGameRequestStatus.InternalError; }
                catch (UnauthorizedAccessException) { status = SavedGameRequestStatus.InternalError; }
            }
            if (callback != null)
                PlayGamesPlatform.Post(() => callback(status, written));
        }

        private static SavedGameRequestStatus Check(string filename)
        {
            if (!SignedIn)
                return SavedGameRequestStatus.AuthenticationError;
            if (string.IsNullOrEmpty(filename) || filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || filename.StartsWith("."))
                return SavedGameRequestStatus.BadInputError;
            return SavedGameRequestStatus.Success;
        }
    }
}
