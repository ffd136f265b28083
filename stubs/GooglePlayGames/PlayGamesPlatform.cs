// Stand-in for the Google Play games services plug-in's platform (GooglePlayGames.PlayGamesPlatform), plain, not the
// real plug-in: sign-in for the local player named by GAME_PLAYER_NAME (an interactive sign-in leaves a mark in the
// prefs folder, SignOut removes it, and a silent sign-in without it fails), achievements, increments and scores recorded
// and printed ([play] ...), and the main-thread queue through which every plug-in callback arrives at the start of
// an engine frame (UnityEngine.Engine.FrameStarted).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform _instance;
        private static readonly ConcurrentQueue<Action> _mainThreadQueue = new ConcurrentQueue<Action>();

        private readonly PlayGamesLocalUser _localUser = new PlayGamesLocalUser();
        private readonly RoomClient _realTime = new RoomClient();
        private readonly FileSavedGameClient _savedGame = new FileSavedGameClient();
        private PlayGamesClientConfiguration _configuration;

        /// <summary>Achievement id -> best progress reported (ReportProgress; 100 = unlocked).</summary>
        public readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();
        /// <summary>Achievement id -> total steps (IncrementAchievement).</summary>
        public readonly Dictionary<string, int> Increments = new Dictionary<string, int>();
        /// <summary>Leaderboard id -> best score reported.</summary>
        public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();

        private PlayGamesPlatform() { }

        public static PlayGamesPlatform Instance { get { return _instance ?? (_instance = new PlayGamesPlatform()); } }

        public static bool DebugLogEnabled { get; set; }

        /// <summary>Host/test hook: the next invitation that arrives is passed with shouldAutoAccept = true.</summary>
        public static bool AutoAcceptNextInvitation { get; set; }

        /// <summary>Host hook: true while this copy waits for a room, plays in one, or shares the room hub with another
        /// running copy (the host then paces frames to real time, since the other copy's messages come in real time).</summary>
        public static bool RoomsInUse { get { return Instance._realTime.InUse; } }

        /// <summary>Host/test hook: false makes sign-in fail (callback(false)); default true.</summary>
        public static bool SignInAvailable = true;

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { Instance._configuration = configuration; }

        /// <summary>Makes UnityEngine.Social route to this platform.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            Subscribe();
            return Instance;
        }

        public PlayGamesClientConfiguration Configuration { get { return _configuration; } }
        public IRealTimeMultiplayerClient RealTime { get { return _realTime; } }
        public ISavedGameClient SavedGame { get { return _savedGame; } }
        public ILocalUser localUser { get { return _localUser; } }

        /// <summary>The callback comes at the start of the next engine frame, never synchronously.</summary>
        public void Authenticate(Action<bool> callback, bool silent)
        {
            Post(() =>
            {
                if (!_localUser.authenticated)
                {
                    if (SignInAvailable && (!silent || File.Exists(SignInMark)))
                    {
                        string name = Environment.GetEnvironmentVariable("GAME_PLAYER_NAME");
                        _localUser.SignIn(string.IsNullOrEmpty(name) ? "Player" : name);
                        if (!silent)
                        {
                            Directory.CreateDirectory(PlayerPrefs.Folder);
                            File.WriteAllText(SignInMark, _localUser.userName);
                        }
                        Console.WriteLine("[play] signed in as " + _localUser.userName + (silent ? " (silent)" : ""));
                        _realTime.EnsureLinked();
                    }
                    else
                        Console.WriteLine("[play] sign-in failed" + (silent ? " (silent)" : ""));
                }
                if (callback != null)
                    callback(_localUser.authenticated);
            });
        }

        public void SignOut()
        {
            if (_localUser.authenticated) Console.WriteLine("[play] signed out");
            _localUser.SignOut();
            if (File.Exists(SignInMark)) File.Delete(SignInMark);
        }

        /// <summary>The device's mark of an interactive sign-in not yet signed out, in the prefs folder.</summary>
        private static string SignInMark { get { return Path.Combine(PlayerPrefs.Folder, "playgames-signin"); } }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (Record(callback))
            {
                double old;
                if (!Achievements.TryGetValue(achievementID, out old) || progress > old)
                    Achievements[achievementID] = progress;
                Console.WriteLine("[play] achievement " + achievementID + " " + progress.ToString(CultureInfo.InvariantCulture));
            }
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            if (Record(callback))
            {
                int old;
                Increments.TryGetValue(achievementID, out old);
                Increments[achievementID] = old + steps;
                Console.WriteLine("[play] increment " + achievementID + " +" + steps);
            }
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (Record(callback))
            {
                long old;
                if (!Scores.TryGetValue(board, out old) || score > old)
                    Scores[board] = score;
                Console.WriteLine("[play] score " + board + " " + score);
            }
        }

        /// <summary>Prints "[play] leaderboards: BOARD=BEST, ..." (or "none").</summary>
        public void ShowLeaderboardUI()
        {
            Console.WriteLine("[play] leaderboards: " + List(Scores.Select(p => p.Key + "=" + p.Value)));
        }

        /// <summary>Prints "[play] achievements: ID=PROGRESS, ID=+STEPS, ..." (or "none").</summary>
        public void ShowAchievementsUI()
        {
            Console.WriteLine("[play] achievements: " + List(
                Achievements.Select(p => p.Key + "=" + p.Value.ToString(CultureInfo.InvariantCulture))
                .Concat(Increments.Select(p => p.Key + "=+" + p.Value))));
        }

        private string List(IEnumerable<string> items)
        {
            if (!_localUser.authenticated)
                return "not signed in";
            string text = string.Join(", ", items);
            return text.Length == 0 ? "none" : text;
        }

        /// <summary>Queues the callback's answer (true when signed in) for the next frame; says whether to record.</summary>
        private bool Record(Action<bool> callback)
        {
            bool ok = _localUser.authenticated;
            if (callback != null)
                Post(() => callback(ok));
            return ok;
        }

        /// <summary>Host/test hook: signs out, forgets records, configuration, invitations and queued callbacks,
        /// closes the room connections and, on the copy that serves it, the room hub.</summary>
        public static void Reset()
        {
            var p = Instance;
            p._localUser.SignOut();
            p.Achievements.Clear();
            p.Increments.Clear();
            p.Scores.Clear();
            p._configuration = default(PlayGamesClientConfiguration);
            p._realTime.Shutdown();
            Action dropped;
            while (_mainThreadQueue.TryDequeue(out dropped)) { }
            AutoAcceptNextInvitation = false;
            SignInAvailable = true;
        }

        /// <summary>Runs the callbacks queued before this call (later ones wait for the next call). Subscribed to
        /// UnityEngine.Engine.FrameStarted; a host without that event may call it once per frame.</summary>
        public static void Pump()
        {
            for (int n = _mainThreadQueue.Count; n > 0; n--)
            {
                Action action;
                if (!_mainThreadQueue.TryDequeue(out action))
                    break;
                try { action(); }
                catch (Exception e) { Engine.Report(e, "GooglePlayGames callback"); }
            }
        }

        /// <summary>Queues an action for the next frame; called on the main thread.</summary>
        internal static void Post(Action action)
        {
            _mainThreadQueue.Enqueue(action);
            Subscribe();
        }

        /// <summary>Queues an action for the next frame from any thread (the room connections' reader threads).</summary>
        internal static void PostFromAnyThread(Action action) { _mainThreadQueue.Enqueue(action); }

        private static void Subscribe()
        {
            // Exactly one subscription, even if the host has cleared the event.
            Engine.FrameStarted -= Pump;
            Engine.FrameStarted += Pump;
        }
    }

    internal sealed class PlayGamesLocalUser : ILocalUser
    {
        public PlayGamesLocalUser() { SignOut(); }

        public bool authenticated { get; private set; }
        public string userName { get; private set; }
        public string id { get; private set; }
        public Texture2D image { get; private set; }

        public void SignIn(string name)
        {
            authenticated = true;
            userName = name;
            id = "g" + ((uint)name.Aggregate(17, (h, c) => h * 31 + c)).ToString(CultureInfo.InvariantCulture);
            image = new Texture2D(8, 8);
        }

        public void SignOut()
        {
            authenticated = false;
            userName = "";
            id = "";
            image = null;
        }
    }
}
